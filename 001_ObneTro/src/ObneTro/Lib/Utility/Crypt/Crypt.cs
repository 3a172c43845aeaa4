/*
 * Hashes text with SHA-256 and encrypts or decrypts strings with Rijndael in CBC mode. The 32-byte
 * key is derived from the fixed password and salt, and the IV is fixed too. Ciphertext travels as
 * Base64. Both cipher methods return their input instead of throwing when they fail.
 */
namespace ObneTro.Lib.Utility.Crypt
{
	using UnityEngine;
	using System;
	using System.Text;
	using System.Security.Cryptography;
	using System.IO;
	using ObneTro.Lib.Unity.Log;

	public class Crypt
	{
		private static readonly string passwordHash = "PASSWORD_PLACEHOLDER";
		private static readonly string saltKey = "SALT_PLACEHOLDER";
		private static readonly string VIKey = "IV_PLACEHOLDER16";

		public static String Sha256(String text)
		{
			try
			{

				SHA256Managed crypt = new SHA256Managed();
				StringBuilder hash = new StringBuilder();

				// The output is lowercase hex, two characters per byte, so it is always 64
				// characters; null text throws, is caught and returns null.
				byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));

				foreach (byte theByte in crypto)
				{
					hash.Append(theByte.ToString("x2"));
				}
				return hash.ToString();
			}
			catch (Exception e)
			{
				Logging.LogError("Crypt: Sha256() failed.");
				Logging.LogException(e);
				return null;
			}
		}

		public static String EncryptString(String plainText)
		{
			try
			{

				byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
				// 256 / 8 = 32 key bytes. Rfc2898DeriveBytes with its default iteration count
				// gives the same bytes on every call, so DecryptString rebuilds the same key.
				byte[] keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)).GetBytes(256 / 8);
				// Zero padding fills the last 16-byte block with 0x00 bytes, so 20 bytes of text
				// become 32.
				var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
				// The IV bytes must match the 16-byte block size of the default Rijndael setup.
				var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

				byte[] cipherTextBytes;

				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
						cryptoStream.FlushFinalBlock();
						cipherTextBytes = memoryStream.ToArray();
						cryptoStream.Close();
					}
					memoryStream.Close();
				}
				return Convert.ToBase64String(cipherTextBytes);

			}
			catch (Exception e)
			{

				Logging.LogError("Crypt: Encrypt failed.");
				Logging.LogException(e);
				// On failure the input is returned unencrypted; a null input ends here too and
				// yields null.
				return plainText;


			}




		}

		public static String DecryptString(String encryptedText)
		{
			{
				try
				{
					byte[] cipherTextBytes = Convert.FromBase64String(encryptedText);
					byte[] keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)).GetBytes(256 / 8);
					// With no padding mode on the way back, the zero bytes added by EncryptString
					// survive decryption and are removed as '\0' characters by TrimEnd, together
					// with any trailing '\0' of the original text.
					var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

					var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
					var memoryStream = new MemoryStream(cipherTextBytes);
					var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
					byte[] plainTextBytes = new byte[cipherTextBytes.Length];

					int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
					memoryStream.Close();
					cryptoStream.Close();
					return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());

				}
				catch (System.FormatException)
				{
					//Wrong file format, read as normal file
					return encryptedText;
				}
				catch (Exception e)
				{
					Logging.LogError("Crypt: Decrypt failed.");
					Logging.LogException(e);
					// A null input throws ArgumentNullException, which is logged here, and null is
					// returned.
					return encryptedText;
				}

			}
		}

	}
}
