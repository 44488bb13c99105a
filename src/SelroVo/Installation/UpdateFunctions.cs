/*
 * Checks for updates and installs them for the main installer package, the two DC add-on variants,
 * the next release and patches, and reports results through events or callbacks. Most checks
 * download a small text file whose first line is a version. They compare it with a version found
 * locally and map the outcome to an InstallationStatus. Long-running work runs on Task.Factory
 * tasks, so events and callbacks are usually raised on a background thread, not the UI thread. The
 * constructor records the install source and reads the installed release name once. Later FSO
 * checks reuse that cached name unless the next release is requested.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelroVo.Dialogs;
using SelroVo.Enums;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Net;
using SelroVo.Registry;
using Microsoft.Win32;
using SelroVo.Properties;

namespace SelroVo.Installation
{
    public class UpdateFunctions
    {
        #region UpateFunctions

        /// <summary>
        /// Read once in the constructor. CheckFsnAsync, CheckAndInstallFsoAsync and CheckPatches
        /// use it as the default release.
        /// </summary>
        private readonly string _releaseName;

        /// <summary>
        /// If a removable disk is present, its path is stored as the temporary install source.
        /// Otherwise that entry is deleted, so only a disk present at construction time is ever
        /// recorded. Download settings are checked before the release name is read.
        /// </summary>
        public UpdateFunctions()
        {
            if (Common.GetRemovableDiskStatus())
            {
                Functions.SetZenneliaCuManagement("TempInstallFrom", Common.GetRemovableDisk());
            }
            else
            {
                Functions.DeleteEntryCU("Software\\Valsatec + Beldevan GmbH\\Management", "TempInstallFrom");
            }
            DownloadFunctions.CheckLocalDownloadSettings();
            _releaseName = Release.GetInstalledReleaseName(null);
        }

        #endregion UpateFunctions

        #region DC

        /// <summary>
        /// Raised once per CheckDCUpdateAvailable call, from the worker task, even when the check
        /// threw. The status of a variant that is not installed keeps its default value.
        /// </summary>
        public event EventHandler<DCCheckCompletedEventArgs> OnDcUpdateCheckCompleted;


        public void CheckDCUpdateAvailable()
        {
            // Both variants are checked one after the other on a single task. An exception in the
            // first check skips the second, but the event is still raised with whatever was
            // already filled in.
            Task.Factory.StartNew(() =>
            {
                var args = new DCCheckCompletedEventArgs();
                try
                {
                    if (IsDcInstalled(true, out Version version))
                    {
                        var name = "DC-Grundbaustatik.version";
                        args.FoundationInstallationStatus = GetDcVersionStatus(name, version);
                    }

                    if (IsDcInstalled(false, out version))
                    {
                        var name = "DC-Bodenmechanik.version";
                        args.SoilInstallationStatus = GetDcVersionStatus(name, version);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Default.Error(ex.ToString());
                }

                OnDcUpdateCheckCompleted?.Invoke(this, args);
            });
        }

        /// <summary>
        /// Fetches the version file from the download base plus the installed release name with
        /// "-x86" removed, and saves it in the cache folder. Only a strictly newer first line gives
        /// UpdateRequired. A failed download, an empty file or an equal or older version all give
        /// Ok. Example: local 2.1.0 and file 2.1.3 give UpdateRequired. File "2.1" has build -1, so
        /// it compares lower than 2.1.0 and gives Ok.
        /// </summary>
        private static InstallationStatus GetDcVersionStatus(string versionFile, Version versionLocal)
        {
            var downLoadAddress = Common.WebAddressCombine(new[]
            {
                DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None) +
                Release.GetInstalledReleaseName(null).Replace("-x86", "") + "/", versionFile
            });
            var tempNewFile = Path.Combine(Directories.GetZenneliaCachePath(), versionFile);
            DownloadFunctions.FileDownload(downLoadAddress, tempNewFile);
            if (File.Exists(tempNewFile))
            {
                var strContents = File.ReadAllLines(tempNewFile);
                if (strContents.Length == 0) return InstallationStatus.Ok;
                // A first line that is not a valid version makes the Version constructor throw.
                // The exception is logged by the catch in CheckDCUpdateAvailable.
                var versionNew = new Version(strContents[0]);
                if (versionNew.CompareTo(versionLocal) > 0) return InstallationStatus.UpdateRequired;
            }

            return InstallationStatus.Ok;
        }


        /// <summary>
        /// Scans the 32-bit view of the machine-wide Uninstall key and accepts any of three display
        /// names per variant. It returns the first matching entry that has a DisplayVersion and
        /// skips matching entries without one.
        /// </summary>
        public static bool IsDcInstalled(bool foundation, out Version version)
        {
            version = null;
            using var key = Functions.GetRegistryBaseKey(
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall",
                false, RegistryHive.LocalMachine, RegistryView.Registry32);

            if (key == null) return false;
            var keyNames = key.GetSubKeyNames();
            foreach (var keyName in keyNames)
            {
                using var subKey = key.OpenSubKey(keyName);
                if (subKey == null) continue;
                var displayName = subKey.GetValue("DisplayName");
                if (displayName == null) continue;
                if (displayName.ToString() != (foundation ? "DC-Grundbaustatik" : "DC-Bodenmechanik") &&
                    displayName.ToString() != (foundation ? "DC-Foundation" : "DC-Soil") &&
                    displayName.ToString() != (foundation ? "DC-Fondations" : "DC-Sol")) continue;
                var displayVersion = subKey.GetValue("DisplayVersion");
                if (displayVersion == null) continue;
                // DisplayVersion must parse as a System.Version, such as "3.2.1". Otherwise this
                // throws to the caller.
                version = new Version(displayVersion.ToString());
                return true;
            }

            return false;
        }

        #endregion DC

        #region FSN

        /// <summary>
        /// When internet checks are suspended, the event is raised at once on the caller's thread
        /// with Ok, and nothing is downloaded. The next-release name is looked up on the calling
        /// thread before the task starts.
        /// </summary>
        public void CheckFsnAsync(bool nextRelease = false)
        {
            if (Functions.GetZenneliaCuSettingsInt("InternetCheckStatus", 0) == Constants.InternetCheckSuspended)
            {
                OnFsoCheckCompleted?.Invoke(this, new FsoCheckCompletedEventArgs(
                    InstallationStatus.Ok,
                    Resources.InternetCheckFSNSuspended));
                return;
            }

            var releaseName = _releaseName;
            if (nextRelease)
                releaseName = Release.GetNextReleaseNameFromDownload();
            Task.Factory.StartNew(() => { CheckFsoUpdateAvailable(releaseName); });
        }


        /// <summary>
        /// Unlike CheckFsnAsync, this does not look at the suspended internet-check setting.
        /// </summary>
        public void CheckAndInstallFsoAsync(bool nextRelease = false, bool exitApplication = false)
        {
            var releaseName = _releaseName;

            if (nextRelease)
                releaseName = Release.GetNextReleaseNameFromDownload();

            Task.Factory.StartNew(() => { InstallAndUpdateFso(releaseName, exitApplication); });
        }


        /// <summary>
        /// Every return path and the catch report through OnFsoCheckCompleted. Online mode
        /// downloads the version file and the MSI into the local temp folder. Silent mode reads the
        /// version file from the FSN subfolder of installationToFrom and the MSI from
        /// installationToFrom itself. Order: check the version, get the MSI, run it, check again
        /// with the same version file, then clear the pending flags.
        /// </summary>
        public void InstallAndUpdateFso(string releaseName, bool exitApplication = false, bool silentMode = false,
            string installationTo = "", string installationToFrom = "")
        {
            try
            {
                var fsoFileName = "Zennelia.Software.msi";

                string versionCheckFile;
                if (!silentMode)
                    versionCheckFile = GetFsoVersionCheckFile(releaseName);
                else versionCheckFile = GetFsoVersionCheckFile(releaseName, Path.Combine(installationToFrom, "FSN"));
                // A missing version file is reported as Ok with an explanatory message, not as an
                // error.
                if (!File.Exists(versionCheckFile))
                {
                    FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.Ok,
                        Resources.ZenneliaSystemManagerVersioninfoNotFound));
                    return;
                }

                var rc = CheckFsnUpdateRequired(versionCheckFile);

                if (rc.ResultStatus == InstallationStatus.Ok)
                {
                    FsoCheckCompleted(new FsoCheckCompletedEventArgs(rc.ResultStatus,
                        Resources.ZenneliaSoftwareIsUpToDate));
                    return;
                }

                if (rc.ResultStatus == InstallationStatus.ErrorMessage)
                {
                    FsoCheckCompleted(new FsoCheckCompletedEventArgs(rc.ResultStatus, Resources.ErrorUpdateCheck));
                    return;
                }

                // A second line, present only when the file has exactly two lines, gives the MSI's
                // relative path. Its slashes become backslashes, so "sub/Setup.msi" is combined as
                // "sub\Setup.msi".
                var strContents = File.ReadAllLines(versionCheckFile);
                if (strContents.Length == 2) fsoFileName = strContents[1].Replace("/", "\\");

                string downLoadAddressMsi;
                string msiFilePath;
                if (!silentMode)
                {
                    var downLoadAddress =
                        DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None);
                    downLoadAddressMsi = Common.WebAddressCombine(new[] {downLoadAddress, fsoFileName});

                    msiFilePath = Path.Combine(GetApplicationTempPath(), fsoFileName);
                    // The MSI name comes from downloaded content, so the resolved path must stay
                    // under the temp folder. A name like "..\x.msi" resolves outside it and ends
                    // the run with ErrorMessage.
                    if (!IsPathInsideFolder(GetApplicationTempPath(), msiFilePath))
                    {
                        FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.ErrorMessage,
                            Resources.ErrorUpdateCheck));
                        return;
                    }

                    // For a non-German admin UI, an "_en" or "_fr" MSI is preferred if the server
                    // has it. The URL and the local path switch together, so the saved file
                    // matches what was downloaded. Replace changes every ".msi" in the name.
                    if (!Localization.IsGermanAdminUI())
                    {
                        var fileName = fsoFileName.Replace(".msi",
                            !Localization.IsFrenchAdminUI() ? "_en.msi" : "_fr.msi");
                        var localizedMsiAddress =
                            Common.WebAddressCombine(new[]
                            {
                                DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None), fileName
                            });
                        if (DownloadFunctions.DownloadExists(localizedMsiAddress))
                        {
                            msiFilePath =
                                msiFilePath.Replace(".msi", !Localization.IsFrenchAdminUI() ? "_en.msi" : "_fr.msi");
                            downLoadAddressMsi = localizedMsiAddress;
                        }
                    }

                    DownloadFunctions.FileDownload(downLoadAddressMsi, msiFilePath);
                }
                else
                {
                    msiFilePath = Path.Combine(installationToFrom, fsoFileName);
                    if (!IsPathInsideFolder(installationToFrom, msiFilePath))
                    {
                        FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.ErrorMessage,
                            Resources.ErrorUpdateCheck));
                        return;
                    }
                }

                // Covers both a failed download in online mode and a missing file in silent mode.
                if (!File.Exists(msiFilePath))
                {
                    FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.MsiNotFound,
                        Resources.ZenneliaSystemManagerInstallFileNotFound));
                    return;
                }

                var proc = new Process
                {
                    StartInfo =
                    {
                        FileName = msiFilePath
                    }
                };

                // Silent mode installs quietly, without restarting, into installationTo. Quotes
                // are removed from installationTo so it cannot end the quoted value early, and
                // null is treated as empty.
                if (silentMode)
                {
                    proc.StartInfo.Arguments = "/quiet /norestart TARGETDIR=\"" +
                                               (installationTo ?? string.Empty).Replace("\"", string.Empty) + "\"";
                }

                if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // Mono öffnet die msi nicht über die Dateizuordnung: msiexec direkt starten
                    proc.StartInfo.Arguments = "/i \"" + msiFilePath + "\" " + proc.StartInfo.Arguments;
                    proc.StartInfo.FileName = "msiexec.exe";
                }

                proc.Start();
                // With exitApplication the process ends right after launching the installer. The
                // recheck, the event and the registry reset below then never run.
                if (exitApplication)
                {
                    CheckProcess.KillFsoProcesses();
                    Environment.Exit(0);
                }

                // The recheck reads the assembly file on disk, so a version replaced by the
                // installer is seen here.
                proc.WaitForExit();
                rc = CheckFsnUpdateRequired(versionCheckFile);
                var msg = SetMessage(rc);
                FsoCheckCompleted(new FsoCheckCompletedEventArgs(rc.ResultStatus, msg));

                // The pending, status and required entries are reset after every run that gets
                // this far, whatever the final status.
                Functions.SetZenneliaCuManagement("FSOPending", string.Empty);
                Functions.SetZenneliaCuManagement("FSOStatus", 0);
                Functions.SetZenneliaCuManagement("FSORequired", string.Empty);
            }
            catch (Exception ex)
            {
                FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.ErrorMessage, ex.Message));
            }
        }


        /// <summary>
        /// Determines whether an update for Zennelia System manger is required.
        /// </summary>
        /// <param name="versionFile">The version check file.</param>
        /// <returns>
        /// The installation status.
        /// </returns>
        private FsoCheckResult CheckFsnUpdateRequired(string versionFile)
        {
            try
            {
                var versionCurrent = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();
                if (string.IsNullOrEmpty(versionCurrent))
                    return new FsoCheckResult(InstallationStatus.MsiNotFound);
                var content = File.ReadAllLines(versionFile);
                if (content.Length != 0 && !string.IsNullOrEmpty(content[0]))
                {
                    var newVersion = new Version(content[0]);
                    Version currentVersion = null;
                    if (!string.IsNullOrEmpty(versionCurrent))
                        currentVersion = new Version(versionCurrent);

                    var rc = new FsoCheckResult(InstallationStatus.UpdateRequired)
                    {
                        RequiredVersion = newVersion,
                        MsiVersion = currentVersion
                    };
                    if (currentVersion >= newVersion)
                    {
                        rc.ResultStatus = InstallationStatus.Ok;
                    }

                    return rc;
                }

                Logging.Default.Error("Invalid FSO Label Id: " + versionFile);
                return new FsoCheckResult(InstallationStatus.ErrorMessage);
            }
            catch (Exception ex)
            {
                Logging.Default.Error(ex.ToString());
                return new FsoCheckResult(InstallationStatus.ErrorMessage);
            }
        }

        /// <summary>
        /// FsoCheckCompleted always raises this with a null sender.
        /// </summary>
        public event EventHandler<FsoCheckCompletedEventArgs> OnFsoCheckCompleted;

        /// <summary>
        /// Only checks, never installs. MsiNotFound is reported as Ok with an empty message.
        /// Otherwise the status text is followed by the installed and the new version. Exceptions
        /// are reported as ErrorMessage with the exception text.
        /// </summary>
        public void CheckFsoUpdateAvailable(string releaseName)
        {
            try
            {
                var versionCheckFile = GetFsoVersionCheckFile(releaseName);

                if (!File.Exists(versionCheckFile))
                {
                    FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.Ok,
                        Resources.ZenneliaSystemManagerVersioninfoNotFound));
                    return;
                }

                var rc = CheckFsnUpdateRequired(versionCheckFile);

                if (rc.ResultStatus == InstallationStatus.MsiNotFound)
                {
                    FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.Ok, ""));
                    return;
                }

                var message = SetMessage(rc);

                message += Environment.NewLine +
                           $"Installiert ist [{rc.MsiVersion}]" + Environment.NewLine +
                           $"Neue Version ist [{rc.RequiredVersion}]";

                FsoCheckCompleted(new FsoCheckCompletedEventArgs(rc.ResultStatus, message));
            }
            catch (Exception ex)
            {
                FsoCheckCompleted(new FsoCheckCompletedEventArgs(InstallationStatus.ErrorMessage, ex.Message));
            }
        }

        private void FsoCheckCompleted(FsoCheckCompletedEventArgs args)
        {
            OnFsoCheckCompleted?.Invoke(null, args);
        }

        /// <summary>
        /// Without fsoMsiDir, the file is "FSO.&lt;release&gt;.txt" (for release "R5",
        /// "FSO.R5.txt"), or "FSO.internal.txt" when internal status is on. It is downloaded into
        /// the temp folder, and the local path is returned even if the download failed, so callers
        /// check File.Exists. With fsoMsiDir the path is only combined: nothing is downloaded and
        /// the internal setting is ignored.
        /// </summary>
        private string GetFsoVersionCheckFile(string releaseName, string fsoMsiDir = "")
        {
            var fileName = "FSO." + releaseName + ".txt";

            //keine Angabe wo sich die FSO-msi befindet
            if (string.IsNullOrEmpty(fsoMsiDir))
            {
                //Test auf internal ist aktive
                if (Settings.GetInternalStatus())
                {
                    fileName = "FSO.internal.txt";
                }

                var downLoadAddress = $"{DownloadFunctions.GetDownloadAddressFsn()}{fileName}";
                var tempLocalFile = $@"{GetApplicationTempPath()}\{fileName}";
                DownloadFunctions.FileDownload(downLoadAddress, tempLocalFile, true, false);


                return tempLocalFile;
            }

            return Path.Combine(fsoMsiDir, fileName);
        }

        /// <summary>
        /// MsiNotFound shares the must-be-installed text. ErrorMessage and any other status fall
        /// through to the unknown-status text.
        /// </summary>
        private string SetMessage(FsoCheckResult rc)
        {
            switch (rc.ResultStatus)
            {
                case InstallationStatus.Ok:
                    return Resources.ZenneliaSystemManagerIsUpToDate;
                case InstallationStatus.InstallationRequired:
                case InstallationStatus.MsiNotFound:
                    return Resources.ZenneliaSystemManagerMustBeInstalled;
                case InstallationStatus.UpdateRejected:
                    return Resources.ZenneliaSystemManagerUpdateCancelled;
                case InstallationStatus.UpdateRequired:
                    return Resources.ZenneliaSystemManagerUpdateRequired;
                default:
                    return Resources.ZenneliaSystemManagerUnknownCheckStatus;
            }
        }

        /// <summary>
        /// Serves both as the download target for version files and MSIs and as the base folder for
        /// the path check.
        /// </summary>
        private static string GetApplicationTempPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZENNELIA");
        }

        /// <summary>
        /// Both paths are resolved to full paths, and the base gets exactly one trailing separator,
        /// so "C:\A" does not match "C:\AB\x.msi". An empty base means the current directory, and
        /// case is ignored.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        #endregion FSN

        #region Next Release

        /// <summary>
        /// Prüft auf die nächste Release.
        /// </summary>
        public void CheckForNextRelease(Release.ReleaseCheckCompletedEventHandler releaseCheckCompleted)
        {
            // Only the full check level continues. Any other setting reports Error right away on
            // the caller's thread.
            if (Functions.GetZenneliaCuSettingsInt("InternetCheckStatus", 0) != Constants.InternetCheckFull)
            {
                releaseCheckCompleted(this,
                    new ReleaseCheckCompletedEventargs(ReleaseCheckStatus.Error,
                        Resources.InternetCheckNextReleaseSuspended));
                return;
            }

            // The release name lookup and the availability check run on a background task, so the
            // callback is invoked from that task.
            Task.Factory.StartNew((() =>
            {
                var releaseName = Release.GetNextReleaseNameFromDownload();
                if (string.IsNullOrEmpty(releaseName))
                {
                    releaseCheckCompleted?.Invoke(this,
                        new ReleaseCheckCompletedEventargs(ReleaseCheckStatus.Error,
                            Resources.ReleaseInformationNotFound));
                    return;
                }

                Release.UpdateAvailable(releaseName, releaseCheckCompleted);
            }));
        }

        /// <summary>
        /// Installiert die nächste Release
        /// </summary>
        public void InstallNextRelease(IWin32Window owner)
        {
            // The installation starts only when the dialog is confirmed, using the choices made in
            // the dialog.
            var dlg = new NextRelease();
            if (dlg.ShowDialog(owner) == DialogResult.OK)
            {
                StartNextInstallation(false, dlg.NextReleaseName, dlg.DownloadHelpFiles, dlg.InstallZennelia,
                    dlg.InstallDcFoundation, dlg.InstallDcSoil);
            }
        }

        /// <summary>
        /// Startet die Installation der anstehenden Rlease.
        /// </summary>
        public void StartNextInstallation(bool wait, string nextRelease, bool downloadhelpfiles, bool installZennelia,
            bool installDcFoundation, bool installDcSoil)
        {
            // Clears the stored check status first. An empty release name is looked up from the
            // download source. With wait the monitor is shown modally, otherwise modelessly.
            // ReleaseInstallationCompleted is captured when the monitor is created, so changing
            // the field later does not affect a monitor already shown.
            Functions.ClearCheckStatus();
            if (string.IsNullOrEmpty(nextRelease))
                nextRelease = Release.GetNextReleaseNameFromDownload();
            var releaseFolder = System.IO.Path.Combine(Directories.GetInstallationFolder(nextRelease));
            var dlg = new InstallationMonitor()
            {
                ReleaseName = nextRelease,
                ReleaseFolder = releaseFolder,
                Autoexec = true,
                DownloadHelpFiles = downloadhelpfiles,
                InstallZennelia = installZennelia,
                InstallDcFoundation = installDcFoundation,
                InstallDcSoil = installDcSoil,
                ReleaseInstallationCompleted = ReleaseInstallationCompleted
            };
            if (wait)
                dlg.ShowDialog();
            else dlg.Show();
        }

        /// <summary>
        /// Public handler passed to each InstallationMonitor created by StartNextInstallation.
        /// </summary>
        public Release.ReleaseInstallationCompletedEventHandler ReleaseInstallationCompleted;

        #endregion Next Release

        #region Patches    

        /// <summary>
        /// Prüft ob Patches vorhanden sind.
        /// </summary>
        public void CheckPatches()
        {
            // Runs without waiting for or reporting a result here.
            Task.Factory.StartNew(() => { Patches.PatchAvailable(_releaseName); });
        }


        #endregion

        #region Tools

        /// <summary>
        /// Sendet eine Close message wenn ZenneliaUpdateNotifier running
        /// </summary>
        public static void SendUpdateNotifierCloseMessage()
        {
            // Finds a top-level window by its exact title and returns if there is none. The
            // COPYDATASTRUCT carries only the message id, with no payload. Its buffer is freed
            // after SendMessage returns, and SendMessage does not return until the receiver has
            // handled the message.
            var hWnd = NativeMethods.FindWindow(null, "ZenneliaUpdateNotifier");
            if (hWnd == IntPtr.Zero) return;
            var cds = new NativeMethods.COPYDATASTRUCT
            {
                dwData = new IntPtr(Constants.UpdateCheckerCloseMessageId),
                cbData = 0,
                lpData = IntPtr.Zero
            };
            var cdsIntPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(cds));
            Marshal.StructureToPtr(cds, cdsIntPtr, false);

            NativeMethods.SendMessage(hWnd, NativeMethods.WM_COPYDATA, IntPtr.Zero, cdsIntPtr);
            Marshal.FreeCoTaskMem(cdsIntPtr);
        }

        #endregion


        #region DC

        /// <summary>
        /// Starts msiexec with the runas verb and full silence (/qn) on the cached MSI for the
        /// chosen variant, without desktop icons. A transform is added when the German system UI
        /// check or the French admin UI check is true; otherwise none is added. The call blocks
        /// until msiexec exits, logs the exit code, and returns true only for exit code 0.
        /// </summary>
        public static bool InstallDC(ActionType type)
        {
            var transforms = "";

            if (Localization.IsGermanSystemUI())
            {
                transforms = @" TRANSFORMS=:1031";
            }
            else if (Localization.IsFrenchAdminUI())
            {
                transforms = @" TRANSFORMS=:1036";
            }

            var proc = new Process();
            var msiFilePath =
                System.IO.Path.Combine(Directories.GetZenneliaCachePath(),
                    type == ActionType.InstallDcFoundation ? "DC-Grundbaustatik.msi" : "DC-Bodenmechanik.msi");
            proc.StartInfo.Verb = "runas";
            proc.StartInfo.FileName = "msiexec.exe";
            proc.StartInfo.Arguments = "/qn /i \"" +
                                       msiFilePath +
                                       "\" CREATE_DESKTOP_ICONS=0" + transforms;
            proc.Start();
            proc.WaitForExit();
            Logging.Default.Info(type.ToString()+ " Exitcode: " + proc.ExitCode);
            return proc.ExitCode == 0;
        }

        #endregion
    }
}
