/*
 * Writes the key of every licence in the system licence file into a text file in the installed
 * release folder, one key per line, and replaces any earlier copy of that file. It reports the
 * outcome as 0 (done), 1 (release folder missing) or -1 (any exception while reading the licences
 * or writing).
 */
using System.IO;


namespace SelroVo.Installation
{
    public static class Bautext
    {
        private const string _FileName_BauText4Zennelia = "Bautext4Zennelia.TXT";

        /// <summary>
        /// Schreibt die Bautext-Freischaltung in eine Datei in dem Installations-Verzeichnis der Release
        /// </summary>
        /// <returns>
        /// 0 = Alles OK
        /// 1 = Der Release-Ordner ist nicht vorhanden (eigentlich ausgeschlossen)
        ///-1 = Datei-Schreibfehler (sollte eigentlich auch ausgeschlossen sein)
        /// </returns>
        public static int WriteLicenceFileToProgramDir()
        {
            var releasedir = IO.Directories.GetInstalledReleaseFolder();

            // When the release folder is missing, the method returns 1 before any file is deleted
            // or created.
            if (!System.IO.Directory.Exists(releasedir))
            {
                return (1);
            }

            var filename = System.IO.Path.Combine(releasedir, _FileName_BauText4Zennelia);

            // Removing the old file first means the result holds only the keys read in this run.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            // The writer is opened before the licence data is read, so if decrypting or reading
            // fails, the catch returns -1 and the file the writer created is left in place.
            try
            {
                using (var sw = new StreamWriter(filename))
                {
                    var systemLicense = LicenseFunctions.SystemLicenseFilename();
                    var data = new Zennelia.Security.LicenseData();
                    data.ReadFromCrypted(systemLicense);
                    var licenseItems = data.GetLicenses();

                    // Only the Key of each licence item is written, as its ToString text, so an
                    // empty licence list yields an empty file.
                    for (int i = 0; i < licenseItems.Length; i++)
                    {
                        var c = licenseItems[i];
                        sw.WriteLine(c.Key.ToString());
                    }
                    
                }
            }
            catch
            {
                return (-1);
            }

            return (0);
        }
    }
}
