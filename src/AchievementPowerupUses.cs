/*
 * Integer-count achievement with no event hooks of its own; Activate and Kill are empty.
 */
using UnityEngine;

public class AchievementPowerupUses : IntAchievementData
{
	public AchievementPowerupUses()
	{
	}

	public override void Activate()
	{
	}

	public override void Kill()
	{
	}
}
