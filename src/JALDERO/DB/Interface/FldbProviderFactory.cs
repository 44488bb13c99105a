/*
 * Finds the user's connection list through a registry value, reads its database and connection
 * elements, and turns one database entry into a ready provider. Create(dbType) maps the kind to an
 * internal name and finds the first database with that name. It then follows that database's
 * dbConnection GUID to a connection, builds a file path or alias from it, and hands the result to
 * the Create overload that picks the provider. The XML file is read again on every call; nothing
 * is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JALDERO.DB.Provider.OleDb;
using JALDERO.DB.Provider.SQLite;

namespace JALDERO.DB.Interface
{
    /// <summary>
    /// Erzeugt die Provider. Die Verbindungen und Datenbanken stehen in der Verbindungsliste
    /// Connections.XML im Benutzerordner (HKCU ...\Globals\Directories, Wert UserPath):
    /// ConnectionsAndDatabases/connection (GUID, publicName, provider, serverName, useAlias, path2DB,
    /// user, password, port, serviceName, integratedSecurity, dbFileExtension) und
    /// ConnectionsAndDatabases/database (dbName, aliasName, internalName, dbConnection und
    /// alternateDbConnection = GUID einer Verbindung).
    /// </summary>
    public static class FldbProviderFactory
    {
        /// <summary>
        /// Each kind maps to one internalName through GetInternalName.
        /// </summary>
        public enum DbType
        {
            ProjectDb,
            CrossSectionDb,
            LoadLibDb,
            LoadLibDinDb,
            LoadLibOenormDb,
            LoadLibUserDb
        }

        public const string ConnectionListFileName = "Connections.XML";
        private const string KeyDirectories = @"Software\Valsatec + Beldevan GmbH\Globals\Directories";
        private const string ValueUserPath = "UserPath";

        /// <summary>
        /// Interner Name (database/internalName) der Datenbank jeder Art.
        /// </summary>
        public static string GetInternalName(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.ProjectDb: return "FRILODATABASE";
                case DbType.CrossSectionDb: return "FRILOCROSSSECTIONS";
                case DbType.LoadLibDb: return "FLLOADLIB";
                case DbType.LoadLibDinDb: return "FLLOADLIBDIN";
                case DbType.LoadLibOenormDb: return "FLLOADLIBOENORM";
                // LoadLibUserDb and any value outside the enum share this name.
                default: return "FLLOADLIBUSERS";
            }
        }

        /// <summary>
        /// Pfad der Verbindungsliste des Benutzers; null, solange kein Benutzerordner eingetragen ist.
        /// </summary>
        public static string GetConnectionListFile()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyDirectories))
            {
                var userPath = key?.GetValue(ValueUserPath) as string;
                // A missing key and an empty value both give null.
                return string.IsNullOrEmpty(userPath) ? null : Path.Combine(userPath, ConnectionListFileName);
            }
        }

        private static XElement LoadConnectionList()
        {
            var file = GetConnectionListFile();
            if (file == null || !File.Exists(file))
            {
                return null;
            }
            // Only the root element is kept; malformed XML makes XDocument.Load throw, and that
            // exception reaches the caller.
            return XDocument.Load(file).Root;
        }

        private static string Value(XElement element, string name)
        {
            // A missing element yields an empty string, never null, so the comparisons below need
            // no null checks.
            return element.Element(name)?.Value ?? string.Empty;
        }

        private static bool BoolValue(XElement element, string name)
        {
            var value = Value(element, name);
            // Only "1" and "true" in any case count as true; "yes", "0" or a missing element give
            // false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static FlConnection ReadConnection(XElement element)
        {
            // A missing or non-numeric port leaves 0, which the OLE DB provider treats as no port.
            int.TryParse(Value(element, "port"), out var port);
            return new FlConnection
            {
                Guid = Value(element, "GUID"),
                PublicName = Value(element, "publicName"),
                Provider = Value(element, "provider"),
                ServerName = Value(element, "serverName"),
                UseAlias = BoolValue(element, "useAlias"),
                Path2Db = Value(element, "path2DB"),
                User = Value(element, "user"),
                Password = Value(element, "password"),
                Port = port,
                ServiceName = Value(element, "serviceName"),
                IntegratedSecurity = BoolValue(element, "integratedSecurity"),
                DbFileExtension = Value(element, "dbFileExtension")
            };
        }

        /// <summary>
        /// Die Verbindungen der Verbindungsliste; mit onlyUsed nur die, auf die eine Datenbank zeigt.
        /// Ohne Liste ist das Ergebnis leer.
        /// </summary>
        public static IEnumerable<IFlConnection> GetConnections(bool onlyUsed)
        {
            var root = LoadConnectionList();
            if (root == null)
            {
                return Enumerable.Empty<IFlConnection>();
            }
            // Collects the GUIDs that any database uses as its main or alternate connection; a
            // database lacking one of the two adds an empty string.
            var used = new HashSet<string>(root.Elements("database").SelectMany(db => new[] { Value(db, "dbConnection"), Value(db, "alternateDbConnection") }));
            // ToList runs the filter once, so enumerating the result does not re-read the elements
            // each time.
            return root.Elements("connection").Select(ReadConnection).Where(cn => !onlyUsed || used.Contains(cn.Guid)).ToList();
        }

        /// <summary>
        /// Die Projektdatenbank der Verbindungsliste.
        /// </summary>
        public static IFldbProvider Create()
        {
            return Create(DbType.ProjectDb);
        }

        public static IFldbProvider Create(DbType dbType)
        {
            return Create(dbType, null);
        }

        /// <summary>
        /// Die Datenbank dbName über die Verbindung der Datenbank der Art dbType; ohne dbName diese
        /// Datenbank selbst.
        /// </summary>
        public static IFldbProvider Create(DbType dbType, string dbName)
        {
            var internalName = GetInternalName(dbType);
            var root = LoadConnectionList();
            // Names are compared exactly, case included; a missing list and a missing database
            // entry both end in the exception below.
            var db = root?.Elements("database").FirstOrDefault(d => Value(d, "internalName") == internalName);
            if (db == null)
            {
                throw new InvalidOperationException("Database " + internalName + " is not in the connection list.");
            }
            // Only dbConnection is followed here; alternateDbConnection is read only by
            // GetConnections.
            var cn = root.Elements("connection").Select(ReadConnection).FirstOrDefault(c => c.Guid == Value(db, "dbConnection"));
            if (cn == null)
            {
                throw new InvalidOperationException("Database " + internalName + " has no connection in the connection list.");
            }

            string fileOrAlias;
            if (cn.UseAlias)
            {
                fileOrAlias = dbName ?? Value(db, "aliasName");
            }
            else
            {
                // The extension is appended as is, so it must carry its dot: Path2Db D:\Data,
                // dbName Project and extension .sdf give D:\Data\Project.sdf, and a dbName
                // argument Other gives D:\Data\Other.sdf.
                fileOrAlias = Path.Combine(cn.Path2Db, (dbName ?? Value(db, "dbName")) + cn.DbFileExtension);
            }
            var provider = Create(fileOrAlias, cn.ServerName, cn.Provider, cn.User, cn.Password, cn.UseAlias, cn.Port);
            // Set before any connection is opened, so the provider's connection string already
            // sees them.
            provider.ServiceName = cn.ServiceName;
            provider.IntegratedSecurity = cn.IntegratedSecurity;
            return provider;
        }

        /// <summary>
        /// Provider "sqlite" über die Datei fileOrAlias; "SQLCE", "SQLCE4" und "MSSQL" über OLE DB.
        /// </summary>
        public static IFldbProvider Create(string fileOrAlias, string serverName, string provider, string user, string password, bool useAlias, int port)
        {
            // The sqlite name ignores case, while OleDbProvider.Supports matches exactly; for
            // SQLite the server, user, password, alias and port are not used.
            if (string.Equals(provider, "sqlite", StringComparison.OrdinalIgnoreCase))
            {
                return new SQLiteProvider(fileOrAlias);
            }
            if (OleDbProvider.Supports(provider))
            {
                return new OleDbProvider(fileOrAlias, serverName, provider, user, password, useAlias, port);
            }
            throw new NotSupportedException("Database provider " + provider + " is not supported.");
        }
    }
}
