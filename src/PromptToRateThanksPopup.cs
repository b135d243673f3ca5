/*
 * Thanks popup for a rate prompt. It shows the player's name and a thank-you text chosen by the
 * prompt's thanks mode, then reports to the prompt-to-rate manager when closed.
 */
using FrimaEngine;
using UnityEngine;

public class PromptToRateThanksPopup : MobsPopup
{
    public Animator m_ThanksAnimator2;

    public UILabel m_NameLabel;
    
    public UILabel m_DescriptionLabel;


    private PromptProcess m_PromptProcess;

    /// <summary>
    /// Called when [show popup].
    /// </summary>
    /// <param name="a_Infos">The a_ infos.</param>
    protected override void OnShowPopup(object a_Infos)
    {
        var infos = a_Infos as object[];
        // The popup argument must be an object array whose first item is the prompt process.
        m_PromptProcess = (PromptProcess)infos[0];

        m_NameLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_PLAYER_NAME", MonoSingleton<PlayerProfile>.Instance.PlayerName);
        
        // Comment mode gets the comment thank-you text; any other mode gets the rating one.
        if (m_PromptProcess.m_ThanksMode == EThanksMode.COMMENT)
        {
            m_DescriptionLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_THANKS_COMMENT");
        }
        else
        {
            m_DescriptionLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PTR_THANKS_RATE");
        }
        
        m_ThanksAnimator2.SetTrigger("open");
    }

    public void OnClickBack()
    {
        // The close trigger fires before TryClosePopup, whose AttemptToClosePopup notifies the
        // manager and always allows the close.
        m_ThanksAnimator2.SetTrigger("close");
        TryClosePopup();
    }

    protected override bool AttemptToClosePopup()
    {
        // This runs on any close attempt, not only the back button.
        MonoSingleton<PromptToRateManager>.Instance.OnThanksDone(m_PromptProcess);
        return true;
    }
}
