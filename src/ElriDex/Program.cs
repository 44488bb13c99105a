/*
 * Runs an unattended installation driven by an Installation.ini file next to the executable, or,
 * when started with /installlicense and a file path, only installs that license and exits. Main
 * reads the ini into static fields, fills in defaults and writes admin registry settings. It then
 * prepares directories and registry paths, extracts the release archives, installs components, and
 * copies and registers the release, plus an optional side release. After that come patches, the
 * database connection, the license, the MSI, optional extra packages, access rights, proxy
 * settings and a final reset of update registry values. Every step reads the shared static fields,
 * so GetParameters must run first, and every step logs through WriteToProtocol, which can end the
 * process.
 */
using Zennelia;
using Zennelia.Common;
using SelroVo;
using SelroVo.Database;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.Integrity;
using SelroVo.IO;
using SelroVo.Net;
using SelroVo.Registry;
using ElriDex.RegistryWinApi;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using static SelroVo.LicenseFunctions;
using Environment = System.Environment;
using Settings = SelroVo.Registry.Settings;

namespace ElriDex
{
    /// <summary>
    /// Holds the whole installer as static state: the fields are filled once from the ini and its
    /// defaults and are then read by the installation steps.
    /// </summary>
    static class Program
    {
        #region Variable Declaration

        // **************** Protocol ***********************
        private static string _logFile;

        // **************** Installation ********************
        private static string _releaseName;
        /// <summary>
        /// Name of an optional second release read from a "&lt;release&gt;_SideRelease.ID" file;
        /// when it stays empty no side installation is performed.
        /// </summary>
        private static string _sideReleaseName;
        /// <summary>
        /// Source folder holding the archives, ID files, patch folder, addon folder and licenses;
        /// it is also set as each external download address.
        /// </summary>
        private static string _installationFrom;
        /// <summary>
        /// Target root under which each release gets its own subfolder named after the release.
        /// </summary>
        private static string _installationTo;
        /// <summary>
        /// Derived from the target root in CheckAndSetParameters and passed as the MSI target
        /// folder in InstallFso.
        /// </summary>
        private static string _fsoInstallDir;
        /// <summary>
        /// Set from the InstallFoundation and InstallSoil keys; each one independently triggers one
        /// extra package install in InstallDc.
        /// </summary>
        private static bool _installFoundation;
        private static bool _installSoil;

        // ****************** Laufwerke ********************
        private static string _workingDir;
        /// <summary>
        /// Optional override for the layout folder; when empty PrepareInstallation uses
        /// WorkingDir\Layouts instead.
        /// </summary>
        private static string _layoutDir;
        private static string _userDir;
        private static string _tmpDir;

        // ****************** Datenbank ********************
        private static string _dbProvider;
        private static string _dbServerAddress;
        /// <summary>
        /// Zero means the key was absent, unparsable or 0; CreateExternalDatabaseConnection then
        /// picks a default port from the provider.
        /// </summary>
        private static int _dbServerPort;
        private static string _dbServiceName;
        /// <summary>
        /// Name under which the connection is listed; it defaults to the server address and is the
        /// key used to find an existing connection to edit.
        /// </summary>
        private static string _dbServerDisplayName;
        private static string _dbUser;
        private static string _dbPassword;
        private static string _dbAlias;
        /// <summary>
        /// Optional database folder; when empty InstallDatabase uses WorkingDir\FBData.
        /// </summary>
        private static string _localDatabaseDirectory;

        // ******************** Proxy **********************
        private static string _proxyServer;
        /// <summary>
        /// Kept as text because it is only concatenated into a "server:port" value.
        /// </summary>
        private static string _proxyPort;
        private static string _proxyUserName;
        private static string _proxyPassword;

        // **************** Switches ***********************
        private static NotifyIcon _notifyIcon;
        private static bool _showNotifyIcon;

        // admin settings
        private static bool? _enableLocalDownloadServer;
        private static int? _updateNotificationType;
        private static string _enforcedProjectFolder;
        private static bool? _startFCCDirectly;

        // reset settings after installation
        private static bool? _disableResetUpdateKeys;

        // special
        private static bool _deleteProxySettings;
        /// <summary>
        /// When true, InstallPatches writes a marker file named after the patch level into the
        /// release folder.
        /// </summary>
        private static bool _createPatchFile;
        /// <summary>
        /// File name of the protocol; it lives in the executable's folder unless the ini key
        /// ProtocolPath moves it.
        /// </summary>
        private const string ProtocolFileName = ".SilentInstall_protocol.log";
        /// <summary>
        /// Read first in Main; when set, SetReleaseName looks for the ".Intern" variant of the
        /// release ID file.
        /// </summary>
        private static bool _intern;
        #endregion

        /// <summary>
        /// Entry point. The license-only mode exits with 0 after installing, or with 1 if the file
        /// is missing; the ini is not read in that mode, so its log stays in the executable's
        /// folder. Otherwise the full installation runs and ends through QuitInstallation with exit
        /// code 0, or with -1 on an error that sets the exit flag.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            _intern = Settings.GetInternalStatus();
            PrepareLogDir();
            var args = Environment.GetCommandLineArgs().ToList();
            // args[0] is the executable path, so at least three entries are needed for the flag
            // and the license file path.
            if (args.Count > 2 && args[1] == "/installlicense")
            {
                string licensefile = args[2];
                WriteToProtocol(LogType.INFO, "Installing License file");
                if (!File.Exists(licensefile))
                {
                    WriteToProtocol(LogType.ERROR, "License file does not exist: " + licensefile);
                    Environment.Exit(1);
                    return;
                }
                WriteToProtocol(LogType.INFO, "License file path: " + licensefile);
                // The result is only logged; the exit code is 0 whenever the file exists.
                var result = InstallSystemLicense(licensefile);
                WriteToProtocol(LogType.INFO, "Result: " + result);
                Environment.Exit(0);
                return;
            }

            // Must run before the tray icon is created because it sets _showNotifyIcon, and before
            // every step because it fills all path fields; it ends the process if the ini or the
            // source folder is missing.
            GetParameters();
            _notifyIcon = new NotifyIcon
            {
                Icon = Properties.Resources.Zennelia_white,
                Visible = _showNotifyIcon
            };
            // Progress 1 sets the tray tooltip and the start message is shown as a balloon.
            WriteToProtocol(LogType.INFO, "Installation gestartet", false, true, 1);
            WriteToProtocol(LogType.INFO, "Installation von: " + _installationFrom);
            WriteToProtocol(LogType.INFO, "Installation nach: " + _installationTo);
            // Runs outside the try block, so an exception thrown here is not logged by the catch
            // below.
            string releaseFolder = PrepareInstallation();
            try
            {
                StartInstallation(releaseFolder);
            }
            catch (Exception e)
            {
                // Logging with the exit flag calls QuitInstallation, which ends the process with
                // exit code -1 after three seconds.
                WriteToProtocol(LogType.ERROR, e.ToString(), true);
                return;
            }
            WriteToProtocol(LogType.INFO, "Installation abgeschlossen!", false, true, 100);
            // Waits three seconds so the final balloon can be seen, then exits with code 0.
            QuitInstallation(3000, true);
        }

        /// <summary>
        /// Installs the side release much like the main one, but without component installation and
        /// without writing CRC values: its archives are extracted, copied into its own folder under
        /// the target root, registered and given access rights.
        /// </summary>
        private static void StartSideInstallation(string releaseFolder)
        {
            //unzip
            string unpackFolder = ExtractFiles(false, _sideReleaseName);
            //kopieren
            MoveFolder(releaseFolder, unpackFolder);
            //registrieren
            RegisterSideRelease(releaseFolder);
            //rechte
            SetAccessRights(releaseFolder);
        }

        /// <summary>
        /// Runs the installation steps in a fixed order: extraction must precede the copy that
        /// reads the unpack folder, the copy must precede registration, and the patch folder must
        /// be copied into the cache before InstallPatches runs. An error logged with the exit flag
        /// ends the process inside the step that finds it, so later steps do not run.
        /// </summary>
        private static void StartInstallation(string releaseFolder)
        {
            //unzip
            string unpackFolder = ExtractFiles(true, _releaseName);
            //Komponenten
            InstallComponents(releaseFolder);
            //kopieren
            MoveFolder(releaseFolder, unpackFolder);
            //registrieren
            RegisterAndActivateRelease(releaseFolder);
            //Nebeninstalation
            if (!string.IsNullOrEmpty(_sideReleaseName))
            {
                try
                {
                    // The side release is placed next to the main release under the target root
                    // and recorded as belonging to the main release before it is installed, so
                    // RegisterSideRelease can look it up.
                    var sideInstallationFolder = Path.Combine(_installationTo, _sideReleaseName);
                    SideInstallation.AddSideInstallation(_releaseName, _sideReleaseName);
                    StartSideInstallation(sideInstallationFolder);
                }
                catch (Exception e)
                {
                    // A failed side installation ends the process with exit code -1, so patches,
                    // database, license and all later steps are skipped.
                    WriteToProtocol(LogType.ERROR, e.ToString(), true);
                    return;
                }
            }
            //Patches kopieren 
            CopyPatches();
            //patches
            InstallPatches(releaseFolder);
            //Database
            InstallDatabase();
            //Licence
            InstallLicence();
            //FSO
            InstallFso();
            //DC
            InstallDc();
            //Set access rights
            SetAccessRights(releaseFolder);
            //Proxy
            SetProxyData();
            //Reset update reg keys
            ResetUpdateRegKeys();
        }

        /// <summary>
        /// Installs up to two extra packages chosen by the ini flags; both may run, Foundation at
        /// 90% progress and then Soil at 95%.
        /// </summary>
        private static void InstallDc()
        {
            if (_installFoundation)
            {
                WriteToProtocol(LogType.INFO, "Installation von DC-Software", false, false, 90);
                UpdateFunctions.InstallDC(ActionType.InstallDcFoundation);
            }
            if (_installSoil)
            {
                WriteToProtocol(LogType.INFO, "Installation von DC-Software", false, false, 95);
                UpdateFunctions.InstallDC(ActionType.InstallDcSoil);
            }
        }

        /// <summary>
        /// Builds the release folder as target root plus release name, points the registry
        /// directory values at it, creates the working folders and stores user defaults, then
        /// returns the release folder to Main. A failure of SetUserDefaults is logged with a
        /// balloon and ends the process.
        /// </summary>
        private static string PrepareInstallation()
        {
            //Dirs
            var releaseFolder = Path.Combine(_installationTo, _releaseName);
            // Default layout folder under the working directory, replaced by LayoutsDir when that
            // key is given.
            var layoutlocation = Path.Combine(_workingDir, "Layouts");
            if (!string.IsNullOrEmpty(_layoutDir))
            {
                layoutlocation = _layoutDir;
            }
            //RegistryKeys                
            SetRegistryKeys(releaseFolder, layoutlocation);
            //Standardverzeichnisse
            CreateDirectories();
            if (!Directories.SetUserDefaults(_workingDir, layoutlocation, 1031, _tmpDir, _userDir))
            {
                WriteToProtocol(LogType.ERROR, @"Arbeitsordner konnten nicht erstellt werden. Bitte stellen Sie sicher, dass Sie UNC-Pfade benutzen und dass der Adminuser Berechtigung auf diesen hat.", true, true, 100);
            }
            Directories.CreateLocalApplicationFolder();
            return releaseFolder;
        }

        /// <summary>
        /// Creates the target root and the working directory, including missing parents; any
        /// exception is reported and ends the process through the exit flag.
        /// </summary>
        private static void CreateDirectories()
        {
            try
            {
                Directory.CreateDirectory(_installationTo);
                Directory.CreateDirectory(_workingDir);
            }
            catch (Exception)
            {
                WriteToProtocol(LogType.ERROR, @"Arbeitsordner konnten nicht erstellt werden. Bitte stellen Sie sicher, dass Sie UNC-Pfade benutzen und dass der Adminuser Berechtigung auf diesen hat.", true, true, 100);
            }
        }

        /// <summary>
        /// Writes the directory values for install root, working root, layout base and the release;
        /// "current" and "ExePath" both point to the new release folder before its files are
        /// copied.
        /// </summary>
        private static void SetRegistryKeys(string releaseFolder, string layout)
        {
            Functions.SetZenneliaLmDirectories("InstallPath", _installationTo);
            Functions.SetZenneliaLmDirectories("RootPath", _workingDir);
            Functions.SetZenneliaLmDirectories("current", releaseFolder);
            Functions.SetZenneliaLmDirectories("ExePath", releaseFolder);
            Functions.SetZenneliaLmDirectories("BasePath", layout);                      
        }

        /// <summary>
        /// Applies access rights to the product files, to the download cache that holds the
        /// extracted archives, to the release folder and, only if it exists, to WorkingDir\FBData.
        /// It runs once for a side release and once at the end of the main installation.
        /// </summary>
        private static void SetAccessRights(string releaseFolder)
        {
            AccessRights.ApplyToAllZenneliaFiles();
            AccessRights.ApplyToAllFoldersAndFiles(Directories.GetInstallationCacheDownloadFolder());
            AccessRights.ApplyToAllFoldersAndFiles(releaseFolder);
            string fbFolder = Path.Combine(_workingDir, "FBData");
            if (Directory.Exists(fbFolder))
            {
                AccessRights.ApplyToAllFoldersAndFiles(fbFolder);
            }
        }

        private static void InstallFso()
        {
            // Progress 80; passes the release name, the MSI target folder and the source folder to
            // the MSI install.
            WriteToProtocol(LogType.INFO, "Installation von Zennelia.Software.msi", false, false, 80);
            var update = new UpdateFunctions();
            update.InstallAndUpdateFso(_releaseName, false, true, _fsoInstallDir, _installationFrom);
        }

        private static void InstallLicence()
        {
            WriteToProtocol(LogType.INFO, "Installation der Lizenz", false, false, 70);
            InstallLicense();
        }

        /// <summary>
        /// Creates the database folder, checks the database list and versions against it, and then
        /// writes the optional external server connection.
        /// </summary>
        private static void InstallDatabase()
        {
            WriteToProtocol(LogType.INFO, "Installation und Konfiguration Datenbank", false, false, 0);
            // Example: with LocalDatabaseDirectory empty and WorkingDir "D:\Work" the folder is
            // "D:\Work\FBData".
            string databaseDir = !string.IsNullOrEmpty(_localDatabaseDirectory) ? _localDatabaseDirectory : Path.Combine(_workingDir, "FBData");
            Directory.CreateDirectory(databaseDir);
            XmlFunctions.CheckDatabaseList(databaseDir);
            XmlFunctions.CheckDatabaseVersionsWithDownload(!string.IsNullOrEmpty(databaseDir) ? databaseDir : null);
            CreateExternalDatabaseConnection();
        }

        /// <summary>
        /// Deletes every file named Connections.XML in the working directory and all its subfolders
        /// before the shared connection list is rewritten.
        /// </summary>
        private static void DeleteUserConnections()
        {
            foreach (string file in Directory.GetFiles(_workingDir, "Connections.XML", System.IO.SearchOption.AllDirectories))
            {
                // GetFiles only returned existing files; this check skips a file removed in the
                // meantime.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Copies the patch folder "&lt;source&gt;\&lt;release&gt;" into
        /// "&lt;cache&gt;\&lt;release&gt;", overwriting existing files; when the source folder is
        /// missing only the empty target folder is created.
        /// </summary>
        private static void CopyPatches()
        {
            var targetFolder = Path.Combine(Directories.GetZenneliaCachePath(), _releaseName);
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }
            var sourceFolder = Path.Combine(_installationFrom, _releaseName);
            if (!Directory.Exists(sourceFolder))
            {
                return;
            }
            FileSystem.CopyDirectory(sourceFolder, targetFolder, true);
        }

        /// <summary>
        /// Returns early when the source has no patch folder. Otherwise runs the patch installer up
        /// to five times, stopping at the first NoErr; between attempts it waits ten seconds, so
        /// five attempts add 40 seconds of waiting.
        /// </summary>
        private static void InstallPatches(string releaseFolder)
        {
            if (!Directory.Exists(Path.Combine(_installationFrom, _releaseName)))
            {
                WriteToProtocol(LogType.INFO, "Keine Patches vorhanden", false, false, 60);
                return;
            }
            int tries = 0;
            PatchCheckResult success;
            do
            {
                // No wait before the first attempt.
                if (tries > 0)
                {
                    Thread.Sleep(10000);
                }
                WriteToProtocol(LogType.INFO, "Installation der Patches", false, false, 60);
                success = Patches.ExecuteInstallation(_releaseName, true);
                tries++;
            } while (success != PatchCheckResult.NoErr && tries < 5);

            if (!_createPatchFile)
            {
                return;
            }
            // Example: patch level 3 gives "_patchLevel_03.txt" holding the current local time;
            // level 0 writes no file.
            var createInfo = Zennelia.Environment.CreateInfo;
            if (createInfo.PatchLevel > 0)
            {
                File.WriteAllText(Path.Combine(releaseFolder, $"_patchLevel_{createInfo.PatchLevel:D2}.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Registers in a fixed order: the start adaptation hook, registration, activation under
        /// the target root, then the post-registration work.
        /// </summary>
        private static void RegisterAndActivateRelease(string releaseFolder)
        {
            WriteToProtocol(LogType.INFO, "Registierung und Aktivierung der Installation", false, false, 50);
            PreRegister(releaseFolder);
            var register = new RegisterRelease(_releaseName, releaseFolder);
            register.DoRegister(true, false);
            register.ActivateRelease(_installationTo);
            PostRegister(releaseFolder);
        }

        /// <summary>
        /// Registers the side release, then registers again each side installation recorded for the
        /// main release whose folder exists under the install path; missing folders are skipped.
        /// </summary>
        private static void RegisterSideRelease(string releaseFolder)
        {
            WriteToProtocol(LogType.INFO, "Registierung der Nebeninstallation", false, false, 50);
            var register = new RegisterRelease(_sideReleaseName, releaseFolder);
            register.DoRegister(true, true);
            if (SideInstallation.HasSideInstallation(_releaseName))
            {
                SideInstallation.GetSideInstallationsForReleaseName(_releaseName, out var sideInstallations);
                foreach (var sideInstallation in sideInstallations)
                {
                    string sideInstallationPath = Path.Combine(Zennelia.Environment.InstallPath, sideInstallation);
                    if (!Directory.Exists(sideInstallationPath))
                    {
                        continue;
                    }
                    var sideRegister = new RegisterRelease(sideInstallation, sideInstallationPath, null, null, null, null, false);
                    sideRegister.DoRegister(true, true);
                }
            }
        }

        /// <summary>
        /// The static method shares its name with the MoveFolder class it creates; the copy takes
        /// the files from the unpack folder into the release folder.
        /// </summary>
        private static void MoveFolder(string releaseFolder, string unpackFolder)
        {
            WriteToProtocol(LogType.INFO, "Kopieren der Installation", false, false, 20);
            var move = new MoveFolder(_releaseName, releaseFolder);
            move.DoCopy(true, unpackFolder);
        }

        /// <summary>
        /// Copies the addon folder and the component control file into the cache, then checks and
        /// installs the runtime components. The control file name is the release name with every
        /// capital R replaced by C, so a release named R10 needs C10.xml in the source folder.
        /// </summary>
        private static void InstallComponents(string releaseFolder)
        {
            WriteToProtocol(LogType.INFO, "Kopieren der Komponenten", false, false, 10);
            string addonSource = Path.Combine(_installationFrom, "ZenneliaAddon");
            // Without the "ZenneliaAddon" folder in the source, the installation ends here through
            // the exit flag.
            if (!Directory.Exists(addonSource))
            {
                WriteToProtocol(LogType.ERROR, $"{addonSource} existiert nicht.", true);
                return;
            }
            FileSystem.CopyDirectory(addonSource, Directories.GetZenneliaCachePath(), true);
            string crcFileName = _releaseName.Replace("R", "C") + ".xml";
            string crcSource = Path.Combine(_installationFrom, crcFileName);
            string crcDest = Path.Combine(Directories.GetZenneliaCachePath(), crcFileName);
            WriteToProtocol(LogType.INFO, "Kopieren der Komponentenkontrolldatei.", false, false, 10);
            if (!File.Exists(crcSource))
            {
                // Ends the process like the missing addon folder above, before any component is
                // installed.
                WriteToProtocol(LogType.ERROR, $"{crcSource} existiert nicht.", true);
                return;
            }
            File.Copy(crcSource, crcDest, true);
            WriteToProtocol(LogType.INFO, "Installation der Komponenten", false, false, 10);
            var components = new RuntimeComponents(_releaseName, releaseFolder);
            components.CheckComponents(null, false);
            components.DoInstallation(true, true);
        }

        /// <summary>
        /// Unpacks three archives from the source folder into one cache folder named after the
        /// release: "&lt;name&gt;.z", then "&lt;name&gt;-DEU.z", then "&lt;name&gt;-ENG.z". A
        /// missing archive or a failed unzip ends the process through the exit flag. CRC values are
        /// written only for the first archive and only when writecrcValues is true, which the main
        /// release passes and the side release does not.
        /// </summary>
        private static string ExtractFiles(bool writecrcValues, string releaseName)
        {
            // Combining a single element returns the source folder unchanged.
            string fromfolder = Path.Combine(new string[]
            {
                _installationFrom,
            });
            string extractfolder = Path.Combine(Directories.GetInstallationCacheDownloadFolder(), releaseName);

            //Release
            string filename = Path.Combine(fromfolder, releaseName + ".z");
            if (!File.Exists(filename))
            {
                // The exit flag ends the process here, so the unzip below never runs on a missing
                // file.
                WriteToProtocol(LogType.ERROR, "Datei nicht gefunden " + filename, true, true);
            }
            WriteToProtocol(LogType.INFO, "Release entpacken nach: " + extractfolder);
            var zip = new ZipFile(filename);
            if (!zip.Unzip(extractfolder))
            {
                WriteToProtocol(LogType.ERROR, "Entpacken fehlgeschlagen " + filename, true, true);
            }
            if (writecrcValues)
            {
                WriteCrcValuesForReleaseZip(filename);
            }

            //Deu
            filename = Path.Combine(fromfolder, releaseName + "-DEU.z");
            if (!File.Exists(filename))
            {
                WriteToProtocol(LogType.ERROR, "Datei nicht gefunden: " + filename, true, true);
            }
            WriteToProtocol(LogType.INFO, "Deutsche Resources entpacken nach: " + extractfolder);
            zip = new ZipFile(filename, true);
            if (!zip.Unzip(extractfolder))
            {
                WriteToProtocol(LogType.ERROR, "Entpacken fehlgeschlagen " + filename, true, true);
            }
            //Eng
            filename = Path.Combine(fromfolder, releaseName + "-ENG.z");
            if (!File.Exists(filename))
            {
                WriteToProtocol(LogType.ERROR, "Datei nicht gefunden: " + filename, true, true);
            }
            WriteToProtocol(LogType.INFO, "Englische Resources entpacken nach: " + extractfolder);
            zip = new ZipFile(filename, true);
            if (!zip.Unzip(extractfolder))
            {
                WriteToProtocol(LogType.ERROR, "Entpacken fehlgeschlagen " + filename, true, true);
            }
            return extractfolder;
        }

        private static void WriteCrcValuesForReleaseZip(string fileToExtract)
        {
            var crcChecker = new Checker(_releaseName, false, false);
            crcChecker.WriteCrcValuesByFile(fileToExtract);
        }

        #region Heavy Work
        //##############################  Protokoll #################################
        private static void PrepareLogDir()
        {
            // On the first call _logFile is still null, so the protocol goes to the executable's
            // folder; a previous protocol there is deleted so each run starts a fresh file.
            if (string.IsNullOrEmpty(_logFile))
            {
                _logFile = Path.Combine(GetExecutingDir(), ProtocolFileName);
            }
            if (File.Exists(_logFile))
            {
                File.Delete(_logFile);
            }
        }

        private static string GetExecutingDir()
        {
            // Without an entry assembly the location is null and GetDirectoryName returns null as
            // well.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
        }

        //################################### Licence #######################################
        private static void InstallLicense()
        {
            // Looks for *.CCR files in the download address: with none it only warns if no system
            // license exists yet, with exactly one it installs that file, and with two or more it
            // installs none and warns.
            string location = DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None, false);
            if (!Directory.Exists(location))
            {
                return;
            }
            string[] files = Directory.GetFiles(location, "*.CCR");
            switch (files.Length)
            {
                case 0:
                    if (!File.Exists(SystemLicenseFilename()))
                    {
                        WriteToProtocol(LogType.WARNING, "Es ist keine Lizenz installiert und es wurde keine Lizenz zum Installieren gefunden. Legen Sie eine Lizenz mit der Dateiendung .ccr in das Installationsverzeichnis, um diese zu installieren.", false, true);
                    }
                    break;
                case 1:
                    InstallSystemLicense(files[0]);
                    break;
                default:
                    WriteToProtocol(LogType.WARNING, "Mehrere Lizenzen gefunden, bitte nur eine Lizenz für die Installation angeben.", false, true);
                    break;
            }
        }

        /// <summary>
        /// Adds or updates the external database connection from the ini, and does nothing unless
        /// both the server address and the provider are set. Provider names are compared in lower
        /// case, so "FIREBIRD" and "firebird" are treated alike.
        /// </summary>
        private static void CreateExternalDatabaseConnection()
        {
            if (string.IsNullOrEmpty(_dbServerAddress))
            {
                return;
            }
            if (string.IsNullOrEmpty(_dbProvider))
            {
                return;
            }
            // Runs before the shared list is loaded, so only the connection files below the
            // working directory are removed.
            DeleteUserConnections();
            //Set Port
            int port = _dbServerPort;
            string providerCheck = _dbProvider.ToLower();
            // A port of 0 is replaced by the provider's usual port: 3050 for both Firebird values,
            // 1433 for MSSQL, 3306 for MySQL and MariaDB; any other provider keeps 0.
            if (port == 0)
            {
                if (providerCheck == "Firebird".ToLower() || providerCheck == "Firebird4".ToLower())
                {
                    port = 3050;
                }
                else if (providerCheck == "MSSQL".ToLower())
                {
                    port = 1433;
                }
                else if (providerCheck == "MYSQL".ToLower())
                {
                    port = 3306;
                }
                else if (providerCheck == "MariaDB".ToLower())
                {
                    port = 3306;
                }
            }
            // For Firebird, missing user or password values are filled with fixed defaults; other
            // providers keep them empty.
            if (providerCheck == "Firebird".ToLower() || providerCheck == "Firebird4".ToLower())
            {
                if (string.IsNullOrEmpty(_dbPassword))
                {
                    _dbPassword = "masterkey";
                }
                if (string.IsNullOrEmpty(_dbUser))
                {
                    _dbUser = "sysdba";
                }
            }

            if (string.IsNullOrEmpty(_dbServerDisplayName))
            {
                _dbServerDisplayName = _dbServerAddress;
            }
            //Load connections
            var (connections, databases) = XmlFunctions.ReadConnectionsAndDatabasesFromXml();

            // Connections are matched by display name. Example: two entries named Server1 with
            // guids A and B; B, the last one, is updated and linked to the database, and A is
            // removed from the list.
            if (connections.Any(c => c.PublicName == _dbServerDisplayName))
            {
                //Edit
                var edit = connections.Last(c => c.PublicName == _dbServerDisplayName);
                edit.Port = port;
                edit.ServerName = _dbServerAddress;
                edit.User = _dbUser;
                edit.Password = _dbPassword;
                edit.UseAlias = true;
                // The service name is stored only for MSSQL; other providers ignore
                // DatabaseServiceName.
                if (!string.IsNullOrEmpty(_dbServiceName) && providerCheck == "MSSQL".ToLower())
                {
                    edit.ServiceName = _dbServiceName;
                }
                var dbEdit = CommonFunctions.GetZenneliaDb(databases);
                dbEdit.ConnectionGuid = edit.Guid;
                // Without DatabaseAlias a fixed alias name is stored for the database.
                if (!string.IsNullOrEmpty(_dbAlias))
                {
                    dbEdit.AliasName = _dbAlias;
                }
                else
                {
                    dbEdit.AliasName = "FRILODATABASE";
                }
                //remove multiple connections with same name
                var conns = connections.Where(c => c.PublicName == _dbServerDisplayName && c.Guid != edit.Guid).Select(c => c.Guid).ToList();
                if (conns.Any())
                {
                    connections.RemoveAll(c => conns.Contains(c.Guid));
                }
            }
            else
            {
                //Add
                var connection = new ConnectionInfo(_dbProvider, _dbServerDisplayName, _dbServerAddress, port)
                {
                    User = _dbUser,
                    Password = _dbPassword,
                    UseAlias = true
                };
                if (!string.IsNullOrEmpty(_dbServiceName) && providerCheck == "MSSQL".ToLower())
                {
                    connection.ServiceName = _dbServiceName;
                }
                connections.Add(connection);
                var dbAdd = CommonFunctions.GetZenneliaDb(databases);
                dbAdd.ConnectionGuid = connection.Guid;
                if (!string.IsNullOrEmpty(_dbAlias))
                {
                    dbAdd.AliasName = _dbAlias;
                }
                else
                {
                    dbAdd.AliasName = "FRILODATABASE";
                }
            }
            // Both lists are saved together, so the edit, the removals or the new entry are
            // written in one step.
            XmlFunctions.SaveConnectionsAndDatabasesToXml(connections, databases);
        }

        /// <summary>
        /// Calls the adaptation hook with /registerStart before registration.
        /// </summary>
        private static void PreRegister(string releaseFolder)
        {
            Release.InstallationAdaptation("/registerStart", releaseFolder);
        }

        /// <summary>
        /// After registration: stores the qualified release name, runs NGEN optimization, calls the
        /// hook with /registerDone and /sendreleaseinformation, and writes the license file into
        /// the program folder.
        /// </summary>
        private static void PostRegister(string releaseFolder)
        {
            Release.SetQualifiedReleaseName(_releaseName);
            Release.NGEN_Optimization();
            Release.InstallationAdaptation("/registerDone", releaseFolder);
            Release.InstallationAdaptation("/sendreleaseinformation", releaseFolder);
            Bautext.WriteLicenceFileToProgramDir();
        }
        #endregion

        #region Parameters
        //################################ Parameter ##########################################
        private static void GetParameters()
        {
            // The ini is expected in the executable's folder; when it is missing the process ends
            // before any parsing.
            string iniFile = Path.Combine(Application.StartupPath, "Installation.ini");
            if (!File.Exists(iniFile))
            {
                WriteToProtocol(LogType.ERROR, "Installation.ini not found", true);
            }
            GetParametersFromFile(iniFile);
            CheckAndSetParameters();
        }

        private static void GetParametersFromFile(string filename)
        {
            // Each line is split at the first '=' only, so "DatabasePassword=a=b" yields the value
            // "a=b". Blank lines, lines starting with '#' and lines with no '=' or a leading '='
            // are skipped. Keys are not trimmed, so "WorkingDir = x" arrives as the key
            // "WorkingDir " and is logged as unknown.
            var lines = File.ReadAllLines(filename).ToList();
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                if (line.StartsWith("#"))
                {
                    continue;
                }
                int index = line.IndexOf("=", System.StringComparison.InvariantCulture);
                if (index <= 0)
                {
                    continue;
                }
                string value = line.Substring(index + 1, line.Length - index - 1);
                string key = line.Substring(0, index);
                GetParameter(key, value);
            }
        }

        /// <summary>
        /// Stores one trimmed value by exact, case-sensitive key; a later occurrence of a key
        /// overwrites an earlier one. Boolean and integer keys keep their previous value when
        /// parsing fails, and bool.TryParse accepts true or false in any letter case.
        /// </summary>
        private static void GetParameter(string key, string value)
        {
            value = value.Trim();
            switch (key)
            {
                case "ProtocolPath":
                    // The log moves here; lines written before this key was read stay in the
                    // earlier file. An old log at the new place is deleted and its folder is
                    // created so appending works.
                    _logFile = Path.Combine(value, ProtocolFileName);
                    if (File.Exists(_logFile))
                    {
                        File.Delete(_logFile);
                    }
                    string directory = Path.GetDirectoryName(_logFile);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    break;
                case "ShowNotifyProgressIcon":
                    if (bool.TryParse(value, out bool showNotifyProgressIcon))
                    {
                        _showNotifyIcon = showNotifyProgressIcon;
                    }
                    break;
                case "InstallationTo":
                    _installationTo = value;
                    break;
                case "InstallationFrom":
                    _installationFrom = value;
                    break;
                case "InstallFoundation":
                    if (bool.TryParse(value, out bool installFoundation))
                    {
                        _installFoundation = installFoundation;
                    }
                    break;
                case "InstallSoil":
                    if (bool.TryParse(value, out bool installSoil))
                    {
                        _installSoil = installSoil;
                    }
                    break;
                case "WorkingDir":
                    _workingDir = value;
                    break;
                case "LayoutsDir":
                    _layoutDir = value;
                    break;
                case "UserDir":
                    _userDir = value;
                    break;
                case "TmpDir":
                    _tmpDir = value;
                    break;
                case "DatabaseProvider":
                    _dbProvider = value;
                    break;
                case "DatabaseServerAddress":
                    _dbServerAddress = value;
                    break;
                case "DatabaseServerPort":
                    if (int.TryParse(value, out int port))
                    {
                        _dbServerPort = port;
                    }
                    break;
                case "DatabaseServiceName":
                    _dbServiceName = value;
                    break;
                case "DatabaseServerDisplayName":
                    _dbServerDisplayName = value;
                    break;
                case "DatabaseUser":
                    _dbUser = value;
                    break;
                case "DatabasePassword":
                    _dbPassword = value;
                    break;
                case "DatabaseAlias":
                    _dbAlias = value;
                    break;
                case "LocalDatabaseDirectory":
                    _localDatabaseDirectory = value;
                    break;

                case "EnableLocalDownloadServer":
                    if (bool.TryParse(value, out bool enableLocalDownloadServer))
                    {
                        _enableLocalDownloadServer = enableLocalDownloadServer;
                    }
                    break;
                case "UpdateNotificationType":
                    if (int.TryParse(value, out int updateNotificationTypeValue))
                    {
                        _updateNotificationType = updateNotificationTypeValue;
                    }
                    break;

                case "EnforcedProjectFolder":
                    _enforcedProjectFolder = value;
                    break;
                case "StartFCCDirectly":
                    if (bool.TryParse(value, out bool startfccdirectly))
                    {
                        _startFCCDirectly = startfccdirectly;
                    }
                    break;

                case "DisableResetUpdateRegKeys":
                    if (bool.TryParse(value, out bool disableResetUpdateKeys))
                    {
                        _disableResetUpdateKeys = disableResetUpdateKeys;
                    }
                    break;

                case "ProxyServer":
                    _proxyServer = value;
                    break;
                case "ProxyPort":
                    _proxyPort = value;
                    break;
                case "ProxyUserName":
                    _proxyUserName = value;
                    break;
                case "ProxyPassword":
                    _proxyPassword = value;
                    break;

                case "DeleteProxySettings":
                    if (bool.TryParse(value, out bool deleteProxySettings))
                    {
                        _deleteProxySettings = deleteProxySettings;
                    }
                    break;

                case "CreatePatchFile":
                    if (bool.TryParse(value, out bool createPatchFile))
                    {
                        _createPatchFile = createPatchFile;
                    }
                    break;
                // Unknown keys only produce a warning and do not stop the installation.
                default:
                    WriteToProtocol(LogType.WARNING, "Unknown parameter: " + key);
                    break;
            }
        }

        /// <summary>
        /// Fills in defaults and derived values after parsing, in an order that matters: the target
        /// root must be known before the MSI folder is derived, and the source folder must exist
        /// before the release name, download addresses and admin settings are read from it or
        /// pointed at it. A missing or empty source folder ends the process.
        /// </summary>
        private static void CheckAndSetParameters()
        {
            //InstallationTo:
            if (string.IsNullOrEmpty(_installationTo))
            {
                // An empty install path is taken from the registry value "InstallPath". If that is
                // also empty, "<Program Files (x86)>\Zennelia" is used.
                string pf86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // The registry value comes first; the Program Files (x86) folder is used only if
                // that value is empty too.
                _installationTo = Functions.GetZenneliaLmDirectories("InstallPath");
                if (string.IsNullOrEmpty(_installationTo))
                {
                    _installationTo = Path.Combine(pf86Path, "Zennelia");
                }
                WriteToProtocol(LogType.INFO, "Standard Installationspfad benutzen: " + _installationTo);
            }
            _fsoInstallDir = Path.Combine(_installationTo, "Zennelia.Software");
            //InstallationFrom:
            if (string.IsNullOrEmpty(_installationFrom) || !Directory.Exists(_installationFrom))
            {
                WriteToProtocol(LogType.ERROR, "InstallationFrom Pfad existiert nicht: " + _installationFrom, true, true);
                Environment.Exit(1);
            }
            SetReleaseName();
            SetDownloadAddress();
            SetAdminSettings();
            // Update values are reset here before the installation and again at the end of
            // StartInstallation.
            ResetUpdateRegKeys();
            //WorkingDir:
            if (string.IsNullOrEmpty(_workingDir))
            {
                // An empty working directory is taken from the registry value "RootPath", then
                // falls back to "C:\ZenneliaStatik". The same fallback applies when the configured
                // folder cannot be created.
                _workingDir = Functions.GetZenneliaLmDirectories("RootPath");
                if (string.IsNullOrEmpty(_workingDir))
                {
                    _workingDir = "C:\\ZenneliaStatik";
                }
                if (!Directory.Exists(_workingDir))
                {
                    if (!Directories.CreateDirectory(_workingDir))
                    {
                        _workingDir = "C:\\ZenneliaStatik";
                    }
                }
                WriteToProtocol(LogType.INFO, "Standard Arbeitsverzeichnis verwenden: " + _workingDir);
            }
        }

        /// <summary>
        /// Writes proxy values to the machine settings key: the address only when both server and
        /// port are given, the user name when present, and the password encrypted with a flag value
        /// of 1 beside it. DeleteProxySettings runs after these writes, so it removes the address,
        /// user name and password entries even when the ini also sets them; the flag value is left
        /// in place.
        /// </summary>
        private static void SetProxyData()
        {
            WriteToProtocol(LogType.INFO, "SetProxyData");
            if (!string.IsNullOrEmpty(_proxyServer) && !string.IsNullOrEmpty(_proxyPort))
            {
                string proxy = _proxyServer + ":" + _proxyPort;
                Functions.SetRegValue(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxy", RegistryHive.LocalMachine, proxy, true);
            }
            if (!string.IsNullOrEmpty(_proxyUserName))
            {
                Functions.SetRegValue(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxyUsername", RegistryHive.LocalMachine, _proxyUserName, true);
            }
            if (!string.IsNullOrEmpty(_proxyPassword))
            {
                Functions.SetRegValue(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxyPWCoded", RegistryHive.LocalMachine, 1, true);
                var encrypter = new Zennelia.Security.Encrypter();
                string encryptedPassword = encrypter.Encrypt(_proxyPassword);
                Functions.SetRegValue(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxyPassword", RegistryHive.LocalMachine, encryptedPassword, true);
            }
            if (_deleteProxySettings)
            {
                Functions.DeleteEntryLM(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxy");
                Functions.DeleteEntryLM(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxyUsername");
                Functions.DeleteEntryLM(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "DownloadProxyPassword");
            }
        }

        //VSTS Ticket #30 - remove PatchStatus after registration
        private static void ResetUpdateRegKeys()
        {
            WriteToProtocol(LogType.INFO, "ResetUpdateRegKeys");
            // Comparing with true treats null and false alike, so the reset runs unless the ini
            // sets the key to true.
            if (_disableResetUpdateKeys == true)
            {
                WriteToProtocol(LogType.INFO, "Disbaled via Installation.ini");
                return;
            }

            try
            {
                // Values removed from each user's management key; DeleteValue is called with
                // throwOnMissingValue false, so values that are not present are skipped without an
                // error.
                string[] keys =
                {
                    "FSORequired", "DownloadLocal", "PatchStatus", "PatchPending",
                    "ReleaseStatus", "ReleasePending", "DownloadLocal", "FSOStatus", "FSOPending"
                };

                //we delete the entries from each loaded user, so the update processes will not start.
                //afterwards the entries for the not loaded users will be deleted
                var deletedUserIds = new List<string>();
                // Loaded hives under HKEY_USERS are read through the 32-bit view; subkeys without
                // the management key return null and are skipped, and only SIDs whose key was
                // opened are recorded.
                using var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry32);
                foreach (string userId in users.GetSubKeyNames())
                {
                    //RegKeys under HKU:
                    using var adminKey = users.OpenSubKey(userId + @"\Software\Valsatec + Beldevan GmbH\Management", true);
                    if (adminKey != null)
                    {
                        foreach (string key in keys)
                        {
                            adminKey.DeleteValue(key, false);
                        }
                        deletedUserIds.Add(userId);
                    }
                }
                // Any exception from either pass is caught below and logged without the exit flag,
                // so the installation continues.
                DeleteRegistryKeysFromUnloadedUsers(deletedUserIds, keys);
            }
            catch (Exception e)
            {
                WriteToProtocol(LogType.ERROR, e.ToString());
            }
        }

        /// <summary>
        /// Lists local accounts through WMI Win32_UserAccount as SID-to-name pairs, then, for each
        /// SID not already handled under HKEY_USERS, loads that user's registry and deletes the
        /// same values.
        /// </summary>
        private static void DeleteRegistryKeysFromUnloadedUsers(List<string> deletedUserIds, string[] keys)
        {
            //Load all users
            var query = new ObjectQuery("SELECT * FROM Win32_UserAccount");
            using var searcher = new ManagementObjectSearcher("root\\CIMV2", query.QueryString);

            //SID, Username
            var users = new Dictionary<string, string>();

            using var accounts = searcher.Get();
            foreach (ManagementBaseObject account in accounts)
            {
                string userID = account["SID"].ToString();
                string userName = account.GetPropertyValue("Name").ToString();
                users.Add(userID, userName);
            }

            //remove already edited users from unloaded users
            foreach (string sid in users.Keys.Where(c => !deletedUserIds.Contains(c)))
            {
                var loadRegistry = new LoadRegistryFromUser(sid, users[sid]);
                loadRegistry.DeleteRegistryKeys(keys);
            }
        }

        /// <summary>
        /// Each admin setting is either written or deleted, so running again without a key removes
        /// a value left by an earlier run.
        /// </summary>
        private static void SetAdminSettings()
        {
            SetLocalDownloadServer();
            SetUpdateNotificationType();
            SetEnforcedProjectFolder();
            SetStartFCCDirectly();
        }

        /// <summary>
        /// null deletes both values; true stores the source folder and 1; false stores an empty
        /// string and 0.
        /// </summary>
        private static void SetLocalDownloadServer()
        {
            if (!_enableLocalDownloadServer.HasValue)
            {
                Functions.DeleteZenneliaLMAdminSettings("DownloadLocal");
                Functions.DeleteZenneliaLMAdminSettings("DownloadLocalEnabled");
            }
            else
            {
                Functions.SetZenneliaLMAdminSettings("DownloadLocal", _enableLocalDownloadServer.Value ? _installationFrom : "");
                Functions.SetZenneliaLMAdminSettings("DownloadLocalEnabled", _enableLocalDownloadServer.Value ? 1 : 0);
            }
        }

        private static void SetUpdateNotificationType()
        {
            if (!_updateNotificationType.HasValue)
            {
                Functions.DeleteZenneliaLMAdminSettings("InternetCheckStatus");
            }
            else
            {
                // The nullable int is passed as it is; it is known to hold a value in this branch.
                Functions.SetZenneliaLMAdminSettings("InternetCheckStatus", _updateNotificationType);
            }
        }

        private static void SetEnforcedProjectFolder()
        {
            // An empty or missing EnforcedProjectFolder removes the entry from the directories key
            // instead of storing an empty path.
            if (string.IsNullOrEmpty(_enforcedProjectFolder))
            {
                Functions.DeleteEntryLM(@"Software\Valsatec + Beldevan GmbH\Globals\Directories", "EnforcedProjectFolder");
            }
            else
            {
                Functions.SetZenneliaLmDirectories("EnforcedProjectFolder", _enforcedProjectFolder);
            }
        }

        private static void SetStartFCCDirectly()
        {
            // null deletes the value; true stores 1 and false stores 0.
            if (!_startFCCDirectly.HasValue)
            {
                Functions.DeleteZenneliaLMAdminSettings("StartFccDirectly");
            }
            else
            {
                Functions.SetZenneliaLMAdminSettings("StartFccDirectly", _startFCCDirectly.Value ? 1 : 0);
            }
        }

        /// <summary>
        /// Points the release, data and license download addresses at the source folder; it runs
        /// right after SetReleaseName.
        /// </summary>
        private static void SetDownloadAddress()
        {
            DownloadFunctions.ExternalDownloadAddressRelease = _installationFrom;
            DownloadFunctions.ExternalDownloadAddressData = _installationFrom;
            DownloadFunctions.ExternalDownloadAddressLicenseData = _installationFrom;
        }

        /// <summary>
        /// Takes the release name from the first line of LabelRelease.ID, or of
        /// LabelRelease.ID.Intern for internal status, only when the file has exactly two lines;
        /// otherwise the name comes from Release.GetNextReleaseNameFromDownload. The side release
        /// name is read the same way from "&lt;release&gt;_SideRelease.ID" and stays null when that
        /// file is missing or not two lines long.
        /// </summary>
        private static void SetReleaseName()
        {
            //Release:            
            var releaseIdFile = Path.Combine(_installationFrom, "LabelRelease.ID");
            if (_intern)
            {
                releaseIdFile += ".Intern";
            }
            if (File.Exists(releaseIdFile))
            {
                string[] text = File.ReadLines(releaseIdFile).ToArray();
                // Example: a file with one or three lines is ignored entirely and the fallback
                // below is used.
                if (text.Count() == 2)
                {
                    _releaseName = text[0];
                }
            }
            if (string.IsNullOrEmpty(_releaseName))
            {
                _releaseName = Release.GetNextReleaseNameFromDownload();
            }
            //Sideinstallation:
            var sideInstallationId = Path.Combine(_installationFrom, $"{_releaseName}_SideRelease.ID");
            if (File.Exists(sideInstallationId))
            {
                string[] text = File.ReadLines(sideInstallationId).ToArray();
                if (text.Count() == 2)
                {
                    _sideReleaseName = text[0];
                }
            }
        }
        #endregion

        #region Helpers
        //##############################  Output #################################
        private static void WriteToProtocol(LogType type, string message, bool exit = false, bool showBalloonTip = false, int progress = 0)
        {
            // Maps the log type to a tag and a balloon icon; INFO and any unmatched type keep the
            // defaults.
            string typeString = "[INFO]";
            ToolTipIcon tipIcon = ToolTipIcon.Info;
            switch (type)
            {
                case LogType.WARNING:
                    typeString = "[WARN]";
                    tipIcon = ToolTipIcon.Warning;
                    break;
                case LogType.ERROR:
                    typeString = "[ERROR]";
                    tipIcon = ToolTipIcon.Error;
                    break;
            }
            // Progress 0 means no update, so calls without a progress value leave the tooltip
            // unchanged; 60 shows "Fortschritt bei: 60%".
            if (progress != 0 && _notifyIcon != null)
            {
                _notifyIcon.Text = "Fortschritt bei: " + progress + "%";
            }
            if (showBalloonTip && _notifyIcon != null)
            {
                _notifyIcon.ShowBalloonTip(1500, "", message, tipIcon);
            }
            // Each entry is one line: the tag left-aligned in seven characters, the local long
            // time and the message, so "[INFO]" is padded by one space and "[ERROR]" fills the
            // width.
            File.AppendAllText(_logFile, string.Format("{0, -7} {1} - {2}", typeString, DateTime.Now.ToLongTimeString(), message) + Environment.NewLine);
            if (exit)
            {
                // Error paths rely on this: the call does not return, because QuitInstallation
                // exits the process with code -1.
                QuitInstallation(3000);
            }
        }

        /// <summary>
        /// Resets the tray icon, waits waitMillis milliseconds so a last balloon can be seen, hides
        /// and disposes the icon, and exits with 0 when successful or -1 otherwise.
        /// </summary>
        private static void QuitInstallation(int waitMillis = 0, bool successful = false)
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.Icon = Properties.Resources.Zennelia_white;
            }
            Thread.Sleep(waitMillis);
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
            }
            Environment.Exit(successful ? 0 : -1);
        }
        #endregion

    }
}
