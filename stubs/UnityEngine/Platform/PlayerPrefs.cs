// Stand-in for Unity's UnityEngine.PlayerPrefs: keys and values kept in a file of the run folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> s_Values;
		private static string s_LoadedFrom;

		private static string FilePath
		{
			get { return Path.Combine(Application.RunFolder, "playerprefs.json"); }
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values == null || s_LoadedFrom != FilePath)
				{
					s_LoadedFrom = FilePath;
					s_Values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return s_Values;
			}
		}

		public static void SetInt(string aKey, int aValue)
		{
			Values[aKey] = aValue.ToString(CultureInfo.InvariantCulture);
		}

		public static void SetString(string aKey, string aValue)
		{
			Values[aKey] = aValue;
		}

		public static int GetInt(string aKey, int aDefault = 0)
		{
			string value;
			int result;
			// Values are all kept as text, so GetInt also reads back a string of digits set with
			// SetString; Unity keeps each value's type and gives the default there.
			return Values.TryGetValue(aKey, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : aDefault;
		}

		public static string GetString(string aKey, string aDefault = "")
		{
			string value;
			return Values.TryGetValue(aKey, out value) ? value : aDefault;
		}

		public static bool HasKey(string aKey)
		{
			return Values.ContainsKey(aKey);
		}

		public static void DeleteKey(string aKey)
		{
			Values.Remove(aKey);
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.RunFolder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}
}
