using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralnevan.Data.DataSources
{
    public class DbCommandWrapper
    {
        private CommandType _commandType;
        public enum CommandType
        {
            SELECT,
            INSERT,
            UPDATE
        }

        /// <summary>
        /// minimal constructor, needed to serialize it
        /// </summary>
        public DbCommandWrapper()
        { }

        //internal column names
        private List<string> _columnNames = new List<string>();
        /// <summary>
        /// Column names for making a select command
        /// </summary>
        public List<string> ColumnNames
        {
            get
            {
                return _columnNames;
            }
            set
            {
                _columnNames = value;
            }
        }

        //internal command text
        private string _commandText;
        /// <summary>
        /// custom version of the select command
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string CommandText
        {
            get
            {
                return _commandText;
            }
            set
            {
                _commandText = value;
            }
        }

        //internal table name
        private string _tableName = string.Empty;
        /// <summary>
        /// Set TableName to make a simple select command from
        /// </summary>
        public string Table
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

        /// <summary>
        /// Builds the select command depending on how many columns you want. 
        /// SELECT * FROM TableName WHERE filter
        /// </summary>
        /// <returns>Select command</returns>
        public string BuildCommandString()
        {
            // A null or empty table name fails before any text is built. A name made only of
            // spaces still passes.
            if(_tableName == null || _tableName == string.Empty)
            {
                throw new ApplicationException("No table name specified");
            }

            string returnString = string.Empty;
            // With no columns listed, every column is selected.
            if(_columnNames.Count == 0)
            {
                returnString = string.Format("SELECT * FROM [{0}]", _tableName);
            }
            else
            {
                string colAlias = "";
                foreach(string s in _columnNames)
                {
                    // Each name is bracketed and followed by ", ". Cutting at the last comma
                    // removes only the final separator.
                    colAlias += string.Format("[{0}], ", s);
                }
                colAlias = colAlias.Substring(0, colAlias.LastIndexOf(","));
                colAlias += " ";
                // Columns ["Id", "Name"] with table "T" give "SELECT [Id], [Name]  FROM [T]", with
                // two spaces before FROM.
                returnString = string.Format("SELECT {0} FROM [{1}]", colAlias, _tableName);
            }
            return returnString; 
        }
    }
}
