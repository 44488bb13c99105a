/*
 * Adapts the system licence checker global::Zennelia.LicenseChecker to ILicenceChecker. The
 * constructor builds one checker for the program key, year and revision, and nearly every member
 * reads or calls that instance. Only GetFeatureName uses the option list instead.
 */
using System;
using System.Linq;

namespace Zennelia.Licensing.LicenseChecker
{
    /// <summary>
    /// <see cref="ILicenceChecker"/> über der Lizenzprüfung <see cref="global::Zennelia.LicenseChecker"/> der
    /// Systemlizenz.
    /// </summary>
    internal class LicenceCheckerTools4 : ILicenceChecker
    {
        /// <summary>
        /// This instance is shared by all calls, so demo changes made through UseExtensionAsDemo or
        /// SetDemoExpired are seen by later queries on the same object.
        /// </summary>
        private readonly global::Zennelia.LicenseChecker _checker;

        internal LicenceCheckerTools4(int programKey, int year, int revision)
        {
            _checker = new global::Zennelia.LicenseChecker(programKey, year, revision);
        }

        public bool IsDemo() => _checker.IsDemo;

        public bool IsLicenced() => _checker.IsLicensed;

        public bool HasLicenceKey(int featureKey) => _checker.HasLicenseKey(featureKey);

        public bool IsDemoStateActive(int featureKey) => _checker.IsDemoStateActive(featureKey);

        public void UseExtensionAsDemo(int featureKey) => _checker.UseExtensionAsDemo(featureKey);

        public bool CanExtensionAsDemo(int featureKey) => _checker.CanExtensionAsDemo(featureKey);

        public string GetLicenceMessage() => _checker.LicenseMessage;

        public bool IsZenneliaMasterKey() => _checker.HasZenneliaMasterKey;

        public bool IsExtendedLicenceCheckActive() => _checker.RequiresExtendedCheck;

        public string GetFeatureName(int featureKey)
        {
            // Returns the name of the first option whose key matches. Otherwise it returns the key
            // as decimal text, so an unknown key 42 gives "42".
            var options = global::Zennelia.Common.OptionList.CreateInstance();
            return options.Contains(featureKey) ? options.OptionsList.First(c => c.Key == featureKey).Name : featureKey.ToString();
        }

        public void SetDemoExpired(int featureKey) => _checker.SetDemoExpired(featureKey);

        /// <summary>
        /// True when the remaining demo time is one day or less. For example, 23 hours gives true
        /// and 25 hours gives false, and zero or negative remaining time also gives true.
        /// </summary>
        public bool IsLastDemoDay(int featureKey) => _checker.GetRemainingDemoTime(featureKey) <= TimeSpan.FromDays(1);

        public TimeSpan GetRemainingTime(int featureKey) => _checker.GetRemainingDemoTime(featureKey);
    }
}
