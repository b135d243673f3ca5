/*
 * Base for status effects that can steer a mob: an effect with a non-negative control priority
 * registers itself as one of the mob's move controllers on attach and unregisters in Clean.
 * Control is handed in through the HasControl setter, which fires OnGotControl or OnLostControl,
 * and on each tick DoMove runs only while control is held. Subclasses set m_ControlPriority and
 * m_IsAccessingControl before calling base.OnBehaviorAttached so that the registration check sees
 * their values.
 */
using UnityEngine;

public class ActiveStatusEffect : BaseStatusEffect
{
    #region Data

    protected Vector3 m_Forward;

    protected bool m_HasControl;
    protected bool m_IsAccessingControl;
    protected StatusEffectControlPriority m_ControlPriority = StatusEffectControlPriority.NO_CONTROL;

	#endregion

	#region MonoBehavior methods

	public override void OnBehaviorAttached()
    {
        base.OnBehaviorAttached();
        if (m_ControlPriority >= 0) // Only add status effcts that take control to mob's move controller for now
        {
            m_Mob.RegisterMoveController(this);
		}
    }

    public override void OnBehaviorDetached()
    {
        base.OnBehaviorDetached();
    }

    public bool HasControl
    {
        get
        {
            return m_HasControl;
        }
        // The callbacks run on every assignment, even when the value is unchanged, and are skipped
        // once the component is marked destroyed.
        set
        {
            m_HasControl = value;
            if (m_Destroyed == false)
            {
                if (m_HasControl == true)
                {
                    OnGotControl();
                }
                else
                {
                    OnLostControl();
                }
            }
        }
    }

    protected virtual void OnGotControl()
    {
    }

    protected virtual void OnLostControl()
    {
    }

    public bool IsAccessingControl
    {
        get
        {
            return m_IsAccessingControl;
        }
    }

    public StatusEffectControlPriority ControlPriority
    {
        get
        {
            return m_ControlPriority;
        }
    }

    protected virtual void DoMove()
    {

    }

    public override void OnBehaviorTick()
    {
        base.OnBehaviorTick();
        if (m_HasControl == true)
        {
            DoMove();
        }
    }

	protected override void UnregisterFromMob()
	{
        base.UnregisterFromMob();
	}

	protected override void Clean()
    {
		if (m_Mob != null)
		{
	        // Clears this effect's status bit from the mob's status flags before the base cleanup
	        // runs.
	        EMobStatus.RemoveFlag(ref m_Mob.m_MobStatus, m_Status);
	        if (m_ControlPriority >= 0) // Only add status effcts that take control to mob's move controller for now
	        {
				m_Mob.UnregisterMoveController(this);
			}
		}
        base.Clean();
    }

    protected void OnDestroy()
    {
    	// Marked before the base teardown so that any later HasControl assignment no longer
    	// triggers the control callbacks.
    	m_Destroyed = true;
        base.OnDestroy();
    }

	#endregion
}
