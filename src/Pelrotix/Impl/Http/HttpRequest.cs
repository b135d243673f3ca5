using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pelrotix.Impl.Http
{
	/// <summary>
	/// A request to a Pelrotix server: a GET, or a POST of a JSON body, with its headers. Headers and
	/// query parameters are given as objects whose properties are the names and values.
	/// </summary>
	public class HttpRequest
	{
		public string Url { get; private set; }
		public string Body { get; private set; }
		public Dictionary<string, string> Headers { get; private set; }

		private HttpRequest(string a_Url, object a_Headers, string a_Body)
		{
			Url = a_Url;
			Body = a_Body;
			Headers = Properties(a_Headers).ToDictionary(p => p.Key, p => p.Value);
			if (a_Body != null)
			{
				Headers["Content-Type"] = "application/json";
			}
		}

		public static HttpRequest Get(string a_Url, object a_Headers = null)
		{
			return new HttpRequest(a_Url, a_Headers, null);
		}

		public static HttpRequest Post(string a_Url, string a_Body)
		{
			return new HttpRequest(a_Url, null, a_Body);
		}

		public static HttpRequest Post(string a_Url, object a_Headers, string a_Body)
		{
			return new HttpRequest(a_Url, a_Headers, a_Body ?? string.Empty);
		}

		public static string QueryString(object a_Params)
		{
			return "?" + string.Join("&", Properties(a_Params).Select(p => UnityEngine.WWW.EscapeURL(p.Key) + "=" + UnityEngine.WWW.EscapeURL(p.Value)));
		}

		private static IEnumerable<KeyValuePair<string, string>> Properties(object a_Object)
		{
			if (a_Object == null)
			{
				return Enumerable.Empty<KeyValuePair<string, string>>();
			}
			return a_Object.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Select(p => new KeyValuePair<string, string>(p.Name, System.Convert.ToString(p.GetValue(a_Object), System.Globalization.CultureInfo.InvariantCulture)));
		}
	}
}
