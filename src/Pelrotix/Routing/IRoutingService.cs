namespace Pelrotix.Routing
{
	/// <summary>
	/// Asks the routing server, for an application, version and environment, where its other servers are.
	/// </summary>
	public interface IRoutingService
	{
		void SetContext(string a_BaseURL, string a_AppName, string a_AppVersion, string a_Environment);
		Promise<IRoutingData> FetchData(bool a_ForceUpdate = false);
	}
}
