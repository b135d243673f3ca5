/*
 * Counts FLAME_THROWER curve upgrades: Activate subscribes to the upgrade manager's upgrade event,
 * and Kill unsubscribes only while that manager still exists.
 */
using UnityEngine;

public class AchievementUpgradeMonstersCount : IntAchievementData
{
	public AchievementUpgradeMonstersCount()
	{
	}
	
	public override void Activate()
	{
		MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded 	+= OnUpgrade;
	}
	
	public override void Kill()
	{
		if(MonoSingleton<UpgradeManager>.IsInstantiated)
		{
			MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= OnUpgrade;
		}
	}
	
	private void OnUpgrade(ECurveId aCurve, int aLevel, bool aFromPrestige)
	{
		if (aCurve != ECurveId.FLAME_THROWER)
		{
			return;
		}
		
		// Upgrades reported as coming from prestige add nothing.
		if (aFromPrestige)
		{
			//we dont manage this progress here
			return;
		}
		
		Increment(1);
	}
}
