/// <summary>
/// The sections of the string tables (LocData names the same sections as strings).
/// </summary>
public enum LocSection
{
	/// <summary>
	/// Unity stores these by integer value, so new sections go at the end to keep stored values
	/// valid.
	/// </summary>
	HOME,
	POPUP,
	HUD,
	OPTIONS,
	OPTIONS_LANG,
	IDLE_GAME,
	SHOP,
	NEWS,
	MONSTERS_MENU,
	BUFF_MENU,
	ARTEFACT_MENU,
	POWER_UPS_MENU,
	QUESTS,
	ACHIEVEMENT_MENU,
	PRESTIGE_MENU,
	TUTORIAL_POPUP,
	PLANETS,
	CREDITS
}
