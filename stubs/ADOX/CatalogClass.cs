// Stands in for ADOX.CatalogClass (Microsoft ADO Ext. for DDL and Security, a Windows COM
// library): only Create, which AccessDbDataConnection calls to make a new Access file. It
// creates the file named by "Data Source" in the connection string, empty: this stand-in
// cannot write the Jet database format.
using System;
using System.Data.Common;
using System.IO;

namespace ADOX
{
    public class CatalogClass
    {
        public object Create(string ConnectString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectString;
            object dataSource;
            if (!builder.TryGetValue("Data Source", out dataSource))
                throw new ArgumentException("The connection string names no Data Source.", "ConnectString");
            File.Create((string)dataSource).Dispose();
            return null;
        }
    }
}
