namespace Zennelia.Licensing
{
    /// <summary>
    /// State of an license check.
    /// </summary>
    internal enum CheckStatus
    {
        /// <summary>
        /// Check is running and is not completed.
        /// </summary>
        Pending             = 0,

        /// <summary>
        /// Check has been completed.
        /// </summary>
        Completed
    }
}
