using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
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
        private const string Vendor = @"Software\Valsatec + Beldevan GmbH";
        private const string Settings = Vendor + @"\Globals\Settings";
        private const string Directories = Vendor + @"\Globals\Directories";
        private const string Release = "R-2025-1";

        private static readonly string Home = System.Environment.GetEnvironmentVariable("HOME");
        private static readonly string WebServiceData = Path.Combine(Home, "webservice");
        private static readonly string WebServiceAddress = StartWebService();

        private readonly string _work;
        private readonly string _release;
        private readonly string _cache;
        private readonly string _tmp;
        private readonly string _user;

        public ConfigurationTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Vendor, false);
            Registry.LocalMachine.DeleteSubKeyTree(Vendor, false);
            _work = Path.Combine(Home, "work", Guid.NewGuid().ToString("N"));
            _release = Directory.CreateDirectory(Path.Combine(_work, "install", Release)).FullName;
            File.WriteAllLines(Path.Combine(_release, "Label.ID"), new[] { Release });
            _cache = Directory.CreateDirectory(Path.Combine(_work, "cache")).FullName;
            _tmp = Directory.CreateDirectory(Path.Combine(_work, "tmp")).FullName;
            _user = Directory.CreateDirectory(Path.Combine(_work, "user")).FullName;
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));
            var path = System.Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(stubs))
                System.Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
            System.Environment.SetEnvironmentVariable("ZENNELIA_STUB_LOG", Path.Combine(_work, "stub.log"));
            SetValue(Registry.CurrentUser, Settings, "LanguageAdmin", "1031");
            SetValue(Registry.CurrentUser, Settings, "InternetCheckStatus", 0);
            SetValue(Registry.CurrentUser, Settings, "FavConnectionWebService", WebServiceAddress);
            SetValue(Registry.CurrentUser, Directories, "TmpPath", _tmp);
            SetValue(Registry.CurrentUser, Directories, "UserPath", _user);
            SetValue(Registry.LocalMachine, Directories, "InstallPath", Path.GetDirectoryName(_release));
            SetValue(Registry.LocalMachine, Directories, "current", _release);
            SetValue(Registry.LocalMachine, Directories, "ZenneliaCache", _cache);
        }

        [Fact]
        public void StartTab_SelectsThePageByName_AndANameWithoutViewOpensTheFirst()
        {
            foreach (var (startTab, page) in new[] { ("/service", "service"), ("license", "license"), ("/release", "release"), ("/database", "release"), (null, "release") })
            {
                RunDialog(startTab, dialog =>
                {
                    var tabs = Find<TabControl>(dialog, "_tabs");
                    Assert.Equal(new[] { "release", "service", "license" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                    Assert.Equal(page, tabs.SelectedTab.Name);
                });
            }
        }

        [Fact]
        public void ReleaseTab_ListsTheInstalledReleases_WithTheActiveOne()
        {
            var older = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_release), "R-2024-2")).FullName;
            File.WriteAllLines(Path.Combine(older, "Label.ID"), new[] { "R-2024-2" });
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_release), "NoRelease"));

            RunDialog("/release", dialog =>
            {
                var items = Find<ListView>(dialog, "_lvReleases").Items.Cast<ListViewItem>().ToList();
                Assert.Equal(new[] { "R-2024-2", Release }, items.Select(i => i.Text));
                Assert.Equal(new[] { "", "aktiv" }, items.Select(i => i.SubItems[2].Text));
            });
        }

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
                Answer(IsMessageBox, form => form.DialogResult = DialogResult.Yes);
                Find<Button>(dialog, "_btnRemove").PerformClick();
                Assert.Equal(new[] { Release }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            });
            Assert.False(Directory.Exists(older));
            Assert.True(Directory.Exists(_release));
        }

        [Fact]
        public void ServiceTab_InstallPdfPrinter_RunsTheAdminProgramWhichReachesThePdfTool()
        {
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnInstallation");
                ClickLink(dialog, "Nur ZENNELIA PDF-Drucker installieren");
                // here the printer driver cannot be created: the tool answers "installation invalid" (3)
                Pump(() => Messages(dialog).Contains("Die Installation des PDF-Druckers ist fehlgeschlagen."), 60000);
                Assert.False(Find<Control>(dialog, "_loadingWindow").Visible);
            });
            Assert.Contains("reinstallProcess.ExitCode: 3", File.ReadAllText(Path.Combine(_cache, ".logs", "protocol.log")));
        }

        [Fact]
        public void ServiceTab_SaveLayoutFolder_WritesItForTheMachineThroughTheAdminProgram()
        {
            var layout = Directory.CreateDirectory(Path.Combine(_work, "layout")).FullName;
            SetValue(Registry.CurrentUser, Directories, "BasePath", layout);

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "Layout-Ordner für alle Benutzer übernehmen");
            });
            // written by the admin process: read from its registry file (this process keeps its own copy of the key)
            var values = Path.Combine(System.Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", Directories.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            Assert.Contains(layout, File.ReadAllText(values));
        }

        [Fact]
        public void ServiceTab_InstallSyncService_RunsTheInstallerThroughTheAdminProgram()
        {
            // the package comes from the local download folder
            var download = Directory.CreateDirectory(Path.Combine(_work, "download", "ZenneliaAddon")).Parent.FullName;
            File.WriteAllText(Path.Combine(download, "ZenneliaAddon", "ZenneliaSyncService.msi"), "msi");
            SetValue(Registry.CurrentUser, Vendor + @"\Management", "DownloadLocalEnabled", 1);
            SetValue(Registry.CurrentUser, Vendor + @"\Management", "DownloadLocal", download);

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnStaticsToGo");
                ClickLink(dialog, "Sync-Dienst installieren");
            });
            Assert.Contains("/qn /i " + Path.Combine(_cache, "ZenneliaSyncService.msi"), File.ReadAllText(Path.Combine(_work, "stub.log")));
        }

        [Fact]
        public void ServiceTab_ClearTemp_EmptiesTheTempFolderButKeepsIt()
        {
            File.WriteAllText(Path.Combine(_tmp, "a.tmp"), "x");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_tmp, "sub")).FullName, "b.tmp"), "x");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "Temp-Verzeichnis bereinigen");
                Pump(() => Messages(dialog).Contains("Das Verzeichnis wurde bereinigt."));
            });
            Assert.True(Directory.Exists(_tmp));
            Assert.Empty(Directory.GetFileSystemEntries(_tmp));
        }

        [Fact]
        public void ServiceTab_ClearCache_KeepsCrcListsLogsAndTheActiveRelease()
        {
            foreach (var folder in new[] { ".crcs", ".logs", Release, "R-2024-2" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_cache, folder)).FullName, "f"), "x");
            File.WriteAllText(Path.Combine(_cache, "old.z"), "x");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                ClickLink(dialog, "Cache-Ordner leeren");
                Pump(() => Messages(dialog).Contains("Das Verzeichnis wurde bereinigt.") && !Directory.Exists(Path.Combine(_cache, "R-2024-2")) && !File.Exists(Path.Combine(_cache, "old.z")));
            });
            Assert.Equal(new[] { ".crcs", ".logs", Release }, Directory.GetFileSystemEntries(_cache).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ServiceTab_CheckIntegrity_NamesTheChangedFile()
        {
            var crcs = Directory.CreateDirectory(Path.Combine(_cache, ".crcs", Release)).FullName;
            var lines = new[] { "a.dll", "sub/b.dll" }.Select(name =>
            {
                var file = Path.Combine(_release, name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "content of " + name);
                SelroVo.Integrity.Cryptography.Crc32.TryGetCrc32ForFile(file, out var crc);
                return name + ";" + crc;
            });
            File.WriteAllLines(Path.Combine(crcs, "installation.crc"), lines);
            File.AppendAllText(Path.Combine(_release, "sub", "b.dll"), " changed");

            string message = null;
            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(form => form is ProgressResultWindow && Find<Control>(form, "_btnOk").Enabled, form =>
                {
                    message = Find<Label>(form, "_lblMessage").Text;
                    form.Close();
                });
                ClickLink(dialog, "Installation auf Vollständigkeit prüfen");
            });
            Assert.Contains("1 Datei(en)", message);
            Assert.Contains("sub/b.dll", message);
            Assert.DoesNotContain("a.dll", message.Replace("sub/b.dll", ""));
        }

        [Fact]
        public void ServiceTab_CreateReport_SendsItToTheWebService()
        {
            var reports = Path.Combine(WebServiceData, "Reports");
            var before = Directory.Exists(reports) ? Directory.GetFileSystemEntries(reports).Length : 0;
            File.WriteAllText(Path.Combine(_user, "GraphicsInfo.xml"), "<GraphicsInfo/>");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(IsMessageBox, form => form.DialogResult = DialogResult.Yes);
                ClickLink(dialog, "Report erstellen und an ZENNELIA senden");
                Pump(() => Messages(dialog).Contains("Report erfolgreich gesendet"), 60000);
            });
            Assert.True(Directory.GetFileSystemEntries(reports).Length > before);
        }

        [Fact]
        public void ServiceTab_DeleteConfigurationFiles_DeletesTheCheckedCfgFiles()
        {
            File.WriteAllText(Path.Combine(_user, "Program1.cfg"), "x");
            File.WriteAllText(Path.Combine(_user, "keep.xml"), "x");

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnMaintainance");
                Answer(form => form is ZenneliaCFGFiles, form =>
                {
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
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_release, "bin")).FullName, "a.dll"), "a");
            var stick = Directory.CreateDirectory(Path.Combine(_work, "stick")).FullName;

            RunDialog("/service", dialog =>
            {
                Category(dialog, "_btnInstallation");
                Answer(form => form is BackupInstallationStick, form =>
                {
                    Find<TextBox>(form, "_tbTarget").Text = stick;
                    Find<Button>(form, "_btnStart").PerformClick();
                    Pump(() => Find<Label>(form, "_lblStatus").Text.Length > 0);
                    form.Close();
                });
                ClickLink(dialog, "Installation auf einen Stick sichern");
            });
            Assert.Equal("a", File.ReadAllText(Path.Combine(stick, Release, "bin", "a.dll")));
            Assert.True(File.Exists(Path.Combine(stick, Release, "Label.ID")));
            // the medium is recognised as local installation source by this file
            Assert.True(File.Exists(Path.Combine(stick, "ZenneliaSync.Controlled.txt")));
        }

        [Fact]
        public void LicenceTab_WithoutLicence_ShowsNoProgramsAndSuspendingTheCheckFails()
        {
            string answer = null;
            RunDialog("/license", dialog =>
            {
                Assert.Equal("Lizenznehmer: , Kundennummer: 0", Find<Label>(dialog, "lbLicenseOwner").Text);
                Assert.Equal(0, Find<DataGridView>(dialog, "DGVData").Rows.Count);
                Assert.False(Find<Button>(dialog, "CmdLicenseManager").Enabled);
                AnswerPassword(HotlinePassword(0));
                Answer(IsMessageBox, form => { answer = MessageText(form); form.Close(); });
                Find<Button>(dialog, "Cmd10Days").PerformClick();
            });
            // the system licence cannot be read here, so nothing is unlocked
            Assert.StartsWith("Die Lizenzprüfung wurde nicht ausgesetzt.", answer);
        }

        [Fact]
        public void LicenceTab_ResetDemoTimeBounds_WantsTomorrowsHotlinePassword()
        {
            var demoFile = Path.Combine(SelroVo.LicenseFunctions.GetZenneliaLicenseTempPath(), "71F8AED7-31EF-4ABA-BD80-9A4060A113B1");
            File.WriteAllText(demoFile, "x");
            foreach (var day in new[] { 0, 1 })
            {
                string answer = null;
                RunDialog("/license", dialog =>
                {
                    AnswerPassword(HotlinePassword(day));
                    Answer(IsMessageBox, form => { answer = MessageText(form); form.Close(); });
                    Find<Button>(dialog, "CmdResetDemoTimeBounds").PerformClick();
                });
                Assert.Equal(day == 0, File.Exists(demoFile));
                Assert.Equal(day == 0 ? "Falsches Passwort." : "Der Testzeitraum wurde zurückgesetzt.", answer);
            }
        }

        [Fact]
        public void LicenceTab_DeleteSystemLicence_OnlyWithTodaysHotlinePassword()
        {
            var licenceTemp = SelroVo.LicenseFunctions.GetZenneliaLicenseTempPath();
            foreach (var password in new[] { HotlinePassword(0) + 1, HotlinePassword(0) })
            {
                Directory.CreateDirectory(licenceTemp);
                RunDialog("/license", dialog =>
                {
                    AnswerPassword(password);
                    Answer(IsMessageBox, form => form.Close());
                    Find<Button>(dialog, "CmdDeleteSystemLicense").PerformClick();
                });
                Assert.Equal(password != HotlinePassword(0), Directory.Exists(licenceTemp));
            }
        }

        /// <summary>
        /// The hotline's password of a day: (day·month·year) / (day mod 3 + 2), rounded, plus day and 31·month.
        /// </summary>
        private static int HotlinePassword(int addDays)
        {
            var d = DateTime.Today.AddDays(addDays);
            return (int)Math.Round((double)(d.Day * d.Month * d.Year) / (d.Day % 3 + 2), 0) + d.Day + d.Month * 31;
        }

        /// <summary>
        /// All dialogs run on one UI thread, as in the program (Mono's WinForms synchronization context
        /// stays bound to the first thread that used it).
        /// </summary>
        private static readonly BlockingCollection<Action> UiQueue = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var queue = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        private static void RunDialog(string startTab, Action<ZenneliaConfiguration> check)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                UiQueue.Add(() =>
                {
                    try
                    {
                        using (var dialog = new ZenneliaConfiguration { StartTab = startTab })
                        {
                            dialog.Show();
                            Pump(() => dialog.Visible);
                            check(dialog);
                            dialog.Close();
                        }
                    }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Handles the next form that opens (a modal dialog or message box of the job) once ready.
        /// </summary>
        private static void Answer(Func<Form, bool> ready, Action<Form> handle)
        {
            var known = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !known.Contains(f) && f.Visible);
                if (form == null || !ready(form))
                    return;
                timer.Stop();
                handle(form);
            };
            timer.Start();
        }

        private static void AnswerPassword(int password)
        {
            Answer(form => form is InputPassword, form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = password.ToString();
                form.DialogResult = DialogResult.OK;
            });
        }

        private static bool IsMessageBox(Form form) => form.GetType().FullName.Contains("MessageBox");

        private static string MessageText(Form form)
        {
            return (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text;
        }

        private static void Category(Form dialog, string button)
        {
            Find<Button>(dialog, button).PerformClick();
        }

        private static void ClickLink(Form dialog, string text)
        {
            var link = Find<FlowLayoutPanel>(dialog, "_panelControls").Controls.OfType<LinkLabel>().Single(l => l.Text == text);
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
        }

        private static string Messages(Form dialog) => Find<TextBox>(dialog, "_tbMessages").Text;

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

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static void SetValue(RegistryKey root, string key, string name, object value)
        {
            using (var k = root.CreateSubKey(key))
            {
                k.SetValue(name, value);
                k.Flush();
            }
        }

        private static string StartWebService()
        {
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
