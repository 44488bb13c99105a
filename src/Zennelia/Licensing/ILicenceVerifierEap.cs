namespace Zennelia.Licensing
{
    using System;

    /// <summary>
    /// Asynchronous counterpart of the verifier. The outcomes arrive through the events, so
    /// handlers must be attached before CheckAsync or CheckFeatureLicenseAsync is called.
    /// </summary>
    public interface ILicenceVerifierEap : IDisposable
    {
        /// <summary>
        /// Is fired when all checks has been completed.
        /// </summary>
        event EventHandler<LicenceVerifierArgs> CheckCompleted;

        /// <summary>
        /// Is fired when a feature specific check has been completed.
        /// </summary>
        event EventHandler<LicenceVerifierArgs> FeatureCheckCompleted;

        /// <summary>
        /// Is fired when a licence is available for checking, but invalid.
        /// </summary>
        event EventHandler LicenceInvalidated;

        /// <summary>
        /// Start an asynchronous feature license check which runs in the background.
        /// </summary>
        void CheckFeatureLicenseAsync(int featureKey, IntPtr owner);
       
        /// <summary>
        /// Start an asynchronous check which runs in the background.
        /// </summary>
        void CheckAsync();
    }    
}
