/*
 * Passes the customer number and name through from the controller-side helper and converts a
 * licence count to and from an uppercase hex string.
 */
using System;

namespace Zennelia.Webservice.Client.Helper
{
    public class CustomerData
    {
        private const int FirstModifier = 6;
        private const int SecondModifier = 3;

        public static int GetCustomerNumber() {
            return Zennelia.Webservice.Controller.Helper.CustomerData.GetCustomerNumber();
        }

        public static string GetCustomerName()
        {
            return Zennelia.Webservice.Controller.Helper.CustomerData.GetCustomerName();
        }

        public static string EncodeCount(int licenceCount)
        {
            // Example: 10 gives (10 + 6) * 3 = 48, hex "30"; DecodeCount parses 0x30 = 48 and
            // computes 48 / 3 - 6 = 10.
            return ((licenceCount + FirstModifier) * SecondModifier).ToString("X");
        }

        public static int DecodeCount(string licenceCount)
        {
            return (Int32.Parse(licenceCount, System.Globalization.NumberStyles.HexNumber) / SecondModifier) - FirstModifier;
        }
    }
}
