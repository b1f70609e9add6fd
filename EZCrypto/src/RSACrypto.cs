/*
 * Wraps an RSA key pair for SHA1 signing and verification, chunked PKCS#1 v1.5 encryption and
 * decryption, and loading or saving keys as XML strings, files or certificate keys. The key XML
 * strings are the working state. Each sign, verify, encrypt or decrypt call first reloads the
 * single provider from one of them, so setting PublicKeyXML or PrivatePublicKeyXML changes which
 * key the next operation uses. The constructor creates a fresh 1024-bit pair, and later loads
 * replace one string at a time. Failures are caught and returned as false or null rather than
 * thrown.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.IO;
using System.Management;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace EZCrypto
{
	#region RSACrypto Class

	public class RSACrypto
	{
		public const int PROVIDER_RSA_FULL = 1;
		public const int AT_KEYEXCHANGE = 1;
		/// <summary>
		/// Bits, so a key is 128 bytes. This sets the 117-byte plaintext chunk (128 - 11 bytes of
		/// padding) in Encrypt and the 128-byte cipher block in Decrypt.
		/// </summary>
		public const int DEFAULT_KEY_SIZE = 1024;
        public const string CONTAINER_NAME = "OasisRSACryptographicContainer";
        /// <summary>
        /// A public key in the same XML form as PublicKeyXML, so it can be assigned there to
        /// encrypt or verify against that key.
        /// </summary>
        public const string ZenroLiaPublicKeyXml = "<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		// This method uses the RSA Full capability of the RSACryptoServiceProvider

		public RSACrypto()
		{
			// Gives every instance a usable key pair, so signing or encrypting works without
			// loading keys first.
			AssignNewKey();
		}

		#region Digital Signing & Verification

		/// <summary>
		/// Sign the string with our private key.
		/// </summary>
		public byte[] SignData(string text)
		{
			return SignData(EZCryptoAPI.StringToByte(text));
		}

		/// <summary>
		/// Sign the byte array with our private key
		/// </summary>
		public byte[] SignData(byte[] data)
		{
			// If no private key XML is set, it is exported from the current provider so the reload
			// below has something to load.
			if ( PrivatePublicKeyXML == null || PrivatePublicKeyXML == string.Empty) 
			{
				PublicKeyXML = RSA.ToXmlString(false);
				PrivatePublicKeyXML = RSA.ToXmlString(true);
			}

			// The provider may hold only a public key after an earlier Verify or Encrypt call, so
			// the private key is loaded again before signing.
			RSA.FromXmlString(this.PrivatePublicKeyXML);

			// Hash the data
			byte[] hash = EZCrypto.EZCryptoAPI.SHA1Hash(data);
			// SignHash takes the precomputed SHA1 digest together with the SHA1 OID, which
			// identifies the hash inside the PKCS#1 signature.
			return RSA.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"));
		}

		/// <summary>
		/// Verify a signature against this stored public key.
		/// </summary>
		public bool VerifySignature(byte[] data, byte[] signature)
		{
			// Hash the data
			byte[] hash = EZCryptoAPI.SHA1Hash(data);

			// Verify the signature with the hash
			RSA.FromXmlString(this.PublicKeyXML);
			
			// Returns false for a mismatched signature; it does not throw for that case.
			bool verified = RSA.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA1"), signature);

			return verified;
		}

        #endregion

        #region Certificate helpers

        public static X509Certificate2 LoadOasisCertificate()
        {
            X509Certificate2 cert = LoadCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindByIssuerName, "Oasis Dev Root Authority");
            return cert;
        }

        public static X509Certificate2 LoadCertificate(StoreLocation location, StoreName storename, X509FindType findType, string findValue)
        {
            X509Certificate2 cert = null;
            X509Store store = null;

            try
            {
                store = new X509Store(storename, location);
                store.Open(OpenFlags.ReadOnly);

                // The true argument keeps only certificates that pass chain validation. An empty
                // result makes certColl[0] throw, and the catch turns that into a null return.
                X509Certificate2Collection certColl = store.Certificates.Find(findType, findValue, true);
                cert = certColl[0];
            }
            catch (Exception)
            { }

            if (store != null)
            {
                // Runs after the catch as well, so the store is closed whether or not the lookup
                // succeeded.
                store.Close();
            }

            return cert;
        }

        public bool LoadKeysFromCertifcate(X509Certificate2 certificate)
        {
            bool success = true;

            try
            {

                RSACryptoServiceProvider provider = null;
                // Without a private key, PrivatePublicKeyXML keeps its earlier value, and only the
                // public key is replaced.
                if (certificate.HasPrivateKey)
                {
                    provider = (RSACryptoServiceProvider)certificate.PrivateKey;
                    PrivatePublicKeyXML = provider.ToXmlString(true);
                }

                // A failed cast or export here returns false, but a private key exported above
                // stays assigned.
                provider = (RSACryptoServiceProvider)certificate.PublicKey.Key;
                PublicKeyXML = provider.ToXmlString(false);
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        #endregion

        #region load/store public/private keys

        public bool LoadPublicKey(string publicKeyPath)
		{
			bool success = true;
			try
			{
				// Load the public key
				StreamReader sr = new StreamReader(publicKeyPath);
				// The file text is taken as key XML unchanged and is not parsed until the next
				// operation loads it.
				PublicKeyXML = sr.ReadToEnd();
				sr.Close();
			}
			catch(Exception )
			{
				success = false;
			}
			return success;
		}

		public bool LoadPrivateKey(string privateKeyPath)
		{
			bool success = true;
			try
			{
				// Load the private key
				StreamReader sr = new StreamReader(privateKeyPath);
				PrivatePublicKeyXML = sr.ReadToEnd();
				sr.Close();
			}
			catch(Exception )
			{
				success = false;
			}
			return success;
		}

		public bool AssignNewKey()
		{
			bool success = true;
			try
			{
				// Replaces the provider and both XML strings together, so the public and private
				// XML always come from the same pair.
				RSA = new RSACryptoServiceProvider(DEFAULT_KEY_SIZE);

				// Assign the key XML
				PublicKeyXML = RSA.ToXmlString(false);
				PrivatePublicKeyXML = RSA.ToXmlString(true);
			}
			catch( Exception) 
			{
				success = false;
			}
			return success;
		}

		public bool StorePrivateKey(string privateKeyPath)
		{
			bool success = true;
			try
			{
				StreamWriter sw = new StreamWriter(privateKeyPath);
				sw.Write( PrivatePublicKeyXML );
				sw.Close();
			}
			catch( Exception) 
			{
				success = false;
			}
			return success;
		}

		public bool StorePublicKey(string publicKeyPath)
		{
			bool success = true;
			try
			{
				StreamWriter sw = new StreamWriter(publicKeyPath);
				sw.Write( PublicKeyXML );
				sw.Close();
			}
			catch( Exception) 
			{
				success = false;
			}

			return success;
		}
		#endregion

		#region Encrypt/Decrypt byte structures
		public byte[] Encrypt(string stringData)
		{
			byte[] byteData = System.Text.Encoding.UTF8.GetBytes(stringData);
			return Encrypt(byteData);
		}

		public byte[] Encrypt(byte[] data2Encrypt)
		{
			byte[] retVal = null;
			try
			{
                //prime the value if it wasn't already
                if (PublicKeyXML == null || PublicKeyXML == string.Empty)
                {
                    PublicKeyXML = RSA.ToXmlString(false);
                    PrivatePublicKeyXML = RSA.ToXmlString(true);
                }

				RSA.FromXmlString(this.PublicKeyXML);

				MemoryStream ms = new MemoryStream();

				// FROM THE .NET REFERENCE
				// This method encrypts only up to k - 11 bytes using PKCS1 padding, where k is the key size in bytes
				int bytesToEncrypt = 117;
				// Example: 250 bytes give 2 full blocks (234 bytes) and a remainder of 16. That is
				// 3 RSA calls and 384 output bytes, because each cipher block is 128 bytes
				// whatever the input length.
				int numberOfBlocks = data2Encrypt.Length / bytesToEncrypt;
				int remainingBytes = data2Encrypt.Length % bytesToEncrypt;

				byte[] data = new byte[bytesToEncrypt];

				byte[] encryptedBytes = null;
				for(int i = 0; i < numberOfBlocks; i ++)
				{
					Buffer.BlockCopy(data2Encrypt, bytesToEncrypt * i, data, 0, bytesToEncrypt);
					encryptedBytes = RSA.Encrypt(data, false);
					ms.Write(encryptedBytes, 0, encryptedBytes.Length);
				}

				// An empty input skips both paths and returns an empty array, not null.
				if( remainingBytes > 0)
				{
					data = new byte[remainingBytes];
					Buffer.BlockCopy(data2Encrypt, bytesToEncrypt * numberOfBlocks, data, 0, remainingBytes);
					encryptedBytes = RSA.Encrypt(data, false);
					ms.Write(encryptedBytes, 0, encryptedBytes.Length);
				}

				retVal = ms.ToArray();
			}
			catch(Exception)
			{
			}
			return retVal;
		}

		public byte[] Decrypt(string stringData)
		{
			byte[] byteData = System.Text.Encoding.UTF8.GetBytes(stringData);
			return Decrypt(byteData);
		}

		public byte[] Decrypt(byte[] data2Decrypt)
		{
			byte[] retVal = null;

			if ( this.PrivatePublicKeyXML == null || PrivatePublicKeyXML == string.Empty )
			{
				return retVal;
			}

			try
			{
				RSA.FromXmlString(this.PrivatePublicKeyXML);


				// FROM THE .NET REFERENCE MANUAL
				//one decryption block is always k bytes when using the PKCS1 padding method.
				int bytes2Decrypt = 128;  // size of the key is 128
				// Each 128-byte cipher block from Encrypt decrypts back to the chunk of at most
				// 117 bytes it came from.
				int numberOfBlocks = data2Decrypt.Length / bytes2Decrypt;
				int remainingBytes = data2Decrypt.Length % bytes2Decrypt;

				byte[] data = new byte[bytes2Decrypt];
				byte[] decryptedBytes = null;
				ArrayList byteStructure = new ArrayList();

				for(int i = 0; i < numberOfBlocks; i ++)
				{
					Buffer.BlockCopy(data2Decrypt, bytes2Decrypt * i, data, 0, bytes2Decrypt);
					decryptedBytes = RSA.Decrypt(data, false);
					// Plaintext from each block is appended in order, which rebuilds the original
					// byte sequence.
					byteStructure.AddRange(decryptedBytes);
				}
				if( remainingBytes > 0)
				{
					data = new byte[remainingBytes];
					Buffer.BlockCopy(data2Decrypt, bytes2Decrypt * numberOfBlocks, data, 0, remainingBytes);
					decryptedBytes = RSA.Decrypt(data, false);
					byteStructure.AddRange(decryptedBytes);
				}

				retVal = new byte[byteStructure.Count];
				for(int i = 0; i < byteStructure.Count; i++)
				{
					// The ArrayList holds boxed bytes, so each element is unboxed one at a time
					// into the result array.
					retVal[i] = (byte)byteStructure[i];
				}

				retVal = RSA.Decrypt(data2Decrypt, false);
			}
			catch(Exception)
			{
			}

			return retVal;
		}
		#endregion

		#region Data Members
		/// <summary>
		/// Created by AssignNewKey and shared by every operation, which reloads it from key XML
		/// each time.
		/// </summary>
		System.Security.Cryptography.RSACryptoServiceProvider RSA;
		public string PublicKeyXML;
		public string PrivatePublicKeyXML;

		#endregion
	}

	#endregion
}
