using System;

/// <summary>
/// One request to rate the game, from the choice popup to the thanks popup; its callback runs
/// when the player is done with it.
/// </summary>
public class PromptProcess
{
	/// <summary>
	/// Set to RATE or COMMENT just before the thanks popup opens.
	/// </summary>
	public EThanksMode m_ThanksMode;
	public Action m_OnDone;
}
