/*
 * On start, fills the current objective's whole juice quota. It then pays juice from getIdleJuice,
 * using the face-level mob juice value, the current kill rate and two days' worth of seconds, and
 * closes the upgrade panel. Stopping does nothing.
 */
using FrimaEngine;

public class MakeItJuicePerk : TimedDurationPerk
{
	#region Methods
	#region Protected

	protected override void StartPerk()
	{
		ObjectiveManager.Instance.AddJuice(ObjectiveManager.Instance.JuiceQuota);
		CurrencyManager.Instance.AddJuice(JuiceGivenNow(), CurrencyManager.JuiceSource.PERK);

		if (GameManager.IsInstantiated)
		{
			GameManager.Instance.m_UpgradeScreen.ClosePanel();
		}
	}

	public MobUnit JuiceGivenNow()
	{
		return IdleGameManager.Instance.getIdleJuice(
				FormulaManager.Instance.GetMobUnitValue( ECurveId.MOB, ECurveProperty.JUICE, LevelManager.Instance.FaceLevel ),
				IdleGameManager.Instance.m_MobKillPerMinute,
				FormulaManager.SECOND_IN_DAY * 2,     //2 days
				1
	            );
	}

    protected override void StopPerk()
    {
        //Do Nothing
    }
    #endregion
    #endregion
}
