namespace Zennelia.Licensing
{
    /// <summary>
    /// Result of an per-Feature license check.
    /// </summary>
    internal enum FeatureLicenseResult
    {
        /// <summary>
        /// A licence for the feature is available.
        /// </summary>
        Granted             = 0,

        /// <summary>
        ///  No licence exists (locally or at the web), also no demo was started or it's the last demo day.
        /// </summary>
        Denied              = 1,

        /// <summary>
        /// Per-Feature demo was chosen or a already started demo is active.
        /// </summary>
        Demo
    }
}
