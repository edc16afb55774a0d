using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using LabelDesigner;
using Xunit;

namespace Ralnevan.Tests
{
    // The jobs of examples/LabelDesigner: CanvasCtl joined to its host the way the example joins it (Designer.Attach).
    [Collection("CanvasCtl")]
    public class LabelDesignerTests
    {
        // A copy of the example's sample format (with its table and image) in a new directory, with more fields if given.
        static string Sample(string moreFields = "")
        {
            string src = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(src, "examples", "LabelDesigner")))
                src = Path.GetDirectoryName(src);
            src = Path.Combine(src, "examples", "LabelDesigner");
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in new[] { "products.xml", "logo.png" })
                File.Copy(Path.Combine(src, f), Path.Combine(dir, f));
            File.WriteAllText(Path.Combine(dir, "sample.xml"), File.ReadAllText(Path.Combine(src, "sample.xml")).Replace("</format>", moreFields + "</format>"));
            return Path.Combine(dir, "sample.xml");
        }

        static CanvasCtl Open(string path)
        {
            CanvasCtl canvas = new CanvasCtl { Size = new Size(600, 500) };
            Designer.Attach(canvas, path);
            return canvas;
        }

        static Bitmap Paint(CanvasCtl canvas)
        {
            Bitmap bm = new Bitmap(canvas.Width, canvas.Height);
            canvas.DrawToBitmap(bm, new Rectangle(Point.Empty, canvas.Size));
            return bm;
        }

        [Fact]
        public void LoadedFormatDrawsEveryFieldAndAFailingFieldShowsItsErrorBox()
        {
            CanvasCtl canvas = Open(Sample("<field fieldtype=\"image\" name=\"Lost\" hPos=\"300\" vPos=\"300\" value=\"missing.png\" />"));

            Paint(canvas);

            IField[] fields = canvas.Format.Fields;
            Assert.Equal(14, fields.Length);
            Assert.All(fields.Where(f => f.Name != "Lost"), f => Assert.Null(((FieldBase)f).Error));
            Assert.All(fields.Where(f => f.Name != "Lost"), f => Assert.False(f.Size.IsEmpty));
            Assert.Contains("missing.png", ((FieldBase)fields.Single(f => f.Name == "Lost")).ErrorMsg);
        }
    }
}
