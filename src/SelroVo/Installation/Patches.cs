/*
 * Checks a release's patch list, downloads and verifies the listed patch zips into a per-release
 * cache folder, installs the files not yet installed, and shows patch notes. ExecuteInstallation
 * and PatchAvailable share one sequence: guard with MyGlobals.PatchCheckRunning, confirm the
 * release folder, then PreparePatches, GetAvailablePatchFiles and CheckInstalledPatches.
 * Installation then stages every missing file beside its target in CheckWriteAccessForPatches, and
 * CopyPatchFilesToInstallation swaps those staged copies in, so the two must run in that order
 * with the same list and folder. Every outcome after the flag is set goes through
 * ExecutePatchCheckAndInstallationCompleted, which clears the flag and raises OnPatchCompleted,
 * while OnPatchProgress reports the per-file steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SelroVo.Dialogs;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Logging;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Registry;
using SelroVo.Properties;
using ZipFile = SelroVo.Helper.ZipFile;
using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;
using SearchOption = System.IO.SearchOption;

namespace SelroVo.Installation
{
    public static class Patches
    {

        /// <summary>
        /// Text file kept in the release's installation folder. It lists the full cache path of
        /// every patch file from the last successful installation, and CheckInstalledPatches tests
        /// each file against it by substring.
        /// </summary>
        public const string PatchListInstallationName = "_installedPatchFiles.txt";

        /// <summary>
        /// Set Status and action after Patch check and installation
        /// </summary>
        private static PatchCheckResult ExecutePatchCheckAndInstallationCompleted(PatchCheckResult result, string message)
        {
            // Only Okay is logged as information; every other result, including
            // PatchesPreparedForInstallation, is logged as a warning.
            if (result == PatchCheckResult.Okay)
                Logging.Default.Info(message);
            else
                Logging.Default.Warning(message);
            // This is the only place, besides the early return in PatchAvailable, that clears the
            // running flag after it was set. Any new exit path after the flag is set must come
            // through here, or every later check is refused.
            MyGlobals.PatchCheckRunning = false;
            // The event is static, so the sender is always null; subscribers read the result and
            // the message from the arguments.
            OnPatchCompleted?.Invoke(null, new PatchCompletedEventArgs(result, message));
            // Returns the result unchanged so callers can end with a single return of this call.
            return result;
        }
        /// <summary>
        /// Writes the time of the patch check to the registry
        /// </summary>
        private static void SetPatchCheckReferenceTime(DateTime d)
        {
            // Stores the check time under the current-user hive as value PatchLastCheck.
            Functions.SetRegValue("Software\\Valsatec + Beldevan GmbH\\Management","PatchLastCheck", RegistryHive.CurrentUser,d, true);
        }
        /// <summary>
        /// Startet Installation von gesammelten Patches
        /// </summary>
        public static void DoPatchInstallationWithProgressWindows()
        {
            // The list holds a single action, the patch installation action supplied by Release;
            // Autoexec lets the monitor start it without user input.
            var actionlist = new List<InstallAction>();
            actionlist.Add(Release.GetInstallAction(ActionType.PatchInstallation));
            var monitor = new InstallationMonitor
            {
                ReleaseName = Release.GetInstalledReleaseName(),
                ReleaseFolder = Directories.GetInstalledReleaseFolder(),
                Autoexec = true,
                Actionlist = actionlist
            };
            // Modal, so this returns only after the monitor window closes.
            monitor.ShowDialog();
        }

        /// <summary>
        /// Schreibt die CRC-Werte für installierte Patches
        /// </summary>
        private static void WriteCrcValues(string releaseName, List<Patch> patches)
        {
            // The checker uses the given release name, but the merge step uses the currently
            // installed release name.
            var checker = new Integrity.Checker(releaseName);
            foreach (var patch in patches)
            {
                // Writes one set of CRC values per patch, keyed by the patch's zip file name.
                checker.WriteCrcValuesByFile(patch.PatchZipFileName);
            }
            // The merge runs only after all patches have written their values.
            new Integrity.CrcReaderWriter(Release.GetInstalledReleaseName()).MergeCrcPatches();
        }

        /// <summary>
        /// Checks for available patches and installs them into the installation folder
        /// </summary>
        public static PatchCheckResult ExecuteInstallation(string releaseName, bool fromLocalDir)
        {
            // Rejects a second check or installation while one is running, and still raises
            // OnPatchCompleted so the caller gets an answer.
            if (MyGlobals.PatchCheckRunning)
            {
                // The running check or installation resets the flag when it ends, not this call
                Logging.Default.Warning(Resources.PatchInstallationRunning);
                OnPatchCompleted?.Invoke(null, new PatchCompletedEventArgs(PatchCheckResult.PatchCheckNotDone, Resources.PatchInstallationRunning));
                return PatchCheckResult.PatchCheckNotDone;
            }
            // The flag is set before the null check, so even a null release name has to leave
            // through the completion helper, which clears the flag again.
            MyGlobals.PatchCheckRunning = true;
            Logging.Default.Info("ExecuteInstallation");
            if (releaseName == null)
                return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ZenneliaInstallationNotFound, Resources.ZenneliaInstallationNotFound);

            try
            {
                var activeRelease = Release.GetInstalledReleaseName();

                Logging.Default.Info("activeRelease: " + activeRelease);
                Logging.Default.Info("releaseName: " + releaseName);
                // The comparison ignores case, so "R1" and "r1" match. Any other difference ends
                // the run before anything is downloaded.
                if (!string.Equals(activeRelease, releaseName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ActiveReleaseDoesNotMatchCurrentRelease, Resources.ActiveReleaseDoesNotMatchCurrentRelease);
                }
                // The check time is recorded before any download, so it is written even when a
                // later step fails.
                SetPatchCheckReferenceTime(DateTime.Now);

                // The cache holds one folder per release: patch zips lie directly in it, and each
                // zip is unpacked into a subfolder of the same name.
                var patchFolder = Path.Combine(Directories.GetZenneliaCachePath(), releaseName);

                var releaseFolder = Directories.GetInstallationFolder(releaseName);
                Logging.Default.Info("patchFolder: " + patchFolder);
                Logging.Default.Info("releaseFolder: " + releaseFolder);

                if (string.IsNullOrEmpty(releaseFolder))
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ZenneliaInstallationNotFound, Resources.ZenneliaInstallationNotFound);

                // With internal status set, the installed release folder, when known, replaces the
                // folder looked up by name.
                var installedReleaseFolder = Directories.GetInstalledReleaseFolder();
                if (!string.IsNullOrEmpty(installedReleaseFolder) && Settings.GetInternalStatus())
                    releaseFolder = installedReleaseFolder;

                if (!Directory.Exists(releaseFolder))
                {
                    // Failure results are written as the negated enum value; the success path
                    // writes Okay without negation.
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int)PatchCheckResult.ZenneliaInstallationNotFound) * (-1));
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ZenneliaInstallationNotFound,
                        
                        string.Format(Resources.InstallationNotFound, releaseName));
                }

                Logging.Default.Info("PreparePatches");
                // A null result means at least one listed patch is missing, failed to unpack or
                // failed its integrity check.
                var availablePatches = PreparePatches(releaseName, patchFolder, fromLocalDir);
                if (availablePatches == null)
                {
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int)PatchCheckResult.PatchesInCompleteFilesMissing) * (-1));
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchesInCompleteFilesMissing, Resources.PatchCheckNotDone);
                }

                // The installed-files list belongs to the installation folder, not to the cache,
                // so each installation keeps its own record.
                var patchListInstallationName = Path.Combine(releaseFolder, PatchListInstallationName);
                Logging.Default.Info("GetAvailablePatchFiles");
                var patchFilesAvailable = GetAvailablePatchFiles(availablePatches);
                Logging.Default.Info("CheckInstalledPatches");
                var missingPatchFiles = CheckInstalledPatches(releaseName, patchFilesAvailable, patchListInstallationName);

                if (missingPatchFiles == null)
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchCheckNotDone, Resources.PatchCheckNotDone);

                // Nothing is missing, but the qualified release name is still refreshed with the
                // index of the last available patch.
                if (missingPatchFiles.Count == 0)
                {
                    var installedPatchLevel = GetInstalledPatchLevel(availablePatches);
                    Release.SetQualifiedReleaseName(releaseName, releaseFolder, installedPatchLevel);
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.Okay, Resources.PatchesAreUpToDate);
                }

                Logging.Default.Info("CheckAllProcessesClosed");
                // Runs before the write check because files held open by running processes cannot
                // be moved.
                if (!CheckProcess.CheckAllClosedForPatchInstallation())
                {
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int) PatchCheckResult.DestinationFolderLocked)*(-1));
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.DestinationFolderLocked,
                        Resources.DestinationFolderLocked);
                }
                Logging.Default.Info("CheckWriteAccessForPatches");
                // Besides testing access, this step copies each patch file next to its target; the
                // copy step below moves those staged files into place and fails without them.
                if (!CheckWriteAccessForPatches(releaseName, missingPatchFiles, releaseFolder, patchFolder))
                {
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int)PatchCheckResult.DestinationFolderWriteAccessDenied) * (-1));
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.DestinationFolderWriteAccessDenied, Resources.DestinationFolderWriteAccessDenied);
                }
                Logging.Default.Info("CopyPatchFilesToInstallation");
                // The files are processed in order. When one fails, files replaced before it stay
                // replaced, and only the failing file's original is moved back.
                if (!CopyPatchFilesToInstallation(releaseName, missingPatchFiles, releaseFolder))
                {
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int) PatchCheckResult.PatchCopyFailed)*(-1));
                    return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchCopyFailed, Resources.PatchCopyFailed);
                }

                Logging.Default.Info("WriteCrcValues");
                // CRC values are written for all available patches, not only for the ones that had
                // missing files.
                WriteCrcValues(releaseName, availablePatches);

                // The list is rewritten with every file of every available patch as cache path,
                // folder and file, so the next check treats all of them as installed.
                var installed = patchFilesAvailable.Select(pf => Path.Combine(patchFolder, pf.PatchFolder, pf.Patchfile)).ToList();
                File.WriteAllLines(patchListInstallationName, installed);
                // The patch level is the PatchIndex of the last patch, following the order of the
                // downloaded patch list.
                var patchLevel = GetInstalledPatchLevel(availablePatches);
                Release.SetQualifiedReleaseName(releaseName, releaseFolder, patchLevel);
                Functions.SetPatchResultToRegistry("PatchesResult",(int)PatchCheckResult.Okay);
                // Removes the PatchesAvailableSince marker, which PatchAvailable records when it
                // finds pending files.
                Functions.DeleteEntryCU("Software\\Valsatec + Beldevan GmbH\\Management", "PatchesAvailableSince");

                // Runs the release adaptation step with the /sendreleaseinformation argument for
                // the release folder.
                Release.InstallationAdaptation("/sendreleaseinformation", releaseFolder);
                // Resets the pending, status and FSORequired management values once the
                // installation has succeeded.
                Functions.SetZenneliaCuManagement("PatchPending", string.Empty);
                Functions.SetZenneliaCuManagement("PatchStatus", 0);
                Functions.SetZenneliaCuManagement("FSORequired", string.Empty);

                return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.Okay, Resources.AllPatchesInstalled);
            }
            catch (Exception ex)
            {
                // Any exception ends the run as PatchesInCompleteFilesMissing with the exception
                // text as the message; the helper still clears the running flag.
                return ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchesInCompleteFilesMissing, ex.Message);
            }
        }

        /// <summary>
        /// Runs ExecuteInstallation on the calling thread and discards its return value, so the
        /// outcome reaches callers only through OnPatchCompleted.
        /// </summary>
        public static void ExecuteInstallationAsync(string releaseName, bool fromLocalDir)
        {
            ExecuteInstallation(releaseName, fromLocalDir);
        }

        #region Checking for available patches


        /// <summary>
        /// Checks for available patches for download and copies them to cache. NOTE: No real
        /// installation takes place. This method just prepares an installation afterwards.
        /// </summary>
        public static void PatchAvailable(string releaseName)
        {
            Logging.Default.Info("UpdateAvailable");
            // Unlike ExecuteInstallation, a running check makes this return with no event at all.
            if (MyGlobals.PatchCheckRunning)
                return;
            MyGlobals.PatchCheckRunning = true;
            if (releaseName == null)
            {
                ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ZenneliaInstallationNotFound, Resources.ZenneliaInstallationNotFound);
                return;
            }
            try
            {
                var activeRelease = Release.GetInstalledReleaseName();
                Logging.Default.Info("activeRelease: " + activeRelease);
                Logging.Default.Info("releaseName: " + releaseName);
                if (!string.Equals(activeRelease, releaseName, StringComparison.InvariantCultureIgnoreCase))
                {
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ActiveReleaseDoesNotMatchCurrentRelease, Resources.ActiveReleaseDoesNotMatchCurrentRelease);
                    return;
                }
                SetPatchCheckReferenceTime(DateTime.Now);

                var patchFolder = Path.Combine(Directories.GetZenneliaCachePath(), releaseName);

                var releaseFolder = Directories.GetInstallationFolder(releaseName);
                Logging.Default.Info("patchFolder: " + patchFolder);
                Logging.Default.Info("releaseFolder: " + releaseFolder);
                if (string.IsNullOrEmpty(releaseFolder))
                {
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ZenneliaInstallationNotFound, Resources.ZenneliaInstallationNotFound);
                    return;
                }
                var installedReleaseFolder = Directories.GetInstalledReleaseFolder();
                if (!string.IsNullOrEmpty(installedReleaseFolder) && Settings.GetInternalStatus())
                    releaseFolder = installedReleaseFolder;
               
                if (!Directory.Exists(releaseFolder))
                {
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int)PatchCheckResult.ZenneliaInstallationNotFound) * (-1));
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.ZenneliaInstallationNotFound, string.Format(Resources.InstallationNotFound, releaseName));
                    return;
                }

                // Whether the patch list is read in local mode is decided by
                // LocalServer.IsEnabled() rather than by a parameter.
                var availablePatches = PreparePatches(releaseName, patchFolder,LocalServer.IsEnabled());
                if (availablePatches == null)
                {
                    Functions.SetPatchResultToRegistry("PatchesResult", ((int)PatchCheckResult.PatchesInCompleteFilesMissing) * (-1));
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchesInCompleteFilesMissing, Resources.PatchCheckNotDone);
                    return;
                }

                // Skipped when the local server is enabled. Example: if the status line ends in
                // P12 and the server lists 10 patches, 12 > 10, so the check reports Okay with
                // NoPatchesAvailable and compares no files.
                if (!LocalServer.IsEnabled() && NewerPatchInstalled(availablePatches.Count, out var installedPatchNumber))
                {
                    Logging.Default.Info($"A newer patch is installed. Installed: Patch {installedPatchNumber}, on Server: Patch {availablePatches.Count}");
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.Okay, Resources.NoPatchesAvailable);
                    return;
                }

                var patchListInstallationName = Path.Combine(releaseFolder, PatchListInstallationName);
                var patchFilesAvailable = GetAvailablePatchFiles(availablePatches);
                var missingPatchFiles = CheckInstalledPatches(releaseName, patchFilesAvailable, patchListInstallationName);

                if (missingPatchFiles == null)
                {
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchCheckNotDone, Resources.PatchCheckNotDone);
                    return;
                }

                if (missingPatchFiles.Count == 0)
                {
                    var installedPatchLevel = GetInstalledPatchLevel(availablePatches);
                    Release.SetQualifiedReleaseName(releaseName, releaseFolder, installedPatchLevel);
                    ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.Okay, Resources.PatchesAreUpToDate);
                    return;
                }

                // Logs every pending file. The files stay staged in the cache until
                // ExecuteInstallation installs them.
                foreach (var m in missingPatchFiles)
                {
                    Logging.Default.Info($"patch pending for -->{m.GetDirAndFileName()}");
                }
                // The moment patches were found is stored as the long produced by
                // DateTime.ToBinary.
                Functions.SetPatchResultToRegistry("PatchesAvailableSince", DateTime.Now.ToBinary());
                // PatchesPreparedForInstallation reports how many files are pending; nothing in
                // the installation folder has changed.
                ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchesPreparedForInstallation, string.Format(Resources.FilesReadyForInstallation, missingPatchFiles.Count));
            }
            catch (Exception ex)
            {
               ExecutePatchCheckAndInstallationCompleted(PatchCheckResult.PatchesInCompleteFilesMissing,ex.Message);
            }
        }

        /// <summary>
        /// Reads the release status file, which must contain exactly one line of the form
        /// "name/P&lt;n&gt;". Example: "release/P12" splits into "release" and "P12", n is 12, and
        /// the method returns true when 12 exceeds patchesCount. Any other shape returns false.
        /// </summary>
        private static bool NewerPatchInstalled(int patchesCount, out int number)
        {
            // The number stays 0 on every early false return.
            number = 0;

            var statusFile = Release.GetReleaseStatusFile(Release.GetInstalledReleaseName(), Directories.GetInstalledReleaseFolder());
            if (!File.Exists(statusFile))
                return false;

            var statusFileContent = File.ReadAllLines(statusFile);
            if (statusFileContent.Length != 1)
                return false;

            var fileParts = statusFileContent.First().Split('/');
            if (fileParts.Length !=2)
                return false;

            if (!fileParts[1].StartsWith("P"))
                return false;

            // Replace removes every "P" in the part, not only the leading one, before parsing.
            if (int.TryParse(fileParts[1].Replace("P",""), out number) && number > patchesCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the number of the last patch in the list
        /// </summary>
        /// <param name="patches">List of patches that must be available for the install check</param>
        /// <returns>the number of the last patch in the list</returns>
        private static int GetInstalledPatchLevel(IList<Patch> patches)
        {
            // An empty patch list gives level 0.
            if (patches.Count == 0)
                return 0;
            // Relies on list order: the patch taken is the last element, which follows the order
            // of the downloaded patch list.
            return patches[patches.Count - 1].PatchIndex();
        }

        public static List<string> GetPatchFiles(string releaseName, bool fromLocalDir = false)
        {
            return GetPatchFilesInternal(releaseName, fromLocalDir);
        }

        /// <summary>
        /// Each line of the downloaded list is a patch path relative to the download address;
        /// PreparePatches combines each line with that address again. Internal status selects the
        /// internal list name.
        /// </summary>
        private static List<string> GetPatchFilesInternal(string releaseName, bool fromLocalDir)
        {
            var internalCheck = Settings.GetInternalStatus();

            const string patchListName = "Patchlist2_z.txt";
            const string patchListNameIntern = "Patchlist.Intern_z.txt";

            var patchList = patchListName;
            if (internalCheck)
                patchList = patchListNameIntern;
            // Download patchlist
            var webAddress = Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), releaseName, patchList);

            var localCacheFolder = Path.Combine(Directories.GetZenneliaCachePath(), releaseName);
            // The release cache folder is created here if it is missing, so later downloads into
            // it have a target folder.
            if (!Directory.Exists(localCacheFolder))
                Directory.CreateDirectory(localCacheFolder);
            var destItemFilename = Path.Combine(localCacheFolder, patchList);
            // Outside local mode the old list is deleted first. If it still exists afterwards, a
            // tick-count suffix gives the download a fresh name, so a stale list is never read.
            if (!fromLocalDir)
            {
                Files.DeleteFile(destItemFilename);
                if (File.Exists(destItemFilename))
                    destItemFilename += DateTime.Now.Ticks;
                
            }
            DownloadFunctions.FileDownload(webAddress, destItemFilename);

            // A failed download yields an empty list. PreparePatches then returns an empty patch
            // list without errors, and the callers find nothing missing.
            if (!File.Exists(destItemFilename))
                return new List<string>();

            var items = File.ReadAllLines(destItemFilename);

            // In local mode the list stays in the cache after reading; otherwise it is deleted.
            if (!fromLocalDir)
                Files.DeleteFile(destItemFilename);

            // Optional cap on the number of patches: the first line must be an integer N. Example:
            // with 8 listed patches and "5" in the file, only the first 5 are returned; with "10",
            // all 8 are returned. An empty or non-numeric first line is ignored.
            var customPatchLevelFile = Path.Combine(localCacheFolder,".customPatchLevel.txt");
            if (File.Exists(customPatchLevelFile))
            {
                var customPatchLevel = File.ReadLines(customPatchLevelFile).FirstOrDefault();
                if (!string.IsNullOrEmpty(customPatchLevel) && int.TryParse(customPatchLevel, out var customPatchLevelInt))
                {
                    if (items.Length >= customPatchLevelInt)
                        return items.Take(customPatchLevelInt).ToList();
                }
            }

            return items.ToList();
        }

        /// <summary>
        /// For each list entry, makes sure its zip is in the cache and current, unpacks it into a
        /// same-named folder, writes its hash file and checks its integrity. Returns the patches in
        /// list order, or null if any entry failed.
        /// </summary>
        private static List<Patch> PreparePatches(string releaseName, string patchFolder, bool fromLocalDir)
        {
            Logging.Default.Info("PreparePatches");
            var patchFiles = GetPatchFiles(releaseName, fromLocalDir);

            Logging.Default.Info("patchFiles: " + string.Join(",", patchFiles));

            var errorFiles = new List<string>();
            var availablePatches = new List<Patch>();

            // The counter is 1-based and feeds the progress events, so the first patch reports 1
            // of N.
            var index = 0;
            // Download patch files
            var checker = new Integrity.Checker(releaseName);
            foreach (var patchFile in patchFiles)
            {
                index++;
                var patchName = Path.GetFileNameWithoutExtension(patchFile);
                Logging.Default.Info("patchName: " + patchName);
                var checkFile = Path.GetFileName(patchFile);
                OnPatchProgress?.Invoke(null, new PatchProgressEventargs(index, patchFiles.Count, Resources.Prepare + patchName));
                // Entries without a file name, such as an empty line, are skipped without counting
                // as errors; their progress event has already fired.
                if (string.IsNullOrEmpty(patchName) || string.IsNullOrEmpty(checkFile))
                    continue;

                // Check download
                var localPatchFile = Path.Combine(patchFolder, checkFile);
                var checkFolder = Path.Combine(patchFolder, patchName);
                var webAddress = Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), patchFile);
                // If the local hash no longer matches the web hash, the cached zip and its folder
                // are deleted, which forces the download below.
                CheckIfPatchChanged(localPatchFile, webAddress, checkFolder);
                // Downloads when the zip is absent or its stored hash check fails.
                if (!File.Exists(localPatchFile) || File.Exists(localPatchFile) && !HashCheck.CheckHashForExistingFile(localPatchFile))
                {
                    OnPatchProgress?.Invoke(null, new PatchProgressEventargs(index, patchFiles.Count, Resources.DownloadPatch + checkFile));
                    DownloadFunctions.FileDownload(webAddress, localPatchFile);
                }

                if (File.Exists(localPatchFile))
                {
                    // Unpacking
                    var folder = Path.Combine(patchFolder, patchName);
                    var patch = new Patch(localPatchFile, folder);

                    var unpackGood = true;
                    OnPatchProgress?.Invoke(null, new PatchProgressEventargs(index, patchFiles.Count, Resources.Unpack + checkFile));
                    // An existing folder is reused without re-unpacking; the integrity check below
                    // still covers its contents.
                    if (!Directory.Exists(folder))
                    {
                        // The zip's file list is read before unpacking so that each entry can be
                        // confirmed on disk afterwards.
                        var fileListPatchZip = new ZipFile(localPatchFile, false).GetFiles();
                        patch.Unzip();
                        // If any listed entry is missing after unpacking, the partial folder is
                        // deleted and the patch counts as failed.
                        if (fileListPatchZip.Select(uFile => Path.Combine(folder, uFile)).Any(fc => !File.Exists(fc)))
                        {
                            unpackGood = false;
                            Directories.DeleteDirectory(folder);
                        }
                    }
                    if (!unpackGood)
                    {
                        Logging.Default.Error("Unpacking patch failed. Patch Installation aborted.");
                        errorFiles.Add(localPatchFile);
                        // The loop stops at the first unpack failure, leaving later patches
                        // unprocessed; the method then returns null.
                        break;
                    }
                    // The patch is added before its integrity check. When the check fails, it is
                    // also added to errorFiles, so the method still returns null.
                    availablePatches.Add(patch);
                    // Saves the zip's MD5 into its hash file, which the hash check on the next run
                    // compares against.
                    File.WriteAllText(HashCheck.GetHashFileForCheck(localPatchFile), HashCheck.GetMd5FromFile(localPatchFile));
                    if (checker.CheckZipValid(localPatchFile, folder).ValidityResult == Integrity.ValidityResult.Invalid)
                    {
                        errorFiles.Add(localPatchFile);
                        Logging.Default.Error("Integrity check for patch " + checkFile + " failed.");
                        // Deleting both the folder and the zip makes the next run download the
                        // patch again; the loop carries on with the next patch.
                        if (Directory.Exists(checkFolder))
                            Directory.Delete(checkFolder, true);
                        if (File.Exists(localPatchFile))
                            File.Delete(localPatchFile);
                        Logging.Default.Error("Deleting " + checkFile);
                    }
                }
                else
                    errorFiles.Add(localPatchFile);
            }
            // The final message counts list entries, not successful patches, and picks the
            // singular or plural text by that count.
            SetPatchInfoProgress(patchFiles);
            if (errorFiles.Count > 0)
            {
                Logging.Default.Error("Missing or corrupted patch files: " + string.Join(", ", errorFiles));
                return null;
            }
            return availablePatches;
        }

        private static void CheckIfPatchChanged(string checkFile, string webAddress, string checkFolder)
        {
            // Deletes the cached zip and its unpacked folder when the local hash differs from the
            // one at the web address; otherwise nothing changes.
            if (!HashCheck.LocalHashMatchesWebHash(checkFile,webAddress))
            {
                if (Directory.Exists(checkFolder))
                    Directory.Delete(checkFolder, true);
                if (File.Exists(checkFile))
                    File.Delete(checkFile);
                Logging.Default.Error("Patch changed, deleting old patch and hash.");
            }
        }

        private static void SetPatchInfoProgress(List<string> patchFiles)
        {
            var resourceString = Resources.PatchesPreparedForInstallationSingle;
            if (patchFiles.Count > 1)
                resourceString = Resources.PatchesPreparedForInstallationMulti;
            OnPatchProgress?.Invoke(null, new PatchProgressEventargs(patchFiles.Count, patchFiles.Count, string.Format(resourceString, patchFiles.Count)));
        }

        /// <summary>
        /// Flattens every patch's file list in patch order. The same relative file from several
        /// patches is kept each time, and CheckInstalledPatches relies on that order.
        /// </summary>
        private static List<PatchFile> GetAvailablePatchFiles(List<Patch> patches)
        {
            var patchFilesAvailable = new List<PatchFile>();
            patches.ForEach(c =>
            {
                patchFilesAvailable.AddRange(c.Filelist());
            });
            return patchFilesAvailable;
        }

        /// <summary>
        /// Reads the list of installed patch files from file <code>patchListInstallationName</code> and determines
        /// if the specified files have already been installed before.
        /// </summary>
        /// <param name="releaseName">The name of the release for which the patch should be installed.</param>
        /// <param name="patchFilesAvailable">The files in the patch.</param>
        /// <param name="patchListInstallation">The file that contains a list of all installed patch files.</param>
        private static List<PatchFile> CheckInstalledPatches(string releaseName, IEnumerable<PatchFile> patchFilesAvailable, string patchListInstallation)
        {
            // Returns a list in every case, which is empty when everything is installed.
            var missingPatchFiles = new List<PatchFile>();
            var patchFilesInstalled = new string[0];
            // Without a list file, every eligible file counts as missing.
            if (File.Exists(patchListInstallation))
                patchFilesInstalled = File.ReadAllLines(patchListInstallation);

            var patchFiles = patchFilesAvailable.ToList();
            for (var index = 0; index < patchFiles.Count; index++)
            {
                var pa = patchFiles[index];
                // Files with the extension .z, null names and names starting with an underscore
                // are never reported missing.
                if (Path.GetExtension(pa.Patchfile) == ".z")
                    continue;

                if (pa.Patchfile == null)
                    continue;

                if (pa.Patchfile.StartsWith("_"))
                    continue;

                // A file counts as installed when any line of the list contains its
                // GetDirAndFileName string; the match is a case-sensitive substring test.
                var installed = patchFilesInstalled.Any(pi => pi.Contains(pa.GetDirAndFileName()));
                var indexNext = index + 1;
                var hasNext = index < patchFiles.Count - 1;
                if (!installed)
                {
                    missingPatchFiles.Add(pa);
                    continue;
                }
                // Outside internal status, a file found in the list is taken as installed without
                // checking the target.
                if (!Settings.GetInternalStatus())
                    continue;

                //Patches have to be rechecked for the internal release, because of the internal / extern x86 redirection issue
                if (!hasNext)
                {
                    // The x86 flag passed on is whether the relative path contains "x86\".
                    if (!pa.SourceAndTargetFileMatching(pa.Patchfile.Contains(@"x86\")))
                        missingPatchFiles.Add(pa);
                    continue;
                }
                // If a later patch ships the same file (compared ignoring case), this earlier
                // entry is skipped. Example: with a.dll in patches 2 and 5, only the entry from
                // patch 5 is compared with the target.
                if (patchFiles
                    .GetRange(indexNext, patchFiles.Count - indexNext)
                    .Where(c => c.Patchfile.ToLower() == pa.Patchfile.ToLower()).ToList().Any())
                    continue;
                if (!pa.SourceAndTargetFileMatching(pa.Patchfile.Contains(@"x86\")))
                    missingPatchFiles.Add(pa);
            }

            // Logs either the all-installed text or the count of missing files.
            var result = Resources.AllPatchesInstalled;
            if (missingPatchFiles.Count > 0)
                result = string.Format(Resources.SomeFilesHasToBeInstalled, missingPatchFiles.Count);
            Logging.Default.Info(result);
            return missingPatchFiles;
        }

        /// <summary>
        /// This method checks if all files can be replaced. It moves the old files to the same location with the
        /// suffix "_replacedByPatch" and back, and copies the patch files next to them.
        /// </summary>
        public static bool CheckWriteAccessForPatches(string releaseName, List<PatchFile> missingPatchFiles, string installationFolder, string patchFolder)
        {
            var index = 0;
            IEnumerable<string> sideInstallationDirs = new List<string>();
            // Side-installation mapping applies only when the release has one and the lookup
            // succeeds; otherwise the list stays empty and no path is rewritten.
            var sideInst = Zennelia.SideInstallation.HasSideInstallation(releaseName) && Zennelia.SideInstallation.GetSideInstallationsForReleaseName(releaseName, out sideInstallationDirs);


            foreach (var patch in missingPatchFiles)
            {
                index++;
                OnPatchProgress?.Invoke(null, new PatchProgressEventargs(index, missingPatchFiles.Count, Resources.Copy + patch.Patchfile));
                var uninstalledFile = Path.Combine(installationFolder, patch.Patchfile);
                // Example: with release "R1" and first side folder "S1", "C:\R1\x86\a.dll" becomes
                // "C:\S1\a.dll". Replace changes every occurrence of the release name, and only
                // the first side folder is used.
                if (sideInst && uninstalledFile.Contains(@"x86\"))
                {
                    uninstalledFile = uninstalledFile.Replace("x86\\", "");
                    uninstalledFile = uninstalledFile.Replace(releaseName, sideInstallationDirs.First());
                }

                // Source of the new file in the cache: patch folder plus the patch's folder and
                // file name.
                var patchFile = Path.Combine(patchFolder, patch.GetDirAndFileName());
                var checkFile = uninstalledFile + "_replacedByPatch";
                // The staged copy is the target name plus "_" plus the patch folder name, for
                // example "a.dll_Patch3"; the copy step expects exactly this name.
                var patchedFile = uninstalledFile + "_" + patch.PatchFolder;
                try
                {
                    if (File.Exists(uninstalledFile))
                    {
                        if (File.Exists(checkFile))
                            File.Delete(checkFile);
                        // Moving the target away and back proves it can be replaced. Each move is
                        // retried for up to 10 seconds, and failure of either move counts as no
                        // write access.
                        if (!MoveFileTillWriteable(uninstalledFile, checkFile) || !MoveFileTillWriteable(checkFile, uninstalledFile)) 
                            throw new IOException("No write access");
                    }

                    // A staged copy left over from an earlier run is removed first because
                    // File.Copy without overwrite throws when the target exists.
                    if (File.Exists(patchedFile))
                        File.Delete(patchedFile);
                    var directory = Path.GetDirectoryName(patchedFile);
                    // Creates the folder for files that are new to the installation.
                    if (directory != null && !Directory.Exists(directory))
                        Directory.CreateDirectory(directory);
                    File.Copy(patchFile, patchedFile);

                    var unins = uninstalledFile.Replace(installationFolder, "...");
                    var patchF = patchFile.Replace(patchFolder, "...");

                    Logging.Default.Info($"Replace checked {unins} ----> {patchF}");

                }
                catch (Exception ex)
                {
                    // The first failure stops the loop, and its message is stored as
                    // PatchesMessage; staged copies made so far remain on disk.
                    Logging.Default.Error(ex);
                    Functions.SetPatchResultToRegistry("PatchesMessage", ex.Message);
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// For each missing file, moves the original to "_replacedByPatch", moves the staged copy
        /// into place, then deletes the backup. The staged copies must already exist from
        /// CheckWriteAccessForPatches, run with the same list and installation folder.
        /// </summary>
        public static bool CopyPatchFilesToInstallation(string releaseName, List<PatchFile> missingPatchFiles,
            string installationFolder)
        {
            IEnumerable<string> sideInstallationDirs = new List<string>();
            var sideInst = Zennelia.SideInstallation.HasSideInstallation(releaseName) && Zennelia.SideInstallation.GetSideInstallationsForReleaseName(releaseName, out sideInstallationDirs);

            var index = 0;
            foreach (var patch in missingPatchFiles)
            {
                index++;
                OnPatchProgress?.Invoke(null, new PatchProgressEventargs(index, missingPatchFiles.Count, Resources.Install + patch.Patchfile));


                //Analyse /check target

                var uninstalledFile = Path.Combine(installationFolder, patch.Patchfile);

                // Uses the same side-installation mapping as the write check, so the staged name
                // computed here matches the one created there.
                if (sideInst && uninstalledFile.Contains(@"x86\"))
                {
                    uninstalledFile = uninstalledFile.Replace("x86\\", "");
                    uninstalledFile = uninstalledFile.Replace(releaseName, sideInstallationDirs.First());
                }
                //Process Patches
                var checkFile = uninstalledFile + "_replacedByPatch";
                var patchedFile = uninstalledFile + "_" + patch.PatchFolder;
                try
                {
                    // False when there is no original (a new file) or the move timed out.
                    var movedAside = File.Exists(uninstalledFile) && MoveFileTillWriteable(uninstalledFile, checkFile);
                    
                    // If the staged copy cannot be moved in, the backup is moved back when one was
                    // made, and the method stops with false.
                    if (!MoveFileTillWriteable(patchedFile, uninstalledFile))
                    {
                        // The original goes back into place
                        if (movedAside)
                            MoveFileTillWriteable(checkFile, uninstalledFile);
                        return false;
                    }

                    // A failure to delete the backup is only logged as a warning; the new file is
                    // already in place.
                    if (File.Exists(checkFile))
                    {
                        try
                        {
                            File.Delete(checkFile);
                        }
                        catch (Exception ex)
                        {
                            Logging.Default.Warning("CopyPatchFilesToInstallation: " + ex.ToString());
                        }
                    }
                    
                    var unins = uninstalledFile.Replace(installationFolder, "...");
                    var patched = patchedFile.Replace(installationFolder, "...");
                    Logging.Default.Info($"Replace done {patched} ----> {unins}");
                }
                catch (Exception ex)
                {
                    // Any other exception stops the loop with false and stores its message as
                    // PatchesMessage.
                    Logging.Default.Error("Installation: " + ex.Message);
                    Functions.SetPatchResultToRegistry("PatchesMessage", ex.Message);
                    return false;
                }
            }
            return true;
        }

		/// <summary>
		/// Moves the given file till it gets writeable or max time is reached
		/// </summary>
		/// <param name="source">File to be replaced</param>
		/// <param name="target">Target file</param>
		/// <param name="maxTimeToWaitSeconds">Max time to wait before abortion</param>
		/// <returns>True if moved, False if not</returns>
		private static bool MoveFileTillWriteable(string source, string target, int maxTimeToWaitSeconds = 10)
		{
			// Retries File.Move about once a second until it succeeds or the elapsed time exceeds
			// the limit. With the default of 10 seconds that allows roughly ten to eleven
			// attempts.
			var finished=false;
			// Environment.TickCount counts milliseconds, so the limit is compared as seconds times
			// 1000.
			var startTime = System.Environment.TickCount;

			do
			{
				try
				{
					File.Move(source, target);

					finished = true;
				}
				catch (Exception)
				{
					Logging.Default.Warning($"Moving file {source} to {target} failed. Try again in 1 second.");
					Thread.Sleep(1000);
				}

				// The elapsed time is checked after every attempt, including the attempt that
				// succeeded.
				if (System.Environment.TickCount - startTime > maxTimeToWaitSeconds * 1000)
				{
					Logging.Default.Error($"Moving file failed after {maxTimeToWaitSeconds} seconds.");
					return false;
				}
			} while (!finished);

			return true;
		}


        #endregion

        /// <summary>
        /// Builds an HTML page from every _info.txt under the release's cache folder and shows it.
        /// Returns InstallPatchesByUser only when the dialog closes with OK, and NothingToDo
        /// otherwise.
        /// </summary>
        public static PatchInstallStatus ShowAvailable(IWin32Window owner, string releaseName, bool askForInstallation = true)
        {
             // A null or empty release name falls back to the installed release.
             if (string.IsNullOrEmpty(releaseName))
            {
                releaseName = Release.GetInstalledReleaseName();
            }

            var hauptverzeichnis = Path.Combine(Directories.GetZenneliaCachePath(), releaseName);
            if (!Directory.Exists(hauptverzeichnis))
            {
                MessageBox.Show(Resources.NoPatchesFound);
                return PatchInstallStatus.NothingToDo;
            }

            var infoFiles = Directory.GetFiles(hauptverzeichnis, "_info.txt", SearchOption.AllDirectories).ToList();
            if (infoFiles.Count == 0)
            {
                MessageBox.Show(Resources.NoPatchInformationFound);
                return PatchInstallStatus.NothingToDo;
            }

            // The English info texts are used unless both the shell language and the admin
            // language are German.
            if (Functions.GetZenneliaCuSettingsInt("LanguageShell", 0) != Constants.LcidGerman || 
                Functions.GetZenneliaCuSettingsInt("LanguageAdmin", 0) != Constants.LcidGerman)
            {
                infoFiles = GetPatchInfoEnglish(infoFiles);
            }
            
           
            // Removes any patch.html left in the temp folder.
            Files.DeleteFile(Path.Combine(Directories.GetTempPath(), @"patch.html"));
            var html = new Html("000000", "f10", "FFFFFF");
            try
            {
                // Any exception from the comparison is swallowed, and the files are shown in
                // whatever order the list then has.
                infoFiles.Sort(FileListComparerDesc);
            }
            catch 
            {
                
                
            }
            foreach (var infoFile in infoFiles)
            {
                var verzeichnis = Path.GetDirectoryName(infoFile);
                if (string.IsNullOrEmpty(verzeichnis))
                    continue;

                // The heading is the info file's folder name, for example "Patch3" for
                // "...\Patch3\_info.txt".
                var subNummer = verzeichnis.Substring(verzeichnis.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
                html.InsertText($"<b>{subNummer}</b>", "f12", "");
                html.InsertText("</br>", null, "");

                var lines = File.ReadAllLines(infoFile);

                foreach (var line in lines)
                {
                    // Empty lines become HTML line breaks; other lines are inserted as they are.
                    if (line.Length == 0)
                        html.InsertText("</br>", null, "");
                    else
                        html.InsertText(line, null, "");
                }

                html.InsertLine();
            }
            
            // The dialog is sized to a third of the working area's width and half its height.
            var dlg = new ShowHtml(askForInstallation) {webInfotext = html.HtmlString, Text = Resources.PatchInfo, Width = (Screen.PrimaryScreen.WorkingArea.Width/3),Height=(Screen.PrimaryScreen.WorkingArea.Height / 2)};
            // The dialog is placed one dialog width from the left and a tenth of its own height
            // from the top.
            dlg.Left = dlg.Width;
            dlg.Top = dlg.Height/10;
            if (dlg.ShowDialog(owner) == DialogResult.OK)
                return PatchInstallStatus.InstallPatchesByUser;
            return PatchInstallStatus.NothingToDo;
        }

        /// <summary>
        /// Sorts in descending ordinal order of the folder name, or of the full path when the file
        /// name contains "patch". Example: folder "P2" sorts before "P10" because '2' is greater
        /// than '1' in ordinal order. An empty file name sorts last.
        /// </summary>
        private static int FileListComparerDesc(string f1, string f2)
        {
            var f1Dir = Path.GetDirectoryName(f1);
            var f2Dir = Path.GetDirectoryName(f2);
            var f1FileName = Path.GetFileName(f1);
            var f2FileName = Path.GetFileName(f2);

            if (string.IsNullOrEmpty(f1FileName))
                return 1;

            if (string.IsNullOrEmpty(f2FileName))
                return -1;

            if (f1FileName.ToLowerInvariant().Contains("patch"))
                f1Dir = f1;

            if (f2FileName.ToLowerInvariant().Contains("patch"))
                f2Dir = f2;

            if (string.IsNullOrEmpty(f1))
                return 1;

            if (string.IsNullOrEmpty(f2))
                return -1;

            return -string.CompareOrdinal(f1Dir, f2Dir);
        }
        /// <summary>
        /// For each info file, takes the English text "_&lt;folder&gt;_info_ENG.txt" from the same
        /// folder of the installed release's cache. It downloads that file when it is absent and
        /// keeps the original file when it still cannot be found.
        /// </summary>
        private static List<string> GetPatchInfoEnglish(List<string> fileList)
        {
            var result = new List<string>();
            foreach (var fileName in fileList)
            {
                var pathFile = Path.GetDirectoryName(fileName);
                var subPath = Path.GetFileName(pathFile);
                pathFile = "_" + subPath + "_info_ENG.txt";
                // The path is built from the installed release name, not from the release name
                // passed to ShowAvailable.
                var pathFileName = Path.Combine(Directories.GetZenneliaCachePath(),Release.GetInstalledReleaseName() , subPath, pathFile);
                if (!File.Exists(pathFileName))
                {
                    var infoFile = Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), Release.GetInstalledReleaseName(),pathFile);
                    DownloadFunctions.FileDownload(infoFile, pathFileName);
                }
                
                var file = fileName;
                if (File.Exists(pathFileName))
                {
                    file = pathFileName;
                }
                result.Add(file);
            }
            return result;
        }

        #region Events

        /// <summary>
        /// Raised once per check or installation, by the completion helper or by a rejected
        /// ExecuteInstallation; the sender is always null.
        /// </summary>
        public static event EventHandler<PatchCompletedEventArgs> OnPatchCompleted;

        /// <summary>
        /// Carries the current step, the total number of steps and a text; during preparation the
        /// step counts patch list entries, and during staging and copying it counts missing files.
        /// </summary>
        public static event EventHandler<PatchProgressEventargs> OnPatchProgress;

        #endregion
    }
}
