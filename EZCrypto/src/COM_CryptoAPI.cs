/*
 * Exposes hashing, HMAC, Rijndael encryption, random buffers, hardware serial numbers and logon
 * settings to COM callers that work only with raw pointers and byte counts. Each method copies the
 * caller's input bytes into managed arrays with Marshal.Copy, turns text arguments into strings
 * with EZCryptoAPI.ByteToString, and calls EZCryptoAPI or RijndaelCrypto to do the work. The
 * result is copied back into the caller's buffer. Most output methods use a two-call pattern: pass
 * a null pointer or too small a length to learn the size needed, then call again with a buffer
 * that large. Each method catches every exception, so failures come back through the ref
 * parameters, usually -1 for a length or 0 for a success flag.
 */
using System;
using System.IO;
using System.Data;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace EZCrypto
{
    #region COM INTERFACE

    /// <summary>
    /// The DispId values are the member numbers COM clients bind to, so changing or reusing one
    /// changes the contract that existing callers see.
    /// </summary>
    [Guid("37A7248A-B332-4bb7-8B4B-03D50DA164ED")]
    public interface CryptoAPI_Interface
    {
        [DispId(1)]
        void COM_MD5Hash([In] IntPtr ptr, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(2)]
        void COM_SHA1Hash([In] IntPtr ptr, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(3)]
        void COM_SHA256Hash([In] IntPtr ptr, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(4)]
        void COM_SHA512Hash([In] IntPtr ptr, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(5)]
        void COM_SHA1HMAC([In] IntPtr challangePtr, [In] int challangeLen, [In] IntPtr keyPtr, [In] int keyLen, IntPtr hmac, ref int hashLen);

        [DispId(6)]
        void COM_MD5HMAC([In] IntPtr challangePtr, [In] int challangeLen, [In] IntPtr keyPtr, [In] int keyLen, IntPtr hmac, ref int hashLen);


        [DispId(7)]
        void COM_GetMotherboardSerialNumber(IntPtr serialPtr, ref int serialLen);

        [DispId(8)]
        void COM_GetProcessorSerialNumber(IntPtr serialPtr, ref int serialLen);


        [DispId(9)]
        void COM_RijndaelEncrypt([In] IntPtr dataPtr, [In] int dataLen, [In] IntPtr passwordPtr, [In] int passwordLen, IntPtr encryptedPtr, ref int encryptedLen);

        [DispId(10)]
        void COM_RijndaelDecrypt([In] IntPtr dataPtr, [In] int dataLen, [In] IntPtr passwordPtr, [In] int passwordLen, IntPtr decryptedPtr, ref int decryptedLen);

        [DispId(11)]
        void COM_MD5FileHash([In] IntPtr ptrPath, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(12)]
        void COM_SHA1FileHash([In] IntPtr ptrPath, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(13)]
        void COM_SHA256FileHash([In] IntPtr ptrPath, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(14)]
        void COM_SHA512FileHash([In] IntPtr ptrPath, [In] int len, IntPtr hash, ref int hashLen);

        [DispId(15)]
        void COM_EncryptFile([In] IntPtr srcNamePtr, [In] int srcNameLen, [In] IntPtr dstNamePtr, [In] int dstNameLen, [In] IntPtr passwordPtr, [In] int passwordLen, ref int success);

        [DispId(16)]
        void COM_DecryptFile([In] IntPtr srcNamePtr, [In] int srcNameLen, [In] IntPtr dstNamePtr, [In] int dstNameLen, [In] IntPtr passwordPtr, [In] int passwordLen, ref int success);

        [DispId(17)]
        void COM_GenerateCryptoRandomBuffer(int len, IntPtr bufferPtr, ref int bufferLen);

        /// <summary>
        /// bufferLen is passed by value here, unlike the other length parameters, so this member
        /// cannot report a needed size back to the caller.
        /// </summary>
        [DispId(18)]
        void COM_GetGinaSettings(IntPtr bufferPtr, int bufferLen, ref int allowOtherUsers, ref int AllowShutdown);

        [DispId(19)]
        void COM_GetGinaHints(IntPtr bufferPtr, ref int bufferLen);

        [DispId(20)]
        void COM_GetGinaUserInfo(IntPtr hintPassPtr, int hintPassLen, IntPtr userNamePtr, ref int userNameLen, IntPtr passwordPtr, ref int passwordLen, ref int success);

    }

    /// <summary>
    /// Registered as the class's COM event source, but it declares no members, so no events can be
    /// raised through it.
    /// </summary>
    [Guid("5C1A8E4D-3F2B-4A7C-9D61-2E8B7F0A4C93")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CryptoAPI_Events
    {
    }

    #endregion

	#region EZCryptoAPI

	#region COM Interface
	/// <summary>
	/// ClassInterfaceType.None stops COM from generating a class interface, so clients reach these
	/// methods only through CryptoAPI_Interface.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(CryptoAPI_Events))]
	[GuidAttribute("76C7B013-1852-44af-8074-21A58F81363B")]
	public class COM_CryptoAPI : CryptoAPI_Interface
	{
		public void COM_EncryptFile([In]IntPtr srcNamePtr, [In]int srcNameLen,
			[In]IntPtr dstNamePtr, [In]int dstNameLen,
			[In]IntPtr passwordPtr, [In]int passwordLen,
			ref int success)
		{
			try
			{
				// Cleared first, so any validation failure or exception below leaves the caller
				// seeing 0.
				success = 0;

				// Each check throws only to jump to the catch block, which turns every bad
				// argument into success = 0.
				if(srcNamePtr == IntPtr.Zero || srcNameLen <= 0)
					throw new Exception();

				if(dstNamePtr == IntPtr.Zero || dstNameLen  <= 0)
					throw new Exception();

				if(passwordPtr == IntPtr.Zero || passwordLen  <= 0)
					throw new Exception();

				// The same array variable is reused for the source name, destination name and
				// password, each sized exactly to the count the caller gave, with no terminator
				// assumed.
				Byte[] byts = new Byte[srcNameLen];
				Marshal.Copy(srcNamePtr,byts,0,byts.Length);
				string s = EZCryptoAPI.ByteToString(byts);
				
				byts = new Byte[dstNameLen];
				Marshal.Copy(dstNamePtr,byts,0,byts.Length);
				string d = EZCryptoAPI.ByteToString(byts);

				byts = new Byte[passwordLen];
				Marshal.Copy(passwordPtr,byts,0,byts.Length);
				string p = EZCryptoAPI.ByteToString(byts);

				RijndaelCrypto r = new RijndaelCrypto();
				// The boolean result of EncryptFile becomes 1 or 0, because the COM signature
				// carries only an int flag.
				success = (r.EncryptFile(s,d,p) == true ? 1:0);
			}
			catch(Exception e)
			{
				success = 0;
			}
		}

		public void COM_DecryptFile(
			[In]IntPtr srcNamePtr, [In]int srcNameLen,
			[In]IntPtr dstNamePtr, [In]int dstNameLen,
			[In]IntPtr passwordPtr, [In]int passwordLen,
			ref int success)
		{
			try
			{
				// Mirrors COM_EncryptFile step for step; only the RijndaelCrypto call differs.
				success = 0;

				if(srcNamePtr == IntPtr.Zero || srcNameLen <= 0)
					throw new Exception();

				if(dstNamePtr == IntPtr.Zero || dstNameLen  <= 0)
					throw new Exception();

				if(passwordPtr == IntPtr.Zero || passwordLen  <= 0)
					throw new Exception();

				Byte[] byts = new Byte[srcNameLen];
				Marshal.Copy(srcNamePtr,byts,0,byts.Length);
				string s = EZCryptoAPI.ByteToString(byts);
				
				byts = new Byte[dstNameLen];
				Marshal.Copy(dstNamePtr,byts,0,byts.Length);
				string d = EZCryptoAPI.ByteToString(byts);

				byts = new Byte[passwordLen];
				Marshal.Copy(passwordPtr,byts,0,byts.Length);
				string p = EZCryptoAPI.ByteToString(byts);

				RijndaelCrypto r = new RijndaelCrypto();
				success = (r.DecryptFile(s,d,p) == true ? 1:0);
			}
			catch(Exception e)
			{
				success = 0;
			}
		}
		
		/// <summary>
		/// encryptedLen is both the capacity passed in and the ciphertext size passed out. The data
		/// and password are copied as raw bytes, not converted to strings.
		/// </summary>
		public void COM_RijndaelEncrypt([In]IntPtr dataPtr, [In]int dataLen, 
			[In]IntPtr passwordPtr, [In]int passwordLen,
			IntPtr encryptedPtr, ref int encryptedLen)
		{
			try
			{
				if(dataPtr == IntPtr.Zero || dataLen <= 0)
					throw new Exception();

				if(passwordPtr == IntPtr.Zero || passwordLen <= 0)
					throw new Exception();

				Byte[] data = new Byte[dataLen];
				Marshal.Copy(dataPtr,data,0,data.Length);

				Byte[] password = new Byte[passwordLen];
				Marshal.Copy(passwordPtr,password,0,password.Length);

				RijndaelCrypto r = new RijndaelCrypto();
				Byte[] encrypt = r.Encrypt(data, password);

				// Size query: for example, with a 48-byte result and encryptedLen of 32, the
				// caller gets 48 back and nothing is copied. The encryption is run again in full
				// on the follow-up call.
				if(encryptedPtr == IntPtr.Zero || encrypt.Length > encryptedLen)
				{
					encryptedLen = encrypt.Length;
					return;
				}
				encryptedLen = encrypt.Length;

				Marshal.Copy(encrypt,0,encryptedPtr,encrypt.Length);
			}
			catch(Exception e)
			{
				// -1 marks failure, which cannot be confused with a real length reported by the
				// size-query branch.
				encryptedLen = -1;
			}
		}

		/// <summary>
		/// Same buffer protocol as COM_RijndaelEncrypt. A failure in r.Decrypt, such as one caused
		/// by a wrong password, lands in the catch and gives -1.
		/// </summary>
		public void COM_RijndaelDecrypt([In]IntPtr dataPtr, [In]int dataLen, 
			[In]IntPtr passwordPtr, [In]int passwordLen,
			IntPtr decryptedPtr, ref int decryptedLen)
		{
			try
			{
				if(dataPtr == IntPtr.Zero || dataLen <= 0)
					throw new Exception();

				if(passwordPtr == IntPtr.Zero || passwordLen <= 0)
					throw new Exception();

				Byte[] data = new Byte[dataLen];
				Marshal.Copy(dataPtr,data,0,data.Length);

				Byte[] password = new Byte[passwordLen];
				Marshal.Copy(passwordPtr,password,0,password.Length);

				RijndaelCrypto r = new RijndaelCrypto();
				Byte[] decrypt = r.Decrypt(data, password);

				if(decryptedPtr == IntPtr.Zero || decrypt.Length > decryptedLen)
				{
					decryptedLen = decrypt.Length;
					return;
				}
				decryptedLen = decrypt.Length;

				Marshal.Copy(decrypt,0,decryptedPtr,decrypt.Length);
			}
			catch(Exception e)
			{
				decryptedLen = -1;
			}
		}
		
		public void COM_GenerateCryptoRandomBuffer(int len, IntPtr bufferPtr, ref int bufferLen)
		{
			try
			{
				// len goes to the generator unchecked. A size-query call still generates a buffer
				// and then discards it, and the filling call generates its own.
				Byte[] b = EZCryptoAPI.GenerateCryptoRandomBuffer(len);

				if(bufferPtr == IntPtr.Zero || b.Length > bufferLen)
				{
					bufferLen = b.Length;
					return;
				}
				bufferLen = b.Length;
				Marshal.Copy(b,0,bufferPtr,b.Length);
			}
			catch(Exception e)
			{
				bufferLen = -1;
			}
		}

		/// <summary>
		/// The serial string is converted with StringToByte, so serialLen counts bytes in that
		/// encoding, not characters.
		/// </summary>
		public void COM_GetMotherboardSerialNumber(IntPtr serialPtr, ref int serialLen)
		{
			try
			{
				string s = EZCryptoAPI.GetMotherboardSerialNumber();
				Byte[] b = EZCryptoAPI.StringToByte(s);

				if(serialPtr == IntPtr.Zero || b.Length > serialLen)
				{
					serialLen = b.Length;
					return;
				}
				serialLen = b.Length;
				Marshal.Copy(b,0,serialPtr,b.Length);
			}
			catch(Exception e)
			{
				serialLen = -1;
			}
		}

		/// <summary>
		/// Same size-query and -1 failure protocol as the motherboard serial method.
		/// </summary>
		public void COM_GetProcessorSerialNumber(IntPtr serialPtr, ref int serialLen)
		{
			try
			{
				string s = EZCryptoAPI.GetProcessorSerialNumber();
				Byte[] b = EZCryptoAPI.StringToByte(s);

				if(serialPtr == IntPtr.Zero || b.Length > serialLen)
				{
					serialLen = b.Length;
					return;
				}
				serialLen = b.Length;
				Marshal.Copy(b,0,serialPtr,b.Length);
			}
			catch(Exception e)
			{
				serialLen = -1;
			}
		}

		public void COM_SHA1HMAC([In]IntPtr challangePtr, [In] int challangeLen, 
			[In]IntPtr keyPtr, [In]int keyLen, 
			IntPtr hmac, ref int hashLen)
		{
			string s = null;
			string k = null;
			try
			{
				// Bad pointers or lengths return 0 rather than -1, so the caller can tell rejected
				// arguments apart from a failure inside the HMAC computation.
				if(challangePtr == IntPtr.Zero || challangeLen <= 0 ||
					keyPtr == IntPtr.Zero || keyLen <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] cary = new Byte[challangeLen];
				Marshal.Copy(challangePtr,cary,0,cary.Length);
				// The challenge and key are decoded to strings before hashing, so the key material
				// actually used depends on how ByteToString decodes these bytes.
				s = EZCryptoAPI.ByteToString(cary);

				Byte[] kary = new Byte[keyLen];
				Marshal.Copy(keyPtr,kary,0,kary.Length);
				k = EZCryptoAPI.ByteToString(kary);

				Byte[] h = EZCryptoAPI.SHA1HMAC(s,k);

				// hashLen works as in the other methods: it is the capacity on entry and the
				// digest length on return, and nothing is copied if the buffer is too small.
				if(hmac == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hmac,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		public void COM_MD5HMAC([In]IntPtr challangePtr, [In] int challangeLen, 
			[In]IntPtr keyPtr, [In]int keyLen, 
			IntPtr hmac, ref int hashLen)
		{
			string s = null;
			string k = null;
			try
			{
				// Same as COM_SHA1HMAC; only the EZCryptoAPI HMAC function called differs.
				if(challangePtr == IntPtr.Zero || challangeLen <= 0 ||
					keyPtr == IntPtr.Zero || keyLen <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] cary = new Byte[challangeLen];
				Marshal.Copy(challangePtr,cary,0,cary.Length);
				s = EZCryptoAPI.ByteToString(cary);

				Byte[] kary = new Byte[keyLen];
				Marshal.Copy(keyPtr,kary,0,kary.Length);
				k = EZCryptoAPI.ByteToString(kary);

				Byte[] h = EZCryptoAPI.MD5HMAC(s,k);

				if(hmac == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hmac,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		public void COM_GetGinaUserInfo(
			IntPtr hintPassPtr, int hintPassLen, 
			IntPtr userNamePtr, ref int userNameLen,
			IntPtr passwordPtr, ref int passwordLen, 
			ref int success)
		{
			try
			{
				// success starts at 1, and only the catch block clears it, so every failure path
				// below has to throw.
				success = 1;

				if(hintPassPtr == IntPtr.Zero || hintPassLen <= 0)
					throw new Exception();

				// Both output buffers must hold at least 256 bytes before any lookup is attempted.
				// A smaller capacity fails at once, with the lengths left as the caller passed
				// them.
				if(userNamePtr == IntPtr.Zero || userNameLen < 256)
					throw new Exception();

				if(passwordPtr == IntPtr.Zero || passwordLen < 256)
					throw new Exception();

				Byte[] byts = new Byte[hintPassLen];
				Marshal.Copy(hintPassPtr,byts,0,byts.Length);
				string hp = EZCryptoAPI.ByteToString(byts);
				string un,pw;

				// The hint password selects the stored account. A false return becomes an
				// exception, so success ends up 0.
				if(!EZCryptoAPI.GetGinaUserInfo(hp,out un,out pw))
					throw new Exception();

				Byte[] unByts = EZCryptoAPI.StringToByte(un);
				Byte[] pwByts = EZCryptoAPI.StringToByte(pw);

				// When either result does not fit, both needed lengths are written before
				// throwing. For example, a 300-byte user name with userNameLen 512 and a 10-byte
				// password with passwordLen 256 both fit, so both are copied.
				if(unByts.Length > userNameLen || pwByts.Length > passwordLen)
				{
					userNameLen = unByts.Length;
					passwordLen = pwByts.Length;
					throw new Exception();
				}

				// Lengths are updated to the actual byte counts copied; the buffers are not
				// zero-terminated here.
				userNameLen = unByts.Length;
				Marshal.Copy(unByts,0,userNamePtr,unByts.Length);

				passwordLen = pwByts.Length;
				Marshal.Copy(pwByts,0,passwordPtr,pwByts.Length);
			}
			catch(Exception e)
			{
				success = 0;
			}
		}

		public void COM_GetGinaHints(IntPtr bufferPtr, ref int bufferLen)
		{
			try
			{
				string h = null;
				EZCryptoAPI.GetGinaHints(out h);
				// A null or empty hint string counts as failure and returns -1, not a zero length.
				if(h == null || h == string.Empty)
					throw new Exception();

				Byte[] byts = EZCryptoAPI.StringToByte(h);

				// Same size-query rule as the hash methods: a null pointer or too small a length
				// returns the needed size without copying.
				if(bufferPtr == IntPtr.Zero || byts.Length > bufferLen)
				{
					bufferLen = byts.Length;
					return;
				}
				bufferLen = byts.Length;

				Marshal.Copy(byts,0,bufferPtr,byts.Length);
			}
			catch(Exception e)
			{
				bufferLen = -1;
			}
		}

		public void COM_GetGinaSettings(IntPtr bufferPtr, int bufferLen, 
			ref int allowOtherUsers, ref int AllowShutdown)
		{
			// The settings are a base64 string stored under HKEY_LOCAL_MACHINE\Software. It is
			// decrypted with a key built into this method, parsed as XML into this DataSet, and
			// read from the first row of Settings_Table.
			DataSet ds = new DataSet("EZLogonSettings");
			RegistryKey rLM = null;
			RegistryKey rk = null;

			try
			{
				// Opened read-only. If either key is missing, the next dereference throws, and the
				// empty catch leaves every output untouched.
				rLM = Registry.LocalMachine.OpenSubKey("Software",false);
				rk = rLM.OpenSubKey("ZenroLiaLogon");
				string s = (string)rk.GetValue("default");
				byte[] byts = EZCryptoAPI.Base64Decode(s);

				RijndaelCrypto r = new RijndaelCrypto();
				byts = r.Decrypt(byts, EZCryptoAPI.StringToByte("YOUR_ENCRYPTION_KEY"));
				s = EZCryptoAPI.ByteToString(byts);

				TextReader tr = new StringReader(s);
				ds.ReadXml(tr);
				s = (string)ds.Tables["Settings_Table"].Rows[0]["Language"];
				
				byts = EZCryptoAPI.StringToByte(s);
				// The language bytes are copied only when the buffer is strictly larger than both
				// the character count and the byte count, which leaves room for a terminator if
				// the caller zeroed the buffer.
				if(bufferPtr != IntPtr.Zero && bufferLen > s.Length && bufferLen > byts.Length)
				{
					bufferLen = s.Length;
					Marshal.Copy(byts,0,bufferPtr,byts.Length);
				}

				s = (string)ds.Tables["Settings_Table"].Rows[0]["AllowShutdown"];
				// Only the exact text "1" enables the flag; any other stored value gives 0.
				AllowShutdown = ((s != null) &&(s == "1")) ? 1 : 0;

				s = (string)ds.Tables["Settings_Table"].Rows[0]["AllowOtherUsers"];
				allowOtherUsers = ((s != null) &&(s == "1")) ? 1 : 0;
			}
			catch(Exception e)
			{}

			// Runs after the try in every case, because the catch swallows all exceptions, so both
			// registry handles are released on success and on failure.
			if(rk != null)
				rk.Close();

			if(rLM != null)
				rLM.Close();
		}

		#region File hash

		public void COM_MD5FileHash([In]IntPtr ptrPath, [In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				// The path arrives as bytes and is decoded with ByteToString. A null pointer or
				// non-positive length returns 0 without touching the file system.
				if(ptrPath == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] path = new Byte[len];
				Marshal.Copy(ptrPath,path,0,path.Length);
				Byte[] h = EZCryptoAPI.MD5FileHash(EZCryptoAPI.ByteToString(path));

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		/// <summary>
		/// Same flow as COM_MD5FileHash. An unreadable or missing file surfaces as an exception and
		/// gives -1.
		/// </summary>
		public void COM_SHA512FileHash([In]IntPtr ptrPath, [In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				if(ptrPath == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] path = new Byte[len];
				Marshal.Copy(ptrPath,path,0,path.Length);
				Byte[] h = EZCryptoAPI.SHA512FileHash(EZCryptoAPI.ByteToString(path));

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		/// <summary>
		/// Same flow as COM_MD5FileHash; only the digest function differs.
		/// </summary>
		public void COM_SHA256FileHash([In]IntPtr ptrPath, [In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				if(ptrPath == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] path = new Byte[len];
				Marshal.Copy(ptrPath,path,0,path.Length);
				Byte[] h = EZCryptoAPI.SHA256FileHash(EZCryptoAPI.ByteToString(path));

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		/// <summary>
		/// Same flow as COM_MD5FileHash; only the digest function differs.
		/// </summary>
		public void COM_SHA1FileHash([In]IntPtr ptrPath, [In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				if(ptrPath == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] path = new Byte[len];
				Marshal.Copy(ptrPath,path,0,path.Length);
				Byte[] h = EZCryptoAPI.SHA1FileHash(EZCryptoAPI.ByteToString(path));

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}
		#endregion

		#region Array Hash

		/// <summary>
		/// Hashes the caller's bytes directly, with no string conversion. If the digest is 64
		/// bytes, as a SHA-512 digest is, a caller passing hashLen 32 gets 64 back and must call
		/// again.
		/// </summary>
		public void COM_SHA512Hash([In]IntPtr ptr,[In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				if(ptr == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] buffer = new Byte[len];
				Marshal.Copy(ptr,buffer,0,buffer.Length);
				Byte[] h = EZCryptoAPI.SHA512Hash(buffer);

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		/// <summary>
		/// Same validation, size-query and -1 failure rules as COM_SHA512Hash.
		/// </summary>
		public void COM_SHA256Hash([In]IntPtr ptr,[In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				if(ptr == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] buffer = new Byte[len];
				Marshal.Copy(ptr,buffer,0,buffer.Length);
				Byte[] h = EZCryptoAPI.SHA256Hash(buffer);

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		/// <summary>
		/// Same validation, size-query and -1 failure rules as COM_SHA512Hash.
		/// </summary>
		public void COM_SHA1Hash([In]IntPtr ptr,[In]int len, IntPtr hash,ref int hashLen)
		{
			try
			{
				if(ptr == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] buffer = new Byte[len];
				Marshal.Copy(ptr,buffer,0,buffer.Length);
				Byte[] h = EZCryptoAPI.SHA1Hash(buffer);

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}

		/// <summary>
		/// Same validation, size-query and -1 failure rules as COM_SHA512Hash. A zero-length input
		/// is rejected with hashLen 0 rather than hashed as an empty message.
		/// </summary>
		public void COM_MD5Hash([In]IntPtr ptr,[In]int len, IntPtr hash, ref int hashLen)
		{
			try
			{
				if(ptr == IntPtr.Zero || len <= 0)
				{
					hashLen = 0;
					return;
				}

				Byte[] buffer = new Byte[len];
				Marshal.Copy(ptr,buffer,0,buffer.Length);
				Byte[] h = EZCryptoAPI.MD5Hash(buffer);

				if(hash == IntPtr.Zero || h.Length > hashLen)
				{
					hashLen = h.Length;
					return;
				}
				hashLen = h.Length;
				Marshal.Copy(h,0,hash,h.Length);
			}
			catch(Exception e)
			{
				hashLen = -1;
			}
		}
		#endregion
	}
	#endregion	
}
#endregion
