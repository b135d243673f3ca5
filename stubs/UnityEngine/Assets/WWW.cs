// Stand-in for Unity's UnityEngine.WWW: a real HTTP request (GET, or POST when it has a body)
// made in the background; file paths and file:// URLs are read from disk. So that runs repeat,
// the player loop waits at the start of each frame for the requests still running: a request
// made in one frame is done by the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>
		/// Requests here time out after 30 seconds; Unity's WWW sets no timeout of its own.
		/// </summary>
		private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private static readonly List<Task> s_Running = new List<Task>();

		private readonly Task m_Task;
		private byte[] m_Bytes = new byte[0];
		private string m_Error;
		private Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

		public WWW(string aUrl) : this(aUrl, null, null)
		{
		}

		public WWW(string aUrl, byte[] aPostData, Dictionary<string, string> aHeaders)
		{
			m_Task = Task.Run(() => Run(aUrl, aPostData, aHeaders));
			lock (s_Running)
			{
				s_Running.Add(m_Task);
			}
		}

		internal static void WaitForRunning()
		{
			Task[] running;
			lock (s_Running)
			{
				running = s_Running.ToArray();
				s_Running.Clear();
			}
			Task.WaitAll(running, TimeSpan.FromSeconds(35));
		}

		public bool isDone
		{
			get { return m_Task.IsCompleted; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public string error
		{
			get { return isDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get { return isDone ? Encoding.UTF8.GetString(m_Bytes) : string.Empty; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return isDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
		}

		private async Task Run(string aUrl, byte[] aPostData, Dictionary<string, string> aHeaders)
		{
			try
			{
				if (!aUrl.Contains("://") || aUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = aUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(aUrl).LocalPath : aUrl;
					if (File.Exists(path))
					{
						m_Bytes = File.ReadAllBytes(path);
					}
					else
					{
						m_Error = "Couldn't open file " + path;
					}
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(aPostData != null ? HttpMethod.Post : HttpMethod.Get, aUrl);
				if (aPostData != null)
				{
					request.Content = new ByteArrayContent(aPostData);
				}
				if (aHeaders != null)
				{
					foreach (KeyValuePair<string, string> header in aHeaders)
					{
						if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
						{
							request.Content.Headers.Remove(header.Key);
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
				}
				using (HttpResponseMessage response = await s_Client.SendAsync(request))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync();
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
					{
						headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					}
					headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					m_ResponseHeaders = headers;
					if (!response.IsSuccessStatusCode)
					{
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public static string EscapeURL(string aText)
		{
			return Uri.EscapeDataString(aText).Replace("%20", "+");
		}

		public void Dispose()
		{
		}
	}
}
