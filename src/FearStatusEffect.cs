/*
 * Fear makes a mob run with rising speed for 4 to 5 seconds and spreads, with an 80% chance, to up
 * to three mobs within 5 units. A small state machine built in Awake drives it. SURPRISE waits a
 * short delay before asking for control. The first time control arrives, a Surprise animation
 * plays, and its end switches the machine to NORMAL, where speed is eased up. The machine is
 * updated on every tick, whether or not the effect holds control.
 */
using FrimaEngine;
using UnityEngine;

public class FearStatusEffect : ActiveStatusEffect
{
    #region Status

	#region State
	private enum State
	{
		SURPRISE,
		NORMAL,
	}
	#endregion

    private const float WAIT_FOR_SURPRISE_TIMER = 0.3f;
    private StateMachine m_SM;

    private float m_SpeedMultiplier = 1.0f;
    private float m_MaxSpeedTime = 0.0f;
    private float m_MaxSpeedMultiplier = 1.75f;
    private float m_MaxSpeedTimer = 1.5f;

    private static string m_FearSound = ESFXs.ono_mobs_fear.ToString();

    private bool m_DidSurpriseAnim = false;
    private float m_WaitForSurpriseTime;
    private float m_WaitForSurpriseTimer;

    #region Behavior

    protected void Awake()
	{
		// Built in Awake because OnBehaviorAttached already calls SetState.
		m_SM = new StateMachine();
		m_SM.AddState(State.SURPRISE, StateMachine.TypeActionState.OnEnter, OnEnterSurprise);
		m_SM.AddState(State.SURPRISE, StateMachine.TypeActionState.Update, OnUpdateSurprise);
		m_SM.AddState(State.NORMAL, StateMachine.TypeActionState.OnEnter, OnEnterNormal);
		m_SM.AddState(State.NORMAL, StateMachine.TypeActionState.Update, OnUpdateNormal);
	}

	public override void OnBehaviorAttached()
    {
        m_Status = MobStatus.Fear;
        m_FX = EFX.NONE;
        m_ControlPriority = StatusEffectControlPriority.FEAR;
        m_SpeedMultiplier = 1.0f;
        m_MaxSpeedTime = 0.0f;
        m_IsAccessingControl = false;
        m_DidSurpriseAnim = false;
        m_UpdateTimer = 0.5f;
        
        base.OnBehaviorAttached();
        
        m_StatusEndTimer = UnityEngine.Random.Range(4.0f, 5.0f);
        
        m_IsContagious = true;
        m_EffectToPropagate = MobStatus.Fear;
        m_ChanceToSpread = 0.8f;
        m_MaxMobSpread = 3;
        m_SpreadRange = 5.0f;

        m_DieAfterEffect = false;
        
        m_Curable = true;
        
        // A mob that is currently hit skips the SURPRISE waiting delay.
        if(m_Mob.HasMobStatus(MobStatus.Hit) == true)
        {
            m_SM.SetState(State.NORMAL);
        }
        else
        {
            m_SM.SetState(State.SURPRISE);
        }
    }

    public override void OnBehaviorDetached()
    {
        m_IsAccessingControl = false;
        // Drops the surprise callback in case the animation had not finished before detach.
        m_Mob.AnimationController.OnMobAnimationDone -= OnSurpriseAnimDone;
        base.OnBehaviorDetached();
    }

    public override void OnFingerProximity(float aWorldDistance, bool aHasKillMob)
    {
        base.OnFingerProximity(aWorldDistance, aHasKillMob);
        
        // Closer fingers shorten the wait: with a distance of 2 and a maximum radius of 8, the
        // wait becomes 0.25 times 0.3, which is 0.075 seconds.
        float lerp = aWorldDistance / m_MobManager.m_MaximumFingerProximityRadius;
        m_WaitForSurpriseTimer = lerp * WAIT_FOR_SURPRISE_TIMER;
    }

	#region State : Surprise
    private void OnEnterSurprise()
    {
        m_IsAccessingControl = false;
        m_WaitForSurpriseTime = 0.0f;
        m_WaitForSurpriseTimer = UnityEngine.Random.Range(0.0f, WAIT_FOR_SURPRISE_TIMER);
        MonoSingleton<CrowdSFXManager>.Instance.PlaySFX(m_FearSound);
    }

    private void OnUpdateSurprise()
    {
        // Counts up to the random delay, then flags that the effect wants control.
        if(m_IsAccessingControl == false)
        {
            m_WaitForSurpriseTime += Time.deltaTime;
            if(m_WaitForSurpriseTime >= m_WaitForSurpriseTimer)
            {
                m_IsAccessingControl = true;
            }
        }
    }
	#endregion

	#region State : Normal
    private void OnEnterNormal()
    {
    	m_IsAccessingControl = false;
    	if(m_Mob.HasMobStatus(MobStatus.Charmed) == false)
	    {
	    	CurrentMobAnimation = MobAnimation.Run;
    	}
    	else
    	{
    		CurrentMobAnimation = MobAnimation.Walk;
    	}
    }

    private void OnUpdateNormal()
    {
        // The ease time is clamped at m_MaxSpeedTimer (1.5 s), and the multiplier is recomputed
        // only while it is below m_MaxSpeedMultiplier; the speed is scaled by it on every tick.
        if(m_SpeedMultiplier < m_MaxSpeedMultiplier)
        {
            m_MaxSpeedTime += Time.deltaTime;
            m_MaxSpeedTime = m_MaxSpeedTime > m_MaxSpeedTimer ? m_MaxSpeedTimer : m_MaxSpeedTime;
            m_SpeedMultiplier = Cubic.EaseOut(m_MaxSpeedTime, 1, m_MaxSpeedMultiplier, m_MaxSpeedTimer);
        }

        m_Mob.m_CurrentSpeed *= m_SpeedMultiplier;
    }
	#endregion

    protected override void OnGotControl()
    {
        base.OnGotControl();
        
        // Only the first control gain plays the Surprise animation; regaining control later goes
        // straight to NORMAL.
        if(m_DidSurpriseAnim == false)
        {
            m_DidSurpriseAnim = true;
            
            m_Mob.AnimationController.OnMobAnimationDone += OnSurpriseAnimDone;
            CurrentMobAnimation = MobAnimation.Surprise;
        }
        else
        {
            m_SM.SetState(State.NORMAL);
        }
    }

    private void OnSurpriseAnimDone(MobAnimation aAnimation)
    {
        if(aAnimation == MobAnimation.Surprise)
        {
            // Unsubscribes itself, so the handler acts once and ignores other animations.
            m_Mob.AnimationController.OnMobAnimationDone -= OnSurpriseAnimDone;
            m_SM.SetState(State.NORMAL);
        }
    }

    public override void OnBehaviorTick()
    {
        base.OnBehaviorTick();

        if(m_SM != null)
        {
            m_SM.SMUpdate();
        }
    }

    #endregion

    #endregion
}
