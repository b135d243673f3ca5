/// <summary>
/// Drives the in-game HUD around a fairy character, its bonus feedback, the main game screen,
/// wallet display modes, a smoothing helper for a juice bar and one objective row. FairyHud reacts
/// to FairyManager events by firing Animator triggers, and times how long the fairy stays shown.
/// GameUI owns the HUD show/hide coroutine and the stage, lightning and objective refreshes, and
/// registers itself with GameManager on Awake. The wallet modes are swapped in and out of a
/// WalletUI: each subscribes to a CurrencyManager signal on selection, drops it on unselection, and
/// hands the wallet a change action that redraws the icon and label.
/// </summary>
public class FairyHud : UnityEngine.MonoBehaviour {
	public const string POWERUP_LABEL = "{0} : {1}";
	private float m_DisplayedTime;
	public UnityEngine.GameObject m_FairyBuffContainer;
	public UIButtonMob m_TriggerButton;
	public UnityEngine.GameObject m_FairyContainer;
	public UnityEngine.GameObject m_FairyCenter;
	public UnityEngine.Animator m_FairyAnimator;
	public bool m_FairyActive;
	private AnimationEventReceiver m_AnimEventReceiver;
	public float m_DisplayedTimer = 20f;
	private float m_IdleBreakerTime;
	private float m_IdleBreakerTimer = 6f;
	/// <summary>
	/// Trigger names are hashed once per instance so the Animator calls below skip string lookups
	/// each frame.
	/// </summary>
	private readonly int FAIRY_TRIGGER_IN = UnityEngine.Animator.StringToHash("in");
	private readonly int FAIRY_TRIGGER_OUT = UnityEngine.Animator.StringToHash("out");
	private readonly int FAIRY_TRIGGER_MUMBLE = UnityEngine.Animator.StringToHash("mumble");
	private readonly int FAIRY_TRIGGER_MUMBLE_OUT = UnityEngine.Animator.StringToHash("mumble_out");
	private readonly int FAIRY_TRIGGER_BREAKER = UnityEngine.Animator.StringToHash("breaker");
	private readonly int FAIRY_TRIGGER_CLICK = UnityEngine.Animator.StringToHash("click");
	public UnityEngine.Animator m_InstantFeedbackAnimator;
	public UILabel m_InstantFeedbackLabel;
	public UISprite m_InstantFeedbackIcon;
	private DG.Tweening.Tweener m_InstantFeedbackTweener;
	public UnityEngine.Animator m_PowerUpAnimator;
	public UILabel m_PowerUpFeedbackLabel;
	public UISprite m_PowerUpFeedbackIcon;
	private FairyHelpTouch m_FairyHelpTouch;
	private BasePowerUp m_FairyPowerUp;
	public FairyHud() {
	}
	private void Start() {
		// Pausing freezes both the Animator and the sprite animations under the fairy container
		// (see GameManager_OnGamePausedEvent).
		FrimaEngine.MonoSingleton<GameManager>.Instance.OnGamePausedEvent.Register(new System.Action<bool>(this.GameManager_OnGamePausedEvent), this);
		// Animation events from the fairy rig come back through this receiver into
		// OnFairyAnimationEvent, which enables and disables the trigger button.
		this.m_AnimEventReceiver = this.m_FairyContainer.GetComponentInChildren<AnimationEventReceiver>();
		this.m_AnimEventReceiver.m_Event.Register(new System.Action<string>(this.OnFairyAnimationEvent), this);
		FrimaEngine.MonoSingleton<FairyManager>.Instance.OnDisplayFairyUI += new System.Action(this.DisplayFairy);
		FrimaEngine.MonoSingleton<FairyManager>.Instance.OnHideFairyUI += new System.Action(this.HideFairy);
		FrimaEngine.MonoSingleton<FairyManager>.Instance.OnActivateFairyUI += new System.Action(this.ActivateFairy);
		FrimaEngine.MonoSingleton<FairyManager>.Instance.OnDisplayFairyText += new System.Action<BaseFairyBonus, bool>(this.DisplayFairyLabel);
		FrimaEngine.MonoSingleton<FairyManager>.Instance.OnAlpha0Request += new System.Action(this.Alpha0Request);
		FrimaEngine.MonoSingleton<FairyManager>.Instance.OnAlpha1Request += new System.Action(this.Alpha1Request);
		// The button stays disabled until the fairy animation raises "activateTrigger", so it
		// cannot be tapped before the fairy has entered.
		this.m_TriggerButton.isEnabled = false;
		// A fairy power-up that was already running when this HUD started gets its feedback panel
		// shown again here.
		this.RestorePowerups();
	}
	private void Alpha1Request() {
	}
	private void Alpha0Request() {
	}
	private void RestorePowerups() {
		EPowerUp? activePowerUp = FrimaEngine.MonoSingleton<PowerUpsManager>.Instance.GetAnyFairyActivePowerUp();
		if (activePowerUp.HasValue) {
			this.UpdatePowerFairyBonus(activePowerUp.Value);
		}
	}
	private void OnDestroy() {
		// Kill with complete false stops the feedback timer without running its OnComplete
		// callback.
		if (this.m_InstantFeedbackTweener != null) {
			DG.Tweening.TweenExtensions.Kill(this.m_InstantFeedbackTweener, false);
			this.m_InstantFeedbackTweener = null;
		}
		if (this.m_AnimEventReceiver != null) {
			this.m_AnimEventReceiver.m_Event.Register(new System.Action<string>(this.OnFairyAnimationEvent), this);
			this.m_AnimEventReceiver = null;
		}
		// The guard keeps teardown from touching a FairyManager that is not instantiated while
		// handlers are detached.
		if (FrimaEngine.MonoSingleton<FairyManager>.IsInstantiated) {
			FrimaEngine.MonoSingleton<FairyManager>.Instance.OnDisplayFairyUI -= new System.Action(this.DisplayFairy);
			FrimaEngine.MonoSingleton<FairyManager>.Instance.OnHideFairyUI -= new System.Action(this.HideFairy);
			FrimaEngine.MonoSingleton<FairyManager>.Instance.OnDisplayFairyText -= new System.Action<BaseFairyBonus, bool>(this.DisplayFairyLabel);
			FrimaEngine.MonoSingleton<FairyManager>.Instance.OnActivateFairyUI -= new System.Action(this.ActivateFairy);
			FrimaEngine.MonoSingleton<FairyManager>.Instance.OnAlpha0Request -= new System.Action(this.Alpha0Request);
			FrimaEngine.MonoSingleton<FairyManager>.Instance.OnAlpha1Request -= new System.Action(this.Alpha1Request);
		}
	}
	private void GameManager_OnGamePausedEvent(bool aPaused) {
		if (aPaused) {
			this.m_FairyAnimator.speed = 0f;
		} else {
			this.m_FairyAnimator.speed = 1f;
		}
		// Timescale 0 when paused, 1 otherwise; it is applied to every MultiSpriteBehavior found
		// under the container at the moment of the event.
		float timeScale = (!aPaused) ? 1f : 0f;
		FrimaEngine.MultiSpriteBehavior[] componentsInChildren = this.m_FairyContainer.GetComponentsInChildren<FrimaEngine.MultiSpriteBehavior>();
		for (int i = 0; i < componentsInChildren.Length; i++) {
			componentsInChildren[i].SetAnimTimeScale(timeScale);
		}
	}
	/// <summary>
	/// Clears every fairy trigger so a trigger left queued from an earlier request cannot fire
	/// after the next one.
	/// </summary>
	private void ResetFairyTriggers() {
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_IN);
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_OUT);
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_MUMBLE);
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_MUMBLE_OUT);
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_BREAKER);
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_CLICK);
	}
	/// <summary>
	/// Does nothing when no fairy power-up is being tracked.
	/// </summary>
	public void HidePowerupFeedback() {
		if (this.m_FairyPowerUp != null) {
			this.m_PowerUpAnimator.ResetTrigger("in");
			this.m_PowerUpAnimator.SetTrigger("out");
		}
	}
	/// <summary>
	/// Replays the "in" feedback and reloads the power-up from PowerUpsManager for the tracked
	/// type.
	/// </summary>
	public void ShowPowerupFeedback() {
		if (this.m_FairyPowerUp != null) {
			this.UpdatePowerFairyBonus(this.m_FairyPowerUp.m_PowerUpType);
		}
	}
	private void Update() {
		if (this.m_FairyPowerUp != null) {
			// Overwrites every frame the label that UpdatePowerFairyBonus set, using the display
			// name and the remaining duration formatted with no decimals, e.g. 7.6 shows as "8".
			this.m_PowerUpFeedbackLabel.text = string.Format("{0} : {1}", FrimaEngine.MonoSingleton<PowerUpsManager>.Instance.GetPowerUpName(this.m_FairyPowerUp.m_PowerUpType), this.m_FairyPowerUp.Duration.ToString("N0"));
			// Once the duration reaches zero the panel plays "out" and tracking stops, so this
			// block stops running until a new power-up bonus arrives.
			if (this.m_FairyPowerUp.Duration <= 0f) {
				this.m_PowerUpAnimator.ResetTrigger("in");
				this.m_PowerUpAnimator.SetTrigger("out");
				this.m_FairyPowerUp = null;
			}
		}
		// Display time counts only while unpaused and while the fairy is active; DisplayFairy
		// resets it and HideFairy or a timeout stops it.
		if (!FrimaEngine.MonoSingleton<GameManager>.Instance.IsGamePaused && this.m_FairyActive) {
			this.m_DisplayedTime += UnityEngine.Time.deltaTime;
			// With the default 20 s timer, the fairy times out after 20 unpaused seconds. If a
			// reward is pending, the timeout waits and is checked again each frame, and the idle
			// breaker no longer plays.
			if (this.m_DisplayedTime >= this.m_DisplayedTimer) {
				if (!FrimaEngine.MonoSingleton<FairyManager>.Instance.IsFairyRewardPending) {
					this.m_FairyActive = false;
					FrimaEngine.MonoSingleton<FairyManager>.Instance.OnFairyTimeout();
				}
			} else {
				this.m_IdleBreakerTime += UnityEngine.Time.deltaTime;
				// Before the timeout, the "breaker" trigger fires every 6 s by default, so at most
				// three breakers play in a 20 s display.
				if (this.m_IdleBreakerTime >= this.m_IdleBreakerTimer) {
					this.m_IdleBreakerTime = 0f;
					this.ResetFairyTriggers();
					this.m_FairyAnimator.SetTrigger(this.FAIRY_TRIGGER_BREAKER);
				}
			}
		}
	}
	/// <summary>
	/// Starts a fresh display window with both timers at zero, so a repeated display restarts the
	/// 20 s countdown.
	/// </summary>
	private void DisplayFairy() {
		this.ResetFairyTriggers();
		this.m_IdleBreakerTime = 0f;
		this.m_DisplayedTime = 0f;
		this.m_FairyActive = true;
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_OUT);
		this.m_FairyAnimator.SetTrigger(this.FAIRY_TRIGGER_IN);
	}
	public void HideFairy() {
		this.m_FairyActive = false;
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_IN);
		this.m_FairyAnimator.SetTrigger(this.FAIRY_TRIGGER_OUT);
	}
	/// <summary>
	/// Taps are ignored unless FairyManager reports a fairy available. The button is then disabled
	/// until the next "activateTrigger" animation event.
	/// </summary>
	public void OnTouchFairyButton() {
		if (FrimaEngine.MonoSingleton<FairyManager>.Instance.IsNextFairyAvailable) {
			FrimaEngine.MonoSingleton<FairyManager>.Instance.ActivateFairyBonus();
			this.m_TriggerButton.isEnabled = false;
		}
	}
	private void ActivateFairy() {
		this.m_FairyAnimator.ResetTrigger(this.FAIRY_TRIGGER_BREAKER);
		this.m_FairyAnimator.SetTrigger(this.FAIRY_TRIGGER_CLICK);
	}
	/// <summary>
	/// Power-up bonuses go to the persistent timed panel; every other bonus type shows the short
	/// instant feedback.
	/// </summary>
	private void DisplayFairyLabel(BaseFairyBonus aFairyBonus, bool aIsAds) {
		PowerUpFairyBonus powerUpFairyBonus = aFairyBonus as PowerUpFairyBonus;
		if (powerUpFairyBonus != null) {
			this.UpdatePowerFairyBonus(powerUpFairyBonus, aIsAds);
		} else {
			this.DisplayInstantFairyBonus(aFairyBonus, aIsAds);
		}
	}
	private void UpdatePowerFairyBonus(PowerUpFairyBonus aFairyBonus, bool aIsAds) {
		this.UpdatePowerFairyBonus(aFairyBonus.m_PowerUpType);
	}
	/// <summary>
	/// The label set here shows the enum name and cooldown only until the next Update, which
	/// rewrites it with the name and remaining duration.
	/// </summary>
	private void UpdatePowerFairyBonus(EPowerUp powerupType) {
		this.m_FairyPowerUp = FrimaEngine.MonoSingleton<PowerUpsManager>.Instance.GetPowerUp(powerupType);
		this.m_PowerUpAnimator.ResetTrigger("out");
		this.m_PowerUpAnimator.SetTrigger("in");
		this.m_PowerUpFeedbackLabel.text = string.Format("{0} : {1}", this.m_FairyPowerUp.m_PowerUpType.ToString(), this.m_FairyPowerUp.Cooldown);
		this.m_PowerUpFeedbackIcon.spriteName = FrimaEngine.MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(this.m_FairyPowerUp.m_CurveId).m_UIIconName;
	}
	private void DisplayInstantFairyBonus(BaseFairyBonus aFairyBonus, bool aIsAds) {
		// A new instant bonus cancels the running timer, so the 2 s window restarts and the
		// earlier "out" never plays over the new label.
		if (this.m_InstantFeedbackTweener != null) {
			DG.Tweening.TweenExtensions.Kill(this.m_InstantFeedbackTweener, false);
			this.m_InstantFeedbackTweener = null;
		}
		this.m_InstantFeedbackAnimator.ResetTrigger("out");
		this.m_InstantFeedbackAnimator.SetTrigger("in");
		this.m_InstantFeedbackLabel.text = aFairyBonus.GetBonusLabel(aIsAds);
		this.SetFairyIcon(aFairyBonus);
		// The tween animates a value nobody reads from 0 to 1 over 2 seconds; it serves only as a
		// timer whose completion plays the "out" trigger and clears the stored tweener.
		this.m_InstantFeedbackTweener = DG.Tweening.TweenSettingsExtensions.OnComplete<DG.Tweening.Tweener>(DG.Tweening.DOTween.To(new DG.Tweening.Core.DOSetter<float>(delegate(float aValue) {
		}), 0f, 1f, 2f), delegate {
			this.m_InstantFeedbackTweener = null;
			this.m_InstantFeedbackAnimator.ResetTrigger("in");
			this.m_InstantFeedbackAnimator.SetTrigger("out");
		});
	}
	/// <summary>
	/// Picks the feedback icon by bonus type: currency bonuses use fixed sprite names, and power-up
	/// and cooldown-reset bonuses use the upgrade icon of that power-up's curve. Other types keep
	/// the previous sprite.
	/// </summary>
	private void SetFairyIcon(BaseFairyBonus aFairyBonus) {
		if (aFairyBonus is HardCurrencyFairyBonus) {
			this.m_InstantFeedbackIcon.spriteName = "ico_currencyhard_UI";
		} else if (aFairyBonus is PowerUpFairyBonus) {
			BasePowerUp powerUp = FrimaEngine.MonoSingleton<PowerUpsManager>.Instance.GetPowerUp((aFairyBonus as PowerUpFairyBonus).m_PowerUpType);
			this.m_InstantFeedbackIcon.spriteName = FrimaEngine.MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(powerUp.m_CurveId).m_UIIconName;
		} else if (aFairyBonus is ResetCDFairyBonus) {
			BasePowerUp powerUp2 = FrimaEngine.MonoSingleton<PowerUpsManager>.Instance.GetPowerUp((aFairyBonus as ResetCDFairyBonus).m_PowerUpType);
			this.m_InstantFeedbackIcon.spriteName = FrimaEngine.MonoSingleton<UpgradeManager>.Instance.GetUpgradeConfig(powerUp2.m_CurveId).m_UIIconName;
		} else if (aFairyBonus is JuiceFairyBonus) {
			this.m_InstantFeedbackIcon.spriteName = "ico_currencysoft_UI";
		}
		// Marks the sprite as changed after the spriteName update.
		this.m_InstantFeedbackIcon.MarkAsChanged();
	}
	private void OnFairyAnimationEvent(string aEvent) {
		switch (aEvent) {
		case "activateTrigger":
			this.m_TriggerButton.isEnabled = true;
			break;
		case "idle":
			// The help screen is requested only while the fairy tutorial is incomplete and no help
			// touch has been recorded; SetupHelpTouch records it once the screen is shown.
			if (!FrimaEngine.MonoSingleton<FTUEManager>.Instance.m_FairyFTUE.IsComplete && this.m_FairyHelpTouch == null) {
				FrimaEngine.MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FairyHelp), new System.Action<FrimaEngine.UIScreen>(this.SetupHelpTouch));
			}
			break;
		case "out":
			this.m_TriggerButton.isEnabled = false;
			break;
		}
	}
	private void SetupHelpTouch(FrimaEngine.UIScreen aScreen) {
		// The Unity object bool check skips a null or destroyed screen, leaving m_FairyHelpTouch
		// unset so a later "idle" event can request it again.
		if (aScreen) {
			this.m_FairyHelpTouch = aScreen.GetComponent<FairyHelpTouch>();
		}
	}
}
public class GameUI : FrimaEngine.UIScreen {
	public delegate void OnChoiceButtonClick();
	public UISprite m_LightningBG;
	public TopHudContainer m_TopHudContainer;
	public FrenzyHUD m_FrenzyHUD;
	public QuickUpgradeContainer m_QuickUpgrade;
	public UIButtonMob m_PauseBlocker;
	public UIButtonMob m_UpgradeMenuBlocker;
	public WalletUI m_WalletUi;
	public FairyHud m_FairyHud;
	public UISprite m_StageSprite;
	public UILabel m_StageLabel;
	public BossBarContainer m_BossContainer;
	private bool m_IsLightningBlink;
	private float m_LightningTimer = 0.6f;
	private float m_LightningTime;
	private EHudState m_HudState;
	private bool m_IsHudShown;
	private FrimaEngine.Coroutine<object> m_SetHudRoutine;
	public bool m_BossDying;
	public UnityEngine.Animator m_DoubleJuiceIAPAnimator;
	public event GameUI.OnChoiceButtonClick OnChoiceButtonClickEvent;
	private void Awake() {
		FrimaEngine.MonoSingleton<GameManager>.Instance.m_GameUI = this;
		// Registering in Awake lets other components reach this screen through GameManager from
		// their own Start calls.
		this.ShowBlocker(false);
	}
	private void Start() {
		FrimaEngine.MonoSingleton<ObjectiveManager>.Instance.OnObjectiveCompleted.Register(new System.Action(this.UpdateObjective), this);
		FrimaEngine.MonoSingleton<ObjectiveManager>.Instance.OnObjectiveUpdated.Register(new System.Action(this.UpdateObjective), this);
		this.UpdateStage();
		this.UpdateObjective();
		// The double-juice animator is enabled only when that purchase buff is already unlocked at
		// start; otherwise Activate2xIapFlag must be called later.
		if (FrimaEngine.MonoSingleton<BuffManager>.Instance.IsBuffUnlocked(FrimaEngine.MonoSingleton<BuffManager>.Instance.GetBuff(ECurveId.IAP_DOUBLE_JUICE))) {
			this.Activate2xIapFlag();
		}
	}
	public void UpdateObjective() {
		if (FrimaEngine.MonoSingleton<ObjectiveManager>.IsInstantiated) {
			this.m_TopHudContainer.UpdateObjective();
		}
	}
	public void OnPause() {
		this.ShowBlocker(false);
		FrimaEngine.MonoSingleton<GameManager>.Instance.Paused(true, "GameUI-Pause");
	}
	public void OnResume() {
		this.ShowBlocker(false);
		FrimaEngine.MonoSingleton<GameManager>.Instance.Paused(false, "GameUI-Pause");
	}
	public void OnWaveEnd() {
		if (FrimaEngine.MonoSingleton<ObjectiveManager>.Instance.Completed && !FrimaEngine.MonoSingleton<SpawnManager>.Instance.IsGrinding) {
		}
	}
	public void OnChoiceButton() {
		if (this.OnChoiceButtonClickEvent != null) {
			this.OnChoiceButtonClickEvent();
			// The delay coroutine is started only when the event has at least one subscriber.
			base.StartCoroutine(this.DelayHideChoiceButton());
		}
	}
	private System.Collections.IEnumerator DelayHideChoiceButton() {
		yield return new UnityEngine.WaitForSeconds(2.5f);
		yield break;
	}
	private void Update() {
		// Both per-frame refreshes wait until GameManager exists and reports itself initialized.
		if (FrimaEngine.MonoSingleton<GameManager>.IsInstantiated && FrimaEngine.MonoSingleton<GameManager>.Instance.Initialized) {
			this.UpdateLightningBlink();
			this.UpdateObjective();
		}
	}
	public void SetBossUI(bool aShow) {
		this.m_BossContainer.SetVisibility(aShow);
		this.TryShowQuickUpgrade(aShow);
	}
	public void SetRegularUI(bool aShow) {
		this.m_TopHudContainer.SetTextContainerVisibility(aShow);
		this.TryShowQuickUpgrade(aShow);
	}
	/// <summary>
	/// Only ever shows the quick-upgrade panel; passing false, or a Hidden HUD state, leaves it as
	/// it is.
	/// </summary>
	private void TryShowQuickUpgrade(bool aShow) {
		if (aShow && this.m_HudState != EHudState.Hidden) {
			this.m_QuickUpgrade.Show();
		}
	}
	/// <summary>
	/// The routine is stored so IsAnimating can report whether the last requested transition is
	/// still running.
	/// </summary>
	public FrimaEngine.Coroutine<object> SetHud(EHudState aState) {
		this.m_SetHudRoutine = FrimaEngine.MonoBehaviourExt.StartCoroutine<object>(this, this.SetHudCoroutine(aState));
		return this.m_SetHudRoutine;
	}
	private System.Collections.IEnumerator SetHudCoroutine(EHudState aState) {
		// Requesting the current state ends at once, so no 1.5 s wait runs and m_BossDying is left
		// as it is.
		if (this.m_HudState == aState) {
			yield break;
		}
		// The new state is recorded before waiting, so a second request for the same state made
		// during the wait returns at once.
		this.m_HudState = aState;
		// The transition waits until the feedback manager is idle so it doesn't overlap a running
		// feedback.
		while (FrimaEngine.MonoSingleton<GameFeedbackManager>.Instance.IsBusy) {
			yield return null;
		}
		switch (aState) {
		case EHudState.Normal:
		case EHudState.Boss:
		case EHudState.Grinding:
			this.m_TopHudContainer.ShowBar();
			// Shows the bar, frenzy and unlocked power-ups only on the hidden-to-shown change.
			// Switching between Normal, Boss and Grinding only calls ShowBar.
			if (!this.m_IsHudShown) {
				this.m_TopHudContainer.SetBarVisibility(true);
				this.m_IsHudShown = true;
				this.m_FrenzyHUD.ShowFrenzy();
				yield return base.GetComponent<PowerupHUD>().ShowUnlocked();
			}
			break;
		case EHudState.Hidden:
			if (this.m_IsHudShown) {
				this.m_QuickUpgrade.StartHideCoroutine();
				this.m_TopHudContainer.SetBarVisibility(false);
				this.m_IsHudShown = false;
				this.m_FrenzyHUD.HideFrenzy();
				yield return base.GetComponent<PowerupHUD>().HideAll();
			}
			break;
		default:
			break;
		}
		// IsAnimating stays true through this 1.5 s wait, so the options and face selector buttons
		// stay blocked for it, and m_BossDying is cleared only after it.
		yield return new UnityEngine.WaitForSeconds(1.5f);
		this.m_BossDying = false;
		yield break;
	}
	public UIButtonMob GetPowerUpButton(ECurveId aCurveId) {
		return base.GetComponent<PowerupHUD>().GetPowerUpButton(aCurveId);
	}
	public UIButtonMob GetOptionMenuButton() {
		return this.m_TopHudContainer.m_OptionButton;
	}
	public void UpdateStage() {
		this.m_StageSprite.spriteName = GameUI.CurrentPlanetSpriteName;
		this.m_StageLabel.text = GameUI.CurrentPlanetStageAsLabel;
	}
	public static string CurrentPlanetStageAsLabel {
		get {
			// The stage label shows "???" during the mega boss wave and the sprite name is empty
			// then.
			if (FrimaEngine.MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave) {
				return "???";
			}
			int faceLevel = FrimaEngine.MonoSingleton<LevelManager>.Instance.FaceLevel;
			string value = GameUI.StageToString(faceLevel);
			return value;
		}
	}
	public static string CurrentPlanetSpriteName {
		get {
			if (FrimaEngine.MonoSingleton<SpawnManager>.Instance.IsInMegaBossWave) {
				return string.Empty;
			}
			LevelDefinition currentLevelDefinition = FrimaEngine.MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition;
			string m_PlanetIconName = currentLevelDefinition.m_PlanetIconName;
			return m_PlanetIconName;
		}
	}
	/// <summary>
	/// Splits a face level into planet and face numbers through LevelManager; planet 3, face 2
	/// gives "3-2".
	/// </summary>
	public static string StageToString(int aCurrentFaceLevel) {
		int num = FrimaEngine.MonoSingleton<LevelManager>.Instance.ToPlanetNumber(aCurrentFaceLevel);
		int num2 = FrimaEngine.MonoSingleton<LevelManager>.Instance.ToFaceNumber(aCurrentFaceLevel);
		return num.ToString() + "-" + num2.ToString();
	}
	/// <summary>
	/// Restarts the blink from full brightness even if one is already running.
	/// </summary>
	public void LightningBlink() {
		this.m_IsLightningBlink = true;
		this.m_LightningTime = 0f;
	}
	public void Activate2xIapFlag() {
		this.m_DoubleJuiceIAPAnimator.enabled = true;
	}
	private void UpdateLightningBlink() {
		if (this.m_IsLightningBlink) {
			this.m_LightningTime += UnityEngine.Time.deltaTime;
			// Time is clamped to the timer so the last frame draws the fully eased value, and the
			// blink then stops updating.
			if (this.m_LightningTime >= this.m_LightningTimer) {
				this.m_LightningTime = this.m_LightningTimer;
				this.m_IsLightningBlink = false;
			}
			// Alpha is one minus a circular ease-out of elapsed time over the 0.6 s timer,
			// starting at 1 when the blink begins.
			this.m_LightningBG.alpha = 1f - Circ.EaseOut(this.m_LightningTime, 0f, 1f, this.m_LightningTimer);
		}
	}
	public bool IsHudShown {
		get {
			return this.m_IsHudShown;
		}
	}
	public QuickUpgradeContainer QuickUpgrade {
		get {
			return this.m_QuickUpgrade;
		}
	}
	/// <summary>
	/// False before the first SetHud call and once the last started routine is done.
	/// </summary>
	public bool IsAnimating {
		get {
			return this.m_SetHudRoutine != null && !this.m_SetHudRoutine.isDone;
		}
	}
	public void ShowBlocker(bool state) {
		this.m_UpgradeMenuBlocker.gameObject.SetActive(state);
	}
	public void ShowOptions() {
		// Options open only when the spawn manager allows the face selector and no HUD transition
		// is running.
		if (FrimaEngine.MonoSingleton<SpawnManager>.Instance.CanOpenFaceSelector && !this.IsAnimating) {
			FrimaEngine.MonoSingleton<ScreenManagerMobs>.Instance.ShowOptions();
			FrimaEngine.MonoSingleton<ScreenManagerMobs>.Instance.SetOptionsSource(EScreen.GameUI);
		}
	}
	public void Button_ClickFaceSelector() {
		if (!this.IsAnimating) {
			FrimaEngine.MonoSingleton<GameManager>.Instance.OnFaceSelectorButton2();
		}
	}
}
public class HardCurrencyWalletMode : CurrencyWalletMode {
	/// <summary>
	/// Created once and reused, so Unregister receives the same delegate instance that was
	/// registered.
	/// </summary>
	private System.Action m_Callback;
	public HardCurrencyWalletMode() {
	}
	public override void OnSelectedMode(WalletUI aWalletUi) {
		if (this.m_Callback == null) {
			// The closure captures the wallet passed on the first selection; later selections
			// reuse it.
			this.m_Callback = delegate {
				this.OnHardCurrencyChanged(aWalletUi);
			};
		}
		if (FrimaEngine.MonoSingleton<CurrencyManager>.IsInstantiated) {
			// The wallet is passed along with the callback on registration.
			FrimaEngine.MonoSingleton<CurrencyManager>.Instance.m_HardCurrencyChanged.Register(this.m_Callback, aWalletUi);
		}
		// The value is drawn right away instead of waiting for the next currency change.
		this.RefreshValue(aWalletUi);
	}
	public override void OnUnselectedMode(WalletUI aWalletUi) {
		if (FrimaEngine.MonoSingleton<CurrencyManager>.IsInstantiated) {
			FrimaEngine.MonoSingleton<CurrencyManager>.Instance.m_HardCurrencyChanged.Unregister(this.m_Callback);
		}
	}
	private void OnHardCurrencyChanged(WalletUI aWalletUi) {
		this.RefreshValue(aWalletUi);
	}
	public override ECurrencyUI CurrencyType {
		get {
			return ECurrencyUI.HARD_CURRENCY;
		}
	}
	/// <summary>
	/// Hands the wallet an action, tagged with this mode's name, that sets the hard-currency icon
	/// and the current amount.
	/// </summary>
	private void RefreshValue(WalletUI aWalletUi) {
		aWalletUi.SetChangeAction(delegate(ChangeWalletArgs x) {
			x.m_Icon.spriteName = aWalletUi.m_HardCurrencySpriteName;
			x.m_Label.text = FrimaEngine.MonoSingleton<CurrencyManager>.Instance.HardCurrency.ToString();
		}, "HardCurrencyWalletMode");
	}
}
public class HiddenWalletMode : WalletMode {
	public HiddenWalletMode() {
	}
	public override ECurrencyUI CurrencyType {
		get {
			return ECurrencyUI.NONE;
		}
	}
	/// <summary>
	/// Hiding is undone on unselection, so the wallet becomes visible again whichever mode comes
	/// next.
	/// </summary>
	public override void OnSelectedMode(WalletUI aWalletUi) {
		aWalletUi.SetWalletVisibility(false);
	}
	public override void OnUnselectedMode(WalletUI aWalletUi) {
		aWalletUi.SetWalletVisibility(true);
	}
}
[System.Serializable]
public struct JuicebarLerpFormulae {
	private const float m_Speed = 16f;
	private const float m_Exp = 9.5f;
	private float m_From;
	private float m_To;
	public float LerpValue {
		get {
			return this.m_From;
		}
	}
	/// <summary>
	/// Only moves the target; LerpValue then moves toward it over the next Update calls.
	/// </summary>
	public void SetLerpTo(float value) {
		this.m_To = value;
	}
	/// <summary>
	/// Jumps straight to a value with no smoothing.
	/// </summary>
	public void SetLerpInstant(float value) {
		this.m_From = value;
		this.m_To = value;
	}
	public void Update() {
		this.m_From = this.Calculate();
	}
	private float Calculate() {
		float num = this.m_To - this.m_From;
		// A gap under 0.0001 (its square root under 0.01) snaps to the target.
		if (UnityEngine.Mathf.Sqrt(num) < 0.01f) {
			return this.m_To;
		}
		// The step is the gap times deltaTime·16·|gap|^(1/9.5), clamped to at most the whole gap.
		// From 0 to 100 at deltaTime 0.016: 100^(1/9.5)≈1.62, so the factor is ≈0.416 and the
		// value moves to ≈41.6.
		float num2 = num * UnityEngine.Mathf.Clamp01(UnityEngine.Time.deltaTime * 16f * UnityEngine.Mathf.Pow(UnityEngine.Mathf.Abs(num), 0.10526316f));
		return this.m_From + num2;
	}
}
public class JuiceWalletMode : CurrencyWalletMode {
	/// <summary>
	/// Last juice amount that was drawn, used by RefreshValue to skip redraws that would look the
	/// same.
	/// </summary>
	private MobUnit? m_LastJuiceValue;
	private System.Action<JuiceGain> m_Callback;
	public JuiceWalletMode() {
	}
	public override void OnSelectedMode(WalletUI aWalletUi) {
		if (this.m_Callback == null) {
			this.m_Callback = delegate(JuiceGain x) {
				this.RefreshValue(aWalletUi);
			};
		}
		// Uses the Unity object bool check on the instance rather than IsInstantiated.
		if (FrimaEngine.MonoSingleton<CurrencyManager>.Instance) {
			FrimaEngine.MonoSingleton<CurrencyManager>.Instance.m_JuiceAdded.Register(this.m_Callback, aWalletUi);
		}
		// Draws once on selection, including the bounce, without comparing against the last value.
		this.ForceRefresh(aWalletUi);
	}
	public override void OnUnselectedMode(WalletUI aWalletUi) {
		// Clears the cached amount on unselection.
		this.m_LastJuiceValue = null;
		if (FrimaEngine.MonoSingleton<CurrencyManager>.Instance) {
			FrimaEngine.MonoSingleton<CurrencyManager>.Instance.m_JuiceAdded.Unregister(this.m_Callback);
		}
	}
	/// <summary>
	/// Records the current amount, then hands the wallet an action, tagged with this mode's name,
	/// that sets the juice icon and amount and bounces the widget.
	/// </summary>
	public void ForceRefresh(WalletUI aWalletUi) {
		if (FrimaEngine.MonoSingleton<CurrencyManager>.IsInstantiated) {
			this.m_LastJuiceValue = new MobUnit?(FrimaEngine.MonoSingleton<CurrencyManager>.Instance.JuiceQuantity);
			if (aWalletUi != null) {
				aWalletUi.SetChangeAction(delegate(ChangeWalletArgs x) {
					x.m_Icon.spriteName = aWalletUi.m_JuiceSpriteName;
					x.m_Label.text = FrimaEngine.MonoSingleton<CurrencyManager>.Instance.JuiceQuantity.ToString();
					x.m_BounceUI.Bounce();
				}, "JuiceWalletMode");
			}
		}
	}
	public override ECurrencyUI CurrencyType {
		get {
			return ECurrencyUI.JUICE;
		}
	}
	public void RefreshValue(WalletUI aWalletUi) {
		if (FrimaEngine.MonoSingleton<CurrencyManager>.IsInstantiated) {
			MobUnit aCurrent = FrimaEngine.MonoSingleton<CurrencyManager>.Instance.JuiceQuantity;
			// Juice-added events redraw only when MobUnit reports a visible change from the cached
			// amount, so small gains don't bounce the widget every time.
			if (MobUnit.IsVisuallyDifferent(this.m_LastJuiceValue, aCurrent)) {
				this.ForceRefresh(aWalletUi);
			}
		}
	}
}
public class ObjectiveVisual : FrimaEngine.UnityBehaviour {
	private const string CHECKMARK_ICON = "Checkmark";
	private const string FAIL_ICON = "Fail";
	public UILabel m_Text;
	public UISprite m_ObjectiveIcon;
	public UISprite m_CompletedIcon;
	public ObjectiveVisual() {
	}
	private void Start() {
		// The completion mark starts empty until SetAsCompleted or SetAsFailed sets it.
		this.m_CompletedIcon.spriteName = string.Empty;
	}
	public void SetAsCompleted() {
		// Completed and failed share the same sprite slot, so the last call wins.
		this.m_CompletedIcon.spriteName = "Checkmark";
	}
	public void SetAsFailed() {
		this.m_CompletedIcon.spriteName = "Fail";
	}
	public void SetObjectiveIcon(string aName) {
		this.m_ObjectiveIcon.spriteName = aName;
	}
	public void SetObjectiveText(string aText) {
		this.m_Text.text = aText;
	}
}
