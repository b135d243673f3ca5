/*
 * Plays the star-reveal animation for a non-boss face. RefreshState looks up the stars earned and
 * resets every star animator. It then builds a DOTween sequence that lights the stars one by one,
 * using the delays in m_StarsDelay, and ends with a tail wait. IsSequenceDone stays false until
 * that sequence completes. Each star's animation event plays that star's sound, gated by the flag
 * passed to the last RefreshState.
 */
using System.Collections.Generic;
using DG.Tweening;
using FrimaEngine;
using UnityEngine;

public class FaceSelectorCurrentStars : MonoBehaviour
{
	public List<Animator> m_StarsAnimators;

	public List<AnimationEventReceiver> m_AnimReceivers;

	/// <summary>
	/// This is the wait before each star in turn, so it needs at least as many entries as the stars
	/// that can be shown.
	/// </summary>
	public List<float> m_StarsDelay = new List<float> { 0.5f, 0.65f, 0.75f };

	private Sequence m_Sequence;

	private bool m_IsDoingSequence;

	private bool m_PlayStarSound;

	private float m_DelayRemovedPerStars = 0.25f;

	private float m_TotalDelayAfterStars = 0.75f;

	private bool m_IsEnabled = true;

	private void Awake()
	{
		m_AnimReceivers.ForEach(delegate(AnimationEventReceiver x)
		{
			x.m_Event2.Register(OnAnimEvent, this);
		});
	}

	private float DelayAfterStars(int aStarsToShow)
	{
		// More stars give a shorter tail wait: 0 stars wait 0.75 s, 2 stars wait 0.75 − 0.5 = 0.25
		// s, and 3 or more clamp to 0.
		float num = m_TotalDelayAfterStars - (float)aStarsToShow * m_DelayRemovedPerStars;
		num = Mathf.Max(0f, num);
		return num;
	}

	public void RefreshState(PlayerProgression aProgression, bool aPlayStarSound)
	{
		// Stored before the enabled check, so the sound setting updates even while the display is
		// disabled.
		m_PlayStarSound = aPlayStarSound;
		if (!m_IsEnabled)
		{
			return;
		}
		if (aProgression.m_IsBoss)
		{
			// Boss progressions hide the stars and leave any running sequence and the done flag
			// untouched.
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
		int starsAt = MonoSingleton<StarManager>.Instance.GetStarsAt(aProgression.ToFaceLevel());
		m_IsDoingSequence = true;
		if (m_Sequence != null)
		{
			// Killing the old sequence stops its pending callbacks from lighting stars after the
			// reset below.
			m_Sequence.Kill();
		}
		for (int i = 0; i < m_StarsAnimators.Count; i++)
		{
			Animator animator = m_StarsAnimators[i];
			animator.SetBool("Active", false);
		}
		m_Sequence = DOTween.Sequence();
		// Example with 2 stars: wait 0.5 s, light star 0, wait 0.65 s, light star 1, then wait
		// 0.25 s; the sequence completes after 1.4 s.
		for (int j = 0; j < Mathf.Min(starsAt, m_StarsAnimators.Count); j++)
		{
			float delay = m_StarsDelay[j];
			m_Sequence.AppendInterval(delay);
			// Each iteration gets its own local, so each callback lights its own star.
			Animator starAnimator = m_StarsAnimators[j];
			m_Sequence.AppendCallback(delegate
			{
				starAnimator.SetBool("Active", true);
			});
		}
		m_Sequence.AppendInterval(DelayAfterStars(starsAt));
		m_Sequence.OnComplete(delegate
		{
			m_Sequence = null;
			m_IsDoingSequence = false;
		});
	}

	public bool IsSequenceDone
	{
		get
		{
			return !m_IsDoingSequence;
		}
	}

	public void OnDestroy()
	{
		m_Sequence.Kill();
	}

	public void SetActive(bool aIsEnabled)
	{
		m_IsEnabled = aIsEnabled;
		m_StarsAnimators.ForEach(delegate(Animator x)
		{
			x.enabled = aIsEnabled;
		});
	}

	private void OnAnimEvent(AnimationEventReceiver aReceiver, string aEvent)
	{
		if (aEvent == "playStarSound")
		{
			PlayStarSound(aReceiver);
		}
	}

	private void PlayStarSound(AnimationEventReceiver aReceiver)
	{
		if (!m_PlayStarSound)
		{
			return;
		}
		// Receivers are matched by list position, and only the first three map to a sound.
		if (aReceiver == m_AnimReceivers[0])
		{
			AudioController.Play(ESFXs.UI_Winning_Star1.ToString());
		}
		else if (aReceiver == m_AnimReceivers[1])
		{
			AudioController.Play(ESFXs.UI_Winning_Star2.ToString());
		}
		else if (aReceiver == m_AnimReceivers[2])
		{
			AudioController.Play(ESFXs.UI_Winning_Star3.ToString());
		}
	}
}
