/*
 * Bubble popup that pairs each text with an image loaded from Resources. m_Texts and m_ImagePaths
 * are read at the same index. BaseBubbleScreen handles slide order. This class adds the display
 * and the fades, and calls the info's close callback when the popup closes.
 */
using FrimaEngine;
using DG.Tweening;
using UnityEngine;

public class BubbleTextImageScreen : BaseBubbleScreen
{
	private const float TWEEN_DURATION = 0.1f;

	public UILabel m_Text;
	public UITexture m_Texture;
	public GameObject m_Blocker;
	public GameObject m_Button;
	public GameObject m_NameButton;

	private Sequence m_Sequence;
	private BubbleScreenManager.TextImageBubbleInfo m_Info;

	protected override void OnShowPopup(object a_Infos)
	{
		m_Info = (BubbleScreenManager.TextImageBubbleInfo)a_Infos;
		// Must be set before base.OnShowPopup, because the base shows the first slide at once
		// using m_MaxSlides.
		m_MaxSlides = m_Info.m_Texts.Length;

		base.OnShowPopup(a_Infos);
	}

	/// <summary>
	/// Fires the close callback and always allows the close.
	/// </summary>
	protected override bool AttemptToClosePopup()
	{
		OnCloseDelay();
		return true;
	}

	protected override void ShowSlide(int aSlide)
	{
		// Chooses between an instant set and a fade by whether the label is empty, not by slide
		// index. OnShowPopup does not clear the label here.
		if (string.IsNullOrEmpty(m_Text.text))
		{
			m_Text.text = m_Info.m_Texts[aSlide];
			m_Texture.ChangeTexture(Resources.Load<Texture>(m_Info.m_ImagePaths[aSlide]));
		}
		else
		{
			m_Sequence.Kill(true);
			m_Sequence = DOTween.Sequence();

			var tween1 = DOTween.ToAlpha(() => m_Text.color, newColor => m_Text.color = newColor, 0f,   TWEEN_DURATION)
								.OnComplete(() => m_Text.text = m_Info.m_Texts[aSlide]);
			var tween2 = DOTween.ToAlpha(() => m_Texture.color, newColor => m_Texture.color = newColor, 0f, TWEEN_DURATION)
								.OnComplete(() => m_Texture.ChangeTexture(Resources.Load<Texture>(m_Info.m_ImagePaths[aSlide])));

			var tween3 = DOTween.ToAlpha(() => m_Text.color, newColor => m_Text.color = newColor, 1f,   TWEEN_DURATION);
			var tween4 = DOTween.ToAlpha(() => m_Texture.color, newColor => m_Texture.color = newColor, 1f,   TWEEN_DURATION);
			
			// Timeline: the text fades out from 0 to 0.1s and the image from 0.1 to 0.2s, with
			// each swapping its content at zero alpha. Append then places the text fade-in at 0.2
			// to 0.3s, and the image fade-in is inserted at the same time.
			m_Sequence.Append(tween1);
			m_Sequence.Insert(TWEEN_DURATION, tween2);

			m_Sequence.Append(tween3);
			m_Sequence.Insert(TWEEN_DURATION*2, tween4);
			m_Sequence.Play();
		}

		// The callback receives the index of the slide just shown.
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
