using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Ralnevan.Data;
using Ralnevan.Data.DataSources;
using Ralnevan.Data.Editors;
using Ralnevan.SimpleDB;

namespace TableEditor
{
    // The host of AEPDataGridView: opens FILE (SimpleDB table XML or .csv), saves it as SimpleDB table XML.
    // Editing, copy/paste (Ctrl+C/V, Del), sort and the row, cell and column menus are the grid's own;
    // the menu calls its public commands.
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: TableEditor FILE.xml|FILE.csv");
                return 2;
            }
            string file = args[0];
            AEPDataTable table;
            // Only the connection's first table is read. The file then saved is the .xml beside
            // it, never the .csv: data.csv saves to data.xml.
            if (Path.GetExtension(file).ToLower() == ".csv")
            {
                CsvDataConnection csv = new CsvDataConnection(file, true);
                table = csv.GetDataAsDataTable(csv.GetTables()[0]);
                file = Path.ChangeExtension(file, ".xml");
            }
            else
            {
                table = AEPDataTable.CreateFromTable(Table.Create(File.ReadAllText(file)));
            }

            Application.EnableVisualStyles();
            Form form = new Form { Text = "TableEditor - " + file, Width = 800, Height = 500 };
            AEPDataGridView grid = new AEPDataGridView { Dock = DockStyle.Fill };
            grid.SourceTable = table;
            // Mono's DataGridView keeps its columns when the table's columns change: the grid rebinds them
            ((BindingSource)grid.DataSource).ListChanged += (s, e) =>
            {
                // PropertyDescriptorAdded and the values after it are the column changes (added,
                // deleted, changed); row changes come before it. BeginInvoke lets the current
                // change notification finish before the rebind.
                if (e.ListChangedType >= ListChangedType.PropertyDescriptorAdded)
                    grid.BeginInvoke((MethodInvoker)grid.SourceTable.UpdateBinding);
            };
            // the grid's own Ctrl keys also start a cell edit under Mono: the menu takes them first
            // (ShortcutKeys set as a property: Mono drops the constructor's keys)
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("&File", null,
                new ToolStripMenuItem("&Save", null, (s, e) =>
                {
                    // Commits a cell still being edited, so that its value is in the file; Import
                    // and Export do the same first.
                    grid.EndEdit();
                    // Always written as SimpleDB table XML, whatever format was opened.
                    File.WriteAllText(file, Table.Create(grid.SourceTable).WriteXml());
                    form.Text = "TableEditor - " + file + " (saved)";
                }) { ShortcutKeys = Keys.Control | Keys.S },
                new ToolStripMenuItem("&Import...", null, (s, e) => { grid.EndEdit(); grid.ShowImportDialog(); }) { ShortcutKeys = Keys.Control | Keys.I },
                new ToolStripMenuItem("&Export...", null, (s, e) => { grid.EndEdit(); grid.ShowExportDialog(); }) { ShortcutKeys = Keys.Control | Keys.E }));
            menu.Items.Add(new ToolStripMenuItem("&Edit", null,
                // Undo cancels a cell edit, after which Mono leaves the grid without keyboard focus
                new ToolStripMenuItem("&Undo", null, (s, e) => { grid.Undo(); grid.Focus(); }) { ShortcutKeys = Keys.Control | Keys.Z },
                new ToolStripMenuItem("&Redo", null, (s, e) => { grid.Redo(); grid.Focus(); }) { ShortcutKeys = Keys.Control | Keys.Y },
                new ToolStripMenuItem("&Find...", null, (s, e) =>
                {
                    // A new dialog on each open, disposed once it closes, so its handlers are
                    // never added twice.
                    FindDialog find = new FindDialog();
                    find.OnFirstFind += grid.Find;
                    find.OnFindNext += (o, a) => grid.FindNext();
                    find.ShowDialog(form);
                    find.Dispose();
                }) { ShortcutKeys = Keys.Control | Keys.F },
                new ToolStripMenuItem("Find &next", null, (s, e) => grid.FindNext()) { ShortcutKeys = Keys.F3 }));
            menu.Items.Add(new ToolStripMenuItem("&View", null,
                new ToolStripMenuItem("Zoom &in", null, (s, e) => grid.ZoomIn()) { ShortcutKeys = Keys.Control | Keys.Add },
                new ToolStripMenuItem("Zoom &out", null, (s, e) => grid.ZoomOut()) { ShortcutKeys = Keys.Control | Keys.Subtract }));
            form.Controls.Add(grid);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            // Mono's grid also starts a cell edit on the release of a letter key: it gets no key releases
            form.KeyPreview = true;
            form.KeyUp += (s, e) => e.Handled = true;
            Application.Run(form);
            return 0;
        }
    }
}
