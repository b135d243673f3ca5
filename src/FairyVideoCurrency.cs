/*
 * Shows a yes/no offer for a fairy bonus and reports the player's answer through a bool callback.
 * The wording depends on whether the bonus is hard currency or juice. OnShowPopup reads the bonus
 * and callback from the info array, then fills every label and the reward icon. Yes, No and any
 * other close route, such as the back button through AttemptToClosePopup, all pass through guarded
 * invoke methods, so the callback fires at most once per showing.
 */
using System;
using FrimaEngine;

public class FairyVideoCurrency : MobsPopup
{
    public UILabel m_TitleLabel;

    public UILabel m_MessageLabel;

    public UILabel m_QuantityLabel;

    public UILabel m_YesLabel;

    public UILabel m_NoLabel;

    public UISprite m_RewardSprite;

    /// <summary>
    /// Receives true for Yes, and false for No or any other close.
    /// </summary>
    private Action<bool> m_Callback;

    private BaseFairyBonus m_FairyBonus;

    /// <summary>
    /// Reset on each show; once set, later clicks and close attempts no longer call back.
    /// </summary>
    private bool m_CallbackInvoked;

    protected override void OnShowPopup(object a_Infos)
    {
        // Expects the bonus at index 0 and the callback at index 1. The bonus must be non-null
        // because it is used right away; a missing callback is tolerated.
        object[] array = (object[])a_Infos;
        m_FairyBonus = (array[0] as BaseFairyBonus);
        m_Callback = (array[1] as Action<bool>);
        m_CallbackInvoked = false;

        if (m_FairyBonus.IsHardCurrency())
        {
            m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_HARD_CURRENCY_TITLE");
            m_MessageLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_HARD_CURRENCY_DESCRIPTION", MonoSingleton<PlayerProfile>.Instance.PlayerName);
        }
        else
        {
            m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_JUICE_TITLE");
            m_MessageLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_JUICE_DESCRIPTION", MonoSingleton<PlayerProfile>.Instance.PlayerName);
        }

        m_QuantityLabel.text = m_FairyBonus.GetBonusLabel(true);
        m_YesLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_YES");
        m_NoLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_NO");
        m_RewardSprite.spriteName = m_FairyBonus.GetIconId();
        m_RewardSprite.SetDirty();
    }

    protected override bool AttemptToClosePopup()
    {
        // Closing by any route other than Yes counts as a refusal; if Yes already answered, the
        // guard makes this a no-op.
        InvokeNo();

        return true;
    }

    public void OnClickYes()
    {
        // Answer before closing, because TryClosePopup calls AttemptToClosePopup, which would
        // otherwise report false first.
        InvokeYes();
        TryClosePopup();
    }

    private void InvokeYes()
    {
        if (!m_CallbackInvoked)
        {
            if (m_Callback != null)
            {
                m_Callback(true);
            }

            m_CallbackInvoked = true;
        }
    }

    public void OnClickNo()
    {
        InvokeNo();
        TryClosePopup();
    }

    private void InvokeNo()
    {
        if (!m_CallbackInvoked)
        {
            if (m_Callback != null)
            {
                m_Callback(false);
            }

            m_CallbackInvoked = true;
        }
    }
}
