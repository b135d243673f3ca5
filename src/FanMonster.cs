/*
 * Implements a fan monster that, while active, pushes mobs in a cone in front of it. A touch held
 * for m_HeldTimeToMove seconds, or dragged m_MinTouchRangeToMove units away, switches its inner
 * state machine to BLOWING and turns it toward the touch point. While it blows, a scan every
 * m_ScanTimer seconds collects mobs on line-of-sight tiles inside the cone and adds a push to each
 * one's m_MovementModifier. Frames between scans reapply the push to the cached mobs, scaled by
 * m_ForceRatio from SetLevel.
 */
using UnityEngine;
using System.Collections.Generic;

public class FanMonster : InterractiveObject
{
	private const float m_ScanTimer = 0.1f;
	public float m_ActivateTimer = 3.0f;
	public float m_HeldTimeToMove = 0.25f;
	public float m_MinTouchRangeToMove = 6.0f;
	public float m_MinAngleDiffToRecompute = 15.0f;
	public float m_ConeFOV = 30.0f;
	public float m_ConeRangeMax = 24.0f;

	private const string ANIM_IDLE		= "Monster_Air_Idle";
	private const string ANIM_ATTACK	= "Monster_Air_Attack";

	private StateMachine m_SM = null;

	private Vector3 m_Position;
	private LegacyAnimation m_AllalorAnim = null;

	public ParticleSystem m_PS = null;
	private StaticWall m_Collision = null;

	private Vector3 m_CurrentForward;
	private Vector3 m_CurrentPos;
	private float m_HeldTime;

	private float m_ConeDist;
	private float m_ScanTime;

	private List<Mob> m_MobCache;

	private MobUnit m_JuiceForce				= 0.0;

	public float m_MagnetForce = -16.0f;

	// Lesser force if lesser juice than on mobs.
	private MobUnit m_ActualJuicePerMob 		= 0.0;
	private float m_ForceRatio 					= 1f;

	// Temporaries
	private Vector3 m_ModifierTemp				= Vector3.zero;
	private Vector3 m_OrientationTemp			= Vector3.zero;

	public override void OnExitPool()
	{
		FXManager.Instance.EnableEmission(m_PS.gameObject, false);
		m_PS.Play(true);
        base.OnExitPool();
	}

    protected override void Clean()
    {
        m_PS.Stop(true);
        m_PS.Clear();
        m_AllalorAnim = null;
        m_SM = null;
        base.Clean();
	}

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
        m_JuiceForce = FormulaManager.Instance.GetMobUnitValue(ECurveId.FAN_MONSTER, ECurveProperty.FORCE, m_Level);
        m_ActualJuicePerMob = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, LevelManager.Instance.FaceLevel);
		// Worked example: if m_JuiceForce is 45% of m_ActualJuicePerMob, the clamp gives 0.45,
		// dividing by 0.9 gives 0.5, and adding 0.1 gives 0.6.
		m_ForceRatio = m_ScanTimer + Mathf.Clamp01((float)(m_JuiceForce / m_ActualJuicePerMob)) / (1f - m_ScanTimer);
	}

	protected override void ComputeAffectedTile ()
	{
		base.ComputeAffectedTile ();
		if (m_Collision == null)
			m_Collision = GetComponent<StaticWall>();
		// The area is centred on m_CurrentPos, which is cached on entering Initializing or Active.
		// The wall's own collision tile is passed to the line-of-sight query.
		m_AffectedTile = m_GridManager.GetTilesInRadiusLoS(m_CurrentPos, m_ConeRangeMax, true, m_Collision.GetCollisionTile());

	}

	protected override void OnButtonDown(TouchInfo aInfo)
	{
		base.OnButtonDown(aInfo);

		m_HeldTime = 0f;

		m_Telegraph.GetComponent<Telegraph>().Activate();
		float lScale = transform.localScale.x;
		m_Telegraph.transform.localScale = new Vector3(m_ConeRangeMax / lScale, 1.0f, m_ConeRangeMax / lScale);
		m_Telegraph.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
	}

	protected override void OnButtonHeldDown(TouchInfo aInfo)
	{
		base.OnButtonHeldDown(aInfo);

		m_HeldTime += Time.deltaTime;

		// Either condition starts blowing, and it is checked on every held frame, so the fan keeps
		// turning to follow the touch.
		if (m_HeldTime >= m_HeldTimeToMove || Vector3.Distance(aInfo.m_GroundHit.point, m_CurrentPos) >= m_MinTouchRangeToMove)
		{
			m_SM.SetState(State.BLOWING);
			Vector3 lForwardDirection = aInfo.m_GroundHit.point - m_CurrentPos;
			// Flattening y before normalizing keeps the fan upright and the cone test horizontal.
			lForwardDirection.y = 0f;
			lForwardDirection.Normalize();
			transform.forward = (lForwardDirection);
			m_CurrentForward = lForwardDirection;
		}
	}

	protected override void OnButtonRelease(TouchInfo aInfo)
	{
		base.OnButtonRelease(aInfo);

		m_Telegraph.GetComponent<Telegraph>().Deactivate();
	}

	protected override void OnEnterInitializing()
	{
		base.OnEnterInitializing();

		m_AllalorAnim = GetComponentInChildren<LegacyAnimation>();

		m_CurrentPos = transform.position;
		m_CurrentForward = transform.forward;

		m_MobCache = new List<Mob>(FrimaEngine.MonoSingleton<MobManager>.Instance.m_MobHardCap);

		m_SM = new StateMachine();
		m_SM.AddState(State.NONE,		StateMachine.TypeActionState.OnEnter,		OnEnterNone);
		m_SM.AddState(State.IDLE,		StateMachine.TypeActionState.OnEnter,		OnEnterIdle);
		m_SM.AddState(State.IDLE,		StateMachine.TypeActionState.Update,		OnUpdateIdle);
		m_SM.AddState(State.BLOWING,		StateMachine.TypeActionState.OnEnter,	OnEnterBlowing);
		m_SM.AddState(State.BLOWING,		StateMachine.TypeActionState.Update,	OnUpdateBlowing);

		m_AllalorAnim.GoToRandomFrame(ANIM_IDLE);

		FXManager.Instance.EnableEmission(m_PS.gameObject, false);
	}

	protected override void OnEnterActive()
	{
		base.OnEnterActive();

		m_CurrentPos = transform.position;
		m_CurrentForward = transform.forward;

		
		// Position and facing are refreshed first because the scan and push math read only these
		// cached values.
		m_SM.SetState(State.IDLE);

	}

	protected override void OnUpdateActive()
	{
		base.OnUpdateActive();

		if(m_SM != null)
			m_SM.SMUpdate();
	}

	protected override void OnExitActive()
    {
        base.OnExitActive();
        if (m_SM != null)
        {
            // NONE turns off particle emission and goes back to the idle animation when the fan
            // leaves the active state.
            m_SM.SetState(State.NONE);
        }
    }

	enum Emotion
	{
		NORMAL = 0,
		EYE_CLOSED = 1,
		ATTACK = 2,
		UNUSED = 3
	};


	enum State
	{
		NONE			= 0,
		IDLE			= 1,
		BLOWING		= 2
	};

	void OnEnterNone()
	{
		FXManager.Instance.EnableEmission(m_PS.gameObject, false);
		m_AllalorAnim.PlayAnim(ANIM_IDLE);
	}

	void OnEnterIdle()
	{
        FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.StopSound(ESFXs.Sfx_Monster_Fan_Start.ToString(), 0.5f);

		m_EmotionChanger.SetIdle();
		FXManager.Instance.EnableEmission(m_PS.gameObject, false);
		m_AllalorAnim.PlayAnim(ANIM_IDLE);
	}
	void OnUpdateIdle() {}

	void OnEnterBlowing()
	{
		// 2 is the ATTACK value of this class's Emotion enum.
		m_EmotionChanger.ChangeEmotion(2);

		FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.Sfx_Monster_Fan_Start.ToString(), 1.0f, 0.0f);

		FXManager.Instance.EnableEmission(m_PS.gameObject, true);
		m_AllalorAnim.PlayAnim(ANIM_ATTACK);

		ComputeAffectedTile ();
		// Starting at m_ScanTimer makes the first OnUpdateBlowing frame scan at once instead of
		// waiting 0.1 s.
		m_ScanTime = m_ScanTimer;
	}

	void OnUpdateBlowing()
	{
		m_ScanTime += Time.deltaTime;

		if(m_ScanTime >= m_ScanTimer)
		{
			// Subtracting keeps the leftover time, so scans stay on a 0.1 s rhythm whatever the
			// frame length.
			m_ScanTime -= m_ScanTimer;

			m_MobCache.Clear();

			// cos(30°) is about 0.866. A tile passes when the dot product of its direction with
			// m_CurrentForward is greater than this, which means it lies within 30° on either side
			// of forward.
			m_ConeDist = Mathf.Cos(m_ConeFOV * Mathf.Deg2Rad);

			List<GridTile> lGridTileList = GetAffectedTile();
			if(lGridTileList != null)
			{
				for (int lTileIndex = 0; lTileIndex < lGridTileList.Count; lTileIndex++)
				{
					if (lGridTileList[lTileIndex].mMobCount > 0)
					{
						Vector3 lToDiff = lGridTileList[lTileIndex].WorldPos - m_CurrentPos;
						// Tiles beyond m_ConeRangeMax are skipped before normalizing, because the
						// length is lost afterwards.
						if (lToDiff.magnitude > m_ConeRangeMax)
							continue;
						lToDiff.Normalize();
						if(Vector3.Dot( (m_CurrentForward), lToDiff ) >  m_ConeDist)
						{
							for (int lMobIndex = 0; lMobIndex < lGridTileList[lTileIndex].mCharacterList.Count; lMobIndex++)
							{
                                ApplyMovementModifier(lGridTileList[lTileIndex].mCharacterList[lMobIndex]);
                                m_MobCache.Add(lGridTileList[lTileIndex].mCharacterList[lMobIndex]);
                            }
						}
					}
				}
			}
		}
		else
		{
			// Between scans the push is reapplied every frame to the mobs found by the last scan.
			ApplyMovementModifierOnList(m_MobCache);
		}
	}

	void ApplyMovementModifierOnList(List<Mob> aList)
	{
		for (int i = 0; i < aList.Count; ++i)
		{
			// Dying mobs are removed, and decrementing i stops the loop from skipping the element
			// that shifts into this slot.
			if (aList[i].Dying)
			{
				aList.RemoveAt(i);
				--i;
				continue;
			}
			ApplyMovementModifier(aList[i]);
		}
	}

	void ApplyMovementModifier(Mob aMob)
	{
		float lDist = Vector3.Distance(aMob.m_Position, m_CurrentPos);
		float lRange = m_ConeRangeMax;

		// Fan only impact mobs within the range the corresponding value (yAxis aside).
		if (lDist <= lRange)
		{
			m_OrientationTemp = aMob.m_Position;
			m_OrientationTemp -= m_CurrentPos;
			m_OrientationTemp.Normalize();

			// Farther is the mob, lesser is the impact.
			m_ModifierTemp.x = (-m_OrientationTemp.x) * (1f - lDist/lRange) * m_MagnetForce;
			m_ModifierTemp.y = 0;

			m_ModifierTemp.z = (-m_OrientationTemp.z) * (1f - lDist/lRange) * m_MagnetForce;

			aMob.m_MovementModifier += (m_ModifierTemp * m_ForceRatio);
		}
	}
}
