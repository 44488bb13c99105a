/*
 * Shared ADO.NET logic for database providers. Derived classes supply the connection, the
 * placeholder syntax, the column types and the table check, and this class builds commands, tables
 * and bulk inserts from them. Every public operation opens its own connection through
 * OpenConnection and disposes it before returning, so no connection state survives between calls.
 * AddTables copies the rows of a DataSet into existing tables, using one transaction per table,
 * and reports progress through the two events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace JALDERO.DB.Interface
{
    /// <summary>
    /// Gemeinsamer Teil der Provider über ADO.NET: jede Aktion öffnet ihre eigene Verbindung.
    /// </summary>
    public abstract class FldbProviderBase : IFldbProvider
    {
        /// <summary>
        /// Raised after each inserted row in AddTables with the running row count across all
        /// tables.
        /// </summary>
        public event Progress ProgressStep;
        /// <summary>
        /// Raised once per AddTables call with the total row count of the DataSet, before the first
        /// insert.
        /// </summary>
        public event ProgressMax ProgressMaxStep;

        /// <summary>
        /// Set after construction, so derived classes read them when a connection is created, not
        /// in their constructors.
        /// </summary>
        public string ServiceName { get; set; }
        public bool IntegratedSecurity { get; set; }

        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Name des Parameters Nummer index im SQL-Text.
        /// </summary>
        protected abstract string ParameterName(int index);

        /// <summary>
        /// Spaltentyp für CREATE TABLE.
        /// </summary>
        protected abstract string GetColumnType(DataColumn column, bool primaryKey);

        public abstract bool TableExist(string tableName);

        public abstract void Upgrade();

        /// <summary>
        /// Wird vor den INSERTs in eine Tabelle mit hochzählender Spalte aufgerufen.
        /// </summary>
        protected virtual void BeginInsertWithAutoIncrement(DbConnection connection, DbTransaction transaction, string tableName)
        {
        }

        /// <summary>
        /// The caller owns the returned open connection; a failed Open disposes it here so that it
        /// does not leak.
        /// </summary>
        protected DbConnection OpenConnection()
        {
            var connection = CreateConnection();
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        protected DbCommand CreateCommand(DbConnection connection, string sql, params object[] values)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            // Parameters are named ParameterName(0), ParameterName(1) and so on in the order of
            // values, matching the placeholders in sql. Null becomes DBNull because a parameter
            // with a null Value counts as unset rather than as SQL NULL: ("a", null) with @p names
            // gives @p0 = "a" and @p1 = NULL.
            for (int i = 0; i < values.Length; i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = ParameterName(i);
                p.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        protected static string Quote(string name)
        {
            // Brackets delimit the identifier, and a closing bracket inside it is doubled: a]b
            // becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        public bool TableExist(DataTable table)
        {
            return TableExist(table.TableName);
        }

        public DataTable GetTableListSelect(string sql)
        {
            using (var connection = OpenConnection())
            using (var cmd = CreateCommand(connection, sql))
            using (var reader = cmd.ExecuteReader())
            {
                // DataTable.Load reads every row before the reader and the connection are disposed
                // at the end of the using block.
                var dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        public int ExecuteCommand(string sql)
        {
            using (var connection = OpenConnection())
            using (var cmd = CreateCommand(connection, sql))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public void CreateTable(DataTable table, bool withPrimaryKey, string primaryKey, IEnumerable<string> indexColumns)
        {
            var columns = new List<string>();
            foreach (DataColumn column in table.Columns)
            {
                // The key column is matched by name ignoring case, and only when withPrimaryKey is
                // set; a primaryKey naming no column leaves the table without a key. UNIQUE is
                // added only to the other columns.
                bool isKey = withPrimaryKey && string.Equals(column.ColumnName, primaryKey, StringComparison.OrdinalIgnoreCase);
                string def = Quote(column.ColumnName) + " " + GetColumnType(column, isKey);
                if (!isKey && column.Unique)
                {
                    def += " UNIQUE";
                }
                columns.Add(def);
            }

            using (var connection = OpenConnection())
            {
                using (var cmd = CreateCommand(connection, "CREATE TABLE " + Quote(table.TableName) + " (" + string.Join(", ", columns) + ")"))
                {
                    cmd.ExecuteNonQuery();
                }
                // A null indexColumns creates no index; each index is named after table and
                // column, e.g. table Orders and column Date give [IX_Orders_Date].
                foreach (var indexColumn in indexColumns ?? Enumerable.Empty<string>())
                {
                    string sql = "CREATE INDEX " + Quote("IX_" + table.TableName + "_" + indexColumn) + " ON " + Quote(table.TableName) + " (" + Quote(indexColumn) + ")";
                    using (var cmd = CreateCommand(connection, sql))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public void AddTables(DataSet ds)
        {
            // Example: two tables with 3 and 5 rows announce 8 and then report steps 1 to 8.
            int max = ds.Tables.Cast<DataTable>().Sum(t => t.Rows.Count);
            ProgressMaxStep?.Invoke(max);
            int step = 0;

            using (var connection = OpenConnection())
            {
                foreach (DataTable table in ds.Tables)
                {
                    var columns = table.Columns.Cast<DataColumn>().ToList();
                    // Placeholders are named by column ordinal, which lines up with row.ItemArray
                    // because that array is in ordinal order and CreateCommand names parameters by
                    // array index.
                    string sql = "INSERT INTO " + Quote(table.TableName) + " (" + string.Join(", ", columns.Select(c => Quote(c.ColumnName))) +
                                 ") VALUES (" + string.Join(", ", columns.Select(c => ParameterName(c.Ordinal))) + ")";

                    // A failed insert disposes the transaction without Commit, which rolls back
                    // that table's rows; tables committed earlier keep theirs.
                    using (var transaction = connection.BeginTransaction())
                    {
                        if (columns.Any(c => c.AutoIncrement))
                        {
                            BeginInsertWithAutoIncrement(connection, transaction, table.TableName);
                        }
                        foreach (DataRow row in table.Rows)
                        {
                            using (var cmd = CreateCommand(connection, sql, row.ItemArray))
                            {
                                // A command on a connection with an open transaction has to carry
                                // that transaction.
                                cmd.Transaction = transaction;
                                cmd.ExecuteNonQuery();
                            }
                            ProgressStep?.Invoke(++step);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        public bool CheckConnection()
        {
            try
            {
                using (OpenConnection())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CheckUsable()
        {
            try
            {
                // Usable means the connection opens and a table named Control exists; any
                // exception, including one from TableExist, yields false.
                return CheckConnection() && TableExist("Control");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
