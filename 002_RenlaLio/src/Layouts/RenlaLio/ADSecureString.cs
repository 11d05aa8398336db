/*
 * Encrypts and decrypts strings with AES, using one fixed key and IV that are stored as Base64
 * constants. Encrypt turns UTF-8 text into Base64 ciphertext, and Decrypt reverses it. Because
 * both methods build the cipher from the same key and IV, only output from Encrypt is valid input
 * to Decrypt.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public static class ADSecureString
    {
        private const string Encrypt_DES = "DES_KEY_PLACEHOLDER";
        private const string Encrypt_IV = "hbQJ/I4RUz0AnXz1PtxRkw==";
        private const string Encrypt_KEY = "98UOU3kyrdNAqVX7yTl/4QVP5Dy6rjUjoPfUVevEsib=";

        /// <summary>
        /// Decodes the Base64 text, streams it through an AES decryptor and decodes the resulting
        /// bytes as UTF-8. Input that is not valid Base64 makes Convert.FromBase64String throw.
        /// </summary>
        public static string Decrypt(string text)
        {
            using (AesCryptoServiceProvider aesCryptoProvider = new AesCryptoServiceProvider())
            {
                byte[] key = Convert.FromBase64String(Encrypt_KEY);
                byte[] iv = Convert.FromBase64String(Encrypt_IV);
                byte[] toDecrypt = Convert.FromBase64String(text);
                using (MemoryStream ms = new MemoryStream(toDecrypt))
                {
                    using (CryptoStream cs = new CryptoStream(ms, aesCryptoProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                    {
                        // The buffer is as long as the ciphertext, because padded AES plaintext is
                        // never longer than its ciphertext.
                        byte[] decryptedBytes = new byte[toDecrypt.Length];
                        int count = cs.Read(decryptedBytes, 0, decryptedBytes.Length);
                        // Only the count bytes that Read returned are decoded, so unused zero
                        // bytes at the end of the buffer are left out.
                        return Encoding.UTF8.GetString(decryptedBytes, 0, count);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the UTF-8 bytes through an AES encryptor into a memory stream and returns that
        /// stream's contents as Base64.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (AesCryptoServiceProvider aesCryptoProvider = new AesCryptoServiceProvider())
            {
                byte[] key = Convert.FromBase64String(Encrypt_KEY);
                byte[] iv = Convert.FromBase64String(Encrypt_IV);
                byte[] toEncrypt = Encoding.UTF8.GetBytes(text);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aesCryptoProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                    {
                        cs.Write(toEncrypt, 0, toEncrypt.Length);
                        // Writes the final padded block before the stream is read. Without it, the
                        // last block would be missing from ms.
                        cs.FlushFinalBlock();
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }
    }
}
