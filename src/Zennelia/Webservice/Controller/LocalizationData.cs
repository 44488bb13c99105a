using System.Collections.Generic;

namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// Texts of one language by id, e.g. the contact reasons; OtherId is the id of the free "other" entry.
    /// </summary>
    public class LocalizationData
    {
        public Dictionary<int, string> Data { get; set; }

        public int OtherId { get; set; }
    }
}
