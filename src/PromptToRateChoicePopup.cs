/*
 * Runs a rate-the-game prompt for a PromptProcess taken from the info array. Each button plays the
 * close animations, stores its choice in m_CloseAction and then asks to close. AttemptToClosePopup
 * then passes the process to the matching PromptToRateManager call. Because m_CloseAction starts
 * at RemindMe, a close that does not come from a button reminds later.
 */
using FrimaEngine;
using UnityEngine;

using System.Text;

public class PromptToRateChoicePopup : MobsPopup
{
	public Animator m_FairyAnimator2;
	public Animator m_GreetingAnimator2;
	
	private enum CloseAction
	{
		RemindMe,
		ShowFeedback,
		RateNow,
	}

	public PromptProcess m_PromptProcess;
	public UILabel m_TitleLabel;
	private CloseAction m_CloseAction = CloseAction.RemindMe;

	protected override void OnShowPopup(object a_Infos)
	{
		//Init
		object[] values = (object[])a_Infos;
		// Element 0 must be a PromptProcess, or the cast throws.
		m_PromptProcess = (PromptProcess)values[0];
		
		// start anm
		m_FairyAnimator2.SetTrigger("open");
		// Both animators get the same trigger so the two animations open together.
		m_GreetingAnimator2.SetTrigger("open");

		// init perso
		m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_PLAYER_NAME", MonoSingleton<PlayerProfile>.Instance.PlayerName);
	}

	protected override bool AttemptToClosePopup()
	{
		// Runs when the popup closes and sends the stored choice to the manager. The default
		// branch treats any other value as RemindMe.
		switch(m_CloseAction)
		{
		case CloseAction.RemindMe:
			MonoSingleton<PromptToRateManager>.Instance.RemindMe(m_PromptProcess);
			break;
		case CloseAction.ShowFeedback:
			MonoSingleton<PromptToRateManager>.Instance.PromptToComment(m_PromptProcess);
			break;
		case CloseAction.RateNow:
			MonoSingleton<PromptToRateManager>.Instance.RateNow(m_PromptProcess);
			break;
		default:
			MonoSingleton<PromptToRateManager>.Instance.RemindMe(m_PromptProcess);
			break;
		}

		return true;
	}
	
	public void OnClickRemindMe()
	{
		m_FairyAnimator2.SetTrigger("close");
		m_GreetingAnimator2.SetTrigger("close");

		// The choice must be stored before TryClosePopup, because the close handler reads
		// m_CloseAction to pick the manager call.
		m_CloseAction = CloseAction.RemindMe;
		TryClosePopup();
	}
	
	public void OnClickSendFeedback()
	{
		m_FairyAnimator2.SetTrigger("close");
		m_GreetingAnimator2.SetTrigger("close");

		// Sends the process to PromptToComment when the popup closes.
		m_CloseAction = CloseAction.ShowFeedback;
		TryClosePopup();
	}
	
	public void OnClickRateNow()
	{
		m_FairyAnimator2.SetTrigger("close");
		m_GreetingAnimator2.SetTrigger("close");

		// Sends the process to RateNow when the popup closes.
		m_CloseAction = CloseAction.RateNow;
		TryClosePopup();
	}
}
