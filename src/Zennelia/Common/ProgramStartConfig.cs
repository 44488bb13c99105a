using System.Collections.Generic;
using System.Linq;

namespace Zennelia.Common
{
    /// <summary>
    /// Startargumente eines Programms.
    /// </summary>
    public class ProgramStartConfig
    {
        public ProgramStartConfig(params string[] arguments)
        {
            Arguments = new List<string>(arguments ?? new string[0]);
        }

        public List<string> Arguments { get; }

        /// <summary>
        /// Argumente mit Leerzeichen werden in Anführungszeichen gesetzt.
        /// </summary>
        public string CreateCommandline()
        {
            return string.Join(" ", Arguments.Where(a => !string.IsNullOrEmpty(a))
                                             .Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
        }
    }
}
