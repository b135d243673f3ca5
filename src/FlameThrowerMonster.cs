/*
 * Implements a flame-throwing monster whose flames come out along its backward axis. Touches are
 * ignored until its inner state machine first enters IDLE, which sets m_CanTouch. A press then
 * switches to ATTACK and shows the cone telegraph; once the touch is held long enough or dragged
 * far enough, the monster turns so its back faces the touch point. In ATTACK, ApplyDamage removes
 * juice every m_ScanZoneTimer seconds from mobs on line-of-sight tiles inside the cone behind it.
 * On high quality, each active frame also scales the shadow from the root bone's height.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlameThrowerMonster : InterractiveObject
{
	public Transform m_RootBone;
	public ParticleSystem m_PS = null;
	private StateMachine m_SM = null;

	private ParticleSystem[] m_PSList = null;

	public float m_ConeFOV = 30.0f;
	public float m_ConeRange = 24.0f;

	private float m_ScanZoneTimer = 0.2f;				// Scan duration.
	private float m_ScanZoneTime;						// Time since last scan.

	private const string ANIM_IDLE          = "Monster_Fire_idle";
	private const string ANIM_ATTACK        = "Monster_Fire_Attack";
    private const string ANIM_ATTACK_TO_IDLE= "Monster_Fire_attacktoIdle";
    private const string ANIM_ATTACK_MAX    = "Monster_Fire_AttackIntense";
    private LegacyAnimation m_AllalorAnim = null;

    private bool m_DoAttackToIdleAnim = false;

	public float m_ActivateTimer = 3.0f;
	public float m_HeldTimeToMove = 0.25f;
	public float m_MinTouchRangeToMove = 6.0f;

	private float m_HeldTime;

	private MobUnit m_DPS						= 30.0;

	private bool m_CanTouch = false;

    // Shadow
    public GameObject m_Shadow = null;
    private float m_MinShadowScale = 3.5f;
    private float m_MaxShadowScale = 15.0f;
    private float m_MaxHeight = 23.0f;
    private float m_MinHeight = -7.0f;

	enum Emotion
	{
		NORMAL,
		EYE_CLOSED,
		BURNING_NORMAL,
		BURNING_FURY
	};


	enum State
	{
		IDLE,
		ATTACK
	}

	private bool m_IsButtonDown;

	public override void OnExitPool()
	{
		// EnableEmission loops over this array and needs it filled first. GetComponentsInChildren
		// also includes m_PS itself.
		m_PSList = m_PS.GetComponentsInChildren<ParticleSystem>();
		EnableEmission(false);
		// The systems play with emission off, so particles appear only after OnEnterAttack turns
		// emission on.
		m_PS.Play(true);
        base.OnExitPool();
	}

	public override void OnEnterPool()
	{
		// Blocks touches while pooled, and OnEnterIdle sets it back to true.
		m_CanTouch = false;
		base.OnEnterPool();
	}

    protected override void Clean()
    {
	    m_IsButtonDown = false;
        m_PS.Stop(true);
        m_PS.Clear();
        m_SM = null;
        
        base.Clean();
	}

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);

        m_DPS = FormulaManager.Instance.GetMobUnitValue(ECurveId.FLAME_THROWER, ECurveProperty.DPS, m_Level);
    }

	protected override void OnButtonDown(TouchInfo aInfo)
	{
		base.OnButtonDown(aInfo);

		if (!m_CanTouch)
			return;

		m_HeldTime = 0f;
		// Pressing starts the attack at once; the held time below only controls turning.
		m_SM.SetState(State.ATTACK);

		m_Telegraph.GetComponent<Telegraph>().Activate();
		float lScale = transform.localScale.x;
		m_Telegraph.transform.localScale = new Vector3(m_ConeRange / lScale, 1.0f, m_ConeRange / lScale);
		// Rotated 180° so the telegraph points along -forward, which is the direction the cone
		// test in ApplyDamage uses.
		m_Telegraph.transform.localRotation = Quaternion.Euler(0.0f, -180.0f, 0.0f);

		m_IsButtonDown = true;
	}

	protected override void OnButtonHeldDown(TouchInfo aInfo)
	{
		base.OnButtonHeldDown(aInfo);

		if (!m_CanTouch)
			return;

		// m_IsButtonDown is set only by a press that got past the m_CanTouch check, so holds that
		// began earlier are ignored.
		if (!m_IsButtonDown)
			return;

		if(m_SM.CurrentState == (int)State.ATTACK)
		{
			m_HeldTime += Time.deltaTime;

			if (m_HeldTime >= m_HeldTimeToMove || Vector3.Distance(aInfo.m_GroundHit.point, transform.position) >= m_MinTouchRangeToMove)
			{
				Vector3 lForwardDirection = aInfo.m_GroundHit.point - transform.position;
				lForwardDirection.y = 0f;
				lForwardDirection.Normalize();
				// Negating turns the back toward the touch point, because the flames fire along
				// -forward.
				lForwardDirection *= -1f;
				transform.forward = (lForwardDirection);
			}
		}
	}
	protected override void OnButtonRelease(TouchInfo aInfo)
	{
		base.OnButtonRelease(aInfo);

		// Release only hides the telegraph and leaves the state machine in ATTACK.
		if (!m_IsButtonDown)
			return;

		m_Telegraph.GetComponent<Telegraph>().Deactivate();
		m_IsButtonDown = false;
	}

	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing();

		m_AllalorAnim = GetComponentInChildren<LegacyAnimation>();

		m_CanTouch = false;

		m_SM = new StateMachine();
		m_SM.AddState(State.IDLE,		StateMachine.TypeActionState.OnEnter,		OnEnterIdle);
		m_SM.AddState(State.IDLE,		StateMachine.TypeActionState.Update,		OnUpdateIdle);
		m_SM.AddState(State.ATTACK,	StateMachine.TypeActionState.OnEnter,		OnEnterAttack);
		m_SM.AddState(State.ATTACK,	StateMachine.TypeActionState.Update,		OnUpdateAttack);
		m_SM.AddState(State.ATTACK,	StateMachine.TypeActionState.OnExit,		OnExitAttack);
		m_SM.SetState(State.IDLE);

		m_AllalorAnim.GoToRandomFrame(ANIM_IDLE);

		EnableEmission(false);
		m_PS.Clear();
	}

	protected override void OnEnterActive()
	{
		base.OnEnterActive();
	}

	protected override void OnUpdateActive()
	{
		base.OnUpdateActive();

		if(m_SM != null)
			m_SM.SMUpdate();

		UpdateShadow();
	}

    protected override void OnExitActive()
    {
        base.OnExitActive();

        // Only the attack sound is stopped here. The loop sound is stopped by OnExitAttack, which
        // is registered as ATTACK's exit action.
        FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.StopSound(ESFXs.SFX_Monster_CracheFeu_Atk.ToString(), 0.5f);

        if (m_SM != null)
        {
            m_SM.SetState(State.IDLE);
        }
    }

    protected override void ComputeAffectedTile ()
	{
		base.ComputeAffectedTile ();
		StaticWall lWall = GetComponentInChildren<StaticWall>();
		m_AffectedTile = m_GridManager.GetTilesInRadiusLoS(transform.position, m_ConeRange, true, lWall.GetCollisionTile());
	}



	void EnableEmission(bool aEnabled)
	{
		for (int i = 0; i < m_PSList.Length; i++)
		{
			ParticleSystem.EmissionModule lEmiModule = m_PSList[i].emission;
			lEmiModule.enabled = aEnabled;
		}
	}

	void OnEnterIdle()
	{
		EnableEmission(false);
		m_EmotionChanger.SetIdle();

        if (!m_DoAttackToIdleAnim)
        {
            m_AllalorAnim.PlayAnim(ANIM_IDLE);
        }
        else
        {
			m_DoAttackToIdleAnim = false;
			m_AllalorAnim.PlayAnim(ANIM_ATTACK_TO_IDLE, OnAttackToIdleAnimDone);
		}

		// Touches are accepted only from this point on.
		m_CanTouch = true;
	}

	void OnUpdateIdle()
	{

	}

	private void OnAttackToIdleAnimDone()
	{
		m_AllalorAnim.PlayAnim(ANIM_IDLE);
	}

	void OnEnterAttack()
	{
		FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.SFX_Monster_CracheFeu_Atk.ToString(), 1.0f, 0.0f);
		FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.SFX_Monster_CracheFeu_Atk_Lp.ToString(), 1.0f, 0.0f);

		m_EmotionChanger.ChangeEmotion((int)Emotion.BURNING_FURY);
		EnableEmission(true);

		m_ScanZoneTime = 0f;
		m_AllalorAnim.PlayAnim(ANIM_ATTACK);
	}

	void OnUpdateAttack()
	{
		m_ScanZoneTime += Time.deltaTime;													// Increment scan time.

		if (m_ScanZoneTime >= m_ScanZoneTimer)																	// Do the scan.
		{
			// Subtracting keeps the remainder, so damage ticks stay on a 0.2 s rhythm.
			m_ScanZoneTime -= m_ScanZoneTimer;

			ApplyDamage();
		}
	}

	void OnExitAttack()
	{
		FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.StopSound(ESFXs.SFX_Monster_CracheFeu_Atk_Lp.ToString());
	}

	private void ApplyDamage()
	{
		// DATA : Angle of detection.
		float lConeDist = Mathf.Cos(m_ConeFOV * Mathf.Deg2Rad);

		Vector3 lCurrentPos = transform.position;
		Vector3 lCurrentForward = transform.forward;

		List<GridTile> lGridTileList = GetAffectedTile();
		// Damage per tick is DPS times the tick length: 30 * 0.2 = 6 per tick, five ticks a
		// second, so 30 per second.
		MobUnit lDPS = m_DPS * m_ScanZoneTimer;

		for (int lTileIndex = 0; lTileIndex < lGridTileList.Count; lTileIndex++)
		{
			if (lGridTileList[lTileIndex].mMobCount > 0)
			{
				Vector3 lToDiff = (lGridTileList[lTileIndex].WorldPos - lCurrentPos).normalized;

				// cos(30°) is about 0.866, so tiles more than 30° off the backward axis are
				// skipped. Unlike the fan, there is no extra distance check here.
				if (Vector3.Dot(lCurrentForward * -1f, lToDiff) <= lConeDist)
					continue;

				// When RemoveJuice returns false, the mob also gets the Burning status.
				for (int lMobIndex = 0; lMobIndex < lGridTileList[lTileIndex].mMobCount; lMobIndex++)
				{
					if (!lGridTileList[lTileIndex].mCharacterList[lMobIndex].RemoveJuice(lDPS, EQuestRestriction.MONSTERS_ONLY, ECurveId.FLAME_THROWER))
						lGridTileList[lTileIndex].mCharacterList[lMobIndex].AddStatusEffect(MobStatus.Burning);
				}
			}
		}
	}

	private void UpdateShadow()
	{
        if (PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH)
        {
            // Worked example: a root y of 8 gives (8 + 7) / 30 = 0.5, and Lerp(3.5, 15, 0.5) =
            // 9.25. Mathf.Lerp clamps t, so heights outside -7 to 23 keep the end scales.
            float lTimeDelimiter = (m_RootBone.localPosition.y - m_MinHeight) / (m_MaxHeight - m_MinHeight);
            float lShadowScale = Mathf.Lerp(m_MinShadowScale, m_MaxShadowScale, lTimeDelimiter);

            m_Shadow.transform.localScale = new Vector3(lShadowScale, lShadowScale, lShadowScale);
        }
    }
}
