/*
 * Encrypts and decrypts strings with a password by fixing the cipher to RijndaelManaged and
 * forwarding to the generic overloads, with two iterations by default. The vector and salt are
 * held as ASCII bytes, and the key size is 256 bits.
 */
using System.Security.Cryptography;
using System.Text;

namespace Pelrotix.Impl.Crypto
{
	public static partial class Crypto
	{
		private static readonly string m_Vector = "IV-PLACEHOLDER16";
		private static readonly byte[] m_VectorBytes = System.Text.Encoding.ASCII.GetBytes(m_Vector);

		private static readonly string m_Salt = "SALT-PLACEHOLDER";
		private static readonly byte[] m_SaltBytes = System.Text.Encoding.ASCII.GetBytes(m_Salt);
		
		private static readonly int m_KeySize = 256;


		public static string SimpleEncryptString(string a_Source, string a_Password, int a_Iterations = 2)
		{
			return SimpleEncryptString<RijndaelManaged>(a_Source, a_Password, a_Iterations);
		}

		public static string SimpleDecryptString(string a_Encrypted, string a_Password, int a_Iterations = 2)
		{
			return SimpleDecryptString<RijndaelManaged>(a_Encrypted, a_Password, a_Iterations);
		}
	}
}
