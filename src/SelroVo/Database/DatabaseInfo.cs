using System;

// ReSharper disable once CheckNamespace
namespace SelroVo.Database
{
    public class ConnectionInfo
    {
        #region properties

        public bool IsUsed { get; set; }

        public bool IsLocalComputer
        {
            get
            {
                // The loopback address counts as local before the null check. Other names are
                // compared case-insensitively, so "LocalComputer" also matches.
                if (ServerName == "127.0.0.1")
                    return true;

                if (string.IsNullOrEmpty(ServerName))
                    return false;

                return ServerName.ToLowerInvariant() == "localcomputer";
            }
        }

        public bool DbIsLocal
        {
            get
            {
                // Without an alias the database is always treated as local, whatever ServerName
                // holds.
                if (!UseAlias)
                    return true;

                return IsLocalComputer;
            }
        }

        public string PublicName { get; set; }

        public string ServerName { get; set; }

        public string ServerNamePublic
        {
            get
            {
                if (ServerName == "127.0.0.1")
                    return "MyComputer";

                // Unlike IsLocalComputer, this comparison is case-sensitive. "LocalComputer" is
                // shown as is, not as "MyComputer".
                return ServerName == "localcomputer" ? "MyComputer" : ServerName;
            }
        }

        public string Provider { get; set; }

        public bool UseAlias { get; set; }

        public string Path2Db { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public bool Tested { get; set; }

        public int Status { get; set; }

        public int Port { get; set; }

        public string ServiceName { get; set; }

        public string PasswordCoded { get; set; }

        public int SyncServerPort { get; set; }

        
        #region properties SQLC

        public bool IntegratedSecurity { get; set; }
        public string Guid { get; set; }

        #endregion

        public string DbFileExtension { get; set; }

        /// <summary>
        /// use this coce if you eant to query or edit the database, and if you want to keep traffic min. 
        /// this code checks if the xml files with names of config files, datadtafile, etc are different on the server and the local files
        /// if files on server are different than local (or not existent on the server) and they are all valid (xml format valid) 
        /// then you want to download them to the local computer before use them. 
        /// This files can be diferent if paths of the ZenneliaRoot or projects(centraldata)  folder changes
        /// or another user wants to start up a project on the server BUT User_XY_Computer02.config does not exists on the server)
        /// ? 0 = not checked, 1 = do checks, 2 = alwaiys download from Server and stop code
        /// </summary>
        public int CheckFoldersToServer { get; set; }

        /// <summary>
        /// in SyncServer on RT we can choice to only store attachments and recalls or all folders and files within the sub folders
        /// this case is documented with a notice array in zenneliaSettings
        /// </summary>
        public int ProjectFolderStorage { get; set; }

        #endregion

        public ConnectionInfo(bool defaultProvider, string customDefaultDBPath = null)
        {
            // Defaults must be set first, because the provider-specific values below overwrite
            // some of them, such as ServerName, Path2Db and Port.
            SetDefaultValues();
            if (defaultProvider)
                SetDefaultProvider(customDefaultDBPath);
        }

        public ConnectionInfo(string provider, string publicName, string serverAddress, int port)
        {
            // The arguments overwrite the defaults after they are set, so the defaults only
            // survive for fields not passed in here.
            SetDefaultValues();
            Provider = provider;
            PublicName = publicName;
            ServerName = serverAddress;
            Port = port;

            // The file extension is derived from the provider name by exact, case-sensitive match.
            // Any other provider leaves DbFileExtension unset (null).
            switch (Provider)
            {
                case "Firebird4":
                    DbFileExtension = ".4.FFD";
                    return;
                case "Firebird":
                    DbFileExtension = ".FFD";
                    return;
                case "SQLCE4":
                    DbFileExtension = ".4.CE";
                    return;
                case "SQLCE":
                    DbFileExtension = ".CE";
                    return;
                case "sqlite":
                    DbFileExtension = ".LITE";
                    return;
            }
        }

        private void SetDefaultProvider(string customDefaultDBPath = null)
        {
            Provider = "sqlite";
            PublicName = "SQLite DB";
            // A custom path is used as given, and only null falls back to the default folder. An
            // empty string is kept as is.
            Path2Db = customDefaultDBPath ?? GetProjectDataBaseDefaultFolder();
            ServerName = "127.0.0.1";
            DbFileExtension = ".LITE";
            if (ISSQLiteSupported())
                return;
            
            Provider = "SQLCE4";
            PublicName = "SQLCE 4.0";
            Port = 1443;
            // The path is computed again in the same way as above, so the fallback keeps the same
            // folder choice.
            Path2Db = customDefaultDBPath ?? GetProjectDataBaseDefaultFolder();
            DbFileExtension = ".4.CE";
        }
        
        /// <summary>
        /// funtion to determine if sqlite is supported by the current release
        /// </summary>
        public static bool ISSQLiteSupported()
        {
            string releaseName = SelroVo.Installation.Release.GetInstalledReleaseName(null);
            // this is a legacy release
            if (!releaseName.Contains("R-"))
                return true;
            
            // remove irrelevant section from release name
            string[] split = releaseName.Replace("R-", "").Replace("-x86", "").Split('-');
            // Release names are expected in the form "R-<year>-<count>", optionally ending in
            // "-x86". After stripping those parts, "R-2024-2-x86" splits into ["2024","2", ...]. A
            // name with fewer than two numeric parts throws here rather than returning false.
            int year = Convert.ToInt32(split[0]);
            int count = Convert.ToInt32(split[1]);

            // check for 2024-2 and higher
            return ((year > 2024) || (year == 2024 && count >= 2));
        }

        private void SetDefaultValues()
        {
            ServerName = string.Empty;
            UseAlias = false;
            Path2Db = string.Empty;

            Tested = false;
            // A Status of -1 marks a connection that has not been evaluated yet.
            Status = -1;
            Port = 0;
            ServiceName = string.Empty;

            IntegratedSecurity = false;
            SyncServerPort = 4000;
            Password = string.Empty;
            CheckFoldersToServer = 0;
            ProjectFolderStorage = 0;
            // Each instance gets a fresh Guid, so copies made through these constructors never
            // share an identity unless it is assigned afterwards.
            Guid = System.Guid.NewGuid().ToString();
        }

        public string GetProjectDataBaseDefaultFolder()
        {
            string path = Settings.GetZenneliaRootPathLm();

            // If the local-machine root path is missing, the general valid root path is used
            // instead.
            if (path == null)
                path = Settings.GetValidRootPath();

            // A root path that is not on a fixed drive is replaced, so the default database folder
            // is never placed on removable or network storage by this check.
            if (Settings.CheckPathType(path) != System.IO.DriveType.Fixed)
                path = Settings.GetValidRootPath();

            return System.IO.Path.Combine(path, "FBData");
        }
    }

    //********************************************************************************************************************

    public class DatabaseInfo
    {
        #region properties

        public bool Active { get; set; }

        /// <summary>
        /// name of the database
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// alias to use / use to be saved in registry
        /// </summary>
        public string AliasName { get; set; }

        /// <summary>
        /// used wthin the program ot display the db
        /// </summary>
        public string PublicName { get; set; }

        /// <summary>
        /// unique guid to find matchin connection infor (fastest search = hashtable)
        /// </summary>
        public string ConnectionGuid { get; set; }

        public int Status { get; set; }

        public string AlternateConnectionGuid { get; set; }

        public DateTime LastCheck { get; set; }

        public bool DownloadAllowed { get; set; }

        /// <summary>
        /// is set to true when the databse provides notes/recalls,attachements, or other user dependent data
        /// </summary>
        public bool ContainsUserData { get; set; }

        public string InternalName { get; set; }

        public int DatabaseIndex { get; set; } 

        #endregion
        
        public DatabaseInfo()
        {
            InitValues();
        }

        public DatabaseInfo(string databaseName, string aliasName, string publicName)
        {
            InitValues();
            DbName = databaseName;
            AliasName = aliasName;
            PublicName = publicName;
        }

        private void InitValues()  
        {

            DbName = string.Empty;
            AliasName = string.Empty;
            PublicName = string.Empty;
            // A LastCheck of DateTime.MinValue marks a database that has never been checked.
            LastCheck = DateTime.MinValue;
            ConnectionGuid = string.Empty;
            Status = 0;
            DownloadAllowed = true;
            ContainsUserData = false;
            InternalName = string.Empty;
            // A DatabaseIndex of -1 means no index has been assigned yet.
            DatabaseIndex = -1;
            Active = true;
        }

        public override string ToString()
        {
            // The result is the database name, which is empty after the default constructor.
            return DbName;
        }
        
        public bool IsZenneliaProjectDb()
        {
            // The comparison is exact and case-sensitive against the internal name.
            return InternalName == "FRILODATABASE";
        }

        
    }


    //********************************************************************************************************************

    /// <summary>
    /// object is used to transport results via callback events back to the caller
    /// </summary>
    public class TestResults
    {

        /// <summary>
        /// a human readable and / or parseable string
        /// </summary>
        public string ResultString { get; set; }

        /// <summary>
        /// any result object we need f.e. a connection object or dataset
        /// </summary>
        public Object ResultObject { get; set; } // dataset object

        /// <summary>
        /// container to store information about currently used or new Database connection
        /// </summary>
        public DatabaseInfo Database { get; set; }

        /// <summary>
        /// container to store information about the datbase specific Connection (server connection) parameters
        /// </summary>
        public ConnectionInfo Connection { get; set; }



        /// <summary>
        /// create a TestResults ojbect to give resutls a little bit more structure
        /// </summary>
        /// <param name="result">human readable / parseable string</param>
        /// <param name="resultObject">OPTIONAL: may contain a dataset</param>
        public TestResults(string result, Object resultObject, DatabaseInfo database, ConnectionInfo connection)
        {
            ResultString = result;
            ResultObject = resultObject;
            Database = database;
            Connection = connection;
        }

    }

}
