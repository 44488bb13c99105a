namespace Zennelia.Common
{
    /// <summary>
    /// Kleine Hilfen für Pfade und Meldungen.
    /// </summary>
    public static class Facilities
    {
        /// <summary>
        /// Entfernt ein abschließendes Verzeichnistrennzeichen ("C:\" wird zu "C:"); ein Wurzelpfad
        /// aus einem Zeichen bleibt stehen.
        /// </summary>
        public static string RemoveBackslash(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || !IsSeparator(path[path.Length - 1]))
            {
                return path;
            }

            return path.Substring(0, path.Length - 1);
        }

        /// <summary>
        /// Hängt ein Verzeichnistrennzeichen an, wenn der Pfad keines am Ende hat.
        /// </summary>
        public static string AssureBackslash(string path)
        {
            if (string.IsNullOrEmpty(path) || IsSeparator(path[path.Length - 1]))
            {
                return path;
            }

            return path + System.IO.Path.DirectorySeparatorChar;
        }

        public static string ComposeMessage(string format, string[] args)
        {
            // ReSharper disable once CoVariantArrayConversion
            return string.Format(format, args);
        }

        private static bool IsSeparator(char c)
        {
            return c == '\\' || c == '/';
        }
    }
}
