using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml;

namespace Jaldevex.PasswordResetPL
{
    /// <summary>
    /// Undoes, with the public key only, what was encrypted with the matching private key: raw RSA
    /// with the public exponent on each block the size of the modulus, then the PKCS#1 type-1
    /// padding removed. Data not made with that private key fails the padding check and throws.
    /// </summary>
    public class RSAEncryption
    {
        private BigInteger _modulus;
        private BigInteger _exponent;
        private int _blockSize;

        /// <summary>
        /// Reads Modulus and Exponent (Base64, big-endian) from an RSAKeyValue XML document.
        /// </summary>
        public void LoadPublicFromXml(string publicKeyXml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(publicKeyXml);
            byte[] modulus = Convert.FromBase64String(document.DocumentElement["Modulus"].InnerText);
            _modulus = FromBigEndian(modulus);
            _exponent = FromBigEndian(Convert.FromBase64String(document.DocumentElement["Exponent"].InnerText));
            // A block is as long as the modulus without leading zero bytes.
            _blockSize = modulus.Length;
            for (int i = 0; i < modulus.Length && modulus[i] == 0; i++)
            {
                _blockSize--;
            }
        }

        public byte[] PublicDecryption(byte[] data)
        {
            if (_blockSize == 0 || data.Length == 0 || data.Length % _blockSize != 0)
            {
                throw new CryptographicException("The data is not a whole number of key-sized blocks.");
            }
            using (MemoryStream result = new MemoryStream())
            {
                byte[] block = new byte[_blockSize];
                for (int offset = 0; offset < data.Length; offset += _blockSize)
                {
                    Array.Copy(data, offset, block, 0, _blockSize);
                    BigInteger value = FromBigEndian(block);
                    if (value >= _modulus)
                    {
                        throw new CryptographicException("The block is out of the key's range.");
                    }
                    byte[] padded = ToBigEndian(BigInteger.ModPow(value, _exponent, _modulus), _blockSize);

                    // 00 01 FF..FF (at least eight) 00 data
                    int index = 2;
                    while (index < padded.Length && padded[index] == 0xFF)
                    {
                        index++;
                    }
                    if (padded[0] != 0x00 || padded[1] != 0x01 || index < 10 || index == padded.Length || padded[index] != 0x00)
                    {
                        throw new CryptographicException("The block's padding is not PKCS#1 type 1.");
                    }
                    result.Write(padded, index + 1, padded.Length - index - 1);
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// BigInteger reads little-endian two's complement, so the bytes are reversed and a zero
        /// byte is appended to keep the number positive.
        /// </summary>
        private static BigInteger FromBigEndian(byte[] bytes)
        {
            byte[] little = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++)
            {
                little[i] = bytes[bytes.Length - 1 - i];
            }
            return new BigInteger(little);
        }

        private static byte[] ToBigEndian(BigInteger value, int length)
        {
            byte[] little = value.ToByteArray();
            byte[] big = new byte[length];
            for (int i = 0; i < little.Length && i < length; i++)
            {
                big[length - 1 - i] = little[i];
            }
            return big;
        }
    }
}
