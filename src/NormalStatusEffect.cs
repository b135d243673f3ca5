/*
 * Default wandering behavior with no time limit and NORMAL control priority. A state machine
 * alternates between walking along a random heading for 3 to 5 seconds and idling for 2 to 4
 * seconds. When line of sight 3 units ahead is blocked, an UNSTUCK state follows the race flow map
 * toward a random end point for 0.5 to 1 second, and then walking restarts with a new random
 * heading. The machine advances only inside DoMove, so only while the effect holds control.
 */
using FrimaEngine;
using UnityEngine;

public class NormalStatusEffect : ActiveStatusEffect
{
    #region Data

    private enum BehaviorState
    {
        IDLE,
        MOVE_RANDOM,
        UNSTUCK,
    }

    private float m_IdleTime;
    private float m_IdleTimer;
    private float m_MoveRandomTime;
    private float m_MoveRandomTimer;
    private float m_UnstuckTime;
    private float m_UnstuckTimer;

    private StateMachine m_StateMachine;
    private FlowMap m_UnstuckFlowMap;

    /// <summary>
    /// Public ranges, in seconds, for the random state durations.
    /// </summary>
    public float m_IdleTimerMin = 2.0f;
    public float m_IdleTimerMax = 4.0f;
    public float m_MoveRandomTimerMin = 3.0f;
    public float m_MoveRandomTimerMax = 5.0f;
    public float m_UnstuckTimerMin = 0.5f;
    public float m_UnstuckTimerMax = 1.0f;

    #endregion

    #region MonoBehavior methods

    private void Awake()
    {
        m_StateMachine = new StateMachine();
        m_StateMachine.AddState(BehaviorState.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);
        m_StateMachine.AddState(BehaviorState.MOVE_RANDOM, StateMachine.TypeActionState.Update, OnUpdateMoveRandom);
        m_StateMachine.AddState(BehaviorState.UNSTUCK, StateMachine.TypeActionState.Update, OnUpdateUnstuck);
    }

    public override void OnBehaviorAttached()
    {
        m_Status = MobStatus.Normal;
        m_ControlPriority = StatusEffectControlPriority.NORMAL;
        m_FX = EFX.NONE;
        m_IsAccessingControl = true;
        
        m_StatusEndTimer = -1.0f; // Indefinite status

        base.OnBehaviorAttached();

        m_Forward.x = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_Forward.z = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_Forward.Normalize();

        m_Mob.RegisterMoveController(this);

    	// Starts in the walking state, which also picks a new heading.
    	EnterMove();
    }

    public override void OnBehaviorDetached()
    {
        base.OnBehaviorDetached();
    }
    
    protected override void OnGotControl()
    {
    	base.OnGotControl();
    }
    
    protected override void OnLostControl()
    {
    	base.OnLostControl();
    }

    protected override void DoMove()
    {
        base.DoMove();
        // Without control the state timers do not advance, so each state resumes where it left
        // off.
        m_StateMachine.SMUpdate();
    }
    
    #region Behavior : State "Move Random"
    private void EnterMove()
    {
        m_MoveRandomTime = 0;
        m_MoveRandomTimer = UnityEngine.Random.Range(m_MoveRandomTimerMin, m_MoveRandomTimerMax);
        m_MobAnimation = MobAnimation.Walk;

        RandomizeDirection();

        m_StateMachine.SetState(BehaviorState.MOVE_RANDOM);
    }

    private void OnUpdateMoveRandom()
    {
        m_MoveRandomTime += Time.deltaTime;
        if(m_MoveRandomTime >= m_MoveRandomTimer)
        {
            EnterIdle();
        }
        else
        {
            m_Mob.m_MovementModifier += m_Forward;
            // The step is applied first; if line of sight 3 units ahead is blocked, the following
            // ticks follow the flow map instead.
            if (m_GridManager.LoS(m_Mob.m_Position, m_Mob.m_Position + m_Forward * 3.0f, null) == false)
            {
                EnterUnstuck();
            }
        }
    }
    #endregion

    #region Behavior : State "Idle"
    private void EnterIdle()
    {
        // Idles only with a clear path ahead; a blocked path goes to UNSTUCK instead.
        if (m_GridManager.LoS(m_Mob.m_Position, m_Mob.m_Position + m_Forward * 3.0f, null))
        {
            m_IdleTime = 0;
            m_IdleTimer = UnityEngine.Random.Range(m_IdleTimerMin, m_IdleTimerMax);
            m_MobAnimation = MobAnimation.Idle;

            m_StateMachine.SetState(BehaviorState.IDLE);
        }
        else
        {
            EnterUnstuck();
        }
    }

    private void OnUpdateIdle()
    {
        m_IdleTime += Time.deltaTime;
        if(m_IdleTime >= m_IdleTimer)
        {
            EnterMove();
        }
    }
    #endregion
    
    #region Behavior : State "Unstuck"
    
    /// <summary>
    /// Picks a random end point for this mob and uses its flow map for the mob's race;
    /// GetRandomEndPoint must return an object here.
    /// </summary>
    private void EnterUnstuck()
    {
        // Get flow map from Burrow entrance
        m_UnstuckFlowMap = MonoSingleton<InterractiveObjectManager>.Instance.GetRandomEndPoint(m_Mob).GetFlowMap(m_Mob.m_MobRace);

        m_UnstuckTime = 0;
        m_UnstuckTimer = UnityEngine.Random.Range(m_UnstuckTimerMin, m_UnstuckTimerMax);
        m_MobAnimation = MobAnimation.Walk;

        m_StateMachine.SetState(BehaviorState.UNSTUCK);
    }
    
    private void OnUpdateUnstuck()
    {
        m_UnstuckTime += Time.deltaTime;
        if (m_UnstuckTime >= m_UnstuckTimer)
        {
            EnterMove();
        }
        else
        {
            GridTile mobTile = m_Mob.m_RegisteredGridTile;
            // The heading is overwritten by the flow direction at the mob's tile on each tick;
            // EnterMove later replaces it with a fresh random heading.
            m_Forward = m_UnstuckFlowMap.m_Grid[mobTile.mX, mobTile.mY].direction;
            m_Mob.m_MovementModifier += m_Forward;
        }
    }
    
    #endregion

    /// <summary>
    /// Random x and z in the range -1 to 1, normalized to a unit heading; y is not changed.
    /// </summary>
    private void RandomizeDirection()
    {
        m_Forward.x = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_Forward.z = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_Forward.Normalize();
    }

    #endregion
}
