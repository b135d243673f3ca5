/*
 * Held-touch monster that pulls nearby mobs inward and drains their juice. Pressing puts its state
 * machine into charging, which eases a spin ratio up over m_FullChargeTimer; releasing while
 * charging switches to uncharging, which eases it down over m_UnchargeTimer and then goes idle.
 * Each frame in either state pushes mobs in the affected tiles toward the center, drains mobs in
 * the damage tiles at each scan interval and spins the visual. SetLevel sets the damage rate and
 * pull scale, and OnEnterInitializing must build the state machine before presses or active
 * updates use it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class VortexMonster : InterractiveObject
{
	private const string ANIM_IDLE = "Monster_Siphon_Idle";
	private const string ANIM_ATTACK = "Monster_Siphon_Attack";
	private const string ANIM_BACK_TO_IDLE = "Monster_Siphon_BackToIdle";

	public GameObject m_Visual = null;
	public ParticleSystem m_PS = null;

	public float m_FullChargeTimer = 5.0f;
	public float m_UnchargeTimer = 5.0f;
	/// <summary>
	/// Full turns per second at a spin ratio of 1; UpdateRotation converts this to degrees.
	/// </summary>
	private float m_MaxRotationPerSec = 4.0f;
	public float m_ScanZoneInterval = 0.2f;
	public float m_DamageRadius = 6.0f;

	public float m_MaxMagnetForce = 24.0f;
	private MobUnit m_JuiceForce = 0;
	private MobUnit m_ActualJuicePerMob = 0;
	private float m_PowerRatio = 1.0f;
	
	private LegacyAnimation m_FrimaAnim = null;

	private StateMachine m_SM = null;
	private Vector3 m_Position;
	private float m_CurrentMagnetForce = 0.0f;
	private Vector3 m_ModifierTemp = Vector3.zero;
	private Vector3 m_OrientationTemp = Vector3.zero;
	private bool m_PlayBackToIdle = false;

	private List<GridTile> m_DamageTile = null;
	private MobUnit m_DPS;
	
	/// <summary>
	/// Charge and uncharge progress in seconds; each state's enter step converts the other's value
	/// so that the spin carries over between press and release.
	/// </summary>
	private float m_FullChargeTime = 0.0f;
	private float m_UnchargeTime = 0.0f;
	private float m_ScanZoneTimer = 0.0f;
	
	public float m_EffectRange = 0.0f;
	private float m_ActualSpinRatio = 0.0f;

	private VortexSpinSound m_SpinSound;
	private enum State
	{
		IDLE = 0,
		CHARGING,
		UNCHARGING
	};
	
	private enum Emotion
	{
		NORMAL = 0,
		EYE_CLOSED,
		SPINNING,
		SPINNING_HARD
	}

	public override void SetLevel(int aLevel)
	{
		base.SetLevel(aLevel);
		//a set level we want to recompute the DPS.
		m_DPS =  MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.VORTEX_MONSTER, ECurveProperty.DPS, m_Level);
		m_JuiceForce =  MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.VORTEX_MONSTER, ECurveProperty.FORCE, m_Level);
		m_ActualJuicePerMob = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel); 
		// Maps force over juice per mob into 0.1..1: a force of half a mob's juice gives 0.1 +
		// 0.5*0.9 = 0.55, and a force at or above it gives 1.
		m_PowerRatio = 0.1f + Mathf.Clamp01((float)(m_JuiceForce/m_ActualJuicePerMob))*0.9f;
	}

	public override void RegisterObject()
	{
		base.RegisterObject();
		Vector3 l_Angles = transform.rotation.eulerAngles;
		l_Angles.z =	15.0f;
		transform.rotation = Quaternion.Euler(l_Angles);
	}

	protected override void Clean()
	{
		if (m_DamageTile != null)
		{
			m_DamageTile.Clear();
			m_DamageTile = null;
		}
		m_SM = null;
		m_PS.Stop();
		m_PS.Clear();
		base.Clean();
	}

	public override void OnExitPool()
	{
		// Particles run again after leaving the pool but emit nothing until charging enables
		// emission.
		ParticleSystem.EmissionModule l_Emission = m_PS.emission;
		l_Emission.enabled = false;
		m_PS.Play();
		base.OnExitPool();
	}
	
	protected override void ComputeAffectedTile()
	{
		base.ComputeAffectedTile();
		// m_Position, the safe position when one exists, is the center for both tile sets and for
		// the pull in ApplyMovementModifier.
		m_Position = (m_SafePosition != null) ? m_SafePosition.transform.position : transform.position;
		m_AffectedTile = MonoSingleton<GridManager>.Instance.GetTilesInRadiusLoS(m_Position, m_EffectRange, true);
		m_DamageTile = m_GridManager.GetTilesInRadiusLoS(m_Position, m_DamageRadius, true);
	}

	protected override void OnButtonDown(TouchInfo aInfo)
	{
		base.OnButtonDown(aInfo);
		m_SM.SetState(State.CHARGING);

		m_Telegraph.GetComponent<Telegraph>().Activate();
		//we need to take care of the w of the monster for the radius
		float l_Scale = transform.localScale.x;
		m_Telegraph.transform.localScale = new Vector3(m_EffectRange / l_Scale, 1, m_EffectRange / l_Scale);
		m_Telegraph.transform.rotation = Quaternion.Euler(0, -180, 0);
	}

	protected override void OnButtonRelease(TouchInfo aInfo)
	{
		base.OnButtonRelease(aInfo);
		// Releasing from idle or uncharging leaves the state unchanged.
		if (m_SM.CurrentState == (int)State.CHARGING)
		{
			m_SM.SetState(State.UNCHARGING);
		}
		m_Telegraph.GetComponent<Telegraph>().Deactivate();
	}
		
	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing();
		m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();
		m_FrimaAnim.GoToRandomFrame(ANIM_IDLE);
		ParticleSystem.EmissionModule l_Emission = m_PS.emission;
		l_Emission.enabled = false;
		m_PS.Clear();
		// The state machine is rebuilt on each initialization and nulled in Clean, so press
		// handling needs this to have run first.
		m_SM = new StateMachine();
		m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
		m_SM.AddState(State.CHARGING, StateMachine.TypeActionState.OnEnter, OnEnterCharging);
		m_SM.AddState(State.CHARGING, StateMachine.TypeActionState.Update, OnUpdateCharging);
		m_SM.AddState(State.UNCHARGING, StateMachine.TypeActionState.OnEnter, OnEnterUncharging);
		m_SM.AddState(State.UNCHARGING, StateMachine.TypeActionState.Update, OnUpdateUncharging);
	}
	
	protected override void OnEnterActive()
	{
		base.OnEnterActive();
		m_SM.SetState(State.IDLE);
	}

	protected override void OnUpdateActive()
	{
		base.OnUpdateActive();
		if (m_SM != null)
		{
			m_SM.SMUpdate();
		}
		UpdateShadow();
	}
	
	protected override void OnExitActive()
	{
		base.OnExitActive();
		if (m_SM != null) 
		{
			m_SM.SetState(State.IDLE);
		}
		m_SpinSound.StopSpinSound();
	}
	
	private void OnEnterCharging()
	{
		m_SpinSound.PlaySpinSound();
		ParticleSystem.EmissionModule l_Emission = m_PS.emission;
		l_Emission.enabled = true;
		m_EmotionChanger.ChangeEmotion((int)Emotion.SPINNING);
		m_FrimaAnim.PlayAnim(ANIM_ATTACK);
		// Charging starts from the remaining uncharge progress: with both timers at 5 s and 2 s of
		// spin-down left, charging resumes at 2 s, not 0.
		m_FullChargeTime = m_FullChargeTimer * (m_UnchargeTime / m_UnchargeTimer);
	}
	
	private void OnUpdateCharging()
	{
		m_FullChargeTime += Time.deltaTime;
		if (m_FullChargeTime > m_FullChargeTimer)
		{
			m_FullChargeTime = m_FullChargeTimer;
		}
		
		// A quad ease-out of elapsed over total time gives a 0 to 1 spin ratio that rises fast
		// then levels off; the clamp above holds it at 1.
		m_ActualSpinRatio = Quad.EaseOut(m_FullChargeTime, 0, 1, m_FullChargeTimer);
		m_CurrentMagnetForce = m_MaxMagnetForce * m_ActualSpinRatio;
		
		List<GridTile> l_Tiles = GetAffectedTile();
		for (int i = 0; i < l_Tiles.Count; i++)
		{
			if (l_Tiles[i].mMobCount > 0)
			{
				
				for (int j = 0; j < l_Tiles[i].mCharacterList.Count; j++)
				{
					ApplyMovementModifier(l_Tiles[i].mCharacterList[j]);
				}
			}
		}
		
		ApplyDamage();
		UpdateRotation();
	}
	
	private void OnEnterUncharging()
	{
		ParticleSystem.EmissionModule l_Emission = m_PS.emission;
		l_Emission.enabled = false;
		m_EmotionChanger.ChangeEmotion((int)Emotion.SPINNING);
		m_FrimaAnim.PlayAnim(ANIM_ATTACK);
		
		// The remaining spin-down matches the charge progress: 2.5 s of a 5 s charge with a 5 s
		// uncharge timer leaves 2.5 s.
		m_UnchargeTime = m_UnchargeTimer * (m_FullChargeTime / m_FullChargeTimer);
	}
	
	private void OnUpdateUncharging()
	{
		m_UnchargeTime -= Time.deltaTime;
		// At zero the monster goes idle and skips this frame's pull and damage.
		if (m_UnchargeTime <= 0.0f)
		{
			m_UnchargeTime = 0.0f;
			m_SM.SetState(State.IDLE);
			return;
		}
		
		// As the remaining time drops to 0, the ratio falls to 0.
		m_ActualSpinRatio = Quad.EaseOut(m_UnchargeTime, 0, 1, m_UnchargeTimer);
		m_CurrentMagnetForce = m_MaxMagnetForce * m_ActualSpinRatio;
		
		List<GridTile> l_Tiles = GetAffectedTile();
		for (int i = 0; i < l_Tiles.Count; i++)
		{
			if (l_Tiles[i].mMobCount > 0)
			{
				
				for (int j = 0; j < l_Tiles[i].mCharacterList.Count; j++)
				{
					ApplyMovementModifier(l_Tiles[i].mCharacterList[j]);
				}
			}
		}
		ApplyDamage();
		UpdateRotation();
	}
	
	private void OnEnterIdle()
	{
		m_SpinSound.StopSpinSound();
		ParticleSystem.EmissionModule l_Emission = m_PS.emission;
		l_Emission.enabled = false;
		m_EmotionChanger.SetIdle();
		// Charge is cleared here; the next charge start is derived from m_UnchargeTime instead.
		m_FullChargeTime = 0.0f;
		if (m_PlayBackToIdle)
		{
			m_PlayBackToIdle = false;
			m_FrimaAnim.PlayAnim(ANIM_BACK_TO_IDLE, OnBackToIdleAnimDone);
		}
		else
		{
			m_FrimaAnim.PlayAnim(ANIM_IDLE);
		}
	}
	
	private void UpdateRotation()
	{
		// A ratio of 0.5 gives 2 turns per second, or 720 degrees per second; the hard-spin
		// emotion needs the ratio to be exactly 1.
		float l_TurnThisFrame = m_ActualSpinRatio * m_MaxRotationPerSec;
		m_Visual.transform.Rotate(Vector3.up, l_TurnThisFrame*360.0f*Time.deltaTime);
		if (l_TurnThisFrame == m_MaxRotationPerSec)
		{
			m_EmotionChanger.ChangeEmotion((int)Emotion.SPINNING_HARD);
		}
		else
		{
			m_EmotionChanger.ChangeEmotion((int)Emotion.SPINNING);
		}
	}
	
	private void OnBackToIdleAnimDone()
	{
		m_FrimaAnim.PlayAnim(ANIM_IDLE);
	}
	
	private void ApplyMovementModifier(Mob aMob)
	{
		// Pull falls linearly with distance, in x and z only: at half the effect range a mob gets
		// half of m_CurrentMagnetForce toward the center, times m_PowerRatio, added to its
		// existing modifier. A mob exactly at the center normalizes to zero and gets no pull.
		float l_Dist = Vector3.Distance(aMob.m_Position, m_Position);
		float l_HalfSize = m_EffectRange;
		if (l_Dist <= l_HalfSize)
		{
			m_OrientationTemp = aMob.m_Position;
			m_OrientationTemp -= m_Position;
			m_OrientationTemp.Normalize();
			
			m_ModifierTemp.x = -m_OrientationTemp.x * (1.0f - (l_Dist / l_HalfSize)) * m_CurrentMagnetForce;
			m_ModifierTemp.y = 0.0f;
			m_ModifierTemp.z = -m_OrientationTemp.z * (1.0f - (l_Dist / l_HalfSize)) * m_CurrentMagnetForce;
			
			aMob.m_MovementModifier += m_ModifierTemp*m_PowerRatio;
		}
	}
	
	private void ApplyDamage()
	{
		m_ScanZoneTimer += Time.deltaTime;
		if (m_ScanZoneTimer >= m_ScanZoneInterval)
		{
			// Damage uses the full accumulated time: with DPS 10 and 0.25 s accumulated against a
			// 0.2 s interval, each mob in the damage tiles loses 2.5 juice and 0.05 s carries
			// over.
			MobUnit l_DamageThisFrame =	m_DPS*m_ScanZoneTimer;
			for (int i = 0; i < m_DamageTile.Count; i++)
			{
				for (int j = 0; j < m_DamageTile[i].mCharacterList.Count; j++)
				{
					Mob l_Mob = m_DamageTile[i].mCharacterList[j];
					l_Mob.RemoveJuice(l_DamageThisFrame, EQuestRestriction.MONSTERS_ONLY, ECurveId.VORTEX_MONSTER);
				}
			}
			m_ScanZoneTimer -= m_ScanZoneInterval;
		}
	}
	
	private void UpdateShadow()
	{
	}
}
