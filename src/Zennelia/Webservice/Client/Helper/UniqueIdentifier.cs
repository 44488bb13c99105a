/*
 * Builds and checks identifiers laid out as four five-character groups and a check digit, joined
 * by dashes. GetHash fills the first two groups from an MD5 hash of registry info plus the machine
 * name, the third from a hash of the customer number, and the fourth from characters of the
 * machine name's hash. ValidIdentifier needs no machine data: it recomputes the check digit and
 * compares the third group against a supplied customer number.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zennelia.Webservice.Client.Helper
{
    public class UniqueIdentifier
    {
        /// <summary>
        /// Holds the last value produced by GetValue or GetFakeValue; each call overwrites it.
        /// </summary>
        private static string _identifier = String.Empty;

        public static string GetValue()
        {
            _identifier = GetHash("ComputerInfo >> " + Zennelia.Webservice.Controller.Helper.Registry.GetUniqueIdentifierInfo() + "\nNAME >> " + Environment.MachineName, Environment.MachineName);
            return _identifier;
        }

        /// <summary>
        /// Differs from GetValue only in appending the modifier to the machine name before hashing,
        /// which changes just the fourth group and the check digit.
        /// </summary>
        public static string GetFakeValue(int modifier)
        {
            _identifier = GetHash("ComputerInfo >> " + Zennelia.Webservice.Controller.Helper.Registry.GetUniqueIdentifierInfo() + "\nNAME >> " + Environment.MachineName, Environment.MachineName + modifier.ToString());
            return _identifier;
        }

        private static int GetCheckDigit(string indentifier)
        {
            // add up ascii value of each character multiplied by its index
            int checkCode = 0;
            // Each character code is multiplied by its position, so the first character never
            // counts; "AB" gives 65*0 + 66*1 = 66.
            for (int i = 0; i < indentifier.Length; i++)
                checkCode = checkCode + (System.Convert.ToInt32(indentifier[i]) * i);

            return checkCode % 120;
        }

        private static bool ValidCustomerNumber(string indentifier, string customerNumber)
        {
            // Characters 12 to 16 are the third group: five characters, dash, five, dash, then
            // this group.
            var customerNumberCode = indentifier.Substring(12, 5);
            var subCustomerNumber = GetCustomerNumberHash(customerNumber);
            if (subCustomerNumber == customerNumberCode)
                return true;
            return false;
        }

        public static Validation ValidIdentifier(string indentifier, string customerNumber)
        {
            // This happens if entered Number has different structure
            Validation valid = Validation.NoMatch;

            // A non-numeric check digit makes Convert.ToInt32 throw FormatException, which is
            // caught so the result stays NoMatch.
            try
            {
                // This will find the checkdigit after the last '-'
                int enteredNumber = System.Convert.ToInt32(indentifier.Substring(indentifier.LastIndexOf('-') + 1, (indentifier.Length - (indentifier.LastIndexOf('-') + 1))));

                // Everything before the last '-'
                string checkString = indentifier.Substring(0, indentifier.Length - (indentifier.Length - indentifier.LastIndexOf('-')));

                // Dashes are removed because GetHash computed the check digit over the groups
                // without them.
                checkString = checkString.Replace("-", "");

                // This will calculate the identifiers checkdigit
                if (enteredNumber == GetCheckDigit(checkString))
                    valid = Validation.Match;
                // The customer number is tested only after the check digit matches, so
                // CustomerNoMatch means a well-formed identifier issued for another customer.
                if(valid == Validation.Match && !ValidCustomerNumber(indentifier, customerNumber))
                {
                    valid = Validation.CustomerNoMatch;
                }
            }
            catch (FormatException)
            {
            }
            return valid;
        }

        private static string GetCustomerNumberHash(string customerNumber)
        {
            string substringCustomerNumber;
            MD5CryptoServiceProvider CustomerNumberHash = new MD5CryptoServiceProvider();
            Byte[] customerNumberByte = Encoding.Default.GetBytes(customerNumber);
            string customerNumberMd5hash = BitConverter.ToString(CustomerNumberHash.ComputeHash(customerNumberByte)).Replace("-", "");

            // Hex characters 5, 11-12 and 22-23 of the 32-character MD5 string form the
            // five-character third group.
            substringCustomerNumber = customerNumberMd5hash.Substring(5, 1) +
                                customerNumberMd5hash.Substring(11, 2) +
                                customerNumberMd5hash.Substring(22, 2);
            return substringCustomerNumber;
        }

        private static string GetHash(string identifier, string machineName)
        {
            // Step 1, calculate MD5 hash from input
            MD5CryptoServiceProvider CompHash = new MD5CryptoServiceProvider();
            // Computer Info
            Byte[] inputBytes1 = Encoding.Default.GetBytes(identifier);
            byte[] hash1 = CompHash.ComputeHash(inputBytes1);
            // Environment.MachineName
            Byte[] inputBytes2 = Encoding.Default.GetBytes(machineName);
            byte[] hash2 = CompHash.ComputeHash(inputBytes2);

            // Step 2, convert byte array to hex string
            string md5hash1 = BitConverter.ToString(hash1).Replace("-", "");
            string md5hash2 = BitConverter.ToString(hash2).Replace("-", "");

            // Take some known digits from the md5hash2 and use it to create a key.
            string key = md5hash2[3].ToString() + md5hash2[8] + md5hash2[11] + md5hash2[17] + md5hash2[23];

            string tohash = String.Format("{0}-{1}-{2}-{3}",
                md5hash1.Substring(0, 3) + md5hash1.Substring(13, 2), // Computer Info
                md5hash1.Substring(8, 1) + md5hash1.Substring(15, 4), // Computer Info
                GetCustomerNumberHash(CustomerData.GetCustomerNumber().ToString()), // This numbers comes from a calculation from the Customer Number
                key); // This numbers comes from a calculation from MachineName

            // The check digit is appended in decimal, so the last group is one to three digits
            // long.
            return tohash + "-" + GetCheckDigit(tohash.Replace("-", "")).ToString();
        }
    }
}
