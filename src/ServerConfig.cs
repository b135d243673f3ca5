using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The addresses of the game's servers by environment, the pages that tell whether the internet is
/// reachable, the page view pixel and the A/B test keys: a settings asset.
/// </summary>
public class ServerConfig : ScriptableObject
{
	/// <summary>
	/// Path the asset is looked up by; moving or renaming the asset needs this changed too.
	/// </summary>
	public const string RESOURCE_PATH = "Config/ServerConfig";

	public string m_DevRoutingService;
	public string m_StagingRoutingService;
	public string m_LiveRoutingService;
	/// <summary>
	/// A list, so more than one address can be checked.
	/// </summary>
	public List<string> m_InternetCheckAddress = new List<string>();
	public string m_PageViewPixelAddress;
	public string m_FacebookPageAddress;
	public string m_ABTestPublicKey;
	public string m_ABTestPrivateKey;
}
