/*
 * Stores a provider's data in one SQLite file, mapping column types to SQLite's storage classes
 * and naming parameters @p0, @p1 and so on.
 */
using System;
using System.Data;
using System.Data.Common;
using JALDERO.DB.Interface;
using Microsoft.Data.Sqlite;

namespace JALDERO.DB.Provider.SQLite
{
    /// <summary>
    /// Provider "sqlite": eine SQLite-Datei (Microsoft.Data.Sqlite). Die Datei wird beim ersten
    /// Öffnen angelegt.
    /// </summary>
    public class SQLiteProvider : FldbProviderBase
    {
        public string FileName { get; }

        public SQLiteProvider(string fileName)
        {
            FileName = fileName;
        }

        protected override DbConnection CreateConnection()
        {
            // Without pooling, disposing a connection closes the file instead of keeping it open
            // in a pool.
            var builder = new SqliteConnectionStringBuilder { DataSource = FileName, Pooling = false };
            return new SqliteConnection(builder.ToString());
        }

        protected override string ParameterName(int index)
        {
            return "@p" + index;
        }

        protected override string GetColumnType(DataColumn column, bool primaryKey)
        {
            // An auto-increment key becomes INTEGER whatever its DataType; any other key keeps its
            // mapped type, e.g. a string key gives TEXT PRIMARY KEY.
            if (primaryKey)
            {
                // Nur INTEGER PRIMARY KEY kann in SQLite hochzählen.
                return column.AutoIncrement ? "INTEGER PRIMARY KEY AUTOINCREMENT" : GetColumnType(column, false) + " PRIMARY KEY";
            }
            var type = column.DataType;
            // bool is stored as INTEGER and decimal as REAL; DateTime and every other type fall
            // through to TEXT.
            if (type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(bool))
            {
                return "INTEGER";
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                return "REAL";
            }
            return type == typeof(byte[]) ? "BLOB" : "TEXT";
        }

        public override bool TableExist(string tableName)
        {
            using (var connection = OpenConnection())
            using (var cmd = CreateCommand(connection, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", tableName))
            {
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Eine SQLite-Datei hat nur ein Format: es bleibt nichts zu tun.
        /// </summary>
        public override void Upgrade()
        {
        }
    }
}
