/*
 * Checks the program catalogue built from the release's FL keys and from the registry.
 * ProgramList.Instance maps program keys to program objects. DCProgram adjusts itself by its
 * version. FLKeys reads the raw key file, and WriteForToolsIntf exports the list to a text file.
 * OptionList loads the licence list once and returns that same instance afterwards.
 * SideInstallation keeps side installations per release name in an XML file under the install
 * path.
 */
using System.IO;
using System.Linq;
using Zennelia.Common;
using Xunit;

namespace Zennelia.Tests
{
    public class ProgramListTests
    {
        public ProgramListTests()
        {
            Installation.Ensure();
        }

        [Fact]
        public void ProgramList_ReadsTheReleaseFlKeys()
        {
            var list = ProgramList.Instance;

            // The prepared release lists exactly these four keys; sorting makes the comparison
            // independent of dictionary order.
            Assert.Equal(new[] { 287, 288, 10176, 30001 }, list.Programms.Keys.OrderBy(k => k));
            var fcc = list[10176];
            Assert.Equal("Control Center", fcc.Description);
            Assert.Equal(Installation.StartExe, fcc.FilePath);
            Assert.True(fcc.CanStart);
            Assert.Equal(2023, fcc.Year);
            Assert.Equal(1, fcc.Revision);
            // FromName resolves a name to the same object as the key lookup. Unknown keys and
            // names give null rather than throwing, while BaseProgram.FromKey throws
            // KeyNotFoundException.
            Assert.Same(list[287], list.FromName("fl/3"));
            Assert.True(list[287].IsDemoEnabled);
            Assert.False(list[287].CanStart);
            Assert.Null(list[4711]);
            Assert.Null(list.FromName("fl/9"));
            // No licence is installed, so no program counts as licensed.
            Assert.DoesNotContain(list.Programms.Values, p => p.IsLicensed);
            Assert.Same(list[10176], BaseProgram.FromKey(10176));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => BaseProgram.FromKey(4711));
        }

        [Fact]
        public void DcProgram_IsFoundInTheRegistryAndAdjusted()
        {
            var dc = Assert.IsType<DCProgram>(ProgramList.Instance[30001]);

            Assert.Equal(Installation.StartExe, dc.FilePath);
            // a DC program before 2024 in the foundation group loses its output and start arguments
            Assert.True(dc.Year < 2024);
            Assert.False(dc.HasOutput);
            Assert.Equal("", dc.StartArguments);
            Assert.Equal("XX/YY", new LicenseVersionProvider().GetVersion(dc));
        }

        [Fact]
        public void DcProgram_ImportsPositionsFromRevision2Of2024On()
        {
            var exe = Path.Combine(Isolation.NewFolder("dc"), "DCNeu.exe");
            Installation.Compile(exe, @"[assembly: System.Reflection.AssemblyFileVersion(""24.3.0.0"")]
                class DCNeu { static void Main() { } }");

            var dc = new DCProgram(30002, "DCNeu", exe, false, false);

            Assert.Equal("03/24", dc.Version);
            Assert.True(dc.SupportsPositionImport);
        }

        [Fact]
        public void FlKeysRead_GivesNullWithoutFile()
        {
            // A folder without the key file gives null, not an empty sequence.
            Assert.Null(FLKeys.Read(Isolation.NewFolder("leer")));
            Assert.Equal(4, FLKeys.Read(Installation.ReleasePath).Count());
        }

        [Fact]
        public void WriteForToolsIntf_ListsEveryProgram()
        {
            // One line per program, holding key, name, version in revision/year form, 0 and the
            // file path, separated by semicolons.
            ProgramList.WriteForToolsIntf();

            var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "5a4cf8ca-080e-48f6-b512-229638b7ce10", "ProgramList.txt");
            var lines = File.ReadAllLines(file);
            Assert.Equal(4, lines.Length);
            Assert.Contains("10176;fcc;01/23;0;" + Installation.StartExe, lines);
        }

        [Fact]
        public void OptionList_ReadsTheLicenceList()
        {
            var options = OptionList.CreateInstance();

            // CreateInstance hands back the same object on every call.
            Assert.Same(options, OptionList.CreateInstance());
            Assert.True(options.Contains(287));
            Assert.True(options.Contains("opt"));
            Assert.Equal("Flächen", options[287].Name);
            Assert.Equal("##/##", options["opt"].Version);
            Assert.Null(options[4711]);

            // A missing list file raises OperationFailedException whose message names the file.
            var ex = Assert.Throws<OperationFailedException>(() => options.Load(Path.Combine(Installation.ReleasePath, "fehlt.xml")));
            Assert.Contains("fehlt.xml", ex.Message);
        }

        [Fact]
        public void SideInstallations_AreKeptPerRelease()
        {
            Assert.False(SideInstallation.HasSideInstallation("R2023"));
            Assert.False(SideInstallation.GetSideInstallationsForReleaseName("R2023", out var none));
            Assert.Empty(none);

            // Adding the same side installation twice keeps a single entry, and entries keep the
            // order in which they were first added.
            SideInstallation.AddSideInstallation("R2023", "R2023-Side");
            SideInstallation.AddSideInstallation("R2023", "R2023-Side");
            SideInstallation.AddSideInstallation("R2023", "R2023-Zweit");

            Assert.True(SideInstallation.HasSideInstallation("R2023"));
            Assert.True(SideInstallation.GetSideInstallationsForReleaseName("R2023", out var sides));
            Assert.Equal(new[] { "R2023-Side", "R2023-Zweit" }, sides);
            Assert.False(SideInstallation.HasSideInstallation("R2022"));
            Assert.True(File.Exists(Path.Combine(Installation.InstallPath, "InstallationConfiguration.xml")));

            // a damaged file counts as no side installation
            File.WriteAllText(Path.Combine(Installation.InstallPath, "InstallationConfiguration.xml"), "<kaputt");
            Assert.False(SideInstallation.HasSideInstallation("R2023"));
        }
    }
}
