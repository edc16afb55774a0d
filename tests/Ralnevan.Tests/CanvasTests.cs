/*
 * Drives a CanvasCtl the way the designer's user does. Its non-public OnMouse*, OnKey* and
 * ProcessCmdKey handlers are invoked through reflection, with points given in label coordinates
 * and shifted by LabelOffset. The tests then check field locations, sizes, names, order and
 * selection, and the undo and redo that follow. Each canvas test starts from Open, which builds a
 * new canvas on the sample format in a new shown form, so no canvas state passes between tests;
 * the clipboard and temp files are outside that. The expected numbers follow from where the sample
 * format places its fields, so moving a field there changes them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LabelDesigner;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Fonts;
using Ralnevan.Drawing.Imaging;
using Xunit;

namespace Ralnevan.Tests
{
    // The canvas jobs of examples/LabelDesigner (select, move, resize, rotate, undo, clipboard, view, names and order):
    // the example's sample format on a CanvasCtl joined by Designer.Attach, in a shown form, driven as mouse and keys drive it.
    [Collection("CanvasCtl")]
    public class CanvasTests
    {
        /// <summary>
        /// Climbs from the test's base directory through its parent folders until one holds
        /// examples/LabelDesigner, so the sample format is found wherever the build output lies;
        /// past the root, Path.GetDirectoryName gives null and Path.Combine throws, so a missing
        /// folder ends in an exception rather than an endless loop.
        /// </summary>
        static CanvasCtl Open()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "examples", "LabelDesigner")))
                dir = Path.GetDirectoryName(dir);
            CanvasCtl canvas = new CanvasCtl { Dock = DockStyle.Fill };
            Designer.Attach(canvas, Path.Combine(dir, "examples", "LabelDesigner", "sample.xml"));
            Form form = new Form { Width = 700, Height = 600 };
            form.Controls.Add(canvas);
            // The form is shown and pending messages are processed before any event is simulated,
            // so the canvas has a handle and its layout; Command reads canvas.Handle.
            form.Show();
            Application.DoEvents();
            return canvas;
        }

        static IField Field(CanvasCtl canvas, string name)
        {
            // Single throws when the format has no field of that name or more than one, so a test
            // that expects a field fails at this lookup.
            return canvas.Format.Fields.Single(f => f.Name == name);
        }

        // a mouse event at a point of the label (zoom 1, not scrolled)
        static void Mouse(CanvasCtl canvas, string what, int x, int y)
        {
            // The handler is found by name, so "Down", "Move" and "Up" reach OnMouseDown,
            // OnMouseMove and OnMouseUp; the event always has the left button, one click and a
            // wheel delta of 0.
            typeof(CanvasCtl).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 1, canvas.LabelOffset.X + x, canvas.LabelOffset.Y + y, 0) });
        }

        static void Drag(CanvasCtl canvas, int x1, int y1, int x2, int y2)
        {
            // The press is followed by a move at the same point, then one at the integer midpoint
            // and one at the end; for example Drag(268, 82, 278, 112) sends moves to (268, 82),
            // (273, 97) and (278, 112) before the release.
            Mouse(canvas, "Down", x1, y1);
            Mouse(canvas, "Move", x1, y1);
            Mouse(canvas, "Move", (x1 + x2) / 2, (y1 + y2) / 2);
            Mouse(canvas, "Move", x2, y2);
            Mouse(canvas, "Up", x2, y2);
        }

        static void Click(CanvasCtl canvas, int x, int y)
        {
            // A press and release at one point, with no move between them.
            Mouse(canvas, "Down", x, y);
            Mouse(canvas, "Up", x, y);
        }

        static void Key(CanvasCtl canvas, string what, Keys keys)
        {
            // Calls OnKeyDown or OnKeyUp with a KeyEventArgs of the given key data; in the
            // selection tests, a Down of ControlKey|Control and an Up of ControlKey bracket the
            // Ctrl-click.
            typeof(CanvasCtl).GetMethod("OnKey" + what, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(canvas, new object[] { new KeyEventArgs(keys) });
        }

        // a key the canvas takes as a command (WM_KEYDOWN through ProcessCmdKey)
        static void Command(CanvasCtl canvas, Keys keys)
        {
            // The message carries only the canvas's handle, with zero wParam and lParam, so the
            // keys reach ProcessCmdKey only through its keyData argument.
            Message msg = Message.Create(canvas.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
            typeof(CanvasCtl).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(canvas, new object[] { msg, keys });
        }

        [Fact]
        public void FieldsAreSelectedByClickCtrlClickAndRubberBandAndMovedByMouseAndArrowKeys()
        {
            CanvasCtl canvas = Open();
            IField dot = Field(canvas, "Dot"), oval = Field(canvas, "Oval"), serial = Field(canvas, "Serial");

            // Clicks Dot, then Ctrl-clicks Oval; Assert.Equal compares the sequences in order, so
            // the selection must list Dot before Oval.
            Click(canvas, 268, 82);
            Key(canvas, "Down", Keys.ControlKey | Keys.Control);
            Click(canvas, 370, 82);
            Key(canvas, "Up", Keys.ControlKey);
            Assert.Equal(new[] { dot, oval }, canvas.SelectedFields);

            // Dragging from a point on Dot moves the whole selection 10 right and 30 down, and the
            // Right arrow then moves it again; the expected locations include both moves.
            Drag(canvas, 268, 82, 278, 112);
            Key(canvas, "Down", Keys.Right);
            Assert.Equal(new Point(251, 84), dot.Location);
            Assert.Equal(new Point(321, 90), oval.Location);

            // A drag from lower right to upper left draws a band that replaces the selection:
            // Serial ends up in it and Dot does not.
            Drag(canvas, 470, 200, 255, 180);
            Assert.Contains(serial, canvas.SelectedFields);
            Assert.DoesNotContain(dot, canvas.SelectedFields);
        }

        [Fact]
        public void ResizeAndRotateByMouseAreUndoneAndRedone()
        {
            CanvasCtl canvas = Open();
            Circle dot = (Circle)Field(canvas, "Dot");
            IField copy = Field(canvas, "Copy");

            // Selects Dot at (240, 54) with diameter 56, then drags from (238, 81), at its left
            // edge, 20 to the left; the diameter grows by the drag's length, to 76.
            Click(canvas, 268, 82);
            Drag(canvas, 238, 81, 218, 81);
            // Selects Copy, then drags from two dots beyond its lower-right corner down and to the
            // left, which must change its Direction.
            Click(canvas, 160, 310);
            Point ear = copy.Location + copy.Size + new Size(2, 2);
            Drag(canvas, ear.X, ear.Y, copy.Location.X + 10, copy.Location.Y + 120);
            Assert.Equal(76, dot.Diameter);
            Assert.NotEqual(0f, copy.Direction);

            // Two undos take back the rotation and then the resize, latest first, and Dot's
            // location is checked as well as its diameter; one redo then reapplies only the
            // resize.
            canvas.Undo();
            canvas.Undo();
            Assert.Equal(0f, copy.Direction);
            Assert.Equal(56, dot.Diameter);
            Assert.Equal(new Point(240, 54), dot.Location);
            canvas.Redo();
            Assert.Equal(76, dot.Diameter);
        }

        [Fact]
        public void UndoOfABitmapFontMagnificationChangeRestoresBothMagnifications()
        {
            CanvasCtl canvas = Open();
            Text title = (Text)Field(canvas, "Title");
            // The font is set directly on the field, outside the undo history, with vertical and
            // horizontal magnifications that differ (3 and 1), so the test can tell whether
            // undoing the SetFont brings back each value in its own place.
            title.Font = new FontBitmap("8x16", 3, 1);

            Click(canvas, 30, 24);
            canvas.SelectedFields.SetFont(null, 0, 2, 2);
            canvas.Undo();

            Assert.Equal(3, ((FontBitmap)title.Font).VerticalMag);
            Assert.Equal(1, ((FontBitmap)title.Font).HorizontalMag);
        }

        [Fact]
        public void AFittedTextBoxWithMarginsIsSizedByItsOuterWidthAndHeight()
        {
            CanvasCtl canvas = Open();
            Ralnevan.Drawing.Fields.TextBox note = (Ralnevan.Drawing.Fields.TextBox)Field(canvas, "Note");
            // Rows 0, Fit true and margins of 10, 10, 5 and 5 make the fitted case; Height 120 is
            // a start value that the SetValue below must replace.
            note.Rows = 0;
            note.Fit = true;
            note.Margin = new Ralnevan.Drawing.Fields.TextBox.MarginObject(10, 10, 5, 5);
            note.Height = 120;

            Click(canvas, 100, 100);
            canvas.SelectedFields.SetValue("Width", 200);      // equal to the inner width and height
            canvas.SelectedFields.SetValue("Height", 100);
            Assert.Equal(200, note.Width);
            Assert.Equal(100, note.Height);

            // After a refresh, note.Size is read as the outer size the canvas draws; the drag
            // starts 3 below that bottom edge, at its horizontal middle, taking the note's
            // top-left as (16, 54), and moves 30 down, so the stored Height must grow by exactly
            // 30.
            canvas.Refresh();
            int height = note.Size.Height;
            Drag(canvas, 16 + note.Size.Width / 2, 54 + height + 3, 16 + note.Size.Width / 2, 54 + height + 33);
            Assert.Equal(height + 30, note.Height);
        }

        [Fact]
        public void CopyPasteCutAndDeleteGoThroughTheClipboardOneFieldALine()
        {
            CanvasCtl canvas = Open();
            // Copying one selected field must put exactly one non-empty line on the clipboard, an
            // XML field element.
            Click(canvas, 268, 82);
            Command(canvas, Keys.Control | Keys.C);
            string[] lines = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Single(lines);
            Assert.StartsWith("<field ", lines[0]);

            // The paste is named Dot(1) and lands 32 right and 32 down of Dot's location (240,
            // 54), at (272, 86); afterwards only the pasted field is selected.
            Command(canvas, Keys.Control | Keys.V);
            Circle pasted = (Circle)Field(canvas, "Dot(1)");
            Assert.Equal(new Point(272, 86), pasted.Location);
            Assert.Equal(new[] { pasted }, canvas.SelectedFields);

            // Cut puts the pasted field on the clipboard by name; Oval is then selected and
            // deleted, which leaves 12 fields, with neither Dot(1) nor Oval among them.
            Command(canvas, Keys.Control | Keys.X);
            Assert.Contains("name=\"Dot(1)\"", Clipboard.GetText());
            Click(canvas, 370, 82);
            Command(canvas, Keys.Delete);
            Assert.Equal(12, canvas.Format.Count);
            Assert.DoesNotContain(canvas.Format.Fields, f => f.Name == "Dot(1)" || f.Name == "Oval");
        }

        [Fact]
        public void ZoomGridSnapGuidesOrientationAnnotationsAndPreprintImage()
        {
            CanvasCtl canvas = Open();
            // A red 448 by 400 bitmap in a temp file serves as the preprint image; at zoom 0.5 it
            // should span 224 pixels, so the first and last red pixels in the scanned row are 223
            // apart, and the range allows 3 either way.
            string pre = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
            using (Bitmap red = new Bitmap(448, 400))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(pre, ImageFormat.Bmp);
            }
            canvas.PreprintImagePath = pre;
            canvas.Zoom = 0.5f;
            Bitmap bm = new Bitmap(canvas.Width, canvas.Height);
            canvas.DrawToBitmap(bm, new Rectangle(Point.Empty, canvas.Size));
            int y = canvas.LabelOffset.Y + 195;
            int[] xs = Enumerable.Range(0, bm.Width).Where(x => bm.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()).ToArray();
            Assert.InRange(xs.Last() - xs.First(), 220, 224);
            canvas.Zoom = 1;

            Click(canvas, 160, 310);
            Drag(canvas, 160, 310, 29, 310);
            Assert.Equal(17, Field(canvas, "Copy").Location.X);   // dropped at 19: its right edge snaps to Product's (130)
            // Ctrl+G turns the grid on; the Down arrow follows, with Copy still selected.
            Command(canvas, Keys.Control | Keys.G);
            Key(canvas, "Down", Keys.Down);
            Assert.True(canvas.DrawGrid);
            Assert.Equal(new Point(17, 310), Field(canvas, "Copy").Location);

            Command(canvas, Keys.Control | Keys.Right);
            Command(canvas, Keys.Control | Keys.I);
            Assert.Equal(CanvasCtl.enumOrientation.Rotate_Right, canvas.Orientation);
            Assert.True(canvas.ShowAnnotations);
        }

        [Fact]
        public void FieldsAreRenamedWithDuplicateNamesRefusedAndReorderedWithUndo()
        {
            CanvasCtl canvas = Open();
            IField dot = Field(canvas, "Dot"), copy = Field(canvas, "Copy");
            Click(canvas, 268, 82);

            // Title is already taken by another field, so the rename is refused; Spot is free, so
            // it is accepted, and the two undos below take back the reorder and then that rename.
            canvas.SelectedFields.SetValue("Name", "Title");
            Assert.Equal("Dot", dot.Name);
            canvas.SelectedFields.SetValue("Name", "Spot");
            Assert.Equal("Spot", dot.Name);

            // ReOrder puts Copy at Frame's place, index 0; undo returns it to index 12.
            canvas.Format.ReOrder(new[] { copy }, Field(canvas, "Frame"));
            Assert.Equal(0, canvas.Format.IndexOf((BindableBase)copy));
            canvas.Undo();
            Assert.Equal(12, canvas.Format.IndexOf((BindableBase)copy));
            canvas.Undo();
            Assert.Equal("Dot", dot.Name);
        }

        [Fact]
        public void TheBoundingRegionOfTwoSelectedFieldsCoversThemOnly()
        {
            CanvasCtl canvas = Open();
            Click(canvas, 268, 82);
            Key(canvas, "Down", Keys.ControlKey | Keys.Control);
            Click(canvas, 370, 82);
            Key(canvas, "Up", Keys.ControlKey);

            // The region must hold a point on each selected field and leave out (30, 360), a point
            // outside both fields, so it cannot be one rectangle spanning that much of the label.
            Region region = canvas.SelectedFields.BoundingRegion;

            Assert.True(region.IsVisible(268, 82));
            Assert.True(region.IsVisible(370, 82));
            Assert.False(region.IsVisible(30, 360));
        }

        [Fact]
        public void APaintReleasesTheBitmapsOfThePaintBefore()
        {
            CanvasCtl canvas = Open();
            // After the first paint, the canvas's two private bitmaps are read by reflection;
            // after the second paint each must be disposed, which Bitmap.Width shows by throwing
            // ArgumentException.
            Bitmap bm = new Bitmap(canvas.Width, canvas.Height);
            canvas.DrawToBitmap(bm, new Rectangle(Point.Empty, canvas.Size));
            FieldInfo[] fields = { typeof(CanvasCtl).GetField("_bitmapDrawingArea", BindingFlags.NonPublic | BindingFlags.Instance),
                typeof(CanvasCtl).GetField("_bitmapTmp", BindingFlags.NonPublic | BindingFlags.Instance) };
            Bitmap[] before = fields.Select(f => (Bitmap)f.GetValue(canvas)).ToArray();

            canvas.DrawToBitmap(bm, new Rectangle(Point.Empty, canvas.Size));

            foreach (Bitmap b in before)
                Assert.Throws<ArgumentException>(() => b.Width);
        }

        [Fact]
        public void AFieldDeletedASecondTimeIsLeftDeleted()
        {
            CanvasCtl canvas = Open();
            IField dot = Field(canvas, "Dot");

            // Deleting the same field a second time must neither throw nor bring the field back.
            canvas.Delete(dot);
            canvas.Delete(dot);

            Assert.DoesNotContain(dot, canvas.Format.Fields);
        }

        [Fact]
        public void ImageEncapsulatedFormatIsMadeFromAnImageSavedLoadedAndGivesItsBitmap()
        {
            // Writes a 6 by 4 PNG with one black pixel at (1, 2) into a new temp folder, converts
            // it to the encapsulated format and reads that file back; the size and that pixel must
            // survive the round trip.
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
