using System;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.ServiceReference;

namespace Zennelia.Licensing
{   
    /// <summary>
    ///     The licence verifier arguments.
    /// </summary>
    public class LicenceVerifierArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenceVerifierArgs" /> class.
        /// </summary>
        /// <param name="result">
        ///     The result.
        /// </param>
        /// <param name="licenseKey">
        ///     The license Key.
        /// </param>
        /// <param name="licenceType">
        ///     The licence Type.
        /// </param>
        /// <param name="message">
        ///     The message.
        /// </param>
        public LicenceVerifierArgs(LicenceVerifierResult result,
            int licenseKey, LicenceType licenceType, string message)
        {
            // Both constructors map the verifier result to the public CheckResult the same way;
            // DongleInserted is true only for that exact verifier result.
            this.VerifierResult = ToCheckResult(result);
            this.DongleInserted = result == LicenceVerifierResult.DongleInserted;
            this.LicenseKey = licenseKey;
            this.Message = message;
            this.LicenceType = licenceType;

            // This overload always reports a non-demo licence; use the other overload to flag demo
            // mode.
            this.IsDemo = false;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenceVerifierArgs" /> class.
        /// </summary>
        /// <param name="result">
        ///     The result.
        /// </param>
        /// <param name="licenseKey">
        ///     The license Key.
        /// </param>
        /// <param name="licenceType">
        ///     The licence Type.
        /// </param>
        /// <param name="isDemo">
        ///     The is Demo.
        /// </param>
        /// <param name="message">
        ///     The message.
        /// </param>
        public LicenceVerifierArgs(LicenceVerifierResult result, int licenseKey,
            LicenceType licenceType, bool isDemo, string message)
        {
            this.VerifierResult = ToCheckResult(result);
            this.DongleInserted = result == LicenceVerifierResult.DongleInserted;
            this.LicenseKey = licenseKey;
            this.Message = message;
            this.LicenceType = licenceType;

            this.IsDemo = isDemo;
        }
        
        /// <summary>
        ///     Gets a value indicating whether demo or not
        /// </summary>
        public bool IsDemo { get; }

        /// <summary>
        ///     Gets a value indicating whether dongle inserted or not.
        /// </summary>
        public bool DongleInserted { get; }

        /// <summary>
        ///     Gets the licence type.
        /// </summary>
        public LicenceType LicenceType { get; }

        /// <summary>
        ///     Gets the message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        ///     Gets the license Key.
        /// </summary>
        public int LicenseKey { get; }

        /// <summary>
        ///     Gets the verifier result.
        /// </summary>
        public CheckResult VerifierResult { get; }

        /// <summary>
        /// Available grants; NotAvailable, Blocked, NoBaseLicenceLeft and WorkplaceCountExceeded
        /// deny. AvailableTemporarily and an unreachable server both grant temporarily, so a server
        /// outage does not deny the licence. Any other value maps to None.
        /// </summary>
        private static CheckResult ToCheckResult(LicenceVerifierResult verifierResult)
        {
            switch (verifierResult)
            {
                case LicenceVerifierResult.Available:
                    return CheckResult.Granted;

                case LicenceVerifierResult.NotAvailable:
                case LicenceVerifierResult.Blocked:
                case LicenceVerifierResult.NoBaseLicenceLeft:
                case LicenceVerifierResult.WorkplaceCountExceeded:
                    return CheckResult.Denied;

                case LicenceVerifierResult.AvailableTemporarily:
                case LicenceVerifierResult.ServerNotReachable:
                    return CheckResult.GrantedTemporarily;
                default:
                    return CheckResult.None;
            }
        }
    }
}
