/*
 * Checks the semicolon-separated CSV import and export of CsvDataConnection against small files in
 * the temp directory. Import is tried with and without a header, with quoted fields, a row of the
 * wrong width and an absent file. Export is checked by reading its output back through a second
 * connection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ralnevan.Data;
using Ralnevan.Data.DataSources;
using Xunit;

namespace Ralnevan.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Returns a fresh unique path; a null text writes nothing, so the path names no file,
        /// which the missing-file and export cases rely on.
        /// </summary>
        private static string TempFile(string extension, string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            if (text != null)
                File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void CsvImportReadsHeaderAndRowsAndSkipsAMalformedLine()
        {
            // The header has three columns, so the two-field "bad;row" is expected to be dropped;
            // quoted fields keep their semicolon, collapse doubled quotes and keep the bare \n.
            string file = TempFile(".csv", "Code;Name;Price\r\nA1;\"Apple; red\";1.50\r\nbad;row\r\nB2;\"Say \"\"hi\"\"\nnow\";2\r\n");

            AEPDataTable table = new CsvDataConnection(file, true).GetDataAsDataTable("Products");

            Assert.Equal("Products", table.TableName);
            Assert.Equal(new[] { "Code", "Name", "Price" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new object[] { "A1", "Apple; red", "1.50" }, table.Rows[0].ItemArray);
            Assert.Equal("Say \"hi\"\nnow", table.Rows[1]["Name"]);
        }

        [Fact]
        public void CsvImportWithoutHeaderNumbersTheColumns()
        {
            string file = TempFile(".csv", "A1;1\r\nB2;2\r\n");

            AEPDataTable table = new CsvDataConnection(file, false).GetDataAsDataTable("T");

            // Without a header the columns are named by their zero-based position.
            Assert.Equal(new[] { "0", "1" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
        }

        [Fact]
        public void CsvImportOfAMissingFileGivesNoTable()
        {
            // Nothing was written, so the import is expected to give null rather than throw.
            Assert.Null(new CsvDataConnection(TempFile(".csv", null), true).GetDataAsDataTable("T"));
        }

        [Fact]
        public void CsvExportWritesWhatImportReadsBack()
        {
            AEPDataTable table = new AEPDataTable("T");
            table.Columns.Add("Code");
            table.Columns.Add("Text");
            // This value holds a separator, quotes and a CRLF, and the next has edge spaces, so
            // equal item arrays after the round trip show export quotes what import would split or
            // trim.
            table.Rows.Add("A1", "x; \"y\"\r\nz");
            table.Rows.Add("B2", " padded ");
            string file = TempFile(".csv", null);

            new CsvDataConnection(file, true).ExportTable(table, "T");
            AEPDataTable back = new CsvDataConnection(file, true).GetDataAsDataTable("T");

            Assert.Equal(new[] { "Code", "Text" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(table.Rows.Cast<DataRow>().Select(r => r.ItemArray), back.Rows.Cast<DataRow>().Select(r => r.ItemArray));
        }
    }
}
