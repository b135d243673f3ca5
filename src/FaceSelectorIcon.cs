/*
 * Gives a selectable icon a looping pulse. Select turns looping on and starts a sequence that
 * scales m_ScaleTransform to 1.2 and back over one second. Update rebuilds that sequence whenever
 * it stops playing. Deselect turns looping off and tweens the scale back to 1.
 */
using DG.Tweening;
using UnityEngine;

public abstract class FaceSelectorIcon : MonoBehaviour
{
	private bool m_LoopTween;

	private Sequence m_ScaleUpTween;

	public Transform m_ScaleTransform;

	private float m_ScaleAnimationTime = 1f;

	private float m_ScaleSize = 1.2f;

	public virtual bool CanSelect(PlayerProgression aPlanetAndFace)
	{
		return false;
	}

	private void Update()
	{
		TryPlayScaleTween();
	}

	public virtual void Select()
	{
		m_LoopTween = true;
		KillTween();
		TryPlayScaleTween();
	}

	private void TryPlayScaleTween()
	{
		// A null tween, or a finished one whose callback nulled the reference, lets a new pulse
		// start.
		bool flag = m_ScaleUpTween == null || !m_ScaleUpTween.IsPlaying();
		if (flag && m_LoopTween)
		{
			KillTween();
			m_ScaleUpTween = DOTween.Sequence();
			m_ScaleUpTween.Append(m_ScaleTransform.DOScale(Vector3.one * m_ScaleSize, m_ScaleAnimationTime / 2f));
			m_ScaleUpTween.Append(m_ScaleTransform.DOScale(Vector3.one, m_ScaleAnimationTime / 2f));
			m_ScaleUpTween.AppendCallback(delegate
			{
				m_ScaleUpTween = null;
			});
		}
	}

	public virtual void Deselect()
	{
		// Replaces any running pulse with a half-second return to normal scale; clearing
		// m_LoopTween keeps Update from restarting the pulse.
		KillTween();
		m_ScaleUpTween = DOTween.Sequence();
		m_ScaleUpTween.Append(m_ScaleTransform.DOScale(Vector3.one, m_ScaleAnimationTime / 2f));
		m_ScaleUpTween.AppendCallback(delegate
		{
			m_ScaleUpTween = null;
		});
		m_LoopTween = false;
	}

	private void OnDestroy()
	{
		KillTween();
	}

	private void KillTween()
	{
		if (m_ScaleUpTween != null)
		{
			m_ScaleUpTween.Kill();
		}
		m_ScaleUpTween = null;
	}
}
