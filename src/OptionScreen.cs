/*
 * Options overlay that pauses the game while enabled. It shows switches bound to player profile
 * settings and routes buttons to achievements, leaderboard, cloud save, language, credits and
 * support. Show refuses to open while DisableOptions reports the game busy. Otherwise it registers
 * the back button and refreshes the flag and switches from the profile. OnEnable and OnDisable
 * pair the pause under the key "OptionScreen", so Hide, by deactivating the object, releases it.
 * m_Processing blocks repeated exit clicks until the screen is disabled, m_CancelRetryAuth
 * silences auth-failure popups once the player has left, and m_SourceScreen decides where Home and
 * Back return to.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using FrimaEngine;

public class OptionScreen : UIScreen
{
	/// <summary>
	/// Sprite names ToggleSwitch puts on every state (normal, hover, pressed) of a switch button.
	/// </summary>
	private const string TOGGLE_ON_ID = "btn_toggle_on_UI";
	private const string TOGGLE_OFF_ID = "btn_toggle_off_UI";

    public FrimaEvent m_OnHomeClick;
	public FrimaEvent m_OnCloseClick;

	/// <summary>
	/// Raised with the OptionButton that opened a sub-screen, or with QUIT whenever Hide runs.
	/// </summary>
	public MobsEvent<OptionButton> m_OnOpenOrCloseAScreen;

	/// <summary>
	/// Set by the Home, Back and Language buttons so further clicks are ignored; cleared only in
	/// OnDisable, once the screen is hidden.
	/// </summary>
	private bool m_Processing = false;

	//Visuals
	public GameObject m_Music;
	public GameObject m_SFX;
	public GameObject m_Quality;
	public GameObject m_Notification;
	public GameObject m_Leaderboard;
	public GameObject m_Achievement;
	public GameObject m_Cloud;
	public GameObject m_Lang;
	public UISprite m_LangFlag;
	public GameObject m_Credits;
	public GameObject m_Support;
	public GameObject m_Home;
	public UILabel m_Version;

	/// <summary>
	/// When true, OnRetryAchievements and OnRetryLeaderboard skip their failure popups; set when
	/// the player leaves through Home, Back or Language, cleared on Show, OnEnable and after each
	/// retry callback.
	/// </summary>
	private bool m_CancelRetryAuth;
	/// <summary>
	/// OnClickHome and OnClickBack branch on this; OnClickBack resets it to GameUI after use.
	/// </summary>
	public EScreen m_SourceScreen;

    //Sounds 
    private readonly string activateSound = ESFXs.SFX_GUI_OptionMenu_Activate.ToString();
    private readonly string deactivateSound = ESFXs.SFX_GUI_OptionMenu_Desactivate.ToString();

    public bool DisableOptions
    {
        // True unless every condition allows options: no open upgrade panel (or no GameManager or
        // upgrade screen), SpawnManager allows options, no prestige running, no dying boss on the
        // game UI (or no game UI), and no transition. During a prestige, for example, the inner
        // conjunction is false, so this returns true and Show returns early.
        get { return !((!MonoSingleton<GameManager>.IsInstantiated || !MonoSingleton<GameManager>.Instance.m_UpgradeScreen || !MonoSingleton<GameManager>.Instance.m_UpgradeScreen.IsPanelOpen) && MonoSingleton<SpawnManager>.Instance.CanShowOptions && !MonoSingleton<PrestigeManager>.Instance.isDoingPrestige && (!MonoSingleton<GameManager>.Instance.m_GameUI || !MonoSingleton<GameManager>.Instance.m_GameUI.m_BossDying) && (!MonoSingleton<GameManager>.IsInstantiated || !MonoSingleton<GameManager>.Instance.m_IsDoingTransition)); }
    }

	public void Show()
	{
		if(DisableOptions)
		{
			return;
		}

		gameObject.SetActive(true);
		m_CancelRetryAuth = false;

        // The back-button handler calls OnClickBack and returns true; Hide removes it again.
        BackButtonManager.Add( this, () =>{ OnClickBack(); return true; } );

        SetLangFlag();
		// ToggleSwitch plays the activate or deactivate sound for each switch, so opening the
		// screen plays one sound for each of the four switches.
		RefreshToggleSwitch();
	}

	public void Hide()
    {
        BackButtonManager.Remove( this );
		gameObject.SetActive(false);

		m_OnOpenOrCloseAScreen.Invoke(OptionButton.QUIT);
	}

	private void OnEnable()
	{
        // If the upgrade panel is open, the screen hides itself before the pause below is taken.
        if (DestroyIfUpgradeScreenOpen())
        {
            return;
        }

        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            // The same key is passed with false in OnDisable, OnClickHome and OnClickBack.
            MonoSingleton<GameManager>.Instance.Paused(true, "OptionScreen");
        }
		m_CancelRetryAuth = false;
	}

	private void OnDisable()
	{
		// Re-arms the guarded buttons for the next time the screen is shown.
		m_Processing = false;
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            MonoSingleton<GameManager>.Instance.Paused(false, "OptionScreen");
        }
	}

    private bool DestroyIfUpgradeScreenOpen()
    {
        if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.m_UpgradeScreen && MonoSingleton<GameManager>.Instance.m_UpgradeScreen.IsPanelOpen)
        {
            Hide();
            return true;
        }
        return false;
    }


	private void RefreshToggleSwitch()
	{
		ToggleSwitch(m_Music, MonoSingleton<PlayerProfile>.Instance.MusicEnabled);
		ToggleSwitch(m_SFX, MonoSingleton<PlayerProfile>.Instance.SFXEnabled);
		ToggleSwitch(m_Notification, MonoSingleton<PlayerProfile>.Instance.EnableNotification);

		// Only HIGH shows the switch on; any other quality shows it off.
		if (MonoSingleton<PlayerProfile>.Instance.Quality == PlayerProfile.MobQuality.HIGH)
		{
			ToggleSwitch(m_Quality, true);
		}
		else
		{
			ToggleSwitch(m_Quality, false);
		}
	}

	private void ToggleSwitch(GameObject aVisual, bool aOn)
	{
		if (aOn)
		{
			aVisual.GetComponent<UISprite>().spriteName = TOGGLE_ON_ID;
			// Every button state gets the same sprite, so hovering or pressing does not show the
			// opposite state.
			aVisual.GetComponent<UIButtonMob>().normalSprite = TOGGLE_ON_ID;
			aVisual.GetComponent<UIButtonMob>().hoverSprite = TOGGLE_ON_ID;
			aVisual.GetComponent<UIButtonMob>().pressedSprite = TOGGLE_ON_ID;
            AudioController.Play(activateSound);
        }
		else
		{
			aVisual.GetComponent<UISprite>().spriteName = TOGGLE_OFF_ID;
			aVisual.GetComponent<UIButtonMob>().normalSprite = TOGGLE_OFF_ID;
			aVisual.GetComponent<UIButtonMob>().hoverSprite = TOGGLE_OFF_ID;
			aVisual.GetComponent<UIButtonMob>().pressedSprite = TOGGLE_OFF_ID;
            AudioController.Play(deactivateSound);
        }
		// MarkAsChanged makes the widget rebuild with the new sprite name.
		aVisual.GetComponent<UISprite>().MarkAsChanged();
	}

	private void SetLangFlag()
	{
        // A language with no entry in CodesAndIcon leaves the flag sprite as it was.
        if (LocData.CodesAndIcon.ContainsKey(MonoSingleton<PlayerProfile>.Instance.Lang)) {
            m_LangFlag.spriteName = LocData.CodesAndIcon [MonoSingleton<PlayerProfile>.Instance.Lang];
            m_LangFlag.MarkAsChanged ();
        }
	}


	#region Events

	#region Buttons
	public void OnClickAchievements()
	{
		if (!m_Processing)
		{
            // While the native API is already waiting on a request, the click is ignored; an
            // unauthenticated player goes through Auth with OnRetryAchievements as the callback.
            if (!MonoSingleton<NativeApiManager>.Instance.IsWaiting)
            {

                if (MonoSingleton<NativeApiManager>.Instance.IsAuthenticated)
                {
                    Social.ShowAchievementsUI();
                }
                else
                {
                    MonoSingleton<NativeApiManager>.Instance.Auth(OnRetryAchievements,false,false);
                }
            }
		}
	}

	public void OnRetryAchievements(bool aWorked)
	{
		if (aWorked)
		{
			Social.ShowAchievementsUI();
		}
		else if (!m_CancelRetryAuth)
		{
            if( !MonoSingleton<ServerManager>.Instance.InternetAvailable )
            {
               MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), null, null);
               
            }
            else
            {
                string achievement = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_ACHIEVEMENT_MENU, "ACHIEVEMENT_MENU_ACHIEVEMENTS_TITLE_ANDROID");
                MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_ACHIEVEMENTS", achievement), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), null, null);
            }
		}
		// Cleared after every callback so the next attempt starts unsilenced.
		m_CancelRetryAuth = false;
	}


	public void OnRestoreClic()
    {
        // Checks pending purchases first, then shows a fixed notice whatever that check does.
        MonoSingleton<IAPManager>.Instance.VerifyPendingPurchase();
        MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup("Oops", "This can only be done on an ios device.", "Ok", null, null);
	}


	public void OnClickHome()
	{
		if (!m_Processing)
		{
			m_Processing = true;

            if (MonoSingleton<GameManager>.IsInstantiated)
            {
                // Unpauses before the screen change below, while this object is still active.
                MonoSingleton<GameManager>.Instance.Paused(false, "OptionScreen");
            }

			// From the main screen it returns there; from anywhere else it opens the level
			// selector with the configured fade delay and tells GameManager the player quit.
			if (m_SourceScreen == EScreen.MainScreen)
			{
				MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
			}
			else
			{
                MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector FadeOut"], false);
                MonoSingleton<GameManager>.Instance.OnQuitButton();
            }

			m_OnOpenOrCloseAScreen.Invoke(OptionButton.HOME);
			Hide();
			//Event don't go here before hide otherwise the pause is set to false even if the screen is still open
			m_OnHomeClick.Invoke();
			// Any auth callback still pending will now skip its failure popup.
			m_CancelRetryAuth = true;
		}
	}

	public void OnClickBack()
	{
		// The profile is saved on every back press, including presses ignored by m_Processing, so
		// toggled settings persist.
		MonoSingleton<SaveManager>.Instance.Save(ApplicationConfig.ManagerId.PlayerProfile.ToString());
		if (!m_Processing)
		{
			m_Processing = true;

            if (MonoSingleton<GameManager>.IsInstantiated)
            {
                MonoSingleton<GameManager>.Instance.Paused(false, "OptionScreen");
            }

			if (m_SourceScreen == EScreen.MainScreen)
			{
				MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
			}
			else if(m_SourceScreen == EScreen.MainSelector)
			{
                // Started on MainManager because this object is deactivated just below, and a
                // coroutine on an inactive object stops running.
                MonoSingleton<MainManager>.Instance.StartCoroutine(ShowMainScreenFromSelector());
			}
			// Reset so later openings default to GameUI unless the opener sets it again.
			m_SourceScreen = EScreen.GameUI;
			Hide();
			m_CancelRetryAuth = true;
		}
	}
    IEnumerator ShowMainScreenFromSelector()
    {
        Coroutine<UIScreen> mainScreenCoroutine = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.MainScreen], null);
                    
        // Waits until the screen manager has finished showing the main screen so Value holds it.
        yield return mainScreenCoroutine.coroutine;
        
        // The main screen becomes an overlay and is handed to the selector, but only if the
        // selector screen exists as a MainLevelSelector.
        mainScreenCoroutine.Value.GetComponent<MainScreen>().SetToBeOverlay(true);

        MainLevelSelector mainLevelScreen = null;
        mainLevelScreen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainSelector]) as MainLevelSelector;
        if (mainLevelScreen != null)
        {
            mainLevelScreen.SetMainScreen(mainScreenCoroutine.Value as MainScreen);
        }
    }
	public void OnClickCloud()
	{
	    m_OnOpenOrCloseAScreen.Invoke(OptionButton.CLOUD);
        MonoSingleton<NativeApiManager>.Instance.ShowCloudSaveDialog();
	}

	public void OnClickLanguage()
	{
		if (!m_Processing)
		{
			// Uses the same one-shot guard as Home and Back; Hide then raises QUIT and OnDisable
			// releases the pause.
			m_Processing = true;
			//When closing, do not enable the pause again or it will conflict with standard pause
			MonoSingleton<ScreenManagerMobs>.Instance.ShowLanguagePopup();
			Hide();
			m_CancelRetryAuth = true;
		}
	}

	private void OnLanguageShown(UIScreen aScreen)
	{
		Hide();
	}

	public void OnClickMusic()
	{
		// Flips the stored setting and redraws the switch from the new value, which also plays its
		// sound.
		MonoSingleton<PlayerProfile>.Instance.MusicEnabled = !MonoSingleton<PlayerProfile>.Instance.MusicEnabled;
		ToggleSwitch(m_Music, MonoSingleton<PlayerProfile>.Instance.MusicEnabled);
	}

	public void OnClickSFX()
	{
		MonoSingleton<PlayerProfile>.Instance.SFXEnabled = !MonoSingleton<PlayerProfile>.Instance.SFXEnabled;
		ToggleSwitch(m_SFX, MonoSingleton<PlayerProfile>.Instance.SFXEnabled);
	}

	public void OnClickQuality()
	{
		// Toggles between HIGH and LOW; any value other than HIGH becomes HIGH.
		if (MonoSingleton<PlayerProfile>.Instance.Quality == PlayerProfile.MobQuality.HIGH)
		{
			MonoSingleton<PlayerProfile>.Instance.Quality = PlayerProfile.MobQuality.LOW;
			ToggleSwitch(m_Quality, false);
		}
		else
		{
			MonoSingleton<PlayerProfile>.Instance.Quality = PlayerProfile.MobQuality.HIGH;
			ToggleSwitch(m_Quality, true);
		}
	}

	public void OnClickNotifications()
	{
		// Marks notifications as allowed before the flip, whichever way the flip goes.
		MonoSingleton<PlayerProfile>.Instance.CanActivateNotifications = true;
		MonoSingleton<PlayerProfile>.Instance.EnableNotification = !MonoSingleton<PlayerProfile>.Instance.EnableNotification;
		ToggleSwitch(m_Notification, MonoSingleton<PlayerProfile>.Instance.EnableNotification);
	}

	public void OnClickLeaderboard()
	{
		if (!m_Processing)
		{
            if (!MonoSingleton<NativeApiManager>.Instance.IsWaiting)
            {

                if (MonoSingleton<NativeApiManager>.Instance.IsAuthenticated)
                {
                    DoShowLeaderboard();
                }
                else
                {
                    MonoSingleton<NativeApiManager>.Instance.Auth(OnRetryLeaderboard,false,false);
                }
            }
		}
	}

	private void DoShowLeaderboard()
	{
		string l_LeaderboardID = "Undefined";
		// Opens the Google Play Games leaderboard whose id is configured as m_TotalPlanetsAndroid.
		l_LeaderboardID = MonoSingleton<NativeApiManager>.Instance.m_LeaderboardConfig.m_TotalPlanetsAndroid;
        GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(l_LeaderboardID);
	}

	public void OnRetryLeaderboard(bool aWorked)
	{
		if (aWorked)
		{
			DoShowLeaderboard();
		}
		else if(!m_CancelRetryAuth)
		{
            // Same failure handling as OnRetryAchievements, with the leaderboard login message.
            if( !MonoSingleton<ServerManager>.Instance.InternetAvailable )
            {
                MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), null, null);
            }
            else
            {
			    MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_LEADERBOARD"), MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), null, null);
            }
		}
		m_CancelRetryAuth = false;
	}

	public void OnClickCredits()
	{
		if(!m_Processing)
		{
			// Credits and game info open without hiding this screen or setting m_Processing, so
			// the options stay usable afterwards.
			m_OnOpenOrCloseAScreen.Invoke(OptionButton.CREDITS);
			MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.CreditsScreen]);
			m_CancelRetryAuth = false;
		}
	}

	public void OnClickGameInfo()
	{
		if (!m_Processing)
		{
			m_OnOpenOrCloseAScreen.Invoke(OptionButton.INFO);
			MonoSingleton<PopupManagerMobs>.Instance.ShowGameInfoPopup();
		}
	}
    
	public void OnClickSupport()
	{
        if (!m_Processing)
        {
            MonoSingleton<PlayerProfile>.Instance.CallSupportPage();
        }
        
    }
	#endregion

	#endregion
}
