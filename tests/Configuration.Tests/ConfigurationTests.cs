/*
 * Drives the configuration dialog end to end under xUnit: each test seeds registry values and
 * folders under a fresh work folder, opens the dialog on a chosen tab through RunDialog, clicks
 * category buttons and links, answers the forms the job opens, and then checks files, registry
 * values, the messages box or the command log written by the programs in stubs/bin. RunDialog
 * queues every dialog onto one long-lived STA thread, and the helpers that touch controls (Answer,
 * Pump, Find, ClickLink) run on that thread inside the check callback. Answer must be registered
 * before the click that opens the form it handles, because it ignores forms already open when it
 * is called.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using SelroVo.Dialogs;
using SelroVo.TabViews;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configuration.Tests
{
    /// <summary>
    /// The configuration dialog as the start window creates it, on Xvfb, with HOME and the machine
    /// registry of the test (test.runsettings), an installed release, the web-service stand-in on
    /// loopback and stubs/bin first on PATH. Dialogs and message boxes that a job opens are answered
    /// by the test.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Root of every key the tests write; the constructor deletes it under both the current
        /// user and the local machine, so no value outlives a test.
        /// </summary>
        private const string Vendor = @"Software\Valsatec + Beldevan GmbH";
        private const string Settings = Vendor + @"\Globals\Settings";
        private const string Directories = Vendor + @"\Globals\Directories";
        /// <summary>
        /// Name of the installed, active release: its folder name and the text of its Label.ID,
        /// which the release list shows and cache cleanup keeps.
        /// </summary>
        private const string Release = "R-2025-1";

        /// <summary>
        /// HOME comes from the run settings; every folder the tests create lies beneath it.
        /// </summary>
        private static readonly string Home = System.Environment.GetEnvironmentVariable("HOME");
        /// <summary>
        /// Data folder handed to the web service when it starts; the report test counts the files
        /// in its Reports subfolder.
        /// </summary>
        private static readonly string WebServiceData = Path.Combine(Home, "webservice");
        /// <summary>
        /// Runs once, from the static initializer, before the first test; each constructor writes
        /// this address into the user settings.
        /// </summary>
        private static readonly string WebServiceAddress = StartWebService();

        /// <summary>
        /// Per-test folder under HOME/work named by a fresh GUID, so files from other tests or
        /// earlier runs never mix with this test's files.
        /// </summary>
        private readonly string _work;
        private readonly string _release;
        private readonly string _cache;
        private readonly string _tmp;
        private readonly string _user;

        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one: it wipes the
        /// keys, builds the release, cache, temp and user folders, puts stubs/bin first on PATH and
        /// writes the values the dialog reads at start.
        /// </summary>
        public ConfigurationTests()
        {
            // The false argument makes a missing key no error, which is the case in a fresh
            // registry.
            Registry.CurrentUser.DeleteSubKeyTree(Vendor, false);
            Registry.LocalMachine.DeleteSubKeyTree(Vendor, false);
            // Mono's file dialog opens the Desktop when the last folder it noted in this HOME is gone (a removed clone of an
            // earlier run); without that folder it shows a message box over the dialog
            Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
            // The "N" format gives 32 hex digits without hyphens, so the folder name has no
            // separators.
            _work = Path.Combine(Home, "work", Guid.NewGuid().ToString("N"));
            _release = Directory.CreateDirectory(Path.Combine(_work, "install", Release)).FullName;
            // A folder is treated as a release only with a Label.ID file; the release list test
            // adds a folder without one and expects it to be left out.
            File.WriteAllLines(Path.Combine(_release, "Label.ID"), new[] { Release });
            _cache = Directory.CreateDirectory(Path.Combine(_work, "cache")).FullName;
            _tmp = Directory.CreateDirectory(Path.Combine(_work, "tmp")).FullName;
            _user = Directory.CreateDirectory(Path.Combine(_work, "user")).FullName;
            // Resolved relative to the test binaries, four folders up, to the stubs/bin folder of
            // the test project.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));
            var path = System.Environment.GetEnvironmentVariable("PATH");
            // The environment persists across tests in this process, so the prefix check keeps
            // PATH from gaining another copy of the folder with each test.
            if (!path.StartsWith(stubs))
                System.Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
            // Each test gets its own log file, so assertions on the whole log text see only the
            // commands started by that test.
            System.Environment.SetEnvironmentVariable("ZENNELIA_STUB_LOG", Path.Combine(_work, "stub.log"));
            // 1031 is the Windows locale ID for German, which matches the German message texts the
            // tests compare against; it is stored here as a string.
            SetValue(Registry.CurrentUser, Settings, "LanguageAdmin", "1031");
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 0);
            SetValue(Registry.CurrentUser, Settings, "FavConnectionWebService", WebServiceAddress);
            SetValue(Registry.CurrentUser, Directories, "TmpPath", _tmp);
            SetValue(Registry.CurrentUser, Directories, "UserPath", _user);
            // InstallPath is the parent of the release folder, so sibling releases created by a
            // test (R-2024-2) sit where the release list looks; current names the active one.
            SetValue(Registry.LocalMachine, Directories, "InstallPath", Path.GetDirectoryName(_release));
            SetValue(Registry.LocalMachine, Directories, "current", _release);
            SetValue(Registry.LocalMachine, Directories, "ZenneliaCache", _cache);
        }

        [Fact]
        public void StartTab_SelectsThePageByName_AndANameWithoutViewOpensTheFirst()
        {
            // Each pair is the StartTab value and the expected page: the leading slash is optional
            // ("license"), and an unknown view name ("/database") or null both fall back to the
            // first page, release.
            foreach (var (startTab, page) in new[] { ("/service", "service"), ("license", "license"), ("/release", "release"), ("/database", "release"), (null, "release") })
            {
                RunDialog(startTab, dialog =>
                {
                    var tabs = Find<TabControl>(dialog, "_tabs");
                    // The page order is fixed regardless of which one is selected.
                    Assert.Equal(new[] { "release", "service", "license" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                    Assert.Equal(page, tabs.SelectedTab.Name);
                });
            }
        }

        [Fact]
        public void ReleaseTab_ListsTheInstalledReleases_WithTheActiveOne()
        {
            // A second labelled release beside the active one, plus a folder without Label.ID that
            // must not be listed.
            var older = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_release), "R-2024-2")).FullName;
            File.WriteAllLines(Path.Combine(older, "Label.ID"), new[] { "R-2024-2" });
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_release), "NoRelease"));

            RunDialog("/release", dialog =>
            {
                var items = Find<ListView>(dialog, "_lvReleases").Items.Cast<ListViewItem>().ToList();
                // For these two names the older release comes first.
                Assert.Equal(new[] { "R-2024-2", Release }, items.Select(i => i.Text));
                // The third column marks only the active release, with "aktiv"; the other row
                // leaves it empty.
                Assert.Equal(new[] { "", "aktiv" }, items.Select(i => i.SubItems[2].Text));
            });
        }

        /// <summary>
        /// The first click targets the active release and must do nothing; only the second, on the
        /// older one, asks and removes.
        /// </summary>
        [Fact]
        public void ReleaseTab_Remove_DeletesTheSelectedReleaseThroughTheAdminProgram_NeverTheActiveOne()
        {
            var older = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_release), "R-2024-2")).FullName;
            File.WriteAllLines(Path.Combine(older, "Label.ID"), new[] { "R-2024-2" });

            RunDialog("/release", dialog =>
            {
                var list = Find<ListView>(dialog, "_lvReleases");
                // the active release is not offered for removal: no question, nothing happens
                list.Items.Cast<ListViewItem>().Single(i => i.Text == Release).Selected = true;
                Find<Button>(dialog, "_btnRemove").PerformClick();
                list.Items.Cast<ListViewItem>().Single(i => i.Text == "R-2024-2").Selected = true;
                // Registered after the first click, so it can only answer the question raised by
                // removing the older release, with Yes.
                Answer(IsMessageBox, form => form.DialogResult = DialogResult.Yes);
                Find<Button>(dialog, "_btnRemove").PerformClick();
                Assert.Equal(new[] { Release }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            });
            // Checked on disk after the dialog closed: the older release folder is gone and the
            // active one remains.
            Assert.False(Directory.Exists(older));
            Assert.True(Directory.Exists(_release));
        }

        [Fact]
        public void ServiceTab_InstallPdfPrinter_RunsTheAdminProgramWhichReachesThePdfTool()
        {
            RunDialog("/service", dialog =>
            {
                // The category buttons decide which links appear in the panel that ClickLink
                // searches, so a category must be chosen before its link is clicked.
                Category(dialog, "_btnInstallation");
                ClickLink(dialog, "Nur ZENNELIA PDF-Drucker installieren");
                // here the printer driver cannot be created: the tool answers "installation invalid" (3)
                Pump(() => Messages(dialog).Contains("Die Installation des PDF-Druckers ist fehlgeschlagen."), 60000);
                // The loading window must be hidden again once the job has ended, even though it
                // failed.
                Assert.False(Find<Control>(dialog, "_loadingWindow").Visible);
            });
            // The exit code of the reinstall process is written to protocol.log in the cache's
            // .logs folder.
            Assert.Contains("reinstallProcess.ExitCode: 3", File.ReadAllText(Path.Combine(_cache, ".logs", "protocol.log")));
        }

        [Fact]
        public void ServiceTab_SaveLayoutFolder_WritesItForTheMachineThroughTheAdminProgram()
        {
            var layout = Directory.CreateDirectory(Path.Combine(_work, "layout")).FullName;
            // The user's BasePath is the folder the link copies to the machine key.
            SetValue(Registry.CurrentUser, Directories, "BasePath", layout);

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "Layout-Ordner für alle Benutzer übernehmen");
            });
            // Read from the admin process's registry file, since this process does not see what
            // the admin process wrote.
            Assert.Contains(layout, MachineValues(Directories));
        }

        [Fact]
        public void ServiceTab_InstallSyncService_RunsTheInstallerThroughTheAdminProgram()
        {
            // the package comes from the local download folder
            var download = UseLocalDownload();
            // The installer package lies in the ZenneliaAddon subfolder of the download folder;
            // its content does not matter, since only the command line is checked.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(download, "ZenneliaAddon")).FullName, "ZenneliaSyncService.msi"), "msi");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnStaticsToGo");
                ClickLink(dialog, "Sync-Dienst installieren");
            });
            // The log shows the package copied into the cache and run with the quiet-install
            // switches /qn /i.
            Assert.Contains("/qn /i " + Path.Combine(_cache, "ZenneliaSyncService.msi"), File.ReadAllText(Path.Combine(_work, "stub.log")));
        }

        [Fact]
        public void ServiceTab_ClearTemp_EmptiesTheTempFolderButKeepsIt()
        {
            // One loose file and one file in a subfolder, so both files and folders have to be
            // removed.
            File.WriteAllText(Path.Combine(_tmp, "a.tmp"), "x");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_tmp, "sub")).FullName, "b.tmp"), "x");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "Temp-Verzeichnis bereinigen");
                Pump(() => Messages(dialog).Contains("Das Verzeichnis wurde bereinigt."));
            });
            Assert.True(Directory.Exists(_tmp));
            // The temp folder itself survives and is left empty.
            Assert.Empty(Directory.GetFileSystemEntries(_tmp));
        }

        [Fact]
        public void ServiceTab_ClearCache_KeepsCrcListsLogsAndTheActiveRelease()
        {
            // Each folder gets a file so it is not empty; .crcs, .logs and the active release must
            // stay, the older release must go.
            foreach (var folder in new[] { ".crcs", ".logs", Release, "R-2024-2" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_cache, folder)).FullName, "f"), "x");
            // A loose file in the cache root, which must also be removed.
            File.WriteAllText(Path.Combine(_cache, "old.z"), "x");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "Cache-Ordner leeren");
                // Waiting for the deletions as well as the message means the listing below never
                // sees a partly cleaned cache.
                Pump(() => Messages(dialog).Contains("Das Verzeichnis wurde bereinigt.") && !Directory.Exists(Path.Combine(_cache, "R-2024-2")) && !File.Exists(Path.Combine(_cache, "old.z")));
            });
            // Ordinal order puts '.' (0x2E) before 'R' (0x52), so the expected order is .crcs,
            // .logs, then the release.
            Assert.Equal(new[] { ".crcs", ".logs", Release }, Directory.GetFileSystemEntries(_cache).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ServiceTab_CheckIntegrity_NamesTheChangedFile()
        {
            // The checksum list of the active release lives in .crcs/<release>/installation.crc.
            var crcs = Directory.CreateDirectory(Path.Combine(_cache, ".crcs", Release)).FullName;
            // Each line reads "relative name;crc", e.g. "sub/b.dll;" followed by the CRC32 from
            // the same helper the program uses. Select is lazy, so the files are written and
            // hashed only when WriteAllLines enumerates the lines.
            var lines = new[] { "a.dll", "sub/b.dll" }.Select(name =>
            {
                var file = Path.Combine(_release, name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "content of " + name);
                SelroVo.Integrity.Cryptography.Crc32.TryGetCrc32ForFile(file, out var crc);
                return name + ";" + crc;
            });
            File.WriteAllLines(Path.Combine(crcs, "installation.crc"), lines);
            // Appended after the list was written, so only sub/b.dll no longer matches its
            // recorded CRC.
            File.AppendAllText(Path.Combine(_release, "sub", "b.dll"), " changed");

            string message = null;
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                // The result window opens before the check ends; waiting until its OK button is
                // enabled means the label already holds the final result.
                Answer(form => form is ProgressResultWindow && Find<Control>(form, "_btnOk").Enabled, form =>
                {
                    message = Find<Label>(form, "_lblMessage").Text;
                    form.Close();
                });
                ClickLink(dialog, "Installation auf Vollständigkeit prüfen");
            });
            // Exactly one changed file is counted, and it is named.
            Assert.Contains("1 Datei(en)", message);
            Assert.Contains("sub/b.dll", message);
            Assert.DoesNotContain("a.dll", message.Replace("sub/b.dll", ""));
        }

        [Fact]
        public void ServiceTab_CreateReport_SendsItToTheWebService_WithTheProtocolOfTheDefaultCache_ElseSaysItWasNotSent()
        {
            // Counting the stored reports first makes the check independent of whatever earlier
            // runs left in the web service folder.
            var reports = Path.Combine(WebServiceData, "Reports");
            var before = Directory.Exists(reports) ? Directory.GetFileSystemEntries(reports).Length : 0;
            File.WriteAllText(Path.Combine(_user, "GraphicsInfo.xml"), "<GraphicsInfo/>");
            // the protocol where the program writes it with the cache at its default
            Registry.LocalMachine.OpenSubKey(Directories, true).DeleteValue("ZenneliaCache");
            var logs = Directory.CreateDirectory(Path.Combine(SelroVo.IO.Directories.GetZenneliaCachePath(), ".logs")).FullName;
            // A protocol line in that default cache, which the report must include.
            File.AppendAllText(Path.Combine(logs, "protocol.log"), "protocol" + System.Environment.NewLine);

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                // Each send first asks a question; it is answered Yes here and again before the
                // second send, since an Answer handles only one form.
                Answer(IsMessageBox, form => form.DialogResult = DialogResult.Yes);
                ClickLink(dialog, "Report erstellen und an ZENNELIA senden");
                Pump(() => Messages(dialog).Contains("Report erfolgreich gesendet"), 60000);
                // the web service not reached: the messages say that it was not sent
                SetValue(Registry.CurrentUser, Settings, "FavConnectionWebService", "http://localhost:1/ZenneliaWebservice.svc");
                Answer(IsMessageBox, form => form.DialogResult = DialogResult.Yes);
                ClickLink(dialog, "Report erstellen und an ZENNELIA senden");
                Pump(() => Messages(dialog).Contains("Report konnte nicht gesendet werden"), 60000);
            });
            var stored = Directory.GetFiles(reports);
            Assert.True(stored.Length > before);
            // The newest stored report, by write time, must name protocol.log.
            Assert.Contains("protocol.log", File.ReadAllText(stored.OrderBy(File.GetLastWriteTimeUtc).Last()));
        }

        [Fact]
        public void ServiceTab_DeleteConfigurationFiles_DeletesTheCheckedCfgFiles()
        {
            // Only .cfg files are offered for deletion; keep.xml must remain.
            File.WriteAllText(Path.Combine(_user, "Program1.cfg"), "x");
            File.WriteAllText(Path.Combine(_user, "keep.xml"), "x");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(form => form is ZenneliaCFGFiles, form =>
                {
                    // The list offers only the .cfg file and has it checked already, so pressing
                    // delete removes it without further choice.
                    Assert.Equal(new object[] { "Program1.cfg" }, Find<CheckedListBox>(form, "_lstFiles").CheckedItems.Cast<object>());
                    Find<Button>(form, "_btnDelete").PerformClick();
                    form.Close();
                });
                ClickLink(dialog, "Konfigurationsdateien löschen");
            });
            Assert.Equal(new[] { "keep.xml" }, Directory.GetFiles(_user).Select(Path.GetFileName));
        }

        [Fact]
        public void ServiceTab_BackupStick_CopiesTheActiveReleaseAndMarksTheMedium()
        {
            // A file in a bin subfolder shows the copy goes into subfolders.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_release, "bin")).FullName, "a.dll"), "a");
            var stick = Directory.CreateDirectory(Path.Combine(_work, "stick")).FullName;

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnInstallation");
                Answer(form => form is BackupInstallationStick, form =>
                {
                    Find<TextBox>(form, "_tbTarget").Text = stick;
                    Find<Button>(form, "_btnStart").PerformClick();
                    // Any status text counts as the end of the copy.
                    Pump(() => Find<Label>(form, "_lblStatus").Text.Length > 0);
                    form.Close();
                });
                ClickLink(dialog, "Installation auf einen Stick sichern");
            });
            // The release is copied into a folder of its own name on the medium, with its content
            // and its Label.ID.
            Assert.Equal("a", File.ReadAllText(Path.Combine(stick, Release, "bin", "a.dll")));
            Assert.True(File.Exists(Path.Combine(stick, Release, "Label.ID")));
            // the medium is recognised as local installation source by this file
            Assert.True(File.Exists(Path.Combine(stick, "ZenneliaSync.Controlled.txt")));
        }

        [Fact]
        public void LicenceTab_WithoutLicence_ShowsNoPrograms()
        {
            RunDialog("/license", dialog =>
            {
                // With no licence the owner is empty and the customer number is 0.
                Assert.Equal("Lizenznehmer: , Kundennummer: 0", Find<Label>(dialog, "lbLicenseOwner").Text);
                Assert.Equal(0, Find<DataGridView>(dialog, "DGVData").Rows.Count);
                // The licence manager button stays disabled without a licence.
                Assert.False(Find<Button>(dialog, "CmdLicenseManager").Enabled);
            });
        }

        [Fact]
        public void LicenceTab_HotlineOperations_RefuseAWrongPassword_AndTouchNothing()
        {
            // A file in the licence temp folder; it must still exist after every refused
            // operation.
            var demoFile = Path.Combine(SelroVo.LicenseFunctions.GetZenneliaLicenseTempPath(), "71F8AED7-31EF-4ABA-BD80-9A4060A113B1");
            File.WriteAllText(demoFile, "x");
            // Each hotline button gets its own dialog run, so each starts with a fresh dialog and
            // its own answer.
            foreach (var button in new[] { "Cmd10Days", "CmdResetDemoTimeBounds", "CmdDeleteSystemLicense" })
            {
                string answer = null;
                RunDialog("/license", dialog =>
                {
                    // no password of the day is ever that small
                    Answer(form => form is InputPassword, form =>
                    {
                        // The password dialog has exactly one text box; Single throws if that
                        // changes.
                        form.Controls.OfType<TextBox>().Single().Text = "1";
                        form.DialogResult = DialogResult.OK;
                    });
                    // Both handlers are live at once, each matching only its own kind of form; the
                    // message box text is captured before closing it.
                    Answer(IsMessageBox, form => { answer = MessageText(form); form.Close(); });
                    Find<Button>(dialog, button).PerformClick();
                });
                Assert.Equal("Falsches Passwort.", answer);
                Assert.True(File.Exists(demoFile));
            }
        }

        [Fact]
        public void ServiceTab_ShowPatches_ShowsTheInfoOfTheCachedPatches_NewestFirst()
        {
            // LanguageShell is written as a number, while LanguageAdmin is a string.
            SetValue(Registry.CurrentUser, Settings, "LanguageShell", 1031);
            string answer = null, info = null;
            RunDialog("/service", dialog =>
            {
                // Before any patch folder exists, the first click can only answer with a message
                // box.
                Answer(IsMessageBox, form => { answer = MessageText(form); form.Close(); });
                ClickLink(dialog, Resource("ShowPatchInfo"));
                // Patch info files go into cache/<release>/PatchNN/_info.txt, between the two
                // clicks.
                foreach (var patch in new[] { "Patch01", "Patch02" })
                    File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_cache, Release, patch)).FullName, "_info.txt"), "Info " + patch);
                Answer(form => form is ShowHtml, form => { info = ((ShowHtml)form).webInfotext; form.Close(); });
                ClickLink(dialog, Resource("ShowPatchInfo"));
            });
            Assert.Equal(Resource("NoPatchesFound"), answer);
            // [\s\S]* also spans line breaks, so the pattern only demands that the Patch02 text
            // precede the Patch01 text.
            Assert.Matches("Info Patch02[\\s\\S]*Info Patch01", info);
        }

        [Fact]
        public void ServiceTab_ReInstallPatches_InstallsThemAgainThoughListedAsInstalled()
        {
            var download = UseLocalDownload();
            // A patch zip in download/<release> that replaces a.dll with the text "patched".
            Zip(Path.Combine(download, Release, "Patch01.zip"), "a.dll", "patched");
            // The patch list names the zip by release-relative path, one per line.
            File.WriteAllText(Path.Combine(download, Release, "Patchlist2_z.txt"), Release + "/Patch01.zip\n");
            File.WriteAllText(Path.Combine(_release, "a.dll"), "old");
            // The installed-patches list already names the patch's file, so only a reinstall that
            // ignores the list changes a.dll.
            File.WriteAllText(Path.Combine(_release, "_installedPatchFiles.txt"), Path.Combine(_cache, Release, "Patch01", "a.dll"));

            RunDialog("/service", dialog =>
            {
                ClickLink(dialog, Resource("PatchesReInstall"));
                Pump(() => Messages(dialog).Contains(Resource("AllPatchesInstalled")), 60000);
            });
            // a.dll now holds the patched text instead of "old".
            Assert.Equal("patched", File.ReadAllText(Path.Combine(_release, "a.dll")));
        }

        [Fact]
        public void ServiceTab_LocalDownloadFolder_IsSavedForTheUser_AMissingFolderIsRefused()
        {
            // An existing folder to be accepted and a missing one to be refused.
            var folder = Directory.CreateDirectory(Path.Combine(_work, "server")).FullName;
            var missing = Path.Combine(_work, "missing");
            string refused = null;
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnInstallation");
                Answer(form => form is LocalInstallationServer, form =>
                {
                    Find<CheckBox>(form, "_cbEnabled").Checked = true;
                    Find<TextBox>(form, "_tbFolder").Text = missing;
                    // Registered inside the handler, so its snapshot includes this form and it
                    // catches only the message box raised by accepting the missing folder.
                    Answer(IsMessageBox, box => { refused = MessageText(box); box.Close(); });
                    ((Button)form.AcceptButton).PerformClick();
                    Find<TextBox>(form, "_tbFolder").Text = folder;
                    ((Button)form.AcceptButton).PerformClick();
                });
                ClickLink(dialog, Resource("LocalReleaseFolder"));
            });
            Assert.Contains(missing, refused);
            // Both values land in the user's Management key; the enabled flag is stored as the
            // number 1.
            Assert.Equal(folder, Registry.GetValue(@"HKEY_CURRENT_USER\" + Vendor + @"\Management", "DownloadLocal", null));
            Assert.Equal(1, Registry.GetValue(@"HKEY_CURRENT_USER\" + Vendor + @"\Management", "DownloadLocalEnabled", null));
        }

        [Fact]
        public void ServiceTab_DownloadHelp_BringsTheGermanHelpIntoTheActiveRelease()
        {
            // The help package is a zip named .z whose entry Help/index.html must end up in the
            // release.
            Zip(Path.Combine(UseLocalDownload(), Release, "HelpFull_DEU.z"), "Help/index.html", "<html/>");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnInstallation");
                // it closes itself after a run without error
                Answer(form => form is InstallationMonitor, form =>
                {
                    // Pumps until the monitor hides itself, reports failure, or 60 s pass, then
                    // closes it either way.
                    for (var watch = Stopwatch.StartNew(); form.Visible && ((InstallationMonitor)form).Result != SelroVo.Models.ActionResult.Failed && watch.ElapsedMilliseconds < 60000;)
                        Application.DoEvents();
                    form.Close();
                });
                ClickLink(dialog, Resource("DownloadHelpActiveRelease"));
            });
            // the admin program copies it from the cache into the release folder
            Assert.Equal("<html/>", File.ReadAllText(Path.Combine(_release, "Help", "index.html")));
        }

        [Fact]
        public void ServiceTab_DownloadDemoProjects_ReportsThatTheDataServerCannotBeReached()
        {
            var target = Directory.CreateDirectory(Path.Combine(_work, "demo")).FullName;
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnInstallation");
                // The folder dialog that asks for the target is answered with the demo folder.
                AnswerPath(target);
                ClickLink(dialog, Resource("DownloadDemoProjects"));
                // The failure message names the full download address.
                Pump(() => Messages(dialog).Contains("Download fehlgeschlagen: https://www.zennelia.example/ZenneliaData/DemoProjects.z"), 60000);
            });
        }

        [Fact]
        public void ServiceTab_WindowsDefenderExclusion_HandsUserAndTempFolderToPowershell()
        {
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, Resource("WindowsDefenderExclusion"));
                // The job's success line ends in ": Success".
                Pump(() => Messages(dialog).Contains(": Success"), 60000);
            });
            // User and temp folders are passed to PowerShell in one Add-MpPreference call, each in
            // single quotes.
            Assert.Contains($"powershell.exe -NoProfile -NonInteractive -Command \"Add-MpPreference -ExclusionPath '{_user}','{_tmp}'\"", File.ReadAllText(Path.Combine(_work, "stub.log")));
        }

        [Fact]
        public void ServiceTab_LicensingLogs_OpensTheFolderOfTheLicensingLog_WithoutItSaysSo()
        {
            // the folder the licensing library writes its log into
            var logs = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ZENNELIA_Software_GmbH", "Zennelia.Licensing");
            if (Directory.Exists(logs))
                Directory.Delete(logs, true);
            string answer = null;
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(IsMessageBox, form => { answer = MessageText(form); form.Close(); });
                ClickLink(dialog, Resource("ViewLicensingLogs"));
                // Created between the clicks, so the second click has a folder to open.
                Directory.CreateDirectory(logs);
                ClickLink(dialog, Resource("ViewLicensingLogs"));
            });
            Assert.Equal(Resource("NoLogsAvailable"), answer);
            var log = Path.Combine(_work, "stub.log");
            // The opener runs as a separate process, so its log line may appear after the dialog
            // closed.
            Pump(() => File.Exists(log));
            // The whole log is the single command of the second click, proving the first click
            // started nothing.
            Assert.Equal("xdg-open " + logs, File.ReadAllText(log).Trim());
        }

        [Fact]
        public void ServiceTab_DatabaseFolders_ListsTheConnectionList_ChecksAndOpensTheFolder()
        {
            var data = WriteConnectionList();
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(form => form is DatabaseContent, form =>
                {
                    var item = Find<ListView>(form, "_lvDatabases").Items.Cast<ListViewItem>().Single();
                    // The first four columns are the database's public name, its connection's
                    // public name, the database file name and the folder.
                    Assert.Equal(new[] { "Projektverwaltung", "Lokal", "ZenneliaDB.db", data }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(i => i.Text));
                    // no table Control: a discarded version
                    Find<Button>(form, "_btnCheck").PerformClick();
                    // The file is empty, with no Control table, so the check reports a discarded
                    // version in the fifth column.
                    Assert.Equal("DbIsDiscardedVersion", item.SubItems[4].Text);
                    item.Selected = true;
                    Find<Button>(form, "_btnFolder").PerformClick();
                    form.Close();
                });
                ClickLink(dialog, Resource("DatabaseFoldersAdministration"));
            });
            var log = Path.Combine(_work, "stub.log");
            Pump(() => File.Exists(log));
            // Opening the folder starts explorer.exe with the /e, switch and the folder.
            Assert.Equal($"explorer.exe /e,{data}", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void ServiceTab_ProxySettings_TheAdminProgramSavesTheEnteredProxyForTheMachine()
        {
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                // Started before the click because the click runs the admin program, whose window
                // has this title, while the typing runs on its own task.
                var typing = TypeInto(Resource("ProxySettings"), "proxytest", "{Return}");
                ClickLink(dialog, Resource("ProxySettings"));
                // Returns once the admin window is gone, or was killed after 30 s.
                typing.Wait();
            });
            // Mono's values.xml entry for the proxy, with the line break the file holds inside the
            // element.
            Assert.Contains("<value name=\"DownloadProxy\"\ntype=\"string\">proxytest</value>", MachineValues(Settings));
        }

        [Fact]
        public void ServiceTab_InstallFiles_CopiesTheChosenFileIntoTheReleaseAndRecordsItsCrc()
        {
            var file = Path.Combine(_work, "fix.dll");
            File.WriteAllText(file, "fix");
            // The CRC is computed from the source file before the dialog, so the expected list
            // line is known.
            SelroVo.Integrity.Cryptography.Crc32.TryGetCrc32ForFile(file, out var crc);
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                // The file dialog that opens is answered with this file.
                AnswerPath(file);
                ClickLink(dialog, Resource("InstallFiles"));
                // The message is read right after the click, so the copy has finished by then.
                Assert.Contains($"1 Dateien erfolgreich nach <{_release}> installiert.", Messages(dialog));
            });
            Assert.Equal("fix", File.ReadAllText(Path.Combine(_release, "fix.dll")));
            // files.crc in the release's .crcs folder gets a "name;crc" line for the copied file.
            Assert.Contains("fix.dll;" + crc, File.ReadAllLines(Path.Combine(_cache, ".crcs", Release, "files.crc")));
        }

        [Fact]
        public void ServiceTab_SearchProjects_FindsAProjectOfTheProjectDatabaseByGid()
        {
            // Two projects keyed by GID, so one search hit out of two can be checked.
            var projects = new DataTable("projects") { Columns = { "GID", "Name" }, Rows = { { "G-1", "Brücke Nord" }, { "G-2", "Halle" } } };
            // The database file is the one the connection list points at: FBData/ZenneliaDB.db.
            var db = new JALDERO.DB.Provider.SQLite.SQLiteProvider(Path.Combine(WriteConnectionList(), "ZenneliaDB.db"));
            db.CreateTable(projects, false, null, null);
            db.AddTables(new DataSet { Tables = { projects } });

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(form => form is SearchProjects, form =>
                {
                    // A lower-case search still finds "G-2", so the GID match ignores case for
                    // this input.
                    Find<TextBox>(form, "_tbSearch").Text = "g-2";
                    Find<Button>(form, "_btnSearch").PerformClick();
                    Assert.Equal("Halle", Find<ListView>(form, "_lvProjects").Items.Cast<ListViewItem>().Single().Text);
                    // The status reads hits over all projects: one of two.
                    Assert.Equal("1 / 2", Find<Label>(form, "_lblStatus").Text);
                    form.Close();
                });
                ClickLink(dialog, Resource("SearchProjects"));
            });
        }

        [Fact]
        public void ServiceTab_ShowMachineId_WritesTheValidIdToTheMessages()
        {
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "ZENNELIA ID");
                // The ID is the text after the resource label and ": " in the messages box.
                var id = Messages(dialog).Split(new[] { Resource("ZenneliaIDThisComputer") + ": " }, StringSplitOptions.None)[1].Trim();
                Assert.Equal(Zennelia.Webservice.Client.Helper.Validation.Match, Zennelia.Security.UniqueIdentifier.ValidIdentifier(id, "0"));
            });
        }

        [Fact]
        public void ServiceTab_StaticsToGoLoginData_ShowsThisMachineAndTheSyncPortOfTheProjectDatabase()
        {
            WriteConnectionList();
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnStaticsToGo");
                Answer(form => form is StaticsToGoLoginData, form =>
                {
                    Assert.Equal(System.Environment.MachineName, Find<TextBox>(form, "_tbServer").Text);
                    // The port comes from syncServerPort in the connection list.
                    Assert.Equal("8733", Find<TextBox>(form, "_tbPort").Text);
                    form.Close();
                });
                ClickLink(dialog, Resource("ShowStaticsToGoLoginData"));
            });
        }

        [Fact]
        public void ServiceTab_ServiceCredentials_TheAdminProgramHandsTheEnteredOnesToSc()
        {
            var log = Path.Combine(_work, "stub.log");
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnStaticsToGo");
                // The admin window titled ZenneliaSyncService gets the user name, Tab to the next
                // field, the password, then Return.
                var typing = TypeInto("ZenneliaSyncService", "svcuser", "{Tab}", "secret", "{Return}");
                ClickLink(dialog, Resource("SetServicePassword"));
                typing.Wait();
            });
            // sc.exe is started by the admin program, so the log can appear after the dialog
            // closed.
            Pump(() => File.Exists(log), 60000);
            Assert.Equal("sc.exe config ZenneliaSyncService obj= svcuser password= secret", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void LicenceTab_SearchLicence_IsRefusedAsTheInstalledOneIsUnreadable()
        {
            // The system licence is replaced by unreadable text for this test; the original bytes,
            // if any, are restored in finally.
            var systemLicence = SelroVo.LicenseFunctions.SystemLicenseFilename();
            var saved = File.Exists(systemLicence) ? File.ReadAllBytes(systemLicence) : null; // put back afterwards
            Directory.CreateDirectory(Path.GetDirectoryName(systemLicence));
            File.WriteAllText(systemLicence, "installed");
            // A new licence file the file dialog will pick.
            File.WriteAllText(Path.Combine(_work, "new.CCR"), "new");
            try
            {
                string answer = null;
                RunDialog("/license", dialog =>
                {
                    AnswerPath(Path.Combine(_work, "new.CCR"));
                    Answer(IsMessageBox, form => { answer = MessageText(form); form.Close(); });
                    Find<Button>(dialog, "CmdSearch").PerformClick();
                });
                // The refusal joins two resource texts with a line break.
                Assert.Equal(Resource("LicenseInstallFailed") + System.Environment.NewLine + Resource("ErrorReadingSystemLicence"), answer);
                // The installed licence is left untouched.
                Assert.Equal("installed", File.ReadAllText(systemLicence));
            }
            finally
            {
                // Without an earlier licence the test's file is deleted instead of restored.
                if (saved != null)
                    File.WriteAllBytes(systemLicence, saved);
                else
                    File.Delete(systemLicence);
            }
        }

        /// <summary>
        /// All dialogs run on one UI thread, as in the program (Mono's WinForms synchronization context
        /// stays bound to the first thread that used it).
        /// </summary>
        private static readonly BlockingCollection<Action> UiQueue = StartUiThread();

        /// <summary>
        /// Creates the STA thread that runs every queued action in order; marked background so it
        /// never keeps the test process alive.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var queue = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                // Blocks while the queue is empty; it never completes, so the thread serves all
                // tests.
                foreach (var action in queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            // The apartment must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        // the forms left open by a job that never ended: they hold the UI thread, so later dialogs fail at once
        private static string _held;

        /// <summary>
        /// Runs one dialog job on the UI thread and blocks the test thread until it ends, then
        /// rethrows any error there.
        /// </summary>
        private static void RunDialog(string startTab, Action<ZenneliaConfiguration> check)
        {
            // Once a job has hung, every later test fails at once, naming the forms left open.
            if (_held != null)
                throw new Exception("the UI thread is held by an earlier job: " + _held);
            Exception error = null;
            var done = new ManualResetEventSlim();
            UiQueue.Add(() =>
            {
                try
                {
                    // StartTab must be set before Show, as it picks the first page.
                    using (var dialog = new ZenneliaConfiguration { StartTab = startTab })
                    {
                        dialog.Show();
                        // Show returns before the dialog is visible; pumping until it is makes
                        // controls usable in check.
                        Pump(() => dialog.Visible);
                        check(dialog);
                        dialog.Close();
                    }
                }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            // a dialog or program that never ends fails the test, naming the forms still open, not the whole run
            if (!done.Wait(TimeSpan.FromMinutes(3)))
                throw new Exception("the job did not end: " + (_held = string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " " + f.Text))));
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Handles the next form that opens (a modal dialog or message box of the job) once ready.
        /// </summary>
        private static void Answer(Func<Form, bool> ready, Action<Form> handle)
        {
            // Snapshot of the forms already open; only forms opened later can match.
            var known = Application.OpenForms.Cast<Form>().ToList();
            // A WinForms timer ticks on the thread that created it, so Answer must be called on
            // the UI thread; ticks still arrive while a modal dialog pumps messages.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !known.Contains(f) && f.Visible);
                // No new visible form, or it is not ready yet: the timer keeps polling every 50
                // ms.
                if (form == null || !ready(form))
                    return;
                // Stopped before handling, so a handler that pumps messages or opens forms is
                // never entered twice.
                timer.Stop();
                handle(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Matched by type name, which covers Mono's message box form.
        /// </summary>
        private static bool IsMessageBox(Form form) => form.GetType().FullName.Contains("MessageBox");

        private static string MessageText(Form form)
        {
            // Mono's message box form keeps its text in the private msgbox_text field; if that
            // field is absent the window title is used.
            return (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text;
        }

        private static void Category(Form dialog, string button)
        {
            Find<Button>(dialog, button).PerformClick();
        }

        private static void ClickLink(Form dialog, string text)
        {
            // Exactly one link with this text must be in the panel; Single throws otherwise.
            var link = Find<FlowLayoutPanel>(dialog, "_panelControls").Controls.OfType<LinkLabel>().Single(l => l.Text == text);
            // The protected OnClick is invoked to raise the link's Click event as a mouse click
            // would.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
        }

        private static string Messages(Form dialog) => Find<TextBox>(dialog, "_tbMessages").Text;

        /// <summary>
        /// Processes UI messages every 20 ms until done holds or the timeout passes; must run on
        /// the UI thread.
        /// </summary>
        private static void Pump(Func<bool> done, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // One more pass and check after the loop, so a condition met at the very end still
            // passes; otherwise the assert fails with "timed out".
            Application.DoEvents();
            Assert.True(done(), "timed out");
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; the name must be unique.
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static void SetValue(RegistryKey root, string key, string name, object value)
        {
            using (var k = root.CreateSubKey(key))
            {
                k.SetValue(name, value);
                // Flush writes the key out at once, so a process started afterwards reads the new
                // value.
                k.Flush();
            }
        }

        private static string Resource(string name)
        {
            // Looks up the program's own resource strings from the dialog's assembly.
            return new System.Resources.ResourceManager("SelroVo.Properties.Resources", typeof(ZenneliaConfiguration).Assembly).GetString(name);
        }

        private string UseLocalDownload()
        {
            // Creates download/<release> and returns its parent, the folder written as
            // DownloadLocal.
            var download = Directory.CreateDirectory(Path.Combine(_work, "download", Release)).Parent.FullName;
            SetValue(Registry.CurrentUser, Vendor + @"\Management", "DownloadLocalEnabled", 1);
            SetValue(Registry.CurrentUser, Vendor + @"\Management", "DownloadLocal", download);
            return download;
        }

        private static void Zip(string file, string entry, string content)
        {
            // Create mode builds a new archive with a single entry holding the given text.
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                writer.Write(content);
        }

        // a machine key as the admin process wrote it (this process keeps its own copy of the key)
        private static string MachineValues(string key)
        {
            // Maps a key to Mono's registry file, e.g. a key ending in \Globals\Settings becomes
            // LocalMachine/…/globals/settings/values.xml under MONO_REGISTRY_PATH.
            return File.ReadAllText(Path.Combine(System.Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'), "values.xml"));
        }

        // the user's connection list: the project database in a SQLite folder, returned
        private string WriteConnectionList()
        {
            // One SQLite connection pointing at FBData, with sync port 8733, and one project
            // database on it; returns the FBData folder.
            var data = Directory.CreateDirectory(Path.Combine(_work, "FBData")).FullName;
            File.WriteAllText(Path.Combine(_user, "Connections.XML"), "<ConnectionsAndDatabases><connection><GUID>c1</GUID><publicName>Lokal</publicName>"
                + $"<provider>sqlite</provider><path2DB>{data}</path2DB><dbFileExtension>.db</dbFileExtension><syncServerPort>8733</syncServerPort></connection>"
                + "<database><dbName>ZenneliaDB</dbName><publicName>Projektverwaltung</publicName><internalName>FRILODATABASE</internalName><dbConnection>c1</dbConnection></database></ConnectionsAndDatabases>");
            return data;
        }

        // answers the next file or folder dialog (Mono's own dialog form) with a path
        private static void AnswerPath(string path)
        {
            // Mono shows file and folder dialogs in a form of type DialogForm.
            Answer(form => form.GetType().Name == "DialogForm", form =>
            {
                // The form's owner field holds the file or folder dialog object that controls it.
                var dialog = Field(form, "owner");
                if (dialog is FolderBrowserDialog folder)
                {
                    folder.SelectedPath = path;
                    ((Button)Field(dialog, "okButton")).PerformClick();
                }
                else
                {
                    ((ComboBox)Field(dialog, "fileNameComboBox")).Text = path;
                    ((Button)Field(dialog, "openSaveButton")).PerformClick();
                }
            });
        }

        private static object Field(object target, string name)
        {
            // Walks up the base types, since the private fields are declared on base classes.
            for (var type = target.GetType(); ; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return field.GetValue(target);
            }
        }

        /// <summary>
        /// Types into a dialog of the admin program as a user would, with xdotool (XTEST) in its own process: the
        /// top-level window with this title (Mono names the windows of controls by their text, too) gets the focus,
        /// then each input is typed, or pressed as "{keys}"; still there 30 s later, it is killed, so the test fails.
        /// </summary>
        private static Task TypeInto(string title, params string[] input)
        {
            return Task.Run(() =>
            {
                // Matches a visible top-level window whose name equals the title exactly.
                var name = new[] { "search", "--maxdepth", "1", "--onlyvisible", "--name", "^" + title + "$" };
                // Skip(1) drops the leading "search" so --sync can go first; the search waits for
                // the window, then focuses it and waits for the focus.
                Xdotool(new[] { "search", "--sync" }.Concat(name.Skip(1)).Concat(new[] { "windowfocus", "--sync" }).ToArray());
                // A short pause before typing gives the focused window time to take input.
                Thread.Sleep(500);
                foreach (var step in input)
                    Xdotool(step.StartsWith("{") ? new[] { "key" }.Concat(step.Trim('{', '}').Split(' ')).ToArray() : new[] { "type", "--delay", "30", step });
                // The search exits with 0 while the window exists; it is polled every 500 ms.
                for (var watch = Stopwatch.StartNew(); Xdotool(name) == 0; Thread.Sleep(500))
                {
                    if (watch.ElapsedMilliseconds > 30000)
                    {
                        // Killing the window ends the admin dialog, so the test fails on its check
                        // instead of hanging.
                        Xdotool(name.Concat(new[] { "windowkill" }).ToArray());
                        break;
                    }
                }
            });
        }

        private static int Xdotool(params string[] args)
        {
            // Every argument is wrapped in double quotes; UseShellExecute is false, so xdotool
            // starts directly.
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false }))
            {
                // Returns the exit code, or -1 after killing an xdotool that ran longer than 60 s.
                if (xdotool.WaitForExit(60000))
                    return xdotool.ExitCode;
                xdotool.Kill();
                return -1;
            }
        }

        private static string StartWebService()
        {
            // Binding port 0 makes the system pick a free loopback port, which is released again
            // for the web service to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = $"http://localhost:{port}/ZenneliaWebservice.svc";
            // The web service is started with its data folder and the address built from that
            // port.
            Services.WebServices.Start(WebServiceData, address);
            return address;
        }
    }
}
