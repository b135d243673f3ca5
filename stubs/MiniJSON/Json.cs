// Stand-in for MiniJSON's Json: writes dictionaries, lists, strings, numbers, booleans and null
// as compact JSON text, handing the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace MiniJSON
{
	public static class Json
	{
		private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			Formatting = Formatting.None,
			StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
		};

		// Returns the JSON text of aObject.
		public static string Serialize(object aObject)
		{
			return JsonConvert.SerializeObject(aObject, s_Settings);
		}
	}
}
