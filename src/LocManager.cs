using System;
using System.Collections.Generic;
using System.Globalization;
using frima.common.patterns;
using frima.localization.driver;
using UnityEngine;

/// <summary>
/// The game's strings in the player's language: the string tables sit in
/// persistentDataPath/loc (one file a language), or in the in-build archive
/// (StreamingAssets/loc.zip) until the versioning extracts it there; a string the language
/// lacks falls back to English. RefreshLang reads the player's language again and tells the listeners.
/// </summary>
public class LocManager : MonoSingleton<LocManager>
{
	private bool m_Initialized;

	public event Action LangChangedEvent;

	public bool Initialized
	{
		get { return m_Initialized; }
	}

	public static string LocFolder
	{
		get { return Application.persistentDataPath + "/loc/"; }
	}

	public static string InBuildArchive
	{
		get { return Application.streamingAssetsPath + "/loc.zip"; }
	}

	public string Language
	{
		get { return Singleton<LocalizationDriver>.Instance.Language; }
	}

	// The strings are readable as soon as the manager wakes, in the player's language once the profile is known.
	protected override void Init()
	{
		RefreshLang();
	}

	public void InitManager()
	{
		RefreshLang();
		m_Initialized = true;
	}

	public void RefreshLang()
	{
		// Until the profile exists, English is used. InitManager calls this again once the profile
		// is known, so the player's language replaces it.
		string lang = PlayerProfile.IsInstantiated ? PlayerProfile.Instance.Lang : LocData.LANG_EN;
		Singleton<LocalizationDriver>.Instance.ChangeLanguage(LocFolder, InBuildArchive, lang);
		// The event fires on every call, even when the language did not change.
		if (LangChangedEvent != null)
		{
			LangChangedEvent();
		}
	}

	public bool HasString(string aSection, string aKey)
	{
		string text;
		return Singleton<LocalizationDriver>.Instance.TryGetString(aSection, aKey, out text);
	}

	/// <summary>The string of a section and key, formatted with the arguments; the key itself when no table has it.</summary>
	public string GetString(string aSection, string aKey, params object[] aArgs)
	{
		string text;
		if (!Singleton<LocalizationDriver>.Instance.TryGetString(aSection, aKey, out text))
		{
			Debug.LogWarning("LocManager: no string " + aSection + "/" + aKey);
			// The key itself is returned so the UI shows something readable. The warning names the
			// section and key to add.
			return aKey;
		}
		// Invariant culture keeps number formatting the same in every language. Without arguments
		// the text is returned raw, so braces in it are never parsed as format items.
		return aArgs != null && aArgs.Length > 0 ? string.Format(CultureInfo.InvariantCulture, text, aArgs) : text;
	}

	/// <summary>A duration as days, hours, minutes and seconds ("1d 02h"), from its largest unit; aMaxUnits limits how many units show (0: all).</summary>
	public string FormatTimeSpan(TimeSpan aTime, int aMaxUnits = 0)
	{
		// A negative duration shows as "0s".
		if (aTime < TimeSpan.Zero)
		{
			aTime = TimeSpan.Zero;
		}
		int[] values = { aTime.Days, aTime.Hours, aTime.Minutes, aTime.Seconds };
		string[] units = { "d", "h", "m", "s" };
		List<string> parts = new List<string>();
		for (int i = 0; i < values.Length; ++i)
		{
			// Leading zero units are skipped, but seconds are always kept. A zero duration
			// therefore still gives "0s".
			if (parts.Count == 0 && values[i] == 0 && i < values.Length - 1)
			{
				continue;
			}
			// The first unit is unpadded and later ones take two digits. For example, 1 day 2
			// hours 5 minutes gives "1d 02h 05m 00s", and with aMaxUnits 2 it gives "1d 02h".
			parts.Add((parts.Count == 0 ? values[i].ToString() : values[i].ToString("00")) + units[i]);
			if (aMaxUnits > 0 && parts.Count == aMaxUnits)
			{
				break;
			}
		}
		return string.Join(" ", parts);
	}

	public string FormatTimeFromSeconds(float aSeconds, int aMaxUnits = 0)
	{
		return FormatTimeSpan(TimeSpan.FromSeconds(aSeconds), aMaxUnits);
	}
}
