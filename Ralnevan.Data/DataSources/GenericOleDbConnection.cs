using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.IO;
using Ralnevan.Data.DataSources;
using System.Xml;
using System.Xml.Serialization;

namespace Ralnevan.Data.DataSources
{
	/// <summary>
	/// Generic OLEDB db connection classes. Decent for reading all kinds of document types
	/// </summary>
	public class GenericOleDbConnection : IGenericDbConnection
	{
		//internal connection string
		private string _connectionString = string.Empty;

		/// <summary>
        /// Connection string to the data source
        /// </summary>
        public string ConnectionString
        {
           get
           {
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}

		//internal tablename
		private string _tableName = string.Empty;
		/// <summary>
        /// TableName (data source internal)
        /// </summary>
        public string TableName
        {
           get
           {
				return _tableName;
			}
			set
			{
				_tableName = value;
			}
		}

		//internal select command
		private string _selectCommand = string.Empty;
		/// <summary>
        /// Select command that will be inserted with the correct table name
        /// </summary>
        public string SelectCommand
        {
           get
           {
				return _selectCommand;
			}
			set
			{
				_selectCommand = value;
			}
		}

		/// <summary>
		/// No args default constructor. Do not call this! Needed only for serialization
		/// </summary>
		public GenericOleDbConnection()
		{
			// The settings are public read/write properties so XmlSerializer can save and restore
			// them. SelectCommand is a format string whose {0} takes the table name in GetData,
			// and brackets quote names with spaces or symbols. For example, Sheet1$ gives SELECT *
			// FROM [Sheet1$].
			_selectCommand = "SELECT * FROM [{0}]";
		}
		/// <summary>
		/// this() runs first, so the default select command is in place.
		/// </summary>
		public GenericOleDbConnection(string connectionString) : this()
		{
			_connectionString = connectionString;
		}

		/// <summary>
        /// Gets a list of all the data source's table names
        /// </summary>
        /// <returns>A collection of all the data source's table names</returns>
        public string[] GetTables()
		{
            List<string> tableList = new List<string>(); 
			DataTable dataTable = null;

			// Each call opens and closes its own connection; no connection stays open between
			// calls.
			using(OleDbConnection conn = new OleDbConnection(_connectionString))
			{
				try
				{
					conn.Open();
					// With no restrictions every table kind is returned. The filter keeps only
					// rows typed 'TABLE', dropping views and system tables. No match gives an
					// empty array.
					dataTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                    DataRow[] tables = dataTable.Select("TABLE_TYPE = 'TABLE'");
                    if (dataTable == null)
                    {
                        return null;
                    }
                    foreach (DataRow dr in tables)
                    {
                        tableList.Add(dr["TABLE_NAME"].ToString());
                    }
                }
                catch(DbException)
                {
                    throw;
                }
                catch(Exception)
                {
                    throw;
                }
				finally
				{
					if(conn != null)
					{
						conn.Close();
					}
				}
			}
			return tableList.ToArray();
		}

		/// <summary>
        /// Gets a list of all the table column names
        /// </summary>
        /// <param name="tableName">the table to return the column names from</param>
        /// <returns>A collection of all the table column names</returns>
		public string[] GetColumns(string tableName)
		{
            List<string> columnNames = new List<string>();
			DataTable columns = null;

			using(OleDbConnection conn = new OleDbConnection(_connectionString))
			{
				try
				{
					conn.Open();
					// OLE DB restrictions run catalog, schema, table, column. tableName goes
					// third, so only that table's columns are listed.
					columns = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new Object[]{null, null, tableName, null});
					if(columns == null)
					{
						return null;
					}
					foreach(DataRow row in columns.Rows)
                    {
						columnNames.Add(row["COLUMN_NAME"].ToString());
					}
				}
				catch(InvalidOperationException invalid)
				{
					throw invalid;
				}
				catch(Exception e)
				{
					throw e;
				}
				finally
				{
					if(columns != null)
					{
						columns.Dispose();
					}
				}
			}
            return columnNames.ToArray();
		}

        /// <summary>
        /// Gets the date this table was last modified
        /// </summary>
        /// <param name="tableName">table relative to this connection object</param>
        /// <returns>Last modified date on the table</returns>
        public DateTime GetDateModified(string tableName)
        {
            // This is the value returned when no table matches the name.
            DateTime ret = DateTime.Now;

            DataTable dataTable = null;

            using (OleDbConnection conn = new OleDbConnection(_connectionString))
            {
				try
				{
					conn.Open();
					dataTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                    // Single quotes are doubled so the name stays one DataTable.Select string
                    // literal. For example, O'Brien becomes 'O''Brien'.
                    DataRow[] tables = dataTable.Select(string.Format("TABLE_NAME = '{0}'", tableName == null ? null : tableName.Replace("'", "''")));
					if(dataTable == null)
					{
						throw new ApplicationException("Table not found");
					}
                    if (tables.Length > 0)
                    {
                        // If the provider gives DBNull here, the cast throws InvalidCastException.
                        ret = (DateTime)tables[0]["DATE_MODIFIED"];
                    }
					
				}
				catch(DbException)
				{
					throw;
				}
				catch(Exception)
				{
					throw;
				}
				finally
				{
					if(conn != null)
					{
						conn.Close();
					}
				}
			}
            return ret;
        }

		/// <summary>
		/// Execute the default select command to get all the data in the current table
		/// </summary>
		/// <returns>A filled datatable with the returned results</returns>
		public DataTable GetData()
		{          
			// Uses the stored SelectCommand and TableName.
			return GetData(this.SelectCommand, this.TableName);
		}

        /// <summary>
        /// Gets a table with the resulting select
        /// </summary>
        /// <param name="selectCommand">the select sql command</param>
        /// <param name="tableName">The table to get the data from</param>
        /// <returns>A datatable with the corresponding data</returns>
        public DataTable GetData(string selectCommand, string tableName)
		{
			DataTable resultTable = null;

			using(OleDbConnection conn = new OleDbConnection(_connectionString))
            {
                try
                {
                    // The table name replaces {0}. Any other braces in selectCommand must be
                    // doubled, or string.Format throws FormatException.
                    selectCommand = string.Format(selectCommand, tableName);
                    OleDbDataAdapter adapter = new OleDbDataAdapter(selectCommand, conn);
                    resultTable = new DataTable(tableName);
                    // Fill opens the closed connection itself and closes it again afterwards. The
                    // result table is named after tableName.
                    adapter.Fill(resultTable);
                }
                catch (Exception e)
                {
                    throw e;
                }
			}
			return resultTable;
		}

		/// <summary>
		/// Serialize this object configuration to a file
		/// </summary>
		/// <param name="fileName">file you want to save as</param>
		public void Serialize(string fileName)
		{
			// FileMode.Create overwrites an existing file of that name.
			XmlSerializer s = new XmlSerializer(typeof(GenericOleDbConnection));			
			// Writes the object graph to the file named in the fileName argument.
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
			{
				s.Serialize(fs, this);
				fs.Close();
			}
		}

		/// <summary>
		/// Deserialize a file to a GenericOleDbConnection object
		/// </summary>
		/// <param name="fileName">file to deserialize from</param>
		/// <returns>GenericOleDbConnection object</returns>
		public static GenericOleDbConnection CreateFromFile(string fileName)
		{
			XmlSerializer s = new XmlSerializer(typeof(GenericOleDbConnection));
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
			{
	            return s.Deserialize(reader) as GenericOleDbConnection;
			}
		}
	}
}
