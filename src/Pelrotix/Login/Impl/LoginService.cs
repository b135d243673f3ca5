/*
 * Logs in as a guest by posting a JSON body to the login URL held in the cache, with the stored
 * guest id when there is one; the answer's id goes to storage for later launches and its token to
 * the cache. ClearGuest undoes both.
 */
using System.Collections.Generic;
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Logging;
using Pelrotix.Impl.Storage;

namespace Pelrotix.Login.Impl
{
	/// <summary>
	/// Guest login: the login server makes a guest the first time and is then sent the guest's Frima id,
	/// kept in storage. The access token it gives is cached for the other services.
	/// </summary>
	public class LoginService : ILoginService
	{
		private readonly ICacheBoundary m_Cache;
		private readonly IHttpBoundary m_Http;
		private readonly IStorageBoundary m_Storage;

		public LoginService(ICacheBoundary a_Cache, IHttpBoundary a_Http, IStorageBoundary a_Storage)
		{
			m_Cache = a_Cache;
			m_Http = a_Http;
			m_Storage = a_Storage;
		}

		public Promise<PelrotixAccessToken> GuestLogin()
		{
			return new Promise<PelrotixAccessToken>(resolver =>
			{
				Dictionary<string, string> body = new Dictionary<string, string>();
				string frimaId = GetGuestFrimaId();
				// With no stored id the body is an empty JSON object, {}, and the server makes a
				// new guest.
				if (!string.IsNullOrEmpty(frimaId))
				{
					body.Add("frima_id", frimaId);
				}
				m_Http.Send(HttpRequest.Post(m_Cache.GetUrl(CacheKey.LOGIN_URL, "/api/guest/login"), Json.Serialize(body)))
					.Then(answer => resolver.Fulfill(OnGuestLogin(answer)))
					.Catch(resolver.Reject);
			});
		}

		private PelrotixAccessToken OnGuestLogin(string a_Answer)
		{
			FValue json = Json.Parse(a_Answer);
			// The indexer throws KeyNotFoundException when the answer lacks either key.
			PelrotixAccessToken token = new PelrotixAccessToken(json["access_token"].As<string>(), json["frima_id"].As<string>());
			m_Storage.Store(StorageKey.LOGIN_GUEST_ID, token.FrimaId);
			m_Cache.Set(CacheKey.ACCES_TOKEN, token.Token);
			Logger.Info("Logged in as guest " + token.FrimaId);
			return token;
		}

		public string GetGuestFrimaId()
		{
			return m_Storage.Retrieve(StorageKey.LOGIN_GUEST_ID);
		}

		public void ClearGuest()
		{
			// The token is dropped first, then the id is forgotten, so the next GuestLogin sends
			// no id.
			Logout();
			m_Storage.Store(StorageKey.LOGIN_GUEST_ID, null);
		}

		public void Logout()
		{
			// Only the cached token goes; the stored id stays, so the next GuestLogin returns as
			// the same guest.
			m_Cache.Unset(CacheKey.ACCES_TOKEN);
		}
	}
}
