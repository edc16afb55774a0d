/*
 * Reads and writes Access database files through the ODBC Access driver, as one kind of
 * DataConnection. Each public method opens its own OdbcConnection from the ConnectionString built
 * in the constructor, and closes that connection in a finally block, so no connection stays open
 * between calls. GetTables lists user tables from the schema. GetDataAsDataTable fills a table
 * from the SelectCommand template. ExportTable creates the file when it is missing, replaces any
 * same-named table, and inserts every row. Read failures are logged or ignored, while export
 * failures are logged and rethrown.
 */
namespace Ralnevan.Data.DataSources
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using System.IO;
    using ADOX;
    using Log;

    public class AccessDbDataConnection : DataConnection
    {
        /// <summary>
        /// The base constructor receives the file name. The SelectCommand template is then filled
        /// in by GetDataAsDataTable, and the connection string is built with write set to false.
        /// </summary>
        public AccessDbDataConnection(string fileName)
            : base(fileName)
        {
            this.SelectCommand = "SELECT * FROM {0}";

            this.ConnectionString = GetConnectionString(fileName, false);
        }

        /// <summary>
        /// Returns the names of user tables. Any exception is caught, so the caller gets whatever
        /// names were added before the failure, which is an empty array if the connection could not
        /// open.
        /// </summary>
        public override string[] GetTables()
        {
            var tables = new List<string>();
            OdbcConnection conn = null;

            try
            {
                conn = new OdbcConnection(this.ConnectionString);
                conn.Open();

                DataTable schemaTable = conn.GetSchema("TABLES");
                // Filtering on TABLE_TYPE keeps only ordinary tables, leaving out rows of other
                // types, such as views or system tables.
                DataRow[] rows = schemaTable.Select("TABLE_TYPE = 'TABLE'");

                foreach (DataRow dataRow in rows)
                {
                    tables.Add(dataRow["TABLE_NAME"].ToString());
                }
            }
            catch (OdbcException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // conn stays null when the OdbcConnection constructor itself threw, so there is
                // nothing to close.
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return tables.ToArray();
        }

        /// <summary>
        /// Returns null instead of throwing on any error, after logging the connection string and
        /// the query, so callers must check for null.
        /// </summary>
        public override AEPDataTable GetDataAsDataTable(string tableName)
        {
            OdbcConnection conn = null;
            AEPDataTable dt = null;
            // The table name is put into the template as written, with no brackets, e.g. "Orders"
            // becomes "SELECT * FROM Orders".
            string selectCommand = string.Format(this.SelectCommand, tableName);

            try
            {
                dt = new AEPDataTable(tableName);

                conn = new OdbcConnection(this.ConnectionString);
                conn.Open();

                var adapter = new OdbcDataAdapter(selectCommand, conn);
                // Fill creates the columns from the query result and adds the rows to dt.
                adapter.Fill(dt);
            }
            catch (OdbcException ex)
            {
                Logger.WriteLineVerbose(string.Format(
                    "AccessDbDataConnection.GetDataAsDataTable - An OdbcException occurred. Message: {0}", ex.Message));
                Logger.WriteLineVerbose(string.Format("Connection string: {0}", this.ConnectionString));
                Logger.WriteLineVerbose(string.Format("Select command: {0}", selectCommand));
                Logger.WriteLineVerbose(ex.StackTrace);
                dt = null;
            }
            catch (Exception ex)
            {
                Logger.WriteLineVerbose(string.Format(
                    "AccessDbDataConnection.GetDataAsDataTable - An OdbcException occurred. Message: {0}", ex.Message));
                Logger.WriteLineVerbose(string.Format("Connection string: {0}", this.ConnectionString));
                Logger.WriteLineVerbose(string.Format("Select command: {0}", selectCommand));
                Logger.WriteLineVerbose(ex.StackTrace);
                dt = null;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return dt;
        }

        /// <summary>
        /// Writes dt to tableName, replacing any existing table with that name, and rethrows any
        /// error after logging it.
        /// </summary>
        public override void ExportTable(DataTable dt, string tableName)
        {
            string dirPath = Path.GetDirectoryName(this.FileName);
            OdbcConnection conn = null;

            try
            {
                // A missing file is first created as an empty database through the ADOX catalog,
                // and its folder is created as well if needed, before the ODBC connection opens
                // it.
                if (!File.Exists(this.FileName))
                {
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.FileName + ";Jet OLEDB:Engine Type=5";
                    var cat = new CatalogClass();
                    cat.Create(connectionString);
                    cat = null;
                }

                conn = new OdbcConnection(this.ConnectionString);
                conn.Open();

                // Once the creation step above has succeeded, the file exists here, so the check
                // for an existing table runs on every successful path.
                if (File.Exists(this.FileName))
                {
                    var tables = new List<string>();
                    DataTable schemaTable = conn.GetSchema("TABLES");
                    DataRow[] rows = schemaTable.Select("TABLE_TYPE = 'TABLE'");

                    foreach (DataRow dataRow in rows)
                    {
                        // Names are lowercased on both sides, so "Orders" matches an existing
                        // "ORDERS" and that table is dropped before it is re-created.
                        tables.Add(dataRow["TABLE_NAME"].ToString().ToLower());
                    }

                    if (tables.Contains(tableName.ToLower()))
                    {
                        string dropTableSql = string.Format("DROP TABLE [{0}]", tableName);
                        var dropCommand = new OdbcCommand(dropTableSql, conn);
                        dropCommand.ExecuteNonQuery();
                    }
                }

                string createTableSql = string.Format("CREATE TABLE [{0}] (", tableName);
                string insertSql = string.Format("INSERT INTO [{0}] (", tableName);

                foreach (DataColumn dc in dt.Columns)
                {
                    createTableSql += string.Format("[{0}]", dc.ColumnName);
                    insertSql += string.Format("[{0}],", dc.ColumnName);
                    string dataType;

                    // The column's .NET type name, lowercased, picks the SQL type: String maps to
                    // TEXT; UInt32, Int32 and Int64 map to INT; Decimal maps to FLOAT; Double maps
                    // to DOUBLE. Any other type, such as DateTime or Boolean, falls back to TEXT.
                    switch (dc.DataType.Name.ToLower())
                    {
                        case "string":
                            dataType = "TEXT";
                            break;
                        case "uint32":
                        case "int32":
                        case "int64":
                            dataType = "INT";
                            break;
                        case "decimal":
                            dataType = "FLOAT";
                            break;
                        case "double":
                            dataType = "DOUBLE";
                            break;
                        default:
                            dataType = "TEXT";
                            break;
                    }

                    createTableSql += string.Format(" {0}, ", dataType);
                }

                // Removes the trailing ", ". For example, an Id column of Int32 and a Name column
                // of String give "CREATE TABLE [T] ([Id] INT, [Name] TEXT)".
                createTableSql = createTableSql.Substring(0, createTableSql.Length - 2);
                createTableSql += ")";

                // Removes the trailing comma, e.g. "INSERT INTO [T] ([Id],[Name]) VALUES (".
                insertSql = insertSql.Substring(0, insertSql.Length - 1);
                insertSql += ") VALUES (";

                OdbcCommand command = new OdbcCommand(createTableSql, conn);
                command.ExecuteNonQuery();

                foreach (DataRow dr in dt.Rows)
                {
                    // A new command and parameter list is built for each row, starting from the
                    // shared column part of the INSERT.
                    var parameterList = new List<OdbcParameter>();
                    string insertCommand = insertSql;

                    // The ODBC provider binds "?" markers by position, so parameters are added in
                    // column order and their "@" names do not affect binding.
                    for (int c = 0; c < dr.ItemArray.Length; c++)
                    {
                        insertCommand += "?,";

                        object value = dr[c];

                        // Any value whose text is empty, including DBNull itself, is written as a
                        // database NULL.
                        if (value.ToString() == string.Empty)
                        {
                            value = DBNull.Value;
                        }

                        parameterList.Add(new OdbcParameter("@" + dt.Columns[c].ColumnName, value));
                    }

                    // Drops the last comma, e.g. a two-column row gives "... VALUES (?,?)".
                    insertCommand = insertCommand.Substring(0, insertCommand.Length - 1);
                    insertCommand += ")";

                    OdbcCommand insert = new OdbcCommand(insertCommand, conn);
                    insert.Parameters.AddRange(parameterList.ToArray());
                    insert.ExecuteNonQuery();
                    insert.Dispose();
                }
            }
            catch (OdbcException ex)
            {
                // Logs the ODBC error code, then the SQL state and native code of each OdbcError,
                // before rethrowing so the caller sees the failure.
                Logger.WriteLine(string.Format("AccessDbDataConnection - An ODBC error occurred. Message: {0}", ex.Message));
                Logger.WriteLine(string.Format("ODBC ErrorCode: {0}", ex.ErrorCode));
                Logger.WriteLineInfo(string.Format("ConnectionString: '{0}'", this.ConnectionString));

                foreach (OdbcError error in ex.Errors)
                {
                    Logger.WriteLineInfo(string.Format("ODBC Error - Message: {0}", error.Message));
                    Logger.WriteLineInfo(string.Format("ODBC Error - SQL State: {0}", error.SQLState));
                    Logger.WriteLineInfo(string.Format("ODBC Error - Native Error: {0}", error.NativeError));
                }

                Logger.WriteLineInfo(ex.StackTrace);
                throw ex;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(string.Format("AccessDbDataConnection - An error occurred. Message: {0}", ex.Message));
                Logger.WriteLineInfo(string.Format("ConnectionString: '{0}'", this.ConnectionString));
                Logger.WriteLineInfo(ex.StackTrace);
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// The write flag is not used, so reading and writing share one connection string, with the
        /// file path placed after Dbq.
        /// </summary>
        protected override string GetConnectionString(string fileName, bool write)
        {
            return "Driver={Microsoft Access Driver (*.mdb, *.accdb)};Dbq=" + fileName + ";Uid=Admin;Pwd=;";
        }
    }
}
