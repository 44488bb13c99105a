/*
 * Manages the machine-wide encrypted system licence file under common application data: installing
 * new licence files after customer-number, date and hash checks, refreshing the licence from a web
 * download, falling back to a downloaded or generated demo licence, and recovering when the file
 * cannot be decrypted. The read check near the end stores the customer number encrypted in the
 * registry or sets the shared LicenceDamaged flag. CheckLicenceDamaged acts on that flag before
 * each web refresh. Install paths that pass the checks end in CopyFileToSystemLicenseFile, which
 * fixes file attributes, applies access rights and writes the exports for other tools. Results
 * travel as LicenceStatus values, which Message turns into user-facing text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zennelia.Security;
using SelroVo.Dialogs;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Net;

namespace SelroVo;

public static class LicenseFunctions
{
	/// <summary>
	/// Folder name shared by the system licence path, both licence folder helpers and the export
	/// step.
	/// </summary>
	private const string GuidCustomFolder = "5a4cf8ca-080e-48f6-b512-229638b7ce10";

	/// <summary>
	/// File name of the system licence inside that folder.
	/// </summary>
	private const string GuidCustomLicence = "91fe3558-e1d4-43cf-b49c-1d04c626f4ac";

	/// <summary>
	/// This name and the next are the demo licence files that DeleteDemoLicenseFiles removes from
	/// both licence folders.
	/// </summary>
	private const string GuidDemoTimeTableNet = "71F8AED7-31EF-4ABA-BD80-9A4060A113B1";

	private const string GuidDemoTimeTableOldPrograms = "1D364313-4EF2-4F7B-8DF6-8D5158C08EA6";

	/// <summary>
	/// Executable that StartLicenseManagement launches when the licence is not served by a local
	/// network server.
	/// </summary>
	private const string LicenseManagement = "Zennelia.Licensing.LicenceManagment.exe";

	/// <summary>
	/// Demo customer number: a licence carrying it sets the demo-message flag in
	/// CreateAndInstallDemoLicence and is not written to the registry backup by the read check.
	/// </summary>
	public const int DefaultCustomerNumber = 13185;

	/// <summary>
	/// When the installed licence has this customer number, InstallSystemLicense accepts a new
	/// licence with a different number without asking for the temporary password.
	/// </summary>
	public const int DALMENIADefaultCustomerNumber = 13288;

	/// <summary>
	/// Set when UpdateSystemLicenseFromWeb finds the runtime expiry date passed; nothing in this
	/// class resets it.
	/// </summary>
	public static bool RunTimeLicenseExpired = false;

	/// <summary>
	/// Set when the read check cannot decrypt the system licence, and cleared only after
	/// CheckLicenceDamaged redownloads and copies it successfully.
	/// </summary>
	private static bool LicenceDamaged = false;

	/// <summary>
	/// Tests only that the file exists, not that it can be decrypted.
	/// </summary>
	public static bool ZenneliaSystemLicenseExists()
	{
		return File.Exists(SystemLicenseFilename());
	}

	/// <summary>
	/// Returns false only when the copy itself fails. In that case access rights have already been
	/// applied, and attributes are not cleared again and the export is not written.
	/// </summary>
	public static bool CopyFileToSystemLicenseFile(string licfile)
	{
		Logging.Default.Info("CopyFileToSystemLicenseFile");
		string text = SystemLicenseFilename();
		// Attributes are cleared first so that an earlier read-only or hidden flag on the target
		// does not get in the way of the copy.
		RemoveReadOnlyFileAttribute(text);
		RemoveHiddenFileAttribute(text);
		bool flag = true;
		// When the source already is the system licence, flag stays true and only rights,
		// attributes and export are redone.
		if (licfile != text)
		{
			flag = Files.CopyFile(licfile, text);
		}
		AccessRights.Apply(text);
		if (!flag)
		{
			Logging.Default.Warning("Applying AccessRights not successful");
			return false;
		}
		// Cleared again after copying and applying rights, so neither step leaves the installed
		// file read-only or hidden.
		RemoveReadOnlyFileAttribute(text);
		RemoveHiddenFileAttribute(text);
		WriteZenneliaLicenseToAscii();
		return true;
	}

	/// <summary>
	/// Clears only the hidden bit, keeping the other attributes, and writes back only when that bit
	/// was set.
	/// </summary>
	private static void RemoveHiddenFileAttribute(string systemLicense)
	{
		FileAttributes attributes = File.GetAttributes(systemLicense);
		if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
		{
			attributes &= ~FileAttributes.Hidden;
			File.SetAttributes(systemLicense, attributes);
		}
	}

	/// <summary>
	/// Does nothing for a missing file; otherwise clears only the read-only bit.
	/// </summary>
	private static void RemoveReadOnlyFileAttribute(string systemLicense)
	{
		if (File.Exists(systemLicense))
		{
			FileAttributes attributes = File.GetAttributes(systemLicense);
			if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				attributes &= ~FileAttributes.ReadOnly;
				File.SetAttributes(systemLicense, attributes);
			}
		}
	}

	/// <summary>
	/// Tries licence files in drive roots, then a default licence downloaded from the web, and
	/// finally a locally generated demo licence. Returns early whenever a system licence exists
	/// after the drive scan, even one installed before this call.
	/// </summary>
	public static void CreateAndInstallDemoLicence()
	{
		Logging.Default.Info("InstallDefaultSystemLicense");
		if (TryGetLicenceFromStick())
		{
			return;
		}
		// A failed download is detected only by the file not appearing at the temp path below.
		string addressFromFilename = DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None, false) + "license.default";
		string text = Path.Combine(SelroVo.IO.Directories.GetTempPath(), "license.default");
		DownloadFunctions.FileDownload(addressFromFilename, text);
		Logging.Default.Info("Downloading default license from web");
		if (!File.Exists(text))
		{
			// Fallback demo licence with placeholder company data, the default customer number,
			// the earliest possible SSV update date and five program items, encrypted with its own
			// key.
			Logging.Default.Info("Failed. Manually creating one");
			using LicenseData licenseData = new LicenseData();
			licenseData.ClientInfo = new CompanyInfo
			{
				Company = "ZENNELIA Software GmbH (Auto-Demo-Lizenz)",
				City = "Musterstadt",
				Postal = "12345",
				Street = "Musterstraße 1",
				Country = "Deutschland",
				MailAdress = "info@vendor.example",
				Phone = "+49 (000) 000000",
				Fax = "+49 (000) 000001"
			};
			licenseData.ClientNumber = 13185;
			licenseData.ExpirationDateSsvUpdate = DateTime.MinValue;
			// The last update date is the earliest possible date, so no later licence fails the
			// older-licence check in InstallSystemLicense.
			licenseData.SetLastUpdateDate(licenseData.ExpirationDateSsvUpdate);
			licenseData.State = LicenseState.Demo;
			licenseData.AddLicense(new LicenseItem(10176, "049/99", "49/99"));
			licenseData.AddLicense(new LicenseItem(20110, "049/99", "49/99"));
			licenseData.AddLicense(new LicenseItem(20923, "049/99", "49/99"));
			licenseData.AddLicense(new LicenseItem(22871, "049/99", "49/99"));
			licenseData.AddLicense(new LicenseItem(22458, "049/99", "49/99"));
			licenseData.WriteToCrypted(text, licenseData.GetKey());
		}
		// Reads the file back, whether downloaded or generated; only a licence with the default
		// customer number sets the demo-message registry value.
		if (File.Exists(text))
		{
			LicenseData licenseData2 = new LicenseData();
			licenseData2.ReadFromCrypted(text);
			if (licenseData2.ClientNumber == 13185)
			{
				Registry.Functions.SetZenneliaCuSettings(Constants.RegItemLicenceShowDemoMessage, 1);
			}
			InstallSystemLicense(text);
		}
	}

	/// <summary>
	/// Machine-wide path; the folder is not created here, so InstallSystemLicense creates it before
	/// copying.
	/// </summary>
	public static string SystemLicenseFilename()
	{
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "5a4cf8ca-080e-48f6-b512-229638b7ce10", "91fe3558-e1d4-43cf-b49c-1d04c626f4ac");
	}

	/// <summary>
	/// Reports exactly one status to the callback, which may be null, with a null sender. The steps
	/// run in this order: damaged-licence recovery, presence check, runtime expiry warning,
	/// download, InstallLicenceAllowed, copy. A successful recovery is still reported as
	/// LicenseDamaged, and no refresh follows it.
	/// </summary>
	public static void UpdateSystemLicenseFromWeb(LicenseCheckCompletedEventHandler completed)
	{
		if (CheckLicenceDamaged())
		{
			completed?.Invoke(null, new LicenseCheckCompletedEventargs(LicenceStatus.LicenseDamaged));
			return;
		}
		ZenneliaLicence zenneliaLicence = new ZenneliaLicence();
		if (zenneliaLicence.CustomerLicense == null)
		{
			completed?.Invoke(null, new LicenseCheckCompletedEventargs(LicenceStatus.SystemLicenseNotFound));
			Logging.Default.Warning("System License not found");
			return;
		}
		// The earliest possible expiry date means no runtime limit; a passed expiry shows a
		// message and sets the flag, but the refresh still goes on.
		if (zenneliaLicence.CustomerLicense.ExpirationRuntime > DateTime.MinValue && zenneliaLicence.CustomerLicense.ExpirationRuntime <= DateTime.Now)
		{
			MessageBox.Show(global::SelroVo.Properties.Resources.LicenseExpired);
			RunTimeLicenseExpired = true;
		}
		// The remote name is the zero-padded five-digit customer number, an underscore, then the
		// stored password or GetLicenceNameA when there is none; customer 123 becomes "00123_"
		// plus that text.
		string text = zenneliaLicence.CustomerLicense.Password;
		if (string.IsNullOrEmpty(text))
		{
			text = GetLicenceNameA(zenneliaLicence.CustomerId);
		}
		string text2 = zenneliaLicence.CustomerId.ToString("00000") + "_" + text;
		string text3 = Path.Combine(SelroVo.IO.Directories.GetTempPath(), text2);
		DownloadFunctions.FileDownload(Common.WebAddressCombine("https://www.vendor.example/Licenses/", text2), text3);
		if (!File.Exists(text3))
		{
			completed?.Invoke(null, new LicenseCheckCompletedEventargs(LicenceStatus.LicenceOnWebNotFound));
			Logging.Default.Warning("License on Web not found");
			return;
		}
		// Only OK replaces the system licence; every other status, including Unlocked, goes to the
		// callback unchanged.
		LicenceStatus licenceStatus = InstallLicenceAllowed(text3, zenneliaLicence);
		if (licenceStatus != LicenceStatus.OK)
		{
			completed?.Invoke(null, new LicenseCheckCompletedEventargs(licenceStatus));
			return;
		}
		CopyFileToSystemLicenseFile(text3);
		completed?.Invoke(null, new LicenseCheckCompletedEventargs(LicenceStatus.OK));
	}

	/// <summary>
	/// Does anything only while LicenceDamaged is set, and returns true only when the licence was
	/// redownloaded and copied. With no usable backup number or no downloaded file, it deletes the
	/// system licence, installs a demo licence, swallows any exception on the way and returns
	/// false. A failed copy shows a message and returns false without the demo fallback.
	/// </summary>
	private static bool CheckLicenceDamaged()
	{
		if (LicenceDamaged)
		{
			Logging.Default.Warning("Damaged licence found. Get customernumber from backup and redownload license.");
			string zenneliaCuSettings = Registry.Functions.GetZenneliaCuSettings("LicenceDamaged");
			// The registry value holds the customer number that the read check encrypted; an empty
			// value or text that does not parse as an integer leads to the demo fallback.
			if (!string.IsNullOrEmpty(zenneliaCuSettings) && int.TryParse(new Encrypter().Decrypt(zenneliaCuSettings), out var result))
			{
				string licenceNameA = GetLicenceNameA(result);
				string text = result.ToString("00000") + "_" + licenceNameA;
				string text2 = Path.Combine(SelroVo.IO.Directories.GetTempPath(), text);
				DownloadFunctions.FileDownload(Common.WebAddressCombine("https://www.vendor.example/Licenses/", text), text2);
				if (File.Exists(text2))
				{
					if (!CopyFileToSystemLicenseFile(text2))
					{
						MessageBox.Show(global::SelroVo.Properties.Resources.CopySystemLicenseFailed);
						return false;
					}
					// Cleared only here, so later calls return false at once until the read check
					// sets the flag again.
					LicenceDamaged = false;
					return true;
				}
			}
			try
			{
				MessageBox.Show(global::SelroVo.Properties.Resources.ZenneliaLicenseDamaged + Environment.NewLine + global::SelroVo.Properties.Resources.ReplaceLicenseWithDemoLicense + Environment.NewLine + global::SelroVo.Properties.Resources.InstallYourLicenseFromMail, global::SelroVo.Properties.Resources.RemarkFromCheck);
				// Deleting first means the demo install finds no system licence and copies without
				// checks.
				File.Delete(SystemLicenseFilename());
				CreateAndInstallDemoLicence();
				Logging.Default.Warning("DEMO license installed.");
			}
			catch
			{
			}
		}
		return false;
	}

	/// <summary>
	/// Checks run in order: same customer number, no active unlock period, not older than the
	/// installed licence, not MD5-identical. The first check that fails gives the status.
	/// </summary>
	private static LicenceStatus InstallLicenceAllowed(string licenseFile, ZenneliaLicence syslic)
	{
		Logging.Default.Info("CheckLicenceStatus");
		LicenseData licenseData = new LicenseData();
		licenseData.ReadFromCrypted(licenseFile);
		if (licenseData.ClientNumber != syslic.CustomerId)
		{
			Logging.Default.Info("lic.ClientNumber != syslic.CustomerId");
			return LicenceStatus.InvalidCustomerNumber;
		}
		// An unlock date of today or later makes every caller skip the web licence while it lasts.
		if (syslic.CustomerLicense.UnlockDateTo >= DateTime.Now)
		{
			Logging.Default.Info("License check unlocked till: " + syslic.CustomerLicense.UnlockDateTo.ToShortDateString());
			return LicenceStatus.Unlocked;
		}
		// Equal dates pass here; identical files are caught by the hash comparison.
		if (syslic.CustomerLicense.LastUpdateDate > licenseData.LastUpdateDate)
		{
			Logging.Default.Info("New licence is older as the installed system licence. Skip licence installation.");
			return LicenceStatus.OldLicenseWasUpdated;
		}
		string md5FromFile = HashCheck.GetMd5FromFile(licenseFile);
		if (md5FromFile == HashCheck.GetMd5FromFile(SystemLicenseFilename()))
		{
			Logging.Default.Info("Same licence is already installed.");
			return LicenceStatus.SameLicenceInstalled;
		}
		return LicenceStatus.OK;
	}

	/// <summary>
	/// Scans the roots of ready drives other than network, unknown and rootless ones for .CCR files
	/// and passes each to InstallSystemLicense, so a later file is checked against the one
	/// installed just before it. Install statuses are ignored, and errors on a drive are swallowed
	/// before the scan moves to the next drive. The result is true whenever a system licence exists
	/// afterwards.
	/// </summary>
	private static bool TryGetLicenceFromStick()
	{
		DriveInfo[] drives = DriveInfo.GetDrives();
		foreach (DriveInfo driveInfo in drives)
		{
			try
			{
				if (driveInfo.DriveType == DriveType.Network || driveInfo.DriveType == DriveType.NoRootDirectory || driveInfo.DriveType == DriveType.Unknown || !driveInfo.IsReady || !System.IO.Directory.Exists(driveInfo.Name))
				{
					continue;
				}
				string[] files = System.IO.Directory.GetFiles(driveInfo.Name, "*.CCR", SearchOption.TopDirectoryOnly);
				if (!files.Any())
				{
					continue;
				}
				string[] array = files;
				foreach (string text in array)
				{
					InstallSystemLicense(text);
					Logging.Default.Info("License installed from Stick: " + text);
				}
			}
			catch
			{
			}
		}
		return File.Exists(SystemLicenseFilename());
	}

	/// <summary>
	/// Runs the drive scan and discards its result.
	/// </summary>
	public static void CheckStickForLicense()
	{
		TryGetLicenceFromStick();
	}

	/// <summary>
	/// Builds a letter name from a customer number, or returns null for zero or less. With first
	/// digit d and digit sum s, it adds (23456 + d·10000)·s² to the number. Each digit of the total
	/// becomes a lowercase letter counted from 'a', except positions 0, 3, 6 and so on, which count
	/// from 'J'. Example: 12 gives d=1, s=3, total 12 + 33456·9 = 301116, and the name "MabKbg".
	/// </summary>
	public static string GetLicenceNameA(long knr)
	{
		if (knr <= 0)
		{
			return null;
		}
		// knr is positive here, so the first character is a digit.
		int num = Convert.ToInt32(knr.ToString().Substring(0, 1));
		int num2 = Quersumme(knr);
		knr += (23456 + num * 10000) * num2 * num2;
		long num3 = Convert.ToInt64(knr);
		string text = num3.ToString();
		string text2 = null;
		for (int i = 0; i <= text.Length - 1; i++)
		{
			// The remainder is i mod 3; zero selects the uppercase branch.
			Math.DivRem(i, 3, out var result);
			if (result > 0)
			{
				text2 += ((char)(97 + Convert.ToInt32(text.Substring(i, 1)))).ToString();
			}
			else
			{
				text2 += ((char)(74 + Convert.ToInt32(text.Substring(i, 1)))).ToString();
			}
		}
		return text2;
	}

	/// <summary>
	/// Digit sum of the decimal text, for example 13185 gives 1+3+1+8+5 = 18; characters that are
	/// not digits are skipped by the catch.
	/// </summary>
	private static int Quersumme(long zahlenwert)
	{
		int num = 0;
		char[] array = zahlenwert.ToString().ToCharArray();
		foreach (char c in array)
		{
			try
			{
				num += Convert.ToInt32(c.ToString());
			}
			catch
			{
			}
		}
		return num;
	}

	/// <summary>
	/// Both demo file names are deleted from the per-user and the machine-wide folder, and either
	/// folder is created if missing. The &amp;&amp; chain stops at the first deletion that reports
	/// false and leaves the remaining files in place.
	/// </summary>
	public static bool DeleteDemoLicenseFiles()
	{
		string path = Path.Combine(GetZenneliaLicenseTempPath(), "71F8AED7-31EF-4ABA-BD80-9A4060A113B1");
		string path2 = Path.Combine(GetZenneliaLicenseTempPath(), "1D364313-4EF2-4F7B-8DF6-8D5158C08EA6");
		string path3 = Path.Combine(GetZenneliaLicencePath(), "71F8AED7-31EF-4ABA-BD80-9A4060A113B1");
		string path4 = Path.Combine(GetZenneliaLicencePath(), "1D364313-4EF2-4F7B-8DF6-8D5158C08EA6");
		return Files.DeleteFile(path) && Files.DeleteFile(path2) && Files.DeleteFile(path3) && Files.DeleteFile(path4);
	}

	/// <summary>
	/// Per-user counterpart of the licence folder, created on first use.
	/// </summary>
	public static string GetZenneliaLicenseTempPath()
	{
		string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		folderPath = Path.Combine(folderPath, "5a4cf8ca-080e-48f6-b512-229638b7ce10");
		if (!System.IO.Directory.Exists(folderPath))
		{
			System.IO.Directory.CreateDirectory(folderPath);
		}
		return folderPath;
	}

	public static string GetZenneliaLicencePath()
	{
		string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		folderPath = Path.Combine(folderPath, "5a4cf8ca-080e-48f6-b512-229638b7ce10");
		if (!System.IO.Directory.Exists(folderPath))
		{
			System.IO.Directory.CreateDirectory(folderPath);
		}
		return folderPath;
	}

	/// <summary>
	/// Compares the password typed in the dialog with the date-based value for today shifted by
	/// requestedDay. When internalStatusRequired is set and the registry reports internal status,
	/// the expected value is computed again instead of showing the dialog, so the check passes.
	/// With a parent window a mismatch also shows a message; without one the result is only
	/// returned.
	/// </summary>
	public static bool ChecKZenneliaTempPassword(bool internalStatusRequired = false, int requestedDay = 0, IWin32Window parent = null)
	{
		int tryOutDeletePassword = GetTryOutDeletePassword(requestedDay);
		bool flag = true;
		if (internalStatusRequired)
		{
			flag = !global::SelroVo.Registry.Settings.GetInternalStatus();
		}
		int num = (flag ? GetZenneliaActionPassword(0, parent) : GetTryOutDeletePassword(requestedDay));
		bool flag2 = tryOutDeletePassword == num;
		if (parent == null)
		{
			return flag2;
		}
		if (!flag2)
		{
			MessageBox.Show(parent, global::SelroVo.Properties.Resources.WrongPassword, global::SelroVo.Properties.Resources.RemarkFromCheck);
		}
		return flag2;
	}

	/// <summary>
	/// The value is day·month·year divided by (day mod 3 + 2), rounded with Math.Round's default
	/// to-even rule, then day plus 31·month added.
	/// </summary>
	private static int GetTryOutDeletePassword(int days)
	{
		DateTime today = DateTime.Today;
		today = today.AddDays(days);
		return (int)Math.Round((double)(today.Day * today.Month * today.Year) / (double)(today.Day % 3 + 2), 0) + today.Day + today.Month * 31;
	}

	/// <summary>
	/// Returns 0 when the dialog closes with empty or non-numeric input.
	/// </summary>
	private static int GetZenneliaActionPassword(int requestedDay, IWin32Window parent = null)
	{
		global::SelroVo.Dialogs.InputPassword inputPassword = new global::SelroVo.Dialogs.InputPassword();
		inputPassword.RequestedDay = requestedDay;
		inputPassword.ShowDialog(parent);
		string inputFromUser = inputPassword.InputFromUser;
		if (!string.IsNullOrEmpty(inputFromUser) && int.TryParse(inputFromUser, out var result))
		{
			return result;
		}
		return 0;
	}

	/// <summary>
	/// Rewrites the installed licence in place with an unlock date unLockDayCount days ahead and
	/// sets the SSV expiry and the last update date to now. Until that unlock date passes,
	/// InstallLicenceAllowed reports Unlocked. Any failure, including a missing or unreadable file,
	/// returns false.
	/// </summary>
	public static bool UnlockLicense(int unLockDayCount)
	{
		try
		{
			string text = SystemLicenseFilename();
			LicenseData licenseData = new LicenseData();
			licenseData.ReadFromCrypted(text);
			licenseData.UnlockLicence(DateTime.Now.AddDays(unLockDayCount));
			licenseData.ExpirationDateSsvUpdate = DateTime.Now;
			licenseData.SetLastUpdateDate(DateTime.Now);
			licenseData.WriteToCrypted(text, licenseData.GetKey());
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Returns the chosen file path, or null when nothing was chosen. A .zip is extracted into the
	/// temp folder, and the path of its first listed entry is returned only if that entry ends in
	/// .ccr; a failed extraction also gives null.
	/// </summary>
	public static string GetLicenceFromDialog()
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		openFileDialog.Multiselect = false;
		openFileDialog.Filter = "Zennelia License (*.CCR)|*.CCR";
		openFileDialog.FileName = null;
		OpenFileDialog openFileDialog2 = openFileDialog;
		// Starts in a fixed data folder when that folder exists.
		if (System.IO.Directory.Exists("D:\\HOVADATA\\DISKBIN"))
		{
			openFileDialog2.InitialDirectory = "D:\\HOVADATA\\DISKBIN";
		}
		openFileDialog2.ShowDialog();
		if (string.IsNullOrEmpty(openFileDialog2.FileName))
		{
			return null;
		}
		if (!openFileDialog2.FileName.ToLowerInvariant().EndsWith(".zip"))
		{
			return openFileDialog2.FileName;
		}
		ZipFile zipFile = new ZipFile(openFileDialog2.FileName);
		List<string> files = zipFile.GetFiles();
		if (zipFile.Unzip(SelroVo.IO.Directories.GetTempPath()))
		{
			// Only the first entry counts; any other entries are extracted and then ignored.
			string path = files[0];
			if (!path.ToLowerInvariant().EndsWith(".ccr"))
			{
				return null;
			}
			return System.IO.Path.Combine(SelroVo.IO.Directories.GetTempPath(), path);
		}
		return null;
	}

	/// <summary>
	/// After installing the given file, it downloads the web licence for whichever customer is now
	/// installed and copies it over when InstallLicenceAllowed allows it. The web step runs even
	/// after a failed local install, and the returned status is always that of the local install.
	/// </summary>
	public static LicenceStatus UpdateAndInstallSystemLicense(string licFile, IWin32Window parent = null)
	{
		LicenceStatus licenceStatus = InstallSystemLicense(licFile, parent);
		ZenneliaLicence zenneliaLicence = new ZenneliaLicence();
		if (zenneliaLicence.CustomerLicense == null)
		{
			return licenceStatus;
		}
		string text = zenneliaLicence.CustomerLicense.Password;
		if (string.IsNullOrEmpty(text))
		{
			text = GetLicenceNameA(zenneliaLicence.CustomerId);
		}
		string text2 = zenneliaLicence.CustomerId.ToString("00000") + "_" + text;
		string text3 = Path.Combine(SelroVo.IO.Directories.GetTempPath(), text2);
		DownloadFunctions.FileDownload(Common.WebAddressCombine("https://www.vendor.example/Licenses/", text2), text3);
		if (!File.Exists(text3))
		{
			return licenceStatus;
		}
		if (InstallLicenceAllowed(text3, zenneliaLicence) != LicenceStatus.OK)
		{
			return licenceStatus;
		}
		CopyFileToSystemLicenseFile(text3);
		return licenceStatus;
	}

	/// <summary>
	/// With no system licence yet, the file is copied without any checks and without the attribute,
	/// rights and export steps. Otherwise both licences are decrypted, and the new one must have
	/// the same customer number, be no older and not be identical. An internal licence on either
	/// side, an installed demo licence or an installed licence in the student range forces OK. A
	/// remaining customer mismatch can still pass through the partner rules or the temporary
	/// password.
	/// </summary>
	public static LicenceStatus InstallSystemLicense(string licFile, IWin32Window parent = null)
	{
		Logging.Default.Info("InstallSystemLicense: " + licFile);
		string text = SystemLicenseFilename();
		string directoryName = Path.GetDirectoryName(text);
		if (!string.IsNullOrEmpty(directoryName))
		{
			SelroVo.IO.Directories.CreateDirectory(directoryName);
		}
		if (!File.Exists(text))
		{
			Logging.Default.Info("No system licence found. Install licence without checks");
			if (Files.CopyFile(licFile, text))
			{
				return LicenceStatus.OK;
			}
			Logging.Default.Error("Copying licence failed.");
			return LicenceStatus.CopyFailed;
		}
		LicenseData licenseData = new LicenseData();
		LicenseData licenseData2 = new LicenseData();
		try
		{
			Logging.Default.Info("Reading current system licence data");
			licenseData.ReadFromCrypted(text);
		}
		catch (Exception ex)
		{
			Logging.Default.Error(ex.Message);
			return LicenceStatus.ErrorReadingSystemLicence;
		}
		try
		{
			Logging.Default.Info("Reading new licence data");
			licenseData2.ReadFromCrypted(licFile);
		}
		catch (Exception ex2)
		{
			Logging.Default.Error(ex2.Message);
			return LicenceStatus.ErrorReadingNewLicence;
		}
		bool flag = CheckLicenseForInternal(licenseData);
		bool flag2 = CheckLicenseForInternal(licenseData2);
		LicenceStatus licenceStatus = LicenceStatus.OK;
		// Each later check first tests for OK, so the first failure found is the one that stays.
		if (licenseData2.ClientNumber != licenseData.ClientNumber)
		{
			licenceStatus = LicenceStatus.InvalidCustomerNumber;
			Logging.Default.Warning("Customer number of licences do not match");
		}
		if (licenceStatus == LicenceStatus.OK && licenseData2.LastUpdateDate < licenseData.LastUpdateDate)
		{
			licenceStatus = LicenceStatus.OldLicenseWasUpdated;
			Logging.Default.Warning("New licence is older as the installed system licence. Skip licence installation.");
		}
		string md5FromFile = HashCheck.GetMd5FromFile(licFile);
		string md5FromFile2 = HashCheck.GetMd5FromFile(SystemLicenseFilename());
		if (licenceStatus == LicenceStatus.OK && md5FromFile == md5FromFile2)
		{
			licenceStatus = LicenceStatus.SameLicenceInstalled;
			Logging.Default.Info("Same licence is already installed.");
		}
		// These overrides come before the password step, so they also clear a customer-number
		// mismatch without asking for a password.
		if (flag || flag2)
		{
			licenceStatus = LicenceStatus.OK;
		}
		if (licenseData.IsDemo)
		{
			licenceStatus = LicenceStatus.OK;
		}
		if (IsStudent(licenseData))
		{
			licenceStatus = LicenceStatus.OK;
		}
		// Only a customer mismatch can be rescued here; the older-licence and same-licence
		// statuses are returned below.
		if (licenceStatus == LicenceStatus.InvalidCustomerNumber)
		{
			Logging.Default.Info("InvalidCustomerNumber: Check temp password");
			// No password is needed when the installed licence has the second default customer
			// number, or when an installed number above 100000 is replaced by one below 100000.
			if (licenseData.ClientNumber == 13288 || (licenseData.ClientNumber > 100000 && licenseData2.ClientNumber < 100000))
			{
				Logging.Default.Info("Customer is from Partner, skip password check.");
				licenceStatus = LicenceStatus.OK;
			}
			else if (ChecKZenneliaTempPassword(false, 0, parent))
			{
				licenceStatus = LicenceStatus.OK;
				Logging.Default.Info("Success");
			}
			else
			{
				Logging.Default.Info("Failed.Skip licence installation.");
			}
		}
		if (licenceStatus != LicenceStatus.OK)
		{
			return licenceStatus;
		}
		// For a non-demo licence the demo message is removed. On an internal-status machine a
		// non-internal licence also gets a ten-day unlock, written back into the source file
		// before the copy, so web refreshes leave it alone during that time.
		if (!licenseData2.IsDemo)
		{
			SelroVo.Dialogs.DemoLicenceInfo.RemoveDemoMessage();
			if (global::SelroVo.Registry.Settings.GetInternalStatus() && !flag2)
			{
				licenseData2.UnlockLicence(DateTime.Now.AddDays(10.0));
				licenseData2.WriteToCrypted(licFile, licenseData2.GetKey());
				Logging.Default.Info("Internal status and customer licence found: disable internet checks.");
			}
		}
		if (!CopyFileToSystemLicenseFile(licFile))
		{
			MessageBox.Show(global::SelroVo.Properties.Resources.CopySystemLicenseFailed);
			return LicenceStatus.CopyFailed;
		}
		return LicenceStatus.OK;
	}

	/// <summary>
	/// True only for client numbers strictly between 6000000 and 6099999.
	/// </summary>
	private static bool IsStudent(LicenseData syslic)
	{
		if (syslic.ClientNumber > 6000000)
		{
			return syslic.ClientNumber < 6099999;
		}
		return false;
	}

	public static string GetZenneliaID()
	{
		return UniqueIdentifier.GetValue();
	}

	/// <summary>
	/// Uses the given control's parent form to show the local licence overview when the licence
	/// uses the local network method; otherwise launches the management executable from the
	/// installed release folder.
	/// </summary>
	public static void StartLicenseManagement(UserControl form)
	{
		if (IsLocalLiceneServer())
		{
			global::Zennelia.Licensing.Views.ShowLocalLicencesOverview(form.ParentForm);
		}
		else
		{
			System.Diagnostics.Process.Start(Path.Combine(SelroVo.IO.Directories.GetInstalledReleaseFolder(), "Zennelia.Licensing.LicenceManagment.exe"));
		}
	}

	/// <summary>
	/// True when any settings entry with the internal key has the value "1"; the key comparison is
	/// case-sensitive.
	/// </summary>
	private static bool CheckLicenseForInternal(LicenseData syslic)
	{
		IEnumerable<KeyValuePair<string, string>> source = syslic.Settings.Where((KeyValuePair<string, string> item) => item.Key == "ZenneliaInternal");
		return source.Any((KeyValuePair<string, string> item) => item.Value == "1");
	}

	private static string GetProgramVersion(int programkey, IEnumerable<Zennelia.Common.BaseProgram> programs)
	{
		// Null when no program has the key or when the matching program has no version.
		return programs.FirstOrDefault((Zennelia.Common.BaseProgram c) => c.Key == programkey)?.Version;
	}

	/// <summary>
	/// Runs only when the installation-selected check passes. It ensures the per-user licence
	/// folder exists and writes the licence and program-list exports. Exceptions inside the try are
	/// logged as warnings, so a failed export does not fail the licence copy.
	/// </summary>
	public static void WriteZenneliaLicenseToAscii()
	{
		if (!NextRelease.ZenneliaInstallationSelected())
		{
			return;
		}
		Logging.Default.Info("WriteZenneliaLicenseToAscii");
		try
		{
			string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "5a4cf8ca-080e-48f6-b512-229638b7ce10");
			if (!System.IO.Directory.Exists(text))
			{
				System.IO.Directory.CreateDirectory(text);
			}
			LicenseData.WriteForToolsIntf();
			Zennelia.Common.ProgramList.WriteForToolsIntf();
		}
		catch (Exception ex)
		{
			Logging.Default.Warning(ex.Message);
		}
	}

	/// <summary>
	/// OK also removes the demo message, while SameLicenceInstalled and both older-licence statuses
	/// show nothing. Statuses without a case, such as CopyFailed or Unlocked, show the missing-file
	/// text.
	/// </summary>
	public static void Message(LicenceStatus licenseCopyStatus, IWin32Window parent)
	{
		string text = global::SelroVo.Properties.Resources.LicenseFileNotInstalledFileMissing;
		switch (licenseCopyStatus)
		{
		case LicenceStatus.InvalidCustomerNumber:
			text = global::SelroVo.Properties.Resources.LicenseInstallFailed + Environment.NewLine + global::SelroVo.Properties.Resources.CustomerNumbersDoesNotMatch;
			break;
		case LicenceStatus.ErrorReadingSystemLicence:
			text = global::SelroVo.Properties.Resources.LicenseInstallFailed + Environment.NewLine + global::SelroVo.Properties.Resources.ErrorReadingSystemLicence;
			break;
		case LicenceStatus.ErrorReadingNewLicence:
			text = global::SelroVo.Properties.Resources.LicenseInstallFailed + Environment.NewLine + global::SelroVo.Properties.Resources.ErrorReadingNewLicence;
			break;
		case LicenceStatus.NewLicenseIsOlder:
		case LicenceStatus.OldLicenseWasUpdated:
			text = string.Empty;
			break;
		case LicenceStatus.OldLicenseWasActivated:
			text = global::SelroVo.Properties.Resources.LicenseInstallFailed + Environment.NewLine + global::SelroVo.Properties.Resources.LicenseWasActivatedLaterThanThisLicense;
			break;
		case LicenceStatus.OK:
			SelroVo.Dialogs.DemoLicenceInfo.RemoveDemoMessage();
			return;
		case LicenceStatus.SameLicenceInstalled:
			return;
		}
		if (!string.IsNullOrEmpty(text))
		{
			MessageBox.Show(parent, text);
		}
	}

	/// <summary>
	/// Writes the licence from the local server into a new temp file and copies it directly as the
	/// system licence, without InstallSystemLicense's checks. Returns false when the licence does
	/// not use that method or the server write fails or throws.
	/// </summary>
	public static bool InstallFromLocalLicenceServer()
	{
		if (!IsLocalLiceneServer())
		{
			return false;
		}
		Logging.Default.Info("Try to install licence from local licence server.");
		string tempFileName = Path.GetTempFileName();
		try
		{
			if (Zennelia.Licensing.Helper.Common.WriteLicenceFromLocalServer(tempFileName))
			{
				CopyFileToSystemLicenseFile(tempFileName);
				Logging.Default.Info("License from local license server successfully installed.");
				return true;
			}
		}
		catch (Exception ex)
		{
			Logging.Default.Warning("License couldn't be installed from local licence server: " + ex);
			return false;
		}
		Logging.Default.Warning("License couldn't be installed from local licence server.");
		return false;
	}

	/// <summary>
	/// Compares the licence's stored method with LocalNetwork.
	/// </summary>
	private static bool IsLocalLiceneServer()
	{
		ZenneliaLicence zenneliaLicence = new ZenneliaLicence(initialize: false);
		return zenneliaLicence.CustomerLicense.NewLicenseMethod == NewLicenseMethod.LocalNetwork;
	}

	/// <summary>
	/// Needs the installed release folder, the root path setting and an existing system licence. A
	/// readable licence with a non-default customer number is backed up encrypted in the registry
	/// for CheckLicenceDamaged. A licence that cannot be read only sets LicenceDamaged, so any
	/// previously stored number is kept.
	/// </summary>
	public static void CheckZenneliaLicense()
	{
		if (string.IsNullOrEmpty(SelroVo.IO.Directories.GetInstalledReleaseFolder()) || string.IsNullOrEmpty(Settings.GetZenneliaRootPathLm()))
		{
			return;
		}
		string text = SystemLicenseFilename();
		if (!File.Exists(text))
		{
			return;
		}
		try
		{
			LicenseData licenseData = new LicenseData();
			licenseData.ReadFromCrypted(text);
			if (licenseData.ClientNumber != 13185)
			{
				Encrypter encrypter = new Encrypter();
				Registry.Functions.SetZenneliaCuSettings("LicenceDamaged", encrypter.Encrypt(licenseData.ClientNumber.ToString()));
			}
		}
		catch
		{
			LicenceDamaged = true;
			Logging.Default.Warning("License is damaged");
		}
	}

	/// <summary>
	/// Keys are lowercased before lookup, so "Beta" and "beta" both match, and two keys differing
	/// only in case make ToDictionary throw.
	/// </summary>
	public static bool GetBetaStatusFromLicense()
	{
		ZenneliaLicence zenneliaLicence = new ZenneliaLicence();
		Dictionary<string, string> dictionary = zenneliaLicence.CustomerLicense.Settings.ToDictionary((KeyValuePair<string, string> c) => c.Key.ToLower(), (KeyValuePair<string, string> c) => c.Value);
		if (dictionary.ContainsKey("beta"))
		{
			return dictionary["beta"] == "1";
		}
		return false;
	}
}
