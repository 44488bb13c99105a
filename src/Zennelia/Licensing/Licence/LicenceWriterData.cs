/*
 * Holds dongle and single licences as lists of pairs of a string and program keys, created empty
 * so callers can add entries straight away.
 */
using System.Collections.Generic;

namespace Zennelia.Licensing.Licence
{
  internal class LicenceWriterData
  {
    internal LicenceWriterData()
    {
      DongleLicences = new List<KeyValuePair<string, List<int>>>();
      SingleLicences = new List<KeyValuePair<string, List<int>>>();
    }

    internal List<KeyValuePair<string, List<int>>> DongleLicences { get; set; }
    internal List<KeyValuePair<string, List<int>>> SingleLicences { get; set; }
  }
}
