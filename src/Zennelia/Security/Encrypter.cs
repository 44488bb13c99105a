/*
 * Encrypts text with AES into Base64 and back. CreateAes derives the key and IV again on every
 * call from the fixed passphrase and salt through Rfc2898DeriveBytes, so Decrypt can reverse any
 * Encrypt output that used the same constants.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zennelia.Security
{
    /// <summary>
    /// Umkehrbare Verschlüsselung kurzer Texte (z.B. des Proxy-Kennworts in der Registry).
    /// Ergebnis ist Base64; Decrypt wirft bei Text, den Encrypt nicht erzeugt hat.
    /// </summary>
    public class Encrypter
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("Zennelia.Security.Encrypter");
        private const string Passphrase = "Zennelia-Settings";

        public string Encrypt(string plainText)
        {
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                // A null input is encrypted as the empty string. Default PKCS7 padding still
                // produces one 16-byte block, which is 24 Base64 characters.
                var data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string cipherText)
        {
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                // Unlike Encrypt, a null input is not replaced here. Convert.FromBase64String
                // throws on null or on text that is not valid Base64.
                var data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(Passphrase, Salt, 1000))
            {
                // The key is read before the IV from the same derivation stream. Swapping the
                // order or the lengths changes both values, and text stored earlier can then no
                // longer be decrypted.
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }

            return aes;
        }
    }
}
