/*
 * Compares MD5 checksums of local files with .hash files fetched from beside a web address, to
 * decide whether a download is needed or whether a downloaded file arrived intact. Checksums are
 * BitConverter text, which is hyphen-separated uppercase hex, and are compared as exact strings,
 * so a hash file must hold that format with no extra whitespace. Hashes fetched from the web sit
 * in name + ".hash". The locally computed hash sits in name + ".hashForCheck".
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SelroVo.IO;
using SelroVo.Net;

namespace SelroVo.Helper
{
    public class HashCheck
    {
        public const string HashExtension = ".hash";
        public static bool LocalHashMatchesWebHash(string filenameForCheck, string webAddress)
        {
            // Addresses containing "data-server" always report no match, so the caller does not
            // skip the download.
            if (webAddress.Contains("data-server")) return false; //only for web

            var localHash = GetHashFileForCheck(filenameForCheck);

            var hashWebAddress = webAddress + HashExtension;

            // The local hash file is written once and reused afterwards, so it reflects the file
            // as it was at the first check.
            if (!File.Exists(localHash))
            {
                File.WriteAllText(localHash, GetMd5FromFile(filenameForCheck));
            }

            var downloadHash = filenameForCheck + HashExtension;
            // Any stale .hash file from an earlier run is deleted first, so the File.Exists check
            // below only finds a freshly downloaded one.
            Files.DeleteFile(downloadHash);
            DownloadFunctions.FileDownload(hashWebAddress, downloadHash, true, false, null, null);
            if (!File.Exists(downloadHash))
            {
                return false;
            }

            string downloadedHashChecksum = File.ReadAllText(downloadHash);
            string localhashChecksum = File.ReadAllText(localHash);

            Files.DeleteFile(downloadHash);
            if (localhashChecksum == downloadedHashChecksum)
            {
                return true; //no need to download
            }

            return false;
        }

        public static string GetHashFileForCheck(string filename)
        {
            return filename + @".hashForCheck";
        }

        internal static bool CheckHashForExistingFile(string filenameLocal)
        {
            string filenameLocalHash = filenameLocal + HashExtension;
            // Prefers a downloaded .hash file and falls back to the locally written .hashForCheck
            // file. With neither present, the result is false.
            if (!File.Exists(filenameLocalHash))
            {
                filenameLocalHash = GetHashFileForCheck(filenameLocal);
            }

            if (File.Exists(filenameLocalHash))
            {
                var localHash = GetMd5FromFile(filenameLocal);
                if (File.ReadAllText(filenameLocalHash) == localHash)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Returns 0 when the downloaded hash matches and -1 when it differs, deleting the hash
        /// file in that case. It returns returnWithoutHash when no hash could be downloaded, so the
        /// caller decides how a missing hash counts. On a match the .hash file stays beside the
        /// file.
        /// </summary>
        public static int CheckHashForExistingFile(string filenameLocal, string webAddress, int returnWithoutHash)
        {
            string hashWebAddress = webAddress + HashExtension;
            string filenameLocalHash = filenameLocal + HashExtension;
            Files.DeleteFile(filenameLocalHash);
            DownloadFunctions.FileDownload(hashWebAddress, filenameLocalHash, true, false, null, null);
            if (!File.Exists(filenameLocalHash))
            {
                return returnWithoutHash;
            }

            var localHash = GetMd5FromFile(filenameLocal);
            if (File.ReadAllText(filenameLocalHash) == localHash)
            {
                return 0; //no need to download update
            }

            Files.DeleteFile(filenameLocalHash);
            return -1; //failed hash check
        }

       
        public static string GetMd5FromFile(string filename)
        {
            string hashChecksum = null;
            
            if (!File.Exists(filename))
            {
               // Null is returned for a missing file or an IOException while reading, and any
               // string comparison against null fails.
               return null;
            }
            using (var md5 = MD5.Create())
            {
                try
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        // The result is text such as "0A-1B-…": 16 bytes as 47 characters.
                        hashChecksum = BitConverter.ToString(md5.ComputeHash(stream));
                    }
                }
                catch (System.IO.IOException ioEx)
                {
                    Logging.Default.Warning(ioEx + @" :" + filename);
                    return null;
                }
            }

            return hashChecksum;
        }

        public static bool CheckHashAfterDownload(string filename)
        {
            bool isValid = true;
            string filenameHash = filename + HashExtension;
            // Without a .hash file the download is accepted as valid.
            if (!File.Exists(filenameHash)) return isValid;
            // On a mismatch both the file and its hash are removed, so a later attempt starts from
            // scratch. On a match only the hash file is removed.
            if (File.ReadAllText(filenameHash) != GetMd5FromFile(filename))
            {
                Logging.Default.Info(@"MD5 Missmatch.");
                Files.DeleteFile(filename);
                Files.DeleteFile(filenameHash);
                isValid = false;
                return isValid;
            }
            Files.DeleteFile(filenameHash);

            return isValid;
        }
    }
}
