/*
 * Runs the same offer flow as the currency version, but for a power-up bonus with fixed wording.
 * The bonus and bool callback come from the info array, and the labels and icon are filled from
 * the bonus. Every exit goes through InvokeCallback, so the callback fires at most once per
 * showing.
 */
using System;
using FrimaEngine;

public class FairyVideoPowerup : MobsPopup
{
    public UILabel m_TitleLabel;

    public UILabel m_MessageLabel;

    public UILabel m_QuantityLabel;

    public UILabel m_YesLabel;

    public UILabel m_NoLabel;

    public UISprite m_RewardSprite;

    private BaseFairyBonus m_FairyBonus;

    private Action<bool> m_Callback;

    private bool m_CalledBack;

    public override void InitInfos(object a_Infos)
    {
        base.InitInfos(a_Infos);
    }

    protected override void OnShowPopup(object a_Infos)
    {
        // Cleared first so that a popup reused for a new showing can call back again.
        m_CalledBack = false;
        object[] array = (object[])a_Infos;
        m_FairyBonus = (array[0] as BaseFairyBonus);
        m_Callback = (array[1] as Action<bool>);

        m_TitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_TITLE");
        m_MessageLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_DESCRIPTION", MonoSingleton<PlayerProfile>.Instance.PlayerName);

        m_QuantityLabel.text = m_FairyBonus.GetBonusLabel(true);
        m_YesLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_YES");
        m_NoLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_POWERUP_BUTTON_NO");

        m_RewardSprite.spriteName = m_FairyBonus.GetIconId();
        m_RewardSprite.SetDirty();
    }

    protected override bool AttemptToClosePopup()
    {
        // The back button and other closes report a refusal; this is ignored if an answer was
        // already sent.
        InvokeCallback(false);

        return true;
    }

    public void OnClickYes()
    {
        // Must come before TryClosePopup, whose AttemptToClosePopup would otherwise send false
        // first.
        InvokeCallback(true);
        TryClosePopup();
    }

    public void OnClickNo()
    {
        InvokeCallback(false);
        TryClosePopup();
    }

    /// <summary>
    /// m_CalledBack is set even when no callback was supplied, so later calls stay silent.
    /// </summary>
    private void InvokeCallback(bool aAccepted)
    {
        if (!m_CalledBack)
        {
            if (m_Callback != null)
            {
                m_Callback(aAccepted);
            }

            m_CalledBack = true;
        }
    }
}
