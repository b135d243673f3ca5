/*
 * Applies a fading push to a mob. AddSwipe sets a direction and a per-tick decay ratio. While
 * active, each tick multiplies the direction by the ratio and adds it to the mob's movement
 * modifier. Once its squared length drops below 0.1, the push is zeroed and the behavior goes
 * inactive.
 */
using UnityEngine;
using FrimaEngine;

public class SwipeBehavior : BaseBehavior
{
	Vector3 m_Direction;
	private	float	m_FadeOutRatio		= 0.975f;

	public SwipeBehavior()
	{
	
	}
	
    public override void OnBehaviorAttached()
    {
        base.OnBehaviorAttached();
    }
    public override void OnBehaviorDetached()
    {
        base.OnBehaviorDetached();
    }

    public bool IsActive { get { return m_Active; } }
	bool m_Active = false;
	public void AddSwipe(Vector3 aDirection, float aFadeOutRatio)
	{
		m_FadeOutRatio = aFadeOutRatio;
		m_Direction = aDirection;
		m_Active = true;
	}
	public void Reset()
	{
		m_Active = false;
		m_Direction.Set(0, 0, 0);
	}
	
	public override void OnBehaviorTick()
	{
		base.OnBehaviorTick();

		if (m_Active)
		{
			m_Direction *= m_FadeOutRatio;

			if (m_Direction.sqrMagnitude < 0.1f)
			{
				m_Direction.Set(0, 0, 0);
				m_Active = false;
			}
			else
			{
				m_Mob.m_MovementModifier += m_Direction;
			}
		}
	}
}
