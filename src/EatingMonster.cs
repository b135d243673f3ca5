/*
 * Drives a grid monster that sleeps until a mob stands on its wake-up tiles, then kills mobs
 * standing on its eat-area tiles and is hurt when one of them was burning. OnEnterInitializing
 * registers the state callbacks and starts in SLEEPING. OnUpdateActive ticks the state machine
 * each frame and picks the next state on a throttled scan of the tile lists built by
 * ComputeAffectedTile. The flags set by the state callbacks decide which scan branch may switch
 * state. Losing the third eye through OnEyeExplode enters DEAD and stops the scan.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

public class EatingMonster : InterractiveObject
{
    private const string ANIM_WAKE_UP = "WakeUp";
    private const string ANIM_STUN = "Stun";
    private const string ANIM_IDLE_WAKE_UP = "IdleWakeUp";
    private const string ANIM_IDLE_SLEEP = "IdleSleep";
    private const string ANIM_HURT = "Hurt";
    private const string ANIM_GO_TO_SLEEP = "GoToSleep";
    private const string ANIM_EAT = "Eat";
    private const string ANIM_DENY = "Deny";
    private const string ANIM_DEATH = "Death";
    private const string ANIM_DEAD = "Dead";

    /// <summary>
    /// Seconds between tile scans; at 0.2 the scan runs about five times per second.
    /// </summary>
    public float m_ScanZoneTimer = 0.2f;

    public List<GameObject> m_EyeList;
    public List<GameObject> m_EatArea;

    public float m_StunTimer = 5f;

    public float m_AwakeRadius = 45f;

    private float m_ScanZoneTime   = 0f;
    private bool m_IsSleeping      = true;

    private StateMachine m_SM;
    private LegacyAnimation m_FrimaAnim;

    private List<GridTile> m_AwakeTile;

    private bool m_IsEating = false;

    private bool m_IsHurt   = false;
    private bool m_IsStun   = false;
    private float m_StunTime= 0f;

    /// <summary>
    /// Remaining eyes; the scan in OnUpdateActive only runs while this is above zero.
    /// </summary>
    private int m_ActiveEye = 3;

    private Mob m_EyeTarget;

    enum State
    {
        SLEEPING,
        AWAKENING,
        AWAKE,
        EATING,
        HURT,
        STUN,
        DEAD
    }

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        m_FrimaAnim = GetComponent<LegacyAnimation>();
        m_SM = new StateMachine();
        m_SM.AddState(State.SLEEPING,      StateMachine.TypeActionState.OnEnter,  OnEnterSleep);
        m_SM.AddState(State.AWAKENING,     StateMachine.TypeActionState.OnEnter,  OnEnterAwakening);
        m_SM.AddState(State.AWAKE,         StateMachine.TypeActionState.OnEnter,  OnEnterAwake);
        m_SM.AddState(State.EATING,        StateMachine.TypeActionState.OnEnter,  OnEnterEating);
        m_SM.AddState(State.HURT,          StateMachine.TypeActionState.OnEnter,  OnEnterHurt);
        m_SM.AddState(State.STUN,          StateMachine.TypeActionState.OnEnter,  OnEnterStun);
        m_SM.AddState(State.STUN,          StateMachine.TypeActionState.Update,   OnUpdateStun);
        m_SM.AddState(State.STUN,          StateMachine.TypeActionState.OnExit,   OnExitStun);
        m_SM.AddState(State.DEAD,          StateMachine.TypeActionState.OnEnter,  OnEnterDead);
        
        m_SM.SetState(State.SLEEPING);
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();
        if(m_SM != null)
        {
            m_SM.SMUpdate();
        }

        m_ScanZoneTime += Time.deltaTime;
        if(m_ScanZoneTime > m_ScanZoneTimer && m_ActiveEye > 0)
        {
            m_ScanZoneTime = 0f;
            bool mobAtProx = HasMobAtProximity();

            // Entering AWAKENING clears m_IsSleeping at once, so later scans take the awake
            // branch, and may start EATING, while the wake-up clip still plays.
            if(m_IsSleeping)
            {
                if(mobAtProx)
                {
                    m_SM.SetState(State.AWAKENING);
                }
            }
            else if (!m_IsHurt && !m_IsStun) // Awake
            {
                // Hurt and stun leave through OnHurtAnimEnd and OnUpdateStun, so the scan does not
                // switch state during them.
                bool hasEatableMob = HasEatableMob();

                // Eating starts only when an eatable mob appears, so EATING is not re-entered, and
                // its clip restarted, on every scan.
                if(hasEatableMob && !m_IsEating)
                {
                    m_SM.SetState(State.EATING);
                }
                else if (!hasEatableMob && m_IsEating)
                {
                    // The flag is cleared here because AWAKE's entry callback does not clear it.
                    m_IsEating = false;
                    m_SM.SetState(State.AWAKE);
                }
                else if (!mobAtProx && !m_IsSleeping)
                {
                    // Reached when the eating flag already matches the eat area; with no mob left
                    // in the wake-up radius the monster sleeps again.
                    m_SM.SetState(State.SLEEPING);
                }
            }
        }
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();

        if(m_SM != null)
        {
            m_SM.SetState(State.SLEEPING);
        }
    }

    protected override void Clean()
    {
        m_SM = null;
        m_FrimaAnim = null;

        if ( m_AwakeTile != null )
        {
            m_AwakeTile.Clear();
            m_AwakeTile = null;
        }

        base.Clean();
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        // HasEatableMob and Crunch read m_AffectedTile, and HasMobAtProximity reads m_AwakeTile,
        // so the scan needs this to have run first.
        m_AffectedTile = GridManager.Instance.GetTileByArea(m_EatArea);
        m_AwakeTile    = GridManager.Instance.GetTilesInRadiusLoS(transform.position, m_AwakeRadius);
    }

    private bool HasMobAtProximity()
    {
        // Returns at the first tile holding a mob; an empty list gives false.
        for(int i = 0; i < m_AwakeTile.Count; i = i + 1)
        {
            if(m_AwakeTile[i].mMobCount > 0)
            {
               return true;
            }
        }

        return false;
    }

    private bool HasEatableMob()
    {
        for(int i = 0; i < m_AffectedTile.Count; i = i + 1)
        {
            if (m_AffectedTile[i].mMobCount > 0)
            {
                return true;
            }
        }

        return false;
    }

    #region STATE MACHINE RESPONSE
    private void OnEnterSleep()
    {
        m_IsSleeping = true;

        m_FrimaAnim.PlayAnim(ANIM_GO_TO_SLEEP, OnGoToSleepAnimEnd);
    }
    private void OnGoToSleepAnimEnd()
    {
        m_FrimaAnim.PlayAnim(ANIM_IDLE_SLEEP);
    }
    
    private void OnEnterAwakening()
    {
        m_IsSleeping = false;

        m_FrimaAnim.PlayAnim(ANIM_WAKE_UP, OnWakeUpAnimEnd);
    }
    private void OnWakeUpAnimEnd()
    {
        m_SM.SetState(State.AWAKE);
    }

    private void OnEnterAwake()
    {
        m_FrimaAnim.PlayAnim(ANIM_IDLE_WAKE_UP);
    }

    void OnEnterEating()
    {
        m_IsEating = true;

        // Both events, at 0.3 and 0.7, carry the name of the public Crunch method; with no end
        // callback, EATING is left through the scan or a HURT from Crunch.
        List<LegacyAnimEvent> eventList = new List<LegacyAnimEvent>();
        eventList.Add(new LegacyAnimEvent(0.3f, "Crunch"));
        eventList.Add(new LegacyAnimEvent(0.7f, "Crunch"));
        m_FrimaAnim.PlayAnim(ANIM_EAT, null, eventList);
    }
    void OnEnterHurt()
    {
        m_IsHurt = true;
        m_FrimaAnim.PlayAnim(ANIM_HURT, OnHurtAnimEnd);
    }

    void OnHurtAnimEnd()
    {
        m_IsHurt = false;

        // After the hurt clip the monster goes back to eating if mobs stand on the eat area,
        // otherwise to awake idle.
        if (HasEatableMob())
        {
            m_SM.SetState(State.EATING);
        }
        else
        {
            m_SM.SetState(State.AWAKE);
        }
    }

    private void OnEnterStun()
    {
        m_IsStun = true;

        m_FrimaAnim.PlayAnim(ANIM_STUN);
        m_StunTime = 0f;
    }

    private void OnUpdateStun()
    {
        // Advanced by the STUN Update action; with m_StunTimer at 5 the monster recovers after
        // about five seconds, choosing EATING or AWAKE as after a hurt.
        m_StunTime += Time.deltaTime;

        if(m_StunTime >= m_StunTimer)
        {
            m_IsStun = false;

            if (HasEatableMob())
            {
                m_SM.SetState(State.EATING);
            }
            else
            {
                m_SM.SetState(State.AWAKE);
            }
        }
    }

    void OnExitStun()
    {
    }

    void OnEnterDead()
    {
        m_FrimaAnim.PlayAnim(ANIM_DEATH, OnDeathAnimEnd);
    }

    void OnDeathAnimEnd()
    {
        m_FrimaAnim.PlayAnim(ANIM_DEAD);
    }
    #endregion

    #region ANIMATION_EVENT
    public void Crunch()
    {
        // A separate first pass looks for a living burning mob before any Kill call runs, so the
        // kills cannot change what is counted as burning.
        bool BurningMobAtPlace = false;

        for(int i = 0; i < m_AffectedTile.Count; i = i + 1)
        {
            if(m_AffectedTile[i].mMobCount > 0)
            {
                for(int j = 0; j < m_AffectedTile[i].mCharacterList.Count; j = j + 1)
                {
                    Mob mob = m_AffectedTile[i].mCharacterList[j];
                    if (!mob.Dying && mob.HasMobStatus(MobStatus.Burning))
                    {
                        BurningMobAtPlace = true;
                    }
                }

            }
        }

        for(int i = 0; i < m_AffectedTile.Count; i = i + 1)
        {
            if(m_AffectedTile[i].mMobCount > 0)
            {
                for (int j = 0; j < m_AffectedTile[i].mCharacterList.Count; j = j + 1)
                {
                    Mob mob = m_AffectedTile[i].mCharacterList[j];
                    // Every mob on the eat area not already dying is killed, burning or not: one
                    // burning and two plain mobs all die, then HURT is entered.
                    if (!mob.Dying)
                    {
                        mob.Kill();
                    }
                }
            }
        }

        if(BurningMobAtPlace)
        {
            m_SM.SetState(State.HURT);
        }

    }

    private void OnEyeExplode()
    {
        if(m_ActiveEye > 0)
        {
            m_ActiveEye--;

            // Hides one eye per call, the first whose renderer is still enabled.
            for (int i = 0; i < m_EyeList.Count; i++)
            {
                if (m_EyeList[i].GetComponent<Renderer>().enabled)
                {
                    m_EyeList[i].GetComponent<Renderer>().enabled = false;
                    break;
                }
            }

            if(m_ActiveEye == 0)
            {
                m_SM.SetState(State.DEAD);
            }
        }
    }

    private void ResetEye()
    {
        // Restores the count and every eye but sets no state; with the count above zero the scan
        // runs again.
        m_ActiveEye = 3;

        for (int i = 0; i < m_EyeList.Count; i++)
        {
            m_EyeList[i].GetComponent<Renderer>().enabled = true;
        }
    }

    private void OnDeathDustFX()
    {
    }

    private void OnStunFX()
    {
    }
    #endregion
}
