/*
 * Finds the connection for a configured database, builds its file path, checks whether the
 * database is reachable and usable, and fetches a missing database file as a zipped download that
 * is then unpacked. Connection and database lists come from XML through XmlFunctions and are
 * written back after changes. Each check builds an IFldbProvider from the connection's server,
 * provider, credentials, alias flag and port, then sets the service name and integrated security
 * before calling it. CheckUsabilityForOneDatabase and CreateIndexTables go through
 * CheckDatabaseFileExist, which calls InstallDatabaseFile, DownloadFromZenneliaData and ZipFile
 * when the file is absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JALDERO.DB.Interface;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Logging;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Properties;

namespace SelroVo.Database
{
	public static class CommonFunctions
	{
		/// <summary>
		/// Matches the database's ConnectionGuid, or its AlternateConnectionGuid when alternate is
		/// true, against each connection's Guid and returns null when none matches.
		/// </summary>
		public static ConnectionInfo GetConnectionFromDatabase(DatabaseInfo db,
			IEnumerable<ConnectionInfo> cnList, bool alternate)
		{
			if (!alternate)
			{
				return cnList.FirstOrDefault(cn => db.ConnectionGuid == cn.Guid);
			}
			return cnList.FirstOrDefault(cn => db.AlternateConnectionGuid == cn.Guid);
		}

		/// <summary>
		/// With an alias, the alias name stands in for a path. Otherwise Path2Db is joined with
		/// DbName plus the extension, so "C:\Data", "LIB" and ".db" give "C:\Data\LIB.db".
		/// </summary>
		public static string GetDataBaseFileForDb(ConnectionInfo cn, DatabaseInfo db)
		{
			if (cn == null)
			{
				return null;
			}
			if (cn.UseAlias)
			{
				return db.AliasName;
			}
			return Path.Combine(cn.Path2Db, db.DbName + cn.DbFileExtension);
		}

		public static string GetDatabaseFileName(ConnectionInfo cn, DatabaseInfo db)
		{
			if (cn == null)
			{
				return null;
			}
			return cn.UseAlias ? "Alias : " + db.AliasName : db.DbName + cn.DbFileExtension;
		}

		/// <summary>
		/// Reports the stage that failed. FileNotFound means a downloadable file could not be
		/// installed, ProviderCreateFailed means an exception (its message goes to progress),
		/// CheckUsableFailed means no connection, and DbIsDiscardedVersion means a project database
		/// that connects but is not usable.
		/// </summary>
		public static Constants.EDatabaseCheck CheckUsabilityForOneDatabase(ConnectionInfo cn,
			DatabaseInfo db, ProgressChangedEventHandler progress = null)
		{
			// Prüfe Gültigkeit der Verbindung mit Probleminformation
			var dbFile = cn.UseAlias ? db.AliasName : GetDataBaseFileForDb(cn, db);
			if (!cn.UseAlias)
			{
				// Only databases marked DownloadAllowed are fetched when missing; others go
				// straight to the provider check even without a file.
				if (db.DownloadAllowed)
				{
					if (!CheckDatabaseFileExist(cn, dbFile, db, progress))
					{
						MessageBox.Show(string.Format(Resources.DatabaseMissing, db.DbName));
						return Constants.EDatabaseCheck.FileNotFound;
					}
				}
			}

			IFldbProvider provider;
			try
			{
				// With an alias, dbFile is the alias name, so the directory part may be empty.
				Directories.CreateDirectory(Path.GetDirectoryName(dbFile));
				provider = FldbProviderFactory.Create(dbFile, cn.ServerName, cn.Provider, cn.User, cn.Password, cn.UseAlias, cn.Port);
				provider.ServiceName = cn.ServiceName;
				provider.IntegratedSecurity = cn.IntegratedSecurity;

				//nur bei echten zennelia-datenbanken diese Informationen anzeigen
				if (db.IsZenneliaProjectDb())
				{
					// Gültigkeit der Datenbank prüfen
					var dbUsable = provider.CheckUsable();
					// CheckConnection is asked only after CheckUsable fails, to tell a failed
					// connection apart from an unusable database version.
					if (!dbUsable && !provider.CheckConnection())
					{
						return Constants.EDatabaseCheck.CheckUsableFailed;
					}
					return dbUsable ? Constants.EDatabaseCheck.Ok : Constants.EDatabaseCheck.DbIsDiscardedVersion;
				}
				// Verbindung prüfen
				if (!provider.CheckConnection())
				{
					return Constants.EDatabaseCheck.CheckUsableFailed;
				}
				return Constants.EDatabaseCheck.Ok;
			}
			catch (Exception ex)
			{
				progress?.Invoke(null,  new ProgressChangedEventArgs(0,  ex.Message));
				return Constants.EDatabaseCheck.ProviderCreateFailed;
			}
		}

		/// <summary>
		/// Unlike CheckUsabilityForOneDatabase, it tries the install whatever DownloadAllowed says.
		/// A missing file or any provider error ends the method without a report.
		/// </summary>
		internal static void CreateIndexTables(ConnectionInfo cn, DatabaseInfo db)
		{
			// Erstelle die Indexttabellen für die eindeutigen Nummern
			// Problem beim ersten Benutzen, da der Datensatz noch nicht da ist

			var dbFile = cn.UseAlias ? db.AliasName : GetDataBaseFileForDb(cn, db);
			if (!cn.UseAlias && !CheckDatabaseFileExist(cn, dbFile, db))
			{
				return;
			}

			try
			{
				Directories.CreateDirectory(Path.GetDirectoryName(dbFile));
				var provider = FldbProviderFactory.Create(dbFile, cn.ServerName, cn.Provider, cn.User, cn.Password, cn.UseAlias, cn.Port);
				provider.ServiceName = cn.ServiceName;
				provider.IntegratedSecurity = cn.IntegratedSecurity;
				provider.CheckUsable();
			}
			catch (Exception )
			{

				return;
			}

		}

		/// <summary>
		/// Upper-cases the alias plus extension, so "lib" and ".db" give "LIB.DB", the name the
		/// download is looked up under.
		/// </summary>
		public static string GetInstallNameForDb(ConnectionInfo cn, DatabaseInfo db)
		{
			var dbExtension = cn.DbFileExtension;
			return (db.AliasName + dbExtension).ToUpper();
		}

		/// <summary>
		/// Tries a single install and then checks the same path again, so an archive that unpacks
		/// under another name still counts as missing.
		/// </summary>
		private static bool CheckDatabaseFileExist(ConnectionInfo cn, string dbFile, DatabaseInfo db, ProgressChangedEventHandler progress = null)
		{
			if (File.Exists(dbFile))
			{
				return true;
			}
			InstallDatabaseFile(GetInstallNameForDb(cn, db), Path.GetDirectoryName(dbFile), db.DatabaseIndex, progress);
			return File.Exists(dbFile);
		}

		/// <summary>
		/// With databaseIndex 3 and installName "LIB.DB", the remote name is "3\LIB.DB.z" from
		/// Path.Combine, while the temp file stays "LIB.DB.z". A missing download or a failed unzip
		/// returns false with a logged error; the temp file is deleted only after a successful
		/// unzip.
		/// </summary>
		public static bool InstallDatabaseFile(string installName, string destination, int databaseIndex,
			ProgressChangedEventHandler progress = null)
		{
			var downloadName = installName + ".z";
			var localName = downloadName;
			// DatabaseIndex größer NULL -> über Zennelia Data
			if (databaseIndex  > 0)
			{
				downloadName = Path.Combine(databaseIndex.ToString(), downloadName);
			}

			progress?.Invoke(null, new ProgressChangedEventArgs(0, string.Format("Download für <{0}> wird ausgeführt", installName)));
			var file = DownloadFromZenneliaData(downloadName, false, localName);

			if (!File.Exists(file))
			{
				Default.Error("Downloading " + downloadName + " to " + file + " failed");
				return false;
			}
			// unzip

			var zipFile = new ZipFile(file);
			if (!zipFile.Unzip(destination))
			{
				Default.Error("Unzipping " + file + " to " + destination + " failed");
				return false;
			}
			Files.DeleteFile(file);
			return true;
		}

		/// <summary>
		/// Saves into the temp directory under localName, or under downloadName when localName is
		/// empty. The temp path is returned whether or not a file arrived, so callers test
		/// File.Exists.
		/// </summary>
		public static string DownloadFromZenneliaData(string downloadName, bool overwrite, string localName = null)
		{
			var address = DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.Data, false);
			address = Helper.Common.WebAddressCombine(new string[] { address, downloadName });

			if (string.IsNullOrEmpty(localName))
			{
				localName = downloadName;
			}

			var tmpFile = Path.Combine(Directories.GetTempPath(), localName);
			DownloadFunctions.FileDownload(address, tmpFile, overwrite, true);
			return tmpFile;
		}

		/// <summary>
		/// Sets both the main and the alternate connection of every stored database to guid; the
		/// connection list is saved back unchanged.
		/// </summary>
		public static void SetConnectionToAllDatabases(string guid)
		{
			var connectionsAndDatabases = XmlFunctions.ReadConnectionsAndDatabasesFromXml();
			var cnList = connectionsAndDatabases.Item1;
			var dbList = connectionsAndDatabases.Item2;
			foreach (var db in dbList)
			{
				db.ConnectionGuid = guid;
				db.AlternateConnectionGuid = guid;
			}
			XmlFunctions.SaveConnectionsAndDatabasesToXml(cnList, dbList);
		}

		/// <summary>
		/// Only FRILOCROSSSECTIONS and the three FLLOADLIB names are recognized. The result is the
		/// Version of the control row with the highest ID, and an unknown name, an error, a null
		/// table or no rows all give -1.
		/// </summary>
		public static int GetDatabaseIndexFromControl(string dbname)
		{
			IFldbProvider provider;
			try
			{
				switch (dbname)
				{
					case "FRILOCROSSSECTIONS":
						provider = FldbProviderFactory.Create(FldbProviderFactory.DbType.CrossSectionDb);
						break;
					case "FLLOADLIBDIN":
					case "FLLOADLIBOENORM":
					case "FLLOADLIBBS":
						provider = FldbProviderFactory.Create(FldbProviderFactory.DbType.ProjectDb, dbname);
						break;
					default:
						return -1;

				}
			}
			catch
			{
				return -1;
			}

			if (provider == null)
			{
				return -1;
			}

			try
			{
				var tbl = provider.GetTableListSelect("SELECT * FROM control ORDER BY ID DESC");
				if (tbl == null)
				{
					return -1;
				}
				return tbl.Rows.Count > 0 ? DbGetInteger(tbl.Rows[0], "Version") : -1;
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Stores each index on its DatabaseInfo in memory only and maps display names to indexes
		/// above zero. Unless showall is set, the OENORM and BS libraries are left out and DIN is
		/// shown as Resources.Loads. Dictionary.Add throws when two kept entries share a display
		/// name.
		/// </summary>
		public static Dictionary<string, int> ShowDatabaseVersionIndex(bool showall = false)
		{
			var lst = new Dictionary<string, int>();
			var connectionsAndDatabases = XmlFunctions.ReadConnectionsAndDatabasesFromXml();
			var dbList = connectionsAndDatabases.Item2;

			foreach (var db in dbList)
			{
				var dbindex = GetDatabaseIndexFromControl(db.DbName);
				db.DatabaseIndex = dbindex;
				if ( dbindex <= 0 )
				{
					continue;
				}
				var displayName = db.PublicName;
				if (!showall)
				{
					if ((db.InternalName == "FLLOADLIBOENORM") || (db.InternalName == "FLLOADLIBBS"))
					{
						continue;
					}
					if (db.InternalName == "FLLOADLIBDIN")
					{
						displayName = Resources.Loads;
					}
				}
				lst.Add(displayName, dbindex);
			}
			return lst;
		}

		/// <summary>
		/// Returns the first project database or null; GetOtherDb below returns the first database
		/// that is not one.
		/// </summary>
		public static DatabaseInfo GetZenneliaDb(List<DatabaseInfo> databases)
		{
			return databases.FirstOrDefault(db => db.IsZenneliaProjectDb());
		}

		public static DatabaseInfo GetOtherDb(List<DatabaseInfo> databases)
		{
			return databases.FirstOrDefault(db => !db.IsZenneliaProjectDb());
		}

		/// <summary>
		/// Reads GID and Name by column position. Any failure, including a null provider or table,
		/// ends the loop and returns what was gathered, possibly nothing.
		/// </summary>
		public static List<Project> GetZenneliaProjectList()
		{
			var provider = GetCurrentProvider();
			var projects = new List<Project>();
			try
			{
				var tbl = provider.GetTableListSelect("SELECT GID,Name FROM projects");
				foreach (DataRow row in tbl.Rows)
				{
					var prj = new Project
					          {
						          Gid = row[0].ToString(),
						          Name = row[1].ToString()
					          };
					projects.Add(prj);
				}

			}
			catch
			{
				// ignored
			}

			return projects;
		}
		public static IFldbProvider GetCurrentProvider()
		{
			return FldbProviderFactory.Create();
		}

		/// <summary>
		/// A negative index, DBNull or empty text gives 0; any other value goes through
		/// Convert.ToInt32, which throws on non-numeric text.
		/// </summary>
		public static int DbGetInteger(DataRow r, object coldef)
		{
			var colnr = GetColumnIndex(r, coldef);
			if (colnr < 0)
			{
				return 0;
			}

			if (r.IsNull(colnr))
			{
				return 0;
			}
			return !string.IsNullOrEmpty(r[colnr].ToString()) ? Convert.ToInt32(r[colnr]) : 0;
		}

		/// <summary>
		/// An int is returned as given, a string is looked up by name and throws SystemException
		/// when it is absent, and any other type gives column 0.
		/// </summary>
		private static int GetColumnIndex(DataRow r, object coldef)
		{
			var c = 0;
			if (coldef is int)
			{
				c = Convert.ToInt32(coldef);
			}
			if (!(coldef is string))
			{
				return c;
			}
			c = r.Table.Columns.IndexOf(Convert.ToString(coldef));
			if (c < 0)
			{
				throw new SystemException("Database column not found for <" + coldef + ">");
			}
			return c;
		}
		/// <summary>
		/// Upgrade von einer alten SQLCE-Datenbank auf eine neue. Diese unter dem gleichen Namen ablegen, ein Backup unter alten Namen anlegen, die Verbindung auf neue DB umstellen
		/// </summary>
		public static void UpgradeCE()
		{
			try
			{
				var connectionsAndDatabases = XmlFunctions.ReadConnectionsAndDatabasesFromXml();
				var cnList = connectionsAndDatabases.Item1;
				var dbList = connectionsAndDatabases.Item2;
				var fridb = GetZenneliaDb(dbList);
				var cn = GetConnectionFromDatabase(fridb, cnList, false);
				// A null project database or connection surfaces in the outer catch as a logged
				// error.
				if ( cn.Provider != "SQLCE" )
				{
					return;
				}
				var oldFile = GetDataBaseFileForDb(cn, fridb);

				// in allen ableitungen für die alte sqlce 3.5 datenbank anlegen, upgraden.
				var newFile = oldFile.Replace(".CE", ".4.CE");
				// The old file stays in place and is copied over any earlier copy, so "PRJ.CE" is
				// upgraded as "PRJ.4.CE".
				File.Copy(oldFile, newFile, true);
				var provider = FldbProviderFactory.Create(newFile, cn.ServerName, "SQLCE4",
					cn.User, cn.Password, cn.UseAlias, cn.Port);
				try
				{
					// A failed upgrade is only logged as a warning; the connection stays as it
					// is.
					provider.Upgrade();
				}
				catch (Exception ex)
				{
					Default.Warning(ex.Message);
					return;
				}

				// Changing connection to new CE4 database
				cn.Provider = cn.Provider + "4";
				cn.PublicName = "SQLCE 4.0 (3.5 upgraded)";
				cn.DbFileExtension = cn.DbFileExtension.Replace(".CE", ".4.CE");
				XmlFunctions.SaveConnectionsAndDatabasesToXml(cnList, dbList);

				// Upgarde other databases
				var dbOtherList = dbList.Where(c => !c.IsZenneliaProjectDb() && c.ConnectionGuid == cn.Guid).ToList();
				foreach (var db in dbOtherList)
				{
					// Only the databases on the switched connection; it now names the ".4.CE"
					// files, the old ".CE" file is copied to that name.
					newFile = GetDataBaseFileForDb(cn, db);
					var dbFile = newFile.Replace(".4.CE", ".CE");
					File.Copy(dbFile, newFile, true);
					provider = FldbProviderFactory.Create(newFile, cn.ServerName, "SQLCE4",
						cn.User, cn.Password, cn.UseAlias, cn.Port);
					try
					{
						provider.Upgrade();

					}
					catch (Exception ex)
					{
						Default.Warning(ex.Message);
					}
					// Saves after each database, whether its upgrade worked or only logged a
					// warning.
					XmlFunctions.SaveConnectionsAndDatabasesToXml(cnList, dbList);
				}
			}
			catch (Exception ex)
			{
				Default.Error(ex.Message);
			}
		}
	}
}
