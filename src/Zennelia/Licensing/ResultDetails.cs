using Zennelia.Licensing.ServiceReference;

namespace Zennelia.Licensing
{
    /// <summary>
    /// Inner class between service and verifiers to store data, that will be used by tje verifiers to set
    /// Licensing.CheckResult and the content of tje Licencinginforamtiondlg()
    /// </summary>
    internal class ResultDetails
    {
        /// <summary>
        /// Carries one verifier outcome from the service to the verifiers: display message,
        /// tooltip, licence type, verifier result and the raw service Result.
        /// </summary>
        internal ResultDetails(string message, string toolTip, LicenceVerifierResult result,
                               LicenceType licenceType, Result details)
        {
            this.Message = message;
            this.ToolTip = toolTip;
            this.LicenceType = licenceType;
            this.Result = result;
            this.Details = details;
        }

        internal string Message { get; set; }
        internal string ToolTip { get; set; }
        internal LicenceType LicenceType { get; set; }
        internal LicenceVerifierResult Result { get; set; }
        internal Result Details { get; set; }
    }
}
