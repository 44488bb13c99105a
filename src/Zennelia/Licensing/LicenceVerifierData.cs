using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.ServiceReference;

namespace Zennelia.Licensing
{
    /// <summary>
    ///     Defines the <see cref="LicenceVerifierData" />
    /// </summary>
    internal class LicenceVerifierData
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenceVerifierData" /> class.
        /// </summary>
        internal LicenceVerifierData()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenceVerifierData" /> class.
        /// </summary>
        /// <param name="result">
        ///     The result.
        /// </param>
        /// <param name="licenceData">
        ///     The licence Data.
        /// </param>
        internal LicenceVerifierData(LicenceVerifierResult result,
            ILicenceData licenceData)
        {
            // DeviceFound stays false and Details stays null unless set separately.
            this.Result = result;
            this.LicenceData = licenceData;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenceVerifierData" /> class.
        /// </summary>
        /// <param name="result">
        ///     The result.
        /// </param>
        /// <param name="licenceData">
        ///     The licence Data.
        /// </param>
        /// <param name="deviceFound">
        ///     The device Found.
        /// </param>
        internal LicenceVerifierData(LicenceVerifierResult result,
            ILicenceData licenceData, bool deviceFound)
        {
            // deviceFound tells whether a dongle was detected even when the verifier result is not
            // Available, for example a dongle that was read but gave no licence.
            this.Result = result;
            this.LicenceData = licenceData;
            this.DeviceFound = deviceFound;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether device found or not
        /// </summary>
        internal bool DeviceFound { get; set; }

        /// <summary>
        ///     Gets or sets Licence Data
        /// </summary>
        internal ILicenceData LicenceData { get; set; }

        /// <summary>
        ///     Gets or sets Details.
        /// </summary>
        internal Result Details { get; set; }

        /// <summary>
        ///     Gets or sets Result
        /// </summary>
        internal LicenceVerifierResult Result { get; set; }
    }
}
