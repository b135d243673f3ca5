// Stand-in for NGUI's UITweener and TweenScale: a tween runs while enabled, moving its factor from
// 0 to 1 (or back) over its duration after its delay, once, in a loop or back and forth; a one-off
// tween disables itself at the end and runs its onFinished delegates with UITweener.current set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong
	}

	public static UITweener current;

	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private float m_Factor;
	private float m_Direction = 1f;
	private float m_DelayLeft = -1f;

	protected virtual void OnEnable()
	{
		m_DelayLeft = delay;
	}

	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (m_DelayLeft > 0f)
		{
			m_DelayLeft -= delta;
			if (m_DelayLeft > 0f)
			{
				return;
			}
			delta = -m_DelayLeft;
		}
		m_Factor += (duration > 0f ? delta / duration : 1f) * m_Direction;
		bool finished = false;
		if (style == Style.Loop && (m_Factor > 1f || m_Factor < 0f))
		{
			m_Factor -= Mathf.Floor(m_Factor);
		}
		else if (style == Style.PingPong && (m_Factor > 1f || m_Factor < 0f))
		{
			m_Factor = m_Factor > 1f ? 2f - m_Factor : -m_Factor;
			m_Direction = -m_Direction;
		}
		else if (style == Style.Once && (m_Factor >= 1f || m_Factor <= 0f))
		{
			m_Factor = Mathf.Clamp01(m_Factor);
			finished = true;
		}
		OnUpdate(m_Factor, finished);
		if (finished)
		{
			enabled = false;
			UITweener previous = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = previous;
		}
	}

	// Plays from where the tween is, towards its end (forward) or its start.
	public void Play(bool aForward)
	{
		m_Direction = aForward ? 1f : -1f;
		enabled = true;
	}

	// Goes back to the start of the current direction and shows it.
	public void ResetToBeginning()
	{
		m_Factor = m_Direction < 0f ? 1f : 0f;
		m_DelayLeft = delay;
		OnUpdate(m_Factor, false);
	}

	protected abstract void OnUpdate(float aFactor, bool aIsFinished);
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float aFactor, bool aIsFinished)
	{
		value = Vector3.Lerp(from, to, aFactor);
	}
}
