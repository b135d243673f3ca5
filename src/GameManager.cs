/*
 * Sets up and runs the game scene around a central state machine and a group of singleton
 * managers. StartManagers brings the managers up one at a time, waiting for each to report
 * Initialized and advancing the loading bar from 60 to 100, then builds the state machine and sets
 * m_Initialized so UpdateManager starts ticking. The Switch coroutines move between space views
 * and in-game play. They share m_IsDoingTransition, m_IsOnPlanet and m_HasStartedLeaving with the
 * face-selector handlers. Pausing is counted by named sources. Blur on the game camera and on the
 * GameUI screen camera is driven by BlurIn and BlurOut.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FrimaEngine;
using DG.Tweening;
using UnityStandardAssets.ImageEffects;

[FrimaManager]
public class GameManager : MonoSingleton<GameManager>, IManager
{
    #region Member Variables
    /// <summary>
    /// These are the states registered on m_MobGameSM. Their implicit int values are DOING_NOTHING
    /// 0, CAMERA_HOVER 1, STARTING_FACE 2 and ROTATING 3, which is what GetMobGameState returns.
    /// </summary>
    public enum MobGameState : int
    {
        DOING_NOTHING,
        CAMERA_HOVER,
        STARTING_FACE,
        ROTATING
    };
    /// <summary>
    /// Alias for the hover state value (1), for callers that compare the int from GetMobGameState
    /// against a menu constant.
    /// </summary>
    public static class MOBGAMESTATE
    {
        public const int MAIN_MENU = (int)MobGameState.CAMERA_HOVER;
    }
    /// <summary>
    /// Alias for the face-play state value (2), for callers that compare GetMobGameState against an
    /// in-game constant.
    /// </summary>
    public static class GameState
    {
        public const int INGAME = (int)MobGameState.STARTING_FACE;
    }

    /// <summary>
    /// Recomputed by Paused from the pause-source count. While it is true, UpdateManager ticks
    /// nothing. OnQuitButton and OnNewSelector clear it directly without emptying m_PauseSources,
    /// so the next Paused call can set it again.
    /// </summary>
    public bool m_IsGamePaused;
    /// <summary>
    /// While true, SetSkyEffect ignores requests to hide the sky. PrestigeReset clears it.
    /// </summary>
    public bool m_IsMegaBoss;
    public bool m_DrawDebug = true;
    /// <summary>
    /// When false, SwitchFromGameToSpace adds the "GameManager-SpaceSwitch" pause source.
    /// SwitchFromSpaceToGame removes that source again.
    /// </summary>
    public bool m_UseMainSelector = true;
    
	/// <summary>
	/// Set by CleanupBeforeSceneClosure and cleared only by SwitchFromSpaceToGame. Read through
	/// IsClosingScene.
	/// </summary>
	private bool m_IsClosingScene;

    /// <summary>
    /// Raised on every Paused and UnPauseAll call with the resulting paused flag, even when the
    /// flag did not change.
    /// </summary>
    public MobsEvent<bool> OnGamePausedEvent;

    /// <summary>
    /// Raised with the raw Unity focus value before the focus pause source is applied.
    /// </summary>
    public MobsEvent<bool> mOnApplicationFocus;

    public MobsEvent<ECurveId> m_OnFirstUnlockPowerUp;

    /// <summary>
    /// Raised for both a mega boss win and a loss, unless a prestige is in progress.
    /// </summary>
    public MobsEvent<bool> m_OnMegaBossEndedEvent;
    
    /// <summary>
    /// Raised only when the boss was killed and no prestige is in progress.
    /// </summary>
    public MobsEvent<bool> m_OnBossEndedEvent;
    
    /// <summary>
    /// Raised whenever either quit flag is set, by a face-selector change or by the home-button
    /// paths.
    /// </summary>
    public MobsEvent m_PlayerQuitEvent;
    
    public MobsEvent<UpgradeScreen.UpgradeSection> m_OnPanelOpened;
    
    /// <summary>
    /// Static, so listeners can register before any GameManager exists. Invoked once at the end of
    /// StartManagers.
    /// </summary>
    public static MobsEvent ManagersCreated;
        
    /// <summary>
    /// Set of source names currently requesting a pause. It stays null until StartManagers reaches
    /// its setup, so Paused calls before that point are ignored.
    /// </summary>
    private List<string> m_PauseSources;
    /// <summary>
    /// Manager references cached by StartManagers. CleanupBeforeSceneClosure and UpdateManager call
    /// them without null checks, so those calls need StartManagers to have finished.
    /// </summary>
    private AnimationManager m_AnimationManager;
    private GridManager m_GridManager;
    private MobManager m_MobManager;
    private FXManager m_FXManager;
    private ObjectiveManager m_ObjectiveManager;
    private InterractiveObjectManager m_InterractiveObjectManager;
    private FlowMapManager m_FlowMapManager;
    private SpawnManager m_SpawnManager;
    private VibrateManager m_VibrateManager;
    private WorldManager m_WorldManager;
    private WeatherManager m_WeatherManager;
    private FrenzyManager m_FrenzyManager;
    private FairyManager m_FairyManager;
    private CrowdSFXManager m_CrowdSFXManager;
    private GameFeedbackManager m_GameFeedbackManager;
    private ApplicationVersionUpgradeManager m_AppUpgradeManager;
    private BattleFairyController m_BattleFairy;

    /// <summary>
    /// Becomes true only after every manager reports Initialized and any pending version upgrade
    /// has finished. CleanManager resets it to false.
    /// </summary>
    public bool m_Initialized;

    [HideInInspector]
	public GameUI m_GameUI;

    [HideInInspector]
	public UpgradeScreen m_UpgradeScreen;

	public Camera m_GameCamera;
    public CameraBounds m_GameCameraBounds;
    public Renderer m_CloudRenderer;
    public GameObject m_StarsContainer;
    
    /// <summary>
    /// Created in StartManagers and set to null in CleanManager. GetMobGameState returns -1
    /// whenever it is null.
    /// </summary>
    private StateMachine m_MobGameSM;

	/// <summary>
	/// Last value passed to SetInGameMenuMode. ShowGameUI uses it to leave the in-game menu camera
	/// view before showing the HUD.
	/// </summary>
	private bool m_LastScreenTween = false;

    /// <summary>
    /// Together with m_QuitFromPlanetSelector, this is exposed through AnyQuitButton.
    /// PlayerQuitReset clears both when the hover or face state is entered.
    /// </summary>
    private bool m_QuitFromHomeButton = false;
    private bool m_QuitFromPlanetSelector = false;

	private int m_LastPlayMusicFrame;

	/// <summary>
	/// Screens whose first camera is blurred together with the game camera by BlurIn and BlurOut.
	/// </summary>
	private EScreen[] m_AdditionalScreensToBlur = { EScreen.GameUI };
    /// <summary>
    /// Chooses the face-change path in ChangeFaceAndLevel. When true, the world rotates in place
    /// through the ROTATING state. When false, the world rotates first and then
    /// SwitchFromSpaceToGame runs.
    /// </summary>
    private bool m_IsOnPlanet = false;

	/// <summary>
	/// True for the whole of every Switch coroutine except PrestigeReset. Both face-selector
	/// buttons do nothing while it is set.
	/// </summary>
	public bool m_IsDoingTransition = false;

	/// <summary>
	/// Handle to the running StartBlurIn coroutine, so a new BlurIn can stop the previous animation
	/// before starting its own.
	/// </summary>
	private Coroutine m_BlurAnim = null;

	/// <summary>
	/// Completion of the face as it stood when it started, recorded by OnEnterStartingFace.
	/// </summary>
	public NewObjectiveScreen.FaceCompletion m_PreviousFaceCompletion;

    /// <summary>
    /// Set when SwitchFromGameToSpace begins and cleared at the end of the coroutines that enter
    /// the game. Read through HasStartedToLeave.
    /// </summary>
    private bool m_HasStartedLeaving = false;
    #endregion

    #region Awake/Init/Reset

    // Use this for initialization
    protected override void Init()
    {
    }

    /// <summary>
    /// Returns at once. Initialization runs over several frames, so callers must poll Initialized.
    /// </summary>
    public void InitManager()
    {
        StartCoroutine (StartManagers ());
    }
    
    /// <summary>
    /// Each step takes a manager's Instance, calls InitManager and yields one frame at a time until
    /// that manager reports Initialized. If a manager never reports Initialized, the coroutine
    /// waits forever and m_Initialized is never set. The order is fixed and each finished step
    /// raises the loading progress, from 60 after the grid to 100 after the version upgrader.
    /// </summary>
    IEnumerator StartManagers()
    {
        m_HasStartedLeaving = false;
        
        float totalStartTime = Time.time;
        float startTime = Time.time;

        m_GridManager = GridManager.Instance;
        m_GridManager.InitManager();

        while(!m_GridManager.Initialized)
        {
            yield return null;
        }

        float gridManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(60);

        startTime = Time.time;

        m_FlowMapManager = FlowMapManager.Instance;
        m_FlowMapManager.InitManager();

        while(!m_FlowMapManager.Initialized)
        {
            yield return null;
        }

        float flowMapManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(70);

        startTime = Time.time;

        m_AnimationManager = AnimationManager.Instance;
        m_AnimationManager.InitManager();

        while(!m_AnimationManager.Initialized)
        {
            yield return null;
        }

        float animationManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(87);

        startTime = Time.time;

        m_GameFeedbackManager = GameFeedbackManager.Instance;
        m_GameFeedbackManager.InitManager();

        while(!m_GameFeedbackManager.Initialized)
        {
            yield return null;
        }

        float gameFeedbackManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(88);

        startTime = Time.time;

        m_MobManager = MobManager.Instance;
        m_MobManager.InitManager();

        while(!m_MobManager.Initialized)
        {
            yield return null;
        }

        float mobManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(89);

        startTime = Time.time;

        m_WorldManager = WorldManager.Instance;
        m_WorldManager.InitManager();

        while(!m_WorldManager.Initialized)
        {
            yield return null;
        }

        float worldManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(90);

        startTime = Time.time;

        m_InterractiveObjectManager = InterractiveObjectManager.Instance;
        m_InterractiveObjectManager.InitManager();

        while(!m_InterractiveObjectManager.Initialized)
        {
            yield return null;
        }

        float interractiveObjectManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(91);

        startTime = Time.time;

        m_ObjectiveManager = ObjectiveManager.Instance;
        m_ObjectiveManager.InitManager();

        while(!m_ObjectiveManager.Initialized)
        {
            yield return null;
        }

        float objectiveManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(92);

        startTime = Time.time;

        m_SpawnManager = SpawnManager.Instance;
        m_SpawnManager.InitManager();

        while(!m_SpawnManager.Initialized)
        {
            yield return null;
        }

        float spawnManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(93);

        startTime = Time.time;

        m_FXManager = FXManager.Instance;
        m_FXManager.InitManager();

        while(!m_FXManager.Initialized)
        {
            yield return null;
        }

        float fxManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(94);

        startTime = Time.time;

        m_VibrateManager = VibrateManager.Instance;
        m_VibrateManager.InitManager();

        while(!m_VibrateManager.Initialized)
        {
            yield return null;
        }

        float vibrateManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(95);

        startTime = Time.time;

        m_WeatherManager = WeatherManager.Instance;
        m_WeatherManager.InitManager();

        while(!m_WeatherManager.Initialized)
        {
            yield return null;
        }

        float weatherManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(96);

        startTime = Time.time;

        m_FrenzyManager = FrenzyManager.Instance;
        m_FrenzyManager.InitManager();

        while(!m_FrenzyManager.Initialized)
        {
            yield return null;
        }

        float frenzyManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(97);

        startTime = Time.time;

        m_FairyManager = FairyManager.Instance;
        m_FairyManager.InitManager();

        while(!m_FairyManager.Initialized)
        {
            yield return null;
        }

        float fairyManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(98);

        startTime = Time.time;

        m_CrowdSFXManager = CrowdSFXManager.Instance;
        m_CrowdSFXManager.InitManager();

        while (!m_CrowdSFXManager.Initialized)
        {
            yield return null;
        }

        float crowdSFXManagerTime = Time.time - startTime;
		MainManager.Instance.SetLoadingProgression(99);

        startTime = Time.time;
        
        m_AppUpgradeManager = ApplicationVersionUpgradeManager.Instance;
        m_AppUpgradeManager.InitManager();

        while (!m_AppUpgradeManager.Initialized)
        {
            yield return null;
        }

        float AppUpgraderManagerTime = Time.time - startTime;        
		MainManager.Instance.SetLoadingProgression(100);

        // The battle fairy is fetched but has no init-and-wait step. UpdateManager and
        // CleanManager use it directly.
        m_BattleFairy = BattleFairyController.Instance;

        CameraManager.Instance.Initialize();

        float endTime = Time.time;

        // Init Pause for level selector clouds
        m_PauseSources = new List<string>();
        // The pause list must exist before the home view is set and before the states run, because
        // both can reach Paused.
        CameraManager.Instance.SetHomeMenuView();
        // Init sm
        m_MobGameSM = new StateMachine();

        // DOING_NOTHING and CAMERA_HOVER get enter and exit handlers. STARTING_FACE and ROTATING
        // get only enter handlers.
        m_MobGameSM.AddState(MobGameState.DOING_NOTHING, StateMachine.TypeActionState.OnEnter, OnEnterDoingNothing);
        m_MobGameSM.AddState(MobGameState.DOING_NOTHING, StateMachine.TypeActionState.OnExit, OnExitDoingNothing);

        m_MobGameSM.AddState(MobGameState.CAMERA_HOVER, StateMachine.TypeActionState.OnEnter, OnEnterCameraHover);
        m_MobGameSM.AddState(MobGameState.CAMERA_HOVER, StateMachine.TypeActionState.OnExit, OnExitCameraHover);
        
        m_MobGameSM.AddState(MobGameState.STARTING_FACE, StateMachine.TypeActionState.OnEnter, OnEnterStartingFace);
        
        m_MobGameSM.AddState(MobGameState.ROTATING, StateMachine.TypeActionState.OnEnter, OnEnterWorldRotating);

		// The scene starts in the menu hover state.
		m_MobGameSM.SetState(MobGameState.CAMERA_HOVER);

        // A required version upgrade is awaited before m_Initialized is set, so no manager is
        // ticked while it runs.
        if (m_AppUpgradeManager.GetMustUpgradeVersion()) 
			yield return m_AppUpgradeManager.UpgradeVersion();

		m_Initialized = true;

		// When loaded from the editor, the menu is skipped and play starts at once.
		// SwitchFromSpaceToGame uses the same flag to pick an instant camera cut and then clears
		// it.
		if(MainManager.Instance.LoadedViaEditor)
		{
			StartCoroutine(SwitchFromSpaceToGame());
		}

	    
        
        // The game camera gets its blur component here, disabled, with a single-iteration Gaussian
        // preset. BlurIn and BlurOut find it through GetComponent.
        m_GameCamera.gameObject.AddComponent<BlurOptimized>();
        BlurOptimized cameraBlur = m_GameCamera.GetComponent<BlurOptimized>();
        if(cameraBlur != null)
        {
            cameraBlur.blurIterations = 1;
            cameraBlur.blurSize = 2;
            cameraBlur.downsample = 2;
            cameraBlur.blurType = BlurOptimized.BlurType.StandardGauss;
            cameraBlur.blurShader = CameraManager.Instance.blurShader;
            cameraBlur.enabled = false;
        }

		// Raised last, so listeners see every manager initialized and the camera blur in place.
		ManagersCreated.Invoke();
    }

	/// <summary>
	/// Gathers the first camera's blur of each listed screen plus the game camera's blur. It sets
	/// each blur size to 0 and disables it at once, with no animation.
	/// </summary>
	public void BlurOut()
	{
		List<BlurOptimized> cameraBlur = new List<BlurOptimized>();
	   
		foreach(EScreen screen in m_AdditionalScreensToBlur)
		{
			UIScreen uiScreen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[screen]);
			if(uiScreen != null)
			{
				BlurOptimized blurComponent = null;
				if(uiScreen.m_ScreenCameras.Count > 0)
				{
					blurComponent = uiScreen.m_ScreenCameras[0].GetComponent<BlurOptimized>();
				}
				cameraBlur.Add(blurComponent);
			}
		}
      
		BlurOptimized gameCamBlur = m_GameCamera.GetComponent<BlurOptimized>();
		if(gameCamBlur != null)
		{
			cameraBlur.Add(gameCamBlur);
		}

		foreach(BlurOptimized cameraBlurComponent in cameraBlur)
		{
			cameraBlurComponent.blurSize = 0;
			cameraBlurComponent.enabled = false;
		}
	}

	  /// <summary>
	  /// A LOW quality profile forces the target size to 0. Every component is disabled first. With
	  /// aSeconds &lt;= 0 the size is applied at once through SetBlurSize. Otherwise, when the game
	  /// camera and the target are both at or below 0.1, the size is zeroed. For example, BlurIn(4,
	  /// 1, 0) disables each blur and sets size 4. The aSize &gt; 0.1 test then starts StartBlurIn,
	  /// which enables each blur and sets downsample 1, skips its loop because aSeconds is 0, and
	  /// leaves the blurs on.
	  /// </summary>
	  public void BlurIn(float aSize = 4,int aDownsample = 1,float aSeconds = 0)
    {

		if(PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.LOW)
			aSize = 0;

        List<BlurOptimized> cameraBlur = new List<BlurOptimized>();
      
        BlurOptimized gameCamBlur = m_GameCamera.GetComponent<BlurOptimized>();
       	
		foreach(EScreen screen in m_AdditionalScreensToBlur)
		{
			UIScreen uiScreen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[screen]);
			if(uiScreen != null)
			{
				BlurOptimized blurComponent = null;
				if(uiScreen.m_ScreenCameras.Count > 0)
				{
					blurComponent = uiScreen.m_ScreenCameras[0].GetComponent<BlurOptimized>();
				}
				cameraBlur.Add(blurComponent);
			}
		}

		
		foreach(BlurOptimized cameraBlurComponent in cameraBlur)
		{
			cameraBlurComponent.enabled = false;
			//No animation
			if(aSeconds <= 0)
			{
				cameraBlurComponent.downsample = aDownsample;
				SetBlurSize(cameraBlurComponent,aSize);
			}
			else if(gameCamBlur.blurSize <= 0.1 && aSize <= 0.1)
			{
				SetBlurSize(cameraBlurComponent,0.0f);
			}
		}		
		// An animation is started when there is a duration, a visible target, or any component
		// still above 0.1. With all sizes at 0 and a target of 0 and no duration, nothing is
		// started and every blur stays disabled.
		if(aSeconds > 0 || aSize > 0.1 || !cameraBlur.TrueForAll(item => item.blurSize < 0.1))
		{
			if(m_BlurAnim != null)
				StopCoroutine(m_BlurAnim);
			
			m_BlurAnim = StartCoroutine(StartBlurIn(cameraBlur,aSize,aDownsample,aSeconds));
		}
      
    }

    /// <summary>
    /// The start size is read from the first component only and then applied to all of them. Each
    /// frame adds Time.deltaTime and clamps at aSeconds, so the last frame lands exactly on the
    /// target. For example, going from 0 to 4 over 0.5 s gives size 2 after 0.25 s.
    /// </summary>
    private IEnumerator StartBlurIn(List<BlurOptimized> aCameraBlur,float aSize,int aDownsample,float aSeconds)
    {
        float oriSize = -1;
		foreach(BlurOptimized blur in aCameraBlur)
        {
            if(oriSize == -1)
                oriSize = blur.blurSize;

            blur.enabled = true;
            blur.downsample = aDownsample;
        }

        float delay = 0;
        while(delay < aSeconds)
        {
            delay += Time.deltaTime;
            if(delay > aSeconds)
                delay = aSeconds;

			foreach(BlurOptimized blur in aCameraBlur)
            {
                SetBlurSize(blur,Mathf.Lerp(oriSize,aSize,delay/aSeconds));
            }

            yield return null;
        }

        // A target of exactly 0 turns the blurs off after the animation ends. Any other target
        // leaves them enabled.
        m_BlurAnim = null;
		if(aSize == 0.0f)
		{
			foreach(BlurOptimized blur in aCameraBlur)
			{
				blur.enabled = false;
			}
		}
    }

    /// <summary>
    /// Sizes below 0.1 switch the blur off. Any larger size forces 2 iterations and downsample 2,
    /// replacing a downsample value set earlier on the same component.
    /// </summary>
    private void SetBlurSize(BlurOptimized aBlur,float aSize)
    {
        aBlur.blurSize = aSize;
        if(aSize < 0.1)
            aBlur.enabled = false;
        else
        {
            aBlur.blurIterations = 2;
            aBlur.downsample = 2;
        }
    }

    /// <summary>
    /// Registers aAction for the next ManagersCreated call. It also invokes aAction immediately
    /// when a GameManager instance already exists, whether or not that instance has finished
    /// initializing.
    /// </summary>
    public static void RegisterManagersCreatedAndInvoke(Action aAction, Component aComponent)
    {
        ManagersCreated.Register(aAction, aComponent);
        if (MonoSingleton<GameManager>.Instance)
        {
            FunctionUtil.SafeInvoke(aAction);
        }
    }

    #endregion

    #region MobGameState Functions
    /// <summary>
    /// Returns the state machine's current state as an int, using the MobGameState values. Returns
    /// -1 when there is no state machine: before StartManagers creates it or after CleanManager.
    /// </summary>
    public int GetMobGameState()
    {
        if(m_MobGameSM != null)
        {
            return m_MobGameSM.CurrentState;
        }
        // This should never happen
        return -1;
    }

    void OnEnterDoingNothing()
    {
    }

    void OnExitDoingNothing()
    {
    }

    /// <summary>
    /// Entering the menu clears both quit flags and starts the camera hover.
    /// </summary>
    void OnEnterCameraHover()
    {
        ReportingUtil.Log("GameManager :: OnEnterCameraHover");
        PlayerQuitReset();
        CameraManager.Instance.StartMenuHover();
    }

    void OnExitCameraHover()
    {
        ReportingUtil.Log("GameManager :: OnExitCameraHover");
    }

    /// <summary>
    /// Clears the quit flags and the objective, starts waves with the current progression and the
    /// stars that face had at start, and enables touch input on mobs. It also records the face
    /// completion as it was before play. Callers run it both through SetState and directly to
    /// restart a face.
    /// </summary>
    void OnEnterStartingFace()
    {
        ReportingUtil.Log("GameManager :: OnEnterStartinFace");
        PlayerQuitReset();
        ObjectiveManager.Instance.ResetObjective();

        FaceStart faceStart = new FaceStart
        {
            m_PlayerProgression = LevelManager.Instance.PlayerProgression,
            m_FaceCompletionAtStart = StarManager.Instance.GetStarsAt(LevelManager.Instance.FaceLevel)
        };
        SpawnManager.Instance.StartWaves(faceStart);
        MobManager.Instance.ActivateTouchEvent();

        PlayerProgression playerProgression = LevelManager.Instance.PlayerProgression;
        
        // To fix a bug in analytics :: If we get to a boss face, we want to set the face previous stars to maximum
        // to avoid a pitfall, after a boss is killed, where you can get more gold than your face reward
        if (playerProgression.m_IsBoss)
        {
            m_PreviousFaceCompletion = new NewObjectiveScreen.FaceCompletion(StarManager.Instance.IsBossKilled(playerProgression.m_PlanetNumber)) ;
        }
        else
        {
            m_PreviousFaceCompletion = new NewObjectiveScreen.FaceCompletion(playerProgression.m_FaceNumber, StarManager.Instance.GetStarsAt(LevelManager.Instance.FaceLevel));
        }
    }

    /// <summary>
    /// The event carries the upgrade screen's current section read from m_UpgradeScreen, so that
    /// reference must be set before this runs.
    /// </summary>
    public void OnUpgradeScreenPanelOpen(UpgradeScreen.UpgradeSection aUpgradeSection)
    {
		m_OnPanelOpened.Invoke(m_UpgradeScreen.CurrentUpgradeSectionEnum);

    }

    /// <summary>
    /// Only acts during face play, when the spawn manager allows the selector and no transition is
    /// running. The HUD hide starts at once. The objective screen, built from the current face
    /// number and its stars, is shown by a DOTween sequence one second later, whether or not the
    /// hide has finished.
    /// </summary>
    public void OnFaceSelectorButton2()
    {
        MobGameState state =  (MobGameState) m_MobGameSM.CurrentState;
        if (state == MobGameState.STARTING_FACE 
            && SpawnManager.Instance.CanOpenFaceSelector
            && m_IsDoingTransition == false)
        {
            StartCoroutine(HideGameUI());

            Sequence s = DOTween.Sequence();
            s.AppendInterval(1.0f);
            s.AppendCallback(() => {
                ScreenManagerMobs.Instance.ShowNewObjectiveScreen(new NewObjectiveScreen.FaceCompletion(LevelManager.Instance.FaceNumber, StarManager.Instance.GetStarsAt(LevelManager.Instance.FaceLevel)));
            });
            s.Play();
        }
    }

    /// <summary>
    /// Acts under the same conditions as OnFaceSelectorButton2. The selector opens with the current
    /// progression as the current, last and retry choices, and allows backing out. Cancel does
    /// nothing. Any other result starts OnUserChangeFace with the chosen progression.
    /// </summary>
    public void OnFaceSelectorButton()
    {
        MobGameState state =  (MobGameState) m_MobGameSM.CurrentState;
        if (state == MobGameState.STARTING_FACE 
            && SpawnManager.Instance.CanOpenFaceSelector
            && m_IsDoingTransition == false)
        {

            FaceSelectorInfos faceSelectionInfos = new FaceSelectorInfos()
            {
                m_CurrentProgression = LevelManager.Instance.PlayerProgression,
                m_LastProgression = LevelManager.Instance.PlayerProgression,
                m_RetryProgression = LevelManager.Instance.PlayerProgression,
                m_AllowBacking = true,
                m_WaveType = WaveType.Invalid
            };

            PopupManagerMobs.Instance.ShowFaceSelector(faceSelectionInfos, (popup) =>
                {
                    FaceSelectorPopup faceSelectorPopup = popup as FaceSelectorPopup;
                    faceSelectorPopup.m_FaceSelectionDone.Register(
                        (FaceSelectorResult faceSelectorResult) => {

                           if (faceSelectorResult.m_Action == FaceSelectorAction.Cancel)
                            {
                               
                            }
                            else
                            {
                                StartCoroutine(OnUserChangeFace(faceSelectorResult.m_PlayerProgression));
                            }
                        }
                        , this);

                });
        }
    }

	/// <summary>
	/// Same path as a face-selector choice: it marks a selector quit, stops the face and applies
	/// the new progression.
	/// </summary>
	public void ChangePlanetAndGoToNewSelector(PlayerProgression aProgression)
	{
		StartCoroutine(OnUserChangeFace(aProgression));
	}

    /// <summary>
    /// Marks a selector quit, ends the waves and hides both the upgrade screen and the HUD. It then
    /// waits for the HUD animation and for the spawn manager to go idle. The objective is reset and
    /// the level changed only after the waves have stopped.
    /// </summary>
    IEnumerator OnUserChangeFace(PlayerProgression aProgression)
    {
        FaceSelectorPlayerQuit();

        SpawnManager.Instance.EndWaves();

        if (m_UpgradeScreen != null)
        {
            m_UpgradeScreen.Out();
        }

        if (m_GameUI != null)
        {
            m_GameUI.SetHud(EHudState.Hidden);

            while (m_GameUI.IsAnimating)
                yield return null;
        }

        while (! SpawnManager.Instance.IsDoingNothing())
        {
            yield return null;
        }

        ObjectiveManager.Instance.ResetObjective();

        LevelChangeResult changeLevelResult = LevelManager.Instance.ChangePlanetAndFace(aProgression);
        ChangeFaceAndLevel(changeLevelResult);        
    }

    /// <summary>
    /// Handles three cases. A planet change leaves for outer space. A face change rotates the
    /// world, using ROTATING on a planet, or a rotation followed by SwitchFromSpaceToGame off a
    /// planet. With neither change, the current face restarts: if already in STARTING_FACE the
    /// enter handler is called directly, otherwise the state is entered.
    /// </summary>
    void ChangeFaceAndLevel(LevelChangeResult aLevelChangeResult)
    {
		if(aLevelChangeResult.m_MustChangePlanet)
        {
            StartCoroutine(SwitchFromGameToOuterSpace ());
        }
        else if (aLevelChangeResult.m_MustChangeFace)
        {   
            if (m_IsOnPlanet)
            {
                m_MobGameSM.SetState(MobGameState.ROTATING);
            }
            else
            {
                // The variable is declared before the lambda so the handler can unsubscribe itself
                // after its first rotation.
                WorldManager.OnRotationCompleted worldRotationComplete = null;
                worldRotationComplete = new WorldManager.OnRotationCompleted((aWorldFace) =>
                {
                    StartCoroutine(SwitchFromSpaceToGame ());
                    WorldManager.Instance.OnRotationCompletedEvent -= worldRotationComplete;
                });
                WorldManager.Instance.OnRotationCompletedEvent += worldRotationComplete;
                WorldManager.Instance.Next ();
            }
        }
        else
        {
			if( m_MobGameSM.CurrentState == (int)MobGameState.STARTING_FACE)
			{
				OnEnterStartingFace();
			}
			else
			{
				m_MobGameSM.SetState(MobGameState.STARTING_FACE);
			}

        }
    }

    void OnExitFaceSelector()
    {
    }

    /// <summary>
    /// Shows or hides clouds, stars and the other world faces, and sets the active camera's far
    /// clip to 1500 when shown or 250 when hidden. During a mega boss the sky is always shown.
    /// </summary>
    public void SetSkyEffect(bool aEnabled)
    {
        ReportingUtil.Log("GameManager :: SetSkyEffect : " + aEnabled);
        // avoid hiding the clouds if we are fighting Mega Boss
        if (m_IsMegaBoss)
            aEnabled = true;
        
        m_CloudRenderer.enabled = aEnabled;
        m_StarsContainer.SetActive(aEnabled);
        WorldManager.Instance.ShowAllFaces(aEnabled);
        CameraManager.Instance.ActiveCamera.GetComponent<Camera>().farClipPlane = aEnabled ? 1500f : 250f;
    }

    /// <summary>
    /// The sky stays on during the rotation so the other faces remain visible. The completion
    /// handler is subscribed before Next starts the rotation.
    /// </summary>
    void OnEnterWorldRotating()
    {
        ReportingUtil.Log("GameManager :: OnEnterWorldRotating");
        SetSkyEffect(true);
        WorldManager.Instance.OnRotationCompletedEvent += OnWorldRotationCompleted;
        WorldManager.Instance.Next();
    }

    /// <summary>
    /// Unsubscribes first so the handler runs once per rotation. It then restarts face play and
    /// hides the sky.
    /// </summary>
    void OnWorldRotationCompleted(int aWorldFace)
    {
        ReportingUtil.Log("GameManager :: OnWorldRotationCompleted");
        WorldManager.Instance.OnRotationCompletedEvent -= OnWorldRotationCompleted;
        m_MobGameSM.SetState(MobGameState.STARTING_FACE);
        SetSkyEffect(false);
    }

    #endregion

    /// <summary>
    /// Ignored while a prestige runs. On a kill, the juice reward is read from the boss curve at
    /// SpawnManager's BossLevel and added as boss juice. Quests are then told and the event is
    /// raised. A boss that was not killed produces nothing.
    /// </summary>
    public void OnBossEnded(bool aKilled)
    {
       if(!PrestigeManager.Instance.isDoingPrestige)
        {
            if (aKilled)
            {
                int level = SpawnManager.Instance.BossLevel;
                ReportingUtil.Log("GameManager :: OnBossEnded : boss level = " + level);

                MobUnit reward = FormulaManager.Instance.GetMobUnitValue(ECurveId.BOSS_MONSTER, ECurveProperty.JUICE, level);
                CurrencyManager.Instance.AddJuice(reward, CurrencyManager.JuiceSource.BOSS);
                ReportingUtil.Log("GameManager :: OnBossEnded : reward = " + reward.ToString());
                QuestManager.Instance.OnBossDied();

                m_OnBossEndedEvent.Invoke(aKilled);

                ReportingUtil.Log("BossDying false");
            }
        }
    }

    /// <summary>
    /// Ignored while a prestige runs. A win raises the mega boss level and grants prestige points
    /// equal to the per-star reward times m_MegaBossRatio, truncated toward zero. For example, 7 ×
    /// 0.5 = 3.5 gives 3. The gain is shown as a currency effect.
    /// </summary>
    public void OnMegaBossEnded(bool aWin)
    {
       if(!PrestigeManager.Instance.isDoingPrestige)
        {
            if (aWin)
            {
                SpawnManager.Instance.MegaBossLevel++;
                ReportingUtil.Log("GameManager :: OnMegaBossEnded : new boss level = " + SpawnManager.Instance.MegaBossLevel.ToString());
                
                // prestige point drop from mega boss
                int prestigePointReward = (int)(PrestigeManager.Instance.CalculatePrestigePointRewardByStar() * PrestigeManager.Instance.m_MegaBossRatio);
                PrestigeGain prestigeGain = CurrencyManager.Instance.AddPrestigePoint(prestigePointReward, CurrencyManager.PrestigeSource.MEGABOSS);
                GameFeedbackManager.Instance.ShowCurrencyFx(prestigeGain, null);
            }
            m_OnMegaBossEndedEvent.Invoke(aWin);
        }
    }

    /// <summary>
    /// After a boss kill, the rate prompt runs first and the level change waits for its callback.
    /// Otherwise the level changes at once.
    /// </summary>
    public void OnSpawnManagerDone(FaceEnd aFaceEnd, PlayerProgression aNewProgression)
    {
        if (aFaceEnd.m_BossWasKilled)
        {
            PromptToRateManager.Instance.PromptToRateChoice(() => OnPromptToRateDone(aNewProgression));
        }
        else
        {
            OnPromptToRateDone(aNewProgression);
        }
    }

    void OnPromptToRateDone(PlayerProgression aNewProgression)
    {
        LevelChangeResult levelChange = LevelManager.Instance.ChangePlanetAndFace(aNewProgression);
        ChangeFaceAndLevel(levelChange);
    }

    /// <summary>
    /// Marks the transition and the planet, and clears the closing flag. The state machine is
    /// parked in DOING_NOTHING while the camera moves, and the space-switch pause source is
    /// removed.
    /// </summary>
    public IEnumerator SwitchFromSpaceToGame()
    {
		m_IsDoingTransition = true;
        
        m_IsOnPlanet = true;
        m_IsClosingScene = false;
        AudioController.Play(ESFXs.SFX_Planete_TransitionIn.ToString());

        m_MobGameSM.SetState(MobGameState.DOING_NOTHING);
        
        Paused(false, "GameManager-SpaceSwitch");
        
        ReportingUtil.Log("GameManager :: SwitchFromSpaceToGame");
        // From the editor, the camera cuts to the game view instantly, the sky is hidden and the
        // editor flag is cleared, so later transitions animate normally.
        if (!MainManager.Instance.LoadedViaEditor)
        {
            yield return StartCoroutine(CameraManager.Instance.TweenFromSpaceToGameView());
        }
        else
        {
            SetSkyEffect(false);

            MainManager.Instance.LoadedViaEditor = false;
            CameraManager.Instance.SetGameView();
        }
        
		ReportingUtil.Log("GameManager :: SwitchFromSpaceToGame :: show game ui!");
        // The GameUI and Upgrade screens are shown before ShowGameUI uses m_GameUI and
        // m_UpgradeScreen.
        yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.GameUI]);
        yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.Upgrade], UpgradeScreen.UpgradeSection.None);
        ShowGameUI();

        // Entering STARTING_FACE starts the waves. Input and game music are enabled afterwards.
        m_MobGameSM.SetState(MobGameState.STARTING_FACE);
        
        InputManager.Instance.Activate(true);
        MusicManager.Instance.ChangeMusicMode(MusicMode.Game, true);

        m_HasStartedLeaving = false;
		m_IsDoingTransition = false;
    }

    /// <summary>
    /// Waits for any world rotation, stops the music, disables input and ends the waves. It then
    /// waits for the spawn manager to go idle before resetting the objective. The HUD and both
    /// screens are hidden before the camera tweens out. Only then are the managers cleaned and the
    /// planet changed. The state machine is left in whatever state it was in.
    /// </summary>
    public IEnumerator SwitchFromGameToOuterSpace()
    {
        m_IsDoingTransition = true;
        m_IsOnPlanet = false;
        AudioController.Play(ESFXs.SFX_Planete_TransitionOut.ToString());
        while (WorldManager.Instance.IsRotating)
        {
            yield return null;
        }

        // Stop music as we leave planet
        AudioManager.Instance.StopMusic(4);

        ReportingUtil.Log("GameManager :: SwitchFromGameToOuterSpace");

        InputManager.Instance.Activate(false);

        SpawnManager.Instance.EndWaves ();

        while (! SpawnManager.Instance.IsDoingNothing())
        {
            yield return null;
        }

        ObjectiveManager.Instance.ResetObjective();

        yield return StartCoroutine(HideGameUI());

        UIScreen gameUI = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.GameUI]);

        if (gameUI != null)
        {
            yield return ScreenManagerMobs.Instance.HideScreen(gameUI);           
        }

        UIScreen upgrade = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.Upgrade]);

        if (upgrade != null)
        {
            yield return ScreenManagerMobs.Instance.HideScreen(upgrade);
        }
        
            
        yield return StartCoroutine(CameraManager.Instance.TweenToOuterSpaceView());
        CleanupBeforeSceneClosure();
        MainManager.Instance.ChangePlanet(false);
        m_IsDoingTransition = false;
    }

    /// <summary>
    /// Uses Unity's implicit bool check on both screens. It waits for the power-up HUD to hide and
    /// then for the HUD animation to finish.
    /// </summary>
    public IEnumerator HideGameUI()
    {
        if (m_UpgradeScreen)
        {
            m_UpgradeScreen.Out();
        }

        if (m_GameUI)
        {
            m_GameUI.SetHud(EHudState.Hidden);

            yield return m_GameUI.GetComponent<PowerupHUD>().HideAll();
            while (m_GameUI.IsAnimating)
                yield return null;
        }
    }

    /// <summary>
    /// Shows the game UI.
    /// </summary>
    public void ShowGameUI()
    {
        // If the in-game menu camera view is active, it is tweened back to the game view first.
        if (m_LastScreenTween)
        {
            SetInGameMenuMode(false);
        }

        m_UpgradeScreen.In();
        m_GameUI.gameObject.SetActive(true);
        m_GameUI.SetHud(EHudState.Normal);
    }

    /// <summary>
    /// Same flow as SwitchFromSpaceToGame, but with the outer-space camera tween. It leaves the
    /// pause sources, the sky effect and the closing flag untouched.
    /// </summary>
    public IEnumerator SwitchFromOuterSpaceToGame()
    {
        m_IsDoingTransition = true;
        m_IsOnPlanet = true;
        
        AudioController.Play(ESFXs.SFX_Planete_TransitionIn.ToString());

        m_MobGameSM.SetState(MobGameState.DOING_NOTHING);
        
        ReportingUtil.Log("GameManager :: SwitchFromOuterSpaceToGame");
        if (!MainManager.Instance.LoadedViaEditor)
        {
            yield return StartCoroutine(CameraManager.Instance.TweenFromOuterSpaceToGameView());
        }
        else
        {
            MainManager.Instance.LoadedViaEditor = false;
            CameraManager.Instance.SetGameView();
        }

        yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.GameUI]);
        yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.Upgrade], UpgradeScreen.UpgradeSection.None);
        ShowGameUI();

        m_MobGameSM.SetState(MobGameState.STARTING_FACE);

        InputManager.Instance.Activate(true);
        MusicManager.Instance.ChangeMusicMode(MusicMode.Game, true);
        
        m_HasStartedLeaving = false;
        m_IsDoingTransition = false;
    }

    /// <summary>
    /// Stops the hover and marks the transition and the departure. The rotation handler is removed
    /// so a rotation still running cannot restart face play after leaving. The HUD is hidden, and
    /// the coroutine waits for the rotation and for the waves to stop.
    /// </summary>
    public IEnumerator SwitchFromGameToSpace(bool aIsMainLevelSelector = false, float aSeconds = 1.0f)
    {
        CameraManager.Instance.StopMenuHover();

        m_IsDoingTransition = true;

        m_IsOnPlanet = false;
        m_HasStartedLeaving = true;
        
        AudioController.Play(ESFXs.SFX_Planete_TransitionOut.ToString());

        // Stop music as we leave planet
        AudioManager.Instance.StopMusic(0.5f);

        WorldManager.Instance.OnRotationCompletedEvent -= OnWorldRotationCompleted;

        ReportingUtil.Log("GameManager :: SwitchFromGameToSpace");

        yield return StartCoroutine(HideGameUI());

        InputManager.Instance.Activate(false);

        while (WorldManager.Instance.IsRotating)
        {
            yield return null;
        }

        SpawnManager.Instance.EndWaves();

        while (!SpawnManager.Instance.IsDoingNothing())
        {
            yield return null;
        }
        
        ObjectiveManager.Instance.ResetObjective();

        // Camera transition
        if (aIsMainLevelSelector == true)
        {
            yield return StartCoroutine(CameraManager.Instance.TweenToMainLevelSelector(aSeconds));
        }
        else
        {
            yield return StartCoroutine(CameraManager.Instance.TweenFromGameToSpaceView());
        }

        if (aIsMainLevelSelector == true)
        {
            ScreenManagerMobs.Instance.ShowLevelSelector(aSeconds, true);
        }
        else
        {
            yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
        }

        // Without the main selector, the game stays paused in space until SwitchFromSpaceToGame
        // removes this source.
        if (! m_UseMainSelector)
        {
            Paused(true, "GameManager-SpaceSwitch");
        }
        
        // The hover state is entered before cleanup. The GameUI and Upgrade screens are then
        // hidden without waiting for their animations, and hover starts again at the end.
        m_MobGameSM.SetState(MobGameState.CAMERA_HOVER);

		PlayerProfile.RefreshSoundState();
        
        CleanupBeforeSceneClosure();

        UIScreen gameUI = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.GameUI]);

        if (gameUI != null)
        {
            ScreenManagerMobs.Instance.HideScreen(gameUI);
        }

        UIScreen upgrade = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.Upgrade]);

        if (upgrade != null)
        {
            ScreenManagerMobs.Instance.HideScreen(upgrade);
        }

		m_IsDoingTransition = false;

        CameraManager.Instance.StartMenuHover();
    }

    /// <summary>
    /// Requires the state machine to exist.
    /// </summary>
    public bool IsInMainScreen()
    {
        return ((MobGameState)m_MobGameSM.CurrentState) == MobGameState.CAMERA_HOVER;
    }
    #region Public Functions

    /// <summary>
    /// Drops every pause source at once and then applies the resulting unpaused state to input,
    /// sound and listeners.
    /// </summary>
    public void UnPauseAll()
    {
       m_PauseSources.Clear();
       m_IsGamePaused = false;

       PlayerProfile.RefreshSoundState();
       InputManager.Instance.Activate(!m_IsGamePaused);
       
       OnGamePausedEvent.Invoke(m_IsGamePaused);
    }

    /// <summary>
    /// Losing focus adds the focus pause source and regaining focus removes it. Other sources still
    /// keep the game paused.
    /// </summary>
    void OnApplicationFocus(bool aIsFocused)
	{
		mOnApplicationFocus.Invoke(aIsFocused);

        Paused(!aIsFocused, "GameManager-ApplicationFocus");
    }

    void OnApplicationPause(bool aIsPaused)
    {
        Paused(aIsPaused, "GameManager-ApplicationPause");
    }

    /// <summary>
    /// The sources act as a set: a duplicate pause request is ignored, and removing a source that
    /// is absent changes nothing. For example, losing focus and then getting an application pause
    /// gives 2 sources. Regaining focus leaves 1 source, so the game stays paused until the
    /// application resumes.
    /// </summary>
    public void Paused(bool aPause, string source)
    {
        if(m_PauseSources != null)
        {
                if (aPause)
                {
                    if(!m_PauseSources.Contains(source))
                    {
                        m_PauseSources.Add(source);
                    }
                }
                else
                {
                    if(m_PauseSources != null)
                    {
                        m_PauseSources.Remove(source);
                    }
                }
                            
                bool wasPaused = m_IsGamePaused;

                m_IsGamePaused = m_PauseSources.Count > 0;

                InputManager.Instance.Activate(!m_IsGamePaused);
                
                PlayerProfile.RefreshSoundState();
                
                OnGamePausedEvent.Invoke(m_IsGamePaused);
                ReportingUtil.Log("GameManager - Paused - wasPaused:" + wasPaused + " - aPause " + aPause + " source " + source + " All sources " + m_PauseSources.ToStringElement());
        }
    }
    #endregion

    public void OnClickPlay()
    {
        StartCoroutine(SwitchFromSpaceToGame());
    }

    /// <summary>
    /// Clears the paused flag directly and marks a home-button quit before leaving to the main
    /// screen.
    /// </summary>
    public void OnQuitButton()
    {
        m_IsGamePaused = false;
        HomeButtonPlayerQuit();
        StartCoroutine(SwitchFromGameToSpace(false));
    }

    /// <summary>
    /// Like OnQuitButton, but goes to the level selector over aSeconds and animates the world UI.
    /// </summary>
    public void OnNewSelector(float aSeconds = 1.5f)
    {
        m_IsGamePaused = false;

        HomeButtonPlayerQuit();
        StartCoroutine(SwitchFromGameToSpace(true, aSeconds));

        WorldManager.Instance.AnimateUI();
    }

    /// <summary>
    /// Runs both camera tweens with opposite flags and records the mode for ShowGameUI.
    /// </summary>
    void SetInGameMenuMode(bool aActive)
    {
        m_LastScreenTween = aActive;
        CameraManager.Instance.DoTweenFromInGameMenuToGameView(!aActive);
        CameraManager.Instance.DoTweenFromGameToInGameMenuView(aActive);
    }

    public bool IsClosingScene { get { return m_IsClosingScene; } }
    public bool HasStartedToLeave { get { return m_HasStartedLeaving; } }
    
    /// <summary>
    /// Marks the scene as closing, then calls cleanup on each cached manager. This needs
    /// StartManagers to have finished so the references are set. The power-ups manager is cleaned
    /// only when it exists.
    /// </summary>
    public void CleanupBeforeSceneClosure()
    {
		m_IsClosingScene = true;
        m_WorldManager.CleanupBeforeSceneClosure();
        m_FairyManager.CleanupBeforeSceneClosure();
        m_MobManager.CleanupBeforeSceneClosure();
        m_InterractiveObjectManager.CleanupBeforeSceneClosure();
        m_SpawnManager.CleanupBeforeSceneClosure();
        m_FrenzyManager.CleanupBeforeSceneClosure();
        m_FXManager.CleanupBeforeSceneClosure();
        m_FlowMapManager.CleanupBeforeSceneClosure();
        m_ObjectiveManager.CleanupBeforeSceneClosure();
        m_WeatherManager.CleanupBeforeSceneClosure();
        m_GridManager.CleanupBeforeSceneClosure();
        m_CrowdSFXManager.CleanupBeforeSceneClosure();
        m_GameFeedbackManager.CleanupBeforeSceneClosure();
        m_AppUpgradeManager.CleanupBeforeSceneClosure();


		if(PowerUpsManager.IsInstantiated)
        {
        	PowerUpsManager.Instance.CleanupBeforeSceneClosure();
        }
    }

    // Called when the gameObject is destroyed
    protected void OnDestroy()
    {
        // Base singleton teardown runs first, then the manager references are released.
        base.OnDestroy();
        CleanManager();
    }

    #region IManager Implementation
    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }

    /// <summary>
    /// Nothing is ticked before initialization finishes or while paused. The state machine updates
    /// first, then the managers and the battle fairy in this order. Managers without a call here,
    /// such as the grid, objective and FX managers, are not ticked by this method.
    /// </summary>
    public void UpdateManager(float aDeltaTime)
    {
        if (m_Initialized)
        {
			if (!m_IsGamePaused)
			{
				m_MobGameSM.SMUpdate();
				m_MobManager.UpdateManager(aDeltaTime);
				m_AnimationManager.UpdateManager(aDeltaTime);
				m_InterractiveObjectManager.UpdateManager(aDeltaTime);
				m_SpawnManager.UpdateManager(aDeltaTime);
				m_FlowMapManager.UpdateManager(aDeltaTime);
				m_WorldManager.UpdateManager(aDeltaTime);
				m_WeatherManager.UpdateManager(aDeltaTime);
				m_FrenzyManager.UpdateManager(aDeltaTime);
				m_FairyManager.UpdateManager(aDeltaTime);
				m_GameFeedbackManager.UpdateManager(aDeltaTime);
				m_BattleFairy.GameUpdate(aDeltaTime);
			}
        }
    }

    /// <summary>
    /// Cancels vibration and releases most manager references and the state machine, so
    /// GetMobGameState returns -1 afterwards. The grid, world, animation, vibrate and
    /// version-upgrade references stay set. The battle fairy is cleaned before its reference is
    /// dropped.
    /// </summary>
    public void CleanManager()
    {
        m_Initialized = false;
        if (m_VibrateManager!= null)
        {
            m_VibrateManager.Cancel();
        }
        m_MobGameSM = null;
        m_GameUI = null;
        m_SpawnManager = null;
        m_FXManager = null;
        m_InterractiveObjectManager = null;
        m_MobManager = null;
        m_FlowMapManager = null;
        m_ObjectiveManager = null;
        m_WeatherManager = null;
        m_FrenzyManager = null;
        m_FairyManager = null;
        m_CrowdSFXManager = null;
        m_GameFeedbackManager = null;
        m_BattleFairy.Clean();
        m_BattleFairy = null;
    }
    #endregion IManager Implementation
    
    #region Prestige
    
    /// <summary>
    /// Clears the mega boss flag so SetSkyEffect works normally again. It drops every pause, parks
    /// the state machine and cuts the camera to outer space with no tween. Music stops, input is
    /// disabled and the prestige manager is notified. The managers are then cleaned, both screens
    /// hidden, and the planet change awaited.
    /// </summary>
    public IEnumerator PrestigeReset()
    {
        // avoid problem if a mega boss was in progress
        m_IsMegaBoss = false; 
        
        UnPauseAll();
		m_MobGameSM.SetState(MobGameState.DOING_NOTHING);
        CameraManager.Instance.SetViewOuterSpaceInstant();
        
        AudioManager.Instance.StopMusic( 4 );
        InputManager.Instance.Activate(false);
        
        PrestigeManager.Instance.OnGameToSpaceEnd();
        
        CleanupBeforeSceneClosure();
        
        
        yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.GameUI]);
        yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.Upgrade]);
        yield return MainManager.Instance.ChangePlanet( false );
        
    }
    #endregion
    
    #region Player Quit from selector
    
    public bool IsGamePaused
    {
        get
        {
            return m_IsGamePaused;
        }
    }
    
    /// <summary>
    /// True if the player left through the home button or through a face-selector change since the
    /// last hover or face start.
    /// </summary>
    public bool AnyQuitButton
    {
        get
        {
            return m_QuitFromHomeButton || m_QuitFromPlanetSelector;
        }
    }

    /// <summary>
    /// The flag is set before the event so listeners that read AnyQuitButton see it.
    /// </summary>
    private void FaceSelectorPlayerQuit()
    {
        m_QuitFromPlanetSelector = true;
        m_PlayerQuitEvent.Invoke();
    }

    /// <summary>
    /// The flag is set before the event so listeners that read AnyQuitButton see it.
    /// </summary>
    private void HomeButtonPlayerQuit()
    {
        m_QuitFromHomeButton = true;
        m_PlayerQuitEvent.Invoke();
    }
    
    /// <summary>
    /// Called on entering the hover and face-play states, so the quit flags describe only the
    /// latest departure.
    /// </summary>
    public void PlayerQuitReset()
    {
        m_QuitFromHomeButton = false;
        m_QuitFromPlanetSelector = false;
    }
    
    #endregion
}
