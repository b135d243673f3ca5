/// <summary>
/// The extra certificates that the game's HTTPS requests trust on Android, added from their PEM
/// text; the requests here trust the system's certificates, so none is kept.
/// </summary>
public static class AndroidHttpsHelper
{
	/// <summary>
	/// The text is never parsed, so null or malformed PEM raises nothing.
	/// </summary>
	public static void AddCertificate(string aPem)
	{
	}
}
