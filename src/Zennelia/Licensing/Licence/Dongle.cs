/*
 * Checks whether a connected USB dongle licenses a program. IsValid reads the dongle licence list
 * from the common licence data and probes every identifier of every entry through
 * ProgramIsLicensened, which walks the connected devices and compares their hash identifiers. A
 * found-device flag carried in the result lets GetResultDetails choose between a no-dongle text
 * and a wrong-dongle text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.Helper;
using Zennelia.Licensing.Properties;
using Zennelia.Security;
using ILicenceData = Zennelia.Licensing.Licence.Data.ILicenceData;

namespace Zennelia.Licensing.Licence
{
    class Dongle : ILicence
    {
        public LicenceVerifierData IsValid(int prgKey)
        {
            // Returned unchanged when the licence list is empty.
            LicenceVerifierData ret = new LicenceVerifierData(LicenceVerifierResult.NotAvailable, new LicenceDataDongleLicence());
            List<LicenceProgramListItem> data = Zennelia.Licensing.Common.Tools.GetLicenseData(true).DongleLicensedPrograms;
            foreach (LicenceProgramListItem programListItem in data)
            {
              foreach(string identifier in programListItem.Identfiers)
              {
                // All identifiers of all entries are passed flattened, so the found-device flag
                // covers any licensed dongle and not only this identifier; the flattened list is
                // rebuilt for every identifier.
                ret = ProgramIsLicensened(prgKey, identifier, data.SelectMany(c => c.Identfiers).ToList(), programListItem.Programs);
                // Stops at the first Available; otherwise the last probe's result is returned, so
                // its found-device flag comes from the final identifier checked.
                if (ret.Result == LicenceVerifierResult.Available)
                {
                  return ret;
                }
              }
            }
            return ret;
        }

        public Dictionary<int, LicenceVerifierData> IsValid(IEnumerable<int> prgKeys, IEnumerable<int> features)
        {
            var resultList = new Dictionary<int, LicenceVerifierData>();
            // Each distinct key gets its own device scan; repeated keys, and features equal to a
            // program key, are skipped.
            foreach (int prgKey in prgKeys)
            {
                if (resultList.ContainsKey(prgKey) == false)
                {
                    resultList.Add(prgKey, IsValid(prgKey));
                }
            }
            foreach (int f in features)
            {
                if (resultList.ContainsKey(f) == false)
                {
                    resultList.Add(f, IsValid(f));
                }
            }

            return resultList;
        }

        public ResultDetails GetResultDetails(int prgKey, LicenceVerifierData resultData)
        {
            string prgName = Tools.GetProgramNameByProgramKey(prgKey);
            // DeviceFound false picks the not-available text; otherwise key 10176 picks the Fcc
            // variant and any other key the device-found variant. Both texts take the program
            // name.
            string msg = string.Format(
              resultData.DeviceFound == false ? Resources.LicenceDongleNotAvailable : prgKey == 10176 ? Resources.LicenceDongleNotAvailableDeviceFoundFcc : Resources.LicenceDongleNotAvailableDeviceFound,
              prgName);
            string tooltip = string.Format(resultData.DeviceFound == false ? Resources.LicenceDongleNotAvailableTooltip : prgKey == 10176 ? Resources.LicenceDongleNotAvailableDeviceFoundTooltipFcc : Resources.LicenceDongleNotAvailableDeviceFoundTooltip, prgName);
           
            return new ResultDetails(msg, tooltip, resultData.Result, LicenceType.Dongle, resultData.Details);
        }

        public LicenceType GetLicenceType()
        {
            return LicenceType.Dongle;
        }

        public void LicenceRelease(int prgKey)
        {

        }

        public bool IsDongleType()
        {
            return true;
        }

        private LicenceVerifierData ProgramIsLicensened(int prgKey, string identifier, List<string> availableIdentifiers, List<LicenceProgramItem> programs)
        {
            // Becomes true once any connected device's hash is among all known identifiers, even
            // when it matches neither this identifier nor this program.
            bool otherDeviceFound = false;
            try
            {
                foreach (KeyValuePair<char, Helper.USB.USBDevice> device in Zennelia.Licensing.Licence.Helper.USB.GetConnectedDevices())
                {
                    string hash = device.Value.HashIdentifier;
                    if (availableIdentifiers.Contains(hash))
                    {
                        otherDeviceFound = true;
                    }

                    // When Helper.Dongle.DebugSerial is set, it replaces each device's hash for
                    // the identifier comparison below, but not for the found-device check above.
                    if (string.IsNullOrEmpty(Helper.Dongle.DebugSerial) == false)
                    {
                        hash = Helper.Dongle.DebugSerial;
                    }

                    // A matching device whose entry lacks prgKey lets the loop go on to the next
                    // device.
                    if (identifier == hash)
                    {
                        LicenceProgramItem prg = programs.FirstOrDefault(c => c.PrgKey == prgKey);
                        // For key 10176 any entry in the program list is enough; other keys need
                        // their own entry.
                        if (prgKey == 10176 && programs.Any())
                        {
                            return new LicenceVerifierData(LicenceVerifierResult.Available, new LicenceDataDongleLicence(hash, device.Key), otherDeviceFound);
                        }
                        if (prg != null)
                        {
                            return new LicenceVerifierData(LicenceVerifierResult.Available,
                              new LicenceDataDongleLicence(hash, device.Key), otherDeviceFound);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //no actual relevance because other licence methods can still be asked
            }
            //Either we have no dongle or the right dongle is not connected
            return new LicenceVerifierData(LicenceVerifierResult.NotAvailable, new LicenceDataDongleLicence(), otherDeviceFound);
        }
    }
}
