// Stand-in for SQL Server, which can't be had here: keeps the catalog named by the connection
// string's Initial Catalog in the SQLite file <catalog>.db in the working folder. The server name
// and the login are not used.
using Microsoft.Data.Sqlite;
using System.Data.Common;
using System.IO;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base("Data Source=" + new DbConnectionStringBuilder { ConnectionString = connectionString }["Initial Catalog"] + ".db")
        {
        }

        // A catalog that has no file yet is created from <catalog>.sql beside the program.
        public override void Open()
        {
            bool isNew = !File.Exists(DataSource);
            base.Open();
            if (isNew)
            {
                using (var command = CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, Path.GetFileNameWithoutExtension(DataSource) + ".sql"));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
