/*
 * Exports a DataTable to an Excel workbook by driving Excel through COM on a separate foreground
 * thread. ExportToFile packs its arguments into an ExportInfo and starts TExportToFile. That
 * method checks that the target file is not locked, starts a hidden Excel instance, writes a bold
 * header row, fills the data rows in one array assignment, styles and sizes each column, saves as
 * .xls or .xlsx and shuts Excel down. Every outcome is reported through the caller's
 * ExportCallback, invoked on the export thread rather than the caller's. The worker runs under
 * en-US while Excel is in use and restores its previous culture before each callback or return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using ApplicationException=System.ApplicationException;
using Range=Microsoft.Office.Interop.Excel.Range;
using System.Diagnostics;
using Workbook=Microsoft.Office.Interop.Excel.Workbook;
using Worksheet=Microsoft.Office.Interop.Excel.Worksheet;
using static Ralnevan.SimpleDB.Column;

namespace Ralnevan.Data.DataSources
{
    /// <summary>
    /// Holds no state of its own; each export creates its own thread, Excel application and
    /// workbook.
    /// </summary>
    public static class ExcelInteropWrapper
    {
        /// <summary>
        /// The maximum column width in Excel units
        /// </summary>
        public const double MAX_COLUMNWIDTH = 80;

        /// <summary>
        /// A delegate that you need to define in your method if you want progress/finish notifications from the export
        /// </summary>
        /// <param name="msg">The message to display in a label or tooltip. 
        /// Will contain a finish message or an error message if success is false</param>
        /// <param name="success">A flag stating whether the export succeeded or not</param>
        /// <param name="exception">The exception that was thrown if success is false</param>
        public delegate void ExportCallback(string msg, bool success, Exception exception);

        /// <summary>
        /// Exports data to an Excel spreadsheet
        /// </summary>
        /// <param name="filename">The filename to export to. Must have either .xls or .xlsx extension for Excel versions based on filetype</param>
        /// <param name="table">A datatable with data to export</param>
        /// <param name="callback">A method handling progress and status notifications</param>
        public static void ExportToFile(string filename, DataTable table, ExportCallback callback)
        {
            // ParameterizedThreadStart accepts a single object, which is why the three arguments
            // travel together in an ExportInfo.
            ParameterizedThreadStart ts = TExportToFile;
            // A foreground thread keeps the process alive until the export ends; only the UI
            // culture is copied from the caller, and callbacks run on this new thread, not the
            // caller's.
            Thread t = new Thread(ts)
                           {
                               IsBackground = false,
                               Name = "ExportThread",
                               CurrentUICulture = Thread.CurrentThread.CurrentUICulture
                           };
            // Returns at once, so completion or failure is known only through the callback.
            t.Start(new ExportInfo
                        {
                            filename = filename,
                            table = table,
                            callback = callback
                        });
        }

        private static void TExportToFile(object o)
        {
            ExportInfo info = (ExportInfo) o;
            String filename = info.filename;
            DataTable table = info.table;

            Stopwatch sw = new Stopwatch();
            String decimalSeparator;
            // Captured before the culture switch below; numeric cells are later rendered under
            // en-US, and their '.' is replaced by this separator.
            decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Saved so that every exit path, including both catch blocks, can put it back on the
            // thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            _Application app = null;
            Workbook newWorkbook = null;
            try
            {
                sw.Start();

                bool fileExists = File.Exists(filename);
                if (fileExists)
                {
                    try
                    {
                        // Opening for write with FileShare.None throws an IOException while
                        // another process holds the file; the stream is closed straight away
                        // because the open only tests the lock.
                        using (FileStream fs = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                        {
                            fs.Close();
                        }
                    }
                    catch (IOException ioe)
                    {
                        // Wrapped so that the dedicated catch below reports a fixed 'file in use'
                        // message instead of going through the generic failure path.
                        throw new FileUsedByAnotherProcessException(ioe.Message, ioe);
                    }
                }

                // From here until each exit the thread runs under en-US, which also fixes how
                // DataRow values are turned into strings in the fill loop.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                try
                {
                    // A COMException while creating the application ends the export through the
                    // callback here, without reaching the outer catch.
                    app = new ApplicationClass();
                }
                catch (COMException ex)
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Exception excelNotFound = null;
                    // REGDB_E_CLASSNOTREG: Excel is not installed
                    if ((0x80040154L & ex.ErrorCode) == 0x80040154L)
                    {
                        // For any other COM error code excelNotFound stays null, so the callback
                        // receives success false and no exception.
                        excelNotFound = new ExcelNotFoundException();
                    }
                    if (info.callback != null) info.callback("", false, excelNotFound);
                    return;
                }
                // A null application is reported the same way, with an empty message and no
                // exception.
                if (app == null)
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    if (info.callback != null) info.callback("", false, null);
                    return;
                }

                Workbooks wbs = app.Workbooks;
                if (fileExists)
                {
                    // The existing file is deleted and fileExists is cleared, so from here the
                    // export follows the new-file path: a fresh workbook, per-column styles and
                    // SaveAs.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                        fileExists = false;
                        newWorkbook = wbs.Add(1);
                    }
                }
                else
                {
                    newWorkbook = wbs.Add(1);
                }
                app.Visible = false;
                if (wbs != null)
                {
                    Marshal.ReleaseComObject(wbs);
                    wbs = null;
                }
                Sheets sheets = newWorkbook.Worksheets;
                // Sheet indexes are 1-based; the first sheet is renamed to the DataTable's
                // TableName.
                Worksheet worksheet = (Worksheet)sheets.get_Item(1);
                worksheet.Name = table.TableName;
                if (sheets != null)
                {
                    Marshal.ReleaseComObject(sheets);
                    sheets = null;
                }

                if (worksheet == null)
                {
                    sw.Stop();
                    app.Quit();
                    Marshal.FinalReleaseComObject(app);
                    app = null;
                    Thread.CurrentThread.CurrentCulture = culture;
                    return;
                }

                // Starts at 1 because cells are 1-based and is incremented after each use; a
                // 3-column table leaves it at 4, so the header range runs from cells[1,1] to
                // cells[1,3].
                int cols = 1;
                Range cells = worksheet.Cells;
                foreach (DataColumn col in table.Columns)
                {
                    String columnHeader = col.ColumnName;
                    Range cell = (Range)cells[1, cols++];
                    cell.Value2 = columnHeader;
                    Marshal.ReleaseComObject(cell);
                    cell = null;
                }
                Marshal.ReleaseComObject(cells);
                cells = null;
                // Cells is fetched again because the previous reference was just released.
                cells = worksheet.Cells;
                Object start = cells[1, 1];
                Object end = cells[1, cols - 1];
                Marshal.ReleaseComObject(cells);
                cells = null;

                Range headers = worksheet.get_Range(start, end);
                Marshal.ReleaseComObject(start);
                start = null;
                Marshal.ReleaseComObject(end);
                end = null;

                // The Font is read before the header range is released; setting Bold on it bolds
                // the whole header row.
                Font boldFont = headers.Font;
                Marshal.ReleaseComObject(headers);
                headers = null;
                boldFont.Bold = true;
                Marshal.ReleaseComObject(boldFont);
                boldFont = null;

                // Clear any old data...
                if (fileExists)
                {
                    // Offsetting the used range down one row moves past the header, and assigning
                    // Missing.Value empties it; a used range of a single cell is left alone.
                    Range usedRange = worksheet.UsedRange;
                    if (usedRange.Count > 1)
                    {
                        Range offset = usedRange.get_Offset(1, 0);
                        offset.Value2 = Missing.Value;
                        Marshal.ReleaseComObject(offset);
                        offset = null;
                    }
                    Marshal.ReleaseComObject(usedRange);
                    usedRange = null;
                }

                // Write out each column and its data as a continuous array of values, not individual cells
                int rows = 0;
                // Indexed [row, column] from 0, in the order in which DataTable.Rows and Columns
                // enumerate.
                Object[,] valueArray = new Object[table.Rows.Count, table.Columns.Count];
                // Records for each column whether any value reached 255 characters, which later
                // decides between the General and the text format.
                Dictionary<DataColumn, bool> hasLongTexts = new Dictionary<DataColumn, bool>();
                foreach (DataColumn c in table.Columns)
                {
                    hasLongTexts.Add(c, false);
                }
                foreach (DataRow r in table.Rows)
                {
                    for (int j = 0; j < r.ItemArray.Length; j++)
                    {
                        // rows doubles as the current row index because it only advances at the
                        // end of each pass over r.
                        string value = table.Rows[rows][j].ToString();
                        if(value.Length >= 255)
                        {
                            hasLongTexts[table.Columns[j]] = true;
                        }
						
						// Every column needs a 'format' extended property: a missing one makes
						// ToString throw, and the export then ends through the generic catch.
						string columnFormat = table.Columns[j].ExtendedProperties["format"].ToString();
                        ColumnFormat cf = new ColumnFormat(columnFormat);
                        switch (cf.DataType.Name.ToLower())
                        {
                            case "single":
                            case "float":
                            case "double":
                            case "decimal":
                                // Example: 3.5 rendered under en-US is '3.5'; if the captured
                                // separator is ',', the cell receives the string '3,5'.
                                value = value.Replace(".", decimalSeparator);
                                break;
                        }
						
                        valueArray[rows, j] = value;
                    }
                    rows++;
                }
                cells = worksheet.Cells;
                // Styles are created only when the workbook is new.
                if (!fileExists)
                {
                    //Set cells to one column at a time
                    int i = 1;
                    foreach (DataColumn c in table.Columns)
                    {
                        Object start1 = null;
                        Object end1 = null;
                        /*** check if the column value is overwrites excel settings to format number formats***/
                        Styles styles = newWorkbook.Styles;
                        Microsoft.Office.Interop.Excel.Style cellStyle;
                        // Each column gets its own named workbook style, Style1, Style2 and so on,
                        // so setting one column's format leaves the others untouched.
                        cellStyle = styles.Add("Style" + i, Missing.Value);
                        Marshal.ReleaseComObject(styles);
                        styles = null;

                        string columnFormat = c.ExtendedProperties["format"].ToString();
                        ColumnFormat cf = new ColumnFormat(columnFormat);
                        switch (cf.DataType.Name.ToLower())
                        {
                            case "single":
                            case "float":
                            case "double":
                            case "decimal":
                                // '@' is Excel's text number format, so the localized decimal
                                // strings stay exactly as written.
                                cellStyle.NumberFormat = "@";
                                break;

                            default:
                                // if column has long texts or general settings then restore general settings
                                if (hasLongTexts[c])
                                {
                                    // Only columns with a value of 255 characters or more get
                                    // General; all other columns outside the four floating types
                                    // are formatted as text.
                                    cellStyle.NumberFormat = "General";
                                }
                                else
                                {
                                    cellStyle.NumberFormat = "@";
                                }
                                break;
                        }
                        Marshal.ReleaseComObject(cellStyle);
                        cellStyle = null;
 
 
                        // The style covers the data rows below the header, rows 2 to rows + 1; for
                        // example, 5 data rows give rows 2 through 6.
                        start1 = cells[2, i];
                        end1 = cells[rows + 1, i];
                        Range cell1 = worksheet.get_Range(start1, end1);
                        Marshal.FinalReleaseComObject(start1);
                        Marshal.FinalReleaseComObject(end1);
                        start1 = null;
                        end1 = null;

                        // A style is applied by name, which is why the same "Style" + i string is
                        // built again here.
                        cell1.Style = ("Style" + i);
                        Marshal.FinalReleaseComObject(cell1);
                        cell1 = null;
                        i++;
                    }
                }
                ////if we want to write everything at once stick to this
                Object vstart = cells[2, 1];
                Object vend = cells[rows + 1, table.Columns.Count];
                Range writeRange = null;
                writeRange = worksheet.get_Range(vstart, vend);
                Marshal.ReleaseComObject(vstart);
                Marshal.ReleaseComObject(vend);
                vstart = null;
                vend = null;
                if (rows > 0) // no rows: the range would be the header row
                {
                    writeRange.Value2 = valueArray;
                }

                //format columns
                for (int j = 1; j <= valueArray.GetLength(1); j++)
                {
                    // j runs 1-based up to valueArray's second dimension, which equals the table's
                    // column count.
                    Object start3 = null;
                    Object end3 = null;
                    start3 = cells[2, j];
                    end3 = cells[rows + 1, j];
                    Range entireRange = worksheet.get_Range(start3, end3);
                    Marshal.FinalReleaseComObject(start3);
                    start3 = null;
                    Marshal.FinalReleaseComObject(end3);
                    end3 = null;

                    // AutoFit acts on the entire column, so the header text also counts towards
                    // the width.
                    Range col2 = entireRange.EntireColumn;
                    col2.AutoFit();

                    // A column still wider than MAX_COLUMNWIDTH after AutoFit is set to that width
                    // and given wrapped text.
                    if ((double)col2.ColumnWidth > MAX_COLUMNWIDTH)
                    {
                        col2.ColumnWidth = MAX_COLUMNWIDTH;
                        col2.WrapText = true;
                    }

                    Marshal.FinalReleaseComObject(col2);
                    col2 = null;
                    Marshal.FinalReleaseComObject(entireRange);
                    entireRange = null;
                }
                if (cells != null)
                {
                    Marshal.FinalReleaseComObject(cells);
                    cells = null;
                }
                if (fileExists)
                {
                    newWorkbook.Save();
                }
                else
                {
                    // The extension test is case-insensitive: 'report.XLS' is saved as
                    // xlWorkbookNormal, and any other name is saved as xlOpenXMLWorkbook.
                    if (filename.ToLower().EndsWith(".xls"))
                    {
                        newWorkbook.SaveAs(filename, XlFileFormat.xlWorkbookNormal, Missing.Value, Missing.Value,
                                           Missing.Value, Missing.Value, XlSaveAsAccessMode.xlExclusive, Missing.Value,
                                           Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    }
                    else
                    {
                        newWorkbook.SaveAs(filename, XlFileFormat.xlOpenXMLWorkbook, Missing.Value, Missing.Value,
                                           Missing.Value, Missing.Value, XlSaveAsAccessMode.xlExclusive, Missing.Value,
                                           Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    }
                }

                // Closed with SaveChanges false, since the workbook was saved just above.
                if (newWorkbook != null)
                {
                    ((_Workbook)newWorkbook).Close(false, Missing.Value, Missing.Value);
                    Marshal.ReleaseComObject(newWorkbook);
                    newWorkbook = null;
                }
                if (worksheet != null)
                {
                    Marshal.ReleaseComObject(worksheet);
                    worksheet = null;
                }
                if (app != null)
                {
                    // Quit asks Excel to exit, and FinalReleaseComObject drops the wrapper's
                    // reference count to zero.
                    app.Quit();
                    Marshal.FinalReleaseComObject(app);
                    app = null;
                }
                // Collecting, waiting for finalizers and collecting again finalizes COM wrappers
                // that were never released explicitly, such as intermediates from chained property
                // reads, so that the Excel process can end.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                sw.Stop();
                String msg = String.Format("Export finished!", rows.ToString(), sw.ElapsedMilliseconds / 1000f);
                Thread.CurrentThread.CurrentCulture = culture;
                // The success callback comes only after Excel has been shut down and the culture
                // restored.
                if (info.callback != null) info.callback(msg, true, null);
            }
            catch (FileUsedByAnotherProcessException ioe)
            {
                sw.Stop();
                Thread.CurrentThread.CurrentCulture = culture;
                if (info.callback != null) info.callback("The file is already in use by another process. Please close the file and try again.", false, ioe);
            }
            catch (Exception e)
            {
                // A COMException from Close or Quit is swallowed so that the original exception
                // still reaches the callback.
                sw.Stop();
                try
                {
                    // Excel keeps running hidden unless it quits; an unsaved workbook would stop it with a question
                    if (newWorkbook != null) ((_Workbook)newWorkbook).Close(false, Missing.Value, Missing.Value);
                    if (app != null) app.Quit();
                }
                catch (COMException)
                {
                }
                // The application reference is released even when Quit failed.
                if (app != null) Marshal.FinalReleaseComObject(app);
                Thread.CurrentThread.CurrentCulture = culture;
                if (info.callback != null) info.callback("", false, e);
            }
        }

        // Release only what is a COM object: Marshal throws on any other object (as on a stand-in for Excel)
        private static class Marshal
        {
            /// <summary>
            /// Returns the remaining reference count from the runtime's Marshal, or 0 when the
            /// object is not a COM object.
            /// </summary>
            public static int ReleaseComObject(object o)
            {
                return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0;
            }

            /// <summary>
            /// Same check as ReleaseComObject, but it drops the wrapper's count to zero in one
            /// call.
            /// </summary>
            public static int FinalReleaseComObject(object o)
            {
                return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o) : 0;
            }
        }

        /// <summary>
        /// Carries ExportToFile's three arguments to the worker thread as a single object.
        /// </summary>
        private struct ExportInfo
        {
            public String filename;
            public DataTable table;
            public ExportCallback callback;
        }
    }
}
