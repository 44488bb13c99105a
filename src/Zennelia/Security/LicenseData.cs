using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennelia.Interfaces;

namespace Zennelia.Security
{
    /// <summary>
    /// Die Kundenlizenz: Kunde, Gültigkeit, Zustand und lizenzierte Programme.
    /// Das verschlüsselte Format der *.CCR-Lizenzdateien ist nicht Teil dieses Codes: keine Datei
    /// wird als gültig gelesen (ReadFromCrypted wirft wie bei einer beschädigten Datei) und keine
    /// geschrieben. Die Lizenz im Speicher ist deshalb leer: Kunde 0, keine Programme.
    /// </summary>
    public class LicenseData : IDisposable
    {
        private const string SettingMasterKey = "ZenneliaMasterKey";

        private static LicenseData _instance;

        private readonly List<LicenseItem> _licenses = new List<LicenseItem>();
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        /// <summary>
        /// Die Systemlizenz dieses Rechners; bleibt leer, wenn sie nicht gelesen werden kann.
        /// </summary>
        public static LicenseData Instance => _instance ?? (_instance = LoadSystemLicense());

        public int ClientNumber { get; set; }

        public CompanyInfo ClientInfo { get; set; }

        public string ClientName => ClientInfo?.Company ?? string.Empty;

        public string Password { get; private set; }

        public LicenseState State { get; set; }

        public NewLicenseMethod NewLicenseMethod { get; private set; }

        public DateTime ExpirationRuntime { get; private set; }

        public DateTime ExpirationDateSsvUpdate { get; set; }

        public DateTime LastUpdateDate { get; private set; }

        public DateTime UnlockDateTo { get; private set; }

        public bool IsDemo => State == LicenseState.Demo;

        public bool IsSSV => State == LicenseState.SSV || State == LicenseState.TempSSV;

        public bool IsCustom => CustomLicense != null;

        internal ICustomLicense CustomLicense { get; set; }

        public bool HasZenneliaMasterKey => _settings.TryGetValue(SettingMasterKey, out var value) && value == "1";

        public IEnumerable<KeyValuePair<string, string>> Settings => _settings;

        public List<LicenceProgramListItem> DongleLicensedPrograms { get; } = new List<LicenceProgramListItem>();

        public List<LicenceProgramListItem> SingleLicensedPrograms { get; } = new List<LicenceProgramListItem>();

        /// <summary>
        /// Liest eine verschlüsselte Lizenzdatei. Das Format ist nicht Teil dieses Codes: jede
        /// vorhandene Datei wird als unlesbar abgewiesen.
        /// </summary>
        public void ReadFromCrypted(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Lizenzdatei nicht gefunden.", fileName);
            }

            throw new InvalidDataException("Die Lizenzdatei kann nicht gelesen werden: " + fileName);
        }

        /// <summary>
        /// Lizenzdateien werden nicht geschrieben.
        /// </summary>
        public void WriteToCrypted(string fileName, string key)
        {
            throw new NotSupportedException("Lizenzdateien können nicht geschrieben werden.");
        }

        /// <summary>
        /// Es gibt keinen Schlüssel für Lizenzdateien.
        /// </summary>
        public string GetKey()
        {
            throw new NotSupportedException("Kein Lizenzschlüssel vorhanden.");
        }

        /// <summary>
        /// Die Lizenz für die Schnittstelle der Werkzeuge steht im selben Format wie die
        /// Lizenzdatei; es wird keine geschrieben.
        /// </summary>
        public static void WriteForToolsIntf()
        {
        }

        public void SetLastUpdateDate(DateTime date)
        {
            LastUpdateDate = date;
        }

        public void UnlockLicence(DateTime unlockDateTo)
        {
            UnlockDateTo = unlockDateTo;
        }

        public void AddLicense(LicenseItem item)
        {
            _licenses.RemoveAll(c => c.Key == item.Key);
            _licenses.Add(item);
        }

        public LicenseItem[] GetLicenses()
        {
            return _licenses.ToArray();
        }

        public bool ContainsLicense(int key)
        {
            return TryGetLicense(key, out _);
        }

        public bool TryGetLicense(int key, out LicenseItem item)
        {
            item = _licenses.FirstOrDefault(c => c.Key == key);
            return item != null;
        }

        public bool TryGetLicenseVersion(int key, out string version)
        {
            version = TryGetLicense(key, out var item) ? item.Version : null;
            return version != null;
        }

        public bool IsSingleLicensed(int key)
        {
            return SingleLicensedPrograms.Any(c => c.Programs.Any(p => p.PrgKey == key));
        }

        public bool IsDongleLicensed(int key)
        {
            return DongleLicensedPrograms.Any(c => c.Programs.Any(p => p.PrgKey == key));
        }

        /// <summary>
        /// Ein Programm der Lizenz, das weder an einen Arbeitsplatz noch an einen Dongle gebunden ist.
        /// </summary>
        public bool IsWebLicensed(int key)
        {
            return ContainsLicense(key) && !IsSingleLicensed(key) && !IsDongleLicensed(key);
        }

        public void Dispose()
        {
            CustomLicense?.Destroy();
        }

        private static LicenseData LoadSystemLicense()
        {
            var licenseData = new LicenseData();
            var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                "5a4cf8ca-080e-48f6-b512-229638b7ce10", "91fe3558-e1d4-43cf-b49c-1d04c626f4ac");
            try
            {
                licenseData.ReadFromCrypted(file);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException)
            {
                // keine oder eine unlesbare Systemlizenz: die Lizenz bleibt leer
                return new LicenseData();
            }

            return licenseData;
        }
    }
}
