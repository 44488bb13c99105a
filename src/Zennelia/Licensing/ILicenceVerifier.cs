using System;

namespace Zennelia.Licensing
{    
    /// <summary>
    /// Holds resources, so it must be disposed after use.
    /// </summary>
    public interface ILicenceVerifier : IDisposable
    {
        /// <summary>
        /// Checks if at least one licence is available.
        /// </summary>
        bool IsLicenced(IntPtr owner);

        /// <summary>
        /// Start an asynchronous check which runs in the background.
        /// </summary>
        void CheckAsync();

        /// <summary>
        /// Determines if a program is licensed (internet only).
        /// </summary>
        /// <param name="programKey">ProgramKey</param>
        bool CheckFeatureLicense(IntPtr owner, int programKey, int featureKey);
    }
}
