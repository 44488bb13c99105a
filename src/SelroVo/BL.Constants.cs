/*
 * Holds the shared constants, event-argument types and the static Settings helper that resolve and
 * repair the program's data folders. Registry key paths and value names from Constants are passed
 * to the Registry helper functions, which read and write them. Settings.Check moves a missing
 * machine-wide root folder. It has an elevated helper write the new root, rebases the per-user
 * folder paths onto it, and then rewrites database paths in the connection-list XML.
 * Settings.CheckUserSettings fills in missing per-user defaults and always writes the license
 * file, unless no machine-wide root path is set. The event-argument classes only carry values that
 * are set once in their constructors.
 */
namespace SelroVo
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using SelroVo;
	using SelroVo.Dialogs;
	using SelroVo.Installation;
	using SelroVo.IO;
	using SelroVo.Logging;
	using SelroVo.Models;
	using SelroVo.Registry;

	/// <summary>
	/// Static container for registry keys, value names, file names, command-line switches and
	/// numeric codes that other code compares against or combines, so spelling changes here change
	/// behaviour elsewhere.
	/// </summary>
	public static class Constants
	{

		public const string WhiteSpace = " ";

		/// <summary>
		/// Read from the resource strings when the class is first initialised, so it follows the UI
		/// culture active at that moment.
		/// </summary>
		public static readonly string AdminActionMessage = SelroVo.Properties.Resources.ExecutingAsAdmin;

		/// <summary>
		/// ZenneliaFSN 2020 web address
		/// </summary>
		public const string WebAddressReleaseBase = "https://release.zennelia.example/Release/";
		public const string WebAddressRelease = "https://release.zennelia.example/Release/Zennelia_German/";

		/// <summary>
		/// Web Address for Zennelia Data Files
		/// </summary>
		public const string WebAddressData = "https://www.zennelia.example/ZenneliaData/";

		/// <summary>
		/// Web Address for Zennelia License Files
		/// </summary>
		public const string WebAddressLicense = "https://www.zennelia.example/ZenneliaLicenses/";

		/// <summary>
		/// Web Address for Zennelia Bonus Files
		/// </summary>
		public const string WebFolderZenneliaAddon = "ZenneliaAddon";

		/// <summary>
		/// Web Address for Zennelia Homepage
		/// </summary>
		public const string WebAddressZenneliaHomepage = "https://www.zennelia.example/tl_files/zennelia/download_ssv/Installation/";


		/// <summary>
		/// Keys
		/// </summary>
		public const string KeySoftware = "Software";
		/// <summary>
		/// Key paths here are relative to a hive; callers pass the hive (CurrentUser or
		/// LocalMachine) separately, as Settings does with RegistryHive.
		/// </summary>
		public const string KeyZennelia = @"Software\Valsatec + Beldevan GmbH";
		public const string KeyZenneliaDirectories = @"Software\Valsatec + Beldevan GmbH\Globals\Directories";
		public const string KeyZenneliaSettings = @"Software\Valsatec + Beldevan GmbH\Globals\Settings";
		public const string KeyZenneliaAdminSettings = @"Software\Valsatec + Beldevan GmbH\Globals\AdminSettings";
		public const string KeyZenneliaGlobals = @"Software\Valsatec + Beldevan GmbH\Globals";
		public const string KeyZenneliaManagement = @"Software\Valsatec + Beldevan GmbH\Management";

		/// <summary>
		/// Down- & uploadlocation
		/// </summary>
		public const string RegItemDownloadLocal = "DownloadLocal";
		/// <summary>
		/// Names of values stored under the keys above; Settings.CheckUserSettings and
		/// Settings.Check look these up by exact name.
		/// </summary>
		public const string RegItemDownloadSyncDefined = "DownloadSyncDefined";
		public const string RegItemDownloadLocalImported = "DownloadLocalImported";
		public const string RegItemDownloadLocalEnabled = "DownloadLocalEnabled";
		public const string RegItemDownloadLocalDisabledTemporary = "DownloadLocalDisabledTemporary";
		public const string RegItemInstall = "InstallPath";
		public const string RegItemPatchesResult = "PatchesResult";
		public const string RegItemPatchesMessage = "PatchesMessage";
		public const string RegItemPatchesAvailableSince = "PatchesAvailableSince";
		public const string RegItemCurrentInstallation = "current";
		public const string RegItemCurrentx86Installation = "currentx86";
		public const string RegItemCurrentInstallationExe = "ExePath";
		public const string RegItemRegisterFailed = "RegisterFailed";
		public const string RegItemPatchLastCheck = "PatchLastCheck";
		public const string RegItemHideProgramSelection = "StartFccDirectly";
		public const string RegItemDisableIntegrityOnStart = "DisableIntegrityCheckOnStart";
		public const string RegItemDisableUpdateNotifications = "UpdateNotifications";
		public const string RegItemLanguageUI = "LanguageShell";
		public const string RegItemLanguageOut = "LanguageOut";
		public const string RegItemLanguageAdmin = "LanguageAdmin";
		public const string RegItemInternetCheck = "InternetCheckStatus";
		public const string RegItemNoSystemProxyCheck = "NoSystemProxyCheck";
		public const string RegItemDownloadProxy = "DownloadProxy";
		public const string RegItemDownloadProxyPassword = "DownloadProxyPassword";
		public const string RegItemDownloadProxyUserName = "DownloadProxyUsername";
		public const string RegItemDownloadProxyPwCoded = "DownloadProxyPWCoded";
		public const string RegItemRootPath = "RootPath";
		public const string RegItemUserPath = "UserPath";
		public const string RegItemLayoutPath = "BasePath";
		public const string RegItemTempPath = "TmpPath";

		public const string RegItemLicenceDamaged = "LicenceDamaged";
		public static string RegItemLicenceShowDemoMessage = "ShowDemoMessage";

		public static string RegItemLicenceHideSemaDialog = "HideSemaDialog";

		public const string RegLicenseLogging = "LicenseLogging";

		public const string RegInstallDcFoundation = "InstallDcFoundation";
		public const string RegInstallDcSoil = "InstallDcSoil";
		public static string RegItemZenneliaAktuellRead = "ZenneliaAktuellRead";

		/// <summary>
		/// Files / Executables
		/// </summary>
		public const string AssemblyToolRegAsm = "regasm.exe";
		public const string LabelFileInstallation = "Label.ID";
		public const string LabelFilePublic = "LabelRelease.ID";
		/// <summary>
		/// Format string: the {0} placeholder must be filled via string.Format before use.
		/// </summary>
		public const string LabelFileSideInstallationPublic = "{0}_SideRelease.ID";
		public const string LabelFileInternal = "LabelRelease.ID.Intern";
		public const string LabelFileBeta = "LabelBeta.ID";
		public const string TeamviewerInstallFileName = "TeamViewerQS.ID";

		// Command arguments
		public const string CommandDeleteCache = "-deleteCache";
		/// <summary>
		/// Switches with a leading dash; Settings.Check builds a "-actionlist" argument of the same
		/// form for the admin program.
		/// </summary>
		public const string CommandProxy = "-proxy";
		public const string CommandHKLM = "-hklm";
		public const string CommandSyncService = "-syncservice";
		public const string CommandInstallEdoc = "-edocinit";
		public const string CommandInstallZenneliaPDF = "-frilopdf";
		public const string CommandCheckZenneliaPDF = "-checkfrilopdf";
		public const string CommandAddZenneliaPDF = "-addfrilopdf";
		public const string CommandRemoveZenneliaPDF = "-removefrilopdf";
		public const string WindowsDefenderExclusion = "-windowsdefenderexclusion";
		public const string CommandSetWindowsServiceCreds = "-setservicepassword";

		//Fso startup params
		public const string FSOArgumentTeamviewer = "/teamviewer";
		/// <summary>
		/// Slash-prefixed startup arguments, distinct from the dash-prefixed command switches
		/// above.
		/// </summary>
		public const string FSOArgumentManagement = "/management";
		public const string FSOArgumentDatabase = "/database";
		public const string FSOArgumentLicense = "/license";
		public const string FSOArgumentSettings = "/settings";
		public const string FSOArgumentRelease = "/release";
		public const string FSOArgumentComponent = "/component";
		public const string FSOArgumentService = "/service";
		public const string FSOArgumentDownloadDemo = "/downloaddemoprojects";
		public const string FSOArgumentDownloadDemoFolders = "/downloaddemoprojectsfolders";
		public const string FSOArgumentInstallEdocWithZenneliaPDF = "/installedocfrilopdf";
		public const string FSOArgumentInstallFRILOPDFOnly = "/installfrilopdf";

		//Registry
		public const string RegItemNemGroup = "Dormebex Engineering Group";
		/// <summary>
		/// Key and value names under a second vendor key, kept separate from the Key* paths above.
		/// </summary>
		public const string RegKeyNemGroup = @"Software\Dormebex Engineering Group";
		public const string RegKeyNemGroupZennelia = @"Software\Dormebex Engineering Group\Zennelia";
		public const string RegItemNemGroupZenneliaExe = "ZenneliaExe";
		public const string RegItemNemGroupZenneliaCmd = "ZenneliaCmd";
		public const string RegItemNemGroupZenneliaRelease = "ZenneliaRelease";
		public const string RegItemNemGroupZenneliaReleaseWithPatch = "ZenneliaReleaseWithPatch";
		public const string RegItemNemGroupZenneliaStart = "ZenneliaStart";
		public const string RegItemNemGroupZenneliaPlate = "ZenneliaPlate";
		public const string RegItemNemGroupZenneliaWall = "ZenneliaWall";
		public const string RegItemNemGroupZenneliaFoundation = "ZenneliaFoundation";
		public const string RegItemNemGroupFsn = "FSN";
		public const string RegItemNemGroupFsnArguments = "FSNArguments";
		public const string ProgramZenneliaPatch = "ZenneliaPatch.exe";
		public const string RegItemDefaultProgram = "DefaultProgram";
		public const string RegItemTempInstallFrom = "TempInstallFrom";
		public const string RegItemFSORequired = "FSORequired";
		public const string RegItemPatchStatus = "PatchStatus";
		public const string RegItemPatchPending = "PatchPending";
		public const string RegItemReleaseStatus = "ReleaseStatus";
		public const string RegItemReleasePending = "ReleasePending";
		public const string RegItemFSOStatus = "FSOStatus";
		public const string RegItemFSOPending = "FSOPending";
		public const string RegItemDCFoundationStatus = "DCFoundationStatus";
		public const string RegItemDCSoilstatus = "DCSoilStatus";

		//Programs
		public const string ProgramFCC = "FCC.exe";
		public const string ProgramPLT = "FLPLT.exe";
		public const string ProgramSCN = "FLSCN.exe";
		public const string ProgramFD = "FL.FD.exe";
		public const string ProgramFSN = "ZenneliaSoftware.exe";
		public const string ProgramInternalFSN = "ZenneliaInternalManager.exe";

		//Path
		public const string PathFSN = "Zennelia.Software";
		public const string PathFSNInternal = "Zennelia.Internal.Manager";
		/// <summary>
		/// Bare folder names, combined with a root path via Path.Combine (for example Layouts under
		/// the machine-wide root in Settings.Check).
		/// </summary>
		public const string FolderUser = "User";
		public const string FolderTemp = "Tmp";
		public const string FolderLayouts = "Layouts";
		public const string FolderProjects = "Projekte";
		public const string ZenneliaSyncServiceMSI = "ZenneliaSyncService.msi";
		public const string ZenneliaSyncProgram = "Zennelia.InstallSync.exe";
		public const string ManagementArgumentForFsn = "/management";

		//Fsn Tabs
		public const string TabRelease = "release";
		/// <summary>
		/// Lower-case tab identifiers; several match the slash-free text of the FSOArgument
		/// switches.
		/// </summary>
		public const string TabDatabase = "database";
		public const string TabComponent = "component";
		public const string TabService = "service";
		public const string TabOverview = "overview";
		public const string TabLicense = "license";
		public const string TabSettings = "settings";
		public const string TabPrograms = "programs";

		//Misc
		public const string RegItemDecimalPoint = "OutputDecimalPoint";
		public const string RegItemSaveAs = "SaveAs";
		public const string RegItemUseTemplate = "UseTemplate";
		public const string RegItemOpenGLUseHardware = "UseOpenGlHwA";
		public const string RegItemOpenGLUseHardware106 = "UseOpenGlHwA106";

		public const string ComponentsFromWeb = "ComponentsDefault.xml";

		public const string ComponentsResourceFile = "ComponentsFromResources.xml";

		public const string LocalServerCheckFile = "ZenneliaSync.Controlled.txt";

		//Colors
		public static Color ZenneliaDarkBlue = Color.FromArgb(255, 0, 95, 170);

		public static Color ZenneliaOrange = Color.FromArgb(246, 180, 0);

		public static Color ZenneliaGray = Color.Gray;

		public const string DefaultRootPath = @"C:\ZenneliaStatik";
		/// <summary>
		/// Joins key, value name and value into one action string in Settings.Check, for example
		/// "Key%RootPath%D:\Data".
		/// </summary>
		public const char AlternateSeparator = '%';
		public const char SeparatorBlank = ' ';
		public const char SeparatorMinus = '-';
		public const char SeparatorSemicolon = ';';
		/// <summary>
		/// A double-quote character, wrapped around file paths in command arguments so paths with
		/// spaces stay one argument.
		/// </summary>
		public const char PathApostrophe = '\"';
		/// <summary>
		/// Locale identifiers compared with CultureInfo.LCID and stored as language settings;
		/// CheckUserSettings accepts exactly these five.
		/// </summary>
		public const int LcidEnglish = 1033;
		public const int LcidGerman = 1031;
		public const int LcidItalian = 1040;
		public const int LcidPolish = 1045;
		public const int LcidFrench = 1036;
		/// <summary>
		/// Integer settings stored in the registry; Settings.GetInternetCheckStatus casts the
		/// stored number to InternetCheckStatus.
		/// </summary>
		public const int InternetCheckSuspended = 0;
		public const int InternetCheckPatches = 1;
		public const int InternetCheckFull = 2;

		public const string ReleaseUpdateArgument = "/updaterelease";
		public const string PatchUpdateArgument = "/updatepatch";
		public const string FsoUpdateArgument = "/updatefso";
		public const string CheckUpdatesArgument = "/checkupdates";

		public const int UpdateCheckerRemoteUpdateMessageId = 1337;
		public const int UpdateCheckerStartUpdateMessageId = 1338;
		public const int UpdateCheckerCloseMessageId = 1339;

		/// <summary>
		/// Ergebnis der Prüfung einer Datenbank (CommonFunctions.CheckUsabilityForOneDatabase).
		/// </summary>
		public enum EDatabaseCheck
		{
			/// <summary>
			/// First member, so it is the enum's default value (0).
			/// </summary>
			Ok,
			FileNotFound,
			CheckUsableFailed,
			DbIsDiscardedVersion,
			ProviderCreateFailed
		}
	}

	/// <summary>
	/// Carries the license status to event handlers; the value is fixed at construction.
	/// </summary>
	public class LicenseCheckCompletedEventargs : EventArgs
	{
		public LicenseCheckCompletedEventargs(LicenceStatus licenseStatus) => this.LicenseStatus = licenseStatus;

		public LicenceStatus LicenseStatus { get; }
	}

	public class PatchCompletedEventArgs : EventArgs
	{
		public PatchCompletedEventArgs(PatchCheckResult patchStatus, string message)
		{
			this.PatchStatus = patchStatus;
			this.Message = message;
		}

		/// <summary>
		/// Read-only result of the patch check, paired with its numeric form below.
		/// </summary>
		public PatchCheckResult PatchStatus { get; }

		/// <summary>
		/// Converts the enum to its underlying integer, for example for storing alongside
		/// RegItemPatchesResult.
		/// </summary>
		public int PatchStatusValue => Convert.ToInt32(this.PatchStatus);

		public string Message { get; }
	}

	public class PatchProgressEventargs : EventArgs
	{
		/// <summary>
		/// Note the argument order (progress, max, message) differs from the order the properties
		/// are assigned.
		/// </summary>
		public PatchProgressEventargs(int progress, int maxProgress, string message)
		{
			this.Message = message;
			this.Progress = progress;
			this.MaxProgress = maxProgress;
		}

		/// <summary>
		/// Upper bound for Progress; handlers can compute a fraction as Progress / MaxProgress,
		/// guarding against a zero maximum.
		/// </summary>
		public int MaxProgress { get; }

		public int Progress { get; }

		public string Message { get; }
	}

	public class PreRegisterEventargs : EventArgs
	{
		/// <summary>
		/// Both this and PostRegisterEventargs wrap the same RegisterRelease object, so handlers
		/// see one instance before and after registration.
		/// </summary>
		public PreRegisterEventargs(RegisterRelease register)
		{
			this.Register = register;
		}

		public RegisterRelease Register { get; }
	}

	public class PostRegisterEventargs : EventArgs
	{
		public PostRegisterEventargs(RegisterRelease register)
		{
			this.Register = register;
		}

		public RegisterRelease Register { get; }
	}

	public class FsoCheckCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Wraps an installation status and a message text for a finished check.
		/// </summary>
		public FsoCheckCompletedEventArgs(SelroVo.Installation.InstallationStatus fsnStatus, string message)
		{
			this.FSNStatus = fsnStatus;
			this.Message = message;
		}

		public SelroVo.Installation.InstallationStatus FSNStatus { get; }

		public string Message { get; }
	}

	public class DownloadCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Filename identifies which download finished; Result holds its outcome.
		/// </summary>
		public DownloadCompletedEventArgs(ActionResult result, string filename, string message)
		{
			Result = result;
			Filename = filename;
			Message = message;
		}

		public ActionResult Result { get; }

		public string  Filename { get; }

		public string Message { get; }
	}

	public class MoveFolderProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Carries only a text line for progress display while a folder is moved.
		/// </summary>
		public MoveFolderProgressEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}
	/// <summary>
	/// Static helpers that locate, create and repair the per-user and machine-wide data folders and
	/// the connection-list file.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Local default folder names chosen by UI culture in GetZenneliaProjectsDefault.
		/// </summary>
		private const string FolderProjectsDefault = "Projekte";
		private const string FolderProjectsDefaultEN = "Projects";
		
		public const string FileNameConnectionlistXML = "Connections.XML";

		/// <summary>
		/// Makes sure a folder exists, creating it if needed; any exception is swallowed, so
		/// callers receive a path that may still be missing or unwritable.
		/// </summary>
		private static void CheckDirExists(string path)
        {
	        try
	        {
		        if (Directory.Exists(path))
		        {
			        return;
		        }
		        // Doesn't exist => try to create!
		        Directory.CreateDirectory(path);
			}
	        catch
	        {
		        // nop
	        }
        }

		/// <summary>
		/// Classifies a path's storage type. A UNC path (starting with two backslashes) is matched
		/// against each drive's UNC mapping; a match returns that drive's type. An unmatched UNC
		/// path is reported as Network. Other paths use the drive of Path.GetPathRoot. Any
		/// exception yields Unknown, including a null path or a relative path whose empty root
		/// makes DriveInfo throw.
		/// </summary>
		public static DriveType CheckPathType(string path)
		{
			try
			{
				if (path.StartsWith(@"\\" ))
				{
					foreach (DriveInfo drive in DriveInfo.GetDrives())
					{
						// Contains, not StartsWith: the drive's UNC prefix may appear anywhere in
						// the given path.
						string uncPath = Zennelia.Network.UNCPath.GetFromPath(drive.Name);
						if (!string.IsNullOrEmpty(uncPath) && path.Contains(uncPath))
						{
							return drive.DriveType;
						}
					}
					return DriveType.Network;
				}
				DriveInfo info = new DriveInfo(Path.GetPathRoot(path));
				return info.DriveType;
			}
			catch (Exception)
			{
				return DriveType.Unknown;
			}
		}

		public static bool GetInternalStatus() => Registry.Settings.GetInternalStatus();

		/// <summary>
		/// Casts the stored integer directly; the cast does not check that it names a defined enum
		/// member.
		/// </summary>
		public static InternetCheckStatus GetInternetCheckStatus() => (InternetCheckStatus)Registry.Settings.GetInternetCheckStatus();

		public static void SetZenneliaAktuellRead() => Registry.Settings.SetZenneliaAktuellRead();

		public static string GetZenneliaLayoutPathCu()
		{
			return Functions.GetZenneliaCuDirectories(Constants.RegItemLayoutPath);
		}

		/// <summary>
		/// German culture (LCID 1031) gets the German folder name; every other culture gets the
		/// English one.
		/// </summary>
		public static string GetZenneliaProjectsDefault()
		{
			if (System.Globalization.CultureInfo.CurrentCulture.LCID == Constants.LcidGerman)
			{
				return FolderProjectsDefault;
			}
			else
			{
				return FolderProjectsDefaultEN;
			}
		}

		/// <summary>
		/// Reads the root path from the machine-wide (LocalMachine) directories key, unlike the Cu
		/// getters below, which read per-user values.
		/// </summary>
		public static string GetZenneliaRootPathLm()
        {
			return Functions.GetRegValue(Constants.KeyZenneliaDirectories, Constants.RegItemRootPath, Microsoft.Win32.RegistryHive.LocalMachine);
		}

		public static string GetZenneliaTempPathCu()
		{
			return Functions.GetZenneliaCuDirectories(Constants.RegItemTempPath);
		}

		public static string GetZenneliaUserPathCu()
		{
			return Functions.GetZenneliaCuDirectories(Constants.RegItemUserPath);
		}

		/// <summary>
		/// Picks a writable per-user data folder: under Documents, else under roaming AppData, else
		/// under "C:". Path.Combine("C:", "ZenneliaData") gives "C:ZenneliaData", which is relative
		/// to the current directory on drive C.
		/// </summary>
		public static string GetValidRootPath()
		{
			// Fallback when neither Documents nor roaming AppData exists.
			string userRoot = Path.Combine("C:", @"ZenneliaData");
			string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (Directory.Exists(root))
            {
				userRoot = Path.Combine(root, @"ZenneliaData");
				CheckDirExists(userRoot);
				return userRoot;
			}

			root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			if (Directory.Exists(root))
			{
				userRoot = Path.Combine(root, @"ZenneliaData");
				CheckDirExists(userRoot);
				return userRoot;
			}
			CheckDirExists(userRoot);
			return userRoot;
		}

		/// <summary>
		/// Handles a machine-wide root folder that is set in the registry but missing on disk. It
		/// returns early when the root is empty, exists, or the user answers Yes. Otherwise it
		/// moves the root to the folder chosen in the dialog, rebases per-user paths onto it, and
		/// rewrites database paths in the connection list.
		/// </summary>
		public static void Check()
        {
			string zenneliaRootPath = Settings.GetZenneliaRootPathLm();
			if (string.IsNullOrEmpty(zenneliaRootPath))
            {
				return;
            }
			if (Directory.Exists(zenneliaRootPath))
			{
				return;
			}
			CheckRootFolder checkRootFolder = new CheckRootFolder(zenneliaRootPath);
			// Yes keeps the current root unchanged; any other answer continues with the new root
			// from the dialog.
			if (checkRootFolder.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
			{
				return;
			}
			string newZenneliaRootPath = checkRootFolder.NewRootPath;
			// One HKLM write encoded as key%value-name%value, for example
			// "…\Directories%RootPath%D:\NewRoot", handed to the elevated helper because
			// LocalMachine needs admin rights.
			string setRootPath = Constants.KeyZenneliaDirectories + Constants.AlternateSeparator + Constants.RegItemRootPath + Constants.AlternateSeparator + newZenneliaRootPath;
			var actionlist = new List<InstallAction>();
			InstallAction action = new InstallAction(setRootPath, ActionType.SetHklm, true, true);
			actionlist.Add(action);
			// The layout path is moved along only if the machine-wide layout setting contains the
			// old root text.
			if (Registry.Functions.GetZenneliaLmDirectories(Constants.RegItemLayoutPath).Contains(zenneliaRootPath))
            {
				string setLayoutPath = Constants.KeyZenneliaDirectories + Constants.AlternateSeparator + Constants.RegItemLayoutPath + Constants.AlternateSeparator + Path.Combine(newZenneliaRootPath, Constants.FolderLayouts);
				action = new InstallAction(setLayoutPath, ActionType.SetHklm, true, true);
				actionlist.Add(action);
			}
			string actionlistPath = Admin.Commands.SaveActionlistForAdmin(actionlist);
			// Produces: -actionlist "C:\…\list-file", with the quotes keeping a path with spaces
			// together.
			string adminArguments = @"-actionlist" + @" " + Constants.PathApostrophe + actionlistPath + Constants.PathApostrophe;
			Admin.Commands.StartAdminProgram(null, null, adminArguments, null, null, false);

			//IMPORTANT: Update Filepaths before continuing
			newZenneliaRootPath = Settings.GetZenneliaRootPathLm();
			// Each per-user path is rebased only if it starts with the old root; see
			// SetPathDependingOnRoot.
			SetPathDependingOnRoot(zenneliaRootPath, newZenneliaRootPath, Constants.RegItemUserPath);
			SetPathDependingOnRoot(zenneliaRootPath, newZenneliaRootPath, Constants.RegItemTempPath);
			SetPathDependingOnRoot(zenneliaRootPath, newZenneliaRootPath, Constants.RegItemLayoutPath);
			// Creates the database subfolder under the new root before the connection list is
			// pointed at it.
			string dbPath = Path.Combine(newZenneliaRootPath, "FBData");
			if (!Directory.Exists(dbPath))
            {
				Directory.CreateDirectory(dbPath);
			}

			string connectionlistPath = GetConnectionListWithCacheCheck();
			// The tick-count suffix gives a unique side file, so the original list stays intact
			// until the new one is fully saved.
			string tempConnectionlistPath = connectionlistPath + "." + DateTime.Now.Ticks.ToString();
			// No connection list means the database definitions cannot be updated; the user is
			// told and the method stops.
			if (!File.Exists(connectionlistPath))
			{
				System.Windows.Forms.MessageBox.Show(Properties.Resources.DatabaseNotUsableDefinitionsMissing);
				return;
			}
			bool connectionsChanged = false;
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			try
			{
				xmlDocument.Load(connectionlistPath);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(Properties.Resources.ErrorsDuringUpdateOfServerConfiguration + Environment.NewLine + ex.Message);
				return;
			}
			// Selects every path2DB element under each connection entry; only those whose text
			// starts with the old root are rewritten.
			string dbPathXPath = "//ConnectionsAndDatabases/connection/path2DB";
			System.Xml.XmlNodeList dbPathNodes = xmlDocument.SelectNodes(dbPathXPath);
			if (dbPathNodes == null)
			{
				return;
			}
			foreach(System.Xml.XmlNode node in dbPathNodes)
			{
				if (node.InnerText.StartsWith(zenneliaRootPath))
				{
					// Replace swaps every occurrence, for example old root C:\A and new D:\B turn
					// "C:\A\FBData\p.fdb" into "D:\B\FBData\p.fdb".
					node.InnerText = node.InnerText.Replace(zenneliaRootPath, newZenneliaRootPath);
					connectionsChanged = true;
				}
			}
			// Nothing is written to disk when no path matched the old root.
			if (!connectionsChanged)
			{
				return;
			}
			try
            {
				// Save-then-swap order: write the temp file, delete the original, rename the temp
				// into place, then refresh the cache copy so GetConnectionListWithCacheCheck can
				// restore it later.
				xmlDocument.Save(tempConnectionlistPath);
				File.Delete(connectionlistPath);
				File.Move(tempConnectionlistPath, connectionlistPath);
				string connectionlistPathCache = Path.Combine(IO.Directories.GetZenneliaCachePath(), Path.GetFileName(connectionlistPath));
				File.Copy(connectionlistPath, connectionlistPathCache, true);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(Properties.Resources.ErrorsDuringUpdateOfServerConfiguration + Environment.NewLine + ex.Message);
			}
		}

		/// <summary>
		/// Fills in per-user defaults on start. It sets the internet check to full when no value
		/// exists and resets an unsupported admin language to German. It then either keeps the
		/// existing user folders or derives them from the machine-wide root. Either way it writes
		/// the license file, except when no machine-wide root is set.
		/// </summary>
		public static void CheckUserSettings()
        {
			//InternetCheckStatus
			if (!Functions.RegistryValueExist(Constants.KeyZenneliaSettings, Constants.RegItemInternetCheck, Microsoft.Win32.RegistryHive.CurrentUser))
            {
				Functions.SetZenneliaCuSettings(Constants.RegItemInternetCheck, Constants.InternetCheckFull);
			}

			String langAdmin = Functions.GetRegValueCU(Constants.KeyZenneliaSettings, Constants.RegItemLanguageAdmin);
			if (string.IsNullOrEmpty(langAdmin))
			{
				String lang = Functions.GetRegValueCU(Constants.KeyZenneliaSettings, Constants.RegItemLanguageUI);
			}
			// Only a stored admin language is validated; the value must parse as an integer for
			// Convert.ToInt32.
			if (!string.IsNullOrEmpty(langAdmin))
			{
				int language = Convert.ToInt32(langAdmin);
				// Any code outside the five supported LCIDs resets both the admin and the UI
				// language to German.
				switch (language)
				{
					case Constants.LcidGerman:
					case Constants.LcidEnglish:
					case Constants.LcidFrench:
					case Constants.LcidItalian:
					case Constants.LcidPolish:
						break;
					default:
						Functions.SetRegValue(Constants.KeyZenneliaSettings, Constants.RegItemLanguageAdmin, Microsoft.Win32.RegistryHive.CurrentUser, Constants.LcidGerman, true);
						Functions.SetRegValue(Constants.KeyZenneliaSettings, Constants.RegItemLanguageUI, Microsoft.Win32.RegistryHive.CurrentUser, Constants.LcidGerman, true);
						break;
				}
			}
			// A non-empty per-user path means defaults were already written, so only the license
			// file is refreshed.
			if (!string.IsNullOrEmpty(GetZenneliaUserPathCu()))
			{
				// User settungs okay, write License
				LicenseFunctions.WriteZenneliaLicenseToAscii();
				return;
			}

			string zenneliaRootPath = Settings.GetZenneliaRootPathLm();
			if (string.IsNullOrEmpty(zenneliaRootPath))
			{
				return;
			}
			string zenneliaLayoutPath = Path.Combine(zenneliaRootPath, Constants.FolderLayouts);
			// Non-German cultures fall back to English for the new user defaults.
			int languageCode = System.Windows.Forms.Application.CurrentCulture.LCID;
			if (languageCode != Constants.LcidGerman)
			{
				languageCode = Constants.LcidEnglish;
			}
			// Seeds the user folders from the machine-wide root and its Layouts subfolder, for
			// example root C:\Data gives layouts C:\Data\Layouts.
			Directories.SetUserDefaults(zenneliaRootPath, zenneliaLayoutPath, languageCode, "", "");
			LicenseFunctions.WriteZenneliaLicenseToAscii();
		}

		/// <summary>
		/// Rebases one per-user directory value from the old root to the new one, but only when it
		/// begins with the old root. For example, old C:\A and new D:\B turn "C:\A\User" into
		/// "D:\B\User", while "E:\Other" is left alone.
		/// </summary>
		private static void SetPathDependingOnRoot(string rootpathOld, string rootpathNew, string regItem)
		{
			var path = Functions.GetZenneliaCuDirectories(regItem);
			if (!path.StartsWith(rootpathOld))
			{
				return;
			}
			path = path.Replace(rootpathOld, rootpathNew);
			Functions.SetZenneliaCuDirectories(regItem, path);
		}
		/// <summary>
		/// Returns the path of the connection list in the user folder. The folder is created first.
		/// If the file is missing, the cached copy is copied in. When that copy fails, the cache
		/// file's own path is returned instead. When no cache exists either, the user-folder path
		/// is returned even though the file is absent, so callers must still check File.Exists, as
		/// Check does.
		/// </summary>
		public static string GetConnectionListWithCacheCheck()
		{
			string connectionlistPath = GetConnectionListXMLFile();
			IO.Directories.CreateDirectory(Path.GetDirectoryName(connectionlistPath));
			if (File.Exists(connectionlistPath))
			{
				return connectionlistPath;
			}
			string cacheFile = Path.Combine(IO.Directories.GetZenneliaCachePath(), FileNameConnectionlistXML);
			if (File.Exists(cacheFile))
			{
				try
				{
					File.Copy(cacheFile, connectionlistPath, true);
				}
				catch (Exception)
				{
					return cacheFile;
				}
			}
			return connectionlistPath;
		}
		/// <summary>
		/// Builds the list's path from the per-user user path; an empty user path yields just the
		/// bare file name, relative to the current directory.
		/// </summary>
		public static string GetConnectionListXMLFile()
		{
			return Path.Combine(GetZenneliaUserPathCu(), FileNameConnectionlistXML);
		}
	}

}
