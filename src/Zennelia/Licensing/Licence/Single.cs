/*
 * Checks single licences locally: a program is licensed when an entry in the licence data's
 * SingleLicensedPrograms lists this machine's unique identifier and includes the requested key. No
 * service is contacted, and releasing a licence does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennelia.Licensing.Common;
using Zennelia.Licensing.Helper;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.Properties;
using Zennelia.Security;

namespace Zennelia.Licensing.Licence
{
    internal class Single : ILicence
    {
        /// <summary>
        /// Starts from NotAvailable with empty licence data and returns Available, carrying the
        /// matched identifier, at the first matching entry. GetLicenseData(true) is called on every
        /// check.
        /// </summary>
        public LicenceVerifierData IsValid(int prgKey)
        {
            LicenceVerifierData resultData = new LicenceVerifierData(
                LicenceVerifierResult.NotAvailable,
                new LicenceDataSingleLicence());

            List<LicenceProgramListItem> items = Zennelia.Licensing.Common.Tools.GetLicenseData(true).SingleLicensedPrograms;
            string hashIdentifier = UniqueIdentifier.GetValue();

            foreach (LicenceProgramListItem item in items)
            {
                if (item.Identfiers.Any(i => i == hashIdentifier))
                {
                    // For the Fcc key, an entry that matches this machine is enough if it lists
                    // any program at all.
                    if (prgKey == (int)Programs.Fcc && item.Programs.Any())
                    {
                        return new LicenceVerifierData(
                            LicenceVerifierResult.Available,
                            new LicenceDataSingleLicence(hashIdentifier));
                    }

                    // Any other key must appear among the programs of the matching entry.
                    if (item.Programs.FirstOrDefault(c => c.PrgKey == prgKey) != null)
                    {
                        return new LicenceVerifierData(
                            LicenceVerifierResult.Available,
                            new LicenceDataSingleLicence(hashIdentifier));
                    }
                }
            }
            return resultData;
        }

        /// <summary>
        /// Checks program keys, then features, through the single-key IsValid; a key seen again
        /// keeps its first result, so the dictionary holds each key once.
        /// </summary>
        public Dictionary<int, LicenceVerifierData> IsValid(IEnumerable<int> prgKeys, IEnumerable<int> features)
        {
            Dictionary<int, LicenceVerifierData> results = new Dictionary<int, LicenceVerifierData>();

            foreach (int prgKey in prgKeys)
            {
                if (!results.ContainsKey(prgKey))
                {
                    results.Add(prgKey, IsValid(prgKey));
                }
            }

            foreach (int feature in features)
            {
                if (!results.ContainsKey(feature))
                    results.Add(feature, IsValid(feature));
            }
            return results;
        }

        /// <summary>
        /// Message and tooltip are always the not-available texts, with the Fcc key using its own
        /// wording; Result and Details pass through unchanged from the input.
        /// </summary>
        public ResultDetails GetResultDetails(int prgKey, LicenceVerifierData resultData)
        {
            string prgName = Zennelia.Licensing.Helper.Tools.GetProgramNameByProgramKey(prgKey);
            string message = prgKey == (int)Programs.Fcc ?
                Resources.LicenceNotAvailableSingleFcc :
                string.Format(Resources.LicenceNotAvailableSingle, prgName);

            string tooltip = prgKey == (int)Programs.Fcc ?
                Resources.LicenceNotAvailableSingleTooltipFcc :
                string.Format(Resources.LicenceNotAvailableSingleTooltip, prgName);

            return new ResultDetails(
                    message,
                    tooltip,
                    resultData.Result,
                    LicenceType.SingleLicence,
                    resultData.Details);
        }

        public LicenceType GetLicenceType()
        {
            return LicenceType.SingleLicence;
        }

        public void LicenceRelease(int prgKey)
        {
        }

        public bool IsDongleType()
        {
            return false;
        }
    }
}
