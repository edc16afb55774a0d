/*
 * Checks that a StringResources property returns its English text, here the message shown when no
 * firmware is loaded.
 */
using Ralnevan.Localization;
using Xunit;

namespace Ralnevan.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void StringResourcesPropertyReturnsItsText()
        {
            Assert.Equal("No firmware loaded in current workspace.", StringResources.About_NoFirmwareLoaded);
        }
    }
}
