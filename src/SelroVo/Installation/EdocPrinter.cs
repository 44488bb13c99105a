/*
 * Installs, checks and changes a PDF printer and its driver package by starting external programs
 * and returning their exit codes. InstallEdocAndPdfPrinter can first run the printer config tool
 * with /c to decide what is needed. It then makes sure the driver zip is in the cache folder,
 * downloading it if needed, and unpacks it. Finally it runs the driver installer through cmd.exe
 * and then the printer reinstall, in that order. The other public methods each pass one switch to
 * the config tool through ExecuteFRILOPDFAction. The runtime component list is handed from
 * InstallEdocAndPdfPrinter to DownloadEdocAndExtract through a static field, so every call shares
 * it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SelroVo.Helper;
using SelroVo.IO;
using SelroVo.Models;
using SelroVo.Net;

namespace SelroVo.Installation
{
    public static class EdocPrinter
    {
        /// <summary>
        /// Overwritten, possibly with null, on every InstallEdocAndPdfPrinter call and read only by
        /// DownloadEdocAndExtract, where null means the installed release's own component list is
        /// used.
        /// </summary>
        private static RuntimeComponents _runtimeComponents;

        /// <summary>
        /// Reinstall PDF Printer. (Remove / Add)
        /// </summary>
        /// <returns>0 = OK, 1 = frilopdfconfig nott found, 3 = Start frilopdf failed</returns>
        public static int ReInstallPDFprinter()
        {
            // The /r switch removes and re-adds the printer; the result is the tool's exit code or
            // one of ExecuteFRILOPDFAction's own codes 1, 3 or 4.
            return ExecuteFRILOPDFAction("/r");
        }

        /// <summary>
        /// Installiert eDoc-Print und Drucker
        /// </summary>
        /// <param name="withCheck">Hiermit werden die Installationen geprüft und dementsprechend auch nur
        /// nötigenfalls durchgeführt. 
        /// muss der Drucker installiert oder de-installiert werden.
        /// Gleichzeitig wird geprüft, ob eDoc installiert werden
        /// muss oder nicht.
        /// Damit dann diese Funktion die nötige Installation
        /// ausführt.</param>
        /// <param name="runtimeComponents">Hier wird versucht die zusätzlichen Komponenten aus der Runtime_Versions.xml zu nehmen.
        /// Da die Bildung der Runtime am Server passiert, wird hierbereits eine neuere Datei zur Verfügung stehen als intern.
        /// Wenn keine Runtime Daten mit übergeben werden, wird einfach die Interne Runtime genommen,
        /// und danach versucht die Komponente herunterzuladen.</param>
        /// <returns></returns>
        public static int InstallEdocAndPdfPrinter(bool withCheck = false, RuntimeComponents runtimeComponents = null)
        {
            // Stored before any early return, so even a run that stops at the check step replaces
            // the value left by an earlier call.
            _runtimeComponents = runtimeComponents;

            Logging.Default.Info("InstallEdocAndPdfPrinter");

            // This path only points to a real file after DownloadEdocAndExtract has unpacked the
            // zip into the same cache folder.
            var installEdocCommand = System.IO.Path.Combine(Directories.GetZenneliaCachePath(), "eDocPrintPro.exe");
            var frilopdfconfig = Helper.Common.GetZenneliaPDFPrinterConfigPath();

            // Return codes: 0 when done or nothing was needed, 1 when no config tool path was
            // found, 3 when the download failed, 4 when the check step threw, 5 when an install
            // step threw, and otherwise the exit code of the installer or the printer tool.
            if (string.IsNullOrEmpty(frilopdfconfig))
            {
                Logging.Default.Error("frilopdfconfig not found.");
                return 1; // Error: frilopdfconfig not found.
            }

            // Without a check both steps always run; with a check both start false and only the
            // check's exit code can switch them on.
            bool installEdoc = !withCheck;
            bool installPrinter = !withCheck;

            if (withCheck)
            {
                var tempInfo = new ProcessStartInfo(frilopdfconfig)
                {
                    Arguments = "/c"
                };

                try
                {
                    Logging.Default.Info("Check Zennelia PDF");
                    using var checkProcess = System.Diagnostics.Process.Start(tempInfo);
                    checkProcess.WaitForExit();

                    if (checkProcess.HasExited)
                    {
                        // The check's exit code picks the work: 0 ends here with nothing
                        // installed, 1 sets only the printer step, and any other value (for
                        // example 2) sets both steps.
                        switch (checkProcess.ExitCode)
                        {
                            case 0:
                                Logging.Default.Info("OK");
                                return 0; // OK. Anything is already installed. No more action necessary.
                            case 1:
                                Logging.Default.Info(" installPrinter = true");
                                installPrinter = true; // Printer muss installiert werden
                                break;
                            default:
                                Logging.Default.Info(" installEdoc = true");
                                Logging.Default.Info(" installPrinter = true");
                                installEdoc = true; // Edoc muss installiert werden
                                installPrinter = true; // Printer muss installiert werden
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.Default.Error(e.ToString());
                    System.Diagnostics.Debug.WriteLine(e);
                    // An exception here, such as a failure to start the config tool, returns 4
                    // before anything is downloaded.
                    return 4;
                }
            }


            string install = "";
            string installPdfPrinter = "";
            if (installEdoc)
            {
                // The quotes keep a path with spaces in one piece when cmd.exe parses the line;
                // the switches after it are passed to the installer unchanged.
                install = install + "\"" + installEdocCommand + "\" " + "/exenoui /qn /promptrestart";
            }
            if (installPrinter)
            {
                installPdfPrinter = "\"" + frilopdfconfig + "\" " + "/r";

            }

            // When no step is set, the method returns 0 before any download is tried.
            if (!installPrinter && !installEdoc)
            {
                return 0;
            }

            // The zip is fetched and unpacked even when only the printer step runs, because
            // DownloadEdocAndExtract does not know which steps are needed; an exception it throws
            // is not caught here.
            if (!DownloadEdocAndExtract())
            {
                Logging.Default.Error("Could not download EdocPrinter.zip");
                return 3;
            }


            // Call
            try
            {
                // Install Edoc
                if (!string.IsNullOrEmpty(install))
                {
                    // The command line is run through cmd.exe /C with shell execute and a hidden
                    // window, so cmd.exe parses the quoted path.
                    ProcessStartInfo tempInfo = new ProcessStartInfo("cmd.exe");
                    tempInfo.Arguments = "/C " + install;
                    tempInfo.CreateNoWindow = true;
                    tempInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    tempInfo.UseShellExecute = true;

                    Logging.Default.Info("installEdoc: " + install);
                    using var installProcess = System.Diagnostics.Process.Start(tempInfo);
                    installProcess.WaitForExit();

                    // A non-zero installer exit code becomes the method's result, and the printer
                    // step is skipped.
                    if (installProcess.HasExited && installProcess.ExitCode != 0)
                    {
                        return installProcess.ExitCode;
                    }

                    Logging.Default.Info("installEdoc: OK");
                }

                // This fixed 3-second pause comes before the printer step and also runs when no
                // installer was started.
                Thread.Sleep(3000);
                // Install PDF Printer
                if (!string.IsNullOrEmpty(installPdfPrinter))
                {
                    ProcessStartInfo tempInfo = new ProcessStartInfo("cmd.exe");
                    tempInfo.Arguments = "/C " + installPdfPrinter;
                    tempInfo.CreateNoWindow = true;
                    tempInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    tempInfo.UseShellExecute = true;

                    Logging.Default.Info("installPrinter: " + installPdfPrinter);
                    using var installPdfProcess = System.Diagnostics.Process.Start(tempInfo);
                    installPdfProcess.WaitForExit();

                    Logging.Default.Info("installPrinter: " + (installPdfProcess.ExitCode == 0 ? "OK" : "FAILED"));
                    // When the printer step runs, its exit code is always the result, so the final
                    // return 0 is reached only when no printer step was set.
                    return installPdfProcess.ExitCode;
                }
            }
            catch (Exception e)
            {
                Logging.Default.Error(e.ToString());
                System.Diagnostics.Debug.WriteLine(e);
                // An exception from either the installer step or the printer step returns 5.
                return 5;
            }

            return 0;
        }

        /// <summary>
        /// Downloads the EdocPrinter.zip and extracts it to the specified direcotry.
        /// </summary>
        private static bool DownloadEdocAndExtract()
        {
            // Returns true once the cached zip exists and has been unpacked beside it; it returns
            // false only when the zip is still missing after a download attempt.
            Logging.Default.Info("DownloadEdocAndExtract");
            Logging.Default.Info("_runtimeComponents == null: " + (_runtimeComponents == null));

            // Without a stored list, a component list is built from the installed release's name
            // and folder.
            var runtimes = _runtimeComponents ??
                           new RuntimeComponents(Release.GetInstalledReleaseName(), Directories.GetInstalledReleaseFolder());

            // Takes the first component whose InstallObject contains the installer's base name,
            // ignoring case, and uses that InstallObject as the zip name; otherwise the fixed
            // default name is used.
            var rtComponent = runtimes.GetComponentList().FirstOrDefault(c => c.InstallObject.ToLower().Contains("eDocPrintPro".ToLower()));

            string edocFilename = "eDocPrintPro.zip";
            if (rtComponent != null)
            {
                edocFilename = rtComponent.InstallObject;
            }


            string filenameCache;
            filenameCache = System.IO.Path.Combine(Directories.GetZenneliaCachePath(), edocFilename);

            // Einfache Überprüfung ob Datei vorhanden. Ansonsten herunterladen
            if (!File.Exists(filenameCache))
            {
                string subDirectory = Helper.Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None, false), "ZenneliaAddon");

                string edocUrl = Helper.Common.WebAddressCombine(subDirectory, edocFilename);
                // The download's outcome is not checked here; the File.Exists test below decides
                // the result.
                DownloadFunctions.FileDownload(edocUrl, filenameCache, true, true, null, null);
            }

            if (File.Exists(filenameCache))
            {
                // The zip is unpacked into the cache folder itself, which is where
                // InstallEdocAndPdfPrinter expects the installer executable.
                var zip = new ZipFile(filenameCache, false);
                var unzipFolder = System.IO.Path.GetDirectoryName(filenameCache);
                zip.Unzip(unzipFolder);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fügt Drucker hinzu
        /// </summary>
        /// <returns></returns>
        public static int AddPDFprinter()
        {
            // The /a switch asks the config tool to add the printer; the result is the tool's exit
            // code or 1, 3 or 4 from ExecuteFRILOPDFAction.
            return ExecuteFRILOPDFAction("/a");
        }

        /// <summary>
        /// Entfernt Drucker
        /// </summary>
        /// <returns></returns>
        public static int RemovePDFprinter()
        {
            // The /d switch asks the config tool to remove the printer; the return codes are the
            // same as for AddPDFprinter.
            return ExecuteFRILOPDFAction("/d");
        }

        /// <summary>
        /// Überprüft, ob Drucker vorhanden ist.
        /// </summary>
        /// <returns>0 = OK, 1 = frilopdfconfig nott found, 2 = Needs to be installed</returns>
        public static int CheckPDFprinter()
        {
            Logging.Default.Info("CheckPDFprinter");
            // An exit code of 1 from the tool and a missing tool path both return 1, so a caller
            // cannot tell these two cases apart.
            return ExecuteFRILOPDFAction("/c");
        }

        /// <summary>
        /// Führt einen Parameter für FRILOPDF.EXE aus
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>0 = OK, 1 = frilopdfconfig nott found, 3 = Start fril0pdf failed</returns>
        private static int ExecuteFRILOPDFAction(string parameter)
        {
            // The tool path is looked up again on every call, so a path that changes between calls
            // is picked up.
            string frilopdfconfig = Helper.Common.GetZenneliaPDFPrinterConfigPath();

            Logging.Default.Info("frilopdfconfig: " + frilopdfconfig);
            if (string.IsNullOrEmpty(frilopdfconfig))
            {
                Logging.Default.Info("1");
                return 1;
            }

            // The tool is started directly with default ProcessStartInfo settings, and the switch
            // is its only argument.
            var reinstallSettings = new ProcessStartInfo(frilopdfconfig)
            {
                Arguments = parameter
            };

            try
            {
                using var reinstallProcess = System.Diagnostics.Process.Start(reinstallSettings);

                Logging.Default.Info("WaitForExit");
                // Process.Start can return null without throwing; that case skips the wait and
                // falls through to code 4.
                if (reinstallProcess != null)
                {
                    reinstallProcess.WaitForExit();

                    if (reinstallProcess.HasExited)
                    {
                        Logging.Default.Info("reinstallProcess.ExitCode: " + reinstallProcess.ExitCode);
                        return reinstallProcess.ExitCode;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from starting or waiting on the tool returns 3.
                Logging.Default.Info("3");
                System.Diagnostics.Debug.WriteLine(e);
                return 3;
            }

            // After WaitForExit, HasExited is true, so code 4 is returned only when Process.Start
            // gave null.
            Logging.Default.Info("Needs to be installed");
            return 4;
        }
    }
}
