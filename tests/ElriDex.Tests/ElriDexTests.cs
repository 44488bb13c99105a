/*
 * Runs the built installer end to end through Installation and checks what it leaves behind: files
 * in the release folder, values in Mono's file registry, the connections list, the two protocol
 * logs and the command lines written by the logging commands on PATH. Each test builds its own
 * Installation and writes its input (archives, component list, patches, Installation.ini) before
 * calling Run. Results are read only after Run returns, because Run starts the process and waits
 * for it. Many tests expect exit code 255, which is how an exit of -1 shows up on this platform,
 * and then check how far the run got before it stopped.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ElriDex.Tests
{
    /// <summary>
    /// ElriDex started as a process the way an administrator starts it. All tests are in one class, so they run one
    /// after another (they share the machine's system licence file).
    /// </summary>
    public class ElriDexTests
    {
        /// <summary>
        /// Common registry path of most checked values; ValuesFile lowercases keys into folder
        /// names, so the case here does not affect lookups.
        /// </summary>
        private const string Vendor = @"Software\Valsatec + Beldevan GmbH";

        /// <summary>
        /// The complete run: release, one component, one patch, an external database and every
        /// supported admin setting, plus one key the installer does not know.
        /// </summary>
        [Fact]
        public void SilentInstall_InstallsReleaseWithComponentsPatchesDatabaseAndSettings()
        {
            using (var inst = new Installation())
            {
                // The component names the archive that WriteInput puts into the addon folder; its
                // exe is unpacked into the cache and run there (checked further down).
                inst.WriteInput("<Components><Component InstallObject=\"eDocPrintPro.zip\"/></Components>");
                // Extra lines follow the four fixed lines of WriteIni; EnforcedProjectFolder is
                // set to WorkingDir so both registry values can be compared with Work, and
                // UnknownKey must only raise a warning.
                inst.WriteIni("DatabaseProvider=Firebird", "DatabaseServerAddress=dbserver", "ProxyServer=proxy", "ProxyPort=8080",
                    "ProxyUserName=puser", "ProxyPassword=secret", "EnableLocalDownloadServer=true", "UpdateNotificationType=1",
                    "StartFCCDirectly=false", "EnforcedProjectFolder=" + inst.Work, "InstallFoundation=true", "CreatePatchFile=true", "UnknownKey=1");

                // An msi placed straight into the cache must still be installed with msiexec, as
                // checked at the end of this test.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(inst.Cache).FullName, "DC-Grundbaustatik.msi"), "msi");
                // Run also returns 0 when it has to kill a process that hangs after its completion
                // line, so 0 here means either a normal exit or that case.
                Assert.Equal(0, inst.Run());

                var release = inst.ReleaseFolder;
                Assert.True(File.Exists(Path.Combine(release, "Label.ID")));
                Assert.True(File.Exists(Path.Combine(release, "Help", "DEU", "index.htm")));
                Assert.True(File.Exists(Path.Combine(release, "Help", "ENG", "index.htm")));
                // The release archive holds "v1" and Patch01.z holds "v2", so "v2" shows the patch
                // was applied after the release was unpacked.
                Assert.Equal("v2", File.ReadAllText(Path.Combine(release, "FCC.exe")));
                Assert.Contains("Patch01", File.ReadAllText(Path.Combine(release, "_installedPatchFiles.txt")));
                // The patch's _info.txt is unpacked but must not appear in the list of installed
                // patch files.
                Assert.DoesNotContain("_info.txt", File.ReadAllText(Path.Combine(release, "_installedPatchFiles.txt")));
                // The patch level file carries the two-digit number of the last applied patch.
                Assert.True(File.Exists(Path.Combine(release, "_patchLevel_01.txt")));

                // current is the release folder, while InstallPath is the parent folder given as
                // InstallationTo.
                Assert.Equal(release, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "current"));
                Assert.Equal(inst.To, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "InstallPath"));
                Assert.Equal(inst.Work, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "RootPath"));
                Assert.Equal("0", inst.GetRegistry("LocalMachine", Vendor + @"\Management", "RegisterFailed"));
                // The release label gets the suffix [P01] for the one patch applied.
                Assert.Equal("R-2024-2 [P01]", inst.GetRegistry("LocalMachine", @"Software\Dormebex Engineering Group\Zennelia", "ZenneliaReleaseWithPatch"));
                Assert.Equal("1031", inst.GetRegistry("CurrentUser", Vendor + @"\Globals\Settings", "LanguageShell"));

                // EnableLocalDownloadServer=true makes the source folder the local download
                // location and sets its flag to "1".
                Assert.Equal(inst.From, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\AdminSettings", "DownloadLocal"));
                Assert.Equal("1", inst.GetRegistry("LocalMachine", Vendor + @"\Globals\AdminSettings", "DownloadLocalEnabled"));
                Assert.Equal("1", inst.GetRegistry("LocalMachine", Vendor + @"\Globals\AdminSettings", "InternetCheckStatus"));
                // The ini value false is stored as "0".
                Assert.Equal("0", inst.GetRegistry("LocalMachine", Vendor + @"\Globals\AdminSettings", "StartFccDirectly"));
                Assert.Equal(inst.Work, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "EnforcedProjectFolder"));

                // Server and port from the ini are joined with a colon: proxy and 8080 give
                // "proxy:8080".
                Assert.Equal("proxy:8080", inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Settings", "DownloadProxy"));
                Assert.Equal("puser", inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Settings", "DownloadProxyUsername"));
                // The flag says the password is stored encoded; the test only checks that the
                // stored value is non-empty and not the plain text.
                Assert.Equal("1", inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Settings", "DownloadProxyPWCoded"));
                var password = inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Settings", "DownloadProxyPassword");
                Assert.False(string.IsNullOrEmpty(password));
                Assert.NotEqual("secret", password);

                // External database: Firebird defaults for port and credentials, display name = server address.
                var userPath = inst.GetRegistry("CurrentUser", Vendor + @"\Globals\Directories", "UserPath");
                // The installer writes the user folder to UserPath, and the connections list is
                // read from that folder.
                var list = inst.Connections(userPath);
                // Single also proves that exactly one connection carries the server address as its
                // public name.
                var server = list.Elements("connection").Single(c => (string)c.Element("publicName") == "dbserver");
                Assert.Equal("Firebird", (string)server.Element("provider"));
                Assert.Equal("3050", (string)server.Element("port"));
                Assert.Equal("sysdba", (string)server.Element("user"));
                Assert.Equal("masterkey", (string)server.Element("password"));
                var projectDb = list.Elements("database").Single(d => (string)d.Element("internalName") == "FRILODATABASE");
                // The project database points at its server by the connection's GUID.
                Assert.Equal((string)server.Element("GUID"), (string)projectDb.Element("dbConnection"));
                Assert.Equal("FRILODATABASE", (string)projectDb.Element("aliasName"));
                // A local sqlite connection into WorkingDir\FBData is written in addition to the
                // external one.
                Assert.Contains(list.Elements("connection"), c => (string)c.Element("provider") == "sqlite"
                                                                  && (string)c.Element("path2DB") == Path.Combine(inst.Work, "FBData"));

                var protocol = inst.Protocol;
                // The level tag is padded to a fixed width, so the two spaces after WARN are part
                // of the match.
                Assert.Contains("[WARN]  ", protocol);
                Assert.Contains("Unknown parameter: UnknownKey", protocol);
                Assert.Contains("Installation abgeschlossen!", protocol);
                Assert.DoesNotContain("[ERROR]", protocol);

                var installers = inst.Installers;
                // lib.dll is listed in the release archive's DLLRegister.txt, so it is registered
                // silently from the unpacked release.
                Assert.Contains("regsvr32.exe /s " + Path.Combine(release, "x86", "lib.dll"), installers);
                // The component exe is run from the cache through cmd.exe with its silent
                // switches.
                Assert.Contains("cmd.exe /C " + Path.Combine(inst.Cache, "eDocPrintPro.exe") + " /exenoui /qn /promptrestart", installers);
                // eDocPrintPro's Windows installer cannot run here: the component fails before the printer is set up
                Assert.Matches("Component eDocPrintPro: [1-9]", inst.CodeProtocol);
                // The installer command line is logged even though the component itself fails.
                Assert.Contains("msiexec.exe /qn /i " + Path.Combine(inst.Cache, "DC-Grundbaustatik.msi"), installers);
            }
        }

        /// <summary>
        /// A licence given on the command line is copied to the machine-wide location; a second one
        /// fails the check against the installed file.
        /// </summary>
        [Fact]
        public void InstallLicense_InstallsFirstLicenceUncheckedAndRefusesTheNext()
        {
            using (var inst = new Installation())
            {
                // The licence lies in the source folder; no Installation.ini is needed for this
                // mode.
                inst.Write("customer.CCR", "licence");
                var licence = Path.Combine(inst.From, "customer.CCR");

                // The switch takes the full path of the licence file as its argument.
                Assert.Equal(0, inst.Run("/installlicense " + licence));
                Assert.Contains("Result: OK", inst.Protocol);
                // The file is copied byte for byte; Installation removes any existing system
                // licence beforehand and restores it in Dispose.
                Assert.Equal("licence", File.ReadAllText(Installation.SystemLicence));

                // The installed system licence cannot be read, so a second licence is refused.
                Assert.Equal(0, inst.Run("/installlicense " + licence));
                // A refused licence still exits with 0; the outcome is reported only in the
                // protocol.
                Assert.Contains("Result: ErrorReadingSystemLicence", inst.Protocol);
            }
        }

        [Fact]
        public void InstallLicense_MissingFile_ExitsOne()
        {
            using (var inst = new Installation())
            {
                var licence = Path.Combine(inst.From, "missing.CCR");
                // A missing licence file exits with 1, unlike the 255 of the failed installation
                // runs.
                Assert.Equal(1, inst.Run("/installlicense " + licence));
                Assert.Contains("[ERROR] ", inst.Protocol);
                Assert.Contains("License file does not exist: " + licence, inst.Protocol);
                // Nothing may be written to the system licence location when the source file is
                // missing.
                Assert.False(File.Exists(Installation.SystemLicence));
            }
        }

        [Fact]
        public void MissingIni_EndsWithError()
        {
            using (var inst = new Installation())
            {
                // No WriteIni call, so the executable folder holds no Installation.ini.
                Assert.Equal(255, inst.Run());
                Assert.Contains("Installation.ini not found", inst.Protocol);
            }
        }

        [Fact]
        public void MissingInstallationFrom_ExitsMinusOne()
        {
            using (var inst = new Installation())
            {
                inst.WriteIni();
                // The constructor created From empty, so a non-recursive delete is enough.
                Directory.Delete(inst.From);

                Assert.Equal(255, inst.Run());
                Assert.Contains("InstallationFrom Pfad existiert nicht: " + inst.From, inst.Protocol);
                // InstallPath is still absent, which shows the source path is checked before any
                // registry value is written.
                Assert.Null(inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "InstallPath"));
            }
        }

        [Fact]
        public void MissingArchive_EndsWithErrorBeforeTheReleaseIsInstalled()
        {
            using (var inst = new Installation())
            {
                inst.WriteInput();
                // Only the English language archive is removed, after WriteInput created all
                // three.
                File.Delete(Path.Combine(inst.From, "R-2024-2-ENG.z"));
                inst.WriteIni();

                Assert.Equal(255, inst.Run());
                Assert.Contains("Datei nicht gefunden: " + Path.Combine(inst.From, "R-2024-2-ENG.z"), inst.Protocol);
                // No release folder exists, so every archive is checked before anything is
                // unpacked.
                Assert.False(Directory.Exists(inst.ReleaseFolder));
            }
        }

        [Fact]
        public void MissingAddonFolder_EndsWithError()
        {
            using (var inst = new Installation())
            {
                inst.WriteInput();
                // Recursive delete, because the folder holds the component archive.
                Directory.Delete(Path.Combine(inst.From, "ZenneliaAddon"), true);
                inst.WriteIni();

                Assert.Equal(255, inst.Run());
                Assert.Contains(Path.Combine(inst.From, "ZenneliaAddon") + " existiert nicht.", inst.Protocol);
                Assert.False(Directory.Exists(inst.ReleaseFolder));
            }
        }

        [Fact]
        public void AdminSettingsMissingFromIni_AreDeleted()
        {
            using (var inst = new Installation())
            {
                // Every admin setting is preset to "1" so the test can show that a run whose ini
                // lacks them removes them.
                foreach (var name in new[] { "DownloadLocal", "DownloadLocalEnabled", "InternetCheckStatus", "StartFccDirectly" })
                    inst.SetRegistry("LocalMachine", Vendor + @"\Globals\AdminSettings", name, "1");
                // Added to the same values.xml in which the constructor already stored
                // ZenneliaCache.
                inst.SetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "EnforcedProjectFolder", inst.Work);
                inst.Write("LabelRelease.ID", "R-2024-2\nRelease 2024-2\n");
                inst.WriteIni();

                // No archives: the run ends after the parameters have been applied.
                Assert.Equal(255, inst.Run());
                // All four values are gone because none of the matching keys appears in the ini.
                foreach (var name in new[] { "DownloadLocal", "DownloadLocalEnabled", "InternetCheckStatus", "StartFccDirectly" })
                    Assert.Null(inst.GetRegistry("LocalMachine", Vendor + @"\Globals\AdminSettings", name));
                Assert.Null(inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "EnforcedProjectFolder"));
                // The cache value written by the constructor in the same key survives the
                // deletions.
                Assert.Equal(inst.Cache, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "ZenneliaCache"));
            }
        }

        [Fact]
        public void UpdateStatesOfAUserNotLoggedIn_AreReset()
        {
            using (var inst = new Installation())
            {
                // root (uid 0) is a WMI user account; its profile here holds a registry with update states.
                var profile = Path.Combine(inst.Root, "profile");
                // The profile list maps the account's SID to a profile folder, and its registry
                // lies in that folder in Mono's layout.
                inst.SetRegistry("LocalMachine", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\S-1-22-1-0", "ProfileImagePath", profile);
                // Mono keeps keys as lowercased folder names, so the path is built in lowercase.
                var management = Path.Combine(profile, ".mono", "registry", "CurrentUser", "software", "valsatec + beldevan gmbh", "management");
                Directory.CreateDirectory(management);
                // Three values: two update states that must be cleared, and PatchesResult, which
                // must remain.
                File.WriteAllText(Path.Combine(management, "values.xml"),
                    "<values><value name=\"PatchStatus\" type=\"int\">3</value><value name=\"ReleasePending\" type=\"string\">x</value>" +
                    "<value name=\"PatchesResult\" type=\"int\">0</value></values>");
                inst.Write("LabelRelease.ID", "R-2024-2\nRelease 2024-2\n");
                inst.WriteIni();

                // With no archives the run ends with 255, after the reset of other users' update
                // states.
                Assert.Equal(255, inst.Run());
                var names = XDocument.Load(Path.Combine(management, "values.xml")).Root.Elements("value").Select(v => (string)v.Attribute("name"));
                // Only PatchesResult is left, so PatchStatus and ReleasePending were removed and
                // the file was otherwise kept.
                Assert.Equal(new[] { "PatchesResult" }, names);
            }
        }

        [Fact]
        public void SideRelease_IsInstalledBesideTheReleaseAndRecorded()
        {
            using (var inst = new Installation())
            {
                inst.WriteInput();
                // The first line of the side release label file names the side release whose
                // archives must be installed next to the main release.
                inst.Write("R-2024-2_SideRelease.ID", "R-2024-2-x86\nSide release\n");
                // The side release gets its own program and language archives in the source
                // folder.
                inst.WriteRelease("R-2024-2-x86");
                inst.WriteIni();

                Assert.Equal(0, inst.Run());
                var side = Path.Combine(inst.To, "R-2024-2-x86");
                Assert.True(File.Exists(Path.Combine(side, "Label.ID")));
                Assert.True(File.Exists(Path.Combine(inst.ReleaseFolder, "Label.ID")));
                // The side release is recorded in the installation configuration in
                // InstallationTo.
                Assert.Contains("R-2024-2-x86", File.ReadAllText(Path.Combine(inst.To, "InstallationConfiguration.xml")));
                // The side release's DLLRegister.txt makes its own copy of lib.dll get registered.
                Assert.Contains("regsvr32.exe /s " + Path.Combine(side, "x86", "lib.dll"), inst.Installers);
                // current still points at the main release, not the side release.
                Assert.Equal(inst.ReleaseFolder, inst.GetRegistry("LocalMachine", Vendor + @"\Globals\Directories", "current"));
            }
        }

        [Fact]
        public void Patches_CustomPatchLevelLimitsTheList()
        {
            using (var inst = new Installation())
            {
                inst.WriteInput();
                // The patch list now names two patches in order.
                inst.Write(Path.Combine(Installation.Release, "Patchlist2_z.txt"), "R-2024-2/Patch01.z\nR-2024-2/Patch02.z\n");
                // Patch02 would leave FCC.exe as "v3" if it were applied.
                Installation.WriteZip(Path.Combine(inst.From, Installation.Release, "Patch02.z"), "FCC.exe", "v3");
                Directory.CreateDirectory(Path.Combine(inst.Cache, Installation.Release));
                // A custom patch level of 1 in the cache's release folder limits the list: of the
                // two patches only the first, Patch01, is applied.
                File.WriteAllText(Path.Combine(inst.Cache, Installation.Release, ".customPatchLevel.txt"), "1");
                inst.WriteIni();

                Assert.Equal(0, inst.Run());
                // "v2" rather than "v3" shows that Patch02 was skipped, and the label still ends
                // in [P01].
                Assert.Equal("v2", File.ReadAllText(Path.Combine(inst.ReleaseFolder, "FCC.exe")));
                Assert.Equal("R-2024-2 [P01]", inst.GetRegistry("LocalMachine", @"Software\Dormebex Engineering Group\Zennelia", "ZenneliaReleaseWithPatch"));
            }
        }

        [Fact]
        public void Patches_ChangedUnpackedPatchFailsTheIntegrityCheck_TheRetryInstallsItAfresh()
        {
            using (var inst = new Installation())
            {
                inst.WriteInput();
                var patch = Path.Combine(inst.From, Installation.Release, "Patch01.z");
                // The hash file next to the patch holds the patch's MD5 in the hyphen-separated
                // hex form of Md5.
                File.WriteAllText(patch + ".hash", Installation.Md5(patch));
                // An unpacked copy of the patch from an earlier run, changed since.
                var unpacked = Path.Combine(inst.Cache, Installation.Release, "Patch01");
                Directory.CreateDirectory(unpacked);
                // The unpacked copy's FCC.exe differs from the archive's "v2", which is what the
                // integrity check must notice.
                File.WriteAllText(Path.Combine(unpacked, "FCC.exe"), "changed");
                File.WriteAllText(Path.Combine(unpacked, "_info.txt"), "Patch 1");
                inst.WriteIni();

                Assert.Equal(0, inst.Run());
                // The failure is logged in the code protocol in the cache, not in the silent
                // install protocol.
                Assert.Contains("Integrity check for patch Patch01.z failed.", inst.CodeProtocol);
                // the failed installation is tried again with the patch unpacked anew
                Assert.Equal("v2", File.ReadAllText(Path.Combine(unpacked, "FCC.exe")));
                Assert.Equal("v2", File.ReadAllText(Path.Combine(inst.ReleaseFolder, "FCC.exe")));
                Assert.Equal("R-2024-2 [P01]", inst.GetRegistry("LocalMachine", @"Software\Dormebex Engineering Group\Zennelia", "ZenneliaReleaseWithPatch"));
            }
        }

        [Fact]
        public void Database_MssqlDefaultPortAndServiceName_EditTheConnectionOfTheSameName()
        {
            using (var inst = new Installation())
            {
                inst.WriteInput();
                // The list of an earlier installation (kept in the cache) holds two connections of that name.
                Directory.CreateDirectory(inst.Cache);
                // Two connections share the public name; the list is saved where the installer
                // finds the list of an earlier installation.
                new XElement("ConnectionsAndDatabases",
                    new[] { "g1", "g2" }.Select(g => new XElement("connection", new XElement("GUID", g), new XElement("publicName", "dbserver"),
                        new XElement("provider", "MSSQL"), new XElement("serverName", "old"), new XElement("useAlias", "true"), new XElement("port", "1"))))
                    .Save(Path.Combine(inst.Cache, "Connections.XML"));
                // No port is given, so the default port must be used; the alias names the project
                // database.
                inst.WriteIni("DatabaseProvider=MSSQL", "DatabaseServerAddress=dbserver", "DatabaseServiceName=SQLEXPRESS",
                    "DatabaseUser=sa", "DatabasePassword=pw", "DatabaseAlias=MYDB");

                Assert.Equal(0, inst.Run());
                var list = inst.Connections(inst.GetRegistry("CurrentUser", Vendor + @"\Globals\Directories", "UserPath"));
                // Only one connection is left, g2, so the later of the two duplicates is kept and
                // edited while g1 is removed.
                var server = list.Elements("connection").Single();
                Assert.Equal("g2", (string)server.Element("GUID"));
                // serverName takes the address from the ini, replacing the old value.
                Assert.Equal("dbserver", (string)server.Element("serverName"));
                // 1433 is the default port filled in when the ini gives none.
                Assert.Equal("1433", (string)server.Element("port"));
                Assert.Equal("SQLEXPRESS", (string)server.Element("serviceName"));
                Assert.Equal("sa", (string)server.Element("user"));
                var projectDb = list.Elements("database").Single(d => (string)d.Element("internalName") == "FRILODATABASE");
                // The project database is linked to the kept connection g2.
                Assert.Equal("g2", (string)projectDb.Element("dbConnection"));
                Assert.Equal("MYDB", (string)projectDb.Element("aliasName"));
            }
        }
    }
}
