// Stand-in for the game's servers (routing, guest login, messaging, event reporting and its page view
// pixel, A/B tests, transaction validation, the internet check page): one HTTP server on 127.0.0.1 at a free port, which keeps
// in memory what the game sends so that the start and the tests can read it. Its guests and their
// messages are kept in the run folder's server.json, as the real server keeps them from one start to the next.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine.Purchasing;

public class GameServer : IDisposable
{
	public class Guest
	{
		public string FrimaId;
		public string Token;
		public int Logins;
	}

	public class Message
	{
		public string Id;
		public string FrimaId;
		public Dictionary<string, string> Payload;
		public bool Read;
	}

	// What server.json holds.
	private class Kept
	{
		public List<Guest> Guests = new List<Guest>();
		public List<Message> Messages = new List<Message>();
	}

	private static readonly JsonSerializerOptions s_KeptForm = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	private readonly HttpListener m_Listener = new HttpListener();
	private Thread m_Thread;
	private readonly object m_Lock = new object();
	private readonly List<Dictionary<string, string>> m_RoutingRequests = new List<Dictionary<string, string>>();
	private readonly Dictionary<string, Guest> m_Guests = new Dictionary<string, Guest>();
	private readonly List<Message> m_Messages = new List<Message>();
	private readonly List<Dictionary<string, string>> m_Events = new List<Dictionary<string, string>>();
	private readonly List<Dictionary<string, string>> m_PixelHits = new List<Dictionary<string, string>>();

	// The templates version that the routing answer names.
	public int TemplatesVersion { get; set; } = 117;

	public string Url { get; private set; }

	// The folder whose files the CDN (Url/cdn/) serves: the versioning files of a templates version
	// newer than the game's own. None by default.
	public string CdnFolder { get; set; }

	public static GameServer Start()
	{
		GameServer server = new GameServer();
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server.Url = "http://127.0.0.1:" + port;
		server.m_Listener.Prefixes.Add(server.Url + "/");
		if (File.Exists(KeptFile))
		{
			Kept kept = JsonSerializer.Deserialize<Kept>(File.ReadAllText(KeptFile), s_KeptForm);
			kept.Guests.ForEach(aGuest => server.m_Guests[aGuest.FrimaId] = aGuest);
			server.m_Messages.AddRange(kept.Messages);
		}
		server.m_Listener.Start();
		server.m_Thread = new Thread(server.Listen) { IsBackground = true, Name = "GameServer" };
		server.m_Thread.Start();
		return server;
	}

	public void Dispose()
	{
		m_Listener.Close();
		m_Thread.Join();
	}

	private static string KeptFile
	{
		get { return Path.Combine(UnityEngine.Application.RunFolder, "server.json"); }
	}

	private void Keep()
	{
		Directory.CreateDirectory(UnityEngine.Application.RunFolder);
		File.WriteAllText(KeptFile, JsonSerializer.Serialize(new Kept { Guests = m_Guests.Values.ToList(), Messages = m_Messages }, s_KeptForm));
	}

	#region What the game sent

	public List<Dictionary<string, string>> RoutingRequests { get { lock (m_Lock) { return m_RoutingRequests.ToList(); } } }
	public List<Guest> Guests { get { lock (m_Lock) { return m_Guests.Values.ToList(); } } }
	public List<Message> Messages { get { lock (m_Lock) { return m_Messages.ToList(); } } }
	// Each reported event's fields, with the sessionId, userId and installId of its batch.
	public List<Dictionary<string, string>> Events { get { lock (m_Lock) { return m_Events.ToList(); } } }
	public List<Dictionary<string, string>> PixelHits { get { lock (m_Lock) { return m_PixelHits.ToList(); } } }

	#endregion

	#region What the game is to receive

	// Puts an unread message with this payload in the guest's inbox.
	public Message AddMessage(string aFrimaId, Dictionary<string, string> aPayload)
	{
		lock (m_Lock)
		{
			Message message = new Message { Id = Guid.NewGuid().ToString("N"), FrimaId = aFrimaId, Payload = aPayload };
			m_Messages.Add(message);
			Keep();
			return message;
		}
	}

	#endregion

	private void Listen()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = m_Listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			HttpListenerRequest request = context.Request;
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			int status = 200;
			string answer;
			lock (m_Lock)
			{
				answer = Answer(request.Url.AbsolutePath.TrimEnd('/'), request.QueryString, request.Headers["Authorization"], body, ref status);
				Keep();
			}
			byte[] bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The server was closed while it answered: it stops listening.
				return;
			}
		}
	}

	private string Answer(string aPath, NameValueCollection aQuery, string aAuthorization, string aBody, ref int aStatus)
	{
		switch (aPath)
		{
			case "/generate_204":
				aStatus = 204;
				return null;
			case "/pixel.gif":
				m_PixelHits.Add(aQuery.AllKeys.ToDictionary(k => k, k => aQuery[k]));
				aStatus = 204;
				return null;
			case "/api/routing":
				m_RoutingRequests.Add(aQuery.AllKeys.ToDictionary(k => k, k => aQuery[k]));
				return JsonSerializer.Serialize(new Dictionary<string, object>
				{
					{ "cdn-path", Url + "/cdn/" }, { "version-templates", TemplatesVersion },
					{ "login-url", Url }, { "messaging-url", Url }, { "reporting-url", Url }, { "transaction-url", Url }
				});
			case "/api/guest/login":
				return GuestLogin(Fields(aBody), ref aStatus);
			case "/api/guest/setInfos":
				Dictionary<string, string> infos = Fields(aBody);
				Guest guest;
				if (!m_Guests.TryGetValue(infos.GetValueOrDefault("frima_id", string.Empty), out guest))
				{
					aStatus = 404;
					return "Unknown guest";
				}
				return "{}";
			case "/api/events/batch":
				ReceiveEvents(aBody);
				return "{}";
			case "/api/abtest/variation":
				aStatus = 404;
				return "No test " + aQuery["test"];
			case "/api/abtest/event":
				return "{}";
			case "/api/transaction/android/validate":
				return ValidateTransaction(Fields(aBody), ref aStatus);
		}
		if (aPath.StartsWith("/cdn/") && CdnFolder != null && File.Exists(Path.Combine(CdnFolder, aPath.Substring("/cdn/".Length))))
		{
			return File.ReadAllText(Path.Combine(CdnFolder, aPath.Substring("/cdn/".Length)));
		}
		if (aPath.StartsWith("/api/messages/"))
		{
			Guest guest = m_Guests.Values.FirstOrDefault(g => aAuthorization == "Bearer " + g.Token);
			if (guest == null)
			{
				aStatus = 401;
				return "Not logged in";
			}
			return Messaging(guest, aPath.Substring("/api/messages/".Length), aBody, ref aStatus);
		}
		aStatus = 404;
		return "No such page: " + aPath;
	}

	// Makes a guest when none is named, logs in a known one, and refuses an unknown one (418).
	private string GuestLogin(Dictionary<string, string> aBody, ref int aStatus)
	{
		string frimaId;
		Guest guest;
		if (!aBody.TryGetValue("frima_id", out frimaId))
		{
			guest = new Guest { FrimaId = Guid.NewGuid().ToString("N") };
			m_Guests[guest.FrimaId] = guest;
		}
		else if (!m_Guests.TryGetValue(frimaId, out guest))
		{
			aStatus = 418;
			return "Unknown guest " + frimaId;
		}
		guest.Token = Guid.NewGuid().ToString("N");
		guest.Logins++;
		return JsonSerializer.Serialize(new Dictionary<string, string> { { "frima_id", guest.FrimaId }, { "access_token", guest.Token } });
	}

	// Unread messages are read once fetched; read ones stay until deleted.
	private string Messaging(Guest aGuest, string aAction, string aBody, ref int aStatus)
	{
		List<Message> inbox = m_Messages.Where(m => m.FrimaId == aGuest.FrimaId).ToList();
		switch (aAction)
		{
			case "unread":
			case "read":
				List<Message> listed = inbox.Where(m => m.Read == (aAction == "read")).ToList();
				listed.ForEach(m => m.Read = true);
				return "[" + string.Join(",", listed.Select(m => "{\"id\":" + JsonSerializer.Serialize(m.Id) + ",\"payload\":" + JsonSerializer.Serialize(m.Payload) + "}")) + "]";
			case "send":
				return "{}";
			case "delete":
				string id = Fields(aBody).GetValueOrDefault("id", string.Empty);
				if (m_Messages.RemoveAll(m => m.FrimaId == aGuest.FrimaId && m.Id == id) == 0)
				{
					aStatus = 404;
					return "No message " + id;
				}
				return "{}";
		}
		aStatus = 404;
		return "No such messaging action: " + aAction;
	}

	// A receipt is valid when the store took payment for its product under its purchase token;
	// any other is refused with the answer the Pelrotix transaction service reads as a cheat.
	private string ValidateTransaction(Dictionary<string, string> aBody, ref int aStatus)
	{
		if (!UnityPurchasing.IsPaid(aBody.GetValueOrDefault("purchaseToken"), aBody.GetValueOrDefault("productId")))
		{
			aStatus = 403;
			return "Please do not cheat. The receipt was not paid.";
		}
		return "{}";
	}

	private void ReceiveEvents(string aBody)
	{
		using (JsonDocument batch = JsonDocument.Parse(aBody))
		{
			Dictionary<string, string> session = Fields(batch.RootElement);
			foreach (JsonElement reported in batch.RootElement.GetProperty("lstEvents").EnumerateArray())
			{
				Dictionary<string, string> fields = Fields(reported);
				foreach (string key in new[] { "sessionId", "userId", "installId" })
				{
					fields[key] = session.GetValueOrDefault(key);
				}
				m_Events.Add(fields);
			}
		}
	}

	private static Dictionary<string, string> Fields(string aJson)
	{
		using (JsonDocument document = JsonDocument.Parse(string.IsNullOrEmpty(aJson) ? "{}" : aJson))
		{
			return Fields(document.RootElement);
		}
	}

	// An object's fields as text: strings as they are, other values as their JSON.
	private static Dictionary<string, string> Fields(JsonElement aObject)
	{
		return aObject.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
	}
}
