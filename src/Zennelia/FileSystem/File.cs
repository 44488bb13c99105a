using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using Zennelia.Common;

namespace Zennelia.FileSystem
{
    /// <summary>
    /// Represents a file.
    /// </summary>
    public class File
    {
        /// <summary>
        /// Opens an file stream.
        /// </summary>
        /// <param name="fileName">Path to file</param>
        /// <param name="fileMode">FileMode flag</param>
        /// <param name="fileAccess">FileAccess flag</param>
        /// <param name="countTries">Count of tries</param>
        /// <param name="fileStream">[Out] Returns a FileStrean when the file could be opened</param>
        /// <returns>True, if the file has been opened, otherwise false.</returns>
        public static bool TryGetStream(string fileName, FileMode fileMode, FileAccess fileAccess, int countTries,
            out FileStream fileStream)
        {
            return TryGetStream(fileName, fileMode, fileAccess, FileShare.None, countTries, out fileStream);
        }

        /// <summary>
        /// Opens an file stream that others may share as given by <paramref name="fileShare"/>.
        /// </summary>
        /// <param name="fileName">Path to file</param>
        /// <param name="fileMode">FileMode flag</param>
        /// <param name="fileAccess">FileAccess flag</param>
        /// <param name="fileShare">FileShare flag</param>
        /// <param name="fileStream">[Out] Returns a FileStrean when the file could be opened</param>
        /// <returns>True, if the file has been opened, otherwise false.</returns>
        public static bool TryGetStream(string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare,
            out FileStream fileStream)
        {
            return TryGetStream(fileName, fileMode, fileAccess, fileShare, DefaultCountTries, out fileStream);
        }

        /// <summary>
        /// Count of tries when the caller gives none.
        /// </summary>
        public const int DefaultCountTries = 3;

        private static bool TryGetStream(string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare,
            int countTries, out FileStream fileStream)
        {
            var countOfTries = 0;
            fileStream = null;

            // Each failed open counts as one try; with countTries of zero or less the loop never
            // runs and false is returned.
            while (countOfTries < countTries)
                try
                {
                    fileStream = System.IO.File.Open(fileName, fileMode, fileAccess, fileShare);
                    return true;
                }
                catch (Exception e)
                {
                    countOfTries += 1;
                    if (ExceptionMerge.IsIoException(e))
                    {
                        // Only sharing and lock violations are retried, with a 500 ms pause
                        // between tries; other IO errors return false at once and non-IO
                        // exceptions propagate.
                        if (IsFileLockedException(e))
                        {
                            Thread.Sleep(500);
                            continue;
                        }

                        return false;
                    }

                    throw;
                }

            return false;
        }

        /// <summary>
        /// Tries to copy a file, if it exists in the sourcepath. When the source directory doesn't exist or when the file doesn't exist
        /// then it will do nothing and returns true. Only when the copy process failes due to an IO-Exception then it will returns false.
        /// Each other exception will be passed to the call stack.
        /// </summary>
        /// <param name="sourcePath">Path to the folder, where the file is located</param>
        /// <param name="destPath">Path to the folder, where the file shall be copied</param>
        /// <param name="fileName">File to copy</param>
        /// <returns>True, if file has been copied, or if either the file or the source directory doesn't exist, otherwise false</returns>
        public static bool TryCopyIfExist(string sourcePath, string destPath, string fileName)
        {
            // Starts true, so a missing source file counts as success; only an IO failure during
            // the copy sets it to false.
            var copyFile = true;

            //Quelldatei auslesen
            var filePath = System.IO.Path.Combine(sourcePath, fileName);

            //Prüfen, ob die Datei existiert
            if (System.IO.File.Exists(filePath))
            {
                //Wenn ja, in das Zielverzeichnis Kopieren
                var destFilePath = System.IO.Path.Combine(destPath, fileName);

                try
                {
                    System.IO.File.Copy(filePath, destFilePath, true);
                }
                catch (Exception exc)
                {
                    if (ExceptionMerge.IsIoException(exc))
                        copyFile = false;
                    else
                        throw;
                }
            }

            return copyFile;
        }

        /// <summary>
        /// Tries to copy a file, if it exists in the sourcepath. When the source directory doesn't exist or when the file doesn't exist
        /// then it will do nothing and returns false. When the copy process failes due to an IO-Exception then it will returns false.
        /// Each other exception will be passed to the call stack.
        /// </summary>
        /// <param name="sourcePath">Path to the folder, where the file is located</param>
        /// <param name="destPath">Path to the folder, where the file shall be copied</param>
        /// <param name="fileName">File to copy</param>
        /// <returns>True, if file has been copied, otherwise false</returns>
        public static bool TryCopyTo(string sourcePath, string destPath, string fileName)
        {
            // Starts false, so both a missing source file and an IO failure return false.
            var copyFile = false;

            //Quelldatei auslesen
            var filePath = System.IO.Path.Combine(sourcePath, fileName);

            //Prüfen, ob die Datei existiert
            if (System.IO.File.Exists(filePath))
            {
                //Wenn ja, in das Zielverzeichnis Kopieren
                var destFilePath = System.IO.Path.Combine(destPath, fileName);

                try
                {
                    System.IO.File.Copy(filePath, destFilePath, true);
                    copyFile = true;
                }
                catch (Exception exc)
                {
                    if (!ExceptionMerge.IsIoException(exc))
                        throw;
                }
            }

            return copyFile;
        }

        /// <summary>
        /// Copies a file if a file has changed based by some quick validations
        /// </summary>
        /// <param name="sourcePath">Path to the directory, where the file is located</param>
        /// <param name="destPath">Path to the directory, where the file shall be copied</param>
        /// <param name="fileName">File to copy</param>
        /// <returns>True, if file has been copied, otherwise false</returns>
        public static bool CopyIfChanged(string sourcePath, string destPath, string fileName)
        {
            var sourceFileInfo = new FileInfo(System.IO.Path.Combine(sourcePath, fileName));

            if (sourceFileInfo.Exists)
            {
                var destFileInfo = new FileInfo(System.IO.Path.Combine(destPath, fileName));

                // Copies when the target is missing, differs in length, or is older than the
                // source; a file with equal length and an equal or newer time is skipped.
                if (!destFileInfo.Exists || destFileInfo.Length != sourceFileInfo.Length ||
                    sourceFileInfo.LastWriteTime.CompareTo(destFileInfo.LastWriteTime) > 0)
                {
                    // Exceptions from the copy are not caught here and reach the caller.
                    sourceFileInfo.CopyTo(destFileInfo.FullName, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether an exception is a file lock exception
        /// </summary>
        /// <param name="exception">Exception to assert</param>
        /// <returns>True, if an exception is the file lock exception otherwise false</returns>
        public static bool IsFileLockedException(Exception exception)
        {
            // The low 16 bits of the HRESULT hold the Win32 error code; 32 is a sharing violation
            // and 33 a lock violation.
            var errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
            return errorCode == 32 || errorCode == 33;
        }

        /// <summary>
        /// Determines whether a file is locked.
        /// </summary>
        /// <param name="file">FUll path of the file to assert</param>
        /// <returns>True, if the file couldn't be opened exclusively, otherwise false</returns>
        //
        // - https://stackoverflow.com/questions/876473/is-there-a-way-to-check-if-a-file-is-in-use/5235500#5235500
        //
        public static bool IsFileLocked(string file)
        {
            try
            {
                // Opening with FileShare.None fails while any other handle is open, which is what
                // marks the file as locked.
                using (var stream = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                // Only IOException counts as locked; errors such as missing access rights
                // propagate.
                return true;
            }

            return false;
        }

        public static bool IsMatchFilename(string name, IEnumerable<string> patterns)
        {
            // Each pattern is a regular expression, not a wildcard, matched without regard to case
            // anywhere in the name.
            return patterns.Any(pattern =>
                Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase));
        }

        public static byte[] ComputeHash(string file)
        {
            // The whole file is read to compute the hash, so cost grows with file size.
            using (var algorithm = MD5.Create())
            {
                using (var stream = System.IO.File.Open(file, FileMode.Open, FileAccess.Read))
                {
                    return algorithm.ComputeHash(stream);
                }
            }
        }
    }
}
