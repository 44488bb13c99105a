/*
 * Points the HKCU user-path setting at a fresh folder under the test home, then checks how a
 * connection list written there is read and used to pick a database provider. The constructor
 * asserts the home folder name before it writes to the registry, so a run without the runsettings
 * home fails before touching any other registry. WriteList builds a list with two connections: a
 * file-based one with the given provider name, and a server one. Its single database entry links
 * to the first connection by GUID. Each test writes the list, then either loads it or asks the
 * factory for a provider; Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using JALDERO.DB.Interface;
using JALDERO.DB.Provider.OleDb;
using JALDERO.DB.Provider.SQLite;
using JALDERO.DbMigration;
using Microsoft.Win32;
using Xunit;

namespace JALDERO.Tests
{
    /// <summary>
    /// The connection list Connections.XML in the user folder that HKCU names. HOME comes from
    /// test.runsettings, so the Mono registry written here is the test's own.
    /// </summary>
    public class ConnectionListTests : IDisposable
    {
        private const string KeyDirectories = @"Software\Valsatec + Beldevan GmbH\Globals\Directories";
        private readonly string _userDir;

        public ConnectionListTests()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal("JALDERO.Tests.home", Path.GetFileName(home));
            // A GUID suffix gives every test instance its own folder, so list files of parallel or
            // earlier tests never meet.
            _userDir = Path.Combine(home, "user-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_userDir);
            // CreateSubKey also opens an existing key, so each test simply overwrites UserPath
            // with its own folder.
            using (var key = Registry.CurrentUser.CreateSubKey(KeyDirectories))
            {
                key.SetValue("UserPath", _userDir);
            }
        }

        public void Dispose()
        {
            Directory.Delete(_userDir, true);
        }

        private void WriteList(string dbProvider)
        {
            // The database entry refers to connection c1 by its GUID; c1's path2DB is the user
            // folder and its extension is appended to the database name, which the provider tests
            // below rely on.
            File.WriteAllText(Path.Combine(_userDir, "Connections.XML"),
                "<ConnectionsAndDatabases>" +
                "<connection><GUID>c1</GUID><publicName>SQLite DB</publicName><provider>" + dbProvider + "</provider><serverName>127.0.0.1</serverName>" +
                "<useAlias>false</useAlias><path2DB>" + _userDir + "</path2DB><port>0</port><dbFileExtension>.LITE</dbFileExtension></connection>" +
                "<connection><GUID>c2</GUID><publicName>Server</publicName><provider>MSSQL</provider><serverName>db.example</serverName>" +
                "<useAlias>true</useAlias><user>sa</user><password>pw</password><port>1433</port><integratedSecurity>true</integratedSecurity></connection>" +
                "<database><dbName>ZenneliaDB</dbName><aliasName>FRILODATABASE</aliasName><internalName>FRILODATABASE</internalName><dbConnection>c1</dbConnection></database>" +
                "</ConnectionsAndDatabases>");
        }

        [Fact]
        public void Init_LoadsTheConnectionsOfConnectionsXml()
        {
            var connections = new DbConnections();
            // Before any list file exists, Init yields an empty connection list rather than
            // failing.
            connections.Init();
            Assert.Empty(connections.Connections);

            WriteList("sqlite");
            // Calling Init again on the same object reloads the file, so the list is no longer
            // empty.
            connections.Init();

            Assert.Equal(new[] { "SQLite DB", "Server" }, connections.Connections.Select(c => c.PublicName));
            var server = connections.Connections[1];
            // Comparing both arrays checks every field of the server connection at once, including
            // the bool and int values parsed from the XML text.
            Assert.Equal(new object[] { "c2", "MSSQL", "db.example", true, "sa", "pw", 1433, true },
                new object[] { server.Guid, server.Provider, server.ServerName, server.UseAlias, server.User, server.Password, server.Port, server.IntegratedSecurity });
            // With true, only c1 is returned, the one connection the database entry points to.
            Assert.Equal(new[] { "c1" }, FldbProviderFactory.GetConnections(true).Select(c => c.Guid));
        }

        [Fact]
        public void Create_FindsTheDatabaseThroughTheList()
        {
            WriteList("sqlite");
            var fileDb = Path.Combine(_userDir, "ZenneliaDB.LITE");

            // Create without arguments resolves the database through the list; for provider name
            // sqlite it yields a SQLiteProvider whose file is path2DB joined with database name
            // plus extension.
            var provider = (SQLiteProvider)FldbProviderFactory.Create();
            Assert.Equal(fileDb, provider.FileName);
            // CheckUsable turns true only once a Control table exists in the file, as the next two
            // lines show.
            Assert.False(provider.CheckUsable());
            provider.ExecuteCommand("CREATE TABLE Control (Id INTEGER, Version INTEGER)");
            Assert.True(provider.CheckUsable());
            // A named project database reuses the connection's folder and extension with the given
            // name.
            Assert.Equal(Path.Combine(_userDir, "FLLOADLIBDIN.LITE"),
                ((SQLiteProvider)FldbProviderFactory.Create(FldbProviderFactory.DbType.ProjectDb, "FLLOADLIBDIN")).FileName);
            // The list has no entry for the cross-section type, so Create throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => FldbProviderFactory.Create(FldbProviderFactory.DbType.CrossSectionDb));

            // OLE DB only on Windows: the provider is made, no connection is opened here
            WriteList("SQLCE4");
            // With provider SQLCE4 the same list yields an OleDbProvider that keeps the computed
            // file path as FileOrAlias and the provider name unchanged.
            var ce = (OleDbProvider)FldbProviderFactory.Create();
            Assert.Equal(new object[] { fileDb, "SQLCE4" }, new object[] { ce.FileOrAlias, ce.Provider });
            // An unknown provider name such as Firebird is refused by the explicit-argument
            // overload with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => FldbProviderFactory.Create("x", "", "Firebird", "", "", false, 0));
        }
    }
}
