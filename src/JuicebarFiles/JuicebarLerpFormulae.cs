using UnityEngine;

/// <summary>
/// The value a juice bar shows: it eases from where it is to the value it is set to over
/// LERP_DURATION seconds, or jumps there at once.
/// </summary>
public struct JuicebarLerpFormulae
{
	private const float LERP_DURATION = 0.5f;

	private float m_From;
	private float m_To;
	private float m_Time;

	public float LerpValue { get; private set; }

	public void SetLerpTo(float aValue)
	{
		m_From = LerpValue;
		m_To = aValue;
		m_Time = 0f;
	}

	public void SetLerpInstant(float aValue)
	{
		m_From = aValue;
		m_To = aValue;
		m_Time = LERP_DURATION;
		LerpValue = aValue;
	}

	public void Update()
	{
		m_Time = Mathf.Min(m_Time + Time.deltaTime, LERP_DURATION);
		float ratio = m_Time / LERP_DURATION;
		LerpValue = Mathf.Lerp(m_From, m_To, 1f - (1f - ratio) * (1f - ratio));
	}
}
