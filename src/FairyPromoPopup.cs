/*
 * Promo popup for a fairy bonus that reports the player's choice through a bool callback. Pressing
 * yes passes true; closing or the back button passes false.
 */
using System.Collections.Generic;

using UnityEngine;
using FrimaEngine;

public class FairyPromoPopup : MobsPopup
{
	#region Fields
	public UILabel m_TitleLabel;
	public UILabel m_MessageLabel;
	public UILabel m_YesLabel;

	private System.Action<bool> m_Callback;
	private BaseFairyBonus m_FairyBonus;
	private bool m_InvokedCallback;
#endregion

    #region Methods
    #region Public
    #region Core

    /// <summary>
    /// a_Infos must be an object array with the bonus at index 0 and an Action&lt;bool&gt; at index
    /// 1. A wrong type at either index leaves that field null. The back-button handler registered
    /// here is removed on the first callback.
    /// </summary>
    protected override void OnShowPopup(object a_Infos)
    {
        object[] infos = (object[])a_Infos;
        m_FairyBonus = infos[0] as BaseFairyBonus;
        m_Callback = infos[1] as System.Action<bool>;

        m_TitleLabel.text   = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_PROMO_TITLE");
		m_MessageLabel.text = MonoSingleton<FairyManager>.Instance.FuglyPromoMessage;
        m_YesLabel.text     = MonoSingleton<LocManager>.Instance.GetString( LocData.SECTION_POPUP, "POPUP_FUGLY_PROMO_BUTTON_YES" );

        m_InvokedCallback = false;

		BackButtonManager.Add(this, () => { return AttemptToClosePopup(); } );
	}

	protected override bool AttemptToClosePopup()
	{
        InvokeCallback(false);
        return true;
	}

    #endregion

    #region InternalActions

    public void OnClickYes()
    {
        InvokeCallback(true);
        TryClosePopup();
    }

    #endregion
    #endregion

    #region Private
    /// <summary>
    /// Only the first call invokes the callback, so the result is whichever choice came first.
    /// </summary>
    private void InvokeCallback(bool aOk)
    {
		BackButtonManager.Remove(this);

        if (!m_InvokedCallback)
        {
            if (m_Callback != null)
            {
                m_Callback.Invoke(aOk);
            }
            m_InvokedCallback = true;
        }
    }
    #endregion
    #endregion

}
