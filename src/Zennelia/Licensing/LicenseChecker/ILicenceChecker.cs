using System;

namespace Zennelia.Licensing.LicenseChecker
{
    /// <summary>
    /// Feature checks take featureKey. Demo state is tracked per feature.
    /// </summary>
    internal interface ILicenceChecker
    {
        /// <summary>
        /// Checks whether a licence was granted but the product isn't licenced.
        /// Also on things, which expired over the time like maintenance users (no demo days).
        /// </summary>
        bool IsDemo();

        /// <summary>
        /// Checks whether the application is licenced and (still) accessible.
        /// </summary>
        bool IsLicenced();

        /// <summary>
        /// Checks whether the application has a feature which is part of all sold products.
        /// </summary>
        bool HasLicenceKey(int featureKey);

        /// <summary>
        /// Is demo mode for a given feature active (and demo days left).
        /// </summary>
        /// <returns>Returns true if still demo mode can be used.</returns>
        bool IsDemoStateActive(int featureKey);

        /// <summary>
        /// Use demo mode per feature.
        /// </summary>
        void UseExtensionAsDemo(int featureKey);

        /// <summary>
        /// Get whether demo mode for given feature is activatable.
        /// </summary>
        bool CanExtensionAsDemo(int featureKey);

        /// <summary>
        /// Get the last stored license message from demo logic.
        /// </summary>
        string GetLicenceMessage();

        bool IsZenneliaMasterKey();

        /// <summary>
        /// A glitch which must be compliant to original code.
        /// </summary>
        bool IsExtendedLicenceCheckActive();

        /// <summary>
        /// Gets feature name which can be used by the gui.
        /// </summary>
        /// <returns>Feature name as string</returns>
        string GetFeatureName(int featureKey);

        /// <summary>
        /// Sets a demo flag of a feature.
        /// </summary>
        void SetDemoExpired(int featureKey);

        /// <summary>
        /// Whether there are only one day remaining.
        /// </summary>
        bool IsLastDemoDay(int featureKey);

        /// <summary>
        /// Gets remaining amount of demo time in days.
        /// </summary>
        TimeSpan GetRemainingTime(int featureKey);
    }
}
