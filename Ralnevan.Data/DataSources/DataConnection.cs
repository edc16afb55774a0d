using System.Data;

namespace Ralnevan.Data.DataSources
{
    /// <summary>
    /// Base of the file data connections: reads the tables of a file into AEPDataTables and exports tables to it
    /// </summary>
    public abstract class DataConnection
    {
        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        private bool _firstRowIsHeader;
        public bool FirstRowIsHeader
        {
            get
            {
                return _firstRowIsHeader;
            }
            set
            {
                _firstRowIsHeader = value;
            }
        }

        private string _selectCommand;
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

        private string _connectionString;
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

        /// <summary>
        /// Only the file name is set here. FirstRowIsHeader starts false, and SelectCommand and
        /// ConnectionString start null until a caller or subclass sets them.
        /// </summary>
        protected DataConnection(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// The names returned here are the tableName values that GetDataAsDataTable and ExportTable
        /// take.
        /// </summary>
        public abstract string[] GetTables();

        public abstract AEPDataTable GetDataAsDataTable(string tableName);

        public abstract void ExportTable(DataTable dt, string tableName);

        /// <summary>
        /// Subclasses build the provider connection string from the file name; write tells whether
        /// it is for exporting rather than reading.
        /// </summary>
        protected abstract string GetConnectionString(string fileName, bool write);
    }
}
