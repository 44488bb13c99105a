/*
 * Reads InstallationConfiguration again on every call and finds the release entry by name,
 * ignoring case. The lookups return that entry's side installation names, and AddSideInstallation
 * adds a name and then writes the whole configuration back with Serialize.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zennelia
{
    /// <summary>
    /// Nebeninstallationen eines Releases, gespeichert in der InstallationConfiguration.xml des
    /// Installationspfads.
    /// </summary>
    public static class SideInstallation
    {
        public static bool HasSideInstallation(string releaseName)
        {
            return GetSideInstallationsForReleaseName(releaseName, out _);
        }

        /// <summary>
        /// Liefert true, wenn für das Release mindestens eine Nebeninstallation eingetragen ist.
        /// </summary>
        public static bool GetSideInstallationsForReleaseName(string releaseName, out IEnumerable<string> sideInstallations)
        {
            var names = Find(InstallationConfiguration.Deserialize(), releaseName)?.SideInstallationReleaseNames;
            // A missing entry or a null list gives an empty list, so the method returns false.
            sideInstallations = names ?? new List<string>();
            return sideInstallations.Any();
        }

        public static void AddSideInstallation(string releaseName, string sideReleaseName)
        {
            var configuration = InstallationConfiguration.Deserialize();
            var data = Find(configuration, releaseName);
            if (data == null)
            {
                data = new SideInstallationData { ReleaseName = releaseName };
                configuration.SideInstallations.Add(data);
            }

            if (data.SideInstallationReleaseNames == null)
            {
                data.SideInstallationReleaseNames = new List<string>();
            }

            // List.Contains compares with case, unlike Find, so "Side" and "side" would both be
            // stored under one release.
            if (!data.SideInstallationReleaseNames.Contains(sideReleaseName))
            {
                data.SideInstallationReleaseNames.Add(sideReleaseName);
            }

            // Serialize runs even when the name was already present.
            configuration.Serialize();
        }

        private static SideInstallationData Find(InstallationConfiguration configuration, string releaseName)
        {
            // FirstOrDefault returns only the first entry whose name matches, ignoring case.
            return configuration.SideInstallations.FirstOrDefault(c => string.Equals(c.ReleaseName, releaseName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
