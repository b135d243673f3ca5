/*
 * Shows a comment box for a rate prompt, prefilled with a localized default text. When the popup
 * closes, it hands the text to the prompt-to-rate manager along with whether it counts as a real
 * comment.
 */
using System;
using FrimaEngine;
using UnityEngine;

public class PromptToRateCommentPopup : MobsPopup
{
    public UILabel m_NameLabel;
    
    public UILabel m_TextField;
    
    public Animator m_FairyAnimator2;

    private PromptProcess m_PromptProcess;

    private bool m_SubmitMessage;

    private string m_DefaultText = string.Empty;
    /// <summary>
    /// Called when [show popup].
    /// </summary>
    /// <param name="a_Infos">The a_ infos.</param>
    protected override void OnShowPopup(object a_Infos)
    {
        // The popup argument must be an object array whose first item is the prompt process.
        var infos = a_Infos as object[];
        m_PromptProcess = (PromptProcess)infos[0];
        m_NameLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocSection.POPUP.ToString(), "POPUP_PTR_COMMENT_BELOW", MonoSingleton<PlayerProfile>.Instance.PlayerName);
        m_DefaultText = MonoSingleton<LocManager>.Instance.GetString(LocSection.POPUP.ToString(), "POPUP_PTR_COMMENT_HERE", MonoSingleton<PlayerProfile>.Instance.PlayerName);
        m_TextField.text = m_DefaultText;

        m_FairyAnimator2.SetTrigger("open");
    }
    /// <summary>
    /// Attempt to close popup
    /// </summary>
    /// <returns>
    /// return TRUE to close popup, FALSE to leave it open
    /// </returns>
    protected override bool AttemptToClosePopup()
    {
        m_FairyAnimator2.SetTrigger("close");
        FrimaEngine.MonoSingleton<PromptToRateManager>.Instance.OnCommentDone(m_PromptProcess, this.IsCommentValid, m_TextField.text);
        return true;
    }

    private bool IsCommentValid
    {
        get
        {
            // A comment counts only if it was submitted through the button, is not blank after
            // trimming, and differs from the default text.
            return m_SubmitMessage && !string.IsNullOrEmpty(m_TextField.text.Trim()) && m_TextField.text != m_DefaultText;
        }
    }

    public void OnClickSubmit()
    {
        // The flag is set before TryClosePopup so AttemptToClosePopup sees the submit; a close
        // without it reports the comment as not valid.
        m_SubmitMessage = true;
        TryClosePopup();
    }
}
