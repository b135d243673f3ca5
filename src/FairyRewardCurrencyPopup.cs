/*
 * Reward popup for a fairy bonus. It fills its labels and icon from the BaseFairyBonus passed in
 * and fires a parameterless callback once, whether the player presses yes or closes it.
 */
using System;

using UnityEngine;
using FrimaEngine;

public class FairyRewardCurrencyPopup : MobsPopup
{
    #region Fields
    public UILabel m_TitleLabel;
    public UILabel m_MessageLabel;
    public UILabel m_QuantityLabel;
    public UILabel m_YesLabel;

    public UISprite m_RewardSprite;

    private System.Action m_Callback;
    private BaseFairyBonus m_FairyBonus;
    private bool m_InvokedCallback;
    #endregion
    #region Methods
    #region Public
    #region Core

    /// <summary>
    /// Expects an object array with the bonus at index 0 and an Action at index 1. A null bonus
    /// makes the label and icon lines throw, while a null callback is simply skipped later.
    /// </summary>
    protected override void OnShowPopup(object a_Infos)
    {
        object[] infos = (object[])a_Infos;
        m_FairyBonus = infos[0] as BaseFairyBonus;
        m_Callback = infos[1] as System.Action;

        m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_REWARD_TITLE");
        m_MessageLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_REWARD_DESCRIPTION");
        m_QuantityLabel.text = m_FairyBonus.GetBonusLabel( true );
        m_YesLabel.text = MonoSingleton<LocManager>.Instance.GetString( LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_YES" );

        m_RewardSprite.spriteName = m_FairyBonus.GetIconId();
        m_RewardSprite.SetDirty();

        m_InvokedCallback = false;
    }

    protected override bool AttemptToClosePopup()
    {
        InvokeCallback();

        return true;
    }

    #endregion

    #region InternalActions

    public void OnClickYes()
    {
        InvokeCallback();
        TryClosePopup();
    }

    #endregion
    #endregion
    #region Private

    /// <summary>
    /// The flag makes a yes followed by a close fire the callback only once; it is reset on each
    /// show.
    /// </summary>
    private void InvokeCallback()
    {
        if (!m_InvokedCallback)
        {
            if (m_Callback != null)
            {
                m_Callback.Invoke();
            }
            m_InvokedCallback = true;
        }
    }
    #endregion
    #endregion
}
