/*
 * Reads a delimited text file into a table of string columns and writes a table back out as a
 * delimited file, with the file itself acting as the only table. A static constructor hooks
 * assembly resolution so the CSV reader library can be loaded from a resource embedded in this
 * assembly when it is not found on disk. Reading skips lines the reader cannot parse and returns
 * null if anything throws. Writing quotes the fields the reader would otherwise split or trim,
 * using the same delimiter and encoding as reading.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Reflection;
using LumenWorks.Framework.IO.Csv;

namespace Ralnevan.Data.DataSources
{
	/// <summary>
	/// FileName and FirstRowIsHeader are inherited from DataConnection; both reading and writing
	/// use them, so they must be set before either runs.
	/// </summary>
	public class CsvDataConnection : DataConnection
	{
        #region properties
        //**************************************************************************************
        //** Delimiter
        //**************************************************************************************
        private char _delimiter;
        /// <summary>
        /// Field separator shared by the reader in GetDataAsDataTable and by WriteRecord; the
        /// two-argument constructor sets it to ';'.
        /// </summary>
        public char Delimiter
        {
            get
            {
                return _delimiter;
            }
            set
            {
                _delimiter = value;
            }
        }
        #endregion properties

        #region static constructor
        //**************************************************************************************
        //** static constructor; registers the current domain's AssemblyResolve event
        //**************************************************************************************
        static CsvDataConnection()
        {
            // AssemblyResolve event will be fired when referenced dependent assembly is not found in the application directory
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        //**************************************************************************************
        //** CurrentDomain_AssemblyResolve; loads the dependent assembly from an
        //** embedded resource
        //**************************************************************************************
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
           // Only assembly names starting with this prefix are answered; returning null for the
           // others leaves them to other handlers or to the normal load failure.
           if (args.Name.StartsWith("LumenWorks.Framework.IO"))
            {
                // dependent assembly references not found in the application directory will be loaded from embedded resources
                Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralnevan.Data.DataSources.Embedded_resources.LumenWorks.Framework.IO.dll");
                // The buffer is sized to the whole resource stream, so the assembly is loaded from
                // memory and not from a file path.
                byte[] buffer = new byte[stm.Length];
                stm.Read(buffer, 0, buffer.Length);
                return Assembly.Load(buffer);                
            }

            // couldn't resolve event, return null
            return null;
        }

        #endregion static constructor

        #region CsvDataConnection constructor
        /// <summary>
        /// Uses ';' as the delimiter.
        /// </summary>
        public CsvDataConnection(string fileName, bool firstRowIsHeader) : this(fileName, firstRowIsHeader, ';' )
        {            
        }

        public CsvDataConnection(string fileName, bool firstRowIsHeader, char delimiter) : base(fileName)
        {
            this.Delimiter      = delimiter;
            this.FirstRowIsHeader = firstRowIsHeader;
            // The same path is also passed to the base constructor.
            this.FileName       = fileName;
        }
		#endregion CsvDataConnection constructor

        #region ReadTable
        /// <summary>
        /// Returns one name: the file name with its last extension removed, e.g. "orders.v2.csv"
        /// gives "orders.v2" and "readme" stays "readme"; ".hidden" has its dot at index 0, fails
        /// the lastPoint &gt; 0 test and is kept whole.
        /// </summary>
        public override string[] GetTables()
        {
            FileInfo fi = new FileInfo(this.FileName);

            string tableName = fi.Name;
            int lastPoint = fi.Name.LastIndexOf(".");
            if (lastPoint > 0)
            {
                tableName = tableName.Substring(0, lastPoint);
            }

            return new string[] { tableName };
        }

        /// <summary>
        /// Unlike GetTables, this keeps the extension, so "data.csv" yields a table named
        /// "data.csv".
        /// </summary>
        public DataTable GetDataAsDataTable()
        {
            // if no table name was specified, we just take the file name
            FileInfo fi = new FileInfo(this.FileName);
            return this.GetDataAsDataTable(fi.Name);
        }

        /// <summary>
        /// Builds a table with one string column per field and one row per record that parsed
        /// cleanly; any exception makes it return null, so callers must check the result.
        /// </summary>
        public override AEPDataTable GetDataAsDataTable(string tableName)
        {
            AEPDataTable dt = new AEPDataTable();
            // Logging is turned off for the bulk fill and turned back on only when the read
            // succeeds.
            dt.LoggingEnabled = false;

            CsvReader csv = null;
            try
            {
                // Encoding.Default is also used by ExportTable, so a file written here is read
                // back with the same encoding.
                csv = new CsvReader(new StreamReader(this.FileName, System.Text.Encoding.Default), FirstRowIsHeader, this.Delimiter);
                // A malformed line sets ParseErrorFlag and the reader moves to the next line
                // instead of throwing; the loop below drops such records.
                csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;

                // get headers
                string[] headers = csv.GetFieldHeaders();
                int numFields = csv.FieldCount;

                // Without a header row the columns are named by position, e.g. three fields give
                // "0", "1", "2".
                if (headers.Length == 0)
                {
                    // use standard column names (0,1,2,...)
                    headers = new string[numFields];
                    for(int i = 0; i < numFields; i++)
                    {
                        headers[i] = i.ToString();
                    }
                }

                // add header
                foreach (string column in headers)
                {
                    // unterschiede in der anzahl der spalten ermoeglichen, daher haben die quellspalten per vorgabe typ string
                    // der zieldatentyp ist kein problem, da davon unabhaengig ist, ob die spalte richtig gefuellt wird
                    dt.Columns.Add(new DataColumn(column, typeof(string)));
                    // The "format" property with "%s" marks the column as string-formatted;
                    // ColumnFormatProperties refuses columns that lack this property.
                    dt.Columns[dt.Columns.Count - 1].ExtendedProperties.Add("format", "%s");
                }
                while(csv.ReadNextRecord())
                {
                    // parse errors are ignored continuing with next line
                    if (!csv.ParseErrorFlag)
                    {
                        DataRow newRow = dt.NewRow();
                        // The field count is fixed once before the loop, so every row gets exactly
                        // numFields values.
                        object[] rowItems = new object[numFields];
                        for (int i = 0; i < numFields; i++)
                        {
                            rowItems[i] = csv[i];
                        }
                        newRow.ItemArray = rowItems;
                        dt.Rows.Add(newRow);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure, such as a missing file or an I/O error, discards the partly filled
                // table.
                dt = null;
            }
            finally
            {
                // The reader is disposed on both the success and the failure path.
                if (csv != null)
                {
                    csv.Dispose();
                }
            }

            if (dt != null)
            {
                dt.LoggingEnabled = true;
                // The table name is assigned only to a table that was read successfully.
                dt.TableName = tableName;
            }

            return dt;
        }
        #endregion ReadTable
        #region ExportTable
        /// <summary>
        /// The false argument overwrites the file instead of appending, so the output holds only
        /// this table.
        /// </summary>
        public override void ExportTable(DataTable dt, string tableName)
        {
            // the file is the table: tableName is not written
            using (StreamWriter writer = new StreamWriter(this.FileName, false, System.Text.Encoding.Default))
            {
                // One array sized to the column count is reused for the header and for every row.
                string[] fields = new string[dt.Columns.Count];
                if (FirstRowIsHeader)
                {
                    for (int i = 0; i < fields.Length; i++)
                    {
                        fields[i] = dt.Columns[i].ColumnName;
                    }
                    WriteRecord(writer, fields);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < fields.Length; i++)
                    {
                        // A DBNull value turns into an empty string.
                        fields[i] = dr[i].ToString();
                    }
                    WriteRecord(writer, fields);
                }
            }
        }

        /// <summary>
        /// Joins the fields with Delimiter and ends the record with WriteLine, which writes
        /// Environment.NewLine.
        /// </summary>
        private void WriteRecord(TextWriter writer, string[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i];
                // quote what the reader would split or trim
                if (field.IndexOfAny(new char[] { this.Delimiter, '"', '\r', '\n' }) >= 0 || field.Trim().Length != field.Length)
                {
                    // Inner quotes are doubled, e.g. with ';' the field a;b becomes "a;b", a"b
                    // becomes "a""b", and " x" is wrapped because trimming would change its
                    // length.
                    field = "\"" + field.Replace("\"", "\"\"") + "\"";
                }
                if (i > 0)
                {
                    writer.Write(this.Delimiter);
                }
                writer.Write(field);
            }
            writer.WriteLine();
        }
        #endregion ExportTable

        /// <summary>
        /// The connection string is just the path; the write flag makes no difference.
        /// </summary>
        protected override string GetConnectionString(string fileName, bool write)
        {
            return fileName; 
        }
    }
}
