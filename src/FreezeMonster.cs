/*
 * Runs a pooled, touch-driven monster that freezes and drains mobs inside a cone behind it.
 * OnEnterInitializing builds a two-state machine and enters IDLE, which is what first allows
 * touches. Pressing switches to ATTACK and shows a telegraph sized to the cone. Holding long
 * enough, or touching far enough away, turns the monster so its back faces the touch point, and
 * release hides the telegraph. While active, each update ticks the state machine, which damages on
 * a fixed interval during ATTACK, and rescales the shadow.
 */
using UnityEngine;
using FrimaEngine;

public class FreezeMonster : InterractiveObject
{
    //SpriteSheet Animation
    static string SPRITE_SHEET_TILE_ID = "_UseTile";
    static string ANIM_IDLE = "Monster_Fire_idle";
    static string ANIM_ATTACK = "Monster_Fire_Attack";
    static string ANIM_ATTACK_TO_IDLE = "Monster_Fire_attacktoIdle";
    static string ANIM_ATTACK_MAX = "Monster_Fire_AttackIntense";

    //Monster properties
    public float m_ConeFOV = 30.0f;
    /// <summary>
    /// Serves both as the radius for gathering affected tiles and as the world size of the
    /// telegraph.
    /// </summary>
    public float m_ConeRange = 24.0f;
    public Transform m_RootBone;
    public ParticleSystem m_PS;

    //Attack variables
    float m_ScanZoneTimer = 0.2f;

    //Timers
    public float m_ActivateTimer = 3.0f;
    public float m_HeldTimeToMove = 0.25f;
    public float m_MinTouchRangeToMove = 6.0f;

    //Shadow
    public GameObject m_Shadow;

    //Objects
    StateMachine m_SM = null;
    LegacyAnimation m_FrimaAnim = null;

    //Player Input
    bool m_IsButtonDown = false;

    /// <summary>
    /// Accumulates frame time during ATTACK until it reaches m_ScanZoneTimer.
    /// </summary>
    float m_ScanZoneTime = 0;
    bool m_DoAttackToIdleAnim = false;
    float m_HeldTime = 0.0f;

    //Stats
    MobUnit m_DPS = (MobUnit)30.0;

    /// <summary>
    /// UpdateShadow maps the root bone's local height from m_MinHeight to m_MaxHeight onto these
    /// scales; a height of 8 gives (8 + 7) / 30 = 0.5 and a scale of 9.25.
    /// </summary>
    float m_MinShadowScale = 3.5f;
    float m_MaxShadowScale = 15;
    float m_MaxHeight = 23;
    float m_MinHeight = -7;

    /// <summary>
    /// Gates all touch handling; only entering IDLE sets it true, while initializing and entering
    /// the pool reset it.
    /// </summary>
    bool m_CanTouch = false;

    public override void OnEnterPool()
    {
        m_CanTouch = false;
        base.OnEnterPool();
    }

    public override void OnExitPool()
    {
        // The particle system is left playing with emission off, so entering ATTACK only has to
        // turn emission on.
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_PS.Play(true);
        base.OnExitPool();
    }

    protected override void Clean()
    {
        m_IsButtonDown = false;
        m_PS.Stop(true);
        m_PS.Clear();
        // Dropping the state machine is why OnUpdateActive and OnExitActive check it for null.
        m_SM = null;
        base.Clean();
    }

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
        // Damage per second comes from the freeze-monster curve at the current level.
        m_DPS = FormulaManager.Instance.GetMobUnitValue(ECurveId.FREEZE_MONSTER,ECurveProperty.DPS,m_Level);
    }

    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);

        // Touches arriving before IDLE has been entered are ignored, so m_SM is built by then.
        if (!m_CanTouch)
        {
            return;
        }

        m_HeldTime = 0.0f;
        m_SM.SetState(State.ATTACK);
        m_Telegraph.GetComponent<Telegraph>().Activate();

        float mMonsterScale = transform.localScale.x;
        // The telegraph is a child, so dividing by the monster's x scale keeps its world size at
        // m_ConeRange; a range of 24 at scale 2 gives a local scale of 12.
        m_Telegraph.transform.localScale = new Vector3(m_ConeRange / mMonsterScale, 1, m_ConeRange / mMonsterScale);
        // Turned half a turn because the damage cone points along the monster's backward axis.
        m_Telegraph.transform.localRotation = Quaternion.Euler(0, -180.0f, 0);

        m_IsButtonDown = true;
    }

    protected override void OnButtonHeldDown(TouchInfo aInfo)
    {
        base.OnButtonHeldDown(aInfo);

        if (!m_CanTouch)
        {
            return;
        }

        if (!m_IsButtonDown)
        {
            return;
        }
        m_HeldTime += Time.deltaTime;
        // Aiming starts once the press has lasted m_HeldTimeToMove seconds or the touch lands at
        // least m_MinTouchRangeToMove from the monster.
        if (m_HeldTime >= m_HeldTimeToMove || Vector3.Distance(aInfo.m_GroundHit.point, transform.position) >= m_MinTouchRangeToMove)
        {
            Vector3 newRotDir = aInfo.m_GroundHit.point - transform.position;
            newRotDir.y = 0;
            newRotDir.Normalize();

            // Negated so the back, which ApplyDamage uses as the cone axis, faces the touch point.
            newRotDir *= -1.0f;
            transform.forward = newRotDir;
        }
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        // A release without a matching accepted press leaves the telegraph alone.
        if (!m_IsButtonDown)
        {
            return;
        }
        m_Telegraph.GetComponent<Telegraph>().Deactivate();
        m_IsButtonDown = false;

    }

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        //Animation
        m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();

        m_CanTouch = false;

        //State machine
        m_SM = new StateMachine();
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);

        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.OnEnter, OnEnterAttack);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.Update, OnUpdateAttack);
        m_SM.AddState(State.ATTACK, StateMachine.TypeActionState.OnExit, OnExitAttack);
        
        // Entering IDLE here runs OnEnterIdle, which enables touch.
        m_SM.SetState(State.IDLE);

        m_FrimaAnim.GoToRandomFrame(ANIM_IDLE);
        FXManager.Instance.EnableEmission(m_PS.gameObject,false);
        m_PS.Clear();
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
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
        AudioManager.Instance.StopSound(ESFXs.SFX_Monster_Freezer_Atk.ToString(),0.5f);
        AudioManager.Instance.StopSound(ESFXs.SFX_Monster_Freezer_Atk_Lp.ToString(),0.5f);
        if (m_SM != null)
        {
            m_SM.SetState(State.IDLE);
        }
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();
        var col = GetComponentInChildren<StaticWall>();

        // Tiles are collected by radius and line of sight only; the angular cone test is done
        // later in ApplyDamage.
        m_AffectedTile = m_GridManager.GetTilesInRadiusLoS(transform.position, m_ConeRange, true, col.GetCollisionTile());
    }

    //States
    void OnEnterIdle()
    {
        FXManager.Instance.EnableEmission(m_PS.gameObject, false);
        m_EmotionChanger.SetIdle();
        if (!m_DoAttackToIdleAnim)
        {
            m_FrimaAnim.PlayAnim(ANIM_IDLE, null, null);
        }
        else
        {
            m_DoAttackToIdleAnim = false;
            m_FrimaAnim.PlayAnim(ANIM_ATTACK_TO_IDLE, OnAttackToIdleAnimDone, null);
        }

        // Setting this here means touches are accepted only once IDLE has been entered.
        m_CanTouch = true;
    }

    void OnUpdateIdle()
    {

    }

    void OnAttackToIdleAnimDone()
    {
        m_FrimaAnim.PlayAnim(ANIM_IDLE, null, null);
    }

    void OnEnterAttack()
    {
        AudioManager.Instance.PlaySound(ESFXs.SFX_Monster_Freezer_Atk.ToString(), 1f, 0f, 0f);
        AudioManager.Instance.PlaySound(ESFXs.SFX_Monster_Freezer_Atk_Lp.ToString(), 1f, 0f, 0f);
        m_EmotionChanger.ChangeEmotion((int)Emotion.BURNING_NORMAL);

        FXManager.Instance.EnableEmission(m_PS.gameObject, true);
        m_ScanZoneTime = 0;

        m_FrimaAnim.PlayAnim(ANIM_ATTACK, null, null);
    }

    void OnUpdateAttack()
    {
        m_ScanZoneTime += Time.deltaTime;
        // Subtracting rather than zeroing carries leftover time into the next tick. At most one
        // tick is applied per frame.
        if (m_ScanZoneTime >= m_ScanZoneTimer)
        {
            m_ScanZoneTime -= m_ScanZoneTimer;
            ApplyDamage();
        }
    }
    void OnExitAttack()
    {
        AudioManager.Instance.StopSound(ESFXs.SFX_Monster_Freezer_Atk.ToString(),0.5f);
        AudioManager.Instance.StopSound(ESFXs.SFX_Monster_Freezer_Atk_Lp.ToString(),0.5f);
    }

    void ApplyDamage()
    {
        // This threshold is the cosine of the half-angle. With 30 degrees it is about 0.866, so
        // the whole cone spans 60 degrees.
        float mDotProdClamp = Mathf.Cos(m_ConeFOV * Mathf.Deg2Rad);
        Vector3 mMonsterPos = transform.position;
        Vector3 mForward = transform.forward;
        var list = GetAffectedTile();
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].mMobCount > 0)
            {
                Vector3 mDir = (list[i].WorldPos - mMonsterPos).normalized;

                // Tiles whose direction is not strictly inside the cone around the backward axis
                // are skipped.
                if (Vector3.Dot(mForward * -1, mDir) <= mDotProdClamp)
                {
                    continue;
                }

                // Damage per tick is the per-second rate times the interval, so a rate of 30
                // yields 6 every 0.2 seconds.
                MobUnit damageDealt = m_DPS * m_ScanZoneTimer;
                // Every mob on a tile inside the cone is frozen and loses juice.
                for (int j = 0; j < list[i].mMobCount; ++j)
                {
                    list[i].mCharacterList[j].AddStatusEffect(MobStatus.Freeze);
                    list[i].mCharacterList[j].RemoveJuice(damageDealt, EQuestRestriction.MONSTERS_ONLY, ECurveId.FREEZE_MONSTER);
                }
            }
        }
    }

    void UpdateShadow()
    {
        // Shadow scaling runs only at HIGH quality; otherwise the shadow keeps its last scale.
        if(PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH)
        {
            float mRatio = (m_RootBone.localPosition.y - m_MinHeight) / (m_MaxHeight - m_MinHeight);
            // Mathf.Lerp clamps the ratio, so heights outside the range give the minimum or
            // maximum scale.
            float mNewShadowScale = Mathf.Lerp(m_MinShadowScale, m_MaxShadowScale, mRatio);
            m_Shadow.transform.localScale = new Vector3(mNewShadowScale, mNewShadowScale, mNewShadowScale);
        }
    }

    enum State
    {
        IDLE = 0,
        ATTACK,
    };

    enum Emotion
    {
        NORMAL = 0,
        EYE_CLOSED,
        BURNING_NORMAL,
        BURNING_FURY
    };
};
