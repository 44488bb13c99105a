/*
 * Checks licence handling when no licence is installed. The encrypted-file API of LicenseData
 * rejects input, and the shared LicenseData.Instance stays empty. LicenseChecker falls back to
 * demo time for programs that allow it. Demo state is stored outside the checker object. That is
 * why the tests build a new LicenseChecker after each change: only a fresh instance shows the
 * stored state. The constructor calls Installation.Ensure before every test.
 */
using System;
using System.IO;
using Zennelia.Security;
using Xunit;

namespace Zennelia.Tests
{
    public class LicenseTests
    {
        public LicenseTests()
        {
            Installation.Ensure();
        }

        [Fact]
        public void NoLicenceFileIsReadOrWritten_TheLicenceIsEmpty()
        {
            var file = Path.Combine(Isolation.NewFolder("ccr"), "kunde.CCR");
            File.WriteAllText(file, "irgendwas");
            var data = new LicenseData();

            // Arbitrary text is not valid encrypted licence data, so reading gives
            // InvalidDataException; a missing path gives FileNotFoundException instead. Writing
            // and key retrieval are not supported at all on a plain LicenseData.
            Assert.Throws<InvalidDataException>(() => data.ReadFromCrypted(file));
            Assert.Throws<FileNotFoundException>(() => data.ReadFromCrypted(file + ".fehlt"));
            Assert.Throws<NotSupportedException>(() => data.WriteToCrypted(file, null));
            Assert.Throws<NotSupportedException>(() => data.GetKey());

            // The shared instance with no licence reports client number 0, no licences, no master
            // key and an inactive new-licence method.
            var instance = LicenseData.Instance;
            Assert.Equal(0, instance.ClientNumber);
            Assert.Empty(instance.GetLicenses());
            Assert.False(instance.HasZenneliaMasterKey);
            Assert.Equal(NewLicenseMethod.Inactive, instance.NewLicenseMethod);
        }

        [Fact]
        public void LicenseChecker_WithoutLicence_StartsAndEndsTheDemoTime()
        {
            var checker = new LicenseChecker(287, 2023, 1);
            Assert.False(checker.IsLicensed);
            Assert.True(checker.IsDemo);
            // Program 287 allows demo use, so the message is the demo text formatted with the
            // program name and 30 days.
            Assert.Equal(string.Format(Properties.Resources.MSG_PrgDemoDays, "Flächen", 30), checker.LicenseMessage);
            Assert.True(checker.IsDemoStateActive(287));
            var remaining = checker.GetRemainingDemoTime(287);
            // The demo has only just started, so slightly under 30 days remain; with a reference
            // time ten days later, the same demo has about 20 days left.
            Assert.InRange(remaining.TotalDays, 29.9, 30);
            Assert.InRange(checker.GetRemainingDemoTime(287, DateTime.Now.AddDays(10)).TotalDays, 19.9, 20);

            // the started demo time is kept
            var again = new LicenseChecker(287, 2023, 1);
            Assert.True(again.IsDemo);

            // The expiry is stored, so a checker created afterwards sees neither demo nor licence
            // and shows the expired message.
            again.SetDemoExpired(287);
            var expired = new LicenseChecker(287, 2023, 1);
            Assert.False(expired.IsDemo);
            Assert.False(expired.IsLicensed);
            Assert.Equal(string.Format(Properties.Resources.MSG_PrgDemoExpired, "Flächen"), expired.LicenseMessage);
        }

        [Fact]
        public void LicenseChecker_ProgramsWithoutDemoOrUnknown_AreNotLicensed()
        {
            // Program 288 is known but has no demo, so it reports licence-not-found; 4711 is not a
            // known program, which gives the program-key-missing message instead.
            var noDemo = new LicenseChecker(288, 2023, 1);
            Assert.False(noDemo.IsLicensed);
            Assert.False(noDemo.IsDemo);
            Assert.False(noDemo.CheckFeature(5001));
            Assert.Equal(Properties.Resources.MSG_LicenseNotFound, noDemo.LicenseMessage);

            var unknown = new LicenseChecker(4711, 2023, 1);
            Assert.False(unknown.IsLicensed);
            Assert.Equal(Properties.Resources.MSG_ProgramKeyMissing, unknown.LicenseMessage);
            Assert.False(unknown.HasLicenseKey(4711));
        }

        [Fact]
        public void Extension_DemoIsStartedOnUse()
        {
            // Extension 5001 has no demo state until UseExtensionAsDemo starts it; a checker
            // created afterwards sees about 30 remaining days.
            Assert.False(new LicenseChecker(288, 2023, 1).IsDemoStateActive(5001));
            Assert.True(new LicenseChecker(288, 2023, 1).CanExtensionAsDemo(5001));

            new LicenseChecker(288, 2023, 1).UseExtensionAsDemo(5001);
            var checker = new LicenseChecker(288, 2023, 1);
            Assert.True(checker.IsDemoStateActive(5001));
            Assert.InRange(checker.GetRemainingDemoTime(5001).TotalDays, 29.9, 30);
        }
    }
}
