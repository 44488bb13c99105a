/*
 * Checks the helpers that open, print and start documents and processes. The desktop opener and
 * print spooler commands found on the path log their command lines to Isolation.StubLog. Tests
 * take the log's length first and compare only the lines added after it. Association queries are
 * answered from a freedesktop mimeapps.list and desktop entry files under the test root.
 */
using System.IO;
using System.Linq;
using Zennelia.Common;
using Zennelia.Network;
using Xunit;

namespace Zennelia.Tests
{
    public class ShellExecuteTests
    {
        [Fact]
        public void Open_HandsTheDocumentToTheDesktopOpener_PrintToTheSpooler()
        {
            var document = Path.Combine(Isolation.NewFolder("docs"), "Bericht 1.pdf");
            File.WriteAllText(document, "%PDF");
            var before = Installation.WaitForLines(Isolation.StubLog, 0).Length;

            // Opening goes to xdg-open, printing to lp, and printing to a named printer adds lp
            // -d; every path is quoted because it contains a space.
            ShellExecute.OpenFile(document, null, true);
            ShellExecute.PrintFile(document, null, true);
            ShellExecute.PrintFileTo(document, "Drucker 2", true);

            var lines = Installation.WaitForLines(Isolation.StubLog, before + 3);
            Assert.Equal(new[] { "xdg-open \"" + document + "\"", "lp \"" + document + "\"", "lp -d \"Drucker 2\" \"" + document + "\"" },
                         lines.Skip(before));
        }

        [Fact]
        public void PrintFile_ToAPrinterThatIsNotThere_IsReportedAndNotPrinted()
        {
            var document = Path.Combine(Isolation.NewFolder("docs"), "Bericht.pdf");
            File.WriteAllText(document, "%PDF");
            var before = Installation.WaitForLines(Isolation.StubLog, 0).Length;

            // An unknown printer is rejected before anything is started, so the log keeps its
            // earlier length.
            var ex = Assert.Throws<OperationFailedException>(() => ShellExecute.PrintFile(document, "Nicht da", true));

            Assert.Equal(Properties.Resources.MSG_DoFileFailed, ex.Message);
            Assert.Equal(before, Installation.WaitForLines(Isolation.StubLog, 0).Length);
        }

        [Fact]
        public void DoFile_ReportsAMissingDocument()
        {
            // The outer message is the general failure text; the inner exception names the missing
            // file.
            var ex = Assert.Throws<OperationFailedException>(() => ShellExecute.EditFile("/nicht/da.txt", null, false));
            Assert.Equal(Properties.Resources.MSG_DoFileFailed, ex.Message);
            Assert.Equal(string.Format(Properties.Resources.MSG_FileNotExist, "/nicht/da.txt"), ex.InnerException.Message);
        }

        [Fact]
        public void StartProcess_ReturnsTheExitCodeOrMinusOne()
        {
            Installation.Ensure();
            // The started program's exit code is returned; a path that cannot be started gives -1.
            Assert.Equal(2, ShellExecute.StartProcess(Installation.StartExe, "a b", true));
            Assert.Equal(-1, ShellExecute.StartProcess("/nicht/da.exe", "", true));
        }

        [Fact]
        public void Associations_AreAnsweredFromTheDesktopDefaults()
        {
            // the user's default application for text/plain (freedesktop mimeapps.list)
            var config = Path.Combine(Isolation.Root, ".config");
            var apps = Path.Combine(Isolation.Root, ".local", "share", "applications");
            Directory.CreateDirectory(config);
            Directory.CreateDirectory(apps);
            File.WriteAllText(Path.Combine(config, "mimeapps.list"), "[Default Applications]\ntext/plain=editor.desktop\n");
            File.WriteAllText(Path.Combine(apps, "editor.desktop"), "[Desktop Entry]\nExec=xdg-open %f\n");

            // text/plain maps to a desktop entry with an Exec line, so .txt files can be opened.
            // There is no print entry, so they cannot be printed, and an unknown extension has no
            // mapping.
            Assert.True(ShellExecute.CanOpen("notiz.txt"));
            Assert.False(ShellExecute.CanPrint("notiz.txt"));
            Assert.False(ShellExecute.CanOpen("daten.unbekannt"));
            Assert.False(ShellExecute.CanPrintPdfTo());
        }

        [Fact]
        public void UncPath_OfALocalPathIsThePathItself()
        {
            // A local path is returned unchanged.
            Assert.Equal(Isolation.Root, UNCPath.GetFromPath(Isolation.Root));
        }
    }
}
