namespace Zennelia.Common
{
    /// <summary>
    /// Zerlegt eine Programmversion der Form "RR/JJ" oder "RR/JJJJ" (z.B. "01/23").
    /// </summary>
    public static class ProgramVersionParser
    {
        /// <summary>
        /// "01/23" ergibt 2023; eine nicht lesbare Version ergibt 0.
        /// </summary>
        public static int ParseYear(string version)
        {
            int year = ParsePart(version, 1);
            return year > 0 && year < 100 ? year + 2000 : year;
        }

        /// <summary>
        /// "01/23" ergibt 1; eine nicht lesbare Version ergibt 0.
        /// </summary>
        public static int ParseRevision(string version)
        {
            return ParsePart(version, 0);
        }

        private static int ParsePart(string version, int index)
        {
            var parts = (version ?? string.Empty).Split('/');
            return parts.Length == 2 && int.TryParse(parts[index].Trim(), out var value) && value >= 0 ? value : 0;
        }
    }
}
