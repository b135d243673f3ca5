/*
 * Popup that shows the texts in a KingTextBubbleInfo, one per ShowNext call. Each new text
 * cross-fades in through the label's alpha. After the last text it closes and calls the info's
 * close callback. It repeats the slide counting of BaseBubbleScreen rather than inheriting it.
 */
using DG.Tweening;
using UnityEngine;

public class BubbleKingTextScreen : MobsPopup
{
	private const float TWEEN_DURATION = 0.1f;

	public Animator m_BubbleAnim;

	protected int m_CurrentSlide;
	protected int m_MaxSlides;

	public UILabel m_Text;
	public Transform m_Content;
	public GameObject m_Blocker;
	public GameObject m_Button;

	private Sequence m_Sequence;
	private BubbleScreenManager.KingTextBubbleInfo m_Info;

	protected override void OnShowPopup(object a_Infos)
	{
		m_Text.text = string.Empty;

		// Creates a sequence up front so the first Kill in ShowSlide has an object to act on.
		m_Sequence = DOTween.Sequence();

		m_Info = (BubbleScreenManager.KingTextBubbleInfo) a_Infos;
		// The slide count comes from the text array. An empty array makes the first ShowNext close
		// the popup.
		m_MaxSlides = m_Info.m_Texts.Length;
		m_CurrentSlide = 0;
		ShowNext();
		m_BubbleAnim.SetTrigger("open");
	}

	public void ShowNext()
	{
		if (m_CurrentSlide >= m_MaxSlides)
		{
			TryClosePopup();
			m_BubbleAnim.SetTrigger("close");
		}
		else if (m_CurrentSlide < m_MaxSlides)
		{
			ShowSlide(m_CurrentSlide);

			m_CurrentSlide++;
		}
	}

	/// <summary>
	/// Runs the close callback, then returns true so the close goes ahead.
	/// </summary>
	protected override bool AttemptToClosePopup()
	{
		OnCloseDelay();

		return true;
	}

	private void ShowSlide(int aSlide)
	{
		string text = m_Info.m_Texts[aSlide];
		var label = m_Text;

		m_Content.gameObject.SetActive(true);
        
        // Later slides replay the idle bubble state. The first slide relies on the open trigger
        // instead.
        if (aSlide > 0)
        {
            m_BubbleAnim.Play("InIdle");
        }

		if (aSlide == 0)
		{
			label.text = text;
		}
		else
		{
			// Killing with completion finishes any fade still running. Its OnComplete then applies
			// the previous text, and alpha ends at 1 before the new fade starts.
			m_Sequence.Kill(true);
			m_Sequence = DOTween.Sequence();

			// Fades out over 0.1s, swaps the text while it is invisible, then fades back in over
			// 0.1s, for 0.2s in total.
			var tween1 = DOTween.ToAlpha(() => label.color, newColor => label.color = newColor, 0,   TWEEN_DURATION)
								.OnComplete(() => label.text = text);
			var tween2 = DOTween.ToAlpha(() => label.color, newColor => label.color = newColor, 1, TWEEN_DURATION);

			m_Sequence.Append(tween1);
			m_Sequence.Append(tween2);
			m_Sequence.Play();
		}

        // The callback receives the slide index after the display has started.
        if (m_Info.m_OnSlideDisplay != null)
        {
            m_Info.m_OnSlideDisplay.Invoke(aSlide);
        }
	}

	private void OnCloseDelay()
	{
		if (m_Info.m_OnClose != null)
		{
			m_Info.m_OnClose(m_Info);
		}
	}

	public void SetBlocker(bool willBlock)
	{
		m_Blocker.SetActive(willBlock);
	}

	public void HideButton()
	{
		m_Button.SetActive(false);
	}
}
