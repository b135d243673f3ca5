/*
 * On start, asks PowerUpsManager to reset all cooldowns and FrenzyManager to record a reset
 * purchase; StopPerk does nothing.
 */
using FrimaEngine;

public class ResetCooldownPerk : TimedDurationPerk
{
	#region Methods

	#region Protected
	protected override void StartPerk()
	{
		PowerUpsManager.Instance.ResetAllCooldown();
		FrenzyManager.Instance.PurchaseFrenzyResetPerk();
	}

	protected override void StopPerk()
	{
		// Nothing to do...
	}
	#endregion

	#endregion
}
