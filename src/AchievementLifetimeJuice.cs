/*
 * Achievement counted in MobUnit amounts with no event hooks of its own; Activate and Kill are
 * empty.
 */
using UnityEngine;

public class AchievementLifetimeJuice : MobUnitAchievementData
{
	public AchievementLifetimeJuice()
	{
	}

	public override void Activate()
	{
	}

	public override void Kill()
	{
	}
}
