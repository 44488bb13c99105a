/*
 * Runs the admin program with one switch per call through the Machine fixture, then checks the
 * exit code, registry values, files, the recorded command lines in StubCalls and the progress
 * file. The exit codes seen are 0 for success, 1 for a failed step, 2 for a wrong call or a
 * cancelled dialog, and 3 for the PDF printer switches. The dialog tests start the program on a
 * task and drive its window with xdotool. ReleaseInstallationTests runs the whole next-release
 * installation in this process instead, starting from an emptied Mono registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using SelroVo;
using SelroVo.Admin;
using SelroVo.Dialogs;
using SelroVo.Installation;
using SelroVo.Models;
using Xunit;

// The in-process test uses the test host's own registry; the admin programs run one after another (2 cores, Xvfb).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdminProgram.Tests
{
    /// <summary>
    /// ZenneliaSoftware.exe started with a switch: what it changed on the machine and its exit code.
    /// </summary>
    public class AdminProgramTests
    {
        /// <summary>
        /// Taken from Machine so the switches name the same release that the fixture's prepared
        /// folders and downloads use.
        /// </summary>
        private const string Release = Machine.Release;
        private const string NemGroup = @"Software\Dormebex Engineering Group\Zennelia";

        /// <summary>
        /// Returns one "Type Result" string per InstallAction in document order, such as
        /// "DownloadRelease Failed". The explicit string cast gives a null error when ErrorMessage
        /// is absent.
        /// </summary>
        private static List<string> Progress(Machine m, out string error)
        {
            var doc = XDocument.Load(Path.Combine(m.Tmp, InstallationMonitor.ProgressFileName));
            error = (string)doc.Root.Element("ErrorMessage");
            return doc.Descendants("InstallAction").Select(a => (string)a.Element("Type") + " " + (string)a.Element("Result")).ToList();
        }

        /// <summary>
        /// The returned string is what the tests pass as the argument after -actionlist.
        /// </summary>
        private static string SaveActionlist(params InstallAction[] actions)
        {
            return Commands.SaveActionlistForAdmin(actions.ToList());
        }

        [Fact]
        public void HklmAndActionlist_WriteTheMachineValue_MalformedDataFails()
        {
            using (var m = new Machine())
            {
                // The -hklm argument is the key, then the value name between percent signs, then
                // the data, all in one string.
                Assert.Equal(0, m.Run("-hklm", Machine.Directories + "%BasePath%" + Path.Combine(m.Work, "Layouts")));
                Assert.Equal(Path.Combine(m.Work, "Layouts"), m.GetLm(Machine.Directories, "BasePath"));

                var newRoot = Path.Combine(m.Root, "new root");
                var list = SaveActionlist(new InstallAction(Machine.Directories + "%RootPath%" + newRoot, ActionType.SetHklm, true, true));
                Assert.Equal(0, m.Run("-actionlist", list));
                Assert.Equal(newRoot, m.GetLm(Machine.Directories, "RootPath"));

                // Without the %name% separators the argument is rejected with 1, and the value
                // written by the action list stays.
                Assert.Equal(1, m.Run("-hklm", "RootPath without key"));
                Assert.Equal(newRoot, m.GetLm(Machine.Directories, "RootPath"));
            }
        }

        [Fact]
        public void Register_SideRelease_Uninstall()
        {
            using (var m = new Machine())
            {
                var folder = m.PrepareReleaseFolder(Release, "a.dll");
                // The leading newline makes missing.dll its own entry, which has no file in the
                // release folder.
                File.AppendAllText(Path.Combine(folder, "DLLRegister.txt"), "\nmissing.dll");
                Assert.Equal(0, m.Run("-release", Release, "-register", "-autoexec"));
                Assert.Equal(folder, m.GetLm(Machine.Directories, "current"));
                Assert.Equal(folder, m.GetLm(Machine.Directories, "ExePath"));
                Assert.Equal(Release, m.GetLm(NemGroup, "ZenneliaReleaseWithPatch"));
                Assert.Contains("regsvr32.exe /s " + Path.Combine(folder, "a.dll"), m.StubCalls);
                // the file that could not be registered is counted
                Assert.Equal("1", m.GetLm(Machine.Vendor + @"\Management", "RegisterFailed"));

                // A side release is registered from its own folder but does not take over the
                // "current" value.
                var side = m.PrepareReleaseFolder(Release + "-Beta", "b.dll");
                Assert.Equal(0, m.Run("-release", Release + "-Beta", "-folder", side, "-registersiderelease", "-autoexec"));
                Assert.Contains("regsvr32.exe /s " + Path.Combine(side, "b.dll"), m.StubCalls);
                Assert.Equal(folder, m.GetLm(Machine.Directories, "current"));

                // An unknown release fails and leaves the current release untouched.
                Assert.Equal(1, m.Run("-release", "R-1999-1", "-register", "-autoexec"));
                Assert.Equal(folder, m.GetLm(Machine.Directories, "current"));

                // Uninstalling deletes the folder and the "current" value and unregisters the DLLs
                // with /u.
                Assert.Equal(0, m.Run("-release", Release, "-uninstall"));
                Assert.False(Directory.Exists(folder));
                Assert.Null(m.GetLm(Machine.Directories, "current"));
                Assert.Contains("regsvr32.exe /u /s " + Path.Combine(folder, "a.dll"), m.StubCalls);

                // This also reaches the side release, whose b.dll is unregistered as well.
                Assert.Equal(0, m.Run("-uninstallfrilo"));
                Assert.Null(m.GetLm(Machine.Directories, "InstallPath"));
                Assert.Contains("regsvr32.exe /u /s " + Path.Combine(side, "b.dll"), m.StubCalls);
            }
        }

        [Fact]
        public void CopyRegisterPatch_InstallTheUnpackedReleaseAndItsPatch()
        {
            using (var m = new Machine())
            {
                m.PrepareDownload();
                var unpacked = Path.Combine(m.Cache, "Install_Download_NEU", Release);
                // Places the unpacked release where -copy takes it from.
                ZipFile.ExtractToDirectory(Path.Combine(m.Download, Release + ".z"), unpacked);

                Assert.Equal(0, m.Run("-release", Release, "-copy", "-autoexec"));
                Assert.True(File.Exists(Path.Combine(m.ReleaseFolder, "Label.ID")));
                // After copying, the unpacked source in the cache is removed.
                Assert.False(Directory.Exists(unpacked));

                Assert.Equal(0, m.Run("-release", Release, "-register", "-autoexec"));
                Assert.Equal(0, m.Run("-release", Release, "-patch", "-autoexec"));
                // The text comes from Patch01, and the registry value gets its " [P01]" suffix.
                Assert.Equal("patched 1", File.ReadAllText(Path.Combine(m.ReleaseFolder, "Zennelia.txt")));
                Assert.Equal(Release + " [P01]", m.GetLm(NemGroup, "ZenneliaReleaseWithPatch"));

                // a listed patch that is missing fails the installation
                File.AppendAllText(Path.Combine(m.Download, Release, "Patchlist2_z.txt"), Release + "/Patch02.zip\n");
                Assert.Equal(1, m.Run("-release", Release, "-patch", "-autoexec"));

                // patches go only into the active release
                Assert.Equal(1, m.Run("-release", "R-2023-1", "-patch", "-autoexec"));
            }
        }

        [Fact]
        public void Patch_OlderUnpackedPatchInTheCacheWithoutItsCheckHash_IsReplacedByTheDownloadedOne()
        {
            using (var m = new Machine())
            {
                m.PrepareDownload();
                var patch = Path.Combine(m.Download, Release, "Patch01.zip");
                // Puts the MD5 of the downloaded Patch01 beside it, so only the cached copy lacks
                // a check hash.
                File.WriteAllText(patch + ".hash", SelroVo.Helper.HashCheck.GetMd5FromFile(patch));
                // an older Patch01 unpacked in the cache, without the check hash that a preparation here leaves
                Machine.Zip(Path.Combine(m.Cache, Release, "Patch01.zip"), ("Zennelia.txt", "patched 0"));
                Directory.CreateDirectory(Path.Combine(m.Cache, Release, "Patch01"));
                File.WriteAllText(Path.Combine(m.Cache, Release, "Patch01", "Zennelia.txt"), "patched 0");
                // Sets an active release, since -patch installs only into the release in
                // "current".
                m.SetLm(Machine.Directories, "current", m.PrepareReleaseFolder(Release, "a.dll"));

                Assert.Equal(0, m.Run("-release", Release, "-patch", "-autoexec"));
                // "patched 1" proves the downloaded patch replaced the cached "patched 0" one.
                Assert.Equal("patched 1", File.ReadAllText(Path.Combine(m.ReleaseFolder, "Zennelia.txt")));
            }
        }

        [Fact]
        public void FailingStep_IsReported_PreviousProgressContinues()
        {
            using (var m = new Machine())
            {
                // Nothing has been downloaded yet, so the first step must fail.
                var list = SaveActionlist(new InstallAction(Release, ActionType.DownloadRelease, true, true),
                    new InstallAction(Release, ActionType.UnpackRelease, true, true));
                Assert.Equal(1, m.Run("-release", Release, "-actionlist", list));
                // After the failed step, the step that follows is marked Canceled and not run.
                Assert.Equal(new[] { "DownloadRelease Failed", "UnpackRelease Canceled" }, Progress(m, out var error));
                Assert.StartsWith("Release herunterladen: " + Release + ": Download fehlgeschlagen", error);
                Assert.Contains("InstallationMonitor: " + error, m.Protocol);

                m.PrepareDownload();
                // Once the download exists, rerunning from the saved progress completes both
                // steps.
                Assert.Equal(0, m.Run("-readpreviousinstallationprogress", "-autoexec"));
                Assert.Equal(new[] { "DownloadRelease Ok", "UnpackRelease Ok" }, Progress(m, out _));
                Assert.True(File.Exists(Path.Combine(m.Cache, "Install_Download_NEU", Release, "de", "strings.txt")));
            }
        }

        [Fact]
        public void PdfPrinterSwitches_EndWithTheirCode()
        {
            using (var m = new Machine())
            {
                // FL.PdfPrinterConfig beside the admin program: the driver cannot be created here (InstallationInvalid)
                Assert.Equal(3, m.Run("-checkfrilopdf"));
                // eDocPrintPro: its installation archive is not in the download folder
                Assert.Equal(3, m.Run("-edocinit"));
                Assert.Contains("Could not download EdocPrinter.zip", m.Protocol);
            }
        }

        [Fact]
        public void SyncServiceAndDc_InstallThroughMsiexec()
        {
            using (var m = new Machine())
            {
                Directory.CreateDirectory(Path.Combine(m.Download, "ZenneliaAddon"));
                File.WriteAllText(Path.Combine(m.Download, "ZenneliaAddon", "ZenneliaSyncService.msi"), "msi");
                Assert.Equal(0, m.Run("-syncservice", "ZenneliaSyncService.msi"));
                // The package is found under Download/ZenneliaAddon but installed from its path in
                // the cache.
                Assert.Contains("msiexec.exe /qn /i " + Path.Combine(m.Cache, "ZenneliaSyncService.msi"), m.StubCalls);
                Assert.Equal(1, m.Run("-syncservice", "Missing.msi"));

                // The DC package is put straight into the cache, where the switch looks for it.
                File.WriteAllText(Path.Combine(m.Cache, "DC-Grundbaustatik.msi"), "msi");
                Assert.Equal(0, m.Run("-installdcfoundation", "-autoexec"));
                // StartsWith is used because more arguments may follow the package path.
                Assert.Contains(m.StubCalls, c => c.StartsWith("msiexec.exe /qn /i " + Path.Combine(m.Cache, "DC-Grundbaustatik.msi")));
                // without its package in the cache msiexec fails, and so does the step
                Assert.Equal(1, m.Run("-installdcsoil", "-autoexec"));
            }
        }

        [Fact]
        public void DefenderExclusion_GoesToPowershell()
        {
            using (var m = new Machine())
            {
                Assert.Equal(0, m.Run("-windowsdefenderexclusion", Path.Combine(m.Work, "User"), m.Tmp));
                Assert.Contains(m.StubCalls, c => c.StartsWith("powershell.exe") && c.Contains("Add-MpPreference")
                                                  && c.Contains(Path.Combine(m.Work, "User")) && c.Contains(m.Tmp));
                // Without paths the call counts as a wrong call and returns 2.
                Assert.Equal(2, m.Run("-windowsdefenderexclusion"));
            }
        }

        /// <summary>
        /// Runs the admin program with a switch that opens an input dialog and works it with xdotool (XTEST) on the
        /// test's display: the dialog with this title gets the focus, then each input is typed, or pressed as "{keys}".
        /// </summary>
        private static int RunDialog(Machine m, string title, string @switch, params string[] input)
        {
            // The program runs on a worker task so this thread stays free to drive its dialog.
            var run = Task.Run(() => m.Run(@switch));
            // The anchored title pattern matches only a window named exactly this. --sync waits
            // for it to appear and for the focus to arrive.
            Xdotool("search", "--sync", "--onlyvisible", "--name", "^" + title + "$", "windowfocus", "--sync");
            // Gives the focused dialog half a second before the first keystroke.
            Thread.Sleep(500);
            foreach (var step in input)
                Xdotool(step.StartsWith("{") ? new[] { "key" }.Concat(step.Trim('{', '}').Split(' ')).ToArray() : new[] { "type", "--delay", "30", step });
            // Fails the test if the dialog is still open after 60 s. Otherwise Result returns the
            // exit code.
            Assert.True(run.Wait(60000), "the dialog stayed open: " + @switch);
            return run.Result;
        }

        private static void Xdotool(params string[] args)
        {
            // Each argument is wrapped in double quotes, so typed text with spaces such as "ge
            // heim" stays one argument.
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false }))
            {
                // A hung xdotool is killed after 60 s. Its exit code is not checked; the dialog
                // timeout in RunDialog catches a failed input.
                if (!xdotool.WaitForExit(60000))
                    xdotool.Kill();
            }
        }

        [Fact]
        public void InstallComponents_MsiAndZip_InstalledOnesSkipped_MissingFileFails()
        {
            using (var m = new Machine())
            {
                var control = Path.Combine(m.Cache, "C-2024-2.xml");
                // Old.msi asks for version 1.0, while the registry entry below reports 1.5, so
                // that component counts as installed.
                File.WriteAllText(control, "<Components><Component InstallObject='Tool.msi' Arguments='ADDLOCAL=ALL'/><Component InstallObject='Data.zip'/>"
                                           + "<Component InstallObject='Old.msi' DisplayName='Old' Version='1.0'/></Components>");
                Machine.SetValue(m.Registry, "LocalMachine", @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Old", "DisplayName", "Old");
                Machine.SetValue(m.Registry, "LocalMachine", @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Old", "DisplayVersion", "1.5");
                File.WriteAllText(Path.Combine(m.Cache, "Tool.msi"), "msi");
                Machine.Zip(Path.Combine(m.Cache, "Data.zip"), ("Data/x.txt", "x"));

                Assert.Equal(0, m.Run("-release", Release, "-installcomponents", "-autoexec"));
                // Only Tool.msi runs msiexec, with its Arguments attribute appended. Old.msi is
                // skipped and Data.zip is not an msiexec call.
                Assert.Equal(new[] { "msiexec.exe /qn /i " + Path.Combine(m.Cache, "Tool.msi") + " ADDLOCAL=ALL" }, m.StubCalls);
                // The zip is unpacked into the cache, keeping its Data folder.
                Assert.True(File.Exists(Path.Combine(m.Cache, "Data", "x.txt")));

                File.WriteAllText(control, "<Components><Component InstallObject='Missing.msi'/></Components>");
                // A component whose file is absent fails the whole step.
                Assert.Equal(1, m.Run("-release", Release, "-installcomponents", "-autoexec"));
                Assert.Equal(new[] { "InstallComponents Failed" }, Progress(m, out var error));
                Assert.Contains("Komponenten nicht vollständig installiert", error);
            }
        }

        [Fact]
        public void ReinstallZenneliaBase_InstallsTheNewerFsoMsi()
        {
            using (var m = new Machine())
            {
                Directory.CreateDirectory(Path.Combine(m.Download, "FSN"));
                File.WriteAllText(Path.Combine(m.Download, "FSN", "FSO." + Release + ".txt"), "99.0.0.0");
                // With no package in the download folder the step fails before any msiexec call.
                Assert.Equal(1, m.Run("-release", Release, "-reinstallfrilobase", "-autoexec"));
                Assert.Empty(m.StubCalls);

                File.WriteAllText(Path.Combine(m.Download, "Zennelia.Software.msi"), "msi");
                Assert.Equal(0, m.Run("-release", Release, "-reinstallfrilobase", "-autoexec"));
                // The package is installed from a ZENNELIA path under m.Home, not from the
                // download folder.
                Assert.Contains(m.StubCalls, c => c.StartsWith("msiexec.exe /i " + m.Home) && c.EndsWith("ZENNELIA/Zennelia.Software.msi"));
            }
        }

        [Fact]
        public void UninstallPrograms_RemovesTheEdocProductsOldestFirst()
        {
            using (var m = new Machine())
            {
                // Two eDocPrintPro products with versions 2 and 1, plus one unrelated product.
                foreach (var (product, name, version) in new[] { ("P1", "eDocPrintPro 5", 2), ("P2", "eDocPrintPro PDF", 1), ("P3", "Other", 0) })
                {
                    var key = @"Installer\Products\" + product;
                    Machine.SetValue(m.Registry, "ClassesRoot", key, "ProductName", name);
                    // The GUID in braces inside the icon path is what ends up in the uninstall
                    // command.
                    Machine.SetValue(m.Registry, "ClassesRoot", key, "ProductIcon", @"C:\Windows\Installer\{" + product + @"-GUID}\icon.ico");
                    Machine.SetValue(m.Registry, "ClassesRoot", key, "Version", version);
                }
                Assert.Equal(0, m.Run("-uninstallprograms"));
                // Ordered by Version ascending: P2 (1) before P1 (2). P3 is never uninstalled.
                Assert.Equal(new[] { "msiexec.exe /uninstall {P2-GUID} /qn /promptrestart", "msiexec.exe /uninstall {P1-GUID} /qn /promptrestart" }, m.StubCalls);
            }
        }

        [Fact]
        public void ProxyDialog_WritesTheProxyForAllUsers_EmptyAddressDeletesIt()
        {
            using (var m = new Machine())
            {
                const string settings = Machine.Vendor + @"\Globals\Settings";
                // Address, Tab, user name, Tab, password, Return, in the order of the dialog's
                // fields.
                Assert.Equal(0, RunDialog(m, "Proxy-Einstellungen", "-proxy", "proxy.local:3128", "{Tab}", "admin", "{Tab}", "ge heim", "{Return}"));
                Assert.Equal("proxy.local:3128", m.GetLm(settings, "DownloadProxy"));
                Assert.Equal("admin", m.GetLm(settings, "DownloadProxyUsername"));
                // The "1" marks the stored password as encrypted, which the Decrypt below
                // confirms.
                Assert.Equal("1", m.GetLm(settings, "DownloadProxyPWCoded"));
                Assert.Equal("ge heim", new Zennelia.Security.Encrypter().Decrypt(m.GetLm(settings, "DownloadProxyPassword")));

                // the dialog shows the saved values (the password decrypted): only the port is changed
                Assert.Equal(0, RunDialog(m, "Proxy-Einstellungen", "-proxy", "{End}", "{--repeat 4 BackSpace}", "8080", "{Return}"));
                Assert.Equal("proxy.local:8080", m.GetLm(settings, "DownloadProxy"));
                Assert.Equal("admin", m.GetLm(settings, "DownloadProxyUsername"));
                Assert.Equal("ge heim", new Zennelia.Security.Encrypter().Decrypt(m.GetLm(settings, "DownloadProxyPassword")));

                // an emptied address removes the settings
                Assert.Equal(0, RunDialog(m, "Proxy-Einstellungen", "-proxy", "{End}", "{--repeat 20 BackSpace}", "{Return}"));
                Assert.Null(m.GetLm(settings, "DownloadProxy"));
                Assert.Null(m.GetLm(settings, "DownloadProxyPassword"));
            }
        }

        [Fact]
        public void ServicePasswordDialog_ConfiguresTheSyncService_CancelDoesNothing()
        {
            using (var m = new Machine())
            {
                // The dialog's title is the service name itself.
                Assert.Equal(0, RunDialog(m, Dispatcher.SyncServiceName, "-setservicepassword", "svc user", "{Tab}", "pw", "{Return}"));
                // The user name with a space is quoted in the sc.exe call, while the password is
                // passed as typed.
                Assert.Equal(new[] { "sc.exe config ZenneliaSyncService obj= \"svc user\" password= pw" }, m.StubCalls);

                // Escape cancels with code 2 and adds no command, as Single shows.
                Assert.Equal(2, RunDialog(m, Dispatcher.SyncServiceName, "-setservicepassword", "{Escape}"));
                Assert.Single(m.StubCalls);
            }
        }

        [Fact]
        public void DeleteFileAndCache_WrongCallsDoNothing()
        {
            using (var m = new Machine())
            {
                var file = Path.Combine(m.Work, "old.txt");
                File.WriteAllText(file, "x");
                Assert.Equal(0, m.Run("-deletefile", file));
                Assert.False(File.Exists(file));

                Directory.CreateDirectory(Path.Combine(m.Cache, "R-2020-1"));
                File.WriteAllText(Path.Combine(m.Cache, "old.msi"), "x");
                Assert.Equal(0, m.Run("-deleteCache"));
                // Everything in the cache goes except the .logs folder.
                Assert.Equal(new[] { ".logs" }, Directory.GetFileSystemEntries(m.Cache).Select(Path.GetFileName).ToArray());

                // An unknown switch, a missing file argument and -release without a value are all
                // wrong calls that return 2.
                Assert.Equal(2, m.Run("-nosuchswitch"));
                Assert.Equal(2, m.Run("-deletefile"));
                Assert.Equal(2, m.Run("-copy", "-release"));
            }
        }
    }

    /// <summary>
    /// The release installation as the start window starts it (UpdateFunctions.StartNextInstallation): the monitor
    /// runs in this process, the steps that need administrator rights go to the admin program.
    /// </summary>
    public class ReleaseInstallationTests
    {
        [Fact]
        public void NextRelease_InstallsThroughTheMonitor()
        {
            // The monitor runs here, so this process's Mono registry and ~/.mono are deleted to
            // start from an empty machine.
            var home = Environment.GetEnvironmentVariable("HOME");
            var registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            foreach (var folder in new[] { Path.Combine(home, ".mono"), registry })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            using (var m = new Machine(home, registry))
            {
                m.PrepareDownload();
                // Hands Environment.SetEnvironmentVariable to the fixture so that its variables
                // are set in this process, where the installation runs.
                m.SetEnvironment(Environment.SetEnvironmentVariable, false);
                Exception error = null;
                // Exceptions thrown on this thread would not reach xUnit, so they are kept in
                // error and asserted after the join.
                var thread = new Thread(() =>
                {
                    try
                    {
                        new UpdateFunctions().StartNextInstallation(true, Machine.Release, true, true, false, false);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }) { IsBackground = true };
                // The monitor's window needs a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // On timeout the message shows the progress file from the system temp folder.
                Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the monitor stayed open: " + File.ReadAllText(Path.Combine(Path.GetTempPath(), InstallationMonitor.ProgressFileName)));
                Assert.Null(error);

                var folder = m.ReleaseFolder;
                // The release became current, was patched, and has its language and help files.
                Assert.Equal(folder, m.GetLm(Machine.Directories, "current"));
                Assert.Equal("patched 1", File.ReadAllText(Path.Combine(folder, "Zennelia.txt")));
                Assert.True(File.Exists(Path.Combine(folder, "de", "strings.txt")));
                Assert.True(File.Exists(Path.Combine(folder, "Help", "index.html")));
                // registered by the admin program (the stand-in logs regsvr32)
                Assert.Contains("regsvr32.exe /s " + Path.Combine(folder, "a.dll"), m.StubCalls);
                // The privileged steps went through the admin program, as its protocol entries
                // show.
                Assert.Contains("Admin program: ", m.Protocol);
            }
        }
    }
}
