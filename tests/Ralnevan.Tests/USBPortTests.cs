/*
 * Tests USBPort's open state when newly constructed and again after Close.
 */
using USBConnectLib;
using Xunit;

namespace Ralnevan.Tests
{
    public class USBPortTests
    {
        [Fact]
        public void NewPortIsClosedAndStaysClosedAfterClose()
        {
            var port = new USBPort();
            Assert.False(port.IsOpen);
            // Close runs on a never-opened port, so it must neither throw nor open it.
            port.Close();
            Assert.False(port.IsOpen);
        }
    }
}
