/*
 * Holds shared localization constants: two-letter language codes, section names that callers pass
 * with a key to LocManager.GetString (as MainManager does with SECTION_POPUP), and a map from each
 * language code to its icon sprite name, built lazily on first read.
 */
using System.Collections.Generic;

using UnityEngine;

public static class LocData
{
	public static string ENUM_TEMPLATE_ID				= "56995a4d00a9e5aa0000000d";

	/// <summary>
	/// Each code here is a key in CodesAndIcon, so a new language needs an entry there as well, or
	/// indexing the map with its code throws KeyNotFoundException.
	/// </summary>
	public static string LANG_EN						= "en";
	public static string LANG_FR						= "fr";
	public static string LANG_CHINESE					= "zh";
	public static string LANG_SPANISH					= "es";
	public static string LANG_TURKISH					= "tr";
	public static string LANG_PORT						= "pt";
	public static string LANG_THAI						= "th";
	public static string LANG_RUSS						= "ru";
	public static string LANG_KOR						= "ko";
	public static string LANG_JAP						= "ja";
	public static string LANG_ITAL						= "it";
	public static string LANG_GERM						= "de";

	/// <summary>
	/// Section names are the first argument to LocManager.GetString, for example SECTION_POPUP with
	/// "POPUP_OK" in MainManager.RestartGame.
	/// </summary>
	public static string SECTION_HOME					= "HOME";
	public static string SECTION_POPUP					= "POPUP";
	public static string SECTION_HUD					= "HUD";
	public static string SECTION_OPTION					= "OPTIONS";
	public static string SECTION_OPTION_LANG			= "OPTIONS_LANG";
	public static string SECTION_IDLE_GAME				= "IDLE_GAME";
	public static string SECTION_SHOP					= "SHOP";
	public static string SECTION_NEWS					= "NEWS";
	public static string SECTION_MONSTERS_MENU			= "MONSTERS_MENU";
	public static string SECTION_BUFF_MENU				= "BUFF_MENU";
	public static string SECTION_ARTEFACT_MENU			= "ARTEFACT_MENU";
	public static string SECTION_POWER_UPS_MENU		    = "POWER_UPS_MENU";
	public static string SECTION_QUESTS					= "QUESTS";
	public static string SECTION_ACHIEVEMENT_MENU		= "ACHIEVEMENT_MENU";
	public static string SECTION_PRESTIGE_MENU			= "PRESTIGE_MENU";
	public static string SECTION_TUTORIAL_POPUP			= "TUTORIAL_POPUP";
	public static string SECTION_PLANETS				= "PLANETS";
	public static string SECTION_CREDITS				= "CREDITS";

	/// <summary>
	/// Null until CodesAndIcon is first read.
	/// </summary>
	private static Dictionary<string, string> m_CodesAndIcon;

	public static Dictionary<string,string> CodesAndIcon
	{
		get
		{
			// Built once from the current LANG_ values; later reads return the same instance, so a
			// caller's changes to it are seen by every other caller.
			if(m_CodesAndIcon == null)
			{
				m_CodesAndIcon = new Dictionary<string, string>();
				
				// Assigned through the indexer, so if two codes were ever equal the later line
				// would overwrite the earlier one rather than throw.
				m_CodesAndIcon[LANG_FR] = "ico_language_french_UI";
				m_CodesAndIcon[LANG_EN] = "ico_language_english_UI";
				m_CodesAndIcon[LANG_CHINESE] = "ico_language_chinese_UI";
				m_CodesAndIcon[LANG_SPANISH] = "ico_language_spanish_UI";
				m_CodesAndIcon[LANG_TURKISH] = "ico_language_turkish_UI";
				m_CodesAndIcon[LANG_PORT] = "ico_language_portuguese_UI";
				m_CodesAndIcon[LANG_THAI] = "ico_language_Thai_UI";
				m_CodesAndIcon[LANG_RUSS] = "ico_language_russian_UI";
				m_CodesAndIcon[LANG_KOR] = "ico_language_Korean_UI";
				m_CodesAndIcon[LANG_JAP] = "ico_language_japanese_UI";
				m_CodesAndIcon[LANG_ITAL] = "ico_language_italian_UI";
				m_CodesAndIcon[LANG_GERM] = "ico_language_german_UI";
			}
			
			return m_CodesAndIcon;
		}
	}
}
