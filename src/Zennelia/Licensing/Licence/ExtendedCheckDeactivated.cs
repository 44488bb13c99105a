/*
 * Answers every licence query with one shared verdict instead of checking individual keys: the
 * result is Invalid when the licence data's NewLicenseMethod is 0 and Valid otherwise, always
 * paired with empty web-licence details. The licence type is always None, no dongle is reported,
 * and release does nothing.
 */
using System;
using System.Collections.Generic;
using Zennelia.Licensing.Licence.Data;

namespace Zennelia.Licensing.Licence
{
    class ExtendedCheckDeactivated : ILicence
    {
        public LicenceVerifierData IsValid(Int32 prgKey)
        {
            // prgKey is ignored, and GetLicenseData(true) is re-read on each call; for example,
            // NewLicenseMethod 0 gives Invalid and 2 gives Valid.
            return new LicenceVerifierData(
                    Common.Tools.GetLicenseData(true).NewLicenseMethod == 0 ? LicenceVerifierResult.Invalid : LicenceVerifierResult.Valid,
                    new LicenceDataWebMultiLicence(Data.Detail.NoDetails, ""));
        }

        public Dictionary<Int32, LicenceVerifierData> IsValid(IEnumerable<Int32> prgKeys, IEnumerable<Int32> features)
        {
            Dictionary<Int32, LicenceVerifierData> results = new Dictionary<int, LicenceVerifierData>();
            // Program keys and feature numbers share one dictionary, so Add throws
            // ArgumentException on a repeated key or a feature equal to a program key.
            foreach (Int32 prgKey in prgKeys)
                results.Add(prgKey,  new LicenceVerifierData(
                    Common.Tools.GetLicenseData(true).NewLicenseMethod == 0 ? LicenceVerifierResult.Invalid : LicenceVerifierResult.Valid, new LicenceDataWebMultiLicence(Data.Detail.NoDetails, string.Empty)));
            foreach (Int32 feature in features)
                results.Add(feature,  new LicenceVerifierData(
                    Common.Tools.GetLicenseData(true).NewLicenseMethod == 0 ? LicenceVerifierResult.Invalid : LicenceVerifierResult.Valid, new LicenceDataWebMultiLicence(Data.Detail.NoDetails, string.Empty)));

            return results;
        }

        public ResultDetails GetResultDetails(Int32 prgKey, LicenceVerifierData resultData)
        {
            // The result and details from resultData pass through unchanged, next to two empty
            // strings and type None.
            return new ResultDetails("", "", resultData.Result, LicenceType.None, resultData.Details);
        }

        public LicenceType GetLicenceType()
        {
            return LicenceType.None;
        }

        /// <summary>
        /// Nothing is held per key, so there is nothing to release.
        /// </summary>
        public void LicenceRelease(Int32 prgKey)
        {
        }

        public bool IsDongleType()
        {
            return false;
        }
    }
}
