using System.Collections.Generic;

namespace Zennelia.Licensing.Licence
{
    /// <summary>
    /// Base class for ilicences, in this case for dongle, multilicences and single licences.
    /// </summary>
    internal interface ILicence
    {        
        /// <summary>
        /// Retrieves if a licence is available (for a given programm e.g. "DDplus" ).
        /// </summary>
        /// <param name="prgKey">Product identification in programlist file.</param>
        /// <returns>True if valid and a licence is available.</returns>
        LicenceVerifierData IsValid(int prgKey);

        /// <summary>
        /// Retrieves if licences are available for a given program (multi) and the corresponding feature licenses.
        /// </summary>
        /// <param name="prgKey">Product identification in programlist file.</param>
        /// <returns>True if valid and a licence is available.</returns>
        Dictionary<int, LicenceVerifierData> IsValid(IEnumerable<int> prgKey, IEnumerable<int> features);

        /// <summary>        
        /// Retrieves a message with additional information if a licence is not availble.
        /// </summary>
        /// <param name="prgKey">Product identification in programlist file.</param>
        /// <param name="resultData">Licenceresult data needed to display the correct message</param>
        /// <returns>A message for the client which states the reason why a licence is not available.</returns>
        ResultDetails GetResultDetails(int prgKey, LicenceVerifierData resultData);

        /// <summary>        
        /// Retrieves the licence type.
        /// </summary>
        LicenceType GetLicenceType();

        /// <summary>
        /// Gives back the licence (Multilicences only).
        /// </summary>
        /// <param name="prgKey">Product identification in programlist file.</param>
        void LicenceRelease(int prgKey);

        /// <summary>
        /// Checks if the licence is a dongle.
        /// </summary>
        /// <returns>True if a dongle is available.</returns>
        bool IsDongleType();
    }
}
