/*
 * Collects helpers for the launcher's forms: building download addresses, fetching and starting a
 * support tool, reading drives and the user name, composing the window title, launching FCC and
 * the admin program, and building uninstall commands from the registry. The support-tool flow
 * downloads a small ID file into the Zennelia cache whose first line names the executable and
 * whose second gives its version. It then either starts the cached copy or downloads a new one
 * behind a progress dialog. Shutdown goes through CloseFso, which polls the check flags shared in
 * MyGlobals and then ends the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelroVo.Admin;
using SelroVo.Dialogs;
using SelroVo.Installation;
using SelroVo.IO;
using SelroVo.Logging;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Registry;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;

namespace SelroVo.Helper
{
    
    public static class Common
    {
        public static string WebAddressCombine(params string[] values)
        {
            string result = string.Empty;
            bool priorPathExisted = false;
            foreach (string value in values)
            {
                if (value == null) continue;
                if (value.Contains(@"\") || priorPathExisted)
                {
                    result = Path.Combine(result, value);
                    priorPathExisted = true;
                }
                else
                {
                    // An empty result gets no leading slash, so the first segment is taken as it
                    // stands.
                    if (result.Length > 0 && ! result.EndsWith("/"))
                    {
                        result = result + "/";
                    }
                    result = result + value;
                }
            }

            return result;
        }

        

        /// <summary>
        /// Returns null when the configurator is not next to the running executable, so callers
        /// must check for null before starting it.
        /// </summary>
        public static string GetZenneliaPDFPrinterConfigPath()
        {
            string filepath = Path.Combine(Application.StartupPath, "FL.PdfPrinterConfig.exe");
            if (File.Exists(filepath))
            {
                return filepath;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// With "/e," the folder opens in Explorer's tree view; the path is quoted so spaces
        /// survive. A missing folder only shows a message box.
        /// </summary>
        public static void StartExplorer(string p)
        {
            if (!Directory.Exists(p))
            {
                MessageBox.Show(String.Format(Properties.Resources.DirectoryNotFound, p));
                return;
            }

            Process.Start("explorer.exe", "/e,\"" + p + "\"");
        }

        public static void StartTeamViewerWithDialog() {
            // Uses the customer number from the licence; blocked customers leave before anything
            // is downloaded.
            if (DisablingTeamViewerRequired(new ZenneliaLicence(true).CustomerId)) return;
            string webBasePath = @"https://release.software-vendor.example/Release/Zennelia_German/";
            string webIDPath = WebAddressCombine(webBasePath, "ZenneliaAddon", "TeamViewerQS.ID");
            string webIDPathLocal = Path.Combine(Directories.GetZenneliaCachePath(), "TeamViewerQS.ID");
            // Whether the download worked is judged only by the local file existing afterwards.
            SelroVo.Net.DownloadFunctions.FileDownload(webIDPath, webIDPathLocal, true, false, null, null);
            ActionProgress dialog;
            if (!File.Exists(webIDPathLocal))
            {
                dialog = new ActionProgress { TopMost = true};
                dialog.SetProgressVisible(false);
                dialog.SetTitle(@"Teamviewer");
                dialog.SetInfoLabel(@"Informationen zur Installation nicht gefunden");
                dialog.ShowDialogSeconds(3);
            }
            else
            {
                // The ID file must hold at least two lines: the executable's file name, then its
                // version string.
                var lines = File.ReadAllLines(webIDPathLocal);
                var tvName = lines[0];
                var version = lines[1];
                // Rejecting invalid file-name characters, ".", ".." and blanks keeps the combined
                // path a plain file directly inside the cache folder.
                if (string.IsNullOrWhiteSpace(tvName)
                    || tvName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    || tvName == "." || tvName == "..")
                {
                    dialog = new ActionProgress { TopMost = true};
                    dialog.SetProgressVisible(false);
                    dialog.SetTitle(@"Teamviewer");
                    dialog.SetInfoLabel(@"Informationen zur Installation nicht gefunden");
                    dialog.ShowDialogSeconds(3);
                    return;
                }
                string tvPath = Path.Combine(Directories.GetZenneliaCachePath(), tvName);
                bool shouldDownload = !File.Exists(tvPath);

                if (!shouldDownload) //check for newer Version
                {
                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(tvPath);
                    if (!$"{myFileVersionInfo.FileMajorPart}.{myFileVersionInfo.FileMinorPart}.{myFileVersionInfo.FileBuildPart}.{myFileVersionInfo.FilePrivatePart}"
                        .Contains(version))
                    {
                        shouldDownload = true;
                    }
                }

                if (shouldDownload)
                {
                    dialog = new ActionProgress {TopMost = true};
                    dialog.SetProgressVisible(true);
                    dialog.SetTitle("Teamviewer Quicksupport");
                    dialog.SetInfoLabel(@"...wird heruntergeladen");
                    string teamViewerDownloadPath = WebAddressCombine(webBasePath, "ZenneliaAddon", tvName);
                    // DownloadFileAsync returns at once, and ShowDialog then holds the user in the
                    // modal dialog. The progress and completion handlers update and close that
                    // same dialog.
                    using (var Client = new System.Net.WebClient())
                    {
                        Client.DownloadProgressChanged += (sender, args) => { dialog.SetProgress(args.ProgressPercentage, 100, null); };
                        Client.DownloadFileCompleted += (sender, args) =>
                        {
                            // A reported error and a missing target file are both treated as
                            // failure, so the executable is started only when it is actually
                            // present.
                            if (args.Error != null || !File.Exists(tvPath))
                            {
                                dialog.SetInfoLabel(@"Teamviewer konnte nicht installiert werden.");
                                dialog.SetClosedDelayed();
                            }
                            else
                            {
                                dialog.SetInfoLabel(@"...wird gestartet");
                                dialog.SetClosedDelayed();
                                Process.Start(tvPath);
                            }
                        };

                        // Exceptions raised while starting the download, such as a malformed
                        // address, show the failure text for three seconds instead of the progress
                        // dialog.
                        try
                        {
                            Client.DownloadFileAsync(new Uri(teamViewerDownloadPath), tvPath);
                            dialog.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            Logging.Default.Error(ex);
                            dialog.SetInfoLabel(@"Teamviewer konnte nicht installiert werden.");
                            dialog.ShowDialogSeconds(3);
                        }
                    }
                }
                else
                {
                    //file already cached and up to date
                    if (!File.Exists(tvPath))
                    {
                        // This branch is reached only if the cached file existed at the first
                        // check and was removed before this point.
                        dialog = new ActionProgress {TopMost = true};
                        dialog.SetProgressVisible(false);
                        dialog.SetTitle(@"Teamviewer");
                        dialog.SetInfoLabel(@"Teamviewer konnte nicht installiert werden.");
                        dialog.ShowDialogSeconds(3);
                    }
                    else
                    {
                        dialog = new ActionProgress {TopMost = true};
                        dialog.SetProgressVisible(false);
                        dialog.SetTitle(@"Teamviewer");
                        dialog.SetInfoLabel(@"Teamviewer wird gestartet");
                        dialog.ShowDialogSeconds(3);
                        Process.Start(tvPath);
                    }
                }
            }
        }

        public static string GetUserName()
        {
            var user = new WindowsPrincipal(WindowsIdentity.GetCurrent()).Identity.Name;
            return user.Substring((user.IndexOf(@"\", StringComparison.Ordinal) + 1));

        }

        public static string GetHeaderTitle()
        {
            string product = Properties.Resources.ZenneliaSoftware;
            string status = string.Empty;
            string version = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";
            if (Settings.GetInternalStatus())
            {
                status = @" | Status Internal";
            }
            if (!NextRelease.ZenneliaInstallationSelected())
            {
                status = @" | DC";
            }

            // A null name makes GetQualifiedReleaseName use the active release, with its patch
            // level when it has one.
            return $"{product} | {version} | {Release.GetQualifiedReleaseName(null)}{status}";
        }

        public static void SetFormHeader(Form frm)
        {
            frm.Text = GetHeaderTitle();
        }

        public static bool IsRootFolder(string pathName)
        {
            // Only a root such as "C:\" has no parent directory, so only roots make
            // GetDirectoryName return null here.
            return Path.GetDirectoryName(pathName) == null;
        }

        public static string GetMessageWithTimeStamp(string message)
        {
            // Both parts use the local clock and the current culture's short date and long time
            // formats.
            return $"{DateTime.Now.ToShortDateString()} | {DateTime.Now.ToLongTimeString()} : {message}";
        }

        public static bool GetRemovableDiskStatus()
        {
            return !string.IsNullOrEmpty(GetRemovableDisk());
        }

        /// <summary>
        /// Returns the root of the first ready non-network drive whose top level holds the marker
        /// file. Any exception while scanning gives null, which GetRemovableDiskStatus reports as
        /// false.
        /// </summary>
        public static string GetRemovableDisk()
        {
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(c => c.DriveType != DriveType.Network))
                {
                    if (drive.IsReady && Directory.Exists(drive.Name))
                    {
                        var files = Directory.GetFiles(drive.Name);
                        // The file name must match exactly, because == compares case-sensitively.
                        if (files.Any(f => Path.GetFileName(f) == "ZenneliaSync.Controlled.txt"))
                        {
                            return drive.Name;
                        }
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A path whose root matches no drive counts as fixed. A UNC root "\\server\share", or
        /// "c:\" against a drive named "C:\" (the comparison is case-sensitive), therefore returns
        /// true.
        /// </summary>
        public static bool CheckFixedDrive(string pathName)
        {
            var pathRoot = Path.GetPathRoot(pathName);
            var allDrives = DriveInfo.GetDrives();
            bool driveIsFixed = true;
            foreach (var drive in allDrives)
            {
                if (drive.Name == pathRoot)
                {
                    if (drive.DriveType != DriveType.Fixed)
                    {
                        driveIsFixed = false;
                    }
                    break;
                }
            }

            return driveIsFixed;
        }

        /// <summary>
        /// With async the wait runs on a task and the caller returns at once; in both cases the
        /// process ends through Environment.Exit.
        /// </summary>
        public static void CloseFsoAfterAllChecksDone(bool async = false)
        {
            if (async)
            {
                Task.Factory.StartNew(CloseFso);
            }
            else
            {
                CloseFso();
            }

        }

        /// <summary>
        /// Sleeps one second before each test, so even with no check running the process waits at
        /// least a second before exiting.
        /// </summary>
        private static void CloseFso()
        {
            int timeOutSeconds = 60;
            int forceDatabaseConnection = 5;
            int secondsRun = 0;
            do
            {
                System.Threading.Thread.Sleep(1000);
                secondsRun++;
                // After more than five seconds, an AlternateDB setting of 2 is switched to 1 and
                // the database check flag is cleared, so that check stops holding up the exit.
                if (SelroVo.Registry.Functions.GetZenneliaCuSettingsInt("AlternateDB", 0) == 2 
                    && secondsRun > forceDatabaseConnection)
                {
                    SelroVo.Registry.Functions.SetZenneliaCuSettings("AlternateDB", 1);
                    SelroVo.Models.MyGlobals.DbAvailableCheckRunning = false;
                }
                // On the 61st pass the loop stops even if flags are still set, and the process
                // exits anyway.
                if (secondsRun > timeOutSeconds)
                {
                    SelroVo.Logging.Default.Warning("CloseThisAfterAllChecksDone couldn't run all checks before timing out.");
                    break;
                }
            } while (SelroVo.Models.MyGlobals.DbAvailableCheckRunning 
                            || SelroVo.Models.MyGlobals.TaskDbCheckRunning
                            || SelroVo.Models.MyGlobals.PatchCheckRunning
                            || SelroVo.Models.MyGlobals.ReleaseCheckRunning 
                            || SelroVo.Models.MyGlobals.FSNCheckRunning
                            || SelroVo.Models.MyGlobals.LicenseCheckRunning);
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns false after the expiry message or when FCC.exe is missing from the active
        /// release folder. Otherwise it appends "/FSO" and trims: a null argument yields just
        /// "/FSO".
        /// </summary>
        public static bool StartFCC(string args)
        {
            if (LicenseFunctions.RunTimeLicenseExpired)
            {
                MessageBox.Show(Properties.Resources.RunTimeLicenseExpired);
                return false;
            }
            string exePath = Path.Combine(Directories.GetInstalledReleaseFolder(), "FCC.exe");
            if (!File.Exists(exePath))
            {
                return false;
            }
            args = (args + " /FSO").Trim();
            Process.Start(exePath, args);
            return true;
        }


        /// <summary>
        /// Builds one silent msiexec uninstall per product code, oldest version first. Returns an
        /// empty list when no product is found or the registry read fails.
        /// </summary>
        public static IList<string> GetUninstallEDOCCommand()
        {
            if (!TryGetUninstallKey(out IList<string> uninstallKeys))
            {
                return new List<string>();
            }

            var uninstallCommands = new List<string>();

            foreach (var uninstallKey in uninstallKeys)
            {
                // The braces are added back because the product codes were collected without them.
                var uninstallCommand = "msiexec.exe /uninstall {" + uninstallKey + "} /qn /promptrestart";
                uninstallCommands.Add(uninstallCommand);
            }

            return uninstallCommands;
        }
        /// <summary>
        /// Output contains the product codes of all installed eDocPrintPro products, sorted by their Version value in ascending order.
        /// </summary>
        private static bool TryGetUninstallKey(out IList<string> uninstallKeys)
        {
            uninstallKeys = new List<string>(); 
            var installKeyList = new Dictionary<string, int>();

            try
            {
                // Reads the 32-bit view of HKCR "Installer\Products", where each subkey describes
                // one installed product.
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                using var uninstallKey = baseKey.OpenSubKey(@"Installer\Products\");

                if (uninstallKey == null)
                {
                    return false;
                }

                foreach (var subKeyValue in uninstallKey.GetSubKeyNames())
                {
                    using var productKey = uninstallKey.OpenSubKey(subKeyValue);
                    if (productKey == null) continue;
                    {
                        var subKeyValueNames = productKey.GetValueNames();

                        // A product is taken only when it has both values and its name contains
                        // "edocprintpro", compared in lower case.
                        if (subKeyValueNames.Contains("ProductName") && subKeyValueNames.Contains("ProductIcon") && productKey.GetValue("ProductName").ToString().ToLower().Contains("eDocPrintPro".ToLower()))
                        {
                            var productIcon = productKey.GetValue("ProductIcon").ToString();
                            // Captures the text inside the first pair of braces, for example
                            // "...\Installer\{ABC-123}\icon.ico" gives "ABC-123".
                            var reg = new System.Text.RegularExpressions.Regex(@"(?<=\{)[^}]*(?=\})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            var matches = reg.Match(productIcon);
                            if (matches.Success)
                            {
                                var key = matches.Value.Replace("{", "").Replace("}", "");
                                // A missing Version value or the same code found twice throws. The
                                // catch below then returns false for the whole scan, not just for
                                // that product.
                                var version = Convert.ToInt32(productKey.GetValue("Version").ToString());
                                installKeyList.Add(key, version);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }

            if (installKeyList.Any())
            {
                // Sorting by the integer Version puts lower versions first.
                uninstallKeys = installKeyList.OrderBy(c => c.Value).Select(c => c.Key).ToList();
            }

            return uninstallKeys.Any();
        }



        /// <summary>
        /// Runs the admin program with "-edocinit", blocks until it ends and hands back its exit
        /// code unchanged.
        /// </summary>
        public static int InstallEdocWithZenneliaPDF()
        {
            var installProcess = new Process
            {
                StartInfo =
                {
                    FileName = Commands.GetAdminProgram(),
                    Arguments = @"-edocinit",
                }
            };
            installProcess.Start();
            installProcess.WaitForExit();

            return installProcess.ExitCode;
        }

        /// <summary>
        /// Same pattern with "-frilopdf"; the calling thread blocks until the admin program exits.
        /// </summary>
        public static int InstallFRILOPDFOnly()
        {
            var installOnlyProcess = new Process
            {
                StartInfo =
                {
                    FileName = Commands.GetAdminProgram(),
                    Arguments = @"-frilopdf",
                }
            };
            installOnlyProcess.Start();
            installOnlyProcess.WaitForExit();

            return installOnlyProcess.ExitCode;
        }

        /// <summary>
        /// True for the two listed customer numbers and for 0; every other number allows the
        /// support tool.
        /// </summary>
        public static bool DisablingTeamViewerRequired(int customerNumber)
        {
            switch (customerNumber)
            {
                case 13185:
                case 14942:
                    return true;
            }

            return customerNumber == 0;
        }


    }
}
