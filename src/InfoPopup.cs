/*
 * Informational popup with one button whose text comes from localization. Pressing the button, or
 * closing by any other route, reports true to the caller's callback once per showing.
 */
using System;
using FrimaEngine;

public class InfoPopup : MobsPopup
{
    private Action<bool> m_Callback;

    public UILabel m_TitleLabel;

    public UILabel m_DescLabel;

    public UIButton m_CloseButton;

    public UILabel m_CloseButtonText;

    private bool m_InvokedCallback;

    protected override void OnShowPopup(object a_Infos)
    {
        object[] array = (object[])a_Infos;
        m_TitleLabel.text = (string)array[0];
        m_DescLabel.text = (string)array[1];
        // A direct cast, so index 2 must be an Action<bool> or null.
        m_Callback = (Action<bool>)array[2];
        m_InvokedCallback = false;
        m_CloseButtonText.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_PLAY");
    }

    protected override bool AttemptToClosePopup()
    {
        InvokeCallback();

        return true;
    }

    public void OnClickButton()
    {
        InvokeCallback();
        TryClosePopup();
    }

    private void InvokeCallback()
    {
        if (!m_InvokedCallback)
        {
            // Always passes true; this popup has no refusal answer.
            m_Callback(true);
        }

        m_InvokedCallback = true;
    }
}
