using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;

namespace EZCrypto
{
    /// <summary>
    /// Opens data that was signed block by block with a private key: each block is raised to the
    /// public exponent and its PKCS#1 v1.5 type 1 padding (00 01 FF..FF 00) is stripped.
    /// </summary>
    public class RSAEncryption
    {
        public string PublicKeyXML;

        public byte[] PublicDecryption(byte[] data)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(PublicKeyXML);
            RSAParameters key = rsa.ExportParameters(false);

            int blockSize = key.Modulus.Length;
            BigInteger modulus = ToBigInteger(key.Modulus);
            BigInteger exponent = ToBigInteger(key.Exponent);

            MemoryStream ms = new MemoryStream();
            for (int offset = 0; offset < data.Length; offset += blockSize)
            {
                byte[] block = new byte[Math.Min(blockSize, data.Length - offset)];
                Buffer.BlockCopy(data, offset, block, 0, block.Length);

                // ToByteArray is little-endian and may carry a trailing sign byte; the result is
                // turned big-endian and left-padded to the modulus length.
                byte[] little = BigInteger.ModPow(ToBigInteger(block), exponent, modulus).ToByteArray();
                byte[] plain = new byte[blockSize];
                for (int i = 0; i < little.Length && i < blockSize; i++)
                {
                    plain[blockSize - 1 - i] = little[i];
                }

                int pos = 2;
                while (pos < blockSize && plain[pos] == 0xFF)
                {
                    pos++;
                }
                if (plain[0] != 0 || plain[1] != 1 || pos < 10 || pos >= blockSize || plain[pos] != 0)
                {
                    throw new CryptographicException("Bad PKCS#1 type 1 padding");
                }
                ms.Write(plain, pos + 1, blockSize - pos - 1);
            }
            return ms.ToArray();
        }

        private static BigInteger ToBigInteger(byte[] bigEndian)
        {
            // Reversed to little-endian, with a zero byte appended so the value stays positive.
            byte[] little = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++)
            {
                little[i] = bigEndian[bigEndian.Length - 1 - i];
            }
            return new BigInteger(little);
        }
    }
}
