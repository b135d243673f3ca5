/// <summary>
/// The mob is dying: it stops where it is and is killed when the effect ends.
/// </summary>
public class DeadStatusEffect : BaseStatusEffect
{
	public override void OnBehaviorAttached()
	{
		m_Status = MobStatus.Dead;
		m_FX = EFX.NONE;
		// m_UpdateTimer is set before the base call and the other fields after it, so these values
		// replace what the base sets.
		m_UpdateTimer = 0.5f;
		base.OnBehaviorAttached();

		m_StatusEndTimer = 0.5f;
		m_IsContagious = false;
		m_DieAfterEffect = true;
		m_Curable = false;
	}

	public override void OnBehaviorTick()
	{
		if (m_Mob != null)
		{
			m_Mob.m_CurrentSpeed = 0.0f;
		}
		base.OnBehaviorTick();
	}
}
