/*
 * Builds and shows the licensing dialogs. Each dialog is fed a list of label/program-name pairs,
 * built from connected USB drives and licence data. ShowDongleInformation reads the licence file
 * stored on each connected stick. ShowLicenceInformation and its two helpers instead use the
 * shared Security.LicenseData.Instance. In every list, program keys that
 * Common.Tools.GetProgramByProgramKey cannot resolve are silently dropped.
 */
using Zennelia.Licensing.Dialogs;
using Zennelia.Licensing.Licence.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Zennelia.Licensing
{
    public static class Views
    {
        public static void ShowLocalLicencesOverview(Form owner)
        {
            var dialog = new LocalLicencesOverview();

            // Without an owner there is no parent form to center on, so the dialog is centered on
            // the screen instead.
            if (owner == null)
            {
                dialog.StartPosition = FormStartPosition.CenterScreen;
            }

            dialog.ShowDialog(owner);
        }

        public static void ShowDongleInformation(Form owner)
        {
            // Devices are keyed by drive letter; each value carries the stick's HashIdentifier.
            var devices = USB.GetConnectedDevices();

            var keyValuePairs = new List<KeyValuePair<string, List<string>>>();
            foreach (var item in devices)
            {
                var programStrings = new List<string>();

                var character = item.Key;
                var key = character.ToString();

                var volumeInfoByDrive = Helper.Common.GetVolumeInfoByDrive(key);

                string identifier;

                // A drive with volume name "Backup" on E gives "Backup (E:) <hash>"; with no
                // volume name the label is just "(E:) <hash>".
                if (!String.IsNullOrEmpty(volumeInfoByDrive))
                {
                    identifier = $"{volumeInfoByDrive} ({key}:) {item.Value.HashIdentifier}";
                }
                else
                {
                    identifier = $"({key}:) {item.Value.HashIdentifier}";
                }

                // Only the drive root is searched, for this exact file name.
                string[] files = Directory.GetFiles($"{key}:\\", $"ZENNELIA_Licensing.ccr");

                // A drive without the licence file is left out of the dialog entirely, not listed
                // with an empty program list.
                if (files.Any())
                {
                    var licenseData = new Security.LicenseData();
                    // Licence data is read from this stick's own file, not from the shared
                    // instance used by ShowLicenceInformation.
                    licenseData.ReadFromCrypted(files.First());

                    // Keeps only dongle entries whose identifiers include this stick's hash, then
                    // flattens all their programs into one key list.
                    var programKeys = licenseData.DongleLicensedPrograms.Where(c => c.Identfiers.Contains(item.Value.HashIdentifier)).SelectMany(c => c.Programs.Select(d => d.PrgKey)).ToList();

                    foreach (var programKey in programKeys)
                    {
                        if (Common.Tools.GetProgramByProgramKey(programKey, out var program))
                        {
                            programStrings.Add(program.Name);
                        }
                    }

                    keyValuePairs.Add(new KeyValuePair<string, List<string>>(identifier, programStrings));
                }


            }
            var dialog = new DongleInformation(keyValuePairs);

            if (owner == null)
            {
                dialog.StartPosition = FormStartPosition.CenterScreen;
            }

            dialog.ShowDialog(owner);
        }

        public static bool HasDonglesOrSingleLicences()
        {
            var licenseData = Zennelia.Security.LicenseData.Instance;

            // True if the shared licence data holds at least one dongle entry or at least one
            // single-licence entry.
            return licenseData.DongleLicensedPrograms.Any() || licenseData.SingleLicensedPrograms.Any();
        }

        public static void ShowLicenceInformation()
        {
            var items = USB.GetConnectedDevices();
            var licenseData = Zennelia.Security.LicenseData.Instance;

            var dongles = GetDongles(licenseData, items);
            var singleLicences = GetSingleLicences(licenseData);


            // This dialog is always screen-centered and opened without an owner.
            var dialog = new DongleSingleLicenceInformation(dongles, singleLicences)
            {
                StartPosition = FormStartPosition.CenterScreen
            };

            dialog.ShowDialog();
        }

        private static List<KeyValuePair<string, List<string>>> GetSingleLicences(Security.LicenseData licenseData)
        {
            var keyValuePairs = new List<KeyValuePair<string, List<string>>>();

            foreach (var licenceProgramListItem in licenseData.SingleLicensedPrograms)
            {
                var programStrings = new List<string>();

                var keys = licenceProgramListItem.Programs.Select(d => d.PrgKey).ToList();

                // Each entry is expected to have at least one identifier, because First is taken
                // as its label.
                var identifier = licenceProgramListItem.Identfiers.First();

                // When the entry belongs to the current machine, its raw identifier is replaced by
                // the localized "my workplace" text.
                if (Common.Tools.GetUniqueIdentifier().Equals(identifier))
                {
                    identifier = Properties.Resources.MyWorkplace;
                }

                foreach (var programKey in keys)
                {
                    if (Common.Tools.GetProgramByProgramKey(programKey, out var program))
                    {
                        programStrings.Add(program.Name);
                    }
                }


                keyValuePairs.Add(new KeyValuePair<string, List<string>>(identifier, programStrings));
            }

            return keyValuePairs;
        }

        private static List<KeyValuePair<string, List<string>>> GetDongles(Security.LicenseData licenseData, Dictionary<char, USB.USBDevice> items)
        {
            var keyValuePairs = new List<KeyValuePair<string, List<string>>>();
            
            foreach (var dongle in licenseData.DongleLicensedPrograms)
            {
                var programStrings = new List<string>();

                var keys = dongle.Programs.Select(d => d.PrgKey).ToList();

                // FirstOrDefault on the dictionary yields a default pair with a null Value when no
                // connected stick matches, which is what the following check relies on.
                var device = items.FirstOrDefault(c => dongle.Identfiers.Contains(c.Value.HashIdentifier));

                string identifier;

                // A matching stick that is plugged in gets the same drive-based label as in
                // ShowDongleInformation.
                if (device.Value != null)
                {
                    var character = device.Key;
                    var key = character.ToString();

                    var volumeInfoByDrive = Helper.Common.GetVolumeInfoByDrive(key);

                    if (!String.IsNullOrEmpty(volumeInfoByDrive))
                    {
                        identifier = $"{volumeInfoByDrive} ({key}:) {device.Value.HashIdentifier}";
                    }
                    else
                    {
                        identifier = $"({key}:) {device.Value.HashIdentifier}";
                    }
                }
                else
                {
                    // A dongle that is not plugged in is still listed, labeled with its first
                    // stored identifier.
                    identifier = dongle.Identfiers.First();
                }

                foreach (var programKey in keys)
                {
                    if (Common.Tools.GetProgramByProgramKey(programKey, out var program))
                    {
                        programStrings.Add(program.Name);
                    }
                }


                keyValuePairs.Add(new KeyValuePair<string, List<string>>(identifier, programStrings));
            }

            return keyValuePairs;
        }
    }
}
