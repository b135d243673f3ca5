// Stand-in for NGUI's Localization: the languages of the "Localization" text table in Resources
// (a CSV whose first row is KEY then one column per language) and the chosen one, kept in
// PlayerPrefs; choosing a language sends OnLocalize to every running script.
using System.Linq;
using UnityEngine;

public static class Localization
{
	private const string PREF_KEY = "Language";

	private static string[] s_KnownLanguages;
	private static bool s_Loaded;

	// Null when there is no table.
	public static string[] knownLanguages
	{
		get
		{
			if (!s_Loaded)
			{
				s_Loaded = true;
				TextAsset table = Resources.Load<TextAsset>("Localization");
				if (table != null)
				{
					string header = table.text.Split('\n')[0].Trim();
					s_KnownLanguages = header.Split(',').Skip(1).Select(l => l.Trim().Trim('"')).ToArray();
				}
			}
			return s_KnownLanguages;
		}
	}

	public static string language
	{
		get
		{
			string[] languages = knownLanguages;
			return PlayerPrefs.GetString(PREF_KEY, languages != null && languages.Length > 0 ? languages[0] : "English");
		}
		set
		{
			if (language == value)
			{
				return;
			}
			PlayerPrefs.SetString(PREF_KEY, value);
			PlayerLoop.SendToAll("OnLocalize");
		}
	}
}
