namespace Zennelia.Common
{
    using System.Collections.Generic;
    using System.Linq;
    using Zennelia.Security;

    /// <summary>
    /// Provides the year version number for program/license keys (e.g. 2018/00).
    /// </summary>
    public class LicenseVersionProvider
    {
        internal const string DefaultVersionInfo = "XX/YY";

        private readonly List<DCProgram> _dcPrograms;
        private readonly LicenseData _licenseData;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseVersionProvider"/> class.
        /// </summary>
        /// <param name="licenseDataData">The license data.</param>
        /// <param name="dcPrograms">The <see cref="List&lt;DCProgram&gt;"/> containing all registered DC-programs.</param>
        internal LicenseVersionProvider(LicenseData licenseDataData, List<DCProgram> dcPrograms)
        {
            // Both are stored as given. A null list only fails later, when a DC program has no
            // license version of its own.
            _dcPrograms = dcPrograms;
            _licenseData = licenseDataData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseVersionProvider"/> class.
        /// </summary>
        public LicenseVersionProvider()
        {
            // This takes a snapshot of the DC programs at construction time. Programs added to
            // ProgramList later are not considered.
            _dcPrograms = ProgramList.Instance.Programms.Values.OfType<DCProgram>().ToList();
            _licenseData = LicenseData.Instance;
        }

        /// <summary>
        /// Returns the license-version for the specified program key.
        /// </summary>
        /// <param name="program">The program to retrieve the version for.</param>
        /// <returns>The license version for the specified program.</returns>
        public string GetVersion(BaseProgram program)
        {
            // Programs that are not DC programs get no fallback. A missing license version yields
            // DefaultVersionInfo directly.
            if (!(program is DCProgram dcprogram))
            {
                return GetVersion(program.Key);
            }

            return GetVersionForDcProgram(dcprogram);
        }

        private string GetVersion(int programKey)
        {
            if (!_licenseData.TryGetLicenseVersion(programKey, out var version))
            {
                return DefaultVersionInfo;
            }

            return version;
        }

        private string GetVersionForDcProgram(DCProgram dcProgram)
        {
            // first try own program
            if (_licenseData.TryGetLicenseVersion(dcProgram.Key, out var version))
            {
                return version;
            }

            // then try other programs with same RegistryName (e.g. DCContents2013.exe and Positionen2013.exe)
            var programsWithSameRegistryName = _dcPrograms.Where(p => p.RegistryName == dcProgram.RegistryName);
            var licenceYears = programsWithSameRegistryName
                               .Select(program => _licenseData.TryGetLicenseVersion(program.Key, out var licenseVersion) ? licenseVersion : null)
                               .Where(licenseYear => licenseYear != null);

            // The first program in the list whose key has a license version wins. Order follows
            // _dcPrograms, and the entry for dcProgram itself is queried again here without
            // effect. DefaultVersionInfo is used only when none of them has one.
            var defaultVersion = licenceYears.FirstOrDefault() ?? DefaultVersionInfo;
            return defaultVersion;
        }
    }
}
