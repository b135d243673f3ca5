/*
 * Runs a timed boss fight on a touchable object: each touch or armageddon hit subtracts health,
 * plays hurt feedback and moves an internal state machine between SPAWN, IDLE, HIT, OUT and DEATH.
 * OnEnterInitializing builds that state machine, loads health and the damage fraction from the
 * formula curves at SpawnManager's mega-boss level, resets the countdown and starts SPAWN;
 * OnUpdateActive then ticks it each frame. The countdown runs only in IDLE or HIT, and reaching
 * zero sends the boss OUT, while health at or below zero sends it to DEATH. Both endings raise the
 * UI's boss-dying flag and, once their animations finish, set the flag read by CanBeRemoved.
 */
using UnityEngine;

public class MegaBossMonster : InterractiveObject
{
    private const string SPRITE_SHEET_TILE_ID = "_UseTile";

    private const string ANIM_IDLE = "MegaBoss_Idle";
    private const string ANIM_SPAWN = "MegaBoss_Spawn";
    private const string ANIM_HIT1 = "MegaBoss_Hit1";
    private const string ANIM_HIT2 = "MegaBoss_Hit2";
    private const string ANIM_HIT3 = "MegaBoss_Hit3";
    private const string ANIM_HIT4 = "MegaBoss_Hit4";
    private const string ANIM_OUT = "MegaBoss_Out";
    private const string ANIM_DEATH = "MegaBoss_Death";

    public Transform m_RootBone;
    public ParticleSystem m_PS;

    // Tweaking Value
    public float m_FightDuration = 15;

    // State machine
    private StateMachine    m_SM               = null;
    private LegacyAnimation m_FrimaAnim        = null;

    /// <summary>
    /// The numeric values are what get passed to the emotion changer, so they matter rather than
    /// the declaration order; NORMAL is 9 and EYE_CLOSED is 7.
    /// </summary>
    private enum Emotion
    {
        UNUSED_0   = 0,
        UNUSED_1   = 1,
        UNUSED_2   = 2,
        HIT_1      = 4,
        HIT_2      = 5,
        HIT_3      = 6,
        NORMAL     = 9,
        EYE_CLOSED = 7,
        HIT_4      = 8
    }
    /// <summary>
    /// Both lists are filled in OnEnterInitializing, and RefreshHitVisual picks one entry from each
    /// independently, so the hit emotion and the hit animation need not match.
    /// </summary>
    private System.Collections.Generic.List<Emotion> m_HitEmotion = null;
    private System.Collections.Generic.List<string>  m_HitAnim    = null;

    // State machine
    private enum State
    {
        IDLE  = 0,
        SPAWN = 1,
        HIT   = 2,
        OUT   = 3,
        DEATH = 4
    }

    // Parameters
    protected MobUnit m_TotalHP = 30;
    protected MobUnit m_HP = 30;
    private MobUnit m_ZeroHP = 0;
    /// <summary>
    /// Fraction of the current HP that one touch removes at minimum; SetBossLevel overwrites the
    /// default.
    /// </summary>
    private float   m_PercentDamageMin = 0.999f;

    /// <summary>
    /// Seconds left in the fight. It starts at 0, so IsTimeOver reads true until SetBossLevel
    /// copies m_FightDuration in.
    /// </summary>
    private float m_Time = 0.0f;
    private bool  m_CanBeRemove = false;

    public MegaBossMonster() : base()
    {

    }

    public override void OnExitPool()
    {
        base.OnExitPool();
    }

    protected override void Clean()
    {
        m_SM = null;
        base.Clean();
    }

    /// <summary>
    /// Reads both curve values at SpawnManager.Instance.MegaBossLevel and refills HP and the
    /// countdown, so each initialization starts a full-length fight at full health.
    /// </summary>
    private void SetBossLevel()
    {
        m_PercentDamageMin = FormulaManager.Instance.GetFloatValue(ECurveId.MEGA_BOSS_MONSTER, ECurveProperty.ACTION_PER_SECOND, SpawnManager.Instance.MegaBossLevel);
        m_TotalHP          = FormulaManager.Instance.GetMobUnitValue(ECurveId.MEGA_BOSS_MONSTER, ECurveProperty.HP      ,  SpawnManager.Instance.MegaBossLevel);
        m_HP               = m_TotalHP;
        m_Time             = m_FightDuration;
    }

    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);
        ProcessClick(aInfo);
    }

    private void ProcessClick(TouchInfo aInfo)
    {
        // Damage is the larger of a share of the remaining HP and the manager's touch damage. For
        // example, with 200 HP left and a fraction of 0.1 the floor is 20, so a touch damage of 8
        // still deals 20 and a touch damage of 35 deals 35.
        MobUnit minDamage = m_PercentDamageMin * m_HP;
        if (MobManager.Instance.m_TouchDamage > minDamage)
        {
            minDamage = MobManager.Instance.m_TouchDamage;
        }

        m_HP -= minDamage;

        // The FINGER power-up only adds an effect at a grid-valid touch position and a sound here;
        // it does not change the damage above.
        bool powerUpActive = PowerUpsManager.Instance.IsPowerUpActive(EPowerUp.FINGER);
        if(powerUpActive)
        {
            Vector3 psPos = GridManager.Instance.GetValidTouchPosition(aInfo.m_GroundHit.point);
            FXManager.Instance.SpawnFX(EFX.FINGER_POWERUP_ATTACK, psPos, null);
            AudioManager.Instance.PlaySound(ESFXs.SFX_Map_MobsHole_Appear.ToString(), 1.0f, 0.0f, 0.0f);
        }

        // HP is clamped to 0 so that GetNormalizedHP and the HP property do not report a negative
        // value.
        if (m_HP <= m_ZeroHP)
        {
            m_HP = 0;
            m_SM.SetState(State.DEATH);
        }
        else
        {
            AudioController.Play(ESFXs.SFX_PunchBoss_Hit.ToString());

            // Camera shake grows as the boss weakens: with 30 total HP and 12 left, the normalized
            // HP is 0.4 and the shake per axis is 0.6.
            float shakeAmount = 1 - GetNormalizedHP();
            FXManager.Instance.SpawnFX(EFX.MEGABOSS_HURT, transform.position, null);
            ShakeManager.Instance.Shake(gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.3f, 0.0f, -1.0f);
            ShakeManager.Instance.Shake(CameraManager.Instance.ActiveCamera, new Vector3(shakeAmount, shakeAmount, shakeAmount), 0.25f, 0.0f, -1.0f);
        }

        // A hit in IDLE enters HIT. A hit while already in HIT restarts the hit emotion and
        // animation, which delays the return to IDLE until the new animation ends. Hits during
        // SPAWN, OUT or DEATH change no state here.
        if ( m_SM.CurrentState == (int) State.IDLE )
        {
            m_SM.SetState( State.HIT );
        }
        else if ( m_SM.CurrentState == (int) State.HIT )
        {
            RefreshHitVisual();
        }
    }

    /// <summary>
    /// Uses the same damage, feedback and state handling as ProcessClick, but applies aDamage as
    /// given, with no minimum taken from current HP and no power-up effect.
    /// </summary>
    public void ProcessArmageddon(MobUnit aDamage)
    {
        m_HP -= aDamage;

        if (m_HP <= m_ZeroHP)
        {
            m_HP = 0;
            m_SM.SetState(State.DEATH);
        }
        else
        {
            AudioController.Play(ESFXs.SFX_PunchBoss_Hit.ToString());

            float shakeAmount = 1 - GetNormalizedHP();
            FXManager.Instance.SpawnFX(EFX.MEGABOSS_HURT, transform.position, null);
            ShakeManager.Instance.Shake(gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.3f, 0.0f, -1.0f);
            ShakeManager.Instance.Shake(CameraManager.Instance.ActiveCamera, new Vector3(shakeAmount, shakeAmount, shakeAmount), 0.25f, 0.0f, -1.0f);
        }

        if (m_SM.CurrentState == (int)State.IDLE)
        {
            m_SM.SetState(State.HIT);
        }
        else if (m_SM.CurrentState == (int)State.HIT)
        {
            RefreshHitVisual();
        }
    }

    protected override void OnEnterSpawning()
    {
        base.OnEnterSpawning();
        AudioManager.Instance.PlaySound(ESFXs.Sfx_Map_BigMonster_Appear.ToString(), 1.0f, 0.0f, 0.0f);
    }

    // state machine
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();
        // Looked up on every initialization; the PlayAnim calls in the state handlers depend on it
        // being found.
        m_FrimaAnim = GetComponentInChildren<LegacyAnimation>();
        // Shows again the renderer that OnDeathAnimDone hides, so an object initialized after a
        // death is visible.
        m_EmotionChangerTarget.GetComponent<Renderer>().enabled = true;

        m_CanBeRemove = false;

        m_HitEmotion  = new System.Collections.Generic.List<Emotion>(4){ Emotion.HIT_1, Emotion.HIT_2, Emotion.HIT_3, Emotion.HIT_4 };
        m_HitAnim     = new System.Collections.Generic.List<string> (4){ ANIM_HIT1,    ANIM_HIT2,    ANIM_HIT3,    ANIM_HIT4    };

        // Prepare state machine
        m_SM = new StateMachine();
        m_SM.AddState(State.SPAWN,   StateMachine.TypeActionState.OnEnter, OnEnterSpawn);
        m_SM.AddState(State.SPAWN,   StateMachine.TypeActionState.Update,  OnUpdateSpawn);
        m_SM.AddState(State.IDLE,    StateMachine.TypeActionState.OnEnter, OnEnterIdle);
        m_SM.AddState(State.IDLE,    StateMachine.TypeActionState.Update,  OnUpdateIdle);
        m_SM.AddState(State.HIT,     StateMachine.TypeActionState.OnEnter, OnEnterHit);
        m_SM.AddState(State.HIT,     StateMachine.TypeActionState.Update,  OnUpdateHit);
        m_SM.AddState(State.OUT,     StateMachine.TypeActionState.OnEnter, OnEnterOut);
        m_SM.AddState(State.OUT,     StateMachine.TypeActionState.Update,  OnUpdateOut);
        m_SM.AddState(State.DEATH,   StateMachine.TypeActionState.OnEnter, OnEnterDeath);
        m_SM.AddState(State.DEATH,   StateMachine.TypeActionState.Update,  OnUpdateDeath);

        // Registers the custom resting and eye-closed emotion values with the emotion changer.
        m_EmotionChanger.SetCustomEyeState((int)Emotion.NORMAL, (int)Emotion.EYE_CLOSED);
        // This runs before entering SPAWN, so HP, the damage fraction and the timer are reset by
        // the time the state machine starts.
        SetBossLevel();

        m_SM.SetState(State.SPAWN);
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();

        // m_SM is null until OnEnterInitializing and again after Clean, and the update is skipped
        // in both cases.
        if(m_SM!=null)
        {
            m_SM.SMUpdate();
            // The timer only ticks in IDLE or HIT, so the spawn animation takes no fight time.
            // Once it reaches 0 it stays there, and the m_Time check keeps OUT from being entered
            // a second time.
            if(m_Time>0.0f)
            {
                if(m_SM.CurrentState==(int)State.IDLE||m_SM.CurrentState==(int)State.HIT)
                {
                    m_Time -= Time.deltaTime;
                    if(m_Time<=0.0f)
                    {
                        m_Time = 0.0f;
                        m_SM.SetState(State.OUT);
                    }
                }
            }
        }
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();

        if(m_SM!=null)
        {
            // Leaving the active phase puts the state machine back in IDLE.
            m_SM.SetState(State.IDLE);
        }
    }

    //--------------------------------------------------------------
    // State Machine
    //--------------------------------------------------------------
    private void OnEnterSpawn()
    {
        m_EmotionChanger.SetIdle();
        // The spawn animation's completion callback is the only path out of SPAWN.
        m_FrimaAnim.PlayAnim(ANIM_SPAWN, OnSpawnAnimDone);
    }

    private void OnSpawnAnimDone()
    {
        m_SM.SetState(State.IDLE);
    }

    private void OnUpdateSpawn()
    {

    }
    //--------------------------------------------------------------
    private void OnEnterIdle()
    {
        m_EmotionChanger.SetIdle();
        m_FrimaAnim.PlayAnim(ANIM_IDLE, null);
    }

    private void OnUpdateIdle()
    {
    
    }
    //--------------------------------------------------------------
    private void OnEnterHit()
    {
        RefreshHitVisual();
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so each pick is an index from 0 to 3
    /// into the four-entry lists.
    /// </summary>
    private void RefreshHitVisual()
    {
        {
	        int randInt = Random.Range(0, m_HitEmotion.Count);
	        m_EmotionChanger.ChangeEmotion((int) m_HitEmotion[randInt]);
        }

        {
            int randInt = Random.Range(0, m_HitAnim.Count);
            m_FrimaAnim.PlayAnim(m_HitAnim[randInt], OnHitAnimDone);
        }
    }

    private void OnHitAnimDone()
    {
        m_SM.SetState(State.IDLE);
    }

    private void OnUpdateHit()
    {
    }
    //--------------------------------------------------------------
    private void OnEnterOut()
    {
        // Unregister the mob touch

        UnregisterTouchEvent();
        m_EmotionChanger.SetIdle();
        m_FrimaAnim.PlayAnim(ANIM_OUT, OnOutAnimDone);

        // The same flag is set on OUT and on DEATH, so the UI sees it whether the boss escapes or
        // is beaten.
        GameManager.Instance.m_GameUI.m_BossDying = true;    
    }

    private void OnOutAnimDone()
    {
        // After a timeout the boss becomes removable as soon as the out animation ends, with no
        // extra delay.
        m_CanBeRemove = true;
    }

    private void OnUpdateOut()
    {
    }
    //--------------------------------------------------------------
    private void OnEnterDeath()
    {
        // Unregister the mob touch
        UnregisterTouchEvent();
        // The death pose reuses the HIT_1 emotion.
        m_EmotionChanger.ChangeEmotion((int)Emotion.HIT_1);
        m_FrimaAnim.PlayAnim(ANIM_DEATH, OnDeathAnimDone);
        AudioController.Play( ESFXs.SFX_GUI_Feedback_Bosswin.ToString() );

        GameManager.Instance.m_GameUI.m_BossDying = true;
    }

    private void OnDeathAnimDone()
    {
        m_EmotionChangerTarget.GetComponent<Renderer>().enabled = false;

        FXManager.Instance.SpawnFX(EFX.MEGABOSS_DEATH, transform.position, null);

        // The coroutine is started by name, so renaming WaitBeforeRemove breaks this call without
        // a compile error.
        StartCoroutine("WaitBeforeRemove");
    }
    System.Collections.IEnumerator WaitBeforeRemove()
    {
        // Keeps the object for one second after the death effect spawns before CanBeRemoved turns
        // true.
        yield return new WaitForSeconds( 1f );
        m_CanBeRemove = true;
    }

    private void OnUpdateDeath()
    {
    }
    //--------------------------------------------------------------

    public bool IsMegaBossActive
    {
        // False as soon as any ending condition holds: the object is removable, HP is at or below
        // zero, or the countdown is at zero.
        get { return !CanBeRemoved && !IsDead && !IsTimeOver; }
    }

    public bool IsDoomable
    {
        get { return false; }
    }

    public bool IsTimeOver
    {
        get { return m_Time <= 0; }
    }

    public bool IsDead
    {
        get { return m_HP <= m_ZeroHP; }
    }

    public bool CanBeRemoved
    {
        get { return m_CanBeRemove; }
    }

    public float GetNormalizedTimeLeft()
    {
        // For example, 6 seconds left of a 15-second fight gives 0.4.
        return (float)m_Time/m_FightDuration;
    }

    public float GetNormalizedHP()
    {
        // Spent health returns 0 early. Otherwise the ratio is computed in double and clamped to
        // 0..1, so 12 of 30 HP gives 0.4 and any HP above the total still gives 1.
        if(m_HP<=0.0f)
        {
            return 0.0f;
        }

        double ratio = (double)m_HP/(double)m_TotalHP;
        return Mathf.Clamp01((float)ratio);
    }

    public float TimeLeft
    {
        get { return m_Time; }
    }

    public string BossName
    {
        get { return LocManager.Instance.GetString( LocData.SECTION_HUD, "HUD_MEGABOSS_NAME" ); }
    }

    public MobUnit HP
    {
        get { return m_HP; }
    }

    /// <summary>
    /// Forces DEATH from any state and skips the damage feedback of ProcessClick; m_SM must already
    /// exist.
    /// </summary>
    public void Kill()
    {
        m_HP = 0;
        m_SM.SetState(State.DEATH);
    }
}
