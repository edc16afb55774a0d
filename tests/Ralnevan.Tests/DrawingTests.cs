using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Imaging;
using Xunit;

namespace Ralnevan.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void ConvertTo1BppKeepsInkAndWhiteByNearestColour()
        {
            Bitmap source = new Bitmap(5, 1, PixelFormat.Format32bppArgb);
            Color[] pixels = { Color.Black, Color.White, Color.FromArgb(100, 100, 100), Color.FromArgb(200, 200, 200), Color.Transparent };
            for (int x = 0; x < pixels.Length; x++)
                source.SetPixel(x, 0, pixels[x]);

            Bitmap mono = BitmapUtil.ConvertTo1Bpp(source, Color.Black);

            Assert.Equal(PixelFormat.Format1bppIndexed, mono.PixelFormat);
            Assert.Equal(new[] { 0, 255, 0, 255, 255 }, Enumerable.Range(0, 5).Select(x => (int)mono.GetPixel(x, 0).R));
            Assert.Equal(Color.Red.ToArgb(), BitmapUtil.ConvertTo1Bpp(source, Color.Red).Palette.Entries[0].ToArgb());
        }
    }
}
