using System.Data;

namespace Ralnevan.Data.DataSources
{
    /// <summary>
    /// Interface used when reading data sources to give a uniform interface
    /// </summary>
    public interface IGenericDbConnection
    {
        string ConnectionString
        {
           get;
           set;
        }

        string SelectCommand
        {
           get;
           set;
        }
	
        string[] GetTables();

        string[] GetColumns(string tableName);

        DataTable GetData();

        /// <summary>
        /// This overload takes the query text and table name as arguments instead of reading them
        /// from properties.
        /// </summary>
        DataTable GetData(string selectCommand, string tableName);
    }
}
