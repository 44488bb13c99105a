/*
 * Immutable record of one demo entry: the license key it belongs to and when its demo period
 * starts and expires.
 */
using System;

namespace Zennelia
{
    internal class DemoData
    {
        public DemoData(int licenseKey, DateTime demoStart, DateTime demoExpiry)
        {
            LicenseKey = licenseKey;
            DemoStart = demoStart;
            DemoExpiry = demoExpiry;
        }

        public int LicenseKey { get; }

        public DateTime DemoStart { get; }

        public DateTime DemoExpiry { get; }
    }
}
