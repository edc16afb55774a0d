using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Fields;

namespace LabelDesigner
{
    // The label designer window: the canvas, a property grid on the selected fields (or on the label when
    // none is selected), and menu items for what CanvasCtl offers only as calls.
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a format that is not well-formed XML, 0 once
            // the window closes.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: LabelDesigner FORMAT.xml");
                return 2;
            }
            Application.EnableVisualStyles();
            // a failing menu or grid action (a disk error, a field that cannot be resolved) is shown and the designer
            // goes on, as on Windows (Mono's WinForms ends the program when no handler is set)
            Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, "LabelDesigner", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Form form = new Form { Text = "LabelDesigner - " + args[0], Width = 1000, Height = 700 };
            CanvasCtl canvas = new CanvasCtl { Dock = DockStyle.Fill };
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Right, Width = 320 };
            try
            {
                // Only XmlException ends the program here, before any window is shown; other
                // failures of Attach are not caught.
                Designer.Attach(canvas, args[0]);
            }
            catch (XmlException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            // null while no field is selected; the grid then shows the label's setting, and nested
            // edits are left to the grid.
            SelectionView view = null;
            EventHandler show = (s, e) =>
            {
                view = canvas.SelectedFields.PrimaryField != null ? new SelectionView(canvas.SelectedFields) : null;
                grid.SelectedObject = view != null ? (object)view : canvas.GetFormatSetting();
            };
            canvas.SelectionChanged += show;
            // shown anew, not refreshed: Mono's grid.Refresh() rebuilds the rows from the field itself, not the view
            canvas.FormatPropertyChanged += (s, e) => show(s, e);
            canvas.HistoryChanged += show;  // a move, resize or rotation by mouse or key, undo, redo
            canvas.ZoomChanged += show;
            object before = null;   // the value of the grid item when selected (Mono gives the new value as OldValue)
            grid.SelectedGridItemChanged += (s, e) =>
            {
                // Kept so that an edit of a nested row can be put back to this value before it is
                // made through the selection.
                before = e.NewSelection != null ? e.NewSelection.Value : null;
                // after a refused value Mono's grid rebuilds its rows from the field itself: shown anew
                if (view != null && e.NewSelection != null && e.NewSelection.PropertyDescriptor != null && e.NewSelection.Parent.GridItemType != GridItemType.Property
                    && e.NewSelection.PropertyDescriptor.GetType().DeclaringType != typeof(SelectionView))
                    show(s, e);
            };
            grid.PropertyValueChanged += (s, e) =>
            {
                // an edit inside an expanded property (e.g. the source's text) is undone and made again through
                // the selection, as SelectionView makes the others
                GridItem parent = e.ChangedItem.Parent;
                object value = e.ChangedItem.Value;
                // Top-level rows already go through SelectionView; only rows nested in a property
                // are made again here.
                if (view == null || parent == null || parent.GridItemType != GridItemType.Property)
                    return;
                // The path runs from the top-level property down: "Text" under "Source" gives
                // "Source.Text".
                string path = e.ChangedItem.PropertyDescriptor.Name;
                for (GridItem p = parent; p != null && p.GridItemType == GridItemType.Property; p = p.Parent)
                    path = p.PropertyDescriptor.Name + "." + path;
                // Order matters: the edited object gets its old value back first, then all
                // selected fields get the new one. The new value then becomes the old value of a
                // further edit made without a new selection.
                e.ChangedItem.PropertyDescriptor.SetValue(parent.Value, before);
                canvas.SelectedFields.SetValue(path, value);
                before = value;
            };
            // Fills the grid before the window opens, when no event has fired yet.
            show(null, null);

            Func<string, Func<IField>, ToolStripItem> insert = (name, make) => new ToolStripMenuItem(name, null, (s, e) =>
            {
                // make() runs on each click, so two insertions never share one field object.
                IField field = make();
                if (field == null)
                    return;     // no image file chosen
                canvas.CurrentField = field;
                canvas.Mode = CanvasCtl.enumMode.insert;
            });
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("&File", null,
                new ToolStripMenuItem("&Save", null, (s, e) => canvas.Save()) { ShortcutKeys = Keys.Control | Keys.S },
                new ToolStripMenuItem("&Print to file", null, (s, e) =>
                {
                    // what a printing host hands on: the resolved format, with the fonts and images it uses
                    File.WriteAllText(Path.ChangeExtension(args[0], ".print.xml"), canvas.GetResolvedFormat());
                    // Same rule as the file written just above: label.xml gives label.print.xml.
                    MessageBox.Show("Written " + Path.ChangeExtension(args[0], ".print.xml") + "\nFonts: " + string.Join(", ", canvas.GetScalableFontsInUse())
                        + "\nImages: " + string.Join(", ", canvas.GetImagesInUse()), form.Text);
                }) { ShortcutKeys = Keys.Control | Keys.P }));
            menu.Items.Add(new ToolStripMenuItem("&Edit", null,
                new ToolStripMenuItem("&Undo", null, (s, e) => canvas.Undo()) { ShortcutKeys = Keys.Control | Keys.Z },
                new ToolStripMenuItem("&Redo", null, (s, e) => canvas.Redo()) { ShortcutKeys = Keys.Control | Keys.Y },
                new ToolStripMenuItem("Cu&t", null, (s, e) => canvas.Cut()) { ShortcutKeyDisplayString = "Ctrl+X" },
                new ToolStripMenuItem("&Copy", null, (s, e) => canvas.Copy()) { ShortcutKeyDisplayString = "Ctrl+C" },
                new ToolStripMenuItem("&Paste", null, (s, e) => canvas.Paste()) { ShortcutKeyDisplayString = "Ctrl+V" },
                new ToolStripMenuItem("&Delete", null, (s, e) => canvas.Delete()) { ShortcutKeyDisplayString = "Del" }));
            menu.Items.Add(new ToolStripMenuItem("&View", null,
                new ToolStripMenuItem("Zoom &in", null, (s, e) => canvas.Zoom *= 1.25f) { ShortcutKeys = Keys.Control | Keys.Oemplus },
                new ToolStripMenuItem("Zoom &out", null, (s, e) => canvas.Zoom /= 1.25f) { ShortcutKeys = Keys.Control | Keys.OemMinus },
                new ToolStripMenuItem("&Grid", null, (s, e) => canvas.DrawGrid = !canvas.DrawGrid) { ShortcutKeyDisplayString = "Ctrl+G" }));
            menu.Items.Add(new ToolStripMenuItem("&Insert", null,
                insert("&Text", () => new Text()),
                insert("Text &box", () => new Ralnevan.Drawing.Fields.TextBox()),
                insert("&Barcode", () => new Code128()),
                insert("&Line", () => new Line()),
                insert("B&ox", () => new Box(Point.Empty, new Size(120, 60), 2)),
                insert("&Circle", () => new Circle(Point.Empty, 60, 2)),
                insert("&Ellipse", () => new Ellipse(Point.Empty, 120, 60, 2)),
                insert("&Image", ImageField)));
            // Add order sets docking: the last added docks first. So the menu spans the top, the
            // grid takes the right edge with the splitter beside it, and the Fill canvas gets the
            // rest.
            form.Controls.Add(canvas);
            form.Controls.Add(new Splitter { Dock = DockStyle.Right });
            form.Controls.Add(grid);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// null when the dialog is cancelled; the Insert item then leaves the canvas mode as it is.
        /// </summary>
        static IField ImageField()
        {
            using (OpenFileDialog d = new OpenFileDialog { Filter = "Images|*.png;*.bmp;*.gif;*.jpg" })
                return d.ShowDialog() == DialogResult.OK ? new Ralnevan.Drawing.Fields.Image(d.FileName) : null;
        }
    }
}
