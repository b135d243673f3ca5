namespace Pelrotix.Routing
{
	/// <summary>
	/// Asks the routing server, for an application, version and environment, where its other servers are.
	/// </summary>
	public interface IRoutingService
	{
	}
}
