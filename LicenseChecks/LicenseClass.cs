/*
 * Loads an X.509 certificate from bytes or from a binary or hex-text file and checks RSA
 * signatures against its public key. Loaders report failure as CertificateLoadError instead of
 * throwing. The verify methods use the stored certificate, so one must be loaded first. Their
 * string overloads lowercase the hex signature and decode it with the two-argument
 * StringToByteArray.
 */
#region Using directives

using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

#endregion

namespace LicenseChecks
{
	public enum CertificateTypes{
		byteFormat,
		hexStringFormat
	};
	
	public enum LicenseErrors
	{
		/// <summary>No errors occured</summary>
		NoError = 0,
		
		/// <summary>Certificate could not be found</summary>
		CertificateLoadError = -1, 
	}

	public class LicenseClass
	{
		X509Certificate2 certificate;
		
		public LicenseClass ()
		{
		}
		
		/// <summary>
		/// Parses two characters at a time as one byte in either case, so "0aFF" gives {0x0A,
		/// 0xFF}. An odd length throws ArgumentException, and a non-hex pair makes byte.Parse
		/// throw.
		/// </summary>
		public static  byte[] StringToByteArray(string hexString)
		{
		      if (hexString.Length % 2 != 0) {
	                  throw new ArgumentException(
		              String.Format(CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}", 
		              	  hexString
		              )
		          );
		      }
		
		      var output = new byte[hexString.Length / 2];
		      for (int i=0;i < output.Length;i++) {
		          var numStr = hexString.Substring(i * 2, 2);
		          output[i] = byte.Parse(numStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		      }
		    
		      return output;
		}
		
		public LicenseErrors LoadCertificate(byte[] data) {
			LicenseErrors errorCode = LicenseErrors.NoError;
			try{
				certificate = new X509Certificate2(data);
			}catch(Exception ){
				errorCode = LicenseErrors.CertificateLoadError;
			}
			return errorCode;
		}
		
		public LicenseErrors LoadCertificate(string path, CertificateTypes type) {
			LicenseErrors errorCode = LicenseErrors.NoError;
			StreamReader  reader    = null;
			BinaryReader  readerb   = null;
			
			try {
				byte[]        store;

				switch(type) {
					case CertificateTypes.byteFormat:
						readerb = new BinaryReader(new System.IO.FileStream(path, FileMode.Open));
                		store   = new byte[readerb.BaseStream.Length];
						readerb.Read(store, 0, store.Length);
						certificate = new X509Certificate2(store);
						break;
					case CertificateTypes.hexStringFormat:
						reader = new StreamReader(new System.IO.FileStream(path, FileMode.Open));
						// The text is lowercased because the decoder runs with uppercase false.
						// Line breaks count toward the length, and an odd count throws, which
						// becomes CertificateLoadError.
						store  = StringToByteArray(reader.ReadToEnd().ToLower(), false);
						certificate = new X509Certificate2(store);
						break;
				}
			}catch(Exception ){
				errorCode = LicenseErrors.CertificateLoadError;
			}finally{
				if (reader != null) {
					reader.Close();
				}
				if (readerb != null) {
					readerb.Close();
				}
			}
			
			return errorCode;
		}
		
		public bool verify(byte[] data, byte[] signature){
			// A non-RSA key makes this cast throw. The signature is checked against a SHA-1 digest
			// of data.
			RSACryptoServiceProvider keyRSA = (RSACryptoServiceProvider)certificate.PublicKey.Key;
			return keyRSA.VerifyData(data, CryptoConfig.MapNameToOID("SHA1"), signature);
		}
		
		public byte[] SHA256(byte[] data) {
			System.Security.Cryptography.SHA256 mysha256 = System.Security.Cryptography.SHA256.Create();
			return mysha256.ComputeHash(data);
		}
		
		public bool verifyHash(byte[] hash, string signature) {
			return verifyHash(hash, StringToByteArray(signature.ToLower(), false));
		}
		public bool verifyHash(byte[] hash, byte[] signature){
			// hash is taken as a finished digest under the SHA-1 identifier and is not hashed
			// again.
			RSACryptoServiceProvider keyRSA = (RSACryptoServiceProvider)certificate.PublicKey.Key;
			return keyRSA.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA1"), signature);
		}
		public bool verify(byte[] data, string signature){
			return verify(data, StringToByteArray(signature.ToLower(), false));
		}

		/// <summary>
		/// Each byte is the first digit shifted left four bits plus the second, so "3f" gives
		/// 3*16+15 = 63.
		/// </summary>
		public static byte[] StringToByteArray(string hex, bool uppercase) {
			if (hex.Length % 2 == 1) {
				throw new Exception("The binary key cannot have an odd number of digits");
			}

		    byte[] arr = new byte[hex.Length >> 1];

		    for (int i = 0; i < hex.Length >> 1; ++i)
		    {
		        arr[i] = (byte)((GetHexVal(hex[i << 1], uppercase) << 4) + (GetHexVal(hex[(i << 1) + 1], uppercase)));
		    }

		    return arr;
		}
		
		/// <summary>
		/// Codes below 58 are digits and lose 48. Letters lose 55 ('A' becomes 10) or 87 ('a'
		/// becomes 10). Other characters are not rejected and give values outside 0-15.
		/// </summary>
		private static int GetHexVal(char hex, bool uppercase) {
			int val = hex;
			if (uppercase) {
				return val - (val < 58 ? 48 : 55);
			} else {
				return val - (val < 58 ? 48 : 87);
			}
		}
	}
}
