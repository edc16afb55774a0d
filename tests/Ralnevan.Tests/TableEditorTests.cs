/*
 * Drives the table editor end to end: AEPDataTable value checks, undo and redo, clipboard copy and
 * paste, and an AEPDataGridView in a real form, clicked and typed into through the Grid subclass.
 * Work touching controls or the clipboard runs on a single-threaded apartment thread via
 * OnStaThread, and OnShownGrid puts the grid in a shown form. Modal dialogs are answered by
 * OnDialog, which polls open forms on a WinForms timer and must be armed before the call that
 * opens the dialog, since that call blocks until the dialog closes. Tables come from an XML
 * Products table or a one-row semicolon CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Ralnevan.Data;
using Ralnevan.Data.DataSources;
using Ralnevan.Data.Editors;
using Ralnevan.SimpleDB;
using Xunit;

namespace Ralnevan.Tests
{
    // The jobs of examples/TableEditor, through the parts' own code
    public class TableEditorTests
    {
        /// <summary>
        /// Name is the display column and Price sorts numerically; rows A100 Apples 1.50 and B200
        /// Bananas 0.99.
        /// </summary>
        private const string Xml = "<table name=\"Products\" display=\"Name\" selectable=\"true\" timestamp=\"\">"
            + "<column name=\"Code\" format=\"%6s\"/><column name=\"Name\" format=\"%20s\"/><column name=\"Price\" format=\"%8.2f\" sort=\"numeric\"/>"
            + "<row id=\"1\"><c>A100</c><c>Apples</c><c>1.50</c></row><row id=\"2\"><c>B200</c><c>Bananas</c><c>0.99</c></row></table>";

        private static AEPDataTable Products()
        {
            return AEPDataTable.CreateFromTable(Table.Create(Xml));
        }

        /// <summary>
        /// Cells as text via ToString, which keeps a decimal's scale, so 1.50 reads "1.50", not
        /// "1.5".
        /// </summary>
        private static string[] Row(AEPDataTable t, int i)
        {
            return t.Rows[i].ItemArray.Select(o => o.ToString()).ToArray();
        }

        private static AEPDataTable Csv()
        {
            // A new temp file per call; the CSV uses semicolons and a header row, and its columns
            // come back with the %s format.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, "Code;Name;Price\r\nA100;Apples;1.50\r\n");
            CsvDataConnection csv = new CsvDataConnection(file, true);
            return csv.GetDataAsDataTable(csv.GetTables()[0]);
        }

        private static void OnStaThread(Action action)
        {
            Exception error = null;
            // Controls and the clipboard need a single-threaded apartment, so the action runs on a
            // new STA thread; an exception there is kept and rethrown on the calling thread with
            // the original as inner exception, so the test still fails.
            Thread thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception(error.Message, error);
        }

        // Runs test on an STA thread with a grid on table, shown in a form
        private static void OnShownGrid(AEPDataTable table, Action<Grid> test)
        {
            OnStaThread(() =>
            {
                // The form is disposed once the test returns, and the grid with it.
                using (Form form = new Form())
                {
                    Grid grid = new Grid { Dock = DockStyle.Fill };
                    grid.SourceTable = table;
                    form.Controls.Add(grid);
                    form.Show();
                    test(grid);
                }
            });
        }

        [Fact]
        public void OpenedTablesCheckValuesAgainstTheirColumnFormats()
        {
            AEPDataTable table = Products();
            // The last argument picks the column: A1 fits %6s, TOOLONG has 7 characters, 1.505 has
            // three decimals against two, and an 11-digit number fits %12d.
            Assert.True(table.CheckIsValid("A1", 0, 0));
            Assert.False(table.CheckIsValid("TOOLONG", 0, 0));
            Assert.False(table.CheckIsValid("1.505", 0, 2));
            AEPDataTable ids = AEPDataTable.CreateFromTable(Table.Create("<table name=\"Ids\"><column name=\"Id\" format=\"%12d\"/></table>"));
            Assert.True(ids.CheckIsValid("12345678901", 0, 0));

            AEPDataTable csv = Csv();
            Assert.Equal("%s", csv.Columns["Price"].ExtendedProperties["format"]);
            // CSV columns are plain %s, so text of any length passes.
            Assert.True(csv.CheckIsValid("any length of text", 0, 1));
        }

        [Fact]
        public void EditsRowInsertsRemovalsAndColumnChangesAreUndoneAndRedone()
        {
            AEPDataTable table = Products();
            // Four undoable steps in order: a cell edit, a row insert, a row removal, and a change
            // of Price into Cost with %12s.
            table.Rows[0]["Name"] = "Pears";
            DataRow added = table.NewRow();
            added.ItemArray = new object[] { "C300", "Cherries", 4.2m };
            table.InsertRowsAt(new List<DataRow> { added }, 1);
            table.RemoveRows(new List<DataRow> { table.Rows[0] });
            table.ChangeColumnProperties(table.Columns["Price"], new Column.ColumnFormat("%12s"), "Cost", false);
            Assert.Equal(new[] { "Code", "Name", "Cost" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            // The first undo reverts the column change, bringing back its name, decimal type,
            // format and numeric sort; three more revert the removal, insert and edit.
            table.Undo();
            Assert.Equal("%8.2f", table.Columns[2].ExtendedProperties["format"]);
            Assert.Equal(new object[] { "Price", typeof(decimal), "numeric" }, new object[] { table.Columns[2].ColumnName, table.Columns[2].DataType, table.Columns[2].ExtendedProperties["sort"] });
            table.Undo();
            table.Undo();
            table.Undo();
            Assert.Equal(new[] { "A100", "Apples", "1.50" }, Row(table, 0));
            Assert.Equal(2, table.Rows.Count);

            // Redoing all four removes the first row (now Pears) and leaves the inserted Cherries
            // on top.
            for (int i = 0; i < 4; i++)
                table.Redo();
            Assert.Equal(new[] { "Cherries", "Bananas" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
            Assert.Equal("Cost", table.Columns[2].ColumnName);

            // After undoing the column change, removing Code records a new step that drops it from
            // redo, so Price keeps its name.
            table.Undo();
            table.RemoveColumn(table.Columns["Code"]);
            table.Redo(); // nothing left to redo: the undone step was for the columns before
            Assert.Equal(new[] { "Name", "Price" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void RowsAreCopiedPastedAndCellsSetAndAPasteOfOtherColumnsLeavesUndoWorking()
        {
            OnStaThread(() =>
            {
                AEPDataTable table = Products();
                // B200 is copied and pasted at index 0; PasteAt returns the number of rows pasted.
                table.CopyRowsToClipboard(new List<DataRow> { table.Rows[1] });
                Assert.Equal(1, table.PasteAt(0));
                Assert.Equal(new[] { "B200", "Bananas", "0.99" }, Row(table, 0));

                // Each pair is row then column: Name in rows 0 and 2 becomes Kiwis in one step,
                // which one Undo reverts.
                table.SetMultipleFields(new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(0, 1), new KeyValuePair<int, int>(2, 1) }, "Kiwis");
                Assert.Equal(new[] { "Kiwis", "Apples", "Kiwis" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
                table.Undo();
                Assert.Equal(new[] { "Bananas", "Apples", "Bananas" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));

                // Two tab-separated values don't fit the three-column table, so nothing is pasted;
                // the edit after it shows undo still records and reverts.
                Clipboard.SetText("only\ttwo\r\n");
                Assert.Equal(0, table.PasteAt(0));
                table.Rows[0]["Name"] = "Figs";
                table.Undo();
                Assert.Equal("Bananas", table.Rows[0]["Name"]);
            });
        }

        // The grid as the user has it: right clicks open its menus, left clicks on a header sort
        private class Grid : AEPDataGridView
        {
            /// <summary>
            /// A -1 column or row reaches a header cell. The right button press lands 2 pixels
            /// inside the cell's rectangle, and the item is then clicked by name from the grid's
            /// ContextMenuStrip.
            /// </summary>
            public void Menu(int column, int row, string item)
            {
                Rectangle r = GetCellDisplayRectangle(column, row, false);
                OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, r.X + 2, r.Y + 2, 0));
                ContextMenuStrip.Items[item].PerformClick();
            }

            public void Key(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }

            public void HeaderClick(int column)
            {
                OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(column, -1, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)));
            }

            /// <summary>
            /// Selects the cell, starts editing with its text selected, replaces the editor's text
            /// and commits, as a user typing would.
            /// </summary>
            public void Type(int column, int row, string text)
            {
                CurrentCell = this[column, row];
                BeginEdit(true);
                EditingControl.Text = text;
                EndEdit();
            }

            /// <summary>
            /// Collected here so tests can assert no data error was raised.
            /// </summary>
            public readonly List<Exception> DataErrors = new List<Exception>();

            protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
            {
                DataErrors.Add(e.Exception); // the grid's own shows it in a message box
            }
        }

        // Fills in the next dialog of type T (named typeName, if given) once it is shown
        private static void OnDialog<T>(Action<T> fill, string typeName = null) where T : Form
        {
            // A WinForms timer ticks on this thread's message loop, which a modal dialog keeps
            // running, so it fires while the dialog is open; it checks every 50 ms, stops at the
            // first matching form and fills it.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => typeName == null || f.GetType().Name == typeName);
                if (dialog == null)
                    return;
                timer.Stop();
                fill(dialog);
            };
            timer.Start();
        }

        private static void OnColumnDialog(string name, string format)
        {
            // Sets the name and custom format through controls found by name, then confirms with
            // the accept button.
            OnDialog<ColumnFormatProperties>(dialog =>
            {
                dialog.Controls.Find("txtColumnName", true)[0].Text = name;
                dialog.Controls.Find("txtCustomFormatString", true)[0].Text = format;
                ((Button)dialog.AcceptButton).PerformClick();
            });
        }

        private static string[] Columns(AEPDataTable t)
        {
            // Name:format pairs, for example Price:%8.2f.
            return t.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.ExtendedProperties["format"]).ToArray();
        }

        [Fact]
        public void ColumnsAreAddedChangedAndRemovedInTheirDialogAndUndoneAndRedone()
        {
            AEPDataTable table = Csv();
            OnShownGrid(table, grid =>
            {
                // Each answer is armed before the menu click that opens its dialog. Stock is added
                // after Price, Price becomes Cost with %8.2f, and Name is removed, leaving Code,
                // Cost, Stock.
                OnColumnDialog("Stock", "%5d");
                grid.Menu(0, -1, "menuItemAddColumn");
                OnColumnDialog("Cost", "%8.2f");
                grid.Menu(2, -1, "menuItemColumnFormat");
                grid.Menu(1, -1, "menuItemRemoveColumn");
                string[] changed = { "Code:%s", "Cost:%8.2f", "Stock:%5d" };
                Assert.Equal(changed, Columns(table));
                // Price's text 1.50 turned into the decimal 1.50 when the column got %8.2f.
                Assert.Equal(1.50m, table.Rows[0]["Cost"]);

                // Three undos bring back the CSV columns and Name's values; three redos reapply
                // all three changes.
                for (int i = 0; i < 3; i++)
                    grid.Undo();
                Assert.Equal(new[] { "Code:%s", "Name:%s", "Price:%s" }, Columns(table));
                Assert.Equal("Apples", table.Rows[0]["Name"]);
                for (int i = 0; i < 3; i++)
                    grid.Redo();
                Assert.Equal(changed, Columns(table));
                // Code holds A100, and a change to the integer format %5d is refused with
                // AEPDataTableException.
                Assert.Throws<AEPDataTableException>(() => table.ChangeColumnProperties(table.Columns["Code"], new Column.ColumnFormat("%5d"), "Code", false));
            });
        }

        [Fact]
        public void ValuesTypedIntoTheNewRowAddRowsAndEachTypedValueIsCheckedAgainstItsColumnFormat()
        {
            OnShownGrid(Products(), grid =>
            {
                // Typing into the new row adds a row. C300-long is longer than %6s: it is stored,
                // and the cell shows Invalid value instead of raising a data error. Moving across
                // the new row adds nothing; only typing Dates adds a fourth row.
                grid.Type(1, grid.NewRowIndex, "Cherries");
                grid.Type(0, 2, "C300-long");
                grid.CurrentCell = grid[0, grid.NewRowIndex];
                grid.CurrentCell = grid[1, grid.NewRowIndex];
                grid.Type(1, grid.NewRowIndex, "Dates");

                Assert.Empty(grid.DataErrors);
                Assert.Equal(new[] { "C300-long", "Cherries", "" }, Row(grid.SourceTable, 2));
                Assert.Equal(new[] { "", "Dates", "" }, Row(grid.SourceTable, 3));
                Assert.Equal(new[] { 4, 5 }, new[] { grid.SourceTable.Rows.Count, grid.Rows.Count }); // and the * row
                Assert.True(string.IsNullOrEmpty(grid[1, 2].ErrorText));
                Assert.Equal("Invalid value", grid[0, 2].ErrorText);
            });
        }

        [Fact]
        public void TheCursorMovesAlongTheNewRowOfATableWithNoRows()
        {
            // With no rows the grid holds only its new row; moving across it leaves the table
            // empty.
            OnShownGrid(AEPDataTable.CreateFromTable(Table.Create("<table name=\"T\"><column name=\"Code\" format=\"%6s\"/><column name=\"Name\" format=\"%20s\"/></table>")), grid =>
            {
                grid.CurrentCell = grid[0, 0];
                grid.CurrentCell = grid[1, 0];
                Assert.Equal(new[] { 0, 1 }, new[] { grid.SourceTable.Rows.Count, grid.Rows.Count });
            });
        }

        [Fact]
        public void DelPassesOverTheNewRowAndCopyRowsTakesTheRowsSelected()
        {
            OnShownGrid(Products(), grid =>
            {
                // Row 0's Name and a new-row cell are selected; Delete clears that Name and passes
                // over the new row.
                grid.CurrentCell = grid[1, 0];
                grid[1, grid.NewRowIndex].Selected = true;
                grid.Key(Keys.Delete);
                Assert.Equal(new[] { "A100", "", "1.50" }, Row(grid.SourceTable, 0));
                // Added straight to the table, so the grid shows it as row 2.
                grid.SourceTable.Rows.Add("C300", "Cherries", 4.20m);

                // Rows 1, 2 and the new row are selected; the copy holds only the two real rows,
                // one tab-separated line each, sorted because their order isn't asserted.
                grid.CurrentCell = grid[0, 1];
                grid.Rows[1].Selected = true;
                grid.Rows[2].Selected = true;
                grid.Rows[grid.NewRowIndex].Selected = true;
                grid.Menu(-1, 1, "menuItemCopyRows");
                string[] copied = Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { "B200\tBananas\t0.99", "C300\tCherries\t4.20" }, copied.OrderBy(l => l));
            });
        }

        [Fact]
        public void GridFindsAndFindsNextEditsACellInItsDialogZoomsAndSorts()
        {
            OnShownGrid(Products(), grid =>
            {
                // Each call steps to the next match and returns the current cell's value.
                Func<object> next = () => { grid.FindNext(); return grid.CurrentCell.Value; };
                // A100 matches "a", so this search ignores case; matches run A100, Apples,
                // Bananas.
                grid.Find("a", false);
                Assert.Equal(new object[] { "A100", "Apples", "Bananas" }, new[] { next(), next(), next() });

                // Armed before the menu click; types a two-line value and presses the OK button.
                OnDialog<CellEditDialog>(dialog =>
                {
                    dialog.Controls.OfType<TextBox>().Single().Text = "Apples\r\nred";
                    dialog.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
                });
                grid.Menu(1, 0, "menuItemEditCellValue");
                Assert.Equal("Apples\r\nred", grid.SourceTable.Rows[0]["Name"]);

                float size = grid.CurrentFontSize;
                grid.ZoomIn();
                Assert.True(grid.CurrentFontSize > size);

                // Sorting by the numeric Price puts B200 (0.99) on top; a second click puts A100
                // back on top.
                grid.HeaderClick(2);
                Assert.Equal("B200", grid[0, 0].Value);
                grid.Find("a", false); // the first row is shown second now
                Assert.Equal(new object[] { "A100", "Apples\r\nred", "Bananas" }, new[] { next(), next(), next() });
                grid.HeaderClick(2);
                Assert.Equal("A100", grid[0, 0].Value);

                // Under de-DE, 0.99 is shown as 0,99, and searching that text finds the Price cell
                // holding 0.99.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                grid.Find("0,99", false);
                Assert.Equal(0.99m, next());
            });
        }

        // Imports a CSV file of text through File > Import; gives the title of the message shown then
        private static string Import(Grid grid, string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, text);
            string title = null;
            OnDialog<FormImportData>(dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = file;
                // The message box handler is armed before the accept click, since that click
                // blocks until the box is closed; title stays null if no box appears.
                OnDialog<Form>(box => { title = box.Text; box.Close(); }, "MessageBoxForm");
                ((Button)dialog.AcceptButton).PerformClick();
            });
            // Returns once the import dialog has closed, by which time the message box was read
            // and closed.
            grid.ShowImportDialog();
            return title;
        }

        [Fact]
        public void FileImportLoadsTheCsvRowsIntoTheOpenTableWithItsColumnFormats()
        {
            OnShownGrid(Products(), grid =>
            {
                // The CSV row replaces both rows while the table keeps its own formats, so 2.75
                // becomes a decimal, and its display column stays Name.
                Import(grid, "Code;Name;Price\r\nE500;Elderberries;2.75\r\n");
                Assert.Equal(new[] { "Code:%6s", "Name:%20s", "Price:%8.2f" }, Columns(grid.SourceTable));
                Assert.Equal(new object[] { "E500", "Elderberries", 2.75m }, grid.SourceTable.Rows.Cast<DataRow>().Single().ItemArray);
                Assert.Equal("Name", grid.SourceTable.DisplayColumn);
            });
        }

        [Fact]
        public void AFileImportOfAValueTheColumnRefusesIsReportedAsFailed()
        {
            OnShownGrid(Products(), grid =>
            {
                // One unparsable price fails the whole import: the title is Error, both original
                // rows stay, and the grid's BindingSource still points at the same table.
                Assert.Equal("Error", Import(grid, "Code;Name;Price\r\nE500;Elderberries;2.75\r\nF600;Figs;cheap\r\n"));
                Assert.Equal(new[] { "A100", "B200" }, grid.SourceTable.Rows.Cast<DataRow>().Select(r => r["Code"]));
                Assert.Same(grid.SourceTable, ((BindingSource)grid.DataSource).DataSource);
            });
        }

        [Fact]
        public void ACsvImportedTableIsExportedToExcel()
        {
            AEPDataTable table = Csv();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            bool success = false;
            ManualResetEvent done = new ManualResetEvent(false);

            // The callback gets a message, a success flag and an exception; the test waits up to
            // 30 seconds for it.
            ExcelInteropWrapper.ExportToFile(file, table, (msg, ok, ex) => { success = ok; done.Set(); });

            Assert.True(done.WaitOne(30000));
            Assert.True(success);
            // The written file reads back as tab-separated lines of the header and the row.
            Assert.Equal(new[] { "Code\tName\tPrice", "A100\tApples\t1.50" }, File.ReadAllLines(file));
        }

        [Fact]
        public void ASavedTableOpensAgainWithItsColumnsFormatsAndRows()
        {
            AEPDataTable table = Products();
            // Renamed to Title with %30s before saving; the save goes through a SimpleDB Table,
            // its XML, and back.
            table.ChangeColumnProperties(table.Columns["Name"], new Column.ColumnFormat("%30s"), "Title", false);
            table.Rows.Add("C300", "Cherries", 4.20m);

            AEPDataTable again = AEPDataTable.CreateFromTable(Table.Create(Table.Create(table).WriteXml()));

            // Format, numeric sort and display column all follow the renamed column, and decimal
            // 4.20 keeps its two places.
            Assert.Equal(new[] { "Code:%6s", "Title:%30s", "Price:%8.2f" }, again.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.ExtendedProperties["format"]));
            Assert.Equal("numeric", again.Columns["Price"].ExtendedProperties["sort"]);
            Assert.Equal("Title", again.DisplayColumn);
            Assert.Equal(new[] { "C300", "Cherries", "4.20" }, Row(again, 2));
        }
    }
}
