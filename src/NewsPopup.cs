/*
 * News popup showing a title, subtitle, description, optional reward amount and quest icon, with
 * Go and Cancel reporting true or false to the caller. If some labels are not yet assigned when
 * shown, OnShowPopup falls back to a coroutine that polls for them before drawing, and gives up by
 * cancelling. During the Christmas event it starts snow and a themed sound on display, and stops
 * them on close. The back button is rebound to Cancel so it reports false before closing.
 */
using System;
using System.Collections;
using com.garrarel.mobs.module.commons.template;
using FrimaEngine;
using UnityEngine;

public class NewsPopup : MobsPopup
{
    public UILabel m_TitleLabel;

    public UILabel m_SubtitleLabel;

    public UILabel m_DescriptionLabel;

    public UILabel m_TimerLabel;

    public UILabel m_QuantityLabel;

    public UISprite m_RewardSprite;

    public UIWidget m_TimerContainer;

    public UIWidget m_RewardContainer;

    public UISprite m_RewardIcon;

    private int m_Quantity;

    private Action<bool> m_CallbackGo;

    private Quest m_Quest;

    private string m_Title = string.Empty;

    private string m_Subtitle = string.Empty;

    private string m_Description = string.Empty;

    protected override void OnShowPopup(object a_Infos)
    {
        // Indices 0 to 2 are strings, index 4 a boxed int, index 5 the callback, and the optional
        // index 6 a Quest.
        var args = (object[])a_Infos;
        m_Title = (string)args[0];
        m_Subtitle = (string)args[1];
        m_Description = (string)args[2];
        m_Quantity = (int)args[4];
        m_CallbackGo = (Action<bool>)args[5];
        // Shorter arrays leave the quest icon and the reward sprite unchanged.
        m_Quest = args.Length > 6 ? (Quest)args[6] : null;

        if (AnythingNull())
        {
            // Five retries, each after a 0.1 s wait, give six checks in about 0.6 s before the
            // popup gives up.
            StartCoroutine(RetryPopupDisplay(5));
        }
        else
        {
            RefreshDisplay();
        }

        // Replaces the TryClosePopup handler that ShowPopup registered with one that goes through
        // OnClickCancel, so the back button reports false before closing.
        BackButtonManager.Remove(this);
        BackButtonManager.Add(this, () => { OnClickCancel(); return true; });
    }

    private bool AnythingNull()
    {
        return (m_TitleLabel == null || m_SubtitleLabel == null || m_DescriptionLabel == null || m_TimerLabel == null
                || m_QuantityLabel == null || m_TimerContainer == null);
    }

    /// <summary>
    /// Each attempt waits 0.1 s and rechecks the labels. It then draws the popup, schedules the
    /// next attempt with one fewer retry, or cancels once the count has reached 0.
    /// </summary>
    private IEnumerator RetryPopupDisplay(int aRetryCount)
    {
        yield return new WaitForSeconds(0.1f);
        if (AnythingNull())
        {
            if (aRetryCount > 0)
            {
                StartCoroutine(RetryPopupDisplay(aRetryCount - 1));
            }
            else
            {
                FailedToDisplay();
            }
        }
        else
        {
            RefreshDisplay();
        }
    }

    /// <summary>
    /// Treated as a cancel, so the caller gets false and the popup closes.
    /// </summary>
    private void FailedToDisplay()
    {
        OnClickCancel();
    }

    private void RefreshDisplay()
    {
        m_TitleLabel.text = m_Title;
        m_SubtitleLabel.text = m_Subtitle;
        m_DescriptionLabel.text = m_Description;
        m_TimerLabel.text = string.Empty;
        m_QuantityLabel.text = m_Quantity.ToString();

        // The timer row is collapsed: made transparent and scaled to zero height.
        m_TimerContainer.alpha = 0;
        m_TimerContainer.transform.localScale = new Vector3(1, 0, 1);

        // A zero or negative quantity collapses the reward row the same way; any positive amount
        // shows it at full size.
        if (m_Quantity <= 0)
        {
            m_RewardContainer.alpha = 0;
            m_RewardContainer.transform.localScale = new Vector3(1, 0, 1);
        }
        else
        {
            m_RewardContainer.alpha = 1;
            m_RewardContainer.transform.localScale = new Vector3(1, 1, 1);
        }
        SetRewardIcon(m_Quest);

        if (MonoSingleton<MarketingEventManager>.Instance.IsChristmas)
        {
            MonoSingleton<SnowCamera>.Instance.PlaySnow(this);
            AudioController.Play(ESFXs.SFX_GUI_Feedback_PopupIn_XMAS.ToString());
        }
    }


    /// <summary>
    /// A null quest leaves both sprites as they were.
    /// </summary>
    private void SetRewardIcon(Quest aQuest)
    {
        if (aQuest != null)
        {
            // Each reward matching one of three fixed template ids sets the shared sprite, so when
            // several rewards match, the last one wins. Unmatched ids leave the sprite unchanged.
            aQuest.m_Template.rewards.ForEach(reward =>
            {
                if (reward.rewardTemplateId == "559bd49200e29d350000001c")
                {
                    m_RewardSprite.spriteName = "ico_currencysoft_UI";
                }
                else if (reward.rewardTemplateId == "559bd45e007247ba0000001a")
                {
                    m_RewardSprite.spriteName = "ico_currencyhard_UI";
                }
                else if (reward.rewardTemplateId == "559d8453001af9800000014d")
                {
                    m_RewardSprite.spriteName = "ico_reliccurrency_UI";
                }
                else
                {
                    //Unknow reward type
                }

                m_RewardSprite.MarkAsChanged();
            }
            );
            // The quest's own icon goes on m_RewardIcon, separate from the currency sprite.
            m_RewardIcon.spriteName = aQuest.IconName;
            m_RewardIcon.MarkAsChanged();
        }
    }

    protected override bool AttemptToClosePopup()
    {
        // The snow stops and the closing sound plays only while the event is active, as in
        // RefreshDisplay.
        if (MonoSingleton<MarketingEventManager>.Instance.IsChristmas)
        {
            MonoSingleton<SnowCamera>.Instance.StopSnow(this);
            AudioController.Play(ESFXs.SFX_GUI_Feedback_PopupOut_XMAS.ToString());
        }

        return true;
    }

    public void OnClickGo()
    {
        // The callback from index 5 must be set; both buttons call it before closing.
        m_CallbackGo(true);
        TryClosePopup();
    }

    public void OnClickCancel()
    {
        m_CallbackGo(false);
        TryClosePopup();
    }
}
