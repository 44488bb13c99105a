/*
 * Checks two rules of the licence methods with the shared licensing fixture. The first is how
 * MultiWeb tolerates an unreachable server by a stored first-error time; the second is that the
 * extended-check state grants no licence. The error time lives in LicenceReaderWriter, so the
 * first test clears it before and after, leaving no date behind for later tests.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zennelia.Licensing;
using Zennelia.Licensing.Licence;
using static Licensing.Tests.LicensingFixture;

namespace Licensing.Tests
{
    /// <summary>
    /// The rules the licence methods rest on.
    /// </summary>
    [Collection("Licensing")]
    public class LicenceRulesTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit build the shared licence setup before these tests, even
        /// though it is not used here.
        /// </summary>
        public LicenceRulesTests(LicensingFixture fixture)
        {
        }

        [Fact]
        public void UnreachableServer_IsToleratedForFourDays_ThenNot()
        {
            var reader = new LicenceReaderWriter();
            var web = new MultiWeb(reader);
            var unreachable = new LicenceVerifierData(LicenceVerifierResult.ServerNotReachable, null);
            // Tolerance starts only from an empty error date, so a date left by an earlier run is
            // cleared first.
            reader.ResetWebLicenceErrorDate();
            try
            {
                // erster Fehler: Zeitpunkt merken, ohne Meldung weiter
                Assert.Equal(LicenceVerifierResult.Available, web.GetResultDetails(ProgramKey, unreachable).Result);
                Assert.True(reader.HasWebLicenceErrorDate(out var errorDate));
                Assert.True(DateTime.Now - errorDate < TimeSpan.FromMinutes(1));
                Assert.Equal(LicenceVerifierResult.Available, web.GetResultDetails(ProgramKey, unreachable).Result);

                // Backdating the stored error by two days moves into the warning phase, whose
                // message names the days passed.
                reader.SetWebLicenceErrorDate(DateTime.Now.AddDays(-2));
                var temporarily = web.GetResultDetails(ProgramKey, unreachable);
                Assert.Equal(LicenceVerifierResult.AvailableTemporarily, temporarily.Result);
                Assert.Contains("2 Tage", temporarily.Message);

                // Five days back lies beyond the four-day tolerance, so the result turns to
                // NotAvailable.
                reader.SetWebLicenceErrorDate(DateTime.Now.AddDays(-5));
                Assert.Equal(LicenceVerifierResult.NotAvailable, web.GetResultDetails(ProgramKey, unreachable).Result);

                // eine Antwort des Servers beendet die Toleranz nicht: nur Available setzt sie zurück
                Assert.Equal(LicenceVerifierResult.NotAvailable, web.GetResultDetails(ProgramKey, new LicenceVerifierData(LicenceVerifierResult.NotAvailable, null)).Result);
                // The stored error date survives the NotAvailable answer.
                Assert.True(reader.HasWebLicenceErrorDate(out _));
            }
            finally
            {
                reader.ResetWebLicenceErrorDate();
            }
        }

        [Fact]
        public void TheExtendedCheckState_GrantsNothing()
        {
            using (var verifier = new LicenceVerifier(ProgramKey))
            {
                // Listed together with Unlock and Activation, the extended-check state still
                // leaves CheckLicenseTypesInternal returning false for the program key.
                Assert.False(verifier.CheckLicenseTypesInternal(new List<ILicence> { new ExtendedCheckDeactivated(), new Unlock(new LicenceReaderWriter()), new Activation(new LicenceReaderWriter()) }, ProgramKey));
            }
        }
    }
}
