namespace Zennelia.Licensing.Licence.Data
{
    /// <summary>
    /// Provides feedback details for user.
    /// </summary>
    public enum Detail
    {
        /// <summary>
        /// Feedback detail for the user. NoDetails is zero and so the default.
        /// </summary>
        NoDetails,
        SeverNotFound,
        Error
    }
}
