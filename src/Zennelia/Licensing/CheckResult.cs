namespace Zennelia.Licensing
{
    /// <summary>
    /// Result of an license check.
    /// </summary>
    public enum CheckResult
    {
        /// <summary>
        /// This value indicates that the check was not executed at all or couldn't be completed.
        /// </summary>
        None                 = 0,

        /// <summary>
        /// A licence exists locally or at one of the multi-licence servers and the current computer has access
        /// The computer gets this access without consuming a free licence of the server.
        /// </summary>
        Granted              = 1,

        /// <summary>
        /// A licence exists locally or at one of the multi-licence servers.
        /// The computer gets a temporarily access without consuming a free licence of the server.
        /// </summary>
        GrantedTemporarily   = 2,

        /// <summary>
        /// A licence exists locally or at one of the multi-licence servers, but the access is restricted.
        /// (The user or the computer should be on a white-list).
        /// </summary>
        Denied               = 3
    }
}
