using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml.Linq;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Imaging;
using Xunit;

namespace Ralnevan.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void FormatXmlWithTextBoxAndBarcodeIsWrittenBackWithTheSameFieldsAndValues()
        {
            // The host fills the formatter templates before fields with a source are made.
            FormatterFunction.FormatterTemplates["Default"] = "format(data.format)";
            FormatterFunction.DefaultFormatterKey = "Default";
            string xml = "<format name=\"demo\" design_width=\"400\" design_height=\"300\">"
                + "<field fieldtype=\"text\" name=\"T1\" hPos=\"20\" vPos=\"20\" size=\"14\" value=\"Hello\"/>"
                + "<field fieldtype=\"box\" name=\"B1\" hPos=\"10\" vPos=\"10\" width=\"380\" height=\"120\" thickness=\"2\"/>"
                + "<field fieldtype=\"barcode\" barcode=\"code128\" name=\"C1\" hPos=\"20\" vPos=\"160\" height=\"60\" narrowWidth=\"3\" humanreadable=\"true\" value=\"ABC123\"/>"
                + "</format>";

            string written = Format.Create(xml).WriteXml();

            XElement input = XElement.Parse(xml), output = XDocument.Parse(written).Root;
            Assert.Equal(input.Attributes().Select(a => a.ToString()), output.Attributes().Select(a => a.ToString()));
            Assert.Equal(new[] { "T1", "B1", "C1" }, output.Elements("field").Select(f => (string)f.Attribute("name")));
            foreach (XElement field in input.Elements("field"))
            {
                XElement back = output.Elements("field").Single(f => (string)f.Attribute("name") == (string)field.Attribute("name"));
                foreach (XAttribute a in field.Attributes())
                    Assert.Equal(a.Value, (string)back.Attribute(a.Name));
            }
            Assert.Equal(written, Format.Create(written).WriteXml());
        }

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
