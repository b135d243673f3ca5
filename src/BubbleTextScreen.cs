/*
 * Bubble popup that shows texts in order. At slide m_RequestNameIndex it switches to a name-entry
 * panel. Leaving that slide is blocked until the input holds a nonblank name, which is then saved
 * to PlayerProfile. The content, name panel and fairy are reparented to the top or bottom
 * container according to the info's position. On close, the input label text is copied into the
 * info before the close callback runs.
 */
using FrimaEngine;
using DG.Tweening;
using UnityEngine;

public class BubbleTextScreen : BaseBubbleScreen
{
	/// <summary>
	/// Limits both the input field and the trimmed name to 16 characters.
	/// </summary>
	private const int MAX_INPUT_CHAR = 16;
	private const float TWEEN_DURATION = 0.1f;
	/// <summary>
	/// A request index of -1 means no slide asks for a name.
	/// </summary>
	private const int INVALID_NAME_REQUEST_INDEX = -1;

	public UILabel m_Text;
	public UILabel m_NameText;
	public UILabel m_NameTextBold;
	public UILabel m_NameInput;
	public UIInput m_NameUIInput;

	public Transform m_ContainerTop;
	public Transform m_ContainerBottom;
	public Transform m_Content;
	public Transform m_ContentName;
	public Transform m_Fairy;
	public GameObject m_Blocker;
	public GameObject m_Button;
	public GameObject m_NameButton;

	private string m_DefaultName;
	private Sequence m_Sequence;
	private BubbleScreenManager.TextBubbleInfo m_Info;

	protected override void OnShowPopup(object a_Infos)
	{
		// The default name is reloaded on each show and used to refill an empty input.
		m_DefaultName = LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_NAME_PROMPT_DEFAULT");

		m_Text.text = string.Empty;

		m_Sequence = DOTween.Sequence();

		m_Info = (BubbleScreenManager.TextBubbleInfo)a_Infos;
		// Must be set before base.OnShowPopup, which shows slide 0 immediately.
		m_MaxSlides = m_Info.m_Texts.Length;

		m_Content.parent = (m_Info.m_Position == TextBubblePosition.Top) ? m_ContainerTop:m_ContainerBottom;
		m_Content.localPosition = Vector3.zero;
		m_ContentName.parent = (m_Info.m_Position == TextBubblePosition.Top) ? m_ContainerTop : m_ContainerBottom;
		m_ContentName.localPosition = Vector3.zero;
		m_Fairy.parent = (m_Info.m_Position == TextBubblePosition.Top) ? m_ContainerTop : m_ContainerBottom;
		// The fairy gets a fixed local offset inside the chosen container, unlike the two panels,
		// which sit at its origin.
		m_Fairy.localPosition = new Vector3(-882f, 139f);

		base.OnShowPopup(a_Infos);
	}

	protected override bool AttemptToClosePopup()
	{
		// Copies the label's raw text, not the trimmed and validated name.
		m_Info.m_NameEntered = m_NameInput.text;

		OnCloseDelay();

		return true;
	}

	protected override void ShowSlide(int aSlide)
	{
		string text;
		UILabel label;

		if (aSlide != m_Info.m_RequestNameIndex)
		{
			text = m_Info.m_Texts[aSlide];
			label = m_Text;

			m_Content.gameObject.SetActive(true);
			m_ContentName.gameObject.SetActive(false);

			if (aSlide > 0)
			{
				m_BubbleAnim.Play("InIdle");
			}
		}
		else
		{
			// The name slide's text is split on '|'. For "Intro|Bold", "Intro" goes to the normal
			// label and "Bold" to the bold label, and any further parts are ignored.
			string[] splitText = m_Info.m_Texts[aSlide].Split('|');
			text = splitText[0];
			label = m_NameText;
			m_NameTextBold.text = splitText[1];

			m_Content.gameObject.SetActive(false);
			m_ContentName.gameObject.SetActive(true);

			m_NameUIInput.value = string.Empty;
			m_NameUIInput.characterLimit = MAX_INPUT_CHAR;
			// The handlers are added each time this slide shows. They are removed in CanShowNext
			// once a valid name is accepted.
			EventDelegate.Add(m_NameUIInput.onSubmit, OnNameSubmitted);
			EventDelegate.Add(m_NameUIInput.onDeselect, OnInputTextDeselected);
		}            

		// Slide 0 is set instantly. Later slides fade out for 0.1s, swap text, then fade in for
		// 0.1s.
		if (aSlide == 0)
		{
			label.text = text;
		}
		else
		{
			m_Sequence.Kill(true);
			m_Sequence = DOTween.Sequence();

			var tween1 = DOTween.ToAlpha(() => label.color, newColor => label.color = newColor, 0,   TWEEN_DURATION)
								.OnComplete(() => label.text = text);
			var tween2 = DOTween.ToAlpha(() => label.color, newColor => label.color = newColor, 1, TWEEN_DURATION);

			m_Sequence.Append(tween1);
			m_Sequence.Append(tween2);
			m_Sequence.Play();
		}

		if (m_Info.m_OnSlideDisplay != null)
		{
			m_Info.m_OnSlideDisplay.Invoke(aSlide);
		}
	}

	protected override bool CanShowNext()
	{
		// After the name slide is shown, m_CurrentSlide equals index + 1. With index 2, slides 0
		// to 2 are shown and the counter is 3, so this check applies to the tap that leaves the
		// name slide.
		if (m_Info.m_RequestNameIndex != INVALID_NAME_REQUEST_INDEX && (m_Info.m_RequestNameIndex + 1) == m_CurrentSlide)
		{
			string name = GetValidPlayerName(m_NameUIInput.value);

			if (name != string.Empty)
			{
				EventDelegate.Remove(m_NameUIInput.onSubmit, OnNameSubmitted);
				EventDelegate.Remove(m_NameUIInput.onDeselect, OnInputTextDeselected);

				PlayerProfile.Instance.ChangePlayerName(name, true);
			}
			else
			{
				// Returning false makes DoShowNext do nothing, so the popup stays on the name
				// slide.
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Submitting an empty field refills it with the default name.
	/// </summary>
	private void OnNameSubmitted()
	{
		if (string.IsNullOrEmpty(m_NameUIInput.value))
		{
			m_NameUIInput.value = m_DefaultName;
		}
	}

	/// <summary>
	/// Leaving the field empty also refills the default, so a player who types nothing ends up with
	/// the default name.
	/// </summary>
	private void OnInputTextDeselected()
	{
		if (string.IsNullOrEmpty(m_NameUIInput.value))
		{
			m_NameUIInput.value = m_DefaultName;
		}
	}

	/// <summary>
	/// Returns empty for null, empty or whitespace-only input. Otherwise it trims and cuts the name
	/// to 16 characters: "  Alexandra Longname " becomes "Alexandra Longna".
	/// </summary>
	private string GetValidPlayerName(string aName)
	{
		if (string.IsNullOrEmpty(aName))
		{
			return string.Empty;
		}

		aName = aName.Trim();

		if (aName.Length == 0)
		{
			return string.Empty;
		}
		else if (aName.Length > MAX_INPUT_CHAR)
		{
			aName = aName.Remove(MAX_INPUT_CHAR);
		}

		return aName;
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
		// Hides both the normal next button and the name panel's button.
		m_Button.SetActive(false);
		m_NameButton.SetActive(false);
	}
}
