using FrimaEngine;
using UnityEngine;

using System;

/// <summary>
/// Queues popup requests and shows them one at a time. A request loads only when nothing is
/// loading, and either no popup is visible or every visible popup allows others on top.
/// </summary>
public class PopupManagerMobs : MonoSingleton<PopupManagerMobs>
{
	//Layers
	public ScreenManager.Layer m_ExtentionLayer;
	
	//RData
	public RData m_GenericYesNoPopup;
	public RData m_NotEnoughHCPopup;
	public RData m_GenericOkPopup;
	public RData m_RewardPopup;
	public RData m_YesNoPopup;
	public RData m_NewsPopup;
    
    private CloudSavePopup m_CloudSavePopup;
	private GameInfoPopup m_GameInfoPopup;
	
	//Current Popup
	protected System.Collections.Generic.List<MobsPopup> m_CurrentPopups = new System.Collections.Generic.List<MobsPopup>();
	private System.Collections.Generic.List<PopupToShow> m_PopupsToShow = new System.Collections.Generic.List<PopupToShow>();
	private PopupToShow m_PopupInLoading;

	protected override void Init()
	{
		PreloadPopups();
	}
	
	/// <summary>
	/// Both popups are created once on the extension layer, hidden, and reused by
	/// ShowMainCloudPopup and ShowGameInfoPopup. Until these ShowScreen callbacks run, the two
	/// fields stay null.
	/// </summary>
	private void PreloadPopups()
	{
		ScreenManager.Instance.ShowScreen(EPopupEnumMapper.GetValue(EPopup.CloudSave), delegate(UIScreen x)
		                                  {
			m_CloudSavePopup = x.GetComponent<CloudSavePopup>();
			m_CloudSavePopup.gameObject.SetActive(false);
		}, m_ExtentionLayer);
		
		ScreenManager.Instance.ShowScreen(EPopupEnumMapper.GetValue(EPopup.GameInfo), delegate(UIScreen x)
		{
			m_GameInfoPopup = x.GetComponent<GameInfoPopup>();
			m_GameInfoPopup.gameObject.SetActive(false);
		}, m_ExtentionLayer);
	}

	protected void OnDestroy()
	{
		// Closing popups is skipped once the ScreenManagerMobs singleton no longer exists.
		if(MonoSingleton<ScreenManagerMobs>.IsInstantiated == true)
		{
			HideAllPopups();
		}
		
		base.OnDestroy ();
	}

	public void ShowMainCloudPopup()
	{
		ActivatedPopup createdPopup = new ActivatedPopup();
		createdPopup.m_Screen = m_CloudSavePopup;
		AddToShow(createdPopup);
	}
	
	public void ShowGameInfoPopup()
	{
		ActivatedPopup createdPopup = new ActivatedPopup();
		createdPopup.m_Screen = m_GameInfoPopup;
		AddToShow(createdPopup);
	}
	
	public void ShowFairyVideoCurrencyPopup(Action<bool> aAnswerCallback, BaseFairyBonus aFairyBonus, Action aPopupReadyCallback = null)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.FairyVideoCurrency];
		// The popup receives the bonus first and the answer callback second. The other fairy
		// popups below use the same layout.
		object[] initObjects = new object[] {aFairyBonus, aAnswerCallback};

		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		// Wraps the optional parameterless callback, which may be null, so the queue gets the
		// Action<UIScreen> it invokes once the popup is ready.
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}
	
	public void ShowFairyVideoPowerupPopup(Action<bool> aAnswerCallback, BaseFairyBonus aFairyBonus, Action aPopupReadyCallback = null)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.FairyVideoPowerUp];
		object[] initObjects = new object[] {aFairyBonus, aAnswerCallback};

		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}
	
	public void ShowFairyRewardCurrencyPopup(Action aAnswerCallback, BaseFairyBonus aFairyBonus, Action aPopupReadyCallback = null)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.FairyRewardCurrency];
		object[] initObjects = new object[] {aFairyBonus, aAnswerCallback};

		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}
	
	public void ShowFairyRewardPowerupPopup(Action aAnswerCallback, BaseFairyBonus aFairyBonus, Action aPopupReadyCallback = null)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.FairyRewardPowerUp];
		object[] initObjects = new object[] {aFairyBonus, aAnswerCallback};

		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}

	public void ShowFairyPromoPopup(Action aAnswerCallback, BaseFairyBonus aFairyBonus, Action aPopupReadyCallback)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.FairyPromo];
		object[] initObjects = new object[] {aFairyBonus, aAnswerCallback};

		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}

	public void ShowGenericPopup(string aTitle, string aMessage, Action<bool> aAnswerCallback, bool aIsAdds, Action aPopupReadyCallback)
	{	
		// aIsAdds travels as the fourth init object, after the callback.
		object[] initObjects = new object[] {aTitle, aMessage, aAnswerCallback, aIsAdds};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = m_GenericYesNoPopup;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}
	
	public void ShowGenericOkPopup(string aTitle, string aMessage, string aButtonText, Action aAnswerCallback = null, Action<GenericOkPopup> aPopupReadyCallback = null)
	{	
		object[] initObjects = new object[] {aTitle, aMessage, aButtonText, aAnswerCallback};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = m_GenericOkPopup;
		// The screen is cast with "as", so a screen that is not a GenericOkPopup reaches the
		// caller's callback as null.
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {GenericOkPopup pop = x as GenericOkPopup; FunctionUtil.SafeInvoke(aPopupReadyCallback, pop);};
		AddToShow(createdPopup);
	}

	public void ShowPromptToRateChoicePopup(PromptProcess aPromptProcess)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.PromptToRateChoice];
		object[] initObjects = new object[] {aPromptProcess};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		AddToShow(createdPopup);
	}

	public void ShowPromptToRateThanksPopup(PromptProcess aProcess)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.PromptToRateThanks];
		object[] initObjects = new object[] {aProcess};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		AddToShow(createdPopup);
	}

	public void ShowPromptToRateCommentPopup(PromptProcess aProcess)
	{
		RData popupRData = EPopupEnumMapper.Value[EPopup.PromptToRateComment];
		object[] initObjects = new object[] {aProcess};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = popupRData;
		AddToShow(createdPopup);
	}
	
	public void ShowRewardPopup(string aTitle, string aMessage, string aReward, string aButtonText, Action aAnswerCallback, Action aPopupReadyCallback)
	{	
		object[] initObjects = new object[] {aTitle, aMessage, aReward, aButtonText, aAnswerCallback};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = m_RewardPopup;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}

	public void ShowYesNoPopup(string aTitle, string aMessage, string aSubMessage, string aYes, string aNo, Action aYesCallback, Action aNoCallback = null, Action aPopupReadyCallback = null, bool aIsHard = false)
	{
		// The flag aIsHard is always the eighth and last init object.
		object[] initObjects = new object[] {aTitle, aMessage, aSubMessage, aYes, aNo, aYesCallback, aNoCallback, aIsHard};
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = m_YesNoPopup;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}

	public void ShowNewsPopup(string aTitle, string aSubTitle, string aDesc, TimeSpan aTimer, int aQty, Action<bool> aGoCallback, Quest aQuest = null)
	{	
		object[] initObjects = new object[] {aTitle, aSubTitle, aDesc, aTimer, aQty, aGoCallback, aQuest};
		
		// Only news popups set a target layer, the one named "OkMessage". The other requests leave
		// m_TargetLayer unset.
		ScreenManager.Layer okLayer = ScreenManager.Instance.GetLayerByName("OkMessage");

		RData choosenPopup = EPopupEnumMapper.Value[EPopup.NewsGeneric];

		// Only the Christmas theme swaps the popup. Every other theme, and any unlisted value,
		// keeps NewsGeneric.
		switch(MonoSingleton<MarketingEventManager>.Instance.ActiveTheme)
		{
		//default theme popup is already set
		case EGameTheme.DEFAULT:
			break;
		case EGameTheme.CHRISTMAS:
			choosenPopup = EPopupEnumMapper.GetValue(EPopup.ChristmasNewsPopup);
			break;
		case EGameTheme.SUMMER:
			break;
		case EGameTheme.VALENTIN:
			break;
		case EGameTheme.AUTUMN:
			break;
		default:
			break;
		}
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_TargetLayer = okLayer;
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = choosenPopup;
		AddToShow(createdPopup);
	}

	public void ShowNotEnoughHCPopup(string aTitle, string aMessage, string aSubMessage, string aYes, string aNo, Action aYesCallback, Action aNoCallback, Action aPopupReadyCallback = null)
	{
		// Same argument layout as ShowYesNoPopup, with the trailing flag fixed to true.
		object[] initObjects = new object[] {aTitle, aMessage, aSubMessage, aYes, aNo, aYesCallback, aNoCallback, true};

		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = m_NotEnoughHCPopup;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}
	
	public void ShowPelrotixMessagePopup(Pelrotix.Messaging.PelrotixMessage aPelrotixMessage, Action aCloseCallback)
	{
		object[] initObjects = new object[] {aPelrotixMessage, aCloseCallback};
		RData choosenPopup = EPopupEnumMapper.Value[EPopup.PelrotixMessagePopup];
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = choosenPopup;
		AddToShow(createdPopup);
	}

	public void ShowGenericTwoChoicePopup(string aTitle, string aMessage, string aSubMessage, string aYes, string aNo, Action aYesCallback, Action aNoCallback, Action aPopupReadyCallback)
	{
		object[] initObjects = new object[] {aTitle, aMessage, aYes, aNo, aYesCallback, aNoCallback};

		RData choosenPopup = EPopupEnumMapper.Value[EPopup.GenericTwoChoice];
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = choosenPopup;
		createdPopup.m_PopupReadyCallback = delegate(UIScreen x) {FunctionUtil.SafeInvoke(aPopupReadyCallback);};
		AddToShow(createdPopup);
	}
	
	public void ShowIdleJuicePopup(string aTitle, string aMessage, string aSubMessage, string aYes, string aNo, Action aYesCallback, Action aNoCallback)
	{
		object[] initObjects = new object[] {aTitle, aMessage, aSubMessage, aYes, aNo, aYesCallback, aNoCallback};
		
		RData choosenPopup = EPopupEnumMapper.Value[EPopup.IdleJuice];
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = choosenPopup;
		AddToShow(createdPopup);
	}

	public void ShowPrestigeConfirmPopup(string aProgression, string aPrestige, Action aYesCallback, Action aNoCallback)
	{	
		object[] initObjects = new object[] {aProgression, aPrestige, aYesCallback, aNoCallback};
		
		RData choosenPopup = EPopupEnumMapper.Value[EPopup.PrestigeConfirm];
		
		CreatedPopup createdPopup = new CreatedPopup();
		createdPopup.m_InitObjects = initObjects;
		createdPopup.m_RData = choosenPopup;
		AddToShow(createdPopup);
	}	
	
	public void ShowFaceSelector(FaceSelectorInfos aInfos, Action<UIScreen> aCallback)
	{
		RData choosenPopup = EPopupEnumMapper.Value[EPopup.FaceSelector];

		CreatedPopup createdPopup = new CreatedPopup();
		// Here m_InitObjects holds the FaceSelectorInfos object itself, not an object array.
		createdPopup.m_InitObjects = aInfos;
		createdPopup.m_RData = choosenPopup;
		
		createdPopup.m_PopupReadyCallback = delegate(UIScreen scr) { 
			GameManager.Instance.Paused(false, "FaceSel");
			if(aCallback != null)
				 aCallback(scr);
		};
		
		// The game is paused under the "FaceSel" key before queueing. It is unpaused with the same
		// key only when the popup is ready, so it stays paused while earlier queued popups are
		// still ahead.
		GameManager.Instance.Paused(true, "FaceSel");
		AddToShow(createdPopup);		
	}

	private void AddToShow(PopupToShow createdPopup)
	{
		m_PopupsToShow.Add(createdPopup);

		// Running LateUpdate at once lets a request start loading in the same frame when the queue
		// is free. Otherwise the next per-frame LateUpdate picks it up.
		LateUpdate();
	}
	
	public void HideAllPopups()
	{
		// Null entries are skipped. The list is emptied afterwards whatever each TryClosePopup
		// did.
		for(int i = 0; i < m_CurrentPopups.Count; i++)
		{
			MobsPopup popup = m_CurrentPopups[i];
			
			if(popup != null)
			{
				popup.TryClosePopup();
			}
		}

		m_CurrentPopups.Clear();
	}

	public int CurrentPopupCount
	{
		get {
			return m_CurrentPopups.Count;
		}		
	} 


	/// <summary>
	/// Returns the first current popup of type T, or null when none matches.
	/// </summary>
	public UIScreen GetPopup<T>() where T : MobsPopup
	{
		foreach(MobsPopup popup in m_CurrentPopups)
		{
			MobsPopup typedPopup = popup as T;
			if(typedPopup != null)
				return typedPopup;
		}
		
		return null;
	}

	private void LateUpdate()
	{
		// Walks backwards so RemoveAt does not shift entries not yet visited. Destroyed or
		// deactivated popups are dropped here, even if their hidden event never fired.
		for(int index = m_CurrentPopups.Count - 1; index >= 0; index--)
		{
			MobsPopup popup = m_CurrentPopups[index];
			if(popup == null || popup.gameObject.activeInHierarchy == false)
			{
				m_CurrentPopups.RemoveAt(index);
			}
		}

		bool shouldLoadNextPopup = m_PopupsToShow.Count > 0;
		// arePopupsLoading is true only when no popup is currently loading.
		bool arePopupsLoading = m_PopupInLoading == null;
		
		bool noPopupAreVisible = m_CurrentPopups.Count <= 0;

		// A single visible popup with m_AllowMultiPopup false blocks the queue. With no visible
		// popups this stays true.
		bool stillHaveToLoadPopup = true;
		for(int i = 0; i < m_CurrentPopups.Count; i++)
		{
			if(m_CurrentPopups[i].m_AllowMultiPopup == false)
			{
				stillHaveToLoadPopup = false;
			}
		}

		if(shouldLoadNextPopup && arePopupsLoading)
		{
			if(noPopupAreVisible || stillHaveToLoadPopup)
			{
				// First in, first out: the oldest request loads first.
				PopupToShow popupToShow = m_PopupsToShow[0];
				m_PopupsToShow.RemoveAt(0);
				
				// Set before loading starts. The completion callback clears it, so a callback that
				// runs synchronously is not overwritten and the queue does not stall.
				m_PopupInLoading = popupToShow;
				LoadNextPopup(popupToShow);				
			}
		}
	}
	
	private void LoadNextPopup(PopupToShow popupToShow)
	{
		popupToShow.CreatePopup(popupToShow.m_TargetLayer, delegate(MobsPopup mobsPopup) {
			// The popup is tracked and its hidden event hooked before the ready callback runs.
			// m_PopupInLoading is cleared last, so requests queued from inside the ready callback
			// wait for a later LateUpdate.
			BackButtonManager.RemoveBackButtonBlocker(this);
																		m_CurrentPopups.Add(mobsPopup);
																		mobsPopup.m_PopupHidden += new Action<MobsPopup>(OnPopupHidden);
																		FunctionUtil.SafeInvoke(popupToShow.m_PopupReadyCallback, mobsPopup);	
																		
																		m_PopupInLoading = null;
																		});		
	}
	
	/// <summary>
	/// Unsubscribing matters because each load adds a new subscription. A popup shown again would
	/// otherwise be removed twice per hide.
	/// </summary>
	private void OnPopupHidden(MobsPopup aPopup)
	{
		m_CurrentPopups.Remove(aPopup);
		aPopup.m_PopupHidden -= new Action<MobsPopup>(OnPopupHidden);
	}
}
