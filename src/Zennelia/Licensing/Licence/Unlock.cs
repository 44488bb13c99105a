/*
 * Grants a temporary licence while the unlock date in LicenceReaderWriter passes CheckUnlockDate.
 * IsValid formats the remaining time into message and tooltip fields that GetResultDetails
 * returns, so IsValid must run first on the same instance; the batch IsValid computes one result
 * for all keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.Properties;
using ILicenceData = Zennelia.Licensing.Licence.Data.ILicenceData;

namespace Zennelia.Licensing.Licence
{
    class Unlock : ILicence
    {
        /// <summary>
        /// These keep the text from the last successful IsValid when a later check fails, because
        /// the failing path does not reset them.
        /// </summary>
        private string _message;
        private string _tooltip;

        private readonly LicenceReaderWriter _licenceReaderWriter;

        public Unlock(LicenceReaderWriter licenceReaderWriter)
        {
            _licenceReaderWriter = licenceReaderWriter;
        }

        public LicenceVerifierData IsValid(int prgKey)
        {
            // CheckUnlockDate alone decides availability; the remaining time only shapes the text.
            if (_licenceReaderWriter.CheckUnlockDate())
            {
                DateTime endDate = _licenceReaderWriter.GetUnlockDate();
                // Days, hours and minutes come from separate spans, each measured at its own Now.
                var span = endDate.Subtract(DateTime.Now);

                double days = span.TotalDays;
                span = endDate.Subtract(DateTime.Now);

                double hours = span.TotalHours;
                span = endDate.Subtract(DateTime.Now);

                double minutes = span.TotalMinutes;

                // The largest unit with a value of at least one is shown, rounded to the nearest
                // integer: 1.4 days shows 1 with Resources.Days, 0.25 days is 6 hours, and 0.9
                // hours shows 54 minutes.
                if (days >= 1)
                {
                    _message = string.Format(Resources.GrantedTemporarilyByUnlockDate, Convert.ToInt32(days), Resources.Days);
                    _tooltip = string.Format(Resources.GrantedTemporarilyByUnlockDateTooltip, Convert.ToInt32(days), Resources.Days);
                }
                else if (hours >= 1)
                {
                    _message = string.Format(Resources.GrantedTemporarilyByUnlockDate, Convert.ToInt32(hours), Resources.Hours);
                    _tooltip = string.Format(Resources.GrantedTemporarilyByUnlockDateTooltip, Convert.ToInt32(hours), Resources.Hours);
                }
                else
                {
                    _message = string.Format(Resources.GrantedTemporarilyByUnlockDate, Convert.ToInt32(minutes), Resources.Minutes);
                    _tooltip = string.Format(Resources.GrantedTemporarilyByUnlockDateTooltip, Convert.ToInt32(minutes), Resources.Minutes);
                }
                
                return new LicenceVerifierData(LicenceVerifierResult.AvailableTemporarily, new LicenceDataMessage(_message));
            }
            return new LicenceVerifierData(LicenceVerifierResult.NotAvailable, new LicenceDataMessage(""));
        }

        public Dictionary<int, LicenceVerifierData> IsValid(IEnumerable<int> prgKeys, IEnumerable<int> features)
        {
            // Only the first program key is evaluated, or the first feature when there are no
            // keys; with both empty, First throws InvalidOperationException. IsValid ignores
            // prgKey, so this one result, shared by all keys, matches what any key would get.
            var resultList = new Dictionary<int, LicenceVerifierData>();
            //can be the one or the other. we check which one is empty anyway
            LicenceVerifierData result = IsValid(prgKeys.Any() ? prgKeys.First() : features.First());
            foreach (int prgKey in prgKeys)
            {
                if (resultList.ContainsKey(prgKey) == false)
                {
                    resultList.Add(prgKey, result);
                }
            }
            // Features equal to a program key keep that key's entry.
            foreach (int f in features)
            {
                if (resultList.ContainsKey(f) == false)
                {
                    resultList.Add(f, result);
                }
            }

            return resultList;
        }

        public ResultDetails GetResultDetails(int prgKey, LicenceVerifierData resultData)
        {
            return new ResultDetails(_message, _tooltip, resultData.Result, LicenceType.Dongle, resultData.Details);
        }

        public LicenceType GetLicenceType()
        {
            return LicenceType.Unlock;
        }

        public void LicenceRelease(int prgKey)
        {
            //nothing to release here...
        }

        public bool IsDongleType()
        {
            return false;
        }
    }
}
