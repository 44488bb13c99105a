/*
 * Converts demo entries to and from the comma-separated text line kept in demo storage.
 */
using System;

namespace Zennelia
{
    internal class DemoLineFormatter
    {
        public static string Format(DemoData data)
        {
            return $"{data.LicenseKey},{data.DemoStart.ToBinary()},{data.DemoExpiry.ToBinary()}";
        }

        public static bool TryParseLicenseKey(string demoLine, out int key)
        {
            var parts = demoLine.Split(',');
            key = 0;
            // A line with fewer than three fields, or a non-numeric first field, gives false.
            return parts.Length >= 3 && int.TryParse(parts[0], out key);
        }
    }
}
