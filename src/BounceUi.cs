/*
 * Scales the object up from its starting scale to m_ScaleFactor times that scale over the first
 * half of m_TotalBounceTime, then back over the second half, stepped in LateUpdate; Bounce
 * restarts the cycle.
 */
using FrimaEngine;
using UnityEngine;

public class BounceUi : UnityBehaviour
{
	public	float	m_TotalBounceTime;
	public	float	m_ScaleFactor;

	private	float 	m_CurrentBounceTime;
	private	Vector3	m_StartScale;

	#region MonoBehaviour
	private void Start()
	{
		m_StartScale = transform.localScale;
	}

	#endregion
	
	
	#region public methods
	public void Bounce()
	{
		if (m_CurrentBounceTime >= m_TotalBounceTime)
		{
			m_CurrentBounceTime = 0;
		}
		else if (m_CurrentBounceTime > m_TotalBounceTime * .5f)
		{
			// With total 1 and current 0.7 this gives -0.2; Mathf.Lerp clamps the negative t to
			// base scale, and the later clamp lifts the time to 0, so the bounce restarts.
			m_CurrentBounceTime = m_TotalBounceTime * .5f - m_CurrentBounceTime;
		}
	}
	#endregion


    #region MonoBehaviour
	private void LateUpdate()
	{
		AnimateBounce();
	}
    #endregion
	
	#region private methods
	private void AnimateBounce()
	{
		if (m_CurrentBounceTime < m_TotalBounceTime)
		{
			float scaleFactor = 0;

			if (m_CurrentBounceTime <= m_TotalBounceTime * .5f)
			{
				float timeBounce = m_CurrentBounceTime / (m_TotalBounceTime * .5f);
				scaleFactor = Mathf.Lerp(1, m_ScaleFactor, timeBounce);
			}
			else
			{
				float timeBounce = (m_CurrentBounceTime - m_TotalBounceTime * .5f) / (m_TotalBounceTime * .5f);
				scaleFactor = Mathf.Lerp(m_ScaleFactor, 1, timeBounce);
			}

			transform.localScale = m_StartScale * scaleFactor;

			m_CurrentBounceTime += Time.deltaTime;

			m_CurrentBounceTime = Mathf.Clamp(m_CurrentBounceTime, 0, m_TotalBounceTime);
		}
	}
	#endregion
}
