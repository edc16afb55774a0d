using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using Ralnevan.SimpleDB;
using Ralnevan.SimpleDB.Generics;
using Ralnevan.SimpleDB.Support;

namespace Ralnevan.SimpleDB
{
	/// <summary>
	/// A named set of columns and rows. It can be written to and rebuilt from XML and from an
	/// ADO.NET DataTable.
	/// </summary>
	public class Table : IDatabaseObject
	{
		private bool _locked;
		private bool _selectable;
		private object _tag;
		private KeyedList<Column> _columns;
		private List<Row> _rows;
		private string _name = string.Empty;
		private string _format = string.Empty;
		private string _display = string.Empty;
		private string _sort = string.Empty;
		private string _timestamp = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public Table()
		{
			_columns = new KeyedList<Column>();
			_rows = new List<Row>();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Table name</param>
		public Table(string name)
			: this()
		{
			_name = name;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Table name</param>
		/// <param name="columns">Column array</param>
		public Table(string name, Column[] columns)
			: this(name)
		{
			foreach(Column c in columns)
				_columns.Add(c.Name, c);
		}

		/// <summary>
		/// Table name
		/// </summary>
		public string Name
		{
			get{return this._name;}
			set{this._name = value;}
		}

		/// <summary>
		/// Locked flag
		/// </summary>
		public bool Locked
		{
			get{return this._locked;}
			set{this._locked = value;}
		}

		/// <summary>
		/// Format name for selecting rows
		/// </summary>
		public string Format
		{
			get{return this._format;}
			// Selectable follows Format only when the value actually changes: a new non-null
			// format turns it on and null turns it off. Loaders set Selectable after Format, so an
			// explicit "selectable" value wins.
			set{if (this._format!=value){this._format = value;_selectable = (_format != null);}}
		}

		/// <summary>
		/// Format name for display a row
		/// </summary>
		public string Display
		{
			get{return this._display;}
			set{this._display = value;}
		}

		/// <summary>
		/// Default column for sorting a table
		/// </summary>
		public string Sort
		{
			get{return this._sort;}
			set{this._sort = value;}
		}

		/// <summary>
		/// A timestamp for changes
		/// </summary>
		public string Timestamp
		{
			get{return this._timestamp;}
			set{this._timestamp = value;}
		}

		/// <summary>
		/// Needs the table a field to select from
		/// </summary>
		public bool Selectable
		{
			get{return this._selectable;}
			set{this._selectable = value;}
		}

		/// <summary>
		/// User-defined data
		/// </summary>
		public object Tag
		{
			get{return this._tag;}
			set{this._tag = value;}
		}

		/// <summary>
		/// List of columns
		/// </summary>
		public KeyedList<Column> Columns
		{
			get{return this._columns;}
		}

		/// <summary>
		/// Add column
		/// </summary>
		/// <param name="col">Column</param>
		public void AddColumn(Column col)
		{
			_columns.Add(col.Name, col);
		}

		/// <summary>
		/// Remove column
		/// </summary>
		/// <param name="col">Coulums</param>
		public void RemoveColumn(Column col)
		{
			_columns.Remove(col.Name);
		}

		/// <summary>
		/// List of rows
		/// </summary>
		public List<Row> Rows
		{
			get{return this._rows;}
		}

		/// <summary>
		/// Add a new row
		/// </summary>
		/// <param name="row">Row</param>
		public void AddRow(Row row)
		{
			// Only the first cell is checked. The loaders add rows through Rows directly and do
			// not go through this check.
			if (row[0] == null)
			{
				throw new ApplicationException("First column not allowed to be empty.");
			}

			_rows.Add(row);
		}

		/// <summary>
		/// Remove row
		/// </summary>
		/// <param name="row">Row</param>
		public void RemoveRow(Row row)
		{
			_rows.Remove(row);
		}

		/// <summary>
		/// Create a new row associated with this table
		/// </summary>
		/// <returns>Row</returns>
		public Row NewRow()
		{
			return new Row(this);
		}

		/// <summary>
		/// Return the class's string representation
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("Table name='{0}' rowcount={1}\n", _name, _rows.Count.ToString());

			int count = 0;
			foreach(Row row in this.Rows)
			{
				sb.AppendFormat("\t{0}: {1}\n", count, row.ToString());
				count++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Return number of columns
		/// </summary>
		public int ColumnCount
		{
			get{return this._columns.Count;}
		}

		/// <summary>
		/// Return column name
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Column name</returns>
		public string GetColumnName(int index)
		{
			return this._columns[index].Name;
		}

		/// <summary>
		/// Return column format
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Column format</returns>
		public string GetColumnFormat(int index)
		{
			return this._columns[index].Format;
		}

		/// <summary>
		/// Return a column by its name
		/// </summary>
		/// <param name="columnName">Column name</param>
		/// <returns>Column</returns>
		private Column GetColumnByName(string columnName)
		{
			// This scan compares names ordinally and is case-sensitive. It returns the first
			// match, or null when nothing matches.
			Column col = null;
			foreach (Column c in this._columns)
			{
				if (c.Name.Equals(columnName))
				{
					col = c;
					break;
				}
			}
			return col;
		}

		/// <summary>
		/// Static function for resolve datatype from format and value
		/// </summary>
		/// <param name="dataType">Format</param>
		/// <param name="value">Value</param>
		/// <returns>Object value</returns>
		public static object ResolveDataType(Column.ColumnFormat dataType, object value)
		{
			return Column.ColumnFormat.ResolveDataType(dataType, value);
		}

		/// <summary>
		/// Return this object as a xm arry
		/// </summary>
		/// <returns>XML</returns>
		public string WriteXml()
		{
			// The writer's Encoding decides the encoding named in the XML declaration.
			StringWriter sw = new StringWriterWithEncoding(new UTF8Encoding());
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.Formatting = Formatting.Indented;
			try
			{
				xw.WriteStartDocument();
				this.WriteXml(xw);
				xw.WriteEndDocument();
			}
			catch(Exception)
			{
				throw;
			}
			// WriteEndDocument has already closed all open elements, so the text is complete here.
			string s = sw.ToString();
			xw.Close();
			sw.Close();
			return s;
		}

		/// <summary>
		/// Write a table in the XmlTextWriter
		/// </summary>
		/// <param name="x">XmlTextWriter</param>
		internal void WriteXml(XmlTextWriter x)
		{
			WriteXml(x, false);
		}

		/// <summary>
		/// Write a table in the XmlTextWriter with or without line break
		/// </summary>
		/// <param name="x">XmlTextWriter</param>
		/// <param name="noLineBreak">No line break</param>
		internal void WriteXml(XmlTextWriter x, bool noLineBreak)
		{
			if (noLineBreak)
			{
				x.Formatting = Formatting.None;
			}
			else
			{
				x.Formatting = Formatting.Indented;
			}
			try
			{
				x.WriteStartElement("table");

				// Attributes
				x.WriteAttributeString("name", this.Name);
				// Format can be null through its setter, so it is tested with IsNullOrEmpty.
				if (!string.IsNullOrEmpty(this.Format))
				{
					x.WriteAttributeString("format", this.Format);
				}
				if (this.Display.Length > 0)
				{
					x.WriteAttributeString("display", this.Display);
				}
				if (this.Sort.Length > 0)
				{
					x.WriteAttributeString("sort", this.Sort);
				}
				// This is always written in lowercase, matching the reader's comparison with
				// "true".
				x.WriteAttributeString("selectable", this.Selectable ? bool.TrueString.ToLower() : bool.FalseString.ToLower());
				x.WriteAttributeString("timestamp", this.Timestamp);
				if (this.Locked)
				{
					// Locked is written only when it is true. When the attribute is absent, the
					// loader leaves it false.
					x.WriteAttributeString("locked", this.Locked.ToString().ToLower());
				}
				// Columns
				string format;
				foreach (Column column in this._columns)
				{
					x.WriteStartElement("column");
					x.WriteAttributeString("name", column.Name);
					format = column.Format;
					x.WriteAttributeString("format", format);

					// "numeric" is the only sort value written. The loader checks for it exactly.
					if (column.SortNumeric)
						x.WriteAttributeString("sort", "numeric");

					if (column.Indexed)
						x.WriteAttributeString("indexed", column.Indexed.ToString().ToLower());
					x.WriteEndElement();
				}
				// Rows
				string output, decimalSeparator;
				int count = 1;
				foreach (Row row in this._rows)
				{
					x.WriteStartElement("row");
					// Row ids in the file are the 1-based position in the list, not any id the Row
					// holds. CreateFromPK depends on this numbering.
					x.WriteAttributeString("id", (count++).ToString());
					// Cells are written without indentation so each row's cells stay on one line.
					// Formatting is restored after the row closes.
					x.Formatting = Formatting.None;
					foreach (Column column in _columns)
					{
						if (row[column.Name] != null)
						{
							// Decimal values are stored with '.' regardless of culture. For
							// example, 3,5 produced under a comma culture is written as "3.5".
							// Only a "," separator is rewritten.
							if (column.Format.DataType == typeof(float) || column.Format.DataType == typeof(decimal))
							{
								// Convert database value to current machine vs internal decimal separator as c-sharp string
								output = (string)Convert.ChangeType(row[column.Name], typeof(string));
								decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
								if (decimalSeparator == ",")
								{
									output = output.Replace(",", ".");
								}
								x.WriteStartElement("c");
								x.WriteString(string.Format("{0}", output));
								x.WriteFullEndElement();
							}
							else
							{
								x.WriteStartElement("c");
								// An empty string is also written as <c></c>, so like null it
								// reads back as null.
								x.WriteString(string.Format("{0}", row[column.Name]));
								x.WriteFullEndElement();
							}
						}
						else
						{
							// A null cell becomes an empty element with no child. The readers
							// treat a missing FirstChild as null, so null round-trips.
							x.WriteRaw("<c></c>");
						}
					}
					x.WriteEndElement();
					if (noLineBreak)
					{
						x.Formatting = Formatting.None;
					}
					else
					{
						x.Formatting = Formatting.Indented;
					}
				}
				x.WriteEndElement();
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Create a table from xml rows
		/// </summary>
		/// <param name="xmlText">Xml text</param>
		/// <returns>Table</returns>
		public static Table Create(string xmlText)
		{
			// A limit of 0 loads all rows.
			return Create(xmlText, 0);
		}
		/// <summary>
		/// Create a table from xml rows
		/// </summary>
		/// <param name="xmlText">Xml text</param>
		/// <param name="rowLimitForPartialLoad">Limit the number of rows</param>
		/// <returns>Table</returns>
		public static Table Create(string xmlText, int rowLimitForPartialLoad)
		{
			Table table = null;
			
			try
			{
				// Load the schema from the embedded resource
				string schemaFormat = EmbeddedResource.GetTextEmbeddedResource(EmbeddedResource.SearchEmbeddedResourceName("Table.xsd"));
				// Validate the format
				Database.ValidateXML(xmlText, schemaFormat);

				// Create an XML document from the text
				XmlDocument doc = new XmlDocument();
				// A null resolver means external resources referenced by the document are never
				// fetched.
				doc.XmlResolver = null;
				doc.LoadXml(xmlText);
				// This takes the first "table" element anywhere in the document.
				XmlNode tableNode = doc.SelectSingleNode("//table");
				if (tableNode == null)
					throw new ApplicationException("XML error: No 'table' elements found");

				if (tableNode.Name=="table")
				{
					// Create columns
					XmlNodeList columnList = tableNode.SelectNodes("column");
					List<Column> colList = new List<Column>();
					Dictionary<string, Column> colListId = new Dictionary<string, Column>();
					foreach (XmlNode node in columnList)
					{
						XmlNode nodeX = null;
						string name=null, format=null;
						bool indexed=false;
						bool sortNumeric=false;

						if ((nodeX = node.Attributes.GetNamedItem("name")) != null)
							name = nodeX.Value;

						if ((nodeX = node.Attributes.GetNamedItem("format")) != null)
							format = nodeX.Value;

						// bool.Parse throws on anything other than true/false, in any case.
						if ((nodeX = node.Attributes.GetNamedItem("indexed")) != null)
							indexed = bool.Parse(nodeX.Value);

						if ((nodeX = node.Attributes.GetNamedItem("sort")) != null)
							sortNumeric = nodeX.Value.ToString() == "numeric";

						colList.Add(new Column(name, (Column.ColumnFormat)format, indexed, sortNumeric));
						// This is a separate Column instance, used only to look up formats by
						// name. A duplicate or missing column name makes Dictionary.Add throw.
						colListId.Add(name, new Column(name, (Column.ColumnFormat)format, indexed, sortNumeric));
					}
					
					// Create table
					string tableName = tableNode.Attributes.GetNamedItem("name").Value;
					table = new Table(tableName, colList.ToArray());

					// Only if format is present
					if (tableNode.Attributes.GetNamedItem("format") != null)
						table.Format = tableNode.Attributes.GetNamedItem("format").Value;
					if (tableNode.Attributes.GetNamedItem("display") != null)
						table.Display = tableNode.Attributes.GetNamedItem("display").Value;

					// Only if sort is present
					if (tableNode.Attributes.GetNamedItem("sort") != null)
						table.Sort = tableNode.Attributes.GetNamedItem("sort").Value;

					// Only if timestamp is present
					if (tableNode.Attributes.GetNamedItem("timestamp") != null)
						table.Timestamp = tableNode.Attributes.GetNamedItem("timestamp").Value;

					// Only if 'selectable' is present
					if (tableNode.Attributes.GetNamedItem("selectable") != null)
						table.Selectable = tableNode.Attributes.GetNamedItem("selectable").Value == bool.TrueString.ToLower() ? true : false;

					// Only if 'locked' is present
					if (tableNode.Attributes.GetNamedItem("locked") != null)
					{
						bool locked = false;
						// An unparsable value leaves locked false instead of throwing.
						bool.TryParse(tableNode.Attributes.GetNamedItem("locked").Value, out locked);
						table.Locked = locked;
					}

					// Create rows
					int count = 0;
					XmlNodeList rowList = tableNode.SelectNodes("row");
					List<Row> rows = new List<Row>();
					foreach (XmlNode node in rowList)
					{
						Dictionary<string, object> valueDict = new Dictionary<string, object>();

						// The id is taken from the file as written. A missing or non-numeric id
						// attribute throws.
						int id = int.Parse(node.Attributes.GetNamedItem("id").Value);
						XmlNodeList colNodeList = node.SelectNodes("c");
						int colIndex = 0;
						foreach (XmlNode colNode in colNodeList)
						{
							// Cells map to columns by position, not by name. More <c> elements
							// than columns throws ArgumentOutOfRangeException. Fewer leaves the
							// trailing columns out of the row's dictionary.
							string colName = colList[colIndex].Name;
							string value = null;
							if (colNode.FirstChild != null)
								value = colNode.FirstChild.Value;
							
							string format = colListId[colName].Format;
							
							// Add column to rows
							object dobj = null;
							// An empty cell stays null and is not passed to ResolveDataType.
							if (value != null)
								dobj = ResolveDataType((Column.ColumnFormat)format, value);

							valueDict.Add(colName, dobj);
							colIndex++;
						}
						// New row
						Row r = new Row(table, id, valueDict);
						rows.Add(r);
						
						count++;
						// A limit of 0 or less loads every row. Otherwise the check runs after the
						// row is added, so exactly the limit is kept. For example, a limit of 2
						// keeps rows 1 and 2.
						if (count >= rowLimitForPartialLoad && rowLimitForPartialLoad > 0)
						{
							break;
						}
					}
					// Add rows to table
					table.Rows.AddRange(rows);
				}
			}
			catch(Exception)
			{
				throw;
			}
			return table;
		}

		/// <summary>
		/// Create a table from xml rows
		/// </summary>
		/// <param name="xmlText">Xml text</param>
		/// <param name="pk">Primary key</param>
		/// <returns>Table</returns>
		public static Table CreateFromPK(string xmlText, int pk)
		{
			Table table = null;
			
			try
			{
				// Create an XML document from the text
				XmlDocument doc = new XmlDocument();
				// CreateFromPK does not validate against the schema.
				doc.XmlResolver = null;
				doc.LoadXml(xmlText);
				XmlNode tableNode = doc.SelectSingleNode("//table");
				if (tableNode == null)
					throw new ApplicationException("XML error: No 'table' elements found");

				if (tableNode.Name=="table")
				{
					// Create columns
					XmlNodeList columnList = tableNode.SelectNodes("column");
					List<Column> colList = new List<Column>();
					Dictionary<string, Column> colListId = new Dictionary<string, Column>();
					foreach (XmlNode node in columnList)
					{
						XmlNode nodeX = null;
						string name=null, format=null;
						bool indexed=false;
						bool sortNumeric=false;

						if ((nodeX = node.Attributes.GetNamedItem("name")) != null)
							name = nodeX.Value;

						if ((nodeX = node.Attributes.GetNamedItem("format")) != null)
							format = nodeX.Value;

						if ((nodeX = node.Attributes.GetNamedItem("indexed")) != null)
							indexed = bool.Parse(nodeX.Value);

						if ((nodeX = node.Attributes.GetNamedItem("sort")) != null)
							sortNumeric = nodeX.Value.ToString() == "numeric";

						colList.Add(new Column(name, (Column.ColumnFormat)format, indexed, sortNumeric));
						colListId.Add(name, new Column(name, (Column.ColumnFormat)format, indexed, sortNumeric));
					}
					
					// Create table
					string tableName = tableNode.Attributes.GetNamedItem("name").Value;
					table = new Table(tableName, colList.ToArray());

					// Only if format is present
					if (tableNode.Attributes.GetNamedItem("format") != null)
						table.Format = tableNode.Attributes.GetNamedItem("format").Value;
					if (tableNode.Attributes.GetNamedItem("display") != null)
						table.Display = tableNode.Attributes.GetNamedItem("display").Value;

					// Only if sort is present
					if (tableNode.Attributes.GetNamedItem("sort") != null)
						table.Sort = tableNode.Attributes.GetNamedItem("sort").Value;

					// Only if timestamp is present
					if (tableNode.Attributes.GetNamedItem("timestamp") != null)
						table.Timestamp = tableNode.Attributes.GetNamedItem("timestamp").Value;

					// Only if 'selectable' is present
					if (tableNode.Attributes.GetNamedItem("selectable") != null)
						table.Selectable = tableNode.Attributes.GetNamedItem("selectable").Value == bool.TrueString.ToLower() ? true : false;

					// Only if 'locked' is present
					if (tableNode.Attributes.GetNamedItem("locked") != null)
					{
						bool locked = false;
						bool.TryParse(tableNode.Attributes.GetNamedItem("locked").Value, out locked);
						table.Locked = locked;
					}

					// Load only one row from database with a primary key
					pk++;
					// [1] takes the first row when several share the id. A pk that matches no id
					// throws ArgumentException.
					XmlNode rowNode = tableNode.SelectSingleNode(string.Format("row[@id='{0}'][1]", pk));
					if (rowNode == null || rowNode.Attributes.GetNamedItem("id") == null || rowNode.Attributes["id"].Value.Equals(pk.ToString()) != true)
						throw new ArgumentException("No matching row in table.");

					// Create rows
					Dictionary<string, object> valueDict = new Dictionary<string, object>();

					int id = int.Parse(rowNode.Attributes.GetNamedItem("id").Value);
					XmlNodeList colNodeList = rowNode.SelectNodes("c");

					int colIndex = 0;
					foreach (XmlNode colNode in colNodeList)
					{
						string colName = colList[colIndex].Name;
						string value = colNode.FirstChild == null ? null : colNode.FirstChild.Value;

						string format = colListId[colName].Format;

						// Add column to rows
						object dobj = ResolveDataType((Column.ColumnFormat)format, value);
						valueDict.Add(colName, dobj);

						colIndex++;
					}
					table.Rows.Add(new Row(table, id, valueDict));
				}
			}
			catch(Exception)
			{
				throw;
			}
			return table;
		}

		/// <summary>
		/// Create a table from ADO.NET DataTable
		/// </summary>
		/// <param name="dataTable">DataTable</param>
		/// <returns>Table</returns>
		public static Table Create(DataTable dataTable)
		{
			Table returnTable = null;
			
			try
			{
				// Get tablename
				string tableName = dataTable.TableName;

				// Create columns
				List<Column> colList = new List<Column>();
				
				Column newColumn;
				string format;
				bool sortNumeric;

				foreach (DataColumn dc in dataTable.Columns)
				{
					newColumn = null;
					if (dc.ExtendedProperties.ContainsKey("format"))
					{
						format = (string)dc.ExtendedProperties["format"];
						// Caption defaults to ColumnName when it is not set. It is also the key
						// used for row values below.
						newColumn = new Column(dc.Caption, new Column.ColumnFormat(format));
					}
					else
					{
						newColumn = new Column(dc.Caption, DataTableType2ColumnFormat(dc));
					}
					newColumn.AllowNull = dc.AllowDBNull;
					newColumn.Unique = dc.Unique;

					sortNumeric = false;
					if (dc.ExtendedProperties.Contains("sort"))
					{
						// Unlike the XML loader, "numeric" is matched case-insensitively here.
						sortNumeric = dc.ExtendedProperties["sort"].ToString().ToLower() == "numeric";
					}
					newColumn.SortNumeric = sortNumeric;
					colList.Add(newColumn);				
				}
					
				// Create table
				returnTable = new Table(tableName, colList.ToArray());

				if (dataTable.ExtendedProperties.ContainsKey("format"))
					returnTable.Format = (string)dataTable.ExtendedProperties["format"];
				if (dataTable.ExtendedProperties.ContainsKey("display"))
					returnTable.Display = (string)dataTable.ExtendedProperties["display"];
				if (dataTable.ExtendedProperties.ContainsKey("sort"))
					returnTable.Sort = (string)dataTable.ExtendedProperties["sort"];
				if (dataTable.ExtendedProperties.ContainsKey("timestamp"))
					returnTable.Timestamp = (string)dataTable.ExtendedProperties["timestamp"];
				if (dataTable.ExtendedProperties.ContainsKey("selectable"))
					returnTable.Selectable = (bool)dataTable.ExtendedProperties["selectable"];
				if (dataTable.ExtendedProperties.ContainsKey("tag"))
					returnTable.Tag = dataTable.ExtendedProperties["tag"];

				// Only if 'locked' is present
				if (dataTable.ExtendedProperties.ContainsKey("locked"))
				{
					returnTable.Locked = (bool)dataTable.ExtendedProperties["locked"];
				}

				// Create rows
				List<Row> rows = new List<Row>();
				int rowCount = 0;
				Row row;
				foreach(DataRow dataRow in dataTable.Rows)
				{
					// Reading the current values of a deleted row would throw. Detached rows are
					// not part of the table.
					if ((dataRow.RowState != DataRowState.Deleted) && (dataRow.RowState != DataRowState.Detached))
					{
						Dictionary<string, object> colDict = new Dictionary<string, object>();
						foreach (DataColumn dc in dataTable.Columns)
						{
							// DBNull becomes null, the same form used for empty cells in XML.
							if (dataRow[dc] is System.DBNull)
							{
								colDict.Add(dc.Caption, null);
							}
							else
							{
								colDict.Add(dc.Caption, dataRow[dc]);
							}
						}
						// Ids here are zero-based and count only the rows that are kept. Skipped
						// rows do not use up a number.
						row = new Row(returnTable, (rowCount++), colDict);
						rows.Add(row);
					}
				}
				returnTable.Rows.AddRange(rows.ToArray());
			}
			catch(Exception)
			{
				throw;
			}
			
			return returnTable;
		}

		/// <summary>
		/// Return a differenct ColumnFormat from a DataTable column type
		/// </summary>
		/// <param name="dataColumn">DataColumn</param>
		/// <returns>ColumnFormat</returns>
		private static Column.ColumnFormat DataTableType2ColumnFormat(DataColumn dataColumn)
		{
			Column.ColumnFormat returnFormat = null;
			// The switch uses the lowercased CLR type name, for example Int32 becomes "int32".
			// Types that are not listed, such as Int64 or DateTime, fall back to a string format.
			string reflectionDataType = dataColumn.DataType.Name.ToLower();
			switch (reflectionDataType)
			{
				case "string":
					returnFormat = new Column.ColumnFormat(dataColumn.DataType, dataColumn.MaxLength);
					break;
				case "int":
				case "int16":
				case "int32":
					returnFormat = new Column.ColumnFormat(typeof(int));
					break;
				case "uint":
				case "uint32":
				case "uint16":
					returnFormat = new Column.ColumnFormat(typeof(uint));
					break;
				case "float":
				// Single and Double are both imported as decimal.
				case "single":
				case "double":
				case "decimal":
					returnFormat = new Column.ColumnFormat(typeof(decimal), dataColumn.MaxLength);
					break;
				default:
					returnFormat = new Column.ColumnFormat(typeof(string));
					break;
			}
			// Remember the imported type
			Dictionary<string, object> tag = new Dictionary<string, object>();
			tag.Add("importType", dataColumn.DataType);
			returnFormat.Tag = tag;
			return returnFormat;
		}

		/// <summary>
		/// Create an ADO.NET database DataTable from this table
		/// </summary>
		/// <returns></returns>
		public DataTable GetDataTable()
		{
			DataTable returnTable = new DataTable(this.Name);
			// These keys match the ones Create(DataTable) reads, so properties survive a round
			// trip. The values are added even when empty or null.
			returnTable.ExtendedProperties.Add("format", this.Format);
			returnTable.ExtendedProperties.Add("display", this.Display);
			returnTable.ExtendedProperties.Add("locked", this.Locked);
			returnTable.ExtendedProperties.Add("sort", this.Sort);
			returnTable.ExtendedProperties.Add("timestamp", this.Timestamp);
			returnTable.ExtendedProperties.Add("selectable", this.Selectable);
			returnTable.ExtendedProperties.Add("tag", this.Tag);

			// Create DataColumns
			List<DataColumn> dataColumnList = new List<DataColumn>();
			
			DataColumn dataColumn;
			string columnName;
			foreach (Column c in this.Columns)
			{
				columnName = c.Name;
				dataColumn = new DataColumn(columnName, c.Format.DataType);
				if (c.Format.DataType == typeof(string))
				{
					dataColumn.MaxLength = c.Format.MaxLength;
					dataColumn.ExtendedProperties.Add("length", c.Format.MaxLength.ToString());
				}
				else if (c.Format.DataType == typeof(double) || c.Format.DataType == typeof(decimal))
				{
					dataColumn.ExtendedProperties.Add("length", c.Format.MaxLength.ToString());
					dataColumn.ExtendedProperties.Add("decimals", c.Format.MaxDigitsAfterDecimalSeparator.ToString());
				}
				else
				{
					dataColumn.ExtendedProperties.Add("length", c.Format.MaxLength.ToString());
				}
				
				// The format string is stored so Create(DataTable) rebuilds the same ColumnFormat
				// instead of guessing it from the CLR type.
				dataColumn.ExtendedProperties.Add("format", c.Format.ToString());
				dataColumn.ExtendedProperties.Add("indexed", c.Indexed.ToString());
				if (c.SortNumeric)
					dataColumn.ExtendedProperties.Add("sort", "numeric");
				dataColumn.Unique = c.Unique;
				dataColumn.AllowDBNull = c.AllowNull;

				dataColumnList.Add(dataColumn);
			}

			returnTable.Columns.AddRange(dataColumnList.ToArray());

			// Load data in a faster way
			returnTable.BeginLoadData();
			object[] row;
			foreach (Row r in this.Rows)
			{
				// The item array must follow the order of Columns, since DataRow values are
				// assigned by position.
				row = r.GetItemArray();
				returnTable.Rows.Add(row);
			}

			// Constraints such as Unique are checked again here, and a violation throws
			// ConstraintException.
			returnTable.EndLoadData();
			
			return returnTable;
		}
	}
}
