/*
 * Encrypts and decrypts JSON strings with AES, using the runtime's default CBC mode and PKCS7
 * padding. The key must decode from base64 to a valid AES key length of 16, 24 or 32 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ToolkitUtilities.Encryption
{
    /// <summary>
    /// AES encryption of the JSON messages exchanged with the formulas add-in: the key is base64,
    /// an encrypted message is base64 of the random IV followed by the cipher text.
    /// </summary>
    public static class EncryptionUtils
    {
        public static string EncryptJson(string key, string json)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                // A new IV per call means equal messages encrypt differently. For example, 40
                // bytes of JSON pad to 48 bytes of cipher text; adding the 16-byte IV gives 64
                // bytes, or 88 base64 characters.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(json);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var message = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, message, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, message, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(message);
                }
            }
        }

        public static object DecryptJson(string key, string encryptedMessage)
        {
            var message = Convert.FromBase64String(encryptedMessage);
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                // AES has a 128-bit block, so the first 16 bytes are read as the IV.
                var iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(message, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(message, iv.Length, message.Length - iv.Length);
                    // Returns a parsed JToken, typed as object.
                    return JToken.Parse(Encoding.UTF8.GetString(plain));
                }
            }
        }
    }
}
