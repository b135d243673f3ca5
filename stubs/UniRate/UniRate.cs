// Stand-in for the UniRate rating prompt plugin: it counts the game's launches (in PlayerPrefs)
// and asks for a rating after enough launches and days. There is no one to answer the prompt
// here, so a prompt shown counts as "remind me later".
using System;
using System.Globalization;
using UnityEngine;

public class UniRate
{
	private const int USES_UNTIL_PROMPT = 10;
	private const double DAYS_UNTIL_PROMPT = 3;
	private const double REMIND_PERIOD_DAYS = 1;

	private const string KEY_USES = "UniRateUsesCount";
	private const string KEY_FIRST_USE = "UniRateFirstUseDate";
	private const string KEY_REMINDED = "UniRateLastRemindedDate";

	private static UniRate s_Instance;

	// The rating helper; its creation counts one launch of the game.
	public static UniRate Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new UniRate();
			}
			return s_Instance;
		}
	}

	private UniRate()
	{
		if (!PlayerPrefs.HasKey(KEY_FIRST_USE))
		{
			SetDate(KEY_FIRST_USE, DateTime.UtcNow);
		}
		PlayerPrefs.SetInt(KEY_USES, PlayerPrefs.GetInt(KEY_USES) + 1);
		PlayerPrefs.Save();
	}

	// True when the game was launched often enough, over enough days, and the player was not
	// reminded too recently.
	public bool ShouldPromptForRating()
	{
		if (PlayerPrefs.GetInt(KEY_USES) < USES_UNTIL_PROMPT)
		{
			return false;
		}
		if ((DateTime.UtcNow - GetDate(KEY_FIRST_USE)).TotalDays < DAYS_UNTIL_PROMPT)
		{
			return false;
		}
		return !PlayerPrefs.HasKey(KEY_REMINDED) || (DateTime.UtcNow - GetDate(KEY_REMINDED)).TotalDays >= REMIND_PERIOD_DAYS;
	}

	// Shows the rating prompt, answered as "remind me later".
	public void ShowPrompt()
	{
		Debug.Log("UniRate: rating prompt shown");
		SetDate(KEY_REMINDED, DateTime.UtcNow);
		PlayerPrefs.Save();
	}

	private static void SetDate(string aKey, DateTime aDate)
	{
		PlayerPrefs.SetString(aKey, aDate.Ticks.ToString(CultureInfo.InvariantCulture));
	}

	private static DateTime GetDate(string aKey)
	{
		long ticks;
		if (long.TryParse(PlayerPrefs.GetString(aKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
		{
			return new DateTime(ticks, DateTimeKind.Utc);
		}
		return DateTime.UtcNow;
	}
}
