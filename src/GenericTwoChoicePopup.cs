/*
 * Two-button popup with caller-supplied texts and separate Actions for Yes and No. The info array
 * holds title, message, yes text, no text, yes callback and no callback. Closing by any route
 * other than Yes runs the No action, and m_InvokedCallback lets only the first choice run.
 */
using System;
using FrimaEngine;

public class GenericTwoChoicePopup : MobsPopup
{
    public UILabel m_TitleLabel;

    public UILabel m_MessageLabel;

    public UILabel m_YesLabel;

    public UILabel m_NoLabel;

    private string m_Title;

    private string m_Message;

    private string m_YesText;

    private string m_NoText;

    private Action m_CallbackYes;

    private Action m_CallbackNo;

    /// <summary>
    /// Reset on show; after the first choice, neither action runs again until the next show.
    /// </summary>
    private bool m_InvokedCallback;

    protected override void OnShowPopup(object a_Infos)
    {
        object[] array = (object[])a_Infos;
        m_Title = (string)array[0];
        m_Message = (string)array[1];
        m_YesText = (string)array[2];
        m_NoText = (string)array[3];
        m_CallbackYes = (array[4] as Action);
        m_CallbackNo = (array[5] as Action);

        m_YesLabel.text = m_YesText;
        m_NoLabel.text = m_NoText;

        m_TitleLabel.text = m_Title;
        m_MessageLabel.text = m_Message;

        m_InvokedCallback = false;
    }

    protected override bool AttemptToClosePopup()
    {
        InvokeNo();

        return true;
    }

    public void OnClickYes()
    {
        // Runs the Yes action before TryClosePopup; the close handler then calls InvokeNo and
        // finds the flag already set.
        InvokeYes();
        TryClosePopup();
    }

    public void OnClickNo()
    {
        InvokeNo();
        TryClosePopup();
    }

    private void InvokeYes()
    {
        if (!m_InvokedCallback)
        {
            if (m_CallbackYes != null)
            {
                m_CallbackYes();
            }
        }

        // Set outside the check, so the flag holds even when the chosen action is null.
        m_InvokedCallback = true;
    }

    private void InvokeNo()
    {
        if (!m_InvokedCallback)
        {
            if (m_CallbackNo != null)
            {
                m_CallbackNo();
            }
        }

        m_InvokedCallback = true;
    }
}
