namespace Pelrotix.Impl.Http
{
	/// <summary>
	/// Sends a request and gives the answer's text, or an error naming the status when it failed.
	/// </summary>
	public interface IHttpBoundary
	{
		Promise<string> Send(HttpRequest a_Request);
	}
}
