/// <summary>
/// The mob is electrified: it slows down, loses juice, and the current jumps to a few mobs nearby.
/// </summary>
public class ElectricStatusEffect : BaseStatusEffect
{
	/// <summary>
	/// Fields are set before the base attach call and the end timer after it; the mob then drops
	/// its burning, freeze and poison effects.
	/// </summary>
	public override void OnBehaviorAttached()
	{
		m_Status = MobStatus.Electric;
		m_FX = EFX.NONE;
		m_UpdateTimer = 0.5f;
		base.OnBehaviorAttached();

		m_StatusEndTimer = 3.0f;

		m_IsContagious = true;
		m_EffectToPropagate = MobStatus.Electric;
		m_ChanceToSpread = 0.5f;
		m_MaxMobSpread = 2;
		m_SpreadRange = 5.0f;

		m_RemoveHPPercentPerSec = 0.1f;
		m_DieAfterEffect = false;
		m_Curable = true;

		// Attaching electric strips these three statuses from the mob.
		m_Mob.RemoveStatusEffect(MobStatus.Burning);
		m_Mob.RemoveStatusEffect(MobStatus.Freeze);
		m_Mob.RemoveStatusEffect(MobStatus.Poisoned);
	}

	public override void OnBehaviorTick()
	{
		base.OnBehaviorTick();
		if (m_Mob != null)
		{
			// Halves whatever speed the mob has after the base tick has run.
			m_Mob.m_CurrentSpeed /= 2.0f;
		}
	}
}
