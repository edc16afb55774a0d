// Stands in for the printer's render engine, the IRenderEngine that the label designer's host
// hands to CanvasCtl; the real one belongs to the printer host, which is not in the tree. It draws one
// field from its FieldPropertyList (keys are the field's XML property names, case-insensitive) black on
// white with GDI+: text, text boxes, shape outlines, the image file, and for barcodes a plain bar or cell
// pattern computed from the data (not a real symbology). Sizes are dots at 8 dots/mm unless SetResolution.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Ralnevan.Scripting.Shared.Rendering;

namespace RenderEngine
{
    public class Renderer : IRenderEngine
    {
        // bitmap fonts: name -> cell height in dots
        static readonly Dictionary<string, int> BitmapFonts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            { { "8x16", 16 }, { "12x24", 24 }, { "16x32", 32 } };
        int _dpmm = 8;
        bool _disposed;

        public RenderResult Render(FieldPropertyList p)
        {
            try
            {
                Bitmap bm = Draw(p);
                MemoryStream s = new MemoryStream();
                bm.Save(s, ImageFormat.Png);
                s.Position = 0;
                RenderResult r = new RenderResult(s, 1, 1, bm.Width, bm.Height, 0, 0);
                bm.Dispose();
                return r;
            }
            catch (Exception ex)
            {
                return new RenderResult(ex);
            }
        }

        public RenderResult Render(FieldPropertyList[] propertyList)
        {
            throw new NotSupportedException("One field at a time.");
        }

        public string[] GetBitmapFonts() { return new List<string>(BitmapFonts.Keys).ToArray(); }

        public string[] GetScaleableFonts() { return new[] { "SatoSans.ttf", "SatoSerif.ttf", "SatoMono.ttf" }; }

        public void ReleaseFonts() { }

        public void SetResolution(int dpmm) { _dpmm = dpmm; }

        public bool IsDisposed() { return _disposed; }

        public void Dispose() { _disposed = true; }

        static int Int(FieldPropertyList p, string key, int def)
        {
            object v;
            return p.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v) : def;
        }

        static string Str(FieldPropertyList p, string key)
        {
            object v;
            return p.TryGetValue(key, out v) && v != null ? v.ToString() : null;
        }

        Bitmap Draw(FieldPropertyList p)
        {
            string type = Str(p, "FieldType");
            int t = Math.Max(1, Int(p, "Thickness", 1));
            switch (type)
            {
                case "text":
                case "textbox":
                    return DrawText(p, type == "textbox");
                case "box":
                    return Outline(Int(p, "Width", 1), Int(p, "Height", 1), t, false);
                case "ellipse":
                    return Outline(Int(p, "Width", 1), Int(p, "Height", 1), t, true);
                case "circle":
                    return Outline(Int(p, "Diameter", 1), Int(p, "Diameter", 1), t, true);
                case "line":
                    return DrawLine(p, t);
                case "image":
                    return DrawImage(p);
                case "barcode":
                    return DrawBarcode(p);
            }
            throw new ApplicationException(string.Format("Field type '{0}' not rendered.", type));
        }

        static Bitmap NewBitmap(int w, int h, out Graphics g)
        {
            Bitmap bm = new Bitmap(Math.Max(1, w), Math.Max(1, h), PixelFormat.Format24bppRgb);
            g = Graphics.FromImage(bm);
            g.Clear(Color.White);
            return bm;
        }

        static Bitmap Outline(int w, int h, int t, bool round)
        {
            Graphics g;
            Bitmap bm = NewBitmap(w, h, out g);
            using (g)
            using (Pen pen = new Pen(Color.Black, t))
            {
                RectangleF r = new RectangleF(t / 2f, t / 2f, w - t, h - t);
                if (round) g.DrawEllipse(pen, r);
                else g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
            return bm;
        }

        // the line runs from (HPositionMoved, VPositionMoved) (1-based, in its bounding box) by HDelta, VDelta
        static Bitmap DrawLine(FieldPropertyList p, int t)
        {
            int dx = Int(p, "HDelta", 1), dy = Int(p, "VDelta", 1);
            int x = Int(p, "HPositionMoved", 1) - 1, y = Int(p, "VPositionMoved", 1) - 1;
            Graphics g;
            Bitmap bm = NewBitmap(Math.Abs(dx) + t, Math.Abs(dy) + t, out g);
            using (g)
            using (Pen pen = new Pen(Color.Black, t))
                g.DrawLine(pen, x, y, x + dx, y + dy);
            return bm;
        }

        Bitmap DrawText(FieldPropertyList p, bool box)
        {
            string data = Str(p, "data") ?? "";
            Font font;
            int cell;
            if (Str(p, "FontType") == "bitmap" && BitmapFonts.TryGetValue(Str(p, "FontName") ?? "", out cell))
                font = new Font(FontFamily.GenericMonospace, cell * Math.Max(1, Int(p, "VMag", 1)), GraphicsUnit.Pixel);
            else
                font = new Font(FontFamily.GenericSansSerif, Convert.ToSingle(p["FontSize"]) * _dpmm * 25.4f / 72f, GraphicsUnit.Pixel);
            using (font)
            using (Graphics m = Graphics.FromImage(new Bitmap(1, 1)))
            {
                StringFormat sf = box ? new StringFormat() : new StringFormat(StringFormat.GenericTypographic);
                Size size;
                if (box)
                {
                    // Height 0: as high as the text wrapped at Width needs, at most Rows lines if Rows is set
                    int w = Int(p, "Width", 1), h = Int(p, "Height", 0), rows = Int(p, "Rows", 0);
                    if (h <= 0)
                        h = (int)Math.Ceiling(rows > 0 ? Math.Min(rows * font.GetHeight(), m.MeasureString(data, font, w).Height) : m.MeasureString(data, font, w).Height);
                    size = new Size(w, h);
                    string align = Str(p, "Align") ?? "";
                    sf.Alignment = align.Contains("CENTER") ? StringAlignment.Center : align.Contains("RIGHT") ? StringAlignment.Far : StringAlignment.Near;
                }
                else
                {
                    SizeF s = m.MeasureString(data, font, PointF.Empty, sf);
                    size = new Size((int)Math.Ceiling(s.Width) + 1, (int)Math.Ceiling(Math.Max(s.Height, font.GetHeight())));
                }
                Graphics g;
                Bitmap bm = NewBitmap(size.Width, size.Height, out g);
                using (g)
                    if (box) g.DrawString(data, font, Brushes.Black, new RectangleF(0, 0, size.Width, size.Height), sf);
                    else g.DrawString(data, font, Brushes.Black, 0, 0, sf);
                return bm;
            }
        }

        static Bitmap DrawImage(FieldPropertyList p)
        {
            string path = Str(p, "path");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new FileNotFoundException(string.Format("Image '{0}' not found.", path));
            using (Bitmap src = new Bitmap(path))
            {
                Graphics g;
                Bitmap bm = NewBitmap(src.Width * Math.Max(1, Int(p, "HMag", 1)), src.Height * Math.Max(1, Int(p, "VMag", 1)), out g);
                using (g)
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.DrawImage(src, 0, 0, bm.Width, bm.Height);
                }
                return bm;
            }
        }

        // 1D: a quiet bar, then each byte of the data as 8 modules (1 = bar), then a closing bar;
        // 2D (CellSize given): a square of cells filled from the data's bits.
        static Bitmap DrawBarcode(FieldPropertyList p)
        {
            string data = Str(p, "data");
            if (string.IsNullOrEmpty(data))
                throw new ApplicationException("No data for barcode.");
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            Graphics g;
            Bitmap bm;
            if (p.ContainsKey("CellSize"))
            {
                int cell = Math.Max(1, Int(p, "CellSize", 4));
                int n = (int)Math.Ceiling(Math.Sqrt(bytes.Length * 8)) + 2;
                bm = NewBitmap(n * cell, n * cell, out g);
                using (g)
                    for (int i = 0; i < n * n; i++)
                    {
                        int r = i / n, c = i % n;
                        int k = (r - 1) * (n - 2) + c - 1;
                        bool on = r == 0 || c == 0 || r == n - 1 || c == n - 1 ? (r + c) % 2 == 0 || r == n - 1 || c == 0
                            : k < bytes.Length * 8 && (bytes[k / 8] >> (7 - k % 8) & 1) == 1;
                        if (on) g.FillRectangle(Brushes.Black, c * cell, r * cell, cell, cell);
                    }
                return bm;
            }
            int nw = Math.Max(1, Int(p, "NarrowWidth", 2));
            int h = Math.Max(1, Int(p, "Height", 50));
            bool hr = Str(p, "HumanReadable") == "True";
            int modules = bytes.Length * 8 + 6;
            using (Font font = new Font(FontFamily.GenericMonospace, 14, GraphicsUnit.Pixel))
            {
                bm = NewBitmap(modules * nw, h + (hr ? font.Height : 0), out g);
                using (g)
                {
                    for (int k = 0; k < modules; k++)
                    {
                        int b = k - 3;
                        bool on = k < 2 || k >= modules - 2 || (b >= 0 && b < bytes.Length * 8 && (bytes[b / 8] >> (7 - b % 8) & 1) == 1);
                        if (on) g.FillRectangle(Brushes.Black, k * nw, 0, nw, h);
                    }
                    if (hr)
                        g.DrawString(data, font, Brushes.Black, new RectangleF(0, h, bm.Width, font.Height),
                            new StringFormat { Alignment = StringAlignment.Center });
                }
            }
            return bm;
        }
    }
}
