using System;
using System.IO;
using Zennelia.Security;

namespace SelroVo
{
    /// <summary>
    /// Die Systemlizenz des Rechners. initialize liest sie neu aus der Lizenzdatei (null, wenn sie fehlt oder
    /// nicht gelesen werden kann); sonst gilt die bereits geladene Lizenz.
    /// </summary>
    public class ZenneliaLicence
    {
        public ZenneliaLicence(bool initialize = true)
        {
            if (!initialize)
            {
                CustomerLicense = LicenseData.Instance;
                return;
            }
            var file = LicenseFunctions.SystemLicenseFilename();
            if (!File.Exists(file))
                return;
            try
            {
                var licence = new LicenseData();
                licence.ReadFromCrypted(file);
                CustomerLicense = licence;
            }
            catch (Exception ex)
            {
                Logging.Default.Warning("System licence not readable: " + ex.Message);
            }
        }

        public LicenseData CustomerLicense { get; }

        public int CustomerId => CustomerLicense?.ClientNumber ?? 0;

        public string CustomerName => CustomerLicense?.ClientInfo?.Company ?? string.Empty;

        /// <summary>
        /// Der Kunde hat einen Softwareservicevertrag.
        /// </summary>
        public bool CustomerService => CustomerLicense != null && CustomerLicense.IsSSV;

        public DateTime ServiceAutoUpdateUntil => CustomerLicense?.ExpirationDateSsvUpdate ?? DateTime.MinValue;
    }
}
