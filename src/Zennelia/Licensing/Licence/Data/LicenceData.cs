/*
 * Result payloads that licence methods attach to their outcome. Each class implements the empty
 * marker interface ILicenceData and exposes only get-only properties. Those properties are set
 * once, by the constructor.
 */
namespace Zennelia.Licensing.Licence.Data
{
    /// <summary>
    /// Angaben einer Lizenzmethode zu ihrem Ergebnis.
    /// </summary>
    internal interface ILicenceData
    {
    }

    internal class LicenceDataMessage : ILicenceData
    {
        internal LicenceDataMessage(string message)
        {
            Message = message;
        }

        internal string Message { get; }
    }

    internal class LicenceDataDongleLicence : ILicenceData
    {
        /// <summary>
        /// Leaves HashIdentifier null and Drive at '\0'.
        /// </summary>
        internal LicenceDataDongleLicence()
        {
        }

        internal LicenceDataDongleLicence(string hashIdentifier, char drive)
        {
            HashIdentifier = hashIdentifier;
            Drive = drive;
        }

        internal string HashIdentifier { get; }

        internal char Drive { get; }
    }

    internal class LicenceDataWebMultiLicence : ILicenceData
    {
        internal LicenceDataWebMultiLicence(Detail detail, string message)
        {
            Detail = detail;
            Message = message;
        }

        internal Detail Detail { get; }

        internal string Message { get; }
    }

    internal class LicenceDataSingleLicence : ILicenceData
    {
        /// <summary>
        /// Leaves HashIdentifier null.
        /// </summary>
        internal LicenceDataSingleLicence()
        {
        }

        internal LicenceDataSingleLicence(string hashIdentifier)
        {
            HashIdentifier = hashIdentifier;
        }

        internal string HashIdentifier { get; }
    }

    /// <summary>
    /// Has no members, so only its type tells the caller which result occurred.
    /// </summary>
    internal class LicenceDataLocalNetworkLicence : ILicenceData
    {
    }
}
