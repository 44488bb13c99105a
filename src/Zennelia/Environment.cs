using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Zennelia.Security;
using Registry = Zennelia.Common.Registry;

namespace Zennelia
{
    /// <summary>
    /// Pfade, Sprachen und Build-Informationen der Zennelia-Installation. Die Klasse verdeckt
    /// System.Environment in allen Zennelia-Namensräumen und reicht deshalb auch NewLine,
    /// MachineName und UserName weiter.
    /// </summary>
    public static class Environment
    {
        public const int GermanLanguage = 1031;
        public const int EnglishLanguage = 1033;

        /// <summary>
        /// Primäre Sprachkennung (die unteren 10 Bit einer LCID) für Deutsch.
        /// </summary>
        private const int PrimaryLanguageGerman = 0x07;

        public static string NewLine => System.Environment.NewLine;

        public static string MachineName => System.Environment.MachineName;

        public static string UserName => System.Environment.UserName;

        public static string InstallPath => Registry.InstallPath;

        public static string ReleasePath => Registry.ReleasePath;

        public static string ExePath => Registry.ExePath;

        /// <summary>
        /// Der Pfad des Benutzers hat Vorrang vor dem des Rechners.
        /// </summary>
        public static string TmpPath => FirstSet(Registry.TmpPathCU, Registry.TmpPath);

        public static string UserPathCU => Registry.UserPathCU;

        public static string BasePath => FirstSet(Registry.BasePathCU, Registry.BasePath);

        public static bool HasZenneliaMasterKey => LicenseData.Instance.HasZenneliaMasterKey;

        public static bool IsZenneliaInternal => Registry.IsZenneliaInternal();

        /// <summary>
        /// Die Sprache der Oberfläche dieses Rechners, auf eine unterstützte Sprache abgebildet.
        /// </summary>
        public static int DefaultLanguage => GetDefaultLanguage(CultureInfo.CurrentUICulture.LCID);

        public static int LanguageShellID => Registry.GetSettings(Registry.ValueLanguageShell, DefaultLanguage);

        /// <summary>
        /// Version und Patchstand der installierten Release, bei jedem Abruf neu gelesen.
        /// </summary>
        public static CreateInfo CreateInfo => new CreateInfo(typeof(Environment).Assembly);

        /// <summary>
        /// Deutschsprachige Kulturen ergeben Deutsch, alle anderen Englisch.
        /// </summary>
        public static int GetDefaultLanguage(int preferredCultureId)
        {
            return (preferredCultureId & 0x3FF) == PrimaryLanguageGerman ? GermanLanguage : EnglishLanguage;
        }

        public static string GetProgrammDataCacheDirectory()
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Zennelia2010");
        }

        /// <summary>
        /// Liste der Lizenzserver, eine Zeile je Server ("host,1").
        /// </summary>
        public static string GetLicenceServerFile()
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "ZENNELIA_Software_GmbH", "Zennelia.Licensing", "LicenceServers.txt");
        }

        private static string FirstSet(string first, string second)
        {
            return string.IsNullOrEmpty(first) ? second : first;
        }
    }

    /// <summary>
    /// Version mit Patchstand und Datum der installierten Release. Die Verwaltung schreibt den
    /// Releasenamen mit Patchstand ("R-2024-2 [P03]") nach HKLM Dormebex "ZenneliaReleaseWithPatch";
    /// ohne diesen Wert gilt die Dateiversion der Bibliothek (Patchstand 0).
    /// </summary>
    public class CreateInfo
    {
        public const string ValueReleaseWithPatch = "ZenneliaReleaseWithPatch";

        public CreateInfo(Assembly assembly)
        {
            var releaseWithPatch = Registry.GetDormebexGroup(ValueReleaseWithPatch);
            var match = Regex.Match(releaseWithPatch ?? string.Empty, @"\[P(\d+)\]\s*$");
            VersionWithPatch = string.IsNullOrEmpty(releaseWithPatch) ? Configuration.GetZenneliaVersion(assembly) : releaseWithPatch;
            PatchLevel = match.Success ? int.Parse(match.Groups[1].Value) : 0;
            ReleaseDateTime = System.IO.File.GetLastWriteTime(assembly.Location);
        }

        public int PatchLevel { get; }

        public string VersionWithPatch { get; }

        public DateTime ReleaseDateTime { get; }
    }
}
