/*
 * Encrypts UTF-8 text to Base64 and back with the symmetric algorithm given, using a PBKDF2 key
 * from the password and the class's fixed vector. Decrypting needs the same algorithm, password
 * and iteration count as encrypting.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Pelrotix.Impl.Crypto
{
	/// <summary>
	/// Encrypts text with a symmetric algorithm whose key is derived from a password, giving Base64.
	/// </summary>
	public static partial class Crypto
	{
		public static string SimpleEncryptString<T>(string a_Source, string a_Password, int a_Iterations) where T : SymmetricAlgorithm, new()
		{
			using (T algorithm = new T())
			using (ICryptoTransform encryptor = algorithm.CreateEncryptor(DeriveKey(a_Password, a_Iterations), m_VectorBytes))
			{
				byte[] source = Encoding.UTF8.GetBytes(a_Source);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(source, 0, source.Length));
			}
		}

		public static string SimpleDecryptString<T>(string a_Encrypted, string a_Password, int a_Iterations) where T : SymmetricAlgorithm, new()
		{
			using (T algorithm = new T())
			using (ICryptoTransform decryptor = algorithm.CreateDecryptor(DeriveKey(a_Password, a_Iterations), m_VectorBytes))
			{
				// Text that is not Base64 throws here, before any decryption.
				byte[] encrypted = Convert.FromBase64String(a_Encrypted);
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length));
			}
		}

		private static byte[] DeriveKey(string a_Password, int a_Iterations)
		{
			// PBKDF2 with HMAC-SHA1 over the class's salt; m_KeySize is in bits, so dividing by 8
			// gives the key's byte count.
			return Rfc2898DeriveBytes.Pbkdf2(a_Password, m_SaltBytes, a_Iterations, HashAlgorithmName.SHA1, m_KeySize / 8);
		}
	}
}
