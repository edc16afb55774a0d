/*
 * Exercises SimpleDB tables, formats, functions and databases: columns typed from printf-style
 * format strings, column rules enforced as cells are assigned, and round trips through XML and
 * DataTable. Products builds the two-row table most tests start from, adding rows through AddRow,
 * which resolves price text against the Price column's format. Other tests check the exceptions
 * and messages raised for bad XML or values, and that writing text XML can't hold throws instead
 * of returning cut XML.
 */
using System;
using System.Data;
using Ralnevan.SimpleDB;
using Xunit;

namespace Ralnevan.Tests
{
    public class SimpleDBTests
    {
        /// <summary>
        /// Code (%10s), Price (%8.2f) and Stock (%10d), with Code as display column; rows A1 1.50 7
        /// and B2 20 0.
        /// </summary>
        static Table Products()
        {
            var table = new Table("Products", new[]
            {
                new Column("Code", new Column.ColumnFormat("%10s")),
                new Column("Price", new Column.ColumnFormat("%8.2f")),
                new Column("Stock", new Column.ColumnFormat("%10d")),
            });
            table.Display = "Code";
            AddRow(table, "A1", "1.50", 7);
            AddRow(table, "B2", "20", 0);
            return table;
        }

        static void AddRow(Table table, string code, string price, int stock)
        {
            Row row = table.NewRow();
            row[0] = code;
            // Price text is resolved through the column format, so "1.50" is stored as the decimal
            // 1.5.
            row[1] = Table.ResolveDataType(table.Columns[1].Format, price);
            row[2] = stock;
            table.AddRow(row);
        }

        [Fact]
        public void TableColumnsComeFromFormatStrings()
        {
            Table table = Products();
            // %10s gives a string of at most 10 characters, %8.2f a decimal with 2 places, %10d a
            // long; %x is rejected.
            Assert.Equal(typeof(string), table.Columns[0].Format.DataType);
            Assert.Equal(10, table.Columns[0].Format.MaxLength);
            Assert.Equal(typeof(decimal), table.Columns[1].Format.DataType);
            Assert.Equal(2, table.Columns[1].Format.MaxDigitsAfterDecimalSeparator);
            Assert.Equal(typeof(long), table.Columns[2].Format.DataType);
            Assert.Equal(1.5m, table.Rows[0][1]);
            Assert.Throws<ArgumentException>(() => new Column.ColumnFormat("%x"));
        }

        [Fact]
        public void RowBreakingAColumnRuleIsRefusedWithItsMessage()
        {
            Table table = Products();
            Row row = table.NewRow();
            // Rules apply when a cell is assigned: A1 already exists in row 0, and "many" isn't an
            // integer for Stock.
            var unique = Assert.Throws<ApplicationException>(() => row[0] = "A1");
            Assert.Equal("Column 'Code' must have unique value.", unique.Message);
            var type = Assert.Throws<ApplicationException>(() => row[2] = "many");
            Assert.StartsWith("Type mismatch", type.Message);
            // The row, with no value accepted, is then refused by AddRow as well.
            Assert.Throws<ApplicationException>(() => table.AddRow(row));
        }

        [Fact]
        public void NullableColumnIsSetToNullThroughEitherIndexerAndANamedChangeMarksTheRowDirty()
        {
            Row row = Products().NewRow();
            // Stock accepts null; a change by index leaves IsDirty false, while one by column name
            // sets it.
            row[2] = null;
            Assert.Null(row[2]);
            Assert.False(row.IsDirty);
            row["Price"] = null;
            Assert.Null(row["Price"]);
            Assert.True(row.IsDirty);
            var refused = Assert.Throws<ApplicationException>(() => row["Code"] = null);
            Assert.Equal("Column 'Code' do not allow null value.", refused.Message);
        }

        [Fact]
        public void EmptyDecimalValueResolvesLikeAPartialOne()
        {
            // An empty string in a %8.2f column resolves to decimal 0 instead of throwing.
            Assert.Equal(0m, Table.ResolveDataType(new Column.ColumnFormat("%8.2f"), ""));
        }

        [Fact]
        public void IntegerColumnFormatsWithoutDecimals()
        {
            // The .NET format made from %5d has no decimal places, so 120 prints as "120".
            Assert.Equal("120", 120.ToString(new Column.ColumnFormat("%5d").CreateManagedFormatStr()));
        }

        /// <summary>
        /// Rows have ids 1 and 2; each test replaces the PRICE placeholder with a value of its own.
        /// </summary>
        const string ProductsXml = "<table name=\"Products\"><column name=\"Code\" format=\"%10s\" /><column name=\"Price\" format=\"%8.2f\" />"
            + "<row id=\"1\"><c>A1</c><c>1.50</c></row><row id=\"2\"><c>B2</c><c>PRICE</c></row></table>";

        [Fact]
        public void XmlThatCannotBeReadIsReportedWithItsCause()
        {
            // A non-numeric price throws FormatException; with a valid one parsing finishes, and
            // CreateFromPK for id 5, which no row has, fails with its own message.
            Assert.Throws<FormatException>(() => Table.Create(ProductsXml.Replace("PRICE", "cheap")));
            var missing = Assert.Throws<ArgumentException>(() => Table.CreateFromPK(ProductsXml.Replace("PRICE", "20"), 5));
            Assert.Equal("No matching row in table.", missing.Message);
            // A non-numeric design_width and a bare functions element are both validation errors,
            // the second naming the element.
            Assert.Throws<Database.XmlValidationException>(() => Format.Create("<format name=\"demo\" design_width=\"wide\" />"));
            var invalid = Assert.Throws<Database.XmlValidationException>(() => Function.Create("<functions />"));
            Assert.Contains("'functions'", invalid.Message);
        }

        [Fact]
        public void TableWithoutFormatIsWrittenWithItsRows()
        {
            Table table = Products();
            // With Format cleared the table still writes and reads back with both rows, and the
            // copy is not selectable.
            table.Format = null;
            Table again = Table.Create(table.WriteXml());
            Assert.Equal(2, again.Rows.Count);
            Assert.False(again.Selectable);
        }

        [Fact]
        public void TableThatFailsToBeWrittenReportsItInsteadOfCutXml()
        {
            Table table = Products();
            AddRow(table, "C\uD83D", "3", 1);
            Assert.Throws<ArgumentException>(() => table.WriteXml());
            Assert.Throws<ArgumentException>(() => new Database(new[] { table }, new Format[0], new Function[0]).WriteXml());
        }

        [Fact]
        public void FormatXmlRoundTrip()
        {
            // The fourth argument reads back as Height; fields and their properties are keyed by
            // name.
            var format = new Format("demo", "Products", 400, 300, true);
            var field = new Field("T1");
            field.FieldProperties.Add("fieldtype", new FieldProperty("fieldtype", "text"));
            field.FieldProperties.Add("script", new FieldProperty("script", "return 1"));
            format.Fields.Add(field.Name, field);

            Format again = Format.Create(format.WriteXml());
            Assert.NotNull(again);
            Assert.Equal("Products", again.Table);
            Assert.Equal(300f, again.Height);
            Assert.Equal("text", again.Fields["T1"].FieldProperties["fieldtype"].Value);
            Assert.Equal("return 1", again.Fields["T1"].FieldProperties["script"].Value);
        }

        [Fact]
        public void FunctionXmlRoundTripReadsItsLuaDoc()
        {
            // The LuaDoc block gives the description from the "---" line, one argument per @param
            // and the return text; the signature joins the name and the parameter list.
            string script = "--- Adds two numbers\n-- @param a first\n-- @param b second\n-- @return the sum\nfunction (a, b) return a + b end";
            Function again = Function.Create(new Function("add", script, "lua").WriteXml());
            Assert.Equal("add(a, b)", again.Signature);
            Assert.Equal("Adds two numbers", again.Description);
            Assert.Equal(new[] { "a", "b" }, again.Arguments.ConvertAll(a => a.Name).ToArray());
            Assert.Equal("the sum", again.Returns[0].Description);
            Assert.Equal(script, again.Script);
        }

        [Fact]
        public void FunctionScriptHoldingTheCDataEndIsWrittenWhole()
        {
            // The script contains "]]>", the sequence that ends a CDATA section, and still reads
            // back unchanged.
            string script = "function (t, k) return t[k[1]]>0 end";
            Assert.Equal(script, Function.Create(new Function("gt", script, "lua").WriteXml()).Script);
        }

        [Fact]
        public void DatabaseWritesItsTablesFormatsAndFunctions()
        {
            var db = new Database(new[] { Products() }, new[] { new Format("demo", "", 100, 50, true) },
                                  new[] { new Function("f", "function () end", "lua") });
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(db.WriteXml());
            // XPath counts from 1, so row[2] is the second row and both Products rows were
            // written.
            Assert.NotNull(doc.SelectSingleNode("/database/tables/table[@name='Products']/row[2]"));
            Assert.NotNull(doc.SelectSingleNode("/database/formats/format[@name='demo']"));
            Assert.NotNull(doc.SelectSingleNode("/database/functions/function[@name='f']"));
        }

        [Fact]
        public void TableToAndFromDataTable()
        {
            DataTable dt = Products().GetDataTable();
            // The column format travels in ExtendedProperties["format"] and comes back as the
            // column format, together with the display column.
            Assert.Equal("%8.2f", dt.Columns["Price"].ExtendedProperties["format"]);
            Assert.Equal(1.5m, dt.Rows[0]["Price"]);
            Table back = Table.Create(dt);
            Assert.Equal("Code", back.Display);
            Assert.Equal("%8.2f", back.GetColumnFormat(1));
            Assert.Equal("B2", back.Rows[1][0]);
        }

        [Fact]
        public void DoubleColumnFromDataTableKeepsItsPrecision()
        {
            DataTable dt = new DataTable("Weights");
            dt.Columns.Add("Code", typeof(string));
            dt.Columns.Add("Weight", typeof(double));
            dt.Rows.Add("A1", 1.23456789);
            // A double column turns into decimal without losing the digits of 1.23456789.
            Assert.Equal(1.23456789m, Table.Create(dt).GetDataTable().Rows[0]["Weight"]);
        }
    }
}
