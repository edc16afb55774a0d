/*
 * Exercises Ralnevan.Drawing helpers on tiny in-memory bitmaps: conversion to a 1-bit indexed
 * image, tight cropping to the inked area and a coloured pixel comparison of two bitmaps, plus an
 * enum converter and a FieldComposite. White builds the white bitmaps with chosen black pixels
 * that the crop and compare cases share.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml.Schema;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Imaging;
using Ralnevan.Drawing.Localization;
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
            // Grey 100 lies nearer black and grey 200 nearer white, so they come out 0 and 255;
            // the transparent pixel comes out white.
            Assert.Equal(new[] { 0, 255, 0, 255, 255 }, Enumerable.Range(0, 5).Select(x => (int)mono.GetPixel(x, 0).R));
            // Palette entry 0 holds the ink colour passed in, so red ink puts red there.
            Assert.Equal(Color.Red.ToArgb(), BitmapUtil.ConvertTo1Bpp(source, Color.Red).Palette.Entries[0].ToArgb());
        }

        [Fact]
        public void EnumConverterReadsAMemberByItsNameOrItsXmlName()
        {
            // XmlSchemaForm's XML name for Unqualified is the lowercase "unqualified", so the
            // second lookup can only succeed through that name.
            LocalizedEnumConverter converter = new LocalizedEnumConverter(typeof(XmlSchemaForm));

            Assert.Equal(XmlSchemaForm.Qualified, converter.ConvertFromString("Qualified"));
            Assert.Equal(XmlSchemaForm.Unqualified, converter.ConvertFromString("unqualified"));
        }

        static Bitmap White(int width, int height, params Point[] black)
        {
            Bitmap bitmap = new Bitmap(width, height);
            bitmap.SetResolution(96, 96);       // Mono's new bitmap has 0 dpi, which GraphicalCompare's SetResolution refuses
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            foreach (Point p in black)
                bitmap.SetPixel(p.X, p.Y, Color.Black);
            return bitmap;
        }

        [Fact]
        public void CropTightKeepsTheLastColumnAndRowOfContent()
        {
            // Content spans x 2..6 and y 3..8 inclusive, giving 5 by 6; the pixel at (6,8) lands
            // at (4,5), the new bottom-right corner, so the last column and row are kept.
            Bitmap cropped = BitmapUtil.CropTight(White(10, 10, new Point(2, 3), new Point(6, 8)));

            Assert.Equal(new Size(5, 6), cropped.Size);
            Assert.Equal(Color.Black.ToArgb(), cropped.GetPixel(4, 5).ToArgb());
        }

        [Fact]
        public void CropTightOfABlankBitmapKeepsItWhole()
        {
            // With no content to bound, the bitmap keeps its full 8 by 5 size.
            Assert.Equal(new Size(8, 5), BitmapUtil.CropTight(White(8, 5)).Size);
        }

        [Fact]
        public void GraphicalCompareShowsThePixelsOfEachBitmapAndOfBothInTheirColours()
        {
            Bitmap first = White(8, 8, new Point(3, 3));
            first.SetPixel(1, 1, Color.Blue);
            // Only the first has (1,1) set, only the second has (5,5), both have (3,3), and (2,6)
            // is white in both.
            BitmapCompare compare = new BitmapCompare(first, White(8, 8, new Point(3, 3), new Point(5, 5)));

            Bitmap diff = compare.GraphicalCompare();

            // Colours follow which bitmap holds the pixel, not the pixel's own colour: first-only
            // is red although the pixel is blue, second-only blue, shared ink light gray, shared
            // background white smoke.
            Assert.Equal(Color.Red.ToArgb(), diff.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), diff.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.LightGray.ToArgb(), diff.GetPixel(3, 3).ToArgb());
            Assert.Equal(Color.WhiteSmoke.ToArgb(), diff.GetPixel(2, 6).ToArgb());
        }

        [Fact]
        public void FieldsThatDisagreeOnAPropertyGiveAnEmptyValueAlsoWhenOneValueIsNull()
        {
            // One TextBox keeps its default Delimiter and the other is set to null; the composite
            // is expected to report the empty string for a property its fields disagree on.
            FieldComposite fields = new FieldComposite(new List<IField> { new TextBox(), new TextBox { Delimiter = null } });

            Assert.Equal(string.Empty, fields.GetValue("Delimiter"));
        }
    }
}
