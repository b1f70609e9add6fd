/*
 * Performs AES-256 in CBC mode with PKCS7 padding (Rijndael with a 128-bit block), on files,
 * memory streams and byte arrays, with the key and IV both derived from a passphrase by DeriveKey.
 * No IV is stored with the ciphertext: the same passphrase always yields the same key and IV, so
 * decrypting only needs that passphrase again. Every operation first calls DeriveKey, which
 * overwrites the Key and IV fields, so GetBase64Key and GetBase64IV report whatever the last call
 * derived. The byte-array Encrypt and Decrypt take the passphrase as UTF-8 bytes and turn it back
 * into a string, so they derive the same key as the file methods for equal text.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace EZCrypto
{
    public class RijndaelCrypto
    {
        /// <summary>
        /// Sizes are in bytes: 32 bytes is the 256-bit key and 16 bytes the 128-bit block and IV.
        /// </summary>
        private const int KEYSIZE = 32;
        private const int BLOCKSIZE = 16;

        /// <summary>
        /// Set only by DeriveKey and overwritten on each encrypt or decrypt call; null until the
        /// first one.
        /// </summary>
        protected byte[] IV;
        protected byte[] Key;

        public RijndaelCrypto()
        {
        }

        /// <summary>
        /// Returns "" until an operation has derived an IV.
        /// </summary>
        public string GetBase64IV()
        {
            string base64IV = "";

            if (IV == null || IV.Length == 0)
            {
                return base64IV;
            }

            base64IV = EZCryptoAPI.Base64Encode(IV);

            return base64IV;
        }

        public string GetBase64Key()
        {
            string base64key = "";

            if (Key == null || Key.Length == 0)
            {
                return base64key;
            }

            base64key = EZCryptoAPI.Base64Encode(Key);

            return base64key;
        }

        /// <summary>
        /// Builds pp from the hex of the passphrase's UTF-8 bytes followed by its Base64: "ab"
        /// gives "6162" + "YWI=" = "6162YWI=". Two chained HMAC-SHA1s keyed by the passphrase give
        /// 20 bytes each; Key is all 20 bytes of the second plus the first 12 of the first, and IV
        /// is the first 16 bytes of the first, so IV and the tail of Key overlap.
        /// </summary>
        protected void DeriveKey(string passphrase)
        {
            string pp = EZCryptoAPI.HashToHexString(EZCryptoAPI.StringToByte(passphrase));
            pp += EZCryptoAPI.Base64Encode(passphrase);

            byte[] result = EZCryptoAPI.SHA1HMAC(pp, passphrase);
            byte[] result2 = EZCryptoAPI.SHA1HMAC(EZCryptoAPI.HashToHexString(result), passphrase);

            Key = new byte[KEYSIZE];
            Array.Copy(result2, 0, Key, 0, 20);
            Array.Copy(result, 0, Key, 20, 12);

            IV = new byte[BLOCKSIZE];
            Array.Copy(result, 0, IV, 0, BLOCKSIZE);
        }

        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="srcName">密文文件路径</param>
        /// <param name="dstName">明文文件路径</param>
        /// <param name="password">解密口令</param>
        /// <returns>true,解密成功; false,解密失败 </returns>
        public bool DecryptFile(string srcName, string dstName, string password)
        {
            // Decrypts the whole source into dstName. A wrong password normally fails the PKCS7
            // check at FlushFinalBlock, and then the output file is deleted so no partial
            // plaintext stays behind.
            bool success = true;
            FileStream fsInput = null;
            FileStream fsOutput = null;

            try
            {
                DeriveKey(password);

                RijndaelManaged objRijndael = new RijndaelManaged();

                objRijndael.KeySize = 256;
                objRijndael.BlockSize = 128;
                objRijndael.Padding = PaddingMode.PKCS7;

                objRijndael.Key = Key;
                objRijndael.IV = IV;

                fsInput = File.Open(srcName, FileMode.Open, FileAccess.Read);
                fsOutput = File.Open(dstName, FileMode.Create, FileAccess.Write);

                ICryptoTransform cryproTransform = objRijndael.CreateDecryptor();
                CryptoStream cryptoStream = new CryptoStream(fsOutput, cryproTransform, CryptoStreamMode.Write);
                BinaryReader binaryReader = new BinaryReader(fsInput);

                // The whole file is read into memory and written in one call, with its length cast
                // to int.
                cryptoStream.Write(binaryReader.ReadBytes((int)fsInput.Length), 0, (int)fsInput.Length);
                cryptoStream.FlushFinalBlock();
                // Closing the CryptoStream also closes fsOutput, so the later Close in finally
                // releases nothing more.
                cryptoStream.Close();
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                if (fsInput != null) fsInput.Close();
                if (fsOutput != null) fsOutput.Close();
                if (!success && fsOutput != null) File.Delete(dstName);
            }

            return success;
        }

        /// <summary>
        /// Reads the file and decrypts it through the byte-array Decrypt with the password's UTF-8
        /// bytes, giving the same key as DecryptFile. If Decrypt returns null, the Write throws and
        /// null is returned.
        /// </summary>
        public static MemoryStream DecryptFileToMemoryStream(string srcPath, string password)
        {
            MemoryStream memory = new MemoryStream();
            FileStream sourceFileStream = null;

            try
            {
                sourceFileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read);
                byte[] bytes = new byte[sourceFileStream.Length];
                sourceFileStream.Read(bytes, 0, bytes.Length);

                RijndaelCrypto r = new RijndaelCrypto();
                bytes = r.Decrypt(bytes, EZCryptoAPI.StringToByte(password));

                memory.Write(bytes, 0, bytes.Length);
                // Rewinds so the caller can read the plaintext from the start.
                memory.Position = 0;
            }
            catch (Exception e)
            {
                memory = null;
            }
            finally
            {
                if (sourceFileStream != null)
                {
                    sourceFileStream.Close();
                }
            }

            return memory;
        }

        /// <summary>
        /// Encrypts everything in memory, whatever its current Position, since ToArray copies the
        /// whole buffer. On failure it returns false and leaves the output file in place.
        /// </summary>
        public bool EncryptMemoryStreamToFile(MemoryStream memory, string dstName, string password)
        {
            bool success = true;
            FileStream fsOutput = null;

            try
            {
                DeriveKey(password);

                RijndaelManaged objRijndael = new RijndaelManaged();

                objRijndael.KeySize = 256;
                objRijndael.BlockSize = 128;
                objRijndael.Padding = PaddingMode.PKCS7;

                objRijndael.Key = Key;
                objRijndael.IV = IV;

                fsOutput = File.Open(dstName, FileMode.Create, FileAccess.Write);

                ICryptoTransform cryproTransform = objRijndael.CreateEncryptor();
                CryptoStream cryptoStream = new CryptoStream(fsOutput, cryproTransform, CryptoStreamMode.Write);

                byte[] bytes = memory.ToArray();
                cryptoStream.Write(bytes, 0, bytes.Length);
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                if (fsOutput != null) fsOutput.Close();
            }

            return success;
        }

        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="srcName">明文文件路径</param>
        /// <param name="dstName">密文文件路径</param>
        /// <param name="password">加密口令</param>
        /// <returns>true:加密成功, false:加密失败</returns>
        public bool EncryptFile(string srcName, string dstName, string password)
        {
            // Mirror of DecryptFile with an encryptor; on failure any partly written output file
            // is kept.
            bool success = true;
            FileStream fsInput = null;
            FileStream fsOutput = null;

            try
            {
                DeriveKey(password);

                RijndaelManaged objRijndael = new RijndaelManaged();

                objRijndael.KeySize = 256;
                objRijndael.BlockSize = 128;
                objRijndael.Padding = PaddingMode.PKCS7;

                objRijndael.Key = Key;
                objRijndael.IV = IV;

                fsInput = File.Open(srcName, FileMode.Open, FileAccess.Read);
                fsOutput = File.Open(dstName, FileMode.Create, FileAccess.Write);

                ICryptoTransform cryproTransform = objRijndael.CreateEncryptor();
                CryptoStream cryptoStream = new CryptoStream(fsOutput, cryproTransform, CryptoStreamMode.Write);
                BinaryReader binaryReader = new BinaryReader(fsInput);

                cryptoStream.Write(binaryReader.ReadBytes((int)fsInput.Length), 0, (int)fsInput.Length);
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                if (fsInput != null) fsInput.Close();
                if (fsOutput != null) fsOutput.Close();
            }

            return success;
        }

        /// <summary>
        /// Encrypts a byte array and returns the ciphertext, or null if data or password is null or
        /// anything throws. PKCS7 always adds 1 to 16 bytes, so 48 bytes become 64 and 16 become
        /// 32.
        /// </summary>
        public byte[] Encrypt(byte[] data, byte[] password)
        {
            byte[] crypto = null;

            try
            {
                if (data == null || password == null)
                {
                    throw new Exception();
                }

                string pwd = EZCryptoAPI.ByteToString(password);
                DeriveKey(pwd);

                RijndaelManaged objRijndael = new RijndaelManaged();

                objRijndael.KeySize = 256;
                objRijndael.BlockSize = 128;
                objRijndael.Padding = PaddingMode.PKCS7;

                objRijndael.Key = Key;
                objRijndael.IV = IV;

                MemoryStream msOutput = new MemoryStream();
                CryptoStream csCrypto = new CryptoStream(msOutput, objRijndael.CreateEncryptor(), CryptoStreamMode.Write);

                csCrypto.Write(data, 0, data.Length);
                // FlushFinalBlock writes the padded last block; without it the output would lack
                // its final block.
                csCrypto.FlushFinalBlock();
                
                csCrypto.Close();

                crypto = msOutput.ToArray();
            }
            catch (Exception e)
            {
            }

            return crypto;
        }

        /// <summary>
        /// Returns the plaintext, or null on bad input or a padding failure, which is the usual
        /// result of a wrong password. Callers that need certainty check the content, as
        /// GetGinaUserInfo does with its marker.
        /// </summary>
        public byte[] Decrypt(byte[] data, byte[] password)
        {
            byte[] original = null;

            try
            {
                if (data == null || password == null)
                {
                    throw new Exception();
                }

                string pwd = EZCryptoAPI.ByteToString(password);
                DeriveKey(pwd);

                RijndaelManaged objRijndael = new RijndaelManaged();

                objRijndael.KeySize = 256;
                objRijndael.BlockSize = 128;
                objRijndael.Padding = PaddingMode.PKCS7;

                objRijndael.Key = Key;
                objRijndael.IV = IV;

                MemoryStream msOutput = new MemoryStream();
                CryptoStream csCrypto = new CryptoStream(msOutput, objRijndael.CreateDecryptor(), CryptoStreamMode.Write);

                csCrypto.Write(data, 0, data.Length);
                csCrypto.FlushFinalBlock();
                
                csCrypto.Close();

                original = msOutput.ToArray();
            }
            catch (Exception e)
            {
            }

            return original;
        }
    }
}
