/*
 * Runs one spawn packet as a state machine. It waits for a start pause, then emits a number of
 * ticks separated by a tick delay, spawning one mob at a time within each tick. After the last
 * tick it pauses and starts the cycle over as many extra times as RepeatXTime, then ends. Every
 * timer advances by frame time scaled by FrenzyManager's spawn speed multiplier. The owner calls
 * DoProcess each frame and checks IsDone. The constructor copies the packet's settings and can
 * shorten the packet first.
 */
using UnityEngine;
using System;
using FrimaEngine;

[Serializable]
public class WavePacket
{
    public int m_SpawnId;
    public MobRace m_MobRace; 
    public float m_PauseXSecBeforeStart;

    public int m_RepeatXTime;
    public float m_PauseXTimeBetweenEmission;
    public float m_SpawnTick = 1f;
    
    public int m_SpawnXMobPerTick = 1;
    public int m_DoTickXTime = 1;

    public WavePacket()
    {
    }
};

public class WavePacketData
{
    private const float WAVE_LENGTH_REDUCTION = 0.8f;
    public const int FIRST_WAVE_REDUCED = 8;

    public int m_SpawnId;
    public SpawnPoint m_SpawnPoint;
    public MobRace m_MobRace;
    public float m_PauseXSecBeforeStartTimer;
    public float m_PauseXSecBeforeStartTime;

    public float m_SpawnTickTimer;
    public float m_SpawnTickTime;

    public int m_SpawnXMobPerTick = 1;
    public int m_DoTickXTime = 1;
    /// <summary>
    /// Mobs still to spawn in the current tick. Set on entering EMISSION and lowered by each
    /// successful spawn.
    /// </summary>
    private int m_SpawnXMobPerTickLeft;
    /// <summary>
    /// Ticks remaining in the current cycle. Reloaded from m_DoTickXTime at the start and after
    /// each repeat pause.
    /// </summary>
    private int m_DoTickXTimeValue;

    public int m_RepeatXTime;
    public float m_PauseXTimeBetweenEmissionTimer;
    public float m_PauseXTimeBetweenEmissionTime;

    private MobManager m_MobManager;
    /// <summary>
    /// False while a tick still has mobs left to spawn. True after a tick completes or the packet
    /// ends.
    /// </summary>
    private bool m_EverythingIsOk = true;

    private StateMachine m_SM;
    private enum State
    {
        BEFORE_START,
        EMISSION,
        DELAY_BETWEEN_EMISSION,
        WAITING_FOR_REPEAT,

        ENDED,
    }

    /// <summary>
    /// Delay between single-mob spawns inside a tick, in scaled seconds.
    /// </summary>
    private float m_UpdateEmissionTimer = 0.05f;
    private float m_UpdateEmissionTime = 0.0f;

    private bool m_DidPlay;

    public WavePacketData(WavePacket aData, bool aReduce = false)
    {
        m_SpawnId = aData.m_SpawnId;
        m_MobRace = aData.m_MobRace;
        m_PauseXSecBeforeStartTimer = aData.m_PauseXSecBeforeStart;
        m_PauseXTimeBetweenEmissionTimer = aData.m_PauseXTimeBetweenEmission;
        m_RepeatXTime = aData.m_RepeatXTime;
        m_SpawnTickTimer = aData.m_SpawnTick;
        m_SpawnXMobPerTick = aData.m_SpawnXMobPerTick;
        m_DoTickXTime = aData.m_DoTickXTime;

        m_SpawnPoint = SpawnManager.Instance.GetSpawnPointBySpawnId(m_SpawnId);
        m_MobManager = MobManager.Instance;

        if (aReduce)
        {
            // Shortens only the largest of repeats, ticks or mobs per tick, by a factor of 0.8
            // rounded. Ties go to the later branches. Repeats 5 with 1 tick and 1 mob gives 4.
            // Ticks 3 with 1 mob and 0 repeats gives 2.
            if (m_RepeatXTime > m_SpawnXMobPerTick && m_RepeatXTime > m_DoTickXTime)
            {
                if (m_RepeatXTime >= 1)
                {
                    m_RepeatXTime = Mathf.RoundToInt(m_RepeatXTime * WAVE_LENGTH_REDUCTION);
                    // Keeps a count that was at least 1 from rounding down to 0.
                    if (m_RepeatXTime < 1)
                    {
                        m_RepeatXTime = 1;
                    }
                }
                else
                {
                    m_RepeatXTime = Mathf.RoundToInt(m_RepeatXTime * WAVE_LENGTH_REDUCTION);
                }
            }
            else if (m_DoTickXTime > m_SpawnXMobPerTick)
            {
                if (m_DoTickXTime >= 1)
                {
                    m_DoTickXTime = Mathf.RoundToInt(m_DoTickXTime * WAVE_LENGTH_REDUCTION);
                    if (m_DoTickXTime < 1)
                    {
                        m_DoTickXTime = 1;
                    }
                }
                else
                {
                    m_DoTickXTime = Mathf.RoundToInt(m_DoTickXTime * WAVE_LENGTH_REDUCTION);
                }
            }
            else
            {
                if (m_SpawnXMobPerTick >= 1)
                {
                    m_SpawnXMobPerTick = Mathf.RoundToInt(m_SpawnXMobPerTick * WAVE_LENGTH_REDUCTION);

                    if (m_SpawnXMobPerTick < 1)
                    {
                        m_SpawnXMobPerTick = 1;
                    }
                }
                else
                {
                    m_SpawnXMobPerTick = Mathf.RoundToInt(m_SpawnXMobPerTick * WAVE_LENGTH_REDUCTION);
                }
            }
        }

        m_SM = new StateMachine();
        m_SM.AddState(State.BEFORE_START, StateMachine.TypeActionState.OnEnter, OnEnterBeforeStart);
        m_SM.AddState(State.BEFORE_START, StateMachine.TypeActionState.Update, OnUpdateBeforeStart);

        m_SM.AddState(State.EMISSION, StateMachine.TypeActionState.OnEnter, OnEnterEmission);
        m_SM.AddState(State.EMISSION, StateMachine.TypeActionState.Update, OnUpdateEmission);

        m_SM.AddState(State.DELAY_BETWEEN_EMISSION, StateMachine.TypeActionState.OnEnter, OnEnterDelayBetweenEmission);
        m_SM.AddState(State.DELAY_BETWEEN_EMISSION, StateMachine.TypeActionState.Update, OnUpdateDelayBetweenEmission);

        m_SM.AddState(State.WAITING_FOR_REPEAT, StateMachine.TypeActionState.OnEnter, OnEnterWaitingForRepeat);
        m_SM.AddState(State.WAITING_FOR_REPEAT, StateMachine.TypeActionState.Update, OnUpdateWaitingForRepeat);

        m_SM.AddState(State.ENDED, StateMachine.TypeActionState.OnEnter, OnEnterEnded);

        // Entering BEFORE_START here runs its OnEnter, which zeroes the start timer and re-arms
        // the pre-spawn effect.
        m_SM.SetState(State.BEFORE_START);
    }

    private void OnEnterBeforeStart()
    {
        m_PauseXSecBeforeStartTime = 0;
        m_DidPlay = false;
    }

    private void OnUpdateBeforeStart()
    {
        m_PauseXSecBeforeStartTime += Time.deltaTime * FrenzyManager.Instance.SpawnSpeedMultiplier;
        SpawnPreSpawnFX(m_PauseXSecBeforeStartTimer - m_PauseXSecBeforeStartTime);

        if (m_PauseXSecBeforeStartTime >= m_PauseXSecBeforeStartTimer)
        {
            // Loads the tick counter just before EMISSION's OnEnter consumes the first tick.
            m_DoTickXTimeValue = m_DoTickXTime;
            m_SM.SetState(State.EMISSION);
        }
    }

    private void OnEnterEmission()
    {
        // Consumes one tick. With DoTickXTime of 2 the counter goes 2, 1, 0 across two emissions.
        // A count of 0 drops below zero at once and skips emitting.
        m_DoTickXTimeValue--;
        if (m_DoTickXTimeValue < 0)
        {
            if (m_RepeatXTime > 0/*waiting for repeat don't have to wait for "spawnticks" to do its thing*/)
            {
                m_SM.SetState(State.WAITING_FOR_REPEAT);
            }
            else
            {
                m_SM.SetState(State.ENDED);
            }
            
        }
        else
        {
            m_SpawnXMobPerTickLeft = m_SpawnXMobPerTick;
        }
    }

    private void OnUpdateEmission()
    {
        // The interval is subtracted rather than reset, so leftover time carries into the next
        // spawn and spacing stays steady.
        m_UpdateEmissionTime += Time.deltaTime * FrenzyManager.Instance.SpawnSpeedMultiplier;

        if (m_UpdateEmissionTime < m_UpdateEmissionTimer)
        {
            return;
        }
        m_UpdateEmissionTime -= m_UpdateEmissionTimer;

        int lId = SpawnMob(1);
        // The result is 1 or 0. With 3 mobs per tick the count left goes 3, 2, 1, and the third
        // spawn matches and ends the tick. A failed spawn subtracts 0, so it is retried on the
        // next step.
        if (m_SpawnXMobPerTickLeft == lId)
        {
            m_EverythingIsOk = true;

            // More ticks left means a tick delay. Otherwise the cycle is over and it either waits
            // for a repeat or ends.
            if (m_DoTickXTimeValue > 0/* wait for next emission tick*/)
            {
                m_SM.SetState(State.DELAY_BETWEEN_EMISSION);
            }
            else
            {
                if (m_RepeatXTime > 0/*waiting for repeat don't have to wait for "spawnticks" to do its thing*/)
                {
                    m_SM.SetState(State.WAITING_FOR_REPEAT);
                }
                else
                {
                    m_SM.SetState(State.ENDED);
                }
            }
        }
        else
        {
            m_SpawnXMobPerTickLeft -= lId;
            m_EverythingIsOk = false;
        }
    }

    private void OnEnterDelayBetweenEmission()
    {
        m_SpawnTickTime = 0;
        m_DidPlay = false;
    }

    private void OnUpdateDelayBetweenEmission()
    {
        m_SpawnTickTime += Time.deltaTime * FrenzyManager.Instance.SpawnSpeedMultiplier;

        SpawnPreSpawnFX(m_SpawnTickTimer - m_SpawnTickTime);

        if (m_SpawnTickTime >= m_SpawnTickTimer)
        {
            m_SM.SetState(State.EMISSION);
        }
    }

    private void OnEnterWaitingForRepeat()
    {
        if (m_RepeatXTime > 0)
        {
            // Each pass uses up one repeat, so a packet runs 1 + RepeatXTime cycles in total.
            m_RepeatXTime--;
            
            m_PauseXTimeBetweenEmissionTime = 0;
            m_DidPlay = false;
        }
    }

    private void OnUpdateWaitingForRepeat()
    {
        m_PauseXTimeBetweenEmissionTime += Time.deltaTime * FrenzyManager.Instance.SpawnSpeedMultiplier;

        SpawnPreSpawnFX(m_PauseXTimeBetweenEmissionTimer - m_PauseXTimeBetweenEmissionTime);

        if (m_PauseXTimeBetweenEmissionTime >= m_PauseXTimeBetweenEmissionTimer)
        {
            m_DoTickXTimeValue = m_DoTickXTime;
            m_SM.SetState(State.EMISSION);
        }
    }

    private void OnEnterEnded()
    {
        m_EverythingIsOk = true;
    }

    private void SpawnPreSpawnFX(float aRemainingTime)
    {
        // Plays the pre-spawn effect once per waiting phase, when one scaled second or less
        // remains. Each waiting state's OnEnter clears m_DidPlay again.
        if (aRemainingTime <= 1.0f && !m_DidPlay)
        {
            FXManager.Instance.SpawnFX(EFX.PRE_SPAWN, m_SpawnPoint.transform.position, null);
            m_DidPlay = true;
        }
    }

    public bool IsDone()
    {
        return m_SM.CurrentState == (int)State.ENDED;
    }

    public bool DoProcess()
    {
        m_SM.SMUpdate();

        return m_EverythingIsOk;
    }

    private int SpawnMob(int aQty)
    {
        int retCount = 0;

        // Stops at the first spawn that returns null and reports how many mobs did spawn.
        for (int cpt = 0; cpt < aQty; ++cpt)
        {
            Mob SpawnedMob = m_MobManager.SpawnMob(m_MobRace, m_SpawnPoint.GetRandomSpawnPosition(), WorldManager.Instance.m_WorldCube.transform);

            if (SpawnedMob == null)
            {
                break;
            }
            retCount++;
        }

        return retCount;
    }
}
