/*
 * Tests Configuration's methods that start installed programs and check the directory setup,
 * against the installation that Installation builds on disk and in the registry. Started programs
 * are observed through started.log, where Start.exe appends its arguments: each test first counts
 * the lines already there and then waits for more, since every start runs a separate process.
 * Tests that bend the HKCU directory values with SetUserDirectories restore them in finally, so
 * the next test again sees the default installation.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZRegistry = Zennelia.Common.Registry;

namespace Zennelia.Tests
{
    public class ConfigurationTests
    {
        public ConfigurationTests()
        {
            // Calling the empty Ensure forces Installation's static constructor to run before
            // Configuration reads folders or registry values.
            Installation.Ensure();
        }

        [Fact]
        public void StartZenneliaApplication_StartsTheProgramWithItsArguments()
        {
            // Counting with 0 returns at once, so earlier starts in the same run are left out of
            // the check.
            var before = Installation.WaitForLines(Installation.StartedLog, 0).Length;

            // Key 10176 maps to Start.exe with StartArguments /cc, so this start logs "/cc
            // projekt.fl".
            Configuration.StartZenneliaApplication(10176, "projekt.fl");
            // The first line is awaited before the second start, so the two Start.exe processes do
            // not append to started.log at the same time.
            Installation.WaitForLines(Installation.StartedLog, before + 1);
            // The Control Center start also runs program 10176, which logs "/cc x".
            Configuration.StartZenneliaControlCenter("x");

            var lines = Installation.WaitForLines(Installation.StartedLog, before + 2);
            Assert.Contains("/cc projekt.fl", lines);
            Assert.Contains("/cc x", lines);
        }

        [Fact]
        public void StartZenneliaApplication_FailsForUnknownOrMissingPrograms()
        {
            // 4711 is not listed in FLKeys.xml, so the message names the missing key.
            var ex = Assert.Throws<OperationFailedException>(() => Configuration.StartZenneliaApplication(4711, null));
            Assert.Contains(string.Format(Properties.Resources.MSG_ProgramKeyNotFound, 4711), ex.Message);

            // FL3.exe is listed in FLKeys.xml but not installed
            ex = Assert.Throws<OperationFailedException>(() => Configuration.StartZenneliaApplication(287, null));
            // The configuration error names the program by its ShortName, fl/3.
            Assert.Equal(string.Format(Properties.Resources.MSG_ProgramConfigurationError, "fl/3"), ex.Message);
            // The Try variant returns false where the plain method throws.
            Assert.False(Configuration.TryStartZenneliaApplication(287, null));
        }

        [Fact]
        public void TeamViewer_StartsTheManagementProgramOnlyWhenRegistered()
        {
            // Without the FSN value the Try method returns false and the plain method throws with
            // MSG_CannotStartTeamViewer.
            Assert.False(Configuration.TryStartTeamViewer());
            var ex = Assert.Throws<OperationFailedException>(() => Configuration.StartTeamViewer());
            Assert.Equal(Properties.Resources.MSG_CannotStartTeamViewer, ex.Message);

            var before = Installation.WaitForLines(Installation.StartedLog, 0).Length;
            using (var key = Registry.LocalMachine.CreateSubKey(Installation.DormebexKey))
            {
                // FSN now points at Start.exe, so both starts below log their arguments.
                key.SetValue("FSN", Installation.StartExe);
            }

            try
            {
                Assert.True(Configuration.TryStartTeamViewer());
                Installation.WaitForLines(Installation.StartedLog, before + 1);
                // The management start runs the same FSN program with /service.
                Assert.True(Configuration.TryStartZenneliaManagement("/service", true));
                var lines = Installation.WaitForLines(Installation.StartedLog, before + 2);
                Assert.Contains("/teamviewer", lines);
                Assert.Contains("/service", lines);

                using (var key = Registry.LocalMachine.CreateSubKey(Installation.DormebexKey))
                {
                    // FSN now names a file that does not exist, so both Try methods must return
                    // false.
                    key.SetValue("FSN", Path.Combine(Installation.ReleasePath, "fehlt.exe"));
                }

                Assert.False(Configuration.TryStartTeamViewer());
                Assert.False(Configuration.TryStartZenneliaManagement("/service"));
            }
            finally
            {
                // The whole key is removed so later tests again start without any FSN value.
                Registry.LocalMachine.DeleteSubKeyTree(Installation.DormebexKey);
            }
        }

        [Fact]
        public void CheckExecutablePath_RejectsACallerOutsideTheRelease()
        {
            // Key 10176 is known but the test host runs outside the release folder, so the check
            // fails with the program's Name, Control Center.
            var ex = Assert.Throws<OperationFailedException>(() => Configuration.CheckExecutablePath(10176));
            Assert.Equal(string.Format(Properties.Resources.MSG_LinkNotValid, "Control Center"), ex.Message);
            // An unknown key is reported here as ArgumentException rather than
            // OperationFailedException.
            Assert.Throws<System.ArgumentException>(() => Configuration.CheckExecutablePath(4711));
        }

        [Fact]
        public void CheckEnvironment_NeedsBaseAndReleaseFolders()
        {
            // The default installation passes without an exception.
            Configuration.CheckEnvironment();

            // Only the base path is bent to a folder that does not exist; the release folder stays
            // valid.
            Installation.SetUserDirectories(Installation.TmpPath, Installation.UserPath, Path.Combine(Installation.BasePath, "fehlt"));
            try
            {
                var ex = Assert.Throws<OperationFailedException>(() => Configuration.CheckEnvironment());
                Assert.Equal(Properties.Resources.MSG_CheckBasePathMissing, ex.Message);
            }
            finally
            {
                Installation.SetUserDirectories(Installation.TmpPath, Installation.UserPath, Installation.BasePath);
            }
        }

        [Fact]
        public void CheckUserEnvironment_AssuresPathsAndLanguages()
        {
            Configuration.CheckUserEnvironment();

            // CheckUserEnvironment stores the tmp path with a trailing "/" appended.
            Assert.Equal(Installation.TmpPath + "/", ZRegistry.TmpPathCU);
            // The -1 default is not returned, which shows CheckUserEnvironment wrote the default
            // language into LanguageShell and also made it the shell language.
            Assert.Equal(Environment.DefaultLanguage, ZRegistry.GetSettings("LanguageShell", -1));
            Assert.Equal(Environment.DefaultLanguage, Environment.LanguageShellID);

            var missing = Path.Combine(Installation.TmpPath, "fehlt");
            // A tmp folder that does not exist is reported with its path.
            Installation.SetUserDirectories(missing, Installation.UserPath, Installation.BasePath);
            try
            {
                var ex = Assert.Throws<OperationFailedException>(() => Configuration.CheckUserEnvironment());
                Assert.Equal(string.Format(Properties.Resources.MSG_CheckPathNotExist, missing), ex.Message);

                // An empty tmp value is reported as not defined, with NameZenneliaTemp in the
                // message.
                Installation.SetUserDirectories("", Installation.UserPath, Installation.BasePath);
                ex = Assert.Throws<OperationFailedException>(() => Configuration.CheckUserEnvironment());
                Assert.Equal(string.Format(Properties.Resources.MSG_CheckPathNotDefined, Configuration.NameZenneliaTemp), ex.Message);
            }
            finally
            {
                Installation.SetUserDirectories(Installation.TmpPath, Installation.UserPath, Installation.BasePath);
            }
        }
    }
}
