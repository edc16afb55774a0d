using System.Runtime.InteropServices;

namespace USBConnectLib
{
    // Handles of the open USB pipes and the kernel32 calls that release them.
    unsafe static class arDef
    {
        public static void* _hUSB_IN;
        public static void* _hUSB_OUT;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIo(void* hFile);

        /// <summary>
        /// Returns a Win32 BOOL, nonzero on success; the error code is then in
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int CloseHandle(void* hObject);
    }
}
