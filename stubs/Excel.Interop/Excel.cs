// Stands in for Microsoft.Office.Interop.Excel (Excel, a host program not on this machine):
// only the members ExcelInteropWrapper calls. Workbooks keep their cells in memory; SaveAs and
// Save write the used cells of every sheet to the file as tab-separated lines, one line a row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143,
        xlOpenXMLWorkbook = 51
    }

    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3
    }

    public interface _Application
    {
        Workbooks Workbooks { get; }
        bool Visible { get; set; }
        void Quit();
    }

    public class ApplicationClass : _Application
    {
        private readonly Workbooks _workbooks = new Workbooks();

        public Workbooks Workbooks
        {
            get { return _workbooks; }
        }

        public bool Visible { get; set; }

        /// <summary>
        /// Here Quit only empties the workbook list; Excel ends its application.
        /// </summary>
        public void Quit()
        {
            _workbooks.Items.Clear();
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Items = new List<Workbook>();

        /// <summary>
        /// The template argument is ignored in this stub; Excel can base the new workbook on a
        /// template file it names.
        /// </summary>
        public Workbook Add(object template)
        {
            Workbook workbook = new Workbook();
            Items.Add(workbook);
            return workbook;
        }
    }

    public class _Workbook
    {
        private readonly Sheets _worksheets = new Sheets();
        private readonly Styles _styles = new Styles();
        private string _fullName;

        internal _Workbook()
        {
            _worksheets.Items.Add(new Worksheet { Name = "Sheet1" });
        }

        public Sheets Worksheets
        {
            get { return _worksheets; }
        }

        public Styles Styles
        {
            get { return _styles; }
        }

        public void Save()
        {
            if (_fullName == null)
                throw new InvalidOperationException("The workbook has no file yet.");
            Write(_fullName);
        }

        /// <summary>
        /// All arguments but Filename are ignored, so the file is always tab-separated text; Excel
        /// writes the format that FileFormat asks for.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            _fullName = (string)Filename;
            Write(_fullName);
        }

        /// <summary>
        /// The workbook stays in Workbooks after Close and Filename is ignored, unlike Excel, which
        /// removes it and can save under that name.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (SaveChanges is bool && (bool)SaveChanges)
                Save();
        }

        private void Write(string fileName)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Worksheet sheet in _worksheets.Items)
            {
                int rows, columns;
                sheet.GetUsedSize(out rows, out columns);
                for (int r = 1; r <= rows; r++)
                {
                    for (int c = 1; c <= columns; c++)
                    {
                        if (c > 1)
                            sb.Append('\t');
                        sb.Append(Convert.ToString(sheet.GetCell(r, c), CultureInfo.InvariantCulture));
                    }
                    sb.Append("\r\n");
                }
            }
            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }
    }

    public class Workbook : _Workbook
    {
    }

    public class Sheets
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        /// <summary>
        /// Only a number works here; a sheet name, which Excel also accepts, makes Convert.ToInt32
        /// throw.
        /// </summary>
        public object get_Item(object Index)
        {
            return Items[Convert.ToInt32(Index) - 1];
        }
    }

    public class Styles
    {
        private readonly Dictionary<string, Style> _items = new Dictionary<string, Style>();

        public Style Add(string Name, object BasedOn)
        {
            Style style = new Style { Name = Name };
            _items.Add(Name, style);
            return style;
        }
    }

    public class Style
    {
        public string Name { get; set; }
        public object NumberFormat { get; set; }
    }

    public class Font
    {
        public object Bold { get; set; }
    }

    public class _Worksheet
    {
        internal const double StandardWidth = 8.43;
        private readonly Dictionary<long, object> _cells = new Dictionary<long, object>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();

        public string Name { get; set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, 1048576, 16384); }
        }

        public Range UsedRange
        {
            get
            {
                int rows, columns;
                GetUsedSize(out rows, out columns);
                return new Range(this, 1, 1, Math.Max(rows, 1), Math.Max(columns, 1));
            }
        }

        /// <summary>
        /// Both cells must be Range objects; an address string such as "A1", which Excel accepts,
        /// fails the cast.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = (Range)Cell1;
            Range last = Cell2 == null || Cell2 == Missing.Value ? first : (Range)Cell2;
            return new Range(this, Math.Min(first.Row, last.Row), Math.Min(first.Column, last.Column),
                Math.Max(first.LastRow, last.LastRow), Math.Max(first.LastColumn, last.LastColumn));
        }

        internal object GetCell(int row, int column)
        {
            object value;
            return _cells.TryGetValue(Key(row, column), out value) ? value : null;
        }

        internal void SetCell(int row, int column, object value)
        {
            if (value == null || value == Missing.Value)
                _cells.Remove(Key(row, column));
            else
                _cells[Key(row, column)] = value;
        }

        internal void Clear(int row, int column, int lastRow, int lastColumn)
        {
            foreach (long key in new List<long>(_cells.Keys))
            {
                int r = (int)(key >> 16), c = (int)(key & 0xFFFF);
                if (r >= row && r <= lastRow && c >= column && c <= lastColumn)
                    _cells.Remove(key);
            }
        }

        internal IEnumerable<KeyValuePair<long, object>> UsedCells
        {
            get { return _cells; }
        }

        internal void GetUsedSize(out int rows, out int columns)
        {
            rows = 0;
            columns = 0;
            foreach (long key in _cells.Keys)
            {
                rows = Math.Max(rows, (int)(key >> 16));
                columns = Math.Max(columns, (int)(key & 0xFFFF));
            }
        }

        internal static long Key(int row, int column)
        {
            return ((long)row << 16) | (uint)column;
        }
    }

    public class Worksheet : _Worksheet
    {
    }

    public class Range
    {
        private readonly _Worksheet _sheet;
        internal readonly int Row, Column, LastRow, LastColumn;

        internal Range(_Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
            Font = new Font();
        }

        /// <summary>The cell at (row, column), counted from this range's first cell, from 1.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(RowIndex) - 1;
                int column = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(_sheet, row, column, row, column);
            }
        }

        public int Count
        {
            get { return (LastRow - Row + 1) * (LastColumn - Column + 1); }
        }

        /// <summary>
        /// Value2 can only be set in this stub; in Excel it can also be read.
        /// </summary>
        public object Value2
        {
            set
            {
                object[,] values = value as object[,];
                if (values != null)
                {
                    for (int r = 0; r < values.GetLength(0) && Row + r <= LastRow; r++)
                        for (int c = 0; c < values.GetLength(1) && Column + c <= LastColumn; c++)
                            _sheet.SetCell(Row + r, Column + c, values[r, c]);
                }
                else if (value == null || value == Missing.Value)
                {
                    _sheet.Clear(Row, Column, LastRow, LastColumn);
                }
                else
                {
                    for (int r = Row; r <= LastRow; r++)
                        for (int c = Column; c <= LastColumn; c++)
                            _sheet.SetCell(r, c, value);
                }
            }
        }

        public Font Font { get; private set; }

        public object Style { get; set; }

        public object WrapText { get; set; }

        public Range EntireColumn
        {
            get { return new Range(_sheet, 1, Column, 1048576, LastColumn); }
        }

        public Range get_Offset(object RowOffset, object ColumnOffset)
        {
            int rows = Convert.ToInt32(RowOffset), columns = Convert.ToInt32(ColumnOffset);
            return new Range(_sheet, Row + rows, Column + columns, LastRow + rows, LastColumn + columns);
        }

        /// <summary>Fits each column of the range to its longest text (one unit a character).</summary>
        public object AutoFit()
        {
            for (int c = Column; c <= LastColumn; c++)
            {
                double width = _Worksheet.StandardWidth;
                foreach (KeyValuePair<long, object> cell in _sheet.UsedCells)
                {
                    int r = (int)(cell.Key >> 16);
                    if ((int)(cell.Key & 0xFFFF) == c && r >= Row && r <= LastRow)
                        width = Math.Max(width, Convert.ToString(cell.Value, CultureInfo.InvariantCulture).Length);
                }
                _sheet.ColumnWidths[c] = width;
            }
            return true;
        }

        public object ColumnWidth
        {
            // Gives the first column's width; Excel gives null when the columns of the range
            // differ in width.
            get
            {
                double width;
                return _sheet.ColumnWidths.TryGetValue(Column, out width) ? width : _Worksheet.StandardWidth;
            }
            set
            {
                for (int c = Column; c <= LastColumn; c++)
                    _sheet.ColumnWidths[c] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
