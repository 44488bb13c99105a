/*
 * Drives the start window end to end under a headless display, with a test-controlled HOME and
 * registry and a local web service on loopback. Before each test the constructor resets the
 * management and directory values, creates a fresh work folder and puts stubs/bin first on PATH.
 * Commands the window launches then log to stub.log. RunWindow creates the form as the program's
 * start does, on a dedicated STA thread. Pump processes window messages until a condition holds,
 * and Dialogs records and closes each window an action opens. Registry, PATH and statics are
 * shared, so parallel runs are off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using SelroVo;
using SelroVo.Controls;
using SelroVo.Dialogs;
using SelroVo.Installation;
using SelroVo.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneliaSoftware.Tests
{
    /// <summary>
    /// The start window as Program creates it, on Xvfb, with HOME and the machine registry of the
    /// test (test.runsettings), the web-service stand-in on loopback and stubs/bin first on PATH.
    /// </summary>
    public class StartWindowTests
    {
        /// <summary>
        /// Registry paths; Settings and Management are used under the current user, Directories
        /// under both current user and local machine.
        /// </summary>
        private const string Vendor = @"Software\Valsatec + Beldevan GmbH";
        private const string Settings = Vendor + @"\Globals\Settings";
        private const string Directories = Vendor + @"\Globals\Directories";
        private const string Management = Vendor + @"\Management";

        /// <summary>
        /// HOME comes from the test environment; everything the tests write lives beneath it.
        /// </summary>
        private static readonly string Home = System.Environment.GetEnvironmentVariable("HOME");
        private static readonly string WebServiceData = Path.Combine(Home, "webservice");
        /// <summary>
        /// Static initialisers run in textual order, so WebServiceData is set before
        /// StartWebService uses it; the service is started once per run.
        /// </summary>
        private static readonly string WebServiceAddress = StartWebService();
        private static readonly string StubLog = Path.Combine(Home, "stub.log");

        /// <summary>
        /// A fresh GUID-named folder per test instance, so files from one test never reach another.
        /// </summary>
        private readonly string _work;

        public StartWindowTests()
        {
            // Clears statuses and paths earlier tests left, since the window decides its buttons
            // from them.
            ClearValues(Registry.CurrentUser, Management);
            ClearValues(Registry.LocalMachine, Directories);
            using (var globals = Registry.CurrentUser.CreateSubKey(Vendor + @"\Globals"))
                globals.DeleteValue("ZenneliaInternal", false);
            _work = Path.Combine(Home, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_work);
            // Removes the message file and the command log, so each test starts with no web
            // messages and an empty log.
            File.Delete(Path.Combine(WebServiceData, "ClientMessages.de.xml"));
            File.Delete(StubLog);
            // stubs/bin lies four levels above the test output folder. It is prepended only once,
            // because this constructor runs for every test in the same process.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));
            var path = System.Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(stubs))
                System.Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
            // The log path goes into the process environment, so programs the tests start inherit
            // it.
            System.Environment.SetEnvironmentVariable("ZENNELIA_STUB_LOG", StubLog);
            // German admin language, the web-service stand-in, a temp folder of the test, no internet checks
            SetValue(Registry.CurrentUser, Settings, "LanguageAdmin", "1031");
            SetValue(Registry.CurrentUser, Settings, "FavConnectionWebService", WebServiceAddress);
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 0);
            // CreateDirectory returns the new folder, whose full path becomes the user's temp
            // path.
            SetValue(Registry.CurrentUser, Directories, "TmpPath", Directory.CreateDirectory(Path.Combine(_work, "tmp")).FullName);
        }

        [Fact]
        public void Start_ShowsReleaseTitleDemoAndTheWebServiceMessages()
        {
            // Three messages, one of them marked SSV; the demo licence has no customer service, so
            // only two reach the list.
            File.WriteAllText(Path.Combine(WebServiceData, "ClientMessages.de.xml"),
                "<ClientMessages><Message Id=\"1\" Title=\"Neue Release\" Link=\"https://www.vendor.example/r\">Jetzt verfügbar</Message>" +
                "<Message Id=\"2\" Title=\"Nur SSV\" SSV=\"true\">Wartung</Message>" +
                "<Message Id=\"3\" Title=\"Schulung\">Termine</Message></ClientMessages>");

            RunWindow("/management", form =>
            {
                // The licence check and the message download finish asynchronously after Show, so
                // the test waits for both.
                Pump(() => Text(form, "_lblCustomerNumber") == "Demo" && Messages(form).Count == 2);
                var product = new System.Resources.ResourceManager("SelroVo.Properties.Resources", typeof(StartForm).Assembly).GetString("ZenneliaSoftware");
                // The title starts with the product name and the assembly version, each followed
                // by ' | '.
                Assert.StartsWith(product + " | " + typeof(StartForm).Assembly.GetName().Version + " | ", form.Text);
                Assert.True(Find<LinkLabel>(form, "_lblRequestLicence").Visible);
                Assert.Contains("Neue Release", Find<RichTextBoxEx>(form, "_rtbInfo").Text);
                // the SSV message is left out for a licence without customer service
                Assert.Equal(new long[] { 1, 3 }, Messages(form).Cast<object>().Select(m => Convert.ToInt64(m.GetType().GetProperty("Id").GetValue(m))).ToArray());
                // checks suspended: the notice says so
                Assert.Contains(Find<FlowLayoutPanel>(form, "stackpanel").Controls.Cast<Control>(), c => c.Name == "InternetCheckStatus");
            });
        }

        [Fact]
        public void LoadTasks_LicenceLinkAndActivationButton_AreMadeOnTheWindowThreadAndWork()
        {
            var release = InstallRelease();
            // A sibling release folder with a newer label makes the window offer an activation
            // button.
            var newer = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(release), "R-2026-1")).FullName;
            File.WriteAllText(Path.Combine(newer, "Label.ID"), "R-2026-1");

            RunWindow(() =>
            {
                var start = new StartForm();
                // Load is held until the tasks it starts have shown the link and the button
                start.Load += (s, e) => Pump(() => Find<LinkLabel>(start, "_lblRequestLicence").Visible && Find<FlowLayoutPanel>(start, "stackpanel").Controls.ContainsKey("Activation"));
                return start;
            }, form =>
            {
                var link = Find<LinkLabel>(form, "_lblRequestLicence");
                var button = (Button)Find<FlowLayoutPanel>(form, "stackpanel").Controls["Activation"];
                // Both controls were created on the window's thread, so they can be used without
                // Invoke.
                Assert.False(link.InvokeRequired || button.InvokeRequired);
                // OnLinkClicked is protected, so reflection raises the click; with the demo
                // licence exactly one notice appears, mentioning the demo licence.
                var notice = Dialogs(() => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }));
                Assert.Contains("Demolizenz", Assert.Single(notice));

                // the question is answered with yes; the installation monitor runs the admin program and closes itself
                string question = null;
                // PerformClick blocks in the message box's modal loop; this 50 ms timer runs
                // inside that loop, reads the question and answers Yes.
                using (var yes = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    yes.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()
                        .ForEach(f => { question = (string)Field(f, "msgbox_text"); f.DialogResult = DialogResult.Yes; });
                    yes.Start();
                    button.PerformClick();
                }
                Assert.Contains("R-2026-1", question);
            });
            // The machine registry is a values.xml file under MONO_REGISTRY_PATH, with a
            // lowercased, slash-separated key path; the activation has stored the newer release
            // folder there.
            var machine = Path.Combine(System.Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", Directories.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            Assert.Contains($">{newer}<", File.ReadAllText(machine));
        }

        [Fact]
        public void UpdateCheck_PreparedDownloadFolder_OffersFsoAndReleaseButtons()
        {
            var install = Path.Combine(_work, "install");
            Directory.CreateDirectory(Path.Combine(install, "R-2025-1"));
            File.WriteAllLines(Path.Combine(install, "R-2025-1", "Label.ID"), new[] { "R-2025-1" });
            SetValue(Registry.LocalMachine, Directories, "InstallPath", install);
            SetValue(Registry.LocalMachine, Directories, "current", Path.Combine(install, "R-2025-1"));
            var download = Path.Combine(_work, "download");
            Directory.CreateDirectory(Path.Combine(download, "FSN"));
            // A prepared download folder: an FSO version file for the installed release and a
            // release label naming a newer release.
            File.WriteAllText(Path.Combine(download, "FSN", "FSO.R-2025-1.txt"), "99.0.0.0");
            File.WriteAllText(Path.Combine(download, "LabelRelease.ID"), "R-2026-1\r\n");
            SetValue(Registry.CurrentUser, Management, "DownloadLocalEnabled", 1);
            SetValue(Registry.CurrentUser, Management, "DownloadLocal", download);
            // Status 0 suspends the checks and 1 limits them to patches, both with a notice; 2
            // runs every check and shows no notice.
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 2);

            RunWindow((string)null, form =>
            {
                var buttons = Find<FlowLayoutPanel>(form, "stackpanel").Controls;
                Pump(() => buttons.ContainsKey("FSO") && buttons.ContainsKey("Release"));
                // Both checks store status 2 under Management, and that status is what makes their
                // buttons.
                Assert.Equal("2", Registry.CurrentUser.OpenSubKey(Management).GetValue("FSOStatus").ToString());
                Assert.Equal("2", Registry.CurrentUser.OpenSubKey(Management).GetValue("ReleaseStatus").ToString());
                Assert.DoesNotContain(buttons.Cast<Control>(), c => c.Name == "InternetCheckStatus");
            });
        }

        [Fact]
        public void UpdateCheck_UnreadableDcVersionAndMissingPatch_EndAndThePatchCheckFails()
        {
            InstallRelease();
            SetValue(Registry.LocalMachine, Directories, "ZenneliaCache", Directory.CreateDirectory(Path.Combine(_work, "cache")).FullName);
            var download = Directory.CreateDirectory(Path.Combine(_work, "download", "R-2025-1")).FullName;
            // The version file does not hold a usable DC version, and the patch list names a zip
            // that is not in the download folder.
            File.WriteAllText(Path.Combine(download, "DC-Grundbaustatik.version"), "2025-1");
            File.WriteAllText(Path.Combine(download, "Patchlist2_z.txt"), "R-2025-1/Patch01.zip\n");
            SetValue(Registry.CurrentUser, Management, "DownloadLocalEnabled", 1);
            SetValue(Registry.CurrentUser, Management, "DownloadLocal", Path.GetDirectoryName(download));
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 2);
            // This uninstall entry makes a DC program at version 1.0 appear installed; it lives in
            // the shared machine registry, so finally removes it.
            const string dc = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\DC-Test";
            SetValue(Registry.LocalMachine, dc, "DisplayName", "DC-Grundbaustatik");
            SetValue(Registry.LocalMachine, dc, "DisplayVersion", "1.0");
            try
            {
                // both checks end: DC without an update, the patch check with its failure
                RunWindow((string)null, form =>
                {
                    var management = Registry.CurrentUser.OpenSubKey(Management);
                    // Status values are compared as text; the null-conditional keeps the wait
                    // going while a value is still missing.
                    Pump(() => "0".Equals(management.GetValue("DCFoundationStatus")?.ToString())
                               && ((int)PatchCheckResult.PatchesInCompleteFilesMissing).ToString().Equals(management.GetValue("PatchStatus")?.ToString()));
                });
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(dc, false);
            }
        }

        [Fact]
        public void PatchInstallation_FurtherCallsWhileOneRuns_AreRefused()
        {
            // a check that an earlier window started has ended
            Assert.True(SpinWait.SpinUntil(() => !MyGlobals.PatchCheckRunning, 60000));

            // the completion handlers of earlier tests' windows are gone with their windows
            typeof(Patches).GetField("OnPatchCompleted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // while a check or installation runs, two more calls arrive: both are refused, it keeps running
            MyGlobals.PatchCheckRunning = true;
            try
            {
                // Both refused calls return PatchCheckNotDone and leave the running flag set.
                Assert.Equal(PatchCheckResult.PatchCheckNotDone, Patches.ExecuteInstallation("R-2025-1", true));
                Assert.Equal(PatchCheckResult.PatchCheckNotDone, Patches.ExecuteInstallation("R-2025-1", true));
                Assert.True(MyGlobals.PatchCheckRunning);
            }
            finally
            {
                // The flag is static, so it is reset for the tests that follow.
                MyGlobals.PatchCheckRunning = false;
            }
        }

        [Fact]
        public void StartOptions_MapToTheWindow()
        {
            // Only the forms are created, never shown; options that select a page are kept as
            // StartOption.
            RunOnUiThread(() =>
            {
                foreach (var option in new[] { "/service", "/license", "/database", "/settings", "/release", "/component" })
                {
                    var form = Create(option);
                    Assert.Equal(option, form.StartOption);
                    Assert.False(form.UpdatesAlreadyChecked);
                }
                Assert.True(Create("/updatepatch").UpdatesAlreadyChecked);
                Assert.Equal("/updatefso", Create("/updatefso").StartOption);
                Assert.Null(Create("/management").StartOption);
                Assert.Null(Create("/checkupdates").StartOption);
                Assert.Null(Create(null).StartOption);
            });
        }

        [Fact]
        public void StoredStatuses_MakeTheirButtons()
        {
            // as the update notifier leaves them: FSO and release 2, patches 3 (prepared), DC 2
            SetValue(Registry.CurrentUser, Management, "FSOStatus", 2);
            SetValue(Registry.CurrentUser, Management, "PatchStatus", 3);
            SetValue(Registry.CurrentUser, Management, "ReleaseStatus", 2);
            SetValue(Registry.CurrentUser, Management, "DCFoundationStatus", 2);
            // without the start's update check, which would store its own results
            RunWindow(() => new StartForm(), form =>
            {
                var buttons = Find<FlowLayoutPanel>(form, "stackpanel").Controls;
                // Every check type is reported as finished, so each stored status is turned into
                // buttons as if its check had just ended.
                foreach (StartForm.UpdateCheckType type in Enum.GetValues(typeof(StartForm.UpdateCheckType)))
                    form.UpdateCheckCompleted(type);
                Assert.True(new[] { "FSO", "Patches", "Release", "DC" }.All(buttons.ContainsKey), string.Join(",", buttons.Cast<Control>().Select(c => c.Name)));

                buttons.Clear();
                // Here FSO and release 1, patches 2 and DC foundation 0 make no button, while a DC
                // soil status of 2 still makes the DC button.
                SetValue(Registry.CurrentUser, Management, "FSOStatus", 1);
                SetValue(Registry.CurrentUser, Management, "PatchStatus", 2);
                SetValue(Registry.CurrentUser, Management, "ReleaseStatus", 1);
                SetValue(Registry.CurrentUser, Management, "DCFoundationStatus", 0);
                SetValue(Registry.CurrentUser, Management, "DCSoilStatus", 2);
                foreach (StartForm.UpdateCheckType type in Enum.GetValues(typeof(StartForm.UpdateCheckType)))
                    form.UpdateCheckCompleted(type);
                // Only DC remains, followed by the notice for suspended checks, because the
                // constructor set InternetCheckStatus 0.
                Assert.Equal(new[] { "DC", "InternetCheckStatus" }, buttons.Cast<Control>().Select(c => c.Name).ToArray());
                // after the one button the notice keeps its gap
                Assert.StartsWith("  ", buttons["InternetCheckStatus"].Text);
            });
        }

        [Fact]
        public void UpdateButtons_AllFiveAndTheReAddedPatchButton_LieInsideTheirPanel()
        {
            // InstallRelease returns the release folder; its parent is the install path, where the
            // newer sibling is created.
            var newer = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(InstallRelease()), "R-2026-1")).FullName;
            File.WriteAllText(Path.Combine(newer, "Label.ID"), "R-2026-1"); // a newer installed release: the activation button
            SetValue(Registry.LocalMachine, Directories, "ZenneliaCache", Directory.CreateDirectory(Path.Combine(_work, "cache")).FullName);
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 2);
            SetValue(Registry.CurrentUser, Management, "FSOStatus", 2);
            SetValue(Registry.CurrentUser, Management, "PatchStatus", 3);
            SetValue(Registry.CurrentUser, Management, "ReleaseStatus", 2);
            RunWindow(() => new StartForm(), form =>
            {
                var panel = Find<FlowLayoutPanel>(form, "stackpanel");
                // after the start's own DC check (no DC here) a DC update is found too
                Pump(() => "0".Equals(Registry.CurrentUser.OpenSubKey(Management).GetValue("DCSoilStatus")?.ToString()) && panel.Controls.ContainsKey("Activation"));
                // Written only after the window's own DC check has stored its result, so that
                // result is already in place.
                SetValue(Registry.CurrentUser, Management, "DCFoundationStatus", 2);
                // the window's own DC check ends first: with these widths the five buttons take three rows
                foreach (var type in new[] { StartForm.UpdateCheckType.DC, StartForm.UpdateCheckType.Fso, StartForm.UpdateCheckType.Patch, StartForm.UpdateCheckType.Release })
                    form.UpdateCheckCompleted(type);
                // Every button must end within the panel's client height, and the panel must end
                // above the info panel.
                Action inside = () => Assert.All(panel.Controls.OfType<Button>(), b =>
                    Assert.True(b.Bottom <= panel.ClientSize.Height && panel.Bottom <= Find<Control>(form, "_panelInfos").Top, b.Name + b.Bounds));
                inside();
                Assert.Equal(5, panel.Controls.OfType<Button>().Count());
                // no patches in the cache: the patch dialog says so and puts its button back, last
                Assert.Single(Dialogs(() => ((Button)panel.Controls["Patches"]).PerformClick()));
                Assert.Equal("Patches", panel.Controls.Cast<Control>().Last().Name);
                inside();
            });
        }

        [Fact]
        public void InfoTile_WithoutMessages_ShowsHomepageAndTempHintWhoseLinkEmptiesTheTempFolder()
        {
            var tmp = Registry.CurrentUser.OpenSubKey(Directories).GetValue("TmpPath").ToString();
            using (var big = File.Create(Path.Combine(tmp, "big.tmp")))
                big.SetLength(600L * 1024 * 1024); // sparse: 0.6 GB > 0.5 GB

            RunWindow((string)null, form =>
            {
                // With no web messages the list holds the homepage entry and the temp folder hint.
                Pump(() => Messages(form).Count == 2);
                var rtb = Find<RichTextBoxEx>(form, "_rtbInfo");
                Assert.Contains("Zennelia Homepage", rtb.Text);
                Assert.Contains("Link zur Webseite", rtb.Text);

                // The link text carries the label, then the target after '#'; the web link goes to
                // the desktop opener, whose command line lands in the log.
                ClickLink(rtb, "Link zur Webseite#https://www.vendor.example");
                Pump(() => File.Exists(StubLog) && File.ReadAllText(StubLog).Contains("https://www.vendor.example/"));

                // The delete link empties the temp folder and drops its hint, leaving one message.
                ClickLink(rtb, "Jetzt löschen#/deletefrilotemp");
                Assert.Empty(Directory.GetFileSystemEntries(tmp));
                Assert.Single(Messages(form));
            });
        }

        [Fact]
        public void InfoTile_MoreThanFourTestInstallations_AddTheHintToRemoveThem()
        {
            var install = Path.GetDirectoryName(InstallRelease());
            // Five test release folders whose suffixes differ in case; with more than four such
            // installations the window adds message 1340.
            foreach (var name in new[] { "R-2024-1-Alpha", "R-2024-2-alpha", "R-2025-1-Prerelease", "R-2025-2-prerelease", "R-2026-1-finalrelease" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(install, name)).FullName, "Label.ID"), name);

            RunWindow((string)null, form => Pump(() => Messages(form).Cast<object>().Any(m => Convert.ToInt64(m.GetType().GetProperty("Id").GetValue(m)) == 1340)));
        }

        [Fact]
        public void InternetCheckReducedToPatches_TheNoticeSaysSo()
        {
            // Status 1 limits the checks to patches; the notice then shows the matching resource
            // text after its leading gap.
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 1);
            RunWindow((string)null, form =>
            {
                var buttons = Find<FlowLayoutPanel>(form, "stackpanel").Controls;
                Pump(() => buttons.ContainsKey("InternetCheckStatus"));
                Assert.Equal(Resource("RemarkInternetCheckReducedToPatches"), buttons["InternetCheckStatus"].Text.Trim());
            });
        }

        [Fact]
        public void DroppedCcr_IsInstalledAsSystemLicence_AnUnreadableOneIsReported()
        {
            // the machine's system licence is put back afterwards
            var systemLicence = LicenseFunctions.SystemLicenseFilename();
            // Keeps the current system licence bytes and removes the file, so the drops start with
            // no system licence.
            var saved = File.Exists(systemLicence) ? File.ReadAllBytes(systemLicence) : null;
            if (saved != null)
                File.Delete(systemLicence);
            try
            {
                RunWindow((string)null, form =>
                {
                    Pump(() => Text(form, "_lblCustomerNumber") == "Demo");
                    // A file that is not a licence is ignored: no dialog and no system licence.
                    Assert.Empty(Drop(form, "licence.txt"));
                    Assert.False(File.Exists(systemLicence));

                    // no system licence yet: copied without checks, nothing to say; the copy is refused when read
                    Find<Label>(form, "_lblCustomerNumber").Text = "";
                    Assert.Empty(Drop(form, "first.CCR"));
                    Assert.Equal("first.CCR", File.ReadAllText(systemLicence));
                    Pump(() => Text(form, "_lblCustomerNumber") == "Demo");

                    // With a system licence present, the dropped file is read first; it is not a
                    // valid licence, so the error is shown and the first copy stays.
                    var message = Assert.Single(Drop(form, "second.ccr"));
                    Assert.Contains(Resource("ErrorReadingSystemLicence"), message);
                    Assert.Equal("first.CCR", File.ReadAllText(systemLicence));
                });
            }
            finally
            {
                // Restores the saved licence, or removes the one the test left behind.
                if (saved != null)
                    File.WriteAllBytes(systemLicence, saved);
                else if (File.Exists(systemLicence))
                    File.Delete(systemLicence);
            }
        }

        [Fact]
        public void SettingsMenuAndSocialButtons_OpenTheirPages_AboutShowsTheRelease()
        {
            InstallRelease();
            RunWindow((string)null, form =>
            {
                // Five menu entries and five buttons hand their pages to the desktop opener, one
                // log line each.
                foreach (var item in new[] { "toolStripMenuItemHomePage", "fAQToolStripMenuItem", "helpToolStripMenuItem", "zenneliaAktuellToolStripMenuItem", "zenneliaUpdateToolStripMenuItem" })
                    MenuItem(form, item).PerformClick();
                foreach (var button in new[] { "_btnXi", "_btnLi", "_btnTw", "_btnYt", "_btnFb" })
                    Find<Button>(form, button).PerformClick();
                var pages = new[] { "/de/", "/faq/", "DE/Manuals/vendor-software.pdf", "/news-updates/", "xing.com", "linkedin.com", "twitter.com", "youtube.com", "facebook.com" };
                Pump(() => File.Exists(StubLog) && File.ReadAllLines(StubLog).Length == 10);
                Assert.All(pages, page => Assert.Contains(page, File.ReadAllText(StubLog)));

                // The about dialog shows the installed release from its label.
                var about = Assert.Single(Dialogs(() => MenuItem(form, "toolStripMenuItemAbout").PerformClick()));
                Assert.Contains("Release: R-2025-1", about);
            });
        }

        [Fact]
        public void Keys_ForTheDemoCustomer_NoTeamViewer_InternalManagerOnlyInternally_ReleaseInfo()
        {
            InstallRelease();
            RunWindow((string)null, form =>
            {
                Pump(() => Text(form, "_lblCustomerNumber") == "Demo");
                // The menu item exists as a field but is not placed in the settings menu for the
                // demo customer.
                Assert.DoesNotContain(MenuItem(form, "toolStripMenuItemTeamViewer"), ((ToolStrip)Field(form, "_settingsMenu")).Items.Cast<ToolStripItem>());
                // F8 and F10 do nothing for a user who is not internal; once the internal flag is
                // set, F10 looks for the internal manager and reports it missing.
                Assert.Empty(Dialogs(() => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F8))));
                Assert.Empty(Dialogs(() => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F10))));

                SetValue(Registry.CurrentUser, Vendor + @"\Globals", "ZenneliaInternal", 1);
                Assert.Contains("ZenneliaInternalManager wurde nicht gefunden", Assert.Single(Dialogs(() => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.F10)))));

                // R shows the release from Label.ID, including its build number.
                var info = Assert.Single(Dialogs(() => Raise(form, "OnKeyUp", new KeyEventArgs(Keys.R))));
                Assert.Contains("R-2025-1", info);
                Assert.Contains("Build 7", info);
            });
        }

        [Fact]
        public void FccTile_StartsFccOfTheReleaseAndThenClosesThisProgram()
        {
            var release = InstallRelease();
            // A small program, compiled with mcs into the release folder as FCC.exe, writes its
            // arguments to FCC.log, so the test can see how it was started.
            File.WriteAllText(Path.Combine(_work, "FCC.cs"), "class P { static void Main(string[] a) { System.IO.File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + \"FCC.log\", string.Join(\" \", a)); } }");
            using (var mcs = Process.Start(new ProcessStartInfo("mcs", $"-out:\"{release}/FCC.exe\" \"{_work}/FCC.cs\"") { UseShellExecute = false }))
            {
                mcs.WaitForExit();
                Assert.Equal(0, mcs.ExitCode);
            }
            var log = Path.Combine(release, "FCC.log");

            RunWindow((string)null, form =>
            {
                // the program's closing, started as a task, is held here instead of ending the test host
                var held = new HeldTasks();
                // Inside this task TaskScheduler.Current is HeldTasks, so tasks the click starts
                // on the current scheduler are queued and never run.
                var click = new Task(() => Raise(Find<Control>(form, "_fccTile"), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
                click.RunSynchronously(held);
                click.Wait();
                // FCC was started with the single argument /FSO.
                Pump(() => File.Exists(log) && File.ReadAllText(log) == "/FSO");
                Assert.Single(held.Queued);
            });
        }

        [Fact]
        public void OptionsWithoutWindow_EndWithTheirResult()
        {
            // the program as a process, with a machine of its own: registry, temp and cache folder
            var cache = Directory.CreateDirectory(Path.Combine(_work, "cache")).FullName;
            var root = Path.Combine(_work, "root");
            // The process gets its own machine registry: values.xml under its MONO_REGISTRY_PATH
            // with lowercased key folders, naming only this cache and root.
            var lm = Path.Combine(_work, "machine", "LocalMachine", "software", "valsatec + beldevan gmbh", "globals", "directories");
            Directory.CreateDirectory(lm);
            File.WriteAllText(Path.Combine(lm, "values.xml"), $"<values><value name=\"ZenneliaCache\" type=\"string\">{cache}</value>" +
                                                              $"<value name=\"RootPath\" type=\"string\">{root}</value></values>");
            Directory.CreateDirectory(Path.Combine(_work, "home"));

            // demo licence: no TeamViewer
            Assert.Equal(0, RunProgram("/teamviewer"));
            // This option downloads nothing into the cache.
            Assert.Empty(Directory.GetFiles(cache));
            // the start has made the user's folders under the root path
            var rootEntries = Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories);
            // the admin program's result: FL.PdfPrinterConfig cannot create the printer here
            Assert.Equal(3, RunProgram("/installfrilopdf"));
            // This option started no logged command.
            Assert.False(File.Exists(StubLog));
            // eDocPrintPro from the cache through cmd.exe: its Windows installer cannot run here, so the printer is not set up
            using (var zip = new System.IO.Compression.ZipArchive(File.Create(Path.Combine(cache, "eDocPrintPro.zip")), System.IO.Compression.ZipArchiveMode.Create))
                zip.CreateEntry("eDocPrintPro.exe");
            // The cached zip holds an empty installer entry; it is extracted and started through
            // cmd.exe, and the next assertion checks the logged command line.
            Assert.NotEqual(0, RunProgram("/installedocfrilopdf"));
            Assert.Equal(new[] { $"cmd.exe /C {cache}/eDocPrintPro.exe /exenoui /qn /promptrestart" }, File.ReadAllLines(StubLog));
            // the demo projects come from the web server only, which is not reached here
            Assert.Equal(1, RunProgram("/downloaddemoprojects"));
            // The failed download leaves the root folders exactly as the first start made them.
            Assert.Equal(rootEntries, Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void DcButton_DownloadsTheMsiAndInstallsItThroughTheAdminProgram()
        {
            InstallRelease();
            var cache = Directory.CreateDirectory(Path.Combine(_work, "cache")).FullName;
            SetValue(Registry.LocalMachine, Directories, "ZenneliaCache", cache);
            var download = Path.Combine(_work, "download");
            Directory.CreateDirectory(Path.Combine(download, "R-2025-1"));
            File.WriteAllText(Path.Combine(download, "R-2025-1", "DC-Grundbaustatik.msi"), "msi");
            SetValue(Registry.CurrentUser, Management, "DownloadLocalEnabled", 1);
            SetValue(Registry.CurrentUser, Management, "DownloadLocal", download);
            SetValue(Registry.CurrentUser, Management, "DCFoundationStatus", 2);

            RunWindow(() => new StartForm(), form =>
            {
                // Makes the DC button from the stored status 2 without running a check.
                form.UpdateCheckCompleted(StartForm.UpdateCheckType.DC);
                var button = Find<FlowLayoutPanel>(form, "stackpanel").Controls["DC"];
                // the installation monitor closes itself when every step is done; a failed one is closed after a while
                using (var timer = new System.Windows.Forms.Timer { Interval = 120000 })
                {
                    // Any monitor still open after two minutes is closed, so PerformClick can
                    // return.
                    timer.Tick += (s, e) => Application.OpenForms.OfType<InstallationMonitor>().ToList().ForEach(f => f.Close());
                    timer.Start();
                    ((Button)button).PerformClick();
                }
                // After the install the button is hidden, msiexec was called quietly with the
                // cached package, and the stored status is cleared to an empty string.
                Assert.False(button.Visible);
                Assert.StartsWith($"msiexec.exe /qn /i {cache}/DC-Grundbaustatik.msi CREATE_DESKTOP_ICONS=0", Assert.Single(File.ReadAllLines(StubLog)));
                Assert.Equal("", Registry.CurrentUser.OpenSubKey(Management).GetValue("DCFoundationStatus"));
            });
        }

        [Fact]
        public void InfoTile_NextAndPrevWrapAround_TheTimerStepsOn()
        {
            File.WriteAllText(Path.Combine(WebServiceData, "ClientMessages.de.xml"),
                "<ClientMessages><Message Id=\"1\" Title=\"Eins\">a</Message><Message Id=\"2\" Title=\"Zwei\">b</Message>" +
                "<Message Id=\"3\" Title=\"Drei\">c</Message></ClientMessages>");

            RunWindow((string)null, form =>
            {
                var rtb = Find<RichTextBoxEx>(form, "_rtbInfo");
                Pump(() => rtb.Text.StartsWith("Eins"));
                var next = Find<Control>(form, "_pbNextInfo");
                var prev = Find<Control>(form, "_pbPrevInfo");
                var shown = new List<string>();
                // Three next clicks wrap from Drei back to Eins, and prev from Eins wraps back to
                // Drei.
                foreach (var button in new[] { next, next, next, prev, prev })
                {
                    Raise(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    shown.Add(rtb.Lines[0]);
                }
                Assert.Equal(new[] { "Zwei", "Drei", "Eins", "Drei", "Zwei" }, shown);

                var timer = (System.Windows.Forms.Timer)Field(form, "_messagesTimer");
                // OnTick is raised directly instead of waiting for the interval; from Zwei it
                // steps on to Drei.
                typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, new object[] { EventArgs.Empty });
                Assert.Equal("Drei", rtb.Lines[0]);
            });
        }

        /// <summary>
        /// Runs ZenneliaSoftware.exe with the option, HOME, registry and TMPDIR under the test's folder; returns its exit code.
        /// </summary>
        private int RunProgram(string option)
        {
            // Starts the built program under mono from the test output folder.
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenneliaSoftware.exe")}\" {option}") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = Path.Combine(_work, "home");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_work, "machine");
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(_work, "tmp");
            using (var process = Process.Start(info))
            {
                // A process still running after two minutes is killed and fails the test instead
                // of holding up the run.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    Assert.Fail(option + " did not end");
                }
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Raises the protected OnLinkClicked with the given link text, as a click on a link in the
        /// text box would.
        /// </summary>
        private static void ClickLink(RichTextBox rtb, string linkText)
        {
            typeof(RichTextBox).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(rtb, new object[] { new LinkClickedEventArgs(linkText) });
        }

        /// <summary>
        /// Creates release R-2025-1, labelled R-2025-1 Build 7, under the work folder's install
        /// path and registers both in the machine directories; returns the release folder.
        /// </summary>
        private string InstallRelease()
        {
            var install = Path.Combine(_work, "install");
            var release = Directory.CreateDirectory(Path.Combine(install, "R-2025-1")).FullName;
            File.WriteAllText(Path.Combine(release, "Label.ID"), "R-2025-1 Build 7");
            SetValue(Registry.LocalMachine, Directories, "InstallPath", install);
            SetValue(Registry.LocalMachine, Directories, "current", release);
            return release;
        }

        /// <summary>
        /// Drags a file of that name from the test's folder onto the window and drops it; returns the dialogs shown.
        /// </summary>
        private List<string> Drop(Form form, string name)
        {
            var file = Path.Combine(_work, name);
            File.WriteAllText(file, name);
            // DragEnter and DragDrop receive the same args, carrying the file list with the copy
            // effect allowed.
            var args = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            return Dialogs(() =>
            {
                Raise(form, "OnDragEnter", args);
                Raise(form, "OnDragDrop", args);
            });
        }

        /// <summary>
        /// Runs action on the UI thread and closes each form it opens (message box or dialog), once shown;
        /// returns their title and text.
        /// </summary>
        private static List<string> Dialogs(Action action)
        {
            // Forms already open before the action are remembered, so only new ones are recorded
            // and closed.
            var known = Application.OpenForms.Cast<Form>().ToList();
            var seen = new List<string>();
            // The timer only ticks while messages are pumped, for example inside a modal dialog's
            // loop, which is how modal windows get closed during the action.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !known.Contains(f) && f.Visible).ToList())
                    {
                        known.Add(form);
                        // Message boxes keep their text in the private msgbox_text field; other
                        // forms fall back to the texts of their top-level controls.
                        seen.Add(form.Text + "\n" + (form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form)
                                                     ?? string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text))));
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }

        /// <summary>
        /// Invokes a protected On... method of Control by name, so the event fires as it would from
        /// user input.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        /// <summary>
        /// Reads a non-public instance field declared on the object's runtime type; private fields
        /// of base classes are not found this way.
        /// </summary>
        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static ToolStripItem MenuItem(Form form, string name)
        {
            return (ToolStripItem)Field(form, name);
        }

        /// <summary>
        /// Reads a string from the start program's resources in the current UI culture.
        /// </summary>
        private static string Resource(string name)
        {
            return new System.Resources.ResourceManager("SelroVo.Properties.Resources", typeof(StartForm).Assembly).GetString(name);
        }

        /// <summary>
        /// Runs tasks started inline and keeps those queued, unrun.
        /// </summary>
        private sealed class HeldTasks : TaskScheduler
        {
            public readonly List<Task> Queued = new List<Task>();

            protected override void QueueTask(Task task) => Queued.Add(task);

            /// <summary>
            /// Inline execution is allowed only for tasks that were never queued; RunSynchronously
            /// takes this path, while queued tasks stay held.
            /// </summary>
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => !taskWasPreviouslyQueued && TryExecuteTask(task);

            protected override IEnumerable<Task> GetScheduledTasks() => Queued;
        }

        /// <summary>
        /// Calls Program's private static CreateStartForm, so the form gets the same setup as on a
        /// real start.
        /// </summary>
        private static StartForm Create(string option)
        {
            return (StartForm)typeof(StartForm).Assembly.GetType("SelroVo.Program")
                .GetMethod("CreateStartForm", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { option });
        }

        /// <summary>
        /// Shows the window as the start does and runs the check while its messages are pumped.
        /// </summary>
        private static void RunWindow(string option, Action<StartForm> check)
        {
            RunWindow(() => Create(option), check);
        }

        /// <summary>
        /// The form is shown, the check runs only once the title is set, and the form is closed and
        /// disposed on the same thread.
        /// </summary>
        private static void RunWindow(Func<StartForm> create, Action<StartForm> check)
        {
            RunOnUiThread(() =>
            {
                using (var form = create())
                {
                    form.Show();
                    Pump(() => form.Text.Length > 0);
                    check(form);
                    form.Close();
                }
            });
        }

        private static void RunOnUiThread(Action action)
        {
            Exception error = null;
            // An exception from the action is caught on the UI thread and rethrown on the test
            // thread, with the original as inner exception.
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            // Windows Forms windows and OLE drag and drop need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the process alive if a window hangs.
            thread.IsBackground = true;
            thread.Start();
            // a window or dialog that never ends fails the test, not the whole run
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the window did not end");
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Polls the condition every 20 ms while processing messages, 30 s by default; a final
        /// DoEvents and check follow, so a condition met during the last wait still passes.
        /// </summary>
        private static void Pump(Func<bool> done, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
            Assert.True(done(), "timed out");
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches all nested controls; Single fails if the name is missing or used twice.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static string Text(Form form, string name)
        {
            return Find<Control>(form, name).Text;
        }

        private static IList Messages(StartForm form)
        {
            // The private _messages list of StartForm, holding the messages of the info tile.
            return (IList)typeof(StartForm).GetField("_messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void ClearValues(RegistryKey root, string key)
        {
            // CreateSubKey opens or creates the key, so clearing also works on a first run; Flush
            // writes the change out for other processes.
            using (var k = root.CreateSubKey(key))
            {
                foreach (var name in k.GetValueNames())
                    k.DeleteValue(name);
                k.Flush();
            }
        }

        private static void SetValue(RegistryKey root, string key, string name, object value)
        {
            using (var k = root.CreateSubKey(key))
            {
                k.SetValue(name, value);
                k.Flush(); // for the programs this test starts
            }
        }

        private static string StartWebService()
        {
            // Port 0 lets the system pick a free loopback port. It is released again before the
            // web service binds it at the returned address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = $"http://localhost:{port}/ZenneliaWebservice.svc";
            Services.WebServices.Start(WebServiceData, address);
            return address;
        }
    }
}
