using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Zennelia.FileSystem
{
    /// <summary>
    /// Provides helper methods for paths.
    /// </summary>
    public class Path
    {
        /// <summary>
        /// Represents the maximum path length.
        /// </summary>
        public const int MaxZenneliaPathLen = 166;
        /// <summary>
        /// Length of a GUID in its default hyphenated text form.
        /// </summary>
        public const int GuidLength = 36;

        public static bool IsUnc(string path)
        {
            //Determine the root path
            var root = System.IO.Path.GetPathRoot(path);
            // GetPathRoot returns null for a null path and an empty root for a relative path; neither
            // is UNC.
            if (string.IsNullOrEmpty(root))
                return false;

            //Finally determine the local drive
            if (root.StartsWith(@"\\"))
                return true;

            //This seems to be a local drive
            var di = new DriveInfo(root);

            //Check the type of drive
            if (di.DriveType == DriveType.Network)
                return true;

            return false;
        }

        /// <summary>
        /// Gets a regex instance that matches unique names for duplicate handling
        /// </summary>
        /// <param name="name">Name to match</param>
        public static Regex GetRegexForUniqueName(string name)
        {
            // The name is escaped, so regex characters in it match literally. For "Doc" the pattern
            // matches "Doc (12)" but not "Doc (12345)".
            var regexPattern = @"^" + Regex.Escape(name) + @" \(([0-9]{1,4})\)$";
            return new Regex(regexPattern);
        }

        public static string GetTempFilePathWithExtension(string extension)
        {
            var guid = Guid.NewGuid();
            // The extension is appended as given, so it needs its own leading dot.
            var fileName = guid + extension;
            return System.IO.Path.Combine(Zennelia.Environment.TmpPath, fileName);
        }

        public static string GetNameWithIndex(string name, int index)
        {
            // Produces the form GetRegexForUniqueName matches, for example "Report (3)".
            return string.Format("{0} ({1})", name, index);
        }

        public static bool HasInvalidChars(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            return path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0;
        }

        /// <summary>
        /// Normalizes a path by removing trailing directory seperator characters and converting it to uppercase
        /// </summary>
        /// <param name="path">Path to normalize</param>
        public static string NormalizePath(string path)
        {
            // The Uri step turns file URIs into local paths; a relative path goes to GetFullPath as
            // given. Trailing separators are trimmed and case is folded so that comparisons ignore both.
            return System.IO.Path.GetFullPath(Uri.TryCreate(path, UriKind.Absolute, out var uri) ? uri.LocalPath : path)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                .ToUpperInvariant();
        }
    }
}
