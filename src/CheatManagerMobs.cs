using UnityEngine;
using FrimaEngine;

public class CheatManagerMobs : CheatManager
{
	/// <summary>
	/// Compile-time constants, so other assemblies embed these values when they are built.
	/// </summary>
	public const string PromptToRateSection = "PromptToRate";
	public const string BackButtonSection = "BackButton";
}
