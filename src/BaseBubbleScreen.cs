/*
 * Base for popups that step through slides. OnShowPopup resets the counter, shows slide 0 and
 * plays the open triggers. Each later ShowNext shows the next slide, and the call after the last
 * slide closes. Subclasses must set m_MaxSlides before calling base.OnShowPopup.
 */
using UnityEngine;

public abstract class BaseBubbleScreen : MobsPopup
{
	[SerializeField] public Animator m_BubbleAnim;
	[SerializeField] public Animator m_FairyAnim;

	protected int m_CurrentSlide;
	protected int m_MaxSlides;

	public override bool CanBack
	{
		get
		{
			return false;
		}
	}

	protected override void OnShowPopup(object a_Infos)
	{
		m_CurrentSlide = 0;
		ShowNext();
		m_BubbleAnim.SetTrigger("open");
		m_FairyAnim.SetTrigger("open");
	}

	public void ShowNext()
	{
		DoShowNext();
	}

	protected virtual bool CanShowNext()
	{
		return true;
	}

	/// <summary>
	/// m_CurrentSlide counts slides already shown. With m_MaxSlides 3, calls show slides 0, 1 and
	/// 2, and the fourth call closes. With 0, the first call closes at once.
	/// </summary>
	public void DoShowNext()
	{
		if (!CanShowNext())
		{
			return;
		}

		if (m_CurrentSlide >= m_MaxSlides)
		{
			TryClosePopup();
			m_BubbleAnim.SetTrigger("close");
			m_FairyAnim.SetTrigger("close");
		}
		else if (m_CurrentSlide < m_MaxSlides)
		{
			ShowSlide(m_CurrentSlide);

			m_CurrentSlide++;
		}
	}

	protected abstract void ShowSlide(int aSlide);
}
