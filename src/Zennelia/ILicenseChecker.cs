/*
 * Declares what a program's license checker answers: license and demo state, program key, year and
 * version, checks by feature key and license key, and remaining demo time and demo use per
 * extension or license key.
 */
using System;

namespace Zennelia
{
    /// <summary>
    /// Lizenz- und Demoprüfung eines Programms.
    /// </summary>
    public interface ILicenseChecker
    {
        bool HasZenneliaMasterKey { get; }

        bool IsDemo { get; }

        bool IsFreeVersion { get; }

        bool IsLicensed { get; }

        bool IsSSV { get; }

        string LicenseMessage { get; }

        int ProgramKey { get; }

        int Year { get; }

        int Version { get; }

        bool RequiresExtendedCheck { get; }

        bool CheckFeature(int featureKey);

        bool CanExtensionAsDemo(int extensionKey);

        TimeSpan GetRemainingDemoTime(int licenseKey);

        TimeSpan GetRemainingDemoTime(int licenseKey, DateTime checkTime);

        bool HasLicenseKey(int licenseKey);

        bool IsDemoStateActive(int extensionKey);

        void SetDemoExpired(int licenseKey);

        void UseExtensionAsDemo(int extensionKey);
    }
}
