/*
 * Keeps two DataSets and moves them to and from encrypted files. The first is a vault of
 * locations, hints, a virtual-folder key and options. It is saved under a random content key,
 * which is wrapped by a password built from hint keys and, optionally, by an admin password. The
 * second is a directory that maps hash names to Base64 file names, sizes and write times for files
 * kept encrypted in a storage folder. Every storage and directory encryption takes its key from
 * GetVirtualFolderKey, which reads CurrentDataSet, so a vault must be initialized or loaded before
 * any of those calls. Registration fields are checked by RSA signature, and the stored signature
 * also serves as the key for each file's hints field.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Windows.Forms;

using EZCrypto;
using static Utilities.DataObjectEx;


namespace Utilities
{
	public class CryptoSafeData
	{
		/// <summary>
		/// Set by LoadCurrentDataSet to "1.1" for a file without a version column, otherwise to the
		/// decoded stored version, or to File_Version when that decodes to empty.
		/// </summary>
		public string LoadedFileVersion = "2.0";

		/// <summary>
		/// Raised by directory edits and by AddFileToCryptoStorage. Cleared by
		/// LoadCryptoStorageDataSet and by a SaveCryptoStorageDataSet that completes.
		/// </summary>
		public bool CryptoStorageDataSetChanged = false;
		/// <summary>
		/// The same table name holds the in-memory directory and also the single-cell wrapper that
		/// SaveCryptoStorageDataSet writes around it.
		/// </summary>
		public const string Directory_Table = "Directory_Table";
		public const string Field_UniqueHash = "UniqueName";
		public const string Field_FileName = "FileName";
		public const string Field_FileSize = "FileSize";
		public const string Field_WriteTime = "WriteTime";

		/// <summary>
		/// The registration strings hold the Base64 text exactly as stored in a file, and
		/// GetRegistrationInfo decodes them. IsRegistered becomes true only after a signature check
		/// passes.
		/// </summary>
		public bool IsRegistered = false;
		public string Registered_Email = "";
		public string Registered_Date = "";
		public string Registered_Signature = "";

		public MultiLanguage MultiLanguageData = null;


		/// <summary>
		/// The decrypted hints string of the last loaded vault, with names joined by " + ".
		/// GenerateHintsPassword reads it to avoid reusing those hints.
		/// </summary>
		private string LastHintSet = "";

		/// <summary>
		/// Undoes the Base64 encoding applied to directory file names and write times. It decodes
		/// to bytes and then turns the bytes into text with EZCryptoAPI.
		/// </summary>
		public static string FromBase64(string data)
		{
			string sBuf = "";
			byte[] btData = EZCryptoAPI.Base64Decode(data);
			sBuf = EZCryptoAPI.ByteToString(btData);
			return sBuf;
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted DataTable.Select filter.
		/// For example, ab'c becomes ab''c, and the filter reads UniqueName= 'ab''c'.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return (value == null) ? null : value.Replace("'", "''");
		}

		public const string Locations_Table = "Locations_Table";
		public const string Field_Location = "Location";
		public const string Field_Password = "Password";
		public const string Field_Id = "Id";
		public const string Field_Note1 = "Note1";
		public const string Field_Note2 = "Note2";
		public const string Field_Remarks = "Remarks";

		public const string Hints_Table = "Hints_Table";
		public const string Field_Hint = "Hint";
		public const string Field_HintKey = "HintKey";

		public const string Options_Table = "Options_Table";
		public const string Field_EnableAdmin = "EnableAdmin";
		public const string Field_AdminPassword = "AdminPassword";

		/// <summary>
		/// Files store the string value, which differs from the constant's name. Renaming the
		/// string would stop saved options from being read.
		/// </summary>
		public const string Field_DisplayTrayIcon = "DisplayTrayIco";
		public const string Field_HotKeyAlt = "HotKeyAlt";
		public const string Field_HotKeyCrl = "HotKeyCrl";
		public const string Field_HotKeyShift = "HotKeyShift";
		public const string Field_HotKeyWin = "HotKeyWin";
		public const string Field_HotKeyChar = "HotKeyChar";

		public const string VirtualFolder_Table = "VirtualFolder_Table";
		public const string Field_VirtualFolderKey = "VirtualFolderKey";

		/// <summary>
		/// The outer vault file has one row in this table, and every field in that row holds a
		/// Base64 string.
		/// </summary>
		public const string CryptoSafeFile_Table = "CryptoSafeFile";
		public const string Field_Registered_Email = "Registered_Email";
		public const string Field_Registered_Signature = "Registered_Signature";
		public const string Field_Registered_Date = "Registered_Date";

		public const string Field_File_Version = "File_Version";

		public const string Field_Hints = "Hints";
		public const string Field_Admin = "Admin";

		public const string Field_Crypto = "Crypto";
		public const string Field_Hash = "Hash";

		public const string Field_DataSet = "DataSet";

		/// <summary>
		/// Written, Base64-encoded, into every vault file that UpdateCryptoSafeFile saves.
		/// </summary>
		public const string File_Version = "2.0";

		/// <summary>
		/// All four directory columns are strings, so FileSize is kept as decimal text and parsed
		/// back by GetCryptoFileProperty.
		/// </summary>
		private DataSet GetCryptoStorageDataset()
		{
			DataSet dsRet = new DataSet("CryptoStorageDataset");
			DataTable dt = dsRet.Tables.Add(Directory_Table);
			dt.Columns.Add(Field_UniqueHash, typeof(System.String));
			dt.Columns.Add(Field_FileName, typeof(System.String));
			dt.Columns.Add(Field_FileSize, typeof(System.String));
			dt.Columns.Add(Field_WriteTime, typeof(System.String));
			return dsRet;
		}

		/// <summary>
		/// Returns the item exactly as constructed when no row matches, and reads only the first
		/// match. A size or write time that fails to parse is skipped and keeps its default. The
		/// write time was written with DateTime.ToString and is read with DateTime.Parse, both
		/// under the current culture.
		/// </summary>
		public DataObjectItem GetCryptoFileProperty(string filehash)
		{
			DataObjectItem dii = new DataObjectItem();

			// Every directory method creates an empty directory lazily, so calls made before
			// LoadCryptoStorageDataSet work on an empty table instead of throwing.
			if (mCryptoStorageDataSet == null)
			{
				mCryptoStorageDataSet = GetCryptoStorageDataset();
			}

			string sFind = Field_UniqueHash + "= '" + EscapeFilterValue(filehash) + "'";

			DataRow[] drFind = mCryptoStorageDataSet.Tables[Directory_Table].Select(sFind);

			if ((drFind == null) || (drFind.Length == 0))
			{
				return dii;
			}
			else
			{
				dii.HashName = filehash;
				dii.FileName = FromBase64((string)drFind[0][Field_FileName]);
				try
				{
					dii.FileSize = Convert.ToInt64((string)drFind[0][Field_FileSize]);
				}
				catch (System.Exception)
				{
				}

				try
				{
					dii.WriteTime = DateTime.Parse(FromBase64((string)drFind[0][Field_WriteTime]));
				}
				catch (System.Exception)
				{
				}
				return dii;
			}
		}

		/// <summary>
		/// Only the Base64 file name changes. The hash name, and so the encrypted file on disk,
		/// stays the same. Returns oldhash on success and "" when no row matches.
		/// </summary>
		public string RenameCryptoStorageItem(string filename, string oldhash)
		{
			if (mCryptoStorageDataSet == null)
			{
				mCryptoStorageDataSet = GetCryptoStorageDataset();
			}

			string sFind = Field_UniqueHash + "= '" + EscapeFilterValue(oldhash) + "'";

			DataRow[] drFind = mCryptoStorageDataSet.Tables[Directory_Table].Select(sFind);

			if ((drFind == null) || (drFind.Length == 0))
			{
				return "";
			}

			drFind[0][Field_FileName] = EZCryptoAPI.Base64Encode(filename);
			CryptoStorageDataSetChanged = true;
			return oldhash;
		}

		/// <summary>
		/// Returns the decoded file name of the first matching row, or "" when there is none.
		/// </summary>
		public string GetCryptoStorageFileName(string hash)
		{
			string sRet = "";

			if (mCryptoStorageDataSet == null)
			{
				mCryptoStorageDataSet = GetCryptoStorageDataset();
			}

			string sFind = Field_UniqueHash + "= '" + EscapeFilterValue(hash) + "'";

			DataRow[] drFind = mCryptoStorageDataSet.Tables[Directory_Table].Select(sFind);

			if ((drFind == null) || (drFind.Length == 0))
			{
				return sRet;
			}

			sRet = FromBase64((string)drFind[0][Field_FileName]);
			return sRet;
		}

		/// <summary>
		/// Removes only the first matching row and leaves the encrypted file on disk untouched.
		/// </summary>
		public void RemoveCryptoStorageFileName(string hash)
		{
			if (mCryptoStorageDataSet == null)
			{
				mCryptoStorageDataSet = GetCryptoStorageDataset();		
			}

			string sFind = Field_UniqueHash + "= '" + EscapeFilterValue(hash) + "'";

			DataRow[] drFind = mCryptoStorageDataSet.Tables[Directory_Table].Select(sFind);

			if ((drFind == null) || (drFind.Length == 0))
			{
				return;
			}

			mCryptoStorageDataSet.Tables[Directory_Table].Rows.Remove(drFind[0]);
			CryptoStorageDataSetChanged = true;
			return;
		}

		/// <summary>
		/// Duplicates are not checked. Adding the same HashName twice gives two rows, and the
		/// lookups above then see only the first. The name and write time are stored as Base64, and
		/// the size as plain decimal text.
		/// </summary>
		public void AddCryptoStorageFileName(DataObjectItem lvitag)
		{
			if (mCryptoStorageDataSet == null)
			{
				mCryptoStorageDataSet = GetCryptoStorageDataset();
			}

			DataTable dt = null;
			DataRow dr = null;

			dt = mCryptoStorageDataSet.Tables[Directory_Table];
			dr = dt.NewRow();
			dt.Rows.Add(dr);

			dr[Field_UniqueHash] = lvitag.HashName;
			dr[Field_FileName] = EZCryptoAPI.Base64Encode(lvitag.FileName);
			dr[Field_FileSize] = lvitag.FileSize.ToString();
			dr[Field_WriteTime] = EZCryptoAPI.Base64Encode(lvitag.WriteTime.ToString());

			CryptoStorageDataSetChanged = true;
			return;
		}

		/// <summary>
		/// Reverses EncryptExecIconToDisk. It reads the whole file, decrypts it with the
		/// virtual-folder key and skips gzip, unlike DecryptFromDisk. Any exception returns null.
		/// </summary>
		public byte[] DecryptExecIconFromDisk(string dstPath)
		{
			byte[] btRet = null;

			string key = GetVirtualFolderKey();

			FileStream fs = null;
			try
			{
				fs = new FileStream(dstPath, FileMode.Open, FileAccess.Read);
				btRet = new byte[fs.Length];
				fs.Read(btRet, 0, btRet.Length);

				EZCrypto.RijndaelCrypto rc = new RijndaelCrypto();
				btRet = rc.Decrypt(btRet, EZCryptoAPI.StringToByte(key));
			}
			catch (System.Exception)
			{
				btRet = null;
			}
			// Without a using block, the stream is closed here, after both the success path and
			// the failure path.
			if (fs != null)
			{
				fs.Close();
			}
			return btRet;
		}
		/// <summary>
		/// Encrypts all bytes of ms (ToArray ignores Position). The file is opened only after
		/// encryption succeeds, so a failed encryption leaves an existing file as it was. Errors
		/// are swallowed, and the caller gets no result.
		/// </summary>
		public void EncryptExecIconToDisk(MemoryStream ms, string dstPath)
		{
			string key = GetVirtualFolderKey();

			FileStream fs = null;
			try
			{
				byte[] buf = ms.ToArray();

				EZCrypto.RijndaelCrypto rc = new RijndaelCrypto();
				buf = rc.Encrypt(buf, EZCryptoAPI.StringToByte(key));

				fs = new FileStream(dstPath, FileMode.Create, FileAccess.Write);
				fs.Write(buf, 0, buf.Length);
			}
			catch (System.Exception)
			{
			}
			if (fs != null)
			{
				fs.Close();
			}
		}


		/// <summary>
		/// Reverses AddFileToCryptoStorage by decrypting first and then gunzipping. The stream is
		/// rewound so callers read from the start. Any failure returns null.
		/// </summary>
		public MemoryStream DecryptFromDisk(string srcPath)
		{
			string key = GetVirtualFolderKey();
			MemoryStream msRet = null;
			try
			{
				msRet = EZCrypto.RijndaelCrypto.DecryptFileToMemoryStream(srcPath, key);
				msRet = EZCryptoAPI.GZipDecompressMemoryToMemory(msRet);
				msRet.Seek(0, SeekOrigin.Begin);
			}
			catch (System.Exception)
			{
				msRet = null;
			}
			return msRet;
		}

		/// <summary>
		/// Same order as DecryptFromDisk, but the decompressed output goes to dstPath. Returns the
		/// decompressor's result, or false on an exception.
		/// </summary>
		public bool DecryptFileToTempFolder(string srcPath, string dstPath)
		{
			string key = GetVirtualFolderKey();

			try
			{
				MemoryStream msTemp = EZCrypto.RijndaelCrypto.DecryptFileToMemoryStream(srcPath, key);
				return EZCryptoAPI.GZipDecompressMemoryToFile(msTemp, dstPath);
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Gzips the source into memory, then encrypts it to dstPath with the virtual-folder key.
		/// No directory row is added here.
		/// </summary>
		public bool AddFileToCryptoStorage(string srcPath, string dstPath)
		{
			string key = GetVirtualFolderKey();
			bool success = false;
			try
			{
				MemoryStream msTemp = EZCryptoAPI.GZipCompressFileToMemory(srcPath);
				EZCrypto.RijndaelCrypto rc = new RijndaelCrypto();
				// A source that cannot be read leaves the stored file as it was.
				success = msTemp != null && rc.EncryptMemoryStreamToFile(msTemp, dstPath, key);
			}
			catch (System.Exception)
			{
			}
			// The flag is raised whether or not the write succeeded.
			CryptoStorageDataSetChanged = true;
			return success;
		}
		/// <summary>
		/// The outer XML has a Directory_Table with one row, and its "Directory" cell holds Base64
		/// of the encrypted inner XML. The inner XML is decrypted with the virtual-folder key and
		/// read into a fresh directory schema.
		/// </summary>
		public void LoadCryptoStorageDataSet(string filenamepath)
		{
			string sXml = "";
			// Cleared first, so a successful load makes this path writable again.
			mCryptoStorageUnreadPath = null;
			try
			{
				DataSet dsTemp = new DataSet("CryptoStorageDirectoryDataset");
				dsTemp.ReadXml(filenamepath);
				byte[] btTemp = EZCryptoAPI.Base64Decode((string)(dsTemp.Tables[Directory_Table].Rows[0]["Directory"]));

				string key = GetVirtualFolderKey();
				EZCrypto.RijndaelCrypto rc = new RijndaelCrypto();
				btTemp = rc.Decrypt(btTemp, EZCryptoAPI.StringToByte(key));

				sXml = EZCryptoAPI.ByteToString(btTemp);
				TextReader tr = new StringReader(sXml);

				mCryptoStorageDataSet = GetCryptoStorageDataset();
				mCryptoStorageDataSet.ReadXml(tr);
			}
			catch (System.Exception)
			{
				// Any failure, a missing file included, leaves an empty directory, so later
				// lookups miss instead of throwing.
				mCryptoStorageDataSet = GetCryptoStorageDataset();
				// A directory file that exists but does not load is not overwritten by this list.
				if (File.Exists(filenamepath)) mCryptoStorageUnreadPath = filenamepath;
			}
			// Cleared so that a freshly loaded or empty directory does not count as edited.
			CryptoStorageDataSetChanged = false;
		}
		/// <summary>
		/// Writes in the format LoadCryptoStorageDataSet reads. It does nothing when no directory
		/// exists yet, or when the target is the remembered unreadable path (compared as plain
		/// strings). Errors are swallowed, and the changed flag then stays set.
		/// </summary>
		public void SaveCryptoStorageDataSet(string filenamepath)
		{
			if (mCryptoStorageDataSet == null || filenamepath == mCryptoStorageUnreadPath)
			{
				return;
			}

			try
			{
				string key = GetVirtualFolderKey();

				DataSet dsTemp = new DataSet("CryptoStorageDirectoryDataset");
				DataTable dtTemp = dsTemp.Tables.Add(Directory_Table);
				dtTemp.Columns.Add("Directory", typeof(System.String));				
				DataRow drTemp = dtTemp.NewRow();
				dtTemp.Rows.Add(drTemp);

				// GetXml writes only data, and the loader reads it into a pre-built schema, so
				// every column stays a string.
				string sTemp = mCryptoStorageDataSet.GetXml();
				byte[] btTemp = EZCryptoAPI.StringToByte(sTemp);

				EZCrypto.RijndaelCrypto rc = new RijndaelCrypto();
				btTemp = rc.Encrypt(btTemp, EZCryptoAPI.StringToByte(key));

				drTemp["Directory"] = EZCryptoAPI.Base64Encode(btTemp);
				dsTemp.WriteXml(filenamepath);
				CryptoStorageDataSetChanged = false;
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// The key is Base64 text that the embedded public key decrypts. The result is split on
		/// '\r' into Base64 email, date and signature. The signed message is the decoded email, a
		/// space and the decoded date. Fewer than three parts throws, and the catch returns false.
		/// A failed check leaves the current registration unchanged.
		/// </summary>
		public bool ApplyActivationKey(string encryptedkey)
		{
			bool bRet = false;
			try
			{
				RSAEncryption rce = new RSAEncryption();
				rce.PublicKeyXML = "<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
				byte[] btTemp = EZCryptoAPI.Base64Decode(encryptedkey);
				btTemp = rce.PublicDecryption(btTemp);
				string sTemp = EZCryptoAPI.ByteToString(btTemp);
				
				string[] saTemp = sTemp.Split('\r');				

				btTemp = EZCryptoAPI.Base64Decode(saTemp[0]);
				sTemp = EZCryptoAPI.ByteToString(btTemp);
				btTemp = EZCryptoAPI.Base64Decode(saTemp[1]);
				sTemp = sTemp + " " + EZCryptoAPI.ByteToString(btTemp);



				btTemp = EZCryptoAPI.Base64Decode(saTemp[2]);
				RSACrypto pk = new RSACrypto();
				pk.PublicKeyXML = "<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

				// On success the fields keep the parts in Base64 form, the same form the vault
				// file stores.
				if (pk.VerifySignature(EZCryptoAPI.StringToByte(sTemp), btTemp))
				{
					Registered_Email = saTemp[0];
					Registered_Date = saTemp[1];
					Registered_Signature = saTemp[2];
					IsRegistered = true;

					bRet = true;
				}
			}
			catch (System.Exception)
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Builds a one-row outer-file schema pre-filled with built-in registration values. When
		/// registered, the current values replace them. Otherwise the built-in values are copied
		/// into the registration fields, and callers call this only to get that reset.
		/// </summary>
		private DataSet InitializePasswordFileDataset()
		{
			DataSet dsRet = new DataSet("CryptoSafeFileDataSet");
			DataTable dtTemp = new DataTable(CryptoSafeFile_Table);
			dsRet.Tables.Add(dtTemp);

			dtTemp.Columns.Add(Field_Registered_Email, typeof(System.String));
			dtTemp.Columns.Add(Field_Registered_Signature, typeof(System.String));
			dtTemp.Columns.Add(Field_Registered_Date, typeof(System.String));
			dtTemp.Columns.Add(Field_File_Version, typeof(System.String));
			dtTemp.Columns.Add(Field_Hints, typeof(System.String));
			dtTemp.Columns.Add(Field_Admin, typeof(System.String));
			dtTemp.Columns.Add(Field_Crypto, typeof(System.String));
			dtTemp.Columns.Add(Field_Hash, typeof(System.String));
			dtTemp.Columns.Add(Field_DataSet, typeof(System.String));

			DataRow drTemp = dtTemp.NewRow();
			dtTemp.Rows.Add(drTemp);

			// These preset strings are stored as given, and nothing here decodes or checks them.
			drTemp[Field_Registered_Email] = "bm90LXJlZ2lzdGVyZWRAZXotcHJpdmFjeS5uZXQ=";
			drTemp[Field_Registered_Date] = "MTIvMi8yMDA5IDQ6MTc6MzMgUE0g";
			drTemp[Field_Registered_Signature] = "nBe1en7GhZJkfCOkAn6W/9eWgea+6VbqsNo4XIcEOrAe4yEGLuzhfeOrW1nbnb4Vyacw3eDyvlFKaHwQNfD6x3GqnEK6Oq0dIxzXCHH7He2CAKznpK7KMBRotlJZfJCQ5ylh2UTfHVYzq2BsKsyfkOMijbr2XRu225p/DuvmUww=";
			drTemp[Field_File_Version] = EZCryptoAPI.Base64Encode(File_Version);

			if (IsRegistered)
			{
				drTemp[Field_Registered_Email] = Registered_Email;
				drTemp[Field_Registered_Date] = Registered_Date;
				drTemp[Field_Registered_Signature] = Registered_Signature;
			}
			else
			{
				Registered_Email = (string)drTemp[Field_Registered_Email];
				Registered_Date = (string)drTemp[Field_Registered_Date];
				Registered_Signature = (string)drTemp[Field_Registered_Signature];
			}
			return dsRet;
		}
		/// <summary>
		/// First resets unregistered fields to the built-in values. It then checks the file row's
		/// signature over the decoded email, a space and the decoded date. On a pass the file's
		/// values are adopted. On a fail the row in theCryptoFile is overwritten with the in-memory
		/// values. Exceptions return false.
		/// </summary>
		public bool VerifyRegistration(ref string signature, DataSet theCryptoFile)
		{
			signature = "";
			bool bRet = false;
			try
			{
				InitializePasswordFileDataset();
				DataRow dr = theCryptoFile.Tables[CryptoSafeFile_Table].Rows[0];

				string sTemp = (string)dr[Field_Registered_Email];				
				byte[] btTemp = EZCryptoAPI.Base64Decode(sTemp);
				string sTemp2 = EZCryptoAPI.ByteToString(btTemp);

				sTemp = (string)dr[Field_Registered_Date];
				btTemp = EZCryptoAPI.Base64Decode(sTemp);
				sTemp2 = sTemp2 + " " + EZCryptoAPI.ByteToString(btTemp);

				btTemp = EZCryptoAPI.Base64Decode((string)dr[Field_Registered_Signature]);
				RSACrypto pk = new RSACrypto();
				pk.PublicKeyXML = "<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
				if (pk.VerifySignature(EZCryptoAPI.StringToByte(sTemp2), btTemp))
				{
					Registered_Email = (string)dr[Field_Registered_Email];
					Registered_Date = (string)dr[Field_Registered_Date];
					Registered_Signature = (string)dr[Field_Registered_Signature];
					IsRegistered = true;
					bRet = true;
				}
				else
				{
					dr[Field_Registered_Email] = Registered_Email;
					dr[Field_Registered_Date] = Registered_Date;
					dr[Field_Registered_Signature] = Registered_Signature;
					IsRegistered = false;
				}

				// Read after the row has been reconciled. A file whose signature fails therefore
				// yields the in-memory signature, which callers use as the hints key.
				signature = (string)dr[Field_Registered_Signature];

			}
			catch (System.Exception) 
			{
				bRet = false;
			}
			return bRet;
		}
		/// <summary>
		/// Runs the reset first, so an unregistered state reports the decoded built-in email and
		/// date.
		/// </summary>
		public void GetRegistrationInfo(ref string email, ref string date)
		{
			InitializePasswordFileDataset();
			byte[] btTemp = EZCryptoAPI.Base64Decode(Registered_Email);
			email = EZCryptoAPI.ByteToString(btTemp);

			btTemp = EZCryptoAPI.Base64Decode(Registered_Date);
			date = EZCryptoAPI.ByteToString(btTemp);
		}
		/// <summary>
		/// Reads the file and checks it. Changes that VerifyRegistration makes to the loaded
		/// DataSet are discarded, so the file on disk is not rewritten.
		/// </summary>
		public bool VerifyRegistration(ref string signature, string filepath)
		{
			signature = "";
			bool bRet = false;
			try
			{
				DataSet dsTemp = new DataSet("CryptoSafeFileDataSet");
				dsTemp.ReadXml(filepath);
				bRet = VerifyRegistration(ref signature, dsTemp);
			}
			catch(System.Exception)
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Builds a fresh outer row, encrypts hints, Base64-encodes the byte arrays and overwrites
		/// filepath. This is the only place that clears the vault's changed flag.
		/// </summary>
		private void UpdateCryptoSafeFile(
			string filepath
			, string hints
			, byte[] adminpassword
			, byte[] sessionid
			, byte[] hash
			, byte[] xml)
		{
			DataRow drTemp = null;

			DataSet dsTemp = InitializePasswordFileDataset();
			if (dsTemp.Tables[CryptoSafeFile_Table].Rows.Count == 0)
			{
				DataTable dttTemp = dsTemp.Tables[CryptoSafeFile_Table];
				drTemp = dttTemp.NewRow();
				dttTemp.Rows.Add(drTemp);
			}

			drTemp = dsTemp.Tables[CryptoSafeFile_Table].Rows[0];

			string sRegistered_Signature = "";
			// Checking the fresh row against itself yields the signature used as the hints key.
			// The same step in LoadCurrentDataSet and GetCryptoSafePasswordHints yields the key
			// that decrypts them.
			VerifyRegistration(ref sRegistered_Signature, dsTemp);

			RijndaelCrypto rc = new RijndaelCrypto();
			byte[] btHintsEncrypted = rc.Encrypt(
				EZCryptoAPI.StringToByte(hints)
				, EZCryptoAPI.StringToByte(sRegistered_Signature));
	
			drTemp[Field_File_Version] = EZCryptoAPI.Base64Encode(File_Version);
			drTemp[Field_Hints] = EZCryptoAPI.Base64Encode(btHintsEncrypted);
			drTemp[Field_Admin] = EZCryptoAPI.Base64Encode(adminpassword);

			drTemp[Field_Crypto] = EZCryptoAPI.Base64Encode(sessionid);
			drTemp[Field_Hash] = EZCryptoAPI.Base64Encode(hash);
			drTemp[Field_DataSet] = EZCryptoAPI.Base64Encode(xml);

			dsTemp.WriteXml(filepath);
			bDataSetChanged = false;
		}

		/// <summary>
		/// Raised by every vault edit and by GetVirtualFolderKey when it creates a key. Cleared
		/// only by UpdateCryptoSafeFile.
		/// </summary>
		private bool bDataSetChanged = false;
		public bool DataSetChanged
		{
			get
			{
				return bDataSetChanged;
			}
		}
		/// <summary>
		/// Null until the first directory call or LoadCryptoStorageDataSet.
		/// </summary>
		private DataSet mCryptoStorageDataSet = null;
		/// <summary>
		/// Path of a directory file that existed but failed to load. SaveCryptoStorageDataSet
		/// refuses to write to it.
		/// </summary>
		private string mCryptoStorageUnreadPath = null;
		public DataSet CurrentDataSet
		{
			get
			{
				return mCurrentDataSet;
			}
		}
		/// <summary>
		/// Null until InitializeCryptoSafeDataset or a successful LoadCurrentDataSet, and set back
		/// to null when a load fails.
		/// </summary>
		private DataSet mCurrentDataSet = null;

		/// <summary>
		/// Picks up to four different hints with random bytes. hints joins their names with " + ",
		/// and password concatenates their HintKeys in the same order. Hints from the last loaded
		/// set are skipped, and each chosen hint is added to that skip list so it cannot repeat.
		/// With no hints, both outputs are empty, and they also stay empty if every hint is
		/// skipped.
		/// </summary>
		private void GenerateHintsPassword(out string hints, out string password)
		{
			hints = "";
			password = "";

			ArrayList arHints = new ArrayList();

			int iHintsCount = CurrentDataSet.Tables[Hints_Table].Rows.Count;
			if (iHintsCount == 0)
			{
				return;
			}

			for(int i = 0; i < iHintsCount; i++)
			{
				arHints.Add((string)CurrentDataSet.Tables[Hints_Table].Rows[i][Field_Hint]);
			}

			ArrayList arLastHints = new ArrayList();
			string[] lastHints = LastHintSet.Split('+');

			for(int i = 0; i < lastHints.Length; i++)
			{
				arLastHints.Add(lastHints[i].Trim());
			}

			// With exactly five hints, entries 1 to 3 of the last set are dropped so enough remain
			// to pick from. For example, with last set A + B + C + D, the skip list becomes
			// [A,C,D], then [A,D], then [A], so four are picked from B to E.
			if ((arHints.Count == 5) && (arLastHints.Count > 3))
			{
				arLastHints.RemoveAt(1);
				arLastHints.RemoveAt(1);
				arLastHints.RemoveAt(1);
			}

			int iHintLen = 0;
			int iHintSelection = 0;
			string stemp = "";
			byte[] btData = EZCrypto.EZCryptoAPI.GenerateCryptoRandomBuffer(300);

			for(int i = 0; i < btData.Length; i++)
			{
				// Checked before each pick, so the loop stops once four hints are chosen, or after
				// the 300 bytes run out.
				if (iHintLen > 3)
				{
					return;
				}
				// For example, byte 203 with five hints selects index 3.
				iHintSelection = btData[i] % iHintsCount;
				stemp = (string)(arHints[iHintSelection]);
				if (!arLastHints.Contains(stemp))
				{
					if (hints != string.Empty)
					{
						hints = hints + " + ";
					}
					hints = hints + stemp;
					password = password + GetHintPassword(stemp);
					arLastHints.Add(stemp);
					iHintLen++;
				}
			}
		}
		/// <summary>
		/// Returns every non-empty hint and its key, each list joined by "\r". Both lists are built
		/// from the same rows, so their positions line up.
		/// </summary>
		public void GetEZGinaLogonCrypto(out string hints, out string hintspasswords)
		{
			hints = "";
			hintspasswords = "";
			string sFind = Field_Hint + "<> ''";

			DataRow[] drFound = CurrentDataSet.Tables[Hints_Table].Select(sFind);

			if ((drFound == null) || (drFound.Length == 0))
			{
				return;
			}

			DataRow dr = null;
			for(int i = 0; i < drFound.Length; i++)
			{
				if (hints != string.Empty)
				{
					hints = hints + "\r";
				}
				if (hintspasswords != string.Empty)
				{
					hintspasswords = hintspasswords + "\r";
				}
				dr = drFound[i];

				hints = hints + (string)dr[Field_Hint];
				hintspasswords = hintspasswords + (string)dr[Field_HintKey];
			}
		}
		/// <summary>
		/// Hashes the XML with SHA-256 and encrypts it under a random 32-byte key. That key is
		/// wrapped with the hint password and, when admin is enabled, also with the admin password.
		/// Any exception returns false. LastHintSet is set only by LoadCurrentDataSet.
		/// </summary>
		public bool SaveDataSet(string filepath)
		{
			try
			{
				string hints;
				string password;
				bool enableadmin;
				string adminpassword;
				GetAdminOptions(out enableadmin, out adminpassword);

				GenerateHintsPassword(out hints, out password);

				string xml = CurrentDataSet.GetXml();
				byte[] hash = EZCryptoAPI.SHA256Hash(xml);

				RijndaelCrypto rc = new RijndaelCrypto();
				byte[] completerandom = EZCryptoAPI.GenerateCryptoRandomBuffer(32);

				byte[] btContent = rc.Encrypt(
					EZCryptoAPI.StringToByte(xml)
					, completerandom);

				byte[] btSessionID = rc.Encrypt(
					completerandom
					, EZCryptoAPI.StringToByte(password));

				byte[] btAdmin = null;
				if (enableadmin)
				{
					btAdmin = rc.Encrypt(
						completerandom
						, EZCryptoAPI.StringToByte(adminpassword));
				}
				else
				{
					// With admin disabled, the admin slot still gets a value, a hash of the
					// content hash, which wraps no key.
					btAdmin = EZCryptoAPI.SHA256Hash(hash);
				}

				UpdateCryptoSafeFile(filepath, hints, btAdmin, btSessionID, hash, btContent);
			}
			catch(System.Exception)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Recovers the " + "-joined hint names needed to unlock filepath without knowing the
		/// password. The signature that registration checking settles on is the key. Any failure
		/// returns "".
		/// </summary>
		public string GetCryptoSafePasswordHints(string filepath)
		{
			string sRet = "";
			try
			{
				DataSet dsTemp = new DataSet("CryptoSafeFileDataSet");
				dsTemp.ReadXml(filepath);

				string sTemp = "";
				VerifyRegistration(ref sTemp, dsTemp);
				DataRow dr = dsTemp.Tables[CryptoSafeFile_Table].Rows[0];
				string sHints = (string)dr[Field_Hints];
				byte[] btHints = EZCryptoAPI.Base64Decode(sHints);

				RijndaelCrypto rc = new RijndaelCrypto();
				btHints = rc.Decrypt(
					btHints
					, EZCryptoAPI.StringToByte(sTemp));
				sRet = EZCryptoAPI.ByteToString(btHints);
			}
			catch(System.Exception)
			{
				sRet = "";
			}
			return sRet;
		}
		/// <summary>
		/// Reconciles registration, decrypts the hints into LastHintSet, then unwraps the content
		/// key with password. If the stored SHA-256 matches, the XML is read into a new DataSet.
		/// Any failure leaves CurrentDataSet null, which is how callers can tell that a password
		/// was rejected.
		/// </summary>
		public void LoadCurrentDataSet(string filepath, string password)
		{
			try
			{
				DataSet dsTemp = new DataSet("CryptoSafeFileDataSet");
				dsTemp.ReadXml(filepath);
				DataTable dtTemp = dsTemp.Tables[CryptoSafeFile_Table];
				DataRow dr = dtTemp.Rows[0];


				string sTemp = "";
				VerifyRegistration(ref sTemp, dsTemp);
				string sHints = (string)dr[Field_Hints];
				byte[] btHints = EZCryptoAPI.Base64Decode(sHints);

				RijndaelCrypto rc = new RijndaelCrypto();
				btHints = rc.Decrypt(
					btHints
					, EZCryptoAPI.StringToByte(sTemp));
				LastHintSet = EZCryptoAPI.ByteToString(btHints);

				// Files without a version column count as "1.1". A present but empty value counts
				// as File_Version.
				LoadedFileVersion = "1.1";

				if (dtTemp.Columns.Contains(Field_File_Version))
				{
					sTemp = (string)dr[Field_File_Version];
					btHints = EZCryptoAPI.Base64Decode(sTemp);
					sTemp = EZCryptoAPI.ByteToString(btHints);
					LoadedFileVersion = ((sTemp == null || sTemp == string.Empty)? File_Version: sTemp);
				}

				sTemp = (string)dr[Field_Admin];
				byte[] btAdmin = EZCryptoAPI.Base64Decode(sTemp);
				sTemp = (string)dr[Field_Crypto];
				byte[] btSession = EZCryptoAPI.Base64Decode(sTemp);
				sTemp = (string)dr[Field_Hash];
				byte[] btHash = EZCryptoAPI.Base64Decode(sTemp);
				string shash = EZCryptoAPI.HashToHexString(btHash).ToUpper();

				sTemp = (string)dr[Field_DataSet];
				byte[] btContent = EZCryptoAPI.Base64Decode(sTemp);

				btSession = rc.Decrypt(btSession, EZCryptoAPI.StringToByte(password));

				// A null from the session slot counts as a wrong password. The same password is
				// then tried on the admin slot, so either secret can open the vault.
				if (btSession == null)
				{
					btSession = rc.Decrypt(btAdmin, EZCryptoAPI.StringToByte(password));
					
					if (btSession == null)
					{
						throw new System.Exception();
					}
				}

				byte[] btXml = rc.Decrypt(btContent, btSession);

				// The decrypted bytes must hash to the stored hex value, compared in upper case. A
				// mismatch throws into the catch.
				btHash = EZCryptoAPI.SHA256Hash(btXml);

				if (shash != EZCryptoAPI.HashToHexString(btHash).ToUpper())
				{
					throw new System.Exception();
				}

				sTemp = EZCryptoAPI.ByteToString(btXml);

				TextReader tr = new StringReader(sTemp);

				// ReadXml into an unnamed DataSet infers tables from the data, and tables without
				// rows were never written, so they are missing afterwards. This is why
				// GetVirtualFolderKey and AddLocation recreate tables.
				mCurrentDataSet = new DataSet();
				mCurrentDataSet.ReadXml(tr);
			}
			catch
			{
				mCurrentDataSet = null;
			}
		}

		/// <summary>
		/// Keys the list by location, so it is sorted by location. A later row with the same
		/// location replaces an earlier one. Returns an empty list when the table is missing,
		/// empty, or has only empty locations.
		/// </summary>
		public SortedList LocationPasswordList()
		{
			SortedList slRet = new SortedList();
			if ((CurrentDataSet.Tables[Locations_Table] == null) || (CurrentDataSet.Tables[Locations_Table].Rows.Count == 0))
			{
				return slRet;
			}
			string sFind = Field_Location + "<> ''";
			DataRow[] drFound = CurrentDataSet.Tables[Locations_Table].Select(sFind);

			if ((drFound == null) || (drFound.Length == 0))
			{
				return slRet;
			}

			DataRow dr = null;
			LocationListItem lli = null;
			for(int i = 0; i < drFound.Length; i++)
			{
				dr = drFound[i];

				lli = new LocationListItem();
				lli.Location = (string)dr[Field_Location];
				lli.Password = (string)dr[Field_Password];
				lli.Id = (string)dr[Field_Id];
				lli.Note1 = (string)dr[Field_Note1];
				lli.Note2 = (string)dr[Field_Note2];
				lli.Remarks = (string)dr[Field_Remarks];

				slRet[lli.Location] = lli;
			}
			return slRet;
		}

		/// <summary>
		/// Shows two columns, hint and key. When keys are hidden, each key is replaced by SHA-1 hex
		/// of the key plus the current ticks, so the shown text varies between refreshes.
		/// </summary>
		public void RefreshHintListView(ListView hintsListView, bool bShowHintPassword)
		{
			hintsListView.Items.Clear();
			string sFind = Field_Hint + "<> ''";

			DataRow[] drFound = CurrentDataSet.Tables[Hints_Table].Select(sFind);

			if ((drFound == null) || (drFound.Length == 0))
			{
				return;
			}

			string hash = "";
			string tempkey = "";
			byte[] btTemp = null;
			string[] saTemp = null;

			DataRow dr = null;
			ListViewItem lvi = null;

			for(int i = 0; i < drFound.Length; i++)
			{
				dr = drFound[i];

				hash = (string)dr[Field_Hint];
				tempkey = (string)dr[Field_HintKey];
				if (bShowHintPassword == false)
				{
					btTemp = EZCryptoAPI.SHA1Hash(tempkey + DateTime.Now.Ticks.ToString());
					tempkey = EZCryptoAPI.HashToHexString(btTemp);
				}
				saTemp = new string[2]{hash, tempkey};
				lvi = new ListViewItem(saTemp);
				hintsListView.Items.Add(lvi);
			}
		}

		/// <summary>
		/// Fills the list with non-empty hint names only, in table order.
		/// </summary>
		public void RefreshHintListView(ArrayList hintsList)
		{
			hintsList.Clear();
			string sFind = Field_Hint + "<> ''";

			DataRow[] drFound = CurrentDataSet.Tables[Hints_Table].Select(sFind);

			if ((drFound == null) || (drFound.Length == 0))
			{
				return;
			}

			string hash = "";

			DataRow dr = null;

			for(int i = 0; i < drFound.Length; i++)
			{
				dr = drFound[i];

				hash = (string)dr[Field_Hint];
				hintsList.Add(hash);
			}
		}

		/// <summary>
		/// Creates an empty vault with four tables. Admin is off with an empty password, and the
		/// tray icon is on. Alt, Ctrl, Shift and Win are off with the key "k". The two update calls
		/// also raise the changed flag. The virtual-folder key is created on first use.
		/// </summary>
		public void InitializeCryptoSafeDataset()
		{
			mCurrentDataSet = new DataSet("ZenroLiaCryptoSafe");
			DataTable dt = mCurrentDataSet.Tables.Add(Locations_Table);
			dt.Columns.Add(Field_Location, typeof(System.String));
			dt.Columns.Add(Field_Password, typeof(System.String));
			dt.Columns.Add(Field_Id, typeof(System.String));
			dt.Columns.Add(Field_Note1, typeof(System.String));
			dt.Columns.Add(Field_Note2, typeof(System.String));
			dt.Columns.Add(Field_Remarks, typeof(System.String));
			
			dt = mCurrentDataSet.Tables.Add(Hints_Table);
			dt.Columns.Add(Field_Hint, typeof(System.String));
			dt.Columns.Add(Field_HintKey, typeof(System.String));

			dt = mCurrentDataSet.Tables.Add(VirtualFolder_Table);
			dt.Columns.Add(Field_VirtualFolderKey, typeof(System.String));

			dt = mCurrentDataSet.Tables.Add(Options_Table);
			dt.Columns.Add(Field_EnableAdmin, typeof(System.String));
			dt.Columns.Add(Field_AdminPassword, typeof(System.String));
			dt.Columns.Add(Field_DisplayTrayIcon, typeof(System.String));
			dt.Columns.Add(Field_HotKeyAlt, typeof(System.String));
			dt.Columns.Add(Field_HotKeyCrl, typeof(System.String));
			dt.Columns.Add(Field_HotKeyShift, typeof(System.String));
			dt.Columns.Add(Field_HotKeyWin, typeof(System.String));
			dt.Columns.Add(Field_HotKeyChar, typeof(System.String));

			UpdateAdminOptions(false, "");
			UpdateHotKeyOptions(true, false, false, false, false, "k");
		}

		/// <summary>
		/// Recreates the table when a loaded file lacked it. On first use, 64 random bytes become a
		/// 128-character hex key and the vault is flagged changed. That key must be saved with the
		/// vault, or files encrypted with it cannot be read after a reload.
		/// </summary>
		public string GetVirtualFolderKey()
		{
			DataRow drTemp = null;
			DataTable dtTemp = null;

			if (CurrentDataSet.Tables[VirtualFolder_Table] == null)
			{
				dtTemp = mCurrentDataSet.Tables.Add(VirtualFolder_Table);
				dtTemp.Columns.Add(Field_VirtualFolderKey, typeof(System.String));
			}
			if ((CurrentDataSet.Tables[VirtualFolder_Table].Rows == null) || (CurrentDataSet.Tables[VirtualFolder_Table].Rows.Count == 0))
			{
				dtTemp = CurrentDataSet.Tables[VirtualFolder_Table];
				drTemp = dtTemp.NewRow();
				dtTemp.Rows.Add(drTemp);
				byte[] btTemp = EZCryptoAPI.GenerateCryptoRandomBuffer(64);
				drTemp[Field_VirtualFolderKey] = EZCryptoAPI.HashToHexString(btTemp);
				bDataSetChanged = true;
			}
			drTemp = CurrentDataSet.Tables[VirtualFolder_Table].Rows[0];
			string sRet = (string)drTemp[Field_VirtualFolderKey];
			return sRet;
		}

		/// <summary>
		/// Creates the single options row if needed and stores the flag as "1" or "0". The admin
		/// password is kept as text inside the vault XML.
		/// </summary>
		public void UpdateAdminOptions(
			bool enableadmin
			, string adminpassword)
		{
			DataRow drTemp = null;
			if ((CurrentDataSet.Tables[Options_Table].Rows == null) || (CurrentDataSet.Tables[Options_Table].Rows.Count == 0))
			{
				DataTable dtTemp = CurrentDataSet.Tables[Options_Table];
				drTemp = dtTemp.NewRow();
				dtTemp.Rows.Add(drTemp);
			}
			drTemp = CurrentDataSet.Tables[Options_Table].Rows[0];

			drTemp[Field_EnableAdmin] = (enableadmin? "1": "0");
			drTemp[Field_AdminPassword] = adminpassword;

			bDataSetChanged = true;
		}

		/// <summary>
		/// Writes into the same single options row as UpdateAdminOptions, storing each flag as "1"
		/// or "0".
		/// </summary>
		public void UpdateHotKeyOptions(
			bool displaytrayicon
			, bool hotkeyalt
			, bool hotkeyctrl
			, bool hotkeyshift
			, bool hotkeywin
			, string hotkeychar)
		{
			DataRow drTemp = null;
			if ((CurrentDataSet.Tables[Options_Table].Rows == null) || (CurrentDataSet.Tables[Options_Table].Rows.Count == 0))
			{
				DataTable dtTemp = CurrentDataSet.Tables[Options_Table];
				drTemp = dtTemp.NewRow();
				dtTemp.Rows.Add(drTemp);
			}
			drTemp = CurrentDataSet.Tables[Options_Table].Rows[0];

			drTemp[Field_DisplayTrayIcon] = (displaytrayicon? "1": "0");
			drTemp[Field_HotKeyAlt] = (hotkeyalt? "1": "0");
			drTemp[Field_HotKeyCrl] = (hotkeyctrl? "1": "0");
			drTemp[Field_HotKeyShift] = (hotkeyshift? "1": "0");
			drTemp[Field_HotKeyWin] = (hotkeywin? "1": "0");
			drTemp[Field_HotKeyChar] = hotkeychar;
			bDataSetChanged = true;
		}

		/// <summary>
		/// Returns false and "" when there is no options table or row. Any stored value other than
		/// "1" counts as false.
		/// </summary>
		public void GetAdminOptions(
			out bool enableadmin
			, out string adminpassword)
		{
			enableadmin = false;
			adminpassword = "";

			if ((CurrentDataSet.Tables[Options_Table] == null) || (CurrentDataSet.Tables[Options_Table].Rows.Count == 0))
			{
				return;
			}
			DataRow dr = CurrentDataSet.Tables[Options_Table].Rows[0];
			enableadmin = ((string)dr[Field_EnableAdmin] == "1" ? true : false);
			adminpassword = (string)dr[Field_AdminPassword];
		}
		/// <summary>
		/// With no options row, the defaults include Ctrl on and the key "k".
		/// InitializeCryptoSafeDataset stores Ctrl off, so this fallback differs from a new vault.
		/// </summary>
		public void GetCurrentOptions(
			out bool enableadmin
			, out string adminpassword
			, out bool displaytrayicon
			, out bool hotkeyalt
			, out bool hotkeyctrl
			, out bool hotkeyshift
			, out bool hotkeywin
			, out string hotkeychar)
		{
			enableadmin = false;
			adminpassword = "";
			displaytrayicon = true;
			hotkeyalt = false;
			hotkeyctrl = true;
			hotkeyshift = false;
			hotkeywin = false;
			hotkeychar = "k";

			if ((CurrentDataSet.Tables[Options_Table] == null) || (CurrentDataSet.Tables[Options_Table].Rows.Count == 0))
			{
				return;
			}
			DataRow dr = CurrentDataSet.Tables[Options_Table].Rows[0];
			enableadmin = ((string)dr[Field_EnableAdmin] == "1" ? true : false);
			adminpassword = (string)dr[Field_AdminPassword];
			displaytrayicon = ((string)dr[Field_DisplayTrayIcon] == "1" ? true : false);
			hotkeyalt = ((string)dr[Field_HotKeyAlt] == "1" ? true : false);
			hotkeyctrl = ((string)dr[Field_HotKeyCrl] == "1" ? true : false);
			hotkeyshift = ((string)dr[Field_HotKeyShift] == "1" ? true : false);
			hotkeywin = ((string)dr[Field_HotKeyWin] == "1" ? true : false);
			hotkeychar = (string)dr[Field_HotKeyChar];
		}
		/// <summary>
		/// Does nothing without a vault or with an empty location, and removes only the first
		/// matching row.
		/// </summary>
		public void RemoveLocation(string location)
		{
			if ((CurrentDataSet == null) || (location == null) || (location == string.Empty))
			{
				return;
			}

			string sFind = Field_Location + " = '" + EscapeFilterValue(location) + "'";
			DataRow[] drFind = CurrentDataSet.Tables[Locations_Table].Select(sFind);

			if ((drFind != null) && (drFind.Length > 0))
			{
				CurrentDataSet.Tables[Locations_Table].Rows.Remove(drFind[0]);
				bDataSetChanged = true;
			}			
		}

		/// <summary>
		/// Replaces a location by removing it and adding it again, so the entry moves to the end of
		/// the table. Validation runs before the removal, so invalid input leaves the old entry in
		/// place.
		/// </summary>
		public void ModifyLocation(
			string location
			, string password
			, string id
			, string note1
			, string note2
			, string remarks)
		{
			if (
				(CurrentDataSet == null) 
				|| (location == null) 
				|| (location == string.Empty)
				|| (password == null) 
				|| (password == string.Empty)
				|| (id == null)
				|| (id == string.Empty))
			{
				return;
			}

			RemoveLocation(location);
			AddLocation(location, password, id, note1, note2, remarks);
		}

		/// <summary>
		/// Location, password and id must be non-empty, while the notes and remarks are not
		/// checked. Duplicates are not checked. The table is recreated if a loaded vault lacked it.
		/// </summary>
		public void AddLocation(
			string location
			, string password
			, string id
			, string note1
			, string note2
			, string remarks)
		{
			if (
				(CurrentDataSet == null) 
				|| (location == null) 
				|| (location == string.Empty) 
				|| (password == null) 
				|| (password == string.Empty)
				|| (id == null)
				|| (id == string.Empty))
			{
				return;
			}

			DataTable dt = CurrentDataSet.Tables[Locations_Table];
			if (dt == null)
			{
				dt = CurrentDataSet.Tables.Add(Locations_Table);
				dt.Columns.Add(Field_Location, typeof(System.String));
				dt.Columns.Add(Field_Password, typeof(System.String));
				dt.Columns.Add(Field_Id, typeof(System.String));
				dt.Columns.Add(Field_Note1, typeof(System.String));
				dt.Columns.Add(Field_Note2, typeof(System.String));
				dt.Columns.Add(Field_Remarks, typeof(System.String));
			}
			DataRow dr = dt.NewRow();
			dt.Rows.Add(dr);
			dr[Field_Location] = location;
			dr[Field_Password] = password;
			dr[Field_Id] = id;
			dr[Field_Note1] = note1;
			dr[Field_Note2] = note2;
			dr[Field_Remarks] = remarks;
			bDataSetChanged = true;
		}

		/// <summary>
		/// Returns the key of the first row with this hint name, or "" when the vault, the hint or
		/// a match is missing.
		/// </summary>
		public string GetHintPassword(string hint)
		{
			if ((CurrentDataSet == null) || (hint == null) || (hint == string.Empty))
			{
				return "";
			}

			string sFind = Field_Hint + " = '" + EscapeFilterValue(hint) + "'";
			DataRow[] drFind = CurrentDataSet.Tables[Hints_Table].Select(sFind);
			
			string sRet = ((drFind == null) || (drFind.Length == 0))? "": (string)drFind[0][Field_HintKey];
			return sRet;						
		}

		/// <summary>
		/// Removes only the first row matching this hint name.
		/// </summary>
		public void RemoveHint(string hint)
		{
			if ((CurrentDataSet == null) || (hint == null) || (hint == string.Empty))
			{
				return;
			}

			string sFind = Field_Hint + " = '" + EscapeFilterValue(hint) + "'";
			DataRow[] drFind = CurrentDataSet.Tables[Hints_Table].Select(sFind);

			if ((drFind != null) && (drFind.Length > 0))
			{
				CurrentDataSet.Tables[Hints_Table].Rows.Remove(drFind[0]);
				bDataSetChanged = true;
			}
		}

		/// <summary>
		/// Passes forceLoad false, so this does nothing when no vault is loaded.
		/// </summary>
		public void AddHint(string hint, string hintkey)
		{
			AddHint(hint, hintkey, false);
		}

		/// <summary>
		/// With forceLoad, a new empty vault is created when none exists, even if the hint is then
		/// rejected as empty. Duplicate names are allowed, and GetHintPassword returns the first
		/// one.
		/// </summary>
		public void AddHint(string hint, string hintkey, bool forceLoad)
		{			
			if(CurrentDataSet == null)
			{
				if(forceLoad)
					InitializeCryptoSafeDataset();
				else
					return;
			}

			if ((hint == null) || (hint == string.Empty) || (hintkey == null) || (hintkey == string.Empty))
			{
				return;
			}

			DataTable dt = CurrentDataSet.Tables[Hints_Table];
			DataRow dr = dt.NewRow();
			dt.Rows.Add(dr);
			dr[Field_Hint] = hint;
			dr[Field_HintKey] = hintkey;
			bDataSetChanged = true;
		}

		/// <summary>
		/// Uses the same escaped filter as the other hint lookups, and needs a loaded vault with a
		/// Hints_Table.
		/// </summary>
		public bool HintExists(string hint)
		{
			string sFind = Field_Hint + " = '" + EscapeFilterValue(hint) + "'";
			DataRow[] drFind = CurrentDataSet.Tables[Hints_Table].Select(sFind);
			
			bool bRet = ((drFind == null) || (drFind.Length == 0))? false: true;
			return bRet;						
		}
	}
}
