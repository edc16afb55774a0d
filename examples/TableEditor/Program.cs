using System;
using System.IO;
using System.Windows.Forms;
using Ralnevan.Data;
using Ralnevan.Data.DataSources;
using Ralnevan.SimpleDB;

namespace TableEditor
{
    // The host of AEPDataGridView: opens FILE (SimpleDB table XML or .csv), saves it as SimpleDB table XML.
    // Editing, undo/redo (Ctrl+Z/Y), copy/paste, find (Ctrl+F, F3), import/export (Ctrl+I/E),
    // sort and the row, cell and column menus are the grid's own.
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
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("&File", null,
                new ToolStripMenuItem("&Save", null, (s, e) =>
                {
                    grid.EndEdit();
                    File.WriteAllText(file, Table.Create(grid.SourceTable).WriteXml());
                    form.Text = "TableEditor - " + file + " (saved)";
                }, Keys.Control | Keys.S)));
            menu.Items.Add(new ToolStripMenuItem("&View", null,
                new ToolStripMenuItem("Zoom &in", null, (s, e) => grid.ZoomIn(), Keys.Control | Keys.Add),
                new ToolStripMenuItem("Zoom &out", null, (s, e) => grid.ZoomOut(), Keys.Control | Keys.Subtract)));
            form.Controls.Add(grid);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            Application.Run(form);
            return 0;
        }
    }
}
