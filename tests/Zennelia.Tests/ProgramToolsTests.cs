/*
 * Covers helpers used when programs are started. Icons come from the program file or from a
 * default logo. Feedback goes to the release's feedback tool. Document extensions are mapped to
 * applications through the classes root. Position side files are appended to start arguments.
 * Drive serial numbers are mapped to drive roots and back.
 */
using System.Diagnostics;
using System.IO;
using Zennelia.Common;
using Microsoft.Win32;
using Drive = Zennelia.FileSystem.Drive;
using Registry = Microsoft.Win32.Registry;
using Xunit;

namespace Zennelia.Tests
{
    public class ProgramToolsTests
    {
        public ProgramToolsTests()
        {
            Installation.Ensure();
        }

        [Fact]
        public void ProgramIcons_FromTheProgramFileOrTheZenneliaLogo()
        {
            var manager = ProgramIconManager.Instance;
            var list = ProgramList.Instance;

            // Small icons are 16 pixels and large ones 32. Program 287 cannot start, so it shares
            // the manager's default small icon, while 10176 gets its own large icon from its file.
            Assert.Equal(16, manager.IconFlNewSmall.Width);
            Assert.Equal(32, manager.IconFlNewLarge.Height);
            Assert.Same(manager.IconFlNewSmall, list[287].IconSmall);
            Assert.NotSame(manager.IconFlNewLarge, list[10176].IconLarge);
            Assert.Equal(32, list[10176].IconLarge.Width);

            // Image list entries are keyed by program key as text, one per program.
            Assert.True(manager.ScaledImageListSmall.Images.ContainsKey("10176"));
            Assert.Equal(list.Programms.Count, manager.ScaledImageListLarge.Images.Count);
            Assert.Throws<System.InvalidOperationException>(() => manager.SetAutoScale(2f));
        }

        [Fact]
        public void Feedback_StartsTheFeedbackToolOfTheRelease()
        {
            var tool = Path.Combine(Installation.ReleasePath, "FL.CustomerFeedback.exe");
            var log = Path.Combine(Installation.ReleasePath, "started.log");
            // The start executable is copied in as the feedback tool; the new line in started.log
            // is expected to hold the calling process id and key 10176.
            File.Copy(Installation.StartExe, tool, true);
            var before = Installation.WaitForLines(log, 0).Length;

            FeedbackSender.SendFeedback("fcc");

            Assert.Equal(Process.GetCurrentProcess().Id + " 10176", File.ReadAllLines(log)[before]);
            // An unknown program name cannot be resolved and raises OperationFailedException.
            Assert.Throws<OperationFailedException>(() => FeedbackSender.SendFeedback("fl/9"));
        }

        [Fact]
        public void DcExtensions_AreReadFromTheClassesRoot()
        {
            // Registers the test extension with a document type name; the lookup then resolves it
            // to the start executable, and an unregistered extension gives null.
            using (var key = Registry.ClassesRoot.CreateSubKey(".dctest"))
            {
                key.SetValue("", "DCTest.Dokument");
            }

            var services = new DCExtensionsFromRegistry();
            Assert.Equal(Installation.StartExe, services.GetDCApplicationPath(".dctest"));
            Assert.Null(services.GetDCApplicationPath(".fehlt"));
            Assert.Equal(Installation.StartExe, services.GetDCExtensionsToApplicationMapping()[".dctest"]);
        }

        [Fact]
        public void SideFiles_AreAppendedWhenTheyExist()
        {
            var folder = Isolation.NewFolder("position");
            File.WriteAllText(Path.Combine(folder, "0.loadcomp"), "");
            File.WriteAllText(Path.Combine(folder, "0.remarks.xml"), "");
            var info = new ProcessStartInfo("fl3.exe", "pos.fl");

            // Only files that exist are appended, as one quoted /i argument: the folder, then the
            // file names, separated by semicolons.
            info.IncludeFiles(folder, PositionSideFiles.All);
            Assert.Equal("pos.fl /i \"" + folder + ";0.loadcomp;0.remarks.xml\"", info.Arguments);

            info.IncludeFiles(folder, PositionSideFiles.OutCtrl);
            Assert.EndsWith("0.remarks.xml\"", info.Arguments);
            Assert.True(PositionSideFiles.LoadComp.ExistsIn(folder));
        }

        [Fact]
        public void DriveSerial_AndDriveFindEachOther()
        {
            // The root path yields a serial, GetDrive maps it back to a drive root ending in a
            // backslash, and an unknown serial gives null.
            var serial = Drive.GetSerialNumber("/");
            Assert.False(string.IsNullOrEmpty(serial));

            var drive = Drive.GetDrive(serial);
            Assert.EndsWith("\\", drive);
            Assert.Equal(serial, Drive.GetSerialNumber(drive));
            Assert.Null(Drive.GetDrive("kein'serial"));
        }
    }
}
