/*
 * Builds throwaway SQLite databases in a per-test temp folder and runs a group import between
 * them. Db creates a provider for a .LITE file through the factory's explicit-argument overload
 * and runs the given statements, so each source and target starts with a known schema and rows.
 * CreateSql reads a table's stored CREATE statement back from sqlite_master. The tests attach
 * these providers to the databases of a group from a new DbConnections. They then check what
 * ImportDbs copies, which table definition it writes, how it reports progress and how one failing
 * database affects the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using JALDERO.DB.Interface;
using JALDERO.DbMigration;
using Xunit;

namespace JALDERO.Tests
{
    /// <summary>
    /// The database groups and the import of a group from one SQLite database into another.
    /// </summary>
    public class DbConnectionsTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps folders of concurrent test instances apart; Dispose deletes the folder
        /// with all database files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jaldero-" + Guid.NewGuid().ToString("N"));

        public DbConnectionsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private IFldbProvider Db(string name, params string[] sql)
        {
            var provider = FldbProviderFactory.Create(Path.Combine(_dir, name + ".LITE"), "", "sqlite", "", "", false, 0);
            foreach (var s in sql)
            {
                provider.ExecuteCommand(s);
            }
            return provider;
        }

        private static string CreateSql(IFldbProvider db, string table)
        {
            // The table name is concatenated into the query, so it must be a plain name; Rows[0]
            // throws when no such table exists.
            return db.GetTableListSelect("SELECT sql FROM sqlite_master WHERE name = '" + table + "'").Rows[0][0].ToString();
        }

        [Fact]
        public void ImportDbs_ProjectGroup_CreatesReplacesSkipsAndReportsProgress()
        {
            // DbTypes[0] is the project group; Single asserts it holds exactly one database.
            var group = new DbConnections().DbTypes[0];
            var dbi = group.Dbs.Single();
            // The source holds two projects and a Control row, the target an older Projects row
            // that the import must displace.
            dbi.FromProvider = Db("from",
                "CREATE TABLE Projects (Id INTEGER PRIMARY KEY, GID TEXT, Name TEXT)",
                "INSERT INTO Projects VALUES (5, 'g5', 'Brücke'), (7, 'g7', 'Halle')",
                "CREATE TABLE Control (Id INTEGER, Version INTEGER)",
                "INSERT INTO Control VALUES (1, 42)");
            dbi.ToProvider = Db("to",
                "CREATE TABLE Projects (Id INTEGER PRIMARY KEY, GID TEXT, Name TEXT)",
                "INSERT INTO Projects VALUES (1, 'old', 'Alt')");
            var max = new List<int>();
            var steps = new List<int>();
            group.ProgressMaxStep += m => max.Add(m);
            group.ProgressStep += s => steps.Add(s);

            Assert.True(group.ImportDbs());

            var projects = dbi.ToProvider.GetTableListSelect("SELECT Id, Name FROM Projects ORDER BY Id");
            // The old target row with Id 1 is gone and both source rows keep their ids, so an
            // existing table is replaced, not merged.
            Assert.Equal(new object[] { 5L, "Brücke", 7L, "Halle" }, projects.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            Assert.Equal(42L, dbi.ToProvider.GetTableListSelect("SELECT Version FROM Control").Rows[0][0]);
            // the new table's Id counts up in the project group
            Assert.Contains("AUTOINCREMENT", CreateSql(dbi.ToProvider, "Control"));
            // Inserting without an Id proves the counter: after the imported row with Id 1 the
            // next Id is 2.
            dbi.ToProvider.ExecuteCommand("INSERT INTO Control (Version) VALUES (43)");
            Assert.Equal(2L, dbi.ToProvider.GetTableListSelect("SELECT Id FROM Control WHERE Version = 43").Rows[0][0]);
            // A table absent from the source is not created in the target.
            Assert.False(dbi.ToProvider.TableExist("Positions"));
            // The maximum is announced once as 3, and each of the three steps is reported once in
            // order.
            Assert.Equal(new[] { 3 }, max);
            Assert.Equal(new[] { 1, 2, 3 }, steps);
            Assert.Null(group.ErrorInfo);
        }

        [Fact]
        public void ImportDbs_OneDatabaseFails_OthersImport()
        {
            // DbTypes[1] is the load group; each of its databases gets a Units table whose row
            // carries its own index as Id.
            var group = new DbConnections().DbTypes[1];
            var dbs = group.Dbs.ToList();
            for (int i = 0; i < dbs.Count; i++)
            {
                dbs[i].FromProvider = Db("from" + i, "CREATE TABLE Units (Id INTEGER, Name TEXT)", "INSERT INTO Units VALUES (" + i + ", 'kN')");
                dbs[i].ToProvider = Db("to" + i);
            }
            // Overwriting the second source file with text after its provider was created makes
            // only that database unreadable.
            File.WriteAllText(Path.Combine(_dir, "from1.LITE"), "kein SQLite");

            // ImportDbs returns false when any database fails, yet still imports the rest and sets
            // ErrorInfo.
            Assert.False(group.ImportDbs());

            Assert.False(string.IsNullOrEmpty(group.ErrorInfo));
            Assert.False(dbs[1].ToProvider.TableExist("Units"));
            foreach (var i in new[] { 0, 2, 3 })
            {
                Assert.Equal((long)i, dbs[i].ToProvider.GetTableListSelect("SELECT Id FROM Units").Rows[0][0]);
            }
            // the load group keeps Id a plain unique column
            Assert.DoesNotContain("AUTOINCREMENT", CreateSql(dbs[0].ToProvider, "Units"));
            // Inserting Id 0 a second time throws a SqliteException, which shows the copied table
            // still enforces uniqueness.
            Assert.Throws<Microsoft.Data.Sqlite.SqliteException>(() => dbs[0].ToProvider.ExecuteCommand("INSERT INTO Units VALUES (0, 'x')"));
        }
    }
}
