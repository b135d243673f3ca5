using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelrotix.Impl.Parsing;

namespace Pelrotix.Impl.Json
{
	/// <summary>
	/// A parsed JSON value: a dictionary, a list, or a string, number, boolean or null read with As.
	/// </summary>
	public class FValue
	{
		public enum Kind
		{
			Null,
			String,
			Number,
			Bool,
			Dict,
			List
		}

		private readonly Kind m_Kind;
		private readonly string m_Text;
		private readonly Dictionary<string, FValue> m_Dict;
		private readonly List<FValue> m_List;

		internal FValue(Kind a_Kind, string a_Text)
		{
			m_Kind = a_Kind;
			m_Text = a_Text;
		}

		internal FValue(Dictionary<string, FValue> a_Dict)
		{
			m_Kind = Kind.Dict;
			m_Dict = a_Dict;
		}

		internal FValue(List<FValue> a_List)
		{
			m_Kind = Kind.List;
			m_List = a_List;
		}

		public FValue this[string a_Key]
		{
			get
			{
				FValue value;
				if (m_Dict == null || !m_Dict.TryGetValue(a_Key, out value))
				{
					throw new KeyNotFoundException("No JSON value for key '" + a_Key + "'");
				}
				return value;
			}
		}

		public IEnumerable<string> Keys
		{
			get { return m_Dict != null ? m_Dict.Keys : Enumerable.Empty<string>(); }
		}

		public int DictCount
		{
			get { return m_Dict != null ? m_Dict.Count : 0; }
		}

		public IEnumerable<KeyValuePair<string, FValue>> DictItems
		{
			get { return m_Dict ?? Enumerable.Empty<KeyValuePair<string, FValue>>(); }
		}

		public IEnumerable<FValue> ListItems
		{
			get { return m_List ?? Enumerable.Empty<FValue>(); }
		}

		/// <summary>
		/// The value as T: text and numbers convert to the type asked; as object, a number is an int
		/// when it fits, else a long or a double, and dictionaries and lists hold plain values.
		/// </summary>
		public T As<T>()
		{
			if (typeof(T) == typeof(object))
			{
				return (T)ToObject();
			}
			if (m_Kind == Kind.Null)
			{
				return default(T);
			}
			if (typeof(T) == typeof(string))
			{
				return (T)(object)ToString();
			}
			return Parser.Parse<T>(m_Text);
		}

		private object ToObject()
		{
			switch (m_Kind)
			{
				case Kind.String:
					return m_Text;
				case Kind.Bool:
					return m_Text == "true";
				case Kind.Number:
					int intValue;
					long longValue;
					if (int.TryParse(m_Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
					{
						return intValue;
					}
					if (long.TryParse(m_Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
					{
						return longValue;
					}
					return double.Parse(m_Text, CultureInfo.InvariantCulture);
				case Kind.Dict:
					return m_Dict.ToDictionary(p => p.Key, p => p.Value.ToObject());
				case Kind.List:
					return m_List.Select(v => v.ToObject()).ToList();
				default:
					return null;
			}
		}

		public override string ToString()
		{
			if (m_Kind == Kind.Dict || m_Kind == Kind.List)
			{
				return Json.Serialize(ToObject());
			}
			return m_Text ?? string.Empty;
		}
	}
}
