/*
 * Drives scene loading and the application lifecycle. On first boot it loads the current level's
 * scene, waits for GameManager to finish initializing and shows the main screen; later planet
 * changes do the same behind an inter-planet transition, then enter the planet selector or the
 * game. It also saves on pause and quit, ticks GameManager every frame, passes loading-screen
 * calls to ScreenManagerMobs and unloads unused assets shortly after any screen is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using frima.common.patterns;
using com.garrarel.mobs.module.planet;
using frima.common.patterns;


/// <summary>
/// Handles scene loading, planet changes and the application lifecycle.
/// </summary>
[FrimaManager]
public class MainManager : FrimaEngine.MonoSingleton<MainManager>
{
	//==================================================
	//  MEMBERS
	//==================================================

	/// <summary>
	/// Timer tell how much time has past since the last time the game has been resumed ( this is used for ads ).
	/// </summary>
	private float m_TimeSinceLastPause;

	/// <summary>
	/// Fade transition
	/// </summary>
	private FadeTransition m_FadeScreen;

	/// <summary>
	/// Tell if the game was load explicitly through the loading scene
	/// </summary>
	private bool m_LoadedViaEditor;
	
	/// <summary>
	/// Flag that it's the initial game loading
	/// </summary>
	private bool m_IsFirstGlobalLoading = true;
	/// <summary>
	/// Set in Init, cleared in OnDestroy and exposed through Initialized.
	/// </summary>
	private bool m_Initialized = false;
	
	/// <summary>
	/// Cleared by RestartGame.
	/// </summary>
	public bool m_IsRestoringCloudSave = false;

	//==================================================
	//  EVENTS
	//==================================================
	public delegate void OnManagerReady();
	/// <summary>
	/// Raised once from Init, so handlers added after Init has run are not called.
	/// </summary>
	public event OnManagerReady OnManagerReadyEvent;
	
	//==================================================
	//  PROPERTIES
	//==================================================
	public bool IsShowingLoading { get { return ScreenManagerMobs.Instance.IsLoadingScreenShown(); } }
	public FrimaEngine.FrimaEvent m_OnStartPlanetChange;
	public FrimaEngine.FrimaEvent m_OnTransitionToMegaBossStarted;
	
	//==================================================
	//	PUBLIC MANAGER FUNCTIONS
	//==================================================

	/// <summary>
	/// Init the manager
	/// </summary>
	protected override void Init()
	{
		// The flag is set before the event fires, so handlers that read Initialized see true.
		m_Initialized = true;
		if (null != OnManagerReadyEvent)
		{
			OnManagerReadyEvent();
		}

		// Every destroyed screen triggers DoCleanMemory; the handler is removed again in
		// OnDestroy.
		FrimaEngine.ScreenManager.OnScreenDestroyed += ScreenManager_OnScreenDestroyed;
	}
						
	/// <summary>
	/// Called the the game is hide or put in combackground
	/// </summary> 
	private void OnApplicationPause(bool aPausing)
	{
		// Reset on both pause and resume, so TimeSinceLastPause counts from the latest change of
		// focus.
		m_TimeSinceLastPause = 0.0f;
		if (aPausing)
		{
			// Data is saved only when going to the background; resuming just resets the timer.
			SaveManager.Instance.SaveAll();
		}
	}
	
	void OnDoingNothing()
	{}
	
	/// <summary>
	/// when the game application quit
	/// </summary>
	void OnApplicationQuit()
	{
		// Saving is skipped unless both the SaveManager and ProfileManager instances are present
		// at quit.
		if (SaveManager.Instance != null && FrimaEngine.ProfileManager.Instance != null)
		{
			SaveManager.Instance.SaveAll();
		}
	}
	
	public bool LoadedViaEditor
	{
		get { return m_LoadedViaEditor; }
		set { m_LoadedViaEditor = value; }
	}
					
	public void LoadMainScreen()
	{
		// Goes through the first-loading path of ChangePlanet, so m_OnStartPlanetChange is not
		// invoked.
		m_LoadedViaEditor = false;
		ChangePlanet(true);
	}
  
	/// <summary>
	/// Change the planet to the specific planetID from LevelManager.
	/// </summary>
	/// <returns></returns>
	public Coroutine ChangePlanet(bool aFirstLoading = false)
	{
		// The Coroutine is returned so a caller can yield on it until the load finishes.
		if(aFirstLoading){
			return StartCoroutine(DoLoadScene());
		}
		// Listeners run synchronously before the transition coroutine starts.
		m_OnStartPlanetChange.Invoke();
		return StartCoroutine(DoChangePlanetSequence());
	}

	public IEnumerator LoadEmptyScene()
	{
		// GameManager is cleaned up only if it exists, so this can run when no game scene is
		// loaded.
		if (GameManager.IsInstantiated)
			GameManager.Instance.CleanupBeforeSceneClosure();

		// The MainMenu layer is hidden and awaited before the switch to EmptyScene.
		yield return FrimaEngine.ScreenManager.Instance.HideScreenLayer(FrimaEngine.ScreenManager.Instance.GetLayerByName("MainMenu"));
		yield return FrimaEngine.ScreenManager.Instance.ChangeLevel("EmptyScene");
	}
	
	
	public void RestartGame()
	{
		//collect leftover memory from cheat
		System.GC.Collect();
		System.GC.Collect();
		System.GC.Collect();
		System.GC.Collect();
		System.GC.Collect();
		System.GC.Collect();
		System.GC.Collect();
		System.GC.Collect();
		// Save data is reloaded first, then the download-success popup is shown, memory cleaned
		// and the main scene reloaded through the first-loading path.
		SaveManager.Instance.LoadAll();
		m_IsRestoringCloudSave = false;
		PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_TITLE"),LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_DOWNLOAD_SUCCESSFUL"),LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),null,null);
		DoCleanMemory();
		LoadMainScreen();	
	}

  private IEnumerator DoChangePlanetSequence()
  {
	// The transition is shown before the scene swap, and the world face is set to index 1 with no
	// animation.
	ScreenManagerMobs.Instance.ShowInterPlanetTransition();
		WorldManager.Instance.SetActiveWorldFaceInstant(1);
		// The scene name comes from LevelManager's current level definition, so the new planet
		// must be set there before ChangePlanet is called.
		yield return FrimaEngine.ScreenManager.Instance.ChangeLevelWithoutTransition(LevelManager.Instance.GetCurrentLevelDefinition.m_Scene);
		GameManager.Instance.InitManager();
		// Collection and asset unloading run right after the new scene loads, releasing what the
		// old scene left.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();

		// Polled once per frame; if GameManager never reports Initialized, this coroutine never
		// ends.
		while(!GameManager.Instance.Initialized){yield return null;}
		
		// Weather gets one update with this frame's delta before the transition is removed.
		WeatherManager.Instance.UpdateManager(Time.deltaTime);
		
		yield return new WaitForSeconds(0.5f);
		ScreenManagerMobs.Instance.HideInterPlanetTransitionInstant();
		
		// Either goes to the outer-space selector with the fade delay stored under that key, which
		// must exist in m_FadeDelays, or waits for the switch into the game.
		if(GameManager.Instance.m_UseMainSelector)
		{
			CameraManager.Instance.SetToOuterSpace();
			GameManager.Instance.OnNewSelector(CameraManager.Instance.m_FadeDelays["FaceSelector After Planet Change"]);
		}
		else
		{
			yield return StartCoroutine(GameManager.Instance.SwitchFromOuterSpaceToGame());
		}
		m_LoadedViaEditor = false;
	}

	private IEnumerator DoLoadScene()
	{
		// The first-loading path shows no transition of its own; NormalTransition is hidden only
		// after the main screen is shown and the camera placed.
		yield return FrimaEngine.ScreenManager.Instance.ChangeLevelWithoutTransition(LevelManager.Instance.GetCurrentLevelDefinition.m_Scene);
		GameManager.Instance.InitManager();

		while(!GameManager.Instance.Initialized){yield return null;}
		// Assigning each stored audio setting to itself runs its setter again now that the scene
		// is loaded.
		PlayerProfile.Instance.MusicEnabled = PlayerProfile.Instance.MusicEnabled;
		PlayerProfile.Instance.SFXEnabled = PlayerProfile.Instance.SFXEnabled;
		
		yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
		CameraManager.Instance.SetHomeMenuView();
		yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
		
		// InitialLoading_Completed is reported once per manager lifetime; later reloads through
		// RestartGame do not send it again.
		if (m_IsFirstGlobalLoading) 
		{
			ReportingUtil.SendEvent("InitialLoading_Completed");
			m_IsFirstGlobalLoading = false;
		}

		m_LoadedViaEditor = false;
	}
	
	/// <summary>
	/// Instead of loading a scene, waits for a GameManager to exist, initializes it, waits until it
	/// is ready, then hides NormalTransition.
	/// </summary>
	private IEnumerator DoLoadSceneCheat()
	{
		while(!GameManager.IsInstantiated){yield return null;}

		GameManager.Instance.InitManager();

		while(!GameManager.Instance.Initialized){yield return null;}
		
		yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.NormalTransition]);
	}
	
	public void SetFadeTransition(FadeTransition aFadeScreen)
	{
		m_FadeScreen = aFadeScreen;
	}
	
	/// <summary>
	/// Sets the loading progression. The value goes from 0 to 100.
	/// </summary>
	/// <param name="aPercent">A percent.</param>
	public void SetLoadingProgression(int aPercent)
	{
		// Does nothing until SetFadeTransition has supplied a screen.
		if (m_FadeScreen != null)
		{
			// For example 45 shows "45 %" and sets the bar to 0.45; values outside 0 to 100 are
			// not clamped.
			m_FadeScreen.m_CompletionLabel.text = aPercent + " %";			
			m_FadeScreen.m_ProgressBar.value = aPercent / 100f;
		}
	}
	
	public bool Initialized
	{
		get {return m_Initialized;}
	}

	protected void OnDestroy()
	{
		// Removes the handler from the FrimaEngine.ScreenManager event only while
		// ScreenManagerMobs is still instantiated.
		if (ScreenManagerMobs.IsInstantiated)
		{
			FrimaEngine.ScreenManager.OnScreenDestroyed -= ScreenManager_OnScreenDestroyed;
		}
		m_Initialized = false;
		base.OnDestroy();
	}
	
	public void PrestigeReset()
	{
		
	}

	private void ScreenManager_OnScreenDestroyed(FrimaEngine.RData aRData, FrimaEngine.UIScreen aUiScreen)
	{
		DoCleanMemory();
	}

	public void DoCleanMemory()
	{
		// Stopping the pending run by name first restarts the 0.2 second delay, so a burst of
		// destroyed screens leads to one unload 0.2 seconds after the last of them.
		StopCoroutine("CleanMemory");
		StartCoroutine("CleanMemory");
	}

	private IEnumerator CleanMemory()
	{
		yield return new WaitForSeconds(0.2f);
	    Resources.UnloadUnusedAssets();
		
	}
	/// <summary>
	/// aId is the handle returned by ShowLoading.
	/// </summary>
	public void HideLoading(int aId)
	{
		ScreenManagerMobs.Instance.HideLoadingScreen(aId);
	}

	public void HideAllLoading()
	{
		ScreenManagerMobs.Instance.ForceHideLoadingScreen();
	}
	
	public int ShowLoading()
	{
		return ScreenManagerMobs.Instance.ShowLoadingScreen();
	}

	public float TimeSinceLastPause
	{
		get { return m_TimeSinceLastPause; }
	}
	
	/// <summary>
	/// Update the managers.
	/// </summary>
	private void Update()
	{
		// Grows by frame time until OnApplicationPause resets it.
		m_TimeSinceLastPause += Time.deltaTime;
		if (GameManager.IsInstantiated)
		{
			// GameManager is ticked here with the frame delta once it exists.
			GameManager.Instance.UpdateManager(Time.deltaTime);
		}
	}
}
