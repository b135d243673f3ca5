/*
 * Shows a single quest row in the upgrade screen's scroll list. Show reads the quest from the
 * scroll data, sets the new and complete badges before marking the quest seen, hides both action
 * buttons when the quest template is in an active marketing event, attaches the collect handler
 * and may open a pointing-finger screen on the collect button. RefreshDisplay switches between
 * collect and cancel buttons by whether the objective is reached and fills labels and icons. Hide
 * detaches the collect handler and closes any finger screen this row opened. Cancelling asks for
 * confirmation before QuestManager cancels the quest.
 */
using UnityEngine;
using FrimaEngine;
using com.garrarel.mobs.module.commons.template;

public class UpgradeScreenQuestContent : UpgradeScreenBaseContent {
	public UILabel m_Title;
	public UISprite m_Icon;
	public UIButtonMob m_Button;
	public UILabel m_Progression;
	public UILabel m_Reward;
	public UILabel m_RewardTitleLabel;
	public UIButtonMob m_CancelButton;
	public UISprite m_RewardIcon;
	public UISprite m_BCComplete;
	public UISprite m_BCNew;
	public QuestIconConfig m_QuestIconConfig;

	private Quest m_Quest;

	private UpgradeScreen.QuestScrollData m_ScrollData;

	/// <summary>
	/// True when the quest template is both in a marketing event and active; in that case the icon
	/// is greyed and both buttons are hidden.
	/// </summary>
	private bool m_WillActivate = false;

	/// <summary>
	/// Cached so Hide can remove the same delegate instance that Show added.
	/// </summary>
	private EventDelegate m_EventDelegate = null;

	/// <summary>
	/// True only while a finger screen opened by this row is on screen.
	/// </summary>
	private bool m_IsFingerDisplayed;

	public override void Show (UpgradeScreen.ScrollData aScrollData)
	{
		// Added only when the list is empty, so repeated Shows do not stack cancel handlers.
		if (m_CancelButton.onClick.Count == 0) {
			m_CancelButton.onClick.Add (new EventDelegate (OnCancelClick));
		}

		m_ScrollData = (UpgradeScreen.QuestScrollData)aScrollData;
		m_Quest = m_ScrollData.m_Quest;

		// Badges are read before SeeQuest so "new" reflects the state prior to this display.
		m_BCNew.gameObject.SetActive (!m_Quest.WasSeen () && !m_Quest.ReachedObjective ());
		m_BCComplete.gameObject.SetActive (m_Quest.ReachedObjective ());
		m_Quest.SeeQuest ();

		m_WillActivate = MonoSingleton<MarketingEventManager>.Instance.InEvent (m_Quest.m_Template.Id) && MonoSingleton<AvailabilityManager>.Instance.IsActive (m_Quest.m_Template.Id);
		if (m_WillActivate) {
			SetTints (m_Icon, false);
			m_Button.transform.parent.gameObject.SetActive (false);
			m_CancelButton.transform.parent.gameObject.SetActive (false);
		}

		if (m_EventDelegate == null) {
			m_EventDelegate = new EventDelegate (OnButtonClick);
		}
		// Added on every Show and removed in Hide, which keeps one collect handler per visible
		// row.
		m_Button.onClick.Add (m_EventDelegate);

		base.Show (aScrollData);

		if (m_ScrollData.m_ShowFinger) {
			Transform pointingTarget = m_Button.transform;
			
			// The finger points at the collect button at -135 degrees, placed through the current
			// scroll list's camera.
			FingerScreenInfo screenInfo = new FingerScreenInfo (EFingerType.PointingFinger, GameManager.Instance.m_UpgradeScreen.CurrentScrollList.m_Cam, pointingTarget, -135, false);
			ScreenManager.Layer layer = ScreenManager.Instance.GetLayerByName("MainMenu");
			ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), screenInfo, layer);

			m_IsFingerDisplayed = true;
			// Cleared so the finger appears only on the first Show of this scroll data.
			m_ScrollData.m_ShowFinger = false;
		}
	}

	public override void Hide ()
	{
		m_Button.onClick.Remove (m_EventDelegate);

		if (m_IsFingerDisplayed) {
			ScreenManagerMobs.Instance.HideScreen (ScreenEnumMapper.GetValue (EScreen.FingerScreen));
			m_IsFingerDisplayed = false;
		}

		base.Hide ();
	}

	public override void RefreshDisplay ()
	{
		bool reachedObjective = MonoSingleton<QuestManager>.Instance.ReachedObjective (m_Quest);
		// Exactly one of collect or cancel is visible, chosen by whether the objective is reached.
		m_Button.transform.parent.gameObject.SetActive (reachedObjective);
		m_CancelButton.transform.parent.gameObject.SetActive (!reachedObjective);

		m_Progression.text = m_Quest.GetProgressionString ();
		m_Reward.text = m_Quest.m_Reward.ToString ();
		m_Title.text = m_Quest.GetLocalizedName ();
		m_RewardTitleLabel.text = MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_QUESTS, "QUESTS_REWARD_LABEL");

		m_Icon.spriteName = m_QuestIconConfig.GetQuestSpriteName (m_Quest.m_QuestType, m_Quest.m_QuestRestriction);

		UpdateRewardIcon (m_RewardIcon, m_Quest);

		// Reapplied after the toggle above, which would otherwise show one of the buttons again.
		if (m_WillActivate) {
			SetTints (m_Icon, false);
			m_Button.transform.parent.gameObject.SetActive (false);
			m_CancelButton.transform.parent.gameObject.SetActive (false);
		}

		base.RefreshDisplay ();
	}

	protected override void OnButtonClick ()
	{
		base.OnButtonClick ();

		// Collecting dismisses the tutorial finger if this row showed it.
		if (m_IsFingerDisplayed) {
			ScreenManagerMobs.Instance.HideScreen (ScreenEnumMapper.GetValue (EScreen.FingerScreen));
			m_IsFingerDisplayed = false;
		}

		MonoSingleton<QuestManager>.Instance.CollectQuest (m_Quest, false);
	}

	private void OnCancelClick ()
	{
		MonoSingleton<PopupManagerMobs>.Instance.ShowGenericPopup (
			MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_POPUP, "POPUP_CANCEL_QUEST_TITLE"),
			MonoSingleton<LocManager>.Instance.GetString (LocData.SECTION_POPUP, "POPUP_CANCEL_QUEST_DESCRIPTION"),
			OnConfirm, false, null);
	}

	private void OnConfirm (bool aAccept)
	{
		// Declining the popup leaves the quest unchanged.
		if (aAccept) {
			MonoSingleton<QuestManager>.Instance.CancelQuest (m_Quest);
		}
	}

	/// <summary>
	/// Every reward of the template is visited and each match overwrites the sprite, so the last
	/// matching reward decides the icon; aForceJuice makes every reward pick the soft-currency
	/// icon, and an unmatched id leaves the sprite as it was.
	/// </summary>
	public static void UpdateRewardIcon (UISprite aIcon, Quest aQuest, bool aForceJuice = false)
	{
		aQuest.m_Template.rewards.ForEach ((Reward reward) => {
			if (reward.rewardTemplateId == "559bd49200e29d350000001c" || aForceJuice) {
				aIcon.spriteName = "ico_currencysoft_UI";
			} else if (reward.rewardTemplateId == "559bd45e007247ba0000001a") {
				aIcon.spriteName = "ico_currencyhard_UI";
			} else if (reward.rewardTemplateId == "559d8453001af9800000014d") {
				aIcon.spriteName = "ico_reliccurrency_UI";
			} else if (reward.rewardTemplateId == "56957c52003ac0060000001b") {
				aIcon.spriteName = "ico_stars_on_UI";
			}
			aIcon.MarkAsChanged ();
		});
	}
}
