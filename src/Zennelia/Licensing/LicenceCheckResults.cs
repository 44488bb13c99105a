using System.Collections.Generic;

namespace Zennelia.Licensing
{
    /// <summary>
    ///     Get true or false against license key or results.
    /// </summary>
    public class LicenceCheckResults
    {
        /// <summary>
        ///     License check results dictionary <Lkey, isGranted>.
        /// </summary>
        public Dictionary<int, bool> Results { get; } = new Dictionary<int, bool>();

        /// <summary>
        ///     Message from License check procedure i.e License Not Found.
        /// </summary>
        public string Message { get; set; }
    }
}
