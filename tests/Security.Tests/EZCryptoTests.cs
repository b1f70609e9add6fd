/*
 * xUnit tests for the EZCrypto helpers: digests of "abc", file and string hashes agreeing,
 * Rijndael and gzip round trips, RSA signing, chunked encryption and key files, public-key opening
 * of hand-made private-key blocks, and the length-then-copy buffer protocol of COM_CryptoAPI. File
 * tests work in a fresh TempDir. Native and Read from TestHelpers move strings in and out of
 * unmanaged memory.
 */
using System;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using EZCrypto;
using Utilities;
using Xunit;
using static Security.Tests.TestHelpers;

namespace Security.Tests
{
    public class EZCryptoTests
    {
        [Fact]
        public void HashesOfStringAndFileMatchKnownVectors()
        {
            string file = Path.Combine(TempDir(), "abc.txt");
            File.WriteAllText(file, "abc");

            // Each digest is the well-known value for the three bytes "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", EZCryptoAPI.HashToHexString(EZCryptoAPI.MD5Hash("abc")));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", EZCryptoAPI.HashToHexString(EZCryptoAPI.SHA1Hash("abc")));
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", EZCryptoAPI.HashToHexString(EZCryptoAPI.SHA256Hash("abc")));
            Assert.StartsWith("ddaf35a193617abacc417349ae20413112e6fa4e", EZCryptoAPI.HashToHexString(EZCryptoAPI.SHA512Hash("abc")));

            // The file holds the same three bytes, so each file hash must equal the matching
            // string hash.
            Assert.Equal(EZCryptoAPI.MD5Hash("abc"), EZCryptoAPI.MD5FileHash(file));
            Assert.Equal(EZCryptoAPI.SHA1Hash("abc"), EZCryptoAPI.SHA1FileHash(file));
            Assert.Equal(EZCryptoAPI.SHA256Hash("abc"), EZCryptoAPI.SHA256FileHash(file));
            Assert.Equal(EZCryptoAPI.SHA512Hash("abc"), EZCryptoAPI.SHA512FileHash(file));

            // RFC 2202 test case 2
            Assert.Equal("effcdf6ae5eb2fa2d27416d5f184df9c259a7c79", EZCryptoAPI.HashToHexString(EZCryptoAPI.SHA1HMAC("what do ya want for nothing?", "Jefe")));
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", EZCryptoAPI.HashToHexString(EZCryptoAPI.MD5HMAC("what do ya want for nothing?", "Jefe")));
            // A null hash gives an empty string rather than an exception.
            Assert.Equal("", EZCryptoAPI.HashToHexString(null));
        }

        [Fact]
        public void RijndaelRoundTripsBytesFilesAndStreams()
        {
            RijndaelCrypto r = new RijndaelCrypto();
            byte[] data = Encoding.UTF8.GetBytes("secret data that spans more than one block");
            byte[] cipher = r.Encrypt(data, EZCryptoAPI.StringToByte("pw"));
            Assert.NotEqual(data, cipher);
            Assert.Equal(data, r.Decrypt(cipher, EZCryptoAPI.StringToByte("pw")));
            // A wrong password makes Decrypt return null rather than throw.
            Assert.Null(r.Decrypt(cipher, EZCryptoAPI.StringToByte("wrong")));

            string dir = TempDir();
            string plain = Path.Combine(dir, "plain"), enc = Path.Combine(dir, "enc"), dec = Path.Combine(dir, "dec");
            File.WriteAllBytes(plain, data);
            Assert.True(r.EncryptFile(plain, enc, "pw"));
            Assert.True(r.DecryptFile(enc, dec, "pw"));
            Assert.Equal(data, File.ReadAllBytes(dec));

            // A wrong password leaves no partial output and no file open: enc is written again below.
            Assert.False(r.DecryptFile(enc, dec, "wrong"));
            // A successful decrypt has already written dec, so this shows that the failed decrypt
            // deleted it.
            Assert.False(File.Exists(dec));
            Assert.True(r.EncryptMemoryStreamToFile(new MemoryStream(data), enc, "pw"));
            Assert.Equal(data, RijndaelCrypto.DecryptFileToMemoryStream(enc, "pw").ToArray());
        }

        [Fact]
        public void GZipRoundTripsAndRefusesOtherData()
        {
            string dir = TempDir();
            string src = Path.Combine(dir, "src"), gz = Path.Combine(dir, "src.gz"), back = Path.Combine(dir, "back");
            // 5000 repeated bytes compress well, and the trailing "end" checks that the tail
            // survives the round trip.
            File.WriteAllText(src, new string('z', 5000) + "end");
            Assert.True(EZCryptoAPI.GZipCompressFile(src, gz));
            Assert.True(EZCryptoAPI.GZipDecompressFile(gz, back));
            Assert.Equal(File.ReadAllText(src), File.ReadAllText(back));

            MemoryStream ms = EZCryptoAPI.GZipCompressFileToMemory(src);
            Assert.True(EZCryptoAPI.GZipDecompressMemoryToFile(ms, back));
            Assert.Equal(File.ReadAllText(src), File.ReadAllText(back));

            // The input is not gzip data, so the file call returns false and the memory call
            // returns null. Neither throws.
            Assert.False(EZCryptoAPI.GZipDecompressFile(src, back));
            Assert.Null(EZCryptoAPI.GZipDecompressMemoryToMemory(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
        }

        [Fact]
        public void RSACryptoSignsEncryptsAndStoresKeys()
        {
            RSACrypto rsa = new RSACrypto();
            byte[] data = Encoding.UTF8.GetBytes(new string('x', 300));
            byte[] sig = rsa.SignData(data);
            Assert.True(rsa.VerifySignature(data, sig));
            // Flipping one bit of byte 5 must break verification of the old signature.
            data[5] ^= 1;
            Assert.False(rsa.VerifySignature(data, sig));

            byte[] cipher = rsa.Encrypt(data);
            // 300 bytes come out as three blocks of 128 bytes, so the input is split into three
            // chunks and each chunk is sealed into one modulus-sized block.
            Assert.Equal(3 * 128, cipher.Length);
            Assert.Equal(data, rsa.Decrypt(cipher));

            string dir = TempDir();
            Assert.True(rsa.StorePublicKey(Path.Combine(dir, "pub")));
            Assert.True(rsa.StorePrivateKey(Path.Combine(dir, "priv")));
            RSACrypto other = new RSACrypto();
            Assert.True(other.LoadPublicKey(Path.Combine(dir, "pub")));
            Assert.True(other.LoadPrivateKey(Path.Combine(dir, "priv")));
            // Both keys were loaded from files, so the public key XML must match and the copy must
            // decrypt the first object's cipher.
            Assert.Equal(rsa.PublicKeyXML, other.PublicKeyXML);
            Assert.Equal(data, other.Decrypt(cipher));
            // A missing key file gives false rather than an exception.
            Assert.False(other.LoadPublicKey(Path.Combine(dir, "missing")));
        }

        /// <summary>
        /// This is the same conversion as RSAEncryption.ToBigInteger. The bytes are reversed, and
        /// an extra zero byte keeps the value positive: {0x80} becomes {0x80, 0x00}, which is 128
        /// and not -128.
        /// </summary>
        static BigInteger Big(byte[] bigEndian)
        {
            byte[] b = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++) b[i] = bigEndian[bigEndian.Length - 1 - i];
            return new BigInteger(b);
        }

        [Fact]
        public void PublicDecryptionRecoversPrivateKeyBlocks()
        {
            // A 1024-bit key has a 128-byte modulus, which sets the block size of 128 used below.
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(1024);
            RSAParameters p = key.ExportParameters(true);
            byte[][] messages = { Encoding.UTF8.GetBytes("first block"), Encoding.UTF8.GetBytes("second") };
            MemoryStream signed = new MemoryStream();
            foreach (byte[] m in messages)
            {
                // Each block is built as 00 01 FF..FF 00 m. For "second", which is 6 bytes, the FF
                // bytes fill indexes 2 to 120, index 121 stays zero and the message fills 122 to
                // 127.
                byte[] block = new byte[128];
                block[1] = 1;
                for (int i = 2; i < 128 - m.Length - 1; i++) block[i] = 0xFF;
                Buffer.BlockCopy(m, 0, block, 128 - m.Length, m.Length);
                // Raising the block to the private exponent d with the modulus stands in for
                // signing with the private key.
                byte[] little = BigInteger.ModPow(Big(block), Big(p.D), Big(p.Modulus)).ToByteArray();
                byte[] big = new byte[128];
                // The result is turned back to big-endian and left-padded to 128 bytes, matching
                // the layout PublicDecryption reads.
                for (int i = 0; i < little.Length && i < 128; i++) big[127 - i] = little[i];
                signed.Write(big, 0, 128);
            }

            RSAEncryption rce = new RSAEncryption();
            rce.PublicKeyXML = key.ToXmlString(false);
            // Padding is stripped from each block and the messages are joined with no separator.
            Assert.Equal("first blocksecond", Encoding.UTF8.GetString(rce.PublicDecryption(signed.ToArray())));

            byte[] notPadded = signed.ToArray();
            // This changes a byte of the first signed block. Its public-key result is then
            // effectively random, so the padding check throws.
            notPadded[10] ^= 0x55;
            Assert.ThrowsAny<CryptographicException>(() => rce.PublicDecryption(notPadded));

            CryptoSafeData safe = new CryptoSafeData();
            // Blocks that are well padded but made with this test's own key are refused as an
            // activation key, and the safe stays unregistered.
            Assert.False(safe.ApplyActivationKey(Convert.ToBase64String(signed.ToArray())));
            Assert.False(safe.IsRegistered);
        }

        [Fact]
        public void ComBufferProtocolAnswersLengthsAndCopiesBytes()
        {
            COM_CryptoAPI api = new COM_CryptoAPI();
            int len;
            IntPtr data = Native("abc", out len);
            IntPtr pw = Native("pw", out int pwLen);

            int hashLen = 0;
            // A null output pointer asks only for the length, which is 32 for SHA-256.
            api.COM_SHA256Hash(data, len, IntPtr.Zero, ref hashLen);
            Assert.Equal(32, hashLen);
            IntPtr hash = Marshal.AllocHGlobal(hashLen);
            api.COM_SHA256Hash(data, len, hash, ref hashLen);
            byte[] h = new byte[32];
            Marshal.Copy(hash, h, 0, 32);
            Assert.Equal(EZCryptoAPI.SHA256Hash("abc"), h);

            // The length starts at 5, so the result of 0 shows that empty input resets it.
            int zero = 5;
            api.COM_SHA256Hash(IntPtr.Zero, 0, hash, ref zero);
            Assert.Equal(0, zero);

            int encLen = 0;
            api.COM_RijndaelEncrypt(data, len, pw, pwLen, IntPtr.Zero, ref encLen);
            // The 3 bytes of "abc" encrypt to 16 bytes, which is one 16-byte block.
            Assert.Equal(16, encLen);
            IntPtr enc = Marshal.AllocHGlobal(encLen);
            api.COM_RijndaelEncrypt(data, len, pw, pwLen, enc, ref encLen);
            // The buffer is bigger than needed, and decLen comes back as the 3 bytes actually
            // written.
            int decLen = 64;
            IntPtr dec = Marshal.AllocHGlobal(decLen);
            api.COM_RijndaelDecrypt(enc, encLen, pw, pwLen, dec, ref decLen);
            Assert.Equal("abc", Read(dec, decLen));

            int bad = 64;
            api.COM_RijndaelDecrypt(IntPtr.Zero, 0, pw, pwLen, dec, ref bad);
            // An empty cipher makes decrypt report -1 as its length.
            Assert.Equal(-1, bad);
        }
    }
}
