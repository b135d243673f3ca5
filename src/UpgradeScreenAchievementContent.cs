/*
 * Fills an upgrade-screen row for one achievement. Show stores the achievement from the scroll
 * data, collects star sprites from m_StarsContainer's children, hooks up the button and calls the
 * base Show, which runs RefreshDisplay. RefreshDisplay sets the texts, the icon, one lit star per
 * completed tier, the progression and the reward. It shows the button's parent only while a reward
 * can be collected. A click collects the reward, refreshes through the base, and switches the
 * upgrade screen's currency to hard currency.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

#region > Upgrade Screen Achievement Content

public class UpgradeScreenAchievementContent : UpgradeScreenBaseContent
{
    private const int TIERS_COUNT = 5;

    #region Members

    #region Serialized

    public UILabel m_Title;
    public UISprite m_Icon;
    public UIButtonMob m_Button;
    public UILabel m_ButtonTitle;

    public UILabel m_Progression;
    public UILabel m_Reward;
    public Transform m_StarsContainer;
    public UILabel m_RewardTitleLabel;

    #endregion

    #region Privates

    UISprite[] m_Stars;
    BaseAchievementData m_AchievementData;

    EventDelegate m_OnButtonClickEventDelegate;

    #endregion

    #endregion

    #region Methods

    public override void Show(UpgradeScreen.ScrollData aScrollData)
    {
        m_AchievementData = ((UpgradeScreen.AchievementScrollData)aScrollData).m_AchievementData;

        // Get all stars
        m_Stars = new UISprite[TIERS_COUNT];
        // Children are taken in hierarchy order into TIERS_COUNT slots. The container may hold at
        // most five children, and RefreshDisplay reads all five slots.
        int index = 0;
        foreach (Transform child in m_StarsContainer)
        {
            m_Stars[index] = child.GetComponent<UISprite>();
            index++;
        }

        // Register button event
        if (m_OnButtonClickEventDelegate == null)
        {
            m_OnButtonClickEventDelegate = new EventDelegate(OnButtonClick);
        }
        m_Button.onClick.Add(m_OnButtonClickEventDelegate);

        base.Show(aScrollData);
    }

    public override void Hide()
    {
        m_Button.onClick.Remove(m_OnButtonClickEventDelegate);
        base.Hide();
    }

    public override void RefreshDisplay()
    {
        // Texts
        m_Title.text = MonoSingleton<LocManager>.Instance.GetString(m_AchievementData.m_DisplayNameLocSection.ToString(), m_AchievementData.m_DisplayNameLocId);
        m_ButtonTitle.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_ACHIEVEMENT_MENU, "ACHIEVEMENT_MENU_GET_IT_BUTTON");

        // Icon
        m_Icon.spriteName = m_AchievementData.m_UIIconName;
        m_Icon.MarkAsChanged();

        // Progression
        for (int i = 0; i < TIERS_COUNT; i++)
        {
            // Star i is lit when the current tier exceeds i. Tier 2 lights stars 0 and 1 and
            // leaves stars 2 to 4 off.
            var isOn = m_AchievementData.CurrentTier > i;
            m_Stars[i].spriteName = isOn ? "ico_stars_on_UI" : "ico_stars_off_UI";
            m_Stars[i].MarkAsChanged();
        }

        m_Progression.text = m_AchievementData.GetProgressionString();

        // Reward
        m_RewardTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_QUESTS, "QUESTS_REWARD_LABEL");

        var hasReward = m_AchievementData.HasRewardToCollect();
        m_Button.transform.parent.gameObject.SetActive(hasReward);

        m_Reward.text = m_AchievementData.GetRewardToCollect().ToString();

        base.RefreshDisplay();
    }

    protected override void OnButtonClick()
    {
        m_AchievementData.Collect();
        base.OnButtonClick();

        MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetCurrency(ECurrencyUI.HARD_CURRENCY);
    }

    #endregion
}

#endregion
