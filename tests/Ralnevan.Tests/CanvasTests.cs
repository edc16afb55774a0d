using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ralnevan.Drawing.Imaging;
using Xunit;

namespace Ralnevan.Tests
{
    public class CanvasTests
    {
        [Fact]
        public void ImageEncapsulatedFormatIsMadeFromAnImageSavedLoadedAndGivesItsBitmap()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string png = Path.Combine(dir, "logo.png"), ief = Path.Combine(dir, "logo.ief");
            using (Bitmap b = new Bitmap(6, 4))
            {
                b.SetPixel(1, 2, Color.Black);
                b.Save(png, ImageFormat.Png);
            }

            new ImageEncapsulatedFormat(png).Save(ief);
            Bitmap bitmap = ImageEncapsulatedFormat.FromFile(ief).GetBitmap();

            Assert.Equal(new Size(6, 4), bitmap.Size);
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(1, 2).ToArgb());
        }
    }
}
