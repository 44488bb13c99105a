/*
 * Connects through OLE DB to SQL Server or to SQL Server Compact files, choosing the OLE DB
 * provider and connection string from the provider name. Commands use positional ? placeholders,
 * and columns are mapped to SQL Server types. Before rows with identity values are copied,
 * IDENTITY_INSERT is switched on in the same transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using JALDERO.DB.Interface;

namespace JALDERO.DB.Provider.OleDb
{
    /// <summary>
    /// Provider über OLE DB (System.Data.OleDb): "SQLCE" (SQL Server Compact 3.5), "SQLCE4"
    /// (SQL Server Compact 4.0) und "MSSQL" (SQL Server). OLE DB gibt es nur unter Windows.
    /// </summary>
    public class OleDbProvider : FldbProviderBase
    {
        public string FileOrAlias { get; }
        public string ServerName { get; }
        public string Provider { get; }
        public string User { get; }
        public string Password { get; }
        public bool UseAlias { get; }
        public int Port { get; }

        public OleDbProvider(string fileOrAlias, string serverName, string provider, string user, string password, bool useAlias, int port)
        {
            FileOrAlias = fileOrAlias;
            ServerName = serverName;
            Provider = provider;
            User = user;
            Password = password;
            UseAlias = useAlias;
            Port = port;
        }

        public static bool Supports(string provider)
        {
            // Exact, case-sensitive comparison; the factory uses it to decide whether this class
            // handles a provider name.
            return provider == "SQLCE" || provider == "SQLCE4" || provider == "MSSQL";
        }

        protected override DbConnection CreateConnection()
        {
            var builder = new OleDbConnectionStringBuilder();
            if (Provider == "MSSQL")
            {
                builder.Provider = "SQLOLEDB";
                // ServiceName serves as the instance name: server srv, ServiceName SQLEXPRESS and
                // port 1433 give srv\SQLEXPRESS,1433; with port 0 the comma part is left out.
                string server = string.IsNullOrEmpty(ServiceName) ? ServerName : ServerName + "\\" + ServiceName;
                builder.DataSource = Port > 0 ? server + "," + Port : server;
                builder["Initial Catalog"] = FileOrAlias;
                // With integrated security the Windows account of the process is used, and User
                // and Password are not written.
                if (IntegratedSecurity)
                {
                    builder["Integrated Security"] = "SSPI";
                }
                else
                {
                    builder["User ID"] = User;
                    builder["Password"] = Password;
                }
            }
            else
            {
                // Every name other than SQLCE4, that is SQLCE, uses the 3.5 provider; FileOrAlias
                // is the database file.
                builder.Provider = Provider == "SQLCE4" ? "Microsoft.SQLSERVER.CE.OLEDB.4.0" : "Microsoft.SQLSERVER.CE.OLEDB.3.5";
                builder.DataSource = FileOrAlias;
                if (!string.IsNullOrEmpty(Password))
                {
                    builder["SSCE:Database Password"] = Password;
                }
            }
            return new OleDbConnection(builder.ConnectionString);
        }

        /// <summary>
        /// OLE DB kennt nur Platzhalter nach Position.
        /// </summary>
        protected override string ParameterName(int index)
        {
            // Parameters bind by their order in the Parameters collection, so CreateCommand has to
            // add them in the order the ? marks appear; AddTables writes one ? per column in
            // ordinal order.
            return "?";
        }

        protected override string GetColumnType(DataColumn column, bool primaryKey)
        {
            // ntext can't be part of a key or UNIQUE constraint, so key and unique text columns
            // get nvarchar(4000); decimal is stored as float.
            var type = column.DataType;
            string sqlType;
            if (type == typeof(long)) sqlType = "bigint";
            else if (type == typeof(int)) sqlType = "int";
            else if (type == typeof(short)) sqlType = "smallint";
            else if (type == typeof(byte)) sqlType = "tinyint";
            else if (type == typeof(bool)) sqlType = "bit";
            else if (type == typeof(double) || type == typeof(decimal)) sqlType = "float";
            else if (type == typeof(float)) sqlType = "real";
            else if (type == typeof(DateTime)) sqlType = "datetime";
            else if (type == typeof(byte[])) sqlType = "image";
            else sqlType = column.Unique || primaryKey ? "nvarchar(4000)" : "ntext";

            if (!primaryKey)
            {
                return sqlType;
            }
            // IDENTITY(1,1) starts at 1 and adds 1 per row.
            return column.AutoIncrement ? sqlType + " IDENTITY(1,1) PRIMARY KEY" : sqlType + " PRIMARY KEY";
        }

        /// <summary>
        /// Die übernommenen Werte der hochzählenden Spalte werden unverändert geschrieben.
        /// </summary>
        protected override void BeginInsertWithAutoIncrement(DbConnection connection, DbTransaction transaction, string tableName)
        {
            // IDENTITY_INSERT is a session setting, so it runs on the connection and transaction
            // of the following inserts and lets them write the copied identity values.
            using (var cmd = CreateCommand(connection, "SET IDENTITY_INSERT " + Quote(tableName) + " ON"))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
        }

        public override bool TableExist(string tableName)
        {
            using (var connection = (OleDbConnection)OpenConnection())
            {
                // The restrictions are catalog, schema, table name and table type; null leaves
                // that part unrestricted.
                var tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, tableName, "TABLE" });
                return tables != null && tables.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Das Umstellen einer Datenbankdatei auf ein neues Format (SQL Server Compact 3.5 auf 4.0)
        /// macht die Engine von SQL Server Compact, nicht OLE DB.
        /// </summary>
        public override void Upgrade()
        {
            // Always throws, so an OLE DB database can't be upgraded through this class.
            throw new NotSupportedException("Upgrade of " + FileOrAlias + " to " + Provider + " needs the SQL Server Compact engine.");
        }
    }
}
