/*
 * Keeps a Windows account name and password in the registry under HKLM\Software\ZenroLiaLogon,
 * encrypted so they come back only when the joined answers to a changing set of hint prompts are
 * given, and supplies the hash, HMAC, Base64, UTF-8 and gzip helpers that path uses.
 * GenerateGinaCrypto sets it up: it makes a random master key, picks four hints, encrypts the key
 * under their joined answers and encrypts the lists and credentials under the key, then stores
 * everything through SetZenroLiaLogonSettings. GetGinaUserInfo reverses this with a typed answer
 * string, checks a marker at the start of the master key, returns the credentials and writes back
 * a fresh hint set with the key re-encrypted under its answers, so each successful call changes
 * the answer needed next. GetGinaHints only decrypts the prompt text for display. Most methods
 * swallow errors and report them as empty strings, null or false.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Security.Policy;
using Microsoft.Win32;
using System.Collections;

namespace EZCrypto
{
    public class EZCryptoAPI
    {
        #region ZenroLia Logon API

        /// <summary>
        /// Reads the "hints" value and decrypts it with the fixed literal passphrase, the same one
        /// GenerateGinaCrypto and GetGinaUserInfo encrypt it with, giving the current prompts
        /// joined by " + ". A missing key or value, bad Base64 or a failed decryption all end in an
        /// exception or null and leave ginahints as "".
        /// </summary>
        public static void GetGinaHints(out string ginahints)
        {
            RegistryKey pKey = null, sKey = null;
            ginahints = "";

            try
            {
                pKey = Registry.LocalMachine.OpenSubKey("Software", false);
                sKey = pKey.OpenSubKey("ZenroLiaLogon");
                string prect = (string)sKey.GetValue("hints");
                byte[] cipher = EZCryptoAPI.Base64Decode(prect);

                RijndaelCrypto r = new RijndaelCrypto();
                cipher = r.Decrypt(cipher, EZCryptoAPI.StringToByte("hintskey.example"));

                ginahints = EZCryptoAPI.ByteToString(cipher);
            }
            catch (Exception e)
            {
                ginahints = "";
            }
            finally
            {
                // Closes the subkey before its parent; both may be null if opening failed.
                if (sKey != null) sKey.Close();
                if (pKey != null) pKey.Close();
            }
        }

        /// <summary>
        /// Recovers the stored user name and password from hintPassword, which must be the
        /// concatenated answers for the current hints, then rotates the hints and re-encrypts the
        /// master key under the new answers. Returns false and leaves user and password empty or
        /// partly set on any failure, including a wrong answer.
        /// </summary>
        public static bool GetGinaUserInfo(string hintPassword, out string user, out string password)
        {
            RegistryKey pKey = null;
            RegistryKey sKey = null;

            user = "";
            password = "";

            bool success = true;

            try
            {
                // An empty answer can never match, so it fails before any registry access.
                if (hintPassword == null || hintPassword == string.Empty)
                {
                    throw new Exception();
                }

                byte[] hintpwd = EZCryptoAPI.StringToByte(hintPassword);

                //账户信息
                string hints, cipher, enchintslist, encpasslist, username, userpassword;

                // Fails when the ZenroLiaLogon key is missing, since reading from a null subkey
                // throws inside GetZenroLiaLogonSettings.
                if (!EZCryptoAPI.GetZenroLiaLogonSettings(out hints, out cipher, out enchintslist, out encpasslist, out username, out userpassword))
                {
                    throw new Exception();
                }

                byte[] data = EZCryptoAPI.Base64Decode(hints);
                RijndaelCrypto r = new RijndaelCrypto();

                // The current hint text is needed as oldhints below so the next hint set can be
                // chosen against it.
                data = r.Decrypt(data, EZCryptoAPI.StringToByte("hintskey.example"));
                hints = EZCryptoAPI.ByteToString(data);

                //获取口令密码
                data = EZCryptoAPI.Base64Decode(cipher);
                // Decrypting "cipher" with the answer yields the 48-byte master key. With a wrong
                // answer Decrypt usually fails on PKCS7 padding and returns null, which makes the
                // Array.Copy below throw and the method return false.
                byte[] crypto = r.Decrypt(data, hintpwd);

                //验证口令盐值，是否为ZENROLIA
                Array.Copy(crypto, data, 20);
                // The first 20 bytes of the decrypted key are copied over the ciphertext buffer
                // (64 bytes for a 48-byte key) and must start with the ZENROLIA marker written by
                // GenerateGinaCrypto. This catches a wrong answer that happens to produce valid
                // padding and would otherwise yield garbage.
                if (EZCryptoAPI.ByteToString(data).IndexOf("ZENROLIA") != 0)
                {
                    throw new Exception();
                }

                //获取口令信息
                data = EZCryptoAPI.Base64Decode(enchintslist);
                // The hint and answer lists are decrypted with the master key itself as the
                // passphrase, as in GenerateGinaCrypto.
                data = r.Decrypt(data, crypto);
                enchintslist = EZCryptoAPI.ByteToString(data);

                data = EZCryptoAPI.Base64Decode(encpasslist);
                data = r.Decrypt(data, crypto);
                encpasslist = EZCryptoAPI.ByteToString(data);

                string[] hlist, plist;
                // Both lists are split on carriage return, so entry i of hlist and entry i of
                // plist form one prompt and its answer.
                hlist = enchintslist.Split(new char[] { '\r' });
                plist = encpasslist.Split(new char[] { '\r' });

                string newpassword;
                // Picks the next hint set, passing the current hints so the old selection is taken
                // into account; hints is overwritten with the new prompt text and newpassword with
                // the joined answers.
                EZCryptoAPI.GenerateGinaHintsPassword(hlist, plist, hints, out hints, out newpassword);

                //获取用户名
                data = EZCryptoAPI.Base64Decode(username);
                data = r.Decrypt(data, crypto);
                user = EZCryptoAPI.ByteToString(data);

                //获取用户密码
                data = EZCryptoAPI.Base64Decode(userpassword);
                data = r.Decrypt(data, crypto);
                password = EZCryptoAPI.ByteToString(data);

                //创建口令加密注册表
                data = r.Encrypt(EZCryptoAPI.StringToByte(hints), EZCryptoAPI.StringToByte("hintskey.example"));
                hints = EZCryptoAPI.Base64Encode(data);

                // The same master key is re-encrypted under the new answers. The lists and
                // credentials stay encrypted under the unchanged key and need no rewrite; only
                // "hints", "cipher" and "testpass" are updated.
                data = r.Encrypt(crypto, EZCryptoAPI.StringToByte(newpassword));
                cipher = EZCryptoAPI.Base64Encode(data);

                pKey = Registry.LocalMachine.OpenSubKey("Software", true);
                sKey = pKey.OpenSubKey("ZenroLiaLogon", true);

                sKey.SetValue("hints", hints);
                sKey.SetValue("cipher", cipher);
                // Stores the lowercase hex SHA-256 of the answer that just succeeded.
                sKey.SetValue("testpass", EZCryptoAPI.HashToHexString(EZCryptoAPI.SHA256Hash(hintPassword)));
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                if (sKey != null) sKey.Close();
                if (pKey != null) pKey.Close();
            }

            return success;
        }

        /// <summary>
        /// Builds the whole encrypted store from scratch. hintslist and passwordlist are
        /// carriage-return-separated prompts and answers in matching order; lasthints is the prior
        /// " + " joined prompt text, or "" for none, and feeds the choice of the first hint set.
        /// </summary>
        public static bool GenerateGinaCrypto(string hintslist, string passwordlist, string username, string userpassword, string lasthints)
        {
            bool success = true;

            try
            {
                // The 48 random bytes are all nonzero because GenerateCryptoRandomBuffer uses
                // GetNonZeroBytes.
                byte[] crypto = EZCryptoAPI.GenerateCryptoRandomBuffer(48);

                byte[] salt = EZCryptoAPI.StringToByte("ZENROLIA");
                // Overwrites the first 8 bytes with the ZENROLIA marker that GetGinaUserInfo
                // checks after decrypting, leaving 40 random bytes.
                Array.Copy(salt, 0, crypto, 0, salt.Length);

                string[] hlist, plist;
                hlist = hintslist.Split(new char[] { '\r' });
                plist = passwordlist.Split(new char[] { '\r' });

                string hints = "";
                string newpassword;
                EZCryptoAPI.GenerateGinaHintsPassword(hlist, plist, lasthints, out hints, out newpassword);

                RijndaelCrypto r = new RijndaelCrypto();

                // The master key is encrypted under the concatenated answers of the chosen hints;
                // this is the only copy that unlocks the other values.
                byte[] data = r.Encrypt(crypto, EZCryptoAPI.StringToByte(newpassword));
                string cipher = EZCryptoAPI.Base64Encode(data);

                // The full lists, not only the chosen hints, are stored so GetGinaUserInfo can
                // pick a new set later without being given them again.
                data = r.Encrypt(EZCryptoAPI.StringToByte(hintslist), crypto);
                string enchintslist = EZCryptoAPI.Base64Encode(data);

                data = r.Encrypt(EZCryptoAPI.StringToByte(passwordlist), crypto);
                string encpasslist = EZCryptoAPI.Base64Encode(data);

                data = r.Encrypt(EZCryptoAPI.StringToByte(username), crypto);
                string encusername = EZCryptoAPI.Base64Encode(data);

                data = r.Encrypt(EZCryptoAPI.StringToByte(userpassword), crypto);
                string encuserpassword = EZCryptoAPI.Base64Encode(data);

                //加密hints
                data = r.Encrypt(EZCryptoAPI.StringToByte(hints), EZCryptoAPI.StringToByte("hintskey.example"));
                // Prompt text is encrypted only under the fixed literal so GetGinaHints can show
                // it before any answer is known.
                hints = EZCryptoAPI.Base64Encode(data);

                success = SetZenroLiaLogonSettings(hints, cipher, enchintslist, encpasslist, encusername, encuserpassword);
            }
            catch (Exception e)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Writes the six encoded values, creating the ZenroLiaLogon subkey if it is absent. The
        /// value names differ from the parameter names: the hint list goes to "challange", the
        /// answer list to "crypto", and user name and password to "ezdata1" and "ezdata2";
        /// GetZenroLiaLogonSettings reads the same names back. Needs write access to HKLM.
        /// </summary>
        public static bool SetZenroLiaLogonSettings(string hints, string cipher, string encryptedhings, string encryptedpassword, string username, string userpassword)
        {
            bool success = true;
            RegistryKey pKey = null;
            RegistryKey sKey = null;

            try
            {
                pKey = Registry.LocalMachine.OpenSubKey("Software", true);
                sKey = pKey.OpenSubKey("ZenroLiaLogon", true);
                if (sKey == null)
                {
                    sKey = pKey.CreateSubKey("ZenroLiaLogon");
                }

                sKey.SetValue("hints", hints);
                sKey.SetValue("cipher", cipher);
                sKey.SetValue("challange", encryptedhings);
                sKey.SetValue("crypto", encryptedpassword);
                sKey.SetValue("ezdata1", username);
                sKey.SetValue("ezdata2", userpassword);
            }
            catch (Exception e)
            {
                success = false;
            }

            // Keys are closed outside the catch, so they are released on both success and failure.
            if (sKey != null) sKey.Close();
            if (pKey != null) pKey.Close();

            return success;
        }

        /// <summary>
        /// Reads back the six values SetZenroLiaLogonSettings wrote, in the same parameter order. A
        /// missing subkey makes GetValue throw on null and the method return false; a missing
        /// single value comes back as null rather than failing.
        /// </summary>
        public static bool GetZenroLiaLogonSettings(out string hints, out string cipher, out string encryptedhings, out string encryptedpassword, out string username, out string userpassword)
        {
            hints = "";
            cipher = "";
            encryptedhings = "";
            encryptedpassword = "";
            username = "";
            userpassword = "";

            RegistryKey pKey = null, sKey = null;
            bool success = true;

            try
            {
                pKey = Registry.LocalMachine.OpenSubKey("Software", true);
                sKey = pKey.OpenSubKey("ZenroLiaLogon");

                hints = (string)sKey.GetValue("hints");
                cipher = (string)sKey.GetValue("cipher");
                encryptedhings = (string)sKey.GetValue("challange");
                encryptedpassword = (string)sKey.GetValue("crypto");
                username = (string)sKey.GetValue("ezdata1");
                userpassword = (string)sKey.GetValue("ezdata2");
            }
            catch (Exception e)
            {
                success = false;
            }

            if (sKey != null) sKey.Close();
            if (pKey != null) pKey.Close();

            return success;
        }

        /// <summary>
        /// Chooses four prompts from hlist not used in oldhints, returning them joined by " + " and
        /// their plist answers concatenated with no separator. Example: hlist h0..h4, oldhints "h2
        /// + h0 + h4 + h1" leaves only h2 excluded, so the result is the other four in random
        /// order, such as "h3 + h0 + h1 + h4" with password p3p0p1p4.
        /// </summary>
        public static void GenerateGinaHintsPassword(string[] hlist, string[] plist, string oldhints, out string hints, out string password)
        {
            hints = "";
            password = "";

            ArrayList alist = new ArrayList();

            // Splitting on '+' and trimming turns "a + b" into a and b; an empty oldhints gives
            // one "" entry, which no real hint matches.
            string[] hintlist = oldhints.Split(new char[] { '+' });
            for (int i = 0; i < hintlist.Length; i++)
            {
                alist.Add(hintlist[i].Trim());
            }

            //移除以前用过的3个
            if (oldhints != string.Empty && hlist.Length == 5 && alist.Count >= 4)
            {
                // With exactly five hints and four or more previous ones, removing index 1 three
                // times drops the second, third and fourth old hints and keeps the first, so only
                // that one is excluded; otherwise every old hint stays excluded.
                alist.RemoveAt(1);
                alist.RemoveAt(1);
                alist.RemoveAt(1);
            }

            int index = 0, n = 0;

            string hint = "";
            // 300 random bytes are drawn as indexes; each one picks hlist[seed % Length], for
            // example byte 7 with five hints gives index 2. Repeats are skipped, so the loop ends
            // early once four distinct hints are found, or after all 300 bytes with fewer.
            byte[] seed = EZCryptoAPI.GenerateCryptoRandomBuffer(300);
            for (int i = 0; i < seed.Length; i++)
            {
                // index counts accepted hints, so this returns after the fourth one.
                if (index > 3)
                {
                    return;
                }

                n = seed[i] % hlist.Length;
                hint = hlist[n];
                if (!alist.Contains(hint))
                {
                    if (hints != string.Empty)
                    {
                        hints += " + ";
                    }

                    hints += hint;
                    password += plist[n];
                    // Adding the hint to alist stops the same prompt being picked twice in one
                    // set.
                    alist.Add(hint);
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns len random bytes from the system CSPRNG, none of them zero; zero or negative len
        /// falls back to 32.
        /// </summary>
        public static byte[] GenerateCryptoRandomBuffer(int len)
        {
            if (len <= 0)
            {
                len = 32;
            }

            byte[] data = new byte[len];

            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetNonZeroBytes(data);

            return data;
        }

        /// <summary>
        /// Queries WMI Win32_Processor and returns the first non-null ProcessorID, or "" when there
        /// is none or the query throws.
        /// </summary>
        public static string GetProcessorSerialNumber()
        {
            string SerialNumber = "";

            try
            {
                ManagementObjectSearcher myser = new ManagementObjectSearcher("Select * From Win32_processor");
                ManagementObjectCollection mycol = myser.Get();

                foreach (ManagementObject mo in mycol)
                {
                    if (mo["ProcessorID"] != null)
                    {
                        SerialNumber = mo["ProcessorID"].ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return SerialNumber;
        }

        /// <summary>
        /// Same pattern over Win32_BaseBoard, returning the first non-null SerialNumber or "".
        /// </summary>
        public static string GetMotherboardSerialNumber()
        {
            string SerialNumber = "";

            try
            {
                ManagementObjectSearcher myser = new ManagementObjectSearcher("SELECT Product, SerialNumber FROM Win32_BaseBoard");
                ManagementObjectCollection mycol = myser.Get();

                foreach (ManagementObject mo in mycol)
                {
                    if (mo["SerialNumber"] != null)
                    {
                        SerialNumber = mo["SerialNumber"].ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return SerialNumber;
        }

        #endregion ZenroLia Logon API

        #region Public API
        /// <summary>
        /// Returns null instead of throwing for invalid Base64 or null input.
        /// </summary>
        public static byte[] Base64Decode(string data)
        {
            byte[] result = null;

            try
            {
                result = System.Convert.FromBase64String(data);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the string; a null string gives null bytes and so "" from the
        /// byte overload.
        /// </summary>
        public static string Base64Encode(string data)
        {
            byte[] src = EZCryptoAPI.StringToByte(data);
            return EZCryptoAPI.Base64Encode(src);
        }

        /// <summary>
        /// Returns "" when data is null, since the conversion throws and the exception is
        /// swallowed.
        /// </summary>
        public static string Base64Encode(byte[] data)
        {
            string result = "";

            try
            {
                result = System.Convert.ToBase64String(data);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// HMAC over the UTF-8 bytes of challange keyed by the UTF-8 bytes of key; the SHA-512,
        /// SHA-256 and SHA-1 versions below follow the same rule. Each returns null if either
        /// string is null.
        /// </summary>
        public static byte[] MD5HMAC(string challange, string key)
        {
            byte[] result = null;

            try
            {
                byte[] bkey = EZCryptoAPI.StringToByte(key);
                byte[] bdata = EZCryptoAPI.StringToByte(challange);


                HMACMD5 hmacmd5 = new HMACMD5(bkey);
                result = hmacmd5.ComputeHash(bdata);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public static byte[] SHA512HMAC(string challange, string key)
        {
            byte[] result = null;

            try
            {
                byte[] bdata = EZCryptoAPI.StringToByte(challange);
                byte[] bkey = EZCryptoAPI.StringToByte(key);

                HMACSHA512 hmacsha512 = new HMACSHA512(bkey);
                result = hmacsha512.ComputeHash(bdata);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public static byte[] SHA256HMAC(string challange, string key)
        {
            byte[] result = null;

            try
            {
                byte[] bdata = EZCryptoAPI.StringToByte(challange);
                byte[] bkey = EZCryptoAPI.StringToByte(key);

                HMACSHA256 hmacsha256 = new HMACSHA256(bkey);
                result = hmacsha256.ComputeHash(bdata);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public static byte[] SHA1HMAC(string challange, string key)
        {
            byte[] result = null;

            try
            {
                byte[] bdata = EZCryptoAPI.StringToByte(challange);
                byte[] bkey = EZCryptoAPI.StringToByte(key);

                HMACSHA1 hmacsha1 = new HMACSHA1(bkey);
                result = hmacsha1.ComputeHash(bdata);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public static byte[] SHA512Hash(string data)
        {
            byte[] src = EZCryptoAPI.StringToByte(data);
            return EZCryptoAPI.SHA512Hash(src);
        }

        /// <summary>
        /// Every hash overload here returns null on failure, for example a null input array.
        /// </summary>
        public static byte[] SHA512Hash(byte[] data)
        {
            byte[] result = null;

            try
            {
                HashAlgorithm ha = new SHA512Managed();
                result = ha.ComputeHash(data);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public static byte[] SHA256Hash(string data)
        {
            byte[] src = EZCryptoAPI.StringToByte(data);
            return EZCryptoAPI.SHA256Hash(src);
        }

        public static byte[] SHA256Hash(byte[] data)
        {
            byte[] result = null;

            try
            {
                HashAlgorithm ha = new SHA256Managed();
                result = ha.ComputeHash(data);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// The StreamReader is used only for its BaseStream, so the raw file bytes are hashed with
        /// no text decoding. Returns null if the file cannot be opened; the reader is closed either
        /// way.
        /// </summary>
        public static byte[] SHA512FileHash(string filePath)
        {
            byte[] result = null;
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(filePath);

                HashAlgorithm ha = new SHA512Managed();
                result = ha.ComputeHash(sr.BaseStream);
            }
            catch (Exception e)
            {
            }

            if (sr != null) sr.Close();

            return result;
        }

        public static byte[] SHA256FileHash(string filePath)
        {
            byte[] result = null;
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(filePath);

                HashAlgorithm ha = new SHA256Managed();
                result = ha.ComputeHash(sr.BaseStream);
            }
            catch (Exception e)
            {
            }

            if (sr != null) sr.Close();

            return result;
        }

        public static byte[] SHA1FileHash(string filePath)
        {
            byte[] result = null;
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(filePath);

                HashAlgorithm ha = new SHA1Managed();
                result = ha.ComputeHash(sr.BaseStream);
            }
            catch (Exception e)
            {
            }

            if (sr != null) sr.Close();

            return result;
        }

        public static byte[] SHA1Hash(string data)
        {
            byte[] src = EZCryptoAPI.StringToByte(data);
            return EZCryptoAPI.SHA1Hash(src);
        }

        public static byte[] SHA1Hash(byte[] data)
        {
            byte[] result = null;

            try
            {
                HashAlgorithm ha = new SHA1Managed();
                result = ha.ComputeHash(data);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public static byte[] MD5FileHash(string filePath)
        {
            byte[] result = null;
            StreamReader sr = null;

            try
            {
                sr = new StreamReader(filePath);

                HashAlgorithm ha = new MD5CryptoServiceProvider();
                result = ha.ComputeHash(sr.BaseStream);
            }
            catch (Exception e)
            {
            }

            if (sr != null) sr.Close();

            return result;
        }

        public static byte[] MD5Hash(string data)
        {
            byte[] src = EZCryptoAPI.StringToByte(data);
            return EZCryptoAPI.MD5Hash(src);
        }

        public static byte[] MD5Hash(byte[] data)
        {
            byte[] result = null;

            try
            {
                HashAlgorithm ha = new MD5CryptoServiceProvider();
                result = ha.ComputeHash(data);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// Turns each byte into two lowercase hex digits, so {0x0A, 0xFF} gives "0aff" and a
        /// 32-byte SHA-256 gives 64 characters. Null input gives "".
        /// </summary>
        public static string HashToHexString(byte[] hash)
        {
            string result = "";

            if (hash == null)
            {
                return result;
            }

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2").ToLower());
            }

            result = sb.ToString();

            return result;
        }

        /// <summary>
        /// Decodes UTF-8; null or empty input gives "". The default UTF8Encoding replaces invalid
        /// sequences rather than throwing, so random bytes such as the master key still become a
        /// string, always the same one for the same bytes, which is what lets them serve as a
        /// passphrase.
        /// </summary>
        public static string ByteToString(byte[] src)
        {
            string result = "";

            if (src == null || src.Length == 0)
            {
                return result;
            }

            try
            {
                UTF8Encoding ue = new UTF8Encoding();
                result = ue.GetString(src);
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// Null input makes GetBytes throw, and the method then returns null.
        /// </summary>
        public static byte[] StringToByte(string src)
        {
            byte[] result = null;

            try
            {
                UTF8Encoding ue = new UTF8Encoding();
                result = ue.GetBytes(src);
            }
            catch (Exception e)
            {
            }

            return result;
        }
        #endregion Public API

        #region GZip Helper
        //解压gz内存文件
        public static MemoryStream GZipDecompressMemoryToMemory(MemoryStream srcmemory)
        {
            // Reads the whole gzip content of srcmemory from its start into a new stream. The
            // using block disposes the GZipStream, which closes srcmemory too. The returned stream
            // is left positioned at its end; on failure null is returned.
            MemoryStream memory = new MemoryStream();
            try
            {
                srcmemory.Seek(0, SeekOrigin.Begin);
                using (GZipStream decompressionStream = new GZipStream(srcmemory, CompressionMode.Decompress))
                {

                    byte[] buffer = new byte[4096];
                    int read;

                    while ((read = decompressionStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        memory.Write(buffer, 0, read);
                    }
                }

            }
            catch (Exception e)
            {
                memory = null;
            }

            return memory;
        }

        //解压gz内存文件
        public static bool GZipDecompressMemoryToFile(MemoryStream memory, string dstPath)
        {
            // Decompresses from the start of memory into a file created or truncated at dstPath;
            // disposing the GZipStream also closes memory. A failure partway leaves a partial file
            // and returns false.
            bool success = true;
            try
            {
                memory.Seek(0, SeekOrigin.Begin);
                using (FileStream decompressedFileStream = File.Create(dstPath))
                {
                    using (GZipStream decompressionStream = new GZipStream(memory, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[4096];
                        int read;

                        while ((read = decompressionStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            decompressedFileStream.Write(buffer, 0, read);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                success = false;
            }

            return success;
        }

        public static MemoryStream GZipCompressFileToMemory(string srcPath)
        {
            // The GZipStream is opened with leaveOpen true so memory stays usable; the gzip
            // trailer is written only when the using block disposes it, so the data is complete
            // only after that. The stream is returned positioned at its end, or null on failure.
            MemoryStream memory = new MemoryStream();
            FileStream sourceFileStream = null;

            try
            {
                sourceFileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read);

                using (GZipStream compressionStream = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    byte[] buffer = new byte[4096];
                    int read;

                    while ((read = sourceFileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        compressionStream.Write(buffer, 0, read);
                    }
                }

            }
            catch (Exception e)
            {
                memory = null;
            }

            if (sourceFileStream != null)
            {
                sourceFileStream.Close();
                sourceFileStream.Dispose();
            }

            return memory;
        }

        /// <summary>
        /// Creates gzip archive
        /// </summary>
        /// <param name="srcPath">Full path to source file</param>
        /// <param name="dstPath">Full path of gzip file</param>
        public static bool GZipCompressFile(string srcPath, string dstPath)
        {
            // Disposing the GZipStream flushes the trailer and closes the destination file; the
            // source is closed in finally on every path.
            bool success = true;

            FileStream sourceFileStream = null;

            try
            {
                sourceFileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read);

                using (FileStream destinationFileStream = File.Create(dstPath))
                {
                    using (GZipStream compressionStream = new GZipStream(destinationFileStream, CompressionMode.Compress))
                    {
                        byte[] buffer = new byte[4096];
                        int read;

                        while ((read = sourceFileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            compressionStream.Write(buffer, 0, read);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                if (sourceFileStream != null)
                {
                    sourceFileStream.Close();
                    sourceFileStream.Dispose();
                }
            }

            return success;
        }

        /// <summary>
        /// Decompress gz file
        /// </summary>
        /// <param name="srcPath">Full path to gz file</param>
        /// <param name="dstPath">Full path of decompressed file</param>
        public static bool GZipDecompressFile(string srcPath, string dstPath)
        {
            // Same shape as GZipCompressFile in reverse; here the GZipStream owns and closes
            // sourceFileStream, so the later Close in finally has nothing left to release.
            bool success = true;

            FileStream sourceFileStream = null;

            try
            {
                sourceFileStream = new FileStream(srcPath, FileMode.Open, FileAccess.Read);

                using (FileStream decompressedFileStream = File.Create(dstPath))
                {
                    using (GZipStream decompressionStream = new GZipStream(sourceFileStream, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[4096];
                        int read;

                        while ((read = decompressionStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            decompressedFileStream.Write(buffer, 0, read);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            finally
            {
                if (sourceFileStream != null)
                {
                    sourceFileStream.Close();
                    sourceFileStream.Dispose();
                }
            }

            return success;
        }
        #endregion GZip Helper
    }
}
