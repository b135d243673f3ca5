using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// A status that a mob carries for a while (its flag in the mob's status, its FX on the mob):
/// attached by Mob.AddStatusEffect, ticked by the mob each frame, it runs UpdateStatusEffect every
/// m_UpdateTimer seconds (spreading to nearby mobs when contagious), drains the mob's juice when
/// it says so and ends after m_StatusEndTimer seconds (never when negative), killing the mob when
/// m_DieAfterEffect is set.
/// </summary>
public class BaseStatusEffect : BaseBehavior
{
	#region Data

	protected MobStatus m_Status;
	protected EFX m_FX = EFX.NONE;
	protected MobAnimation m_MobAnimation = MobAnimation.Walk;

	/// <summary>
	/// Negative means the effect never ends by time.
	/// </summary>
	protected float m_StatusEndTimer = -1.0f;
	protected float m_StatusEndTime;
	protected float m_UpdateTimer;
	protected float m_UpdateTime;

	protected bool m_IsContagious;
	protected MobStatus m_EffectToPropagate;
	protected float m_ChanceToSpread;
	protected int m_MaxMobSpread;
	protected float m_SpreadRange;
	protected int m_MobSpread;

	protected float m_RemoveHPPercentPerSec;
	protected bool m_DieAfterEffect;
	protected bool m_Curable;

	private FXManager.FXData m_FXData;

	#endregion

	#region Properties

	// Number of mobs that this effect's chain of spreading already reached
	public int MobSpread
	{
		get { return m_MobSpread; }
		set { m_MobSpread = value; }
	}

	public MobAnimation CurrentMobAnimation
	{
		get { return m_MobAnimation; }
		set { m_MobAnimation = value; }
	}

	#endregion

	#region Behavior

	// The mob is known from the start, so that an effect may read it before its base attaches
	private void Awake()
	{
		m_Mob = GetComponent<Mob>();
	}

	public override void OnBehaviorAttached()
	{
		base.OnBehaviorAttached();

		// Timers and the spread count restart on every attach, so a reattached effect counts from
		// zero.
		m_StatusEndTime = 0.0f;
		m_UpdateTime = 0.0f;
		m_MobSpread = 0;
		EMobStatus.AddFlag(ref m_Mob.m_MobStatus, m_Status);

		if (m_FX != EFX.NONE && MonoSingleton<FXManager>.IsInstantiated)
		{
			m_FXData = MonoSingleton<FXManager>.Instance.SpawnFX(m_FX, m_Mob.m_Position, m_Mob.transform);
		}
	}

	public override void OnBehaviorDetached()
	{
		// Clean runs only for an attached effect, so detaching one that never attached leaves the
		// mob's flags and FX alone.
		if (m_Attached)
		{
			Clean();
		}
		base.OnBehaviorDetached();
	}

	public override void OnBehaviorTick()
	{
		base.OnBehaviorTick();
		if (!m_Attached)
		{
			return;
		}

		float dt = Time.deltaTime;
		m_StatusEndTime += dt;

		if (m_UpdateTimer > 0.0f)
		{
			m_UpdateTime += dt;
			if (m_UpdateTime >= m_UpdateTimer)
			{
				// Subtracting keeps the leftover time so the period does not drift; still, at most
				// one update runs per frame even when dt spans several periods.
				m_UpdateTime -= m_UpdateTimer;
				UpdateStatusEffect();
			}
		}

		if (m_RemoveHPPercentPerSec > 0.0f && !m_Mob.Dying)
		{
			// m_RemoveHPPercentPerSec is a fraction per second of the total juice: 0.1 over a 0.5
			// s frame removes 5% of it.
			m_Mob.RemoveJuice(m_Mob.TotalJuice * (m_RemoveHPPercentPerSec * dt), EQuestRestriction.MONSTERS_ONLY);
		}

		// m_Attached is checked again because the update and drain above run code that may detach
		// this effect.
		if (m_Attached && m_StatusEndTimer >= 0.0f && m_StatusEndTime >= m_StatusEndTimer)
		{
			OnStatusEffectEnd();
		}
	}

	// Runs every m_UpdateTimer seconds: a contagious effect passes to the mobs around
	protected virtual void UpdateStatusEffect()
	{
		if (!m_IsContagious || m_MobSpread >= m_MaxMobSpread || m_GridManager == null || m_Mob.m_RegisteredGridTile == null)
		{
			return;
		}

		List<Mob> surroundingMobs = m_GridManager.GetSurroundingMobs(m_Mob, m_GridManager.WorldToGrid(m_SpreadRange), true);
		for (int i = 0; i < surroundingMobs.Count && m_MobSpread < m_MaxMobSpread; ++i)
		{
			Mob mob = surroundingMobs[i];
			// Random.value is in [0, 1], so a chance of 1 always spreads; mobs already carrying
			// the status or dying are skipped.
			if (!mob.Dying && !mob.HasMobStatus(m_EffectToPropagate) && Random.value <= m_ChanceToSpread)
			{
				SpreadEffectOnMob(mob);
			}
		}
	}

	// Gives the propagated status to a mob; returns the effect it got (null when it resisted)
	protected virtual BaseStatusEffect SpreadEffectOnMob(Mob aMob)
	{
		BaseStatusEffect effect = aMob.AddStatusEffect(m_EffectToPropagate);
		if (effect != null)
		{
			m_MobSpread++;
			// The new effect starts from this chain's count, so later links spread less. Example:
			// with a max of 3, the first mob reached gets 1 and can pass it on twice more.
			effect.MobSpread = m_MobSpread;
		}
		return effect;
	}

	protected virtual void OnStatusEffectEnd()
	{
		if (m_DieAfterEffect)
		{
			m_Mob.Kill(EQuestRestriction.MONSTERS_ONLY);
		}
		else
		{
			m_Mob.RemoveStatusEffect(m_Status);
		}
	}

	public virtual void OnFingerProximity(float aWorldDistance, bool aHasKillMob)
	{
	}

	public virtual void OnKillMob(bool aFromFinger)
	{
	}

	protected override void RegisterToMob()
	{
		m_Mob.AddStatusBehavior(this);
	}

	protected override void UnregisterFromMob()
	{
		if (m_Mob != null)
		{
			m_Mob.RemoveStatusBehavior(this);
		}
	}

	protected override void Clean()
	{
		if (m_Mob != null)
		{
			EMobStatus.RemoveFlag(ref m_Mob.m_MobStatus, m_Status);
		}
		if (m_FXData != null)
		{
			if (MonoSingleton<FXManager>.IsInstantiated)
			{
				MonoSingleton<FXManager>.Instance.PoolFx(m_FXData.fx);
			}
			m_FXData = null;
		}
		base.Clean();
	}

	#endregion
}
