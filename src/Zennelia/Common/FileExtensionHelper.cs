/*
 * Answers file-association questions for an extension by calling the Windows shell function
 * AssocQueryString in Shlwapi. Each query fills a fresh buffer of Capacity characters and treats a
 * zero return as success. Any other return gives false or null, so a result that does not fit the
 * buffer is reported as missing rather than truncated.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Zennelia.Common
{
    internal class FileExtensionHelper : IFileExtensionHelper
    {
        private enum AssocF
        {
            None = 0
        }

        /// <summary>
        /// These values go straight to the native call, so they must keep the numbers the shell
        /// defines: Command 1, Executable 2, FriendlyDocName 3.
        /// </summary>
        private enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName
        }

        private const int Capacity = 512;

        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint AssocQueryString(
            AssocF flags,
            AssocStr str,
            string pszAssoc,
            string pszExtra,
            [Out] StringBuilder pszOut,
            ref uint pcchOut);

        public bool TryGetDefaultApplicationForExtension(string extension, out string app)
        {
            uint capacity = Capacity;
            var builder = new StringBuilder(Capacity);

            var result = AssocQueryString(AssocF.None, AssocStr.Executable, extension, null, builder, ref capacity);

            app = result == 0 ? builder.ToString() : null;
            return result == 0;
        }

        public bool TryGetFriendlyDocNameForExtension(string extension, out string appName)
        {
            uint capacity = Capacity;
            var builder = new StringBuilder(Capacity);

            var result = AssocQueryString(AssocF.None, AssocStr.FriendlyDocName, extension, null, builder,
                ref capacity);

            appName = result == 0 ? builder.ToString() : null;
            return result == 0;
        }

        public bool CanCommand(string command, string extension)
        {
            // The command is the verb passed as pszExtra, for example "open". An empty command
            // string counts as unsupported, just like a failed lookup.
            var result = GetCommandString(command, extension);
            return !string.IsNullOrEmpty(result);
        }

        private static string GetCommandString(string command, string extension)
        {
            uint capacity = Capacity;
            var builder = new StringBuilder(Capacity);

            var result = AssocQueryString(AssocF.None, AssocStr.Command, extension, command, builder, ref capacity);

            return result != 0 ? null : builder.ToString();
        }
    }
}
