/*
 * Converts JSON text into FValue trees through JsonDocument, recursing in ToValue, and writes
 * objects back as JSON text with JsonSerializer, which FValue also uses to print its dictionaries
 * and lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Pelrotix.Impl.Json
{
	/// <summary>
	/// Reads JSON text into FValue trees and writes objects (dictionaries, lists, values and the public
	/// fields of classes) as JSON text.
	/// </summary>
	public static class Json
	{
		private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };

		public static FValue Parse(string a_Text)
		{
			using (JsonDocument document = JsonDocument.Parse(a_Text))
			{
				return ToValue(document.RootElement);
			}
		}

		public static string Serialize(object a_Value)
		{
			// A null value has no runtime type, so object is used, and the text written is null.
			return JsonSerializer.Serialize(a_Value, a_Value == null ? typeof(object) : a_Value.GetType(), s_Options);
		}

		private static FValue ToValue(JsonElement a_Element)
		{
			switch (a_Element.ValueKind)
			{
				case JsonValueKind.Object:
					return new FValue(a_Element.EnumerateObject().ToDictionary(p => p.Name, p => ToValue(p.Value)));
				case JsonValueKind.Array:
					return new FValue(a_Element.EnumerateArray().Select(ToValue).ToList());
				case JsonValueKind.String:
					return new FValue(FValue.Kind.String, a_Element.GetString());
				case JsonValueKind.Number:
					// Numbers keep their raw text, so FValue can later choose int, long or double
					// without losing digits.
					return new FValue(FValue.Kind.Number, a_Element.GetRawText());
				case JsonValueKind.True:
				case JsonValueKind.False:
					return new FValue(FValue.Kind.Bool, a_Element.GetRawText());
				default:
					return new FValue(FValue.Kind.Null, null);
			}
		}
	}
}
