/*
 * Tracks whether a USB connection is open and closes it on request. Close cancels pending I/O on
 * arDef's static handles, closes them, then zeroes those and this instance's handle fields, and
 * does nothing when the port is not open.
 */
namespace USBConnectLib
{
    public class USBPort
    {

        unsafe private void* hUSB_IN;
        unsafe private void* hUSB_OUT;

        private string portID;
        private bool isOpen;

        public USBPort()
        {
            portID = "";
            isOpen = false;
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        unsafe public void Close()
        {
            if(isOpen == true)
            {
                int iRet = 0;
                // Pending I/O is cancelled before either handle is closed.
                arDef.CancelIo(arDef._hUSB_OUT);
                arDef.CancelIo(arDef._hUSB_IN);

                iRet = arDef.CloseHandle(arDef._hUSB_OUT);
                iRet = arDef.CloseHandle(arDef._hUSB_IN);

                arDef._hUSB_OUT = (void*)0;
                arDef._hUSB_IN = (void*)0;
                hUSB_IN = (void*)0;
                hUSB_OUT = (void*)0;
                isOpen = false;
            }
        }
    }
}
