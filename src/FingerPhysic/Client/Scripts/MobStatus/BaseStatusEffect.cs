using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// A status effect of a mob (burning, frozen, afraid...): a behaviour of the mob that sets its status flag
/// while attached, runs UpdateStatusEffect every m_UpdateTimer seconds (spreading to nearby mobs when
/// contagious), may drain the mob's juice, and ends by itself after m_StatusEndTimer seconds (never when
/// negative), killing the mob if m_DieAfterEffect.
/// </summary>
public class BaseStatusEffect : BaseBehavior
{
	#region Data

	protected MobStatus m_Status;
	protected EFX m_FX = EFX.NONE;
	protected MobAnimation m_MobAnimation = MobAnimation.Walk;

	protected float m_StatusEndTimer = -1.0f;
	protected float m_StatusEndTime;
	protected float m_UpdateTimer = 1.0f;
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

	#endregion

	#region Properties

	/// <summary>How many mobs this effect (and the one that spread it) already spread to.</summary>
	public int MobSpread
	{
		get { return m_MobSpread; }
		set { m_MobSpread = value; }
	}

	/// <summary>The animation the mob plays while this effect moves it.</summary>
	public MobAnimation CurrentMobAnimation
	{
		get { return m_MobAnimation; }
		set { m_MobAnimation = value; }
	}

	public MobStatus Status
	{
		get { return m_Status; }
	}

	public bool Curable
	{
		get { return m_Curable; }
	}

	#endregion

	#region Behavior

	public override void OnBehaviorAttached()
	{
		if (m_Attached)
		{
			return;
		}

		base.OnBehaviorAttached();

		EMobStatus.AddFlag(ref m_Mob.m_MobStatus, m_Status);
		m_StatusEndTime = 0.0f;
		m_UpdateTime = 0.0f;
		m_MobSpread = 0;

		if (m_FX != EFX.NONE && MonoSingleton<FXManager>.IsInstantiated)
		{
			MonoSingleton<FXManager>.Instance.SpawnFX(m_FX, m_Mob.m_Position, m_Mob.transform);
		}
	}

	public override void OnBehaviorDetached()
	{
		if (m_Attached)
		{
			Clean();
			base.OnBehaviorDetached();
		}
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
		base.Clean();
	}

	public override void OnBehaviorTick()
	{
		base.OnBehaviorTick();
		if (!m_Attached || m_Mob == null)
		{
			return;
		}

		float deltaTime = Time.deltaTime;
		m_StatusEndTime += deltaTime;

		if (m_RemoveHPPercentPerSec > 0.0f && !m_Mob.Dying)
		{
			if (m_Mob.RemoveJuice(m_Mob.MaxJuice * (m_RemoveHPPercentPerSec * deltaTime), EQuestRestriction.MONSTERS_ONLY, ECurveId.INVALID_ALL))
			{
				return;
			}
		}

		m_UpdateTime += deltaTime;
		if (m_UpdateTime >= m_UpdateTimer)
		{
			m_UpdateTime -= m_UpdateTimer;
			UpdateStatusEffect();
		}

		if (m_Attached && m_StatusEndTimer >= 0.0f && m_StatusEndTime >= m_StatusEndTimer)
		{
			OnStatusEffectEnd();
		}
	}

	#endregion

	#region Status effect

	/// <summary>Runs every m_UpdateTimer seconds: a contagious effect spreads to the mobs around.</summary>
	protected virtual void UpdateStatusEffect()
	{
		if (!m_IsContagious || m_MobSpread >= m_MaxMobSpread || m_GridManager == null)
		{
			return;
		}

		List<Mob> surroundingMobs = m_GridManager.GetSurroundingMobs(m_Mob, m_GridManager.WorldToGrid(m_SpreadRange), true);
		if (surroundingMobs == null)
		{
			return;
		}

		for (int i = 0; i < surroundingMobs.Count && m_MobSpread < m_MaxMobSpread; i++)
		{
			Mob mob = surroundingMobs[i];
			if (!mob.Dying && !mob.HasMobStatus(m_EffectToPropagate) && Random.Range(0.0f, 1.0f) <= m_ChanceToSpread)
			{
				m_MobSpread++;
				SpreadEffectOnMob(mob);
			}
		}
	}

	protected virtual BaseStatusEffect SpreadEffectOnMob(Mob aMob)
	{
		return aMob.AddStatusEffect(m_EffectToPropagate);
	}

	/// <summary>The effect's time is over: it leaves the mob, which dies if the effect says so.</summary>
	protected virtual void OnStatusEffectEnd()
	{
		Mob mob = m_Mob;
		bool die = m_DieAfterEffect;
		mob.RemoveStatusEffect(m_Status);
		if (die)
		{
			mob.Kill(EQuestRestriction.MONSTERS_ONLY, ECurveId.INVALID_ALL);
		}
	}

	public virtual void OnKillMob(bool aFromFinger)
	{
	}

	public virtual void OnFingerProximity(float aWorldDistance, bool aHasKillMob)
	{
	}

	#endregion
}
