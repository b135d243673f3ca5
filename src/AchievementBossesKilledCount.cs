using UnityEngine;

/// <summary>
/// Activate and Kill subscribe to nothing, so progress comes from outside Increment calls.
/// </summary>
public class AchievementBossesKilledCount : IntAchievementData
{
	public AchievementBossesKilledCount()
	{
	}

	public override void Activate()
	{
		//dont think it is needed
	}

	public override void Kill()
	{
	}
}
