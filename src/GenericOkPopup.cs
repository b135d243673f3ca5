/*
 * Single-button message popup. The caller passes title, message, button text and an optional
 * Action. The callback runs whenever the popup closes, whether by OK or by the back button.
 */
using System;
using FrimaEngine;

public class GenericOkPopup : MobsPopup
{
    public UILabel m_TitleLabel;

    public UILabel m_MessageLabel;

    public UILabel m_ButtonLabel;

    private string m_Title;

    private string m_Message;

    private string m_ButtonText;

    private Action m_Callback;

    protected override void OnShowPopup(object a_Infos)
    {
        // Indices 0 to 2 must be strings or null; at index 3, anything that is not an Action reads
        // as no callback.
        object[] array = (object[])a_Infos;
        m_Title = (string)array[0];
        m_Message = (string)array[1];
        m_ButtonText = (string)array[2];
        m_Callback = (array[3] as Action);

        m_TitleLabel.text = m_Title;
        m_MessageLabel.text = m_Message;
        m_ButtonLabel.text = m_ButtonText;
    }

    protected override bool AttemptToClosePopup()
    {
        if (m_Callback != null)
        {
            m_Callback();
        }

        return true;
    }

    public void SetMessage(string aMessage)
    {

        m_Message = aMessage;
        // Skips reassigning the label when it already shows this text.
        if (m_MessageLabel.text != aMessage)
        {
            m_MessageLabel.text = m_Message;
        }
    }

    public void OnClickOk()
    {
        TryClosePopup();
    }
}
