using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// The extra certificates that the game's HTTPS requests trust on Android, added from their PEM text.
/// </summary>
public static class AndroidHttpsHelper
{
	private static readonly List<X509Certificate2> s_Certificates = new List<X509Certificate2>();

	public static void AddCertificate(string aPem)
	{
		s_Certificates.Add(X509Certificate2.CreateFromPem(aPem));
	}
}
