/*
 * Reads and writes the connection list as XML, with connection and database elements whose fields
 * are stored as text child elements. Reading returns both lists, and both are empty when the file
 * is absent. Saving writes the file and then copies it to the cache folder. CheckDatabaseList and
 * CheckDatabaseVersionsWithDownload each start from a fresh read. The first adds missing standard
 * entries and saves, while the second only installs database files and never changes the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelroVo.IO;

namespace SelroVo.Database
{
    /// <summary>
    /// Verbindungsliste "Connections.XML" im Benutzerordner (Kopie im Zennelia-Cache):
    /// ConnectionsAndDatabases mit den Elementen connection und database.
    /// </summary>
    public static class XmlFunctions
    {
        private const string RootName = "ConnectionsAndDatabases";

        /// <summary>
        /// Die Datenbanken, die jede Verbindungsliste enthält (interner Name, Datenbankname, Anzeigename, Benutzerdaten).
        /// </summary>
        private static readonly (string InternalName, string DbName, string PublicName, bool UserData)[] StandardDatabases =
        {
            ("FRILODATABASE", "ZenneliaDB", "Projektverwaltung", true),
            ("FRILOCROSSSECTIONS", "FRILOCROSSSECTIONS", "Querschnitte", false),
            ("FLLOADLIB", "FLLOADLIB", "Lasten", false),
            ("FLLOADLIBDIN", "FLLOADLIBDIN", "Lasten DIN", false),
            ("FLLOADLIBOENORM", "FLLOADLIBOENORM", "Lasten ÖNORM", false),
            ("FLLOADLIBUSERS", "FLLOADLIBUSERS", "Lasten Benutzer", true)
        };

        /// <summary>
        /// Missing elements become empty strings, false or zero through the Text, Bool and Int
        /// helpers, so a partial entry still loads. XML that is not well formed throws from
        /// XDocument.Load.
        /// </summary>
        public static Tuple<List<ConnectionInfo>, List<DatabaseInfo>> ReadConnectionsAndDatabasesFromXml()
        {
            var connections = new List<ConnectionInfo>();
            var databases = new List<DatabaseInfo>();
            var file = Settings.GetConnectionListWithCacheCheck();
            if (File.Exists(file))
            {
                var root = XDocument.Load(file).Root;
                // The root element name is not checked. Connection and database children are read
                // from whatever root the file has.
                foreach (var element in root?.Elements("connection") ?? Enumerable.Empty<XElement>())
                {
                    connections.Add(new ConnectionInfo(false)
                    {
                        Guid = Text(element, "GUID"),
                        PublicName = Text(element, "publicName"),
                        Provider = Text(element, "provider"),
                        ServerName = Text(element, "serverName"),
                        UseAlias = Bool(element, "useAlias"),
                        Path2Db = Text(element, "path2DB"),
                        User = Text(element, "user"),
                        Password = Text(element, "password"),
                        Port = Int(element, "port"),
                        ServiceName = Text(element, "serviceName"),
                        IntegratedSecurity = Bool(element, "integratedSecurity"),
                        DbFileExtension = Text(element, "dbFileExtension"),
                        SyncServerPort = Int(element, "syncServerPort")
                    });
                }
                foreach (var element in root?.Elements("database") ?? Enumerable.Empty<XElement>())
                {
                    // The constructor takes dbName, aliasName and publicName in that order, and
                    // the remaining fields are assigned afterwards.
                    databases.Add(new DatabaseInfo(Text(element, "dbName"), Text(element, "aliasName"), Text(element, "publicName"))
                    {
                        InternalName = Text(element, "internalName"),
                        ConnectionGuid = Text(element, "dbConnection"),
                        AlternateConnectionGuid = Text(element, "alternateDbConnection"),
                        DownloadAllowed = Bool(element, "downloadAllowed"),
                        ContainsUserData = Bool(element, "containsUserData"),
                        DatabaseIndex = Int(element, "databaseIndex"),
                        Active = Bool(element, "active")
                    });
                }
            }
            return new Tuple<List<ConnectionInfo>, List<DatabaseInfo>>(connections, databases);
        }

        private static string Text(XElement element, string name) => element.Element(name)?.Value ?? string.Empty;

        /// <summary>
        /// Only the text "true", in any letter case, counts as true. Anything else, including "1"
        /// or a missing element, is false.
        /// </summary>
        private static bool Bool(XElement element, string name) => string.Equals(Text(element, name), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The text is parsed with the invariant culture. Empty, non-numeric or overflowing text
        /// gives 0; for example, "12a" yields 0.
        /// </summary>
        private static int Int(XElement element, string name) => int.TryParse(Text(element, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

        /// <summary>
        /// These are the write-side counterparts of Bool and Int. They produce lowercase
        /// "true"/"false" and invariant digits, which those readers accept.
        /// </summary>
        private static string Value(bool value) => value ? "true" : "false";

        private static string Value(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Speichert die Liste im Benutzerordner und als Kopie im Cache.
        /// </summary>
        public static void SaveConnectionsAndDatabasesToXml(List<ConnectionInfo> connections, List<DatabaseInfo> databases)
        {
            // The element names must match those read in ReadConnectionsAndDatabasesFromXml.
            // Otherwise a saved field comes back empty, false or zero. A null string property is
            // written as an empty element, which reads back as an empty string.
            var root = new XElement(RootName,
                connections.Select(c => new XElement("connection",
                    new XElement("GUID", c.Guid),
                    new XElement("publicName", c.PublicName),
                    new XElement("provider", c.Provider),
                    new XElement("serverName", c.ServerName),
                    new XElement("useAlias", Value(c.UseAlias)),
                    new XElement("path2DB", c.Path2Db),
                    new XElement("user", c.User),
                    new XElement("password", c.Password),
                    new XElement("port", Value(c.Port)),
                    new XElement("serviceName", c.ServiceName),
                    new XElement("integratedSecurity", Value(c.IntegratedSecurity)),
                    new XElement("dbFileExtension", c.DbFileExtension),
                    new XElement("syncServerPort", Value(c.SyncServerPort)))),
                databases.Select(d => new XElement("database",
                    new XElement("dbName", d.DbName),
                    new XElement("aliasName", d.AliasName),
                    new XElement("publicName", d.PublicName),
                    new XElement("internalName", d.InternalName),
                    new XElement("dbConnection", d.ConnectionGuid),
                    new XElement("alternateDbConnection", d.AlternateConnectionGuid),
                    new XElement("downloadAllowed", Value(d.DownloadAllowed)),
                    new XElement("containsUserData", Value(d.ContainsUserData)),
                    new XElement("databaseIndex", Value(d.DatabaseIndex)),
                    new XElement("active", Value(d.Active)))));
            var file = Settings.GetConnectionListXMLFile();
            // The target folder is created first so that saving does not fail on a missing
            // directory.
            Directories.CreateDirectory(Path.GetDirectoryName(file));
            new XDocument(root).Save(file);
            // The cache copy is taken from the file just saved, so both files hold the same
            // content.
            Files.CopyFile(file, Path.Combine(Directories.GetZenneliaCachePath(), Settings.FileNameConnectionlistXML));
        }

        /// <summary>
        /// Legt die Verbindungsliste an oder ergänzt sie: ohne Verbindung die lokale Standardverbindung mit
        /// Datenbankordner dbDir, jede fehlende Standarddatenbank auf der Verbindung der Projektdatenbank.
        /// </summary>
        public static void CheckDatabaseList(string dbDir)
        {
            var (connections, databases) = ReadConnectionsAndDatabasesFromXml();
            var changed = false;
            // A list with no connection gets one new connection built from the true flag and
            // dbDir.
            if (connections.Count == 0)
            {
                connections.Add(new ConnectionInfo(true, dbDir));
                changed = true;
            }
            var projectDb = CommonFunctions.GetZenneliaDb(databases);
            // Standard databases go on the project database's connection. If there is no project
            // database, or its connection is not found, the first connection is used; the step
            // above guarantees that one exists.
            var connection = CommonFunctions.GetConnectionFromDatabase(projectDb ?? new DatabaseInfo(), connections, false) ?? connections[0];
            // Matching is by InternalName only, so an existing entry with the same internal name
            // is kept unchanged. For example, if only FRILODATABASE is present, the other five are
            // added.
            foreach (var standard in StandardDatabases.Where(s => databases.All(d => d.InternalName != s.InternalName)))
            {
                // The internal name goes into the constructor's second argument, which the reader
                // fills from aliasName. Added entries therefore use it as their alias, and both
                // connection GUIDs point to the same connection.
                databases.Add(new DatabaseInfo(standard.DbName, standard.InternalName, standard.PublicName)
                {
                    InternalName = standard.InternalName,
                    ConnectionGuid = connection.Guid,
                    AlternateConnectionGuid = connection.Guid,
                    ContainsUserData = standard.UserData
                });
                changed = true;
            }
            // The file is written only when something was added, so a complete list is not
            // rewritten.
            if (changed)
                SaveConnectionsAndDatabasesToXml(connections, databases);
        }

        /// <summary>
        /// Lädt fehlende Datenbankdateien lokaler Verbindungen herunter, dazu Datenbanken ohne Benutzerdaten,
        /// deren Version (Tabelle control) kleiner ist als der Index der Liste.
        /// </summary>
        public static void CheckDatabaseVersionsWithDownload(string dbDir)
        {
            var (connections, databases) = ReadConnectionsAndDatabasesFromXml();
            // Only entries that allow download are considered.
            foreach (var db in databases.Where(d => d.DownloadAllowed))
            {
                var cn = CommonFunctions.GetConnectionFromDatabase(db, connections, false);
                // Entries are skipped when no connection is found or when the connection uses an
                // alias.
                if (cn == null || cn.UseAlias)
                    continue;
                var file = CommonFunctions.GetDataBaseFileForDb(cn, db);
                // An empty Path2Db falls back to dbDir as the install folder.
                var folder = string.IsNullOrEmpty(cn.Path2Db) ? dbDir : cn.Path2Db;
                // A file counts as outdated only if it exists, holds no user data, has a positive
                // list index, and that index exceeds the value read from the control table. For
                // example, a list index of 5 with a control value of 4 triggers a download, while
                // a list index of 0 never does.
                var outdated = File.Exists(file) && !db.ContainsUserData && db.DatabaseIndex > 0
                               && CommonFunctions.GetDatabaseIndexFromControl(db.DbName) < db.DatabaseIndex;
                // A missing file is always installed, whatever its user-data flag or index.
                if (File.Exists(file) && !outdated)
                    continue;
                Logging.Default.Info($"Database {db.DbName}: {(outdated ? "outdated" : "missing")}, download");
                // The install name is derived from the connection and the database, and the list
                // index is passed along with it.
                CommonFunctions.InstallDatabaseFile(CommonFunctions.GetInstallNameForDb(cn, db), folder, db.DatabaseIndex);
            }
        }
    }
}
