using System.Collections.Generic;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// Lizenzzahlen des Servers für den Detaildialog.
    /// </summary>
    public class ResultData
    {
        public ResultData(int availableLicencesForProgram, List<string> reservedDongleAndSingleLicences, List<string> reservedWeblicences)
        {
            AvailableLicencesForProgram = availableLicencesForProgram;
            ReservedDongleAndSingleLicences = reservedDongleAndSingleLicences ?? new List<string>();
            ReservedWeblicences = reservedWeblicences ?? new List<string>();
        }

        public int AvailableLicencesForProgram { get; }

        public List<string> ReservedDongleAndSingleLicences { get; }

        public List<string> ReservedWeblicences { get; }
    }

    /// <summary>
    /// Meldung einer Lizenzmethode für den Detaildialog.
    /// </summary>
    public class ResultDetails
    {
        public ResultDetails(string message, string toolTip, LicenceType licenceType)
        {
            Message = message;
            ToolTip = toolTip;
            LicenceType = licenceType;
        }

        public string Message { get; }

        public string ToolTip { get; }

        public LicenceType LicenceType { get; }
    }
}
