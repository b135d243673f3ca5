/*
 * Talks to the messaging server under paths of the URL cached as MESSAGING_URL; every call first
 * asks the cache for the authorization value and sends it as the request's Authorization member.
 * Fetches turn the answer's JSON list into messages; posts send a JSON body and discard the
 * answer.
 */
using System.Collections.Generic;
using System.Linq;
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Json;

namespace Pelrotix.Messaging.Impl
{
	/// <summary>
	/// Reads, sends and deletes messages on the messaging server with the access token of the login.
	/// </summary>
	public class MessagingService : IMessagingService
	{
		private readonly ICacheBoundary m_Cache;
		private readonly IHttpBoundary m_Http;

		public MessagingService(ICacheBoundary a_Cache, IHttpBoundary a_Http)
		{
			m_Cache = a_Cache;
			m_Http = a_Http;
		}

		public Promise<IList<PelrotixMessage>> FetchUnreadMessages()
		{
			return FetchMessages("/api/messages/unread");
		}

		public Promise<IList<PelrotixMessage>> FetchReadMessages()
		{
			return FetchMessages("/api/messages/read");
		}

		public Promise<Void> SendMessage<T>(string a_Target, T a_Payload)
		{
			// The payload is held as an object, so Json.Serialize writes it by its runtime type,
			// nested under payload.
			return Post("/api/messages/send", new Dictionary<string, object> { { "target", a_Target }, { "payload", a_Payload } });
		}

		public Promise<Void> DeleteMessage(string a_MessageId)
		{
			return Post("/api/messages/delete", new Dictionary<string, object> { { "id", a_MessageId } });
		}

		private Promise<IList<PelrotixMessage>> FetchMessages(string a_Path)
		{
			return m_Cache.GetAuthorization()
				.Then(authorization => m_Http.Send(HttpRequest.Get(MessagingUrl(a_Path), new { Authorization = authorization })))
				.Then(answer => new Promise<IList<PelrotixMessage>>(Json.Parse(answer).ListItems
					.Select(m => new PelrotixMessage(m["id"].As<string>(), m["payload"])).ToList()));
		}

		private Promise<Void> Post(string a_Path, Dictionary<string, object> a_Body)
		{
			return m_Cache.GetAuthorization()
				.Then(authorization => m_Http.Send(HttpRequest.Post(MessagingUrl(a_Path), new { Authorization = authorization }, Json.Serialize(a_Body))))
				.Then(answer => new Promise<Void>(default(Void)));
		}

		private string MessagingUrl(string a_Path)
		{
			return m_Cache.GetUrl(CacheKey.MESSAGING_URL, a_Path);
		}
	}
}
