namespace Pelrotix.Routing
{
	/// <summary>
	/// The values of a routing answer by key.
	/// </summary>
	public interface IRoutingData
	{
		T GetValueOrDefault<T>(string a_Key, T a_DefaultValue);
		T GetValueOrCrash<T>(string a_Key);
	}
}
