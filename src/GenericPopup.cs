/*
 * Confirmation popup with two layouts. When the caller flags it as an ad prompt, the ad container
 * shows the message; otherwise the confirm container does. Yes reports true, No and other closes
 * report false, and a flag limits the callback to one call per showing.
 */
using System;
using FrimaEngine;
using UnityEngine;

public class GenericPopup : MobsPopup
{
    public UIWidget m_ConfirmContainer;

    public UILabel m_ConfirmLabel;

    public UIWidget m_ADDSContainer;

    public UILabel m_MessageLabel;

    public UILabel m_TitleLabel;

    private string m_Title;

    private string m_Message;

    private Action<bool> m_Callback;

    private bool m_IsAdds;

    private bool m_InvokedPopup;

    protected override void OnShowPopup(object a_Infos)
    {
        object[] array = (object[])a_Infos;
        m_Title = (string)array[0];
        m_Message = (string)array[1];
        m_Callback = (array[2] as Action<bool>);
        // Index 3 must be a boxed bool; unboxing null or another type throws before any label is
        // set.
        m_IsAdds = (bool)array[3];
        m_InvokedPopup = false;

        m_TitleLabel.text = m_Title;
        // Exactly one container is active, and the message goes into the label belonging to it.
        if (m_IsAdds)
        {
            m_ConfirmContainer.gameObject.SetActive(false);
            m_ADDSContainer.gameObject.SetActive(true);
            m_MessageLabel.text = m_Message;
        }
        else
        {
            m_ConfirmContainer.gameObject.SetActive(true);
            m_ADDSContainer.gameObject.SetActive(false);
            m_ConfirmLabel.text = m_Message;
        }
    }

    protected override bool AttemptToClosePopup()
    {
        InvokeCallback(false);
        return true;
    }

    public void OnClickYes()
    {
        // Answer first so that the false sent by the close path is swallowed by the guard.
        InvokeCallback(true);
        TryClosePopup();
    }
    public void OnClickNo()
    {
        InvokeCallback(false);
        TryClosePopup();
    }

    private void InvokeCallback(bool aConfirm)
    {
        if (!m_InvokedPopup)
        {
            if (m_Callback != null)
            {
                m_Callback(aConfirm);
            }

            m_InvokedPopup = true;
        }
    }
}
