/*
 * Checks the registry-backed settings layer. Release and patch information is read from the
 * machine hive, and user paths override machine paths. Settings are read from the current user
 * first, then the local machine, then the given default. Also covered are the internal flag,
 * screen colours, the build server host and proxy values with optional decryption. Tests write
 * their own keys and remove or restore those that later tests would otherwise see.
 */
using System;
using Microsoft.Win32;
using Xunit;
using ZRegistry = Zennelia.Common.Registry;

namespace Zennelia.Tests
{
    public class RegistryTests
    {
        public RegistryTests()
        {
            Installation.Ensure();
        }

        [Fact]
        public void CreateInfo_GivesThePatchLevelOfTheInstalledRelease()
        {
            // With no release value the patch level is 0; the value R-2023 [P07] yields 7 from the
            // bracketed P-number.
            Assert.Equal(0, Environment.CreateInfo.PatchLevel);

            using (var key = Registry.LocalMachine.CreateSubKey(Installation.DormebexKey))
            {
                key.SetValue("ZenneliaReleaseWithPatch", "R-2023 [P07]");
            }

            try
            {
                Assert.Equal(7, Environment.CreateInfo.PatchLevel);
                Assert.Equal("R-2023 [P07]", Environment.CreateInfo.VersionWithPatch);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Installation.DormebexKey);
            }
        }

        [Fact]
        public void Environment_PrefersUserPaths_OverMachinePaths()
        {
            var userBase = Isolation.NewFolder("userbase");
            try
            {
                // With an empty user base path, Environment.BasePath falls back to the machine
                // base path.
                Installation.SetUserDirectories(Installation.TmpPath, Installation.UserPath, "");
                Assert.Equal(Installation.BasePath, Environment.BasePath);

                // Setting BasePathCU stores the path with a trailing slash, and
                // Environment.BasePath then prefers it over the machine path.
                ZRegistry.BasePathCU = userBase;
                Assert.Equal(userBase + "/", ZRegistry.BasePathCU);
                Assert.Equal(userBase + "/", Environment.BasePath);
            }
            finally
            {
                Installation.SetUserDirectories(Installation.TmpPath, Installation.UserPath, Installation.BasePath);
            }
        }

        [Fact]
        public void Settings_UserValueWinsOverMachineValue_AndFallsBackToDefault()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Installation.VendorKey + @"\Settings"))
            {
                key.SetValue("UndoStackSize", 10, RegistryValueKind.DWord);
                key.SetValue("Theme", "machine");
            }

            // The machine value 10 is read until a user value is written; GetSettingsLM keeps
            // reading the machine hive, and a missing name returns the default.
            Assert.Equal(10, ZRegistry.GetSettings("UndoStackSize", 5));
            ZRegistry.SetSettings("UndoStackSize", 20);
            Assert.Equal(20, ZRegistry.GetSettings("UndoStackSize", 5));
            Assert.Equal(10, ZRegistry.GetSettingsLM("UndoStackSize", 5));
            Assert.Equal(7, ZRegistry.GetSettings("Missing", 7));

            Assert.Equal("machine", ZRegistry.GetSettings("Theme", "x"));
            ZRegistry.SetSettings("Theme", "user");
            Assert.Equal("user", ZRegistry.GetSettings("Theme", "x"));
            Assert.True(ZRegistry.CuSettingExists("Theme"));
            // Deleting the user value lets the machine value show through again.
            ZRegistry.DeleteCuSetting("Theme");
            Assert.Equal("machine", ZRegistry.GetSettings("Theme", "x"));

            // a string where a number is expected is not converted
            Assert.Throws<InvalidCastException>(() => ZRegistry.GetSettings("Theme", 1));
        }

        [Fact]
        public void Flags_ColorsAndBuildServer()
        {
            // Before any keys are written: not internal, executable path check on, no screen
            // colours and the default build server host.
            Assert.False(ZRegistry.IsZenneliaInternal());
            Assert.True(ZRegistry.IsCheckExecutablePath());
            Assert.Null(ZRegistry.GetScreenColors());
            Assert.Equal("buildhost.example", ZRegistry.GetBuildServerHost());

            using (var key = Registry.CurrentUser.CreateSubKey(Installation.VendorKey))
            {
                key.SetValue("ZenneliaInternal", "1");
                // The binary value is read as 32-bit little-endian integers: bytes 1,0,0,0 give 1
                // and 255,0,0,0 give 255, and the two trailing bytes that make no whole integer
                // are dropped.
                key.SetValue("GrfColors", new byte[] { 1, 0, 0, 0, 255, 0, 0, 0, 9, 9 }, RegistryValueKind.Binary);
            }

            using (var key = Registry.LocalMachine.CreateSubKey(ZRegistry.ZenneliaKey + @"\Intern\ZenneliaServer"))
            {
                key.SetValue("Name", "build.local");
            }

            try
            {
                Assert.True(Environment.IsZenneliaInternal);
                Assert.Equal(new[] { 1, 255 }, ZRegistry.GetScreenColors());
                Assert.Equal("build.local", ZRegistry.GetBuildServerHost());
            }
            finally
            {
                // Only the internal flag is removed here.
                Registry.CurrentUser.OpenSubKey(Installation.VendorKey, true).DeleteValue("ZenneliaInternal");
            }
        }

        [Fact]
        public void ProxyPassword_IsDecryptedWhenMarkedAsCoded()
        {
            // The value is written under the machine settings but read with the current-user root,
            // so the machine value is found. It comes back unchanged while the coded flag is
            // unset, and decrypted once the flag is 1; an unset username gives an empty string.
            var encrypted = new Security.Encrypter().Encrypt("geheim");
            using (var key = Registry.LocalMachine.CreateSubKey(Installation.VendorKey + @"\Settings"))
            {
                key.SetValue(ZRegistry.DownloadProxyPassword, encrypted);
                key.SetValue(ZRegistry.DownloadProxy, "proxy:8080");
            }

            Assert.Equal(encrypted, ZRegistry.GetProxyData(Registry.CurrentUser, ZRegistry.DownloadProxyPassword));

            using (var key = Registry.LocalMachine.CreateSubKey(Installation.VendorKey + @"\Settings"))
            {
                key.SetValue(ZRegistry.DownloadProxyPWCoded, "1");
            }

            Assert.Equal("geheim", ZRegistry.GetProxyData(Registry.CurrentUser, ZRegistry.DownloadProxyPassword));
            Assert.Equal("proxy:8080", ZRegistry.GetProxyData(Registry.CurrentUser, ZRegistry.DownloadProxy));
            Assert.Equal("", ZRegistry.GetProxyData(Registry.CurrentUser, ZRegistry.DownloadProxyUsername));
        }
    }
}
