using System;
using Zennelia.Licensing.Common;

namespace Zennelia.Licensing.Licence
{
    /// <summary>
    /// Liest und schreibt, was die Lizenzmethoden zwischen zwei Prüfungen behalten: den Zeitpunkt, seit dem der
    /// Lizenzserver nicht erreichbar ist (HKCU), und den Freischaltungstag der Systemlizenz.
    /// </summary>
    internal class LicenceReaderWriter
    {
        private const string ValueWebLicenceErrorDate = "WebLicenceErrorDate";

        /// <summary>
        /// So lange nach dem ersten Fehler gilt die Lizenz vorübergehend weiter.
        /// </summary>
        internal static readonly TimeSpan ErrorPeriod = TimeSpan.FromDays(4);

        /// <summary>
        /// So lange nach dem ersten Fehler gilt die Lizenz ohne Meldung weiter.
        /// </summary>
        internal static readonly TimeSpan TolerancePeriod = TimeSpan.FromHours(24);

        internal void ResetWebLicenceErrorDate()
        {
            using (var key = Zennelia.Licensing.Helper.Registry.GetLicensingKey())
            {
                key.DeleteValue(ValueWebLicenceErrorDate, false);
            }
        }

        internal bool HasWebLicenceErrorDate(out DateTime errorDate)
        {
            errorDate = DateTime.MinValue;
            using (var key = Zennelia.Licensing.Helper.Registry.GetLicensingKey())
            {
                if (long.TryParse(key.GetValue(ValueWebLicenceErrorDate, "")?.ToString(), out var ticks) && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                {
                    errorDate = new DateTime(ticks);
                    return true;
                }
            }

            return false;
        }

        internal void SetWebLicenceErrorDate(DateTime errorDate)
        {
            using (var key = Zennelia.Licensing.Helper.Registry.GetLicensingKey())
            {
                key.SetValue(ValueWebLicenceErrorDate, errorDate.Ticks.ToString());
            }
        }

        /// <summary>
        /// Ein Fehlerzeitpunkt in der Zukunft gilt nicht.
        /// </summary>
        internal bool IsWebLicenceErrorDateValid()
        {
            return IsErrorDateWithin(ErrorPeriod);
        }

        internal bool IsWebLicenceInTolerance()
        {
            return IsErrorDateWithin(TolerancePeriod);
        }

        private bool IsErrorDateWithin(TimeSpan period)
        {
            if (!HasWebLicenceErrorDate(out var errorDate))
            {
                return false;
            }

            var since = DateTime.Now - errorDate;
            return since >= TimeSpan.Zero && since < period;
        }

        internal bool CheckUnlockDate()
        {
            return GetUnlockDate() > DateTime.Now;
        }

        internal DateTime GetUnlockDate()
        {
            return Tools.GetLicenseData(true).UnlockDateTo;
        }
    }
}
