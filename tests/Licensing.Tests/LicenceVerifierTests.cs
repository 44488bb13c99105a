/*
 * Drives LicenceVerifier through its public calls against the licence service hosted by the shared
 * fixture, which refuses every program and feature. CheckAsync turns the event-based check into a
 * blocking call by completing a task from the CheckCompleted handler. Besides each call's result,
 * the tests read the fixture's service log to see which requests reached the service. The last
 * test checks that Dispose releases nothing refused and that the verifier cannot be used
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using Zennelia.Licensing;
using static Licensing.Tests.LicensingFixture;

namespace Licensing.Tests
{
    /// <summary>
    /// LicenceVerifier as a program uses it, against the licence backend stand-in, which refuses.
    /// </summary>
    [Collection("Licensing")]
    public class LicenceVerifierTests
    {
        private readonly LicensingFixture _fixture;

        public LicenceVerifierTests(LicensingFixture fixture)
        {
            _fixture = fixture;
        }

        private static LicenceVerifierArgs CheckAsync(LicenceVerifier verifier)
        {
            // The handler is attached before CheckAsync starts, so a completion raised at once is
            // not missed; TrySetResult ignores any second raise.
            var completed = new TaskCompletionSource<LicenceVerifierArgs>();
            verifier.CheckCompleted += (sender, e) => completed.TrySetResult(e);
            verifier.CheckAsync();
            // Wait bounds the test at two minutes, so a missing event fails the assertion instead
            // of hanging; Result is read only after the wait succeeded.
            Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(120)));
            return completed.Task.Result;
        }

        [Fact]
        public void CheckAsync_IsRefusedByTheBackend()
        {
            using (var verifier = new LicenceVerifier(ProgramKey))
            {
                var result = CheckAsync(verifier);

                Assert.Equal(CheckResult.Denied, result.VerifierResult);
                Assert.Equal(ProgramKey, result.LicenseKey);
                // The message carries the short name that the fixture's FLKeys.xml gives the
                // program key.
                Assert.Contains("Statik: ", result.Message);
                // The log line proves the request reached the service and was answered
                // NotAvailable.
                Assert.Contains($"program {ProgramKey}: NotAvailable", _fixture.ServiceLog);
            }
        }

        [Fact]
        public void AreLicenced_RefusesProgramAndFeature_AndTheFeatureStaysRefused()
        {
            using (var verifier = new LicenceVerifier(ProgramKey))
            {
                // Both keys go in one call, and Results is indexed by each key.
                var results = verifier.AreLicenced(new List<int> { ProgramKey }, new List<int> { FeatureKey });

                Assert.False(results.Results[ProgramKey]);
                Assert.False(results.Results[FeatureKey]);
                // The feature key appears in the same program form in the log, so the feature is
                // asked of the service like a program.
                Assert.Contains($"program {FeatureKey}: NotAvailable", _fixture.ServiceLog);
                // Asking again after AreLicenced still gives false, so the refusal is kept.
                Assert.False(verifier.CheckFeatureLicense(IntPtr.Zero, ProgramKey, FeatureKey));
            }
        }

        [Fact]
        public void FeatureAndKeyQueries_AreRefused()
        {
            using (var verifier = new LicenceVerifier(ProgramKey))
            {
                Assert.False(verifier.CheckFeatureLicense(IntPtr.Zero, ProgramKey, FeatureKey));
                Assert.False(verifier.IsFeatureLicensed(ProgramKey, FeatureKey));
                Assert.False(verifier.IsProgramLicensed(ProgramKey));
                Assert.False(verifier.IsLicensingAvailable(ProgramKey));
                Assert.False(verifier.IsVersionLicensed("1.24"));
                // ein unbekanntes Programm hat keine Lizenzprüfung
                Assert.False(verifier.CheckFeatureLicense(IntPtr.Zero, 4711, FeatureKey));
            }
        }

        [Fact]
        public void Dispose_ReleasesNothingRefused_AndEndsTheVerifier()
        {
            var verifier = new LicenceVerifier(ProgramKey);
            CheckAsync(verifier);

            verifier.Dispose();

            // Nothing was granted, so the service log shows no release request.
            Assert.DoesNotContain("release", _fixture.ServiceLog);
            // Any call after Dispose throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => verifier.CheckAsync());
        }
    }
}
