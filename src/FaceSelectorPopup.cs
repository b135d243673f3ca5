/*
 * Shows a planet's six faces and its boss, plays an intro animation chosen from how the last wave
 * ended, then lets the player browse planets and faces before choosing Play or Cancel. OnShowPopup
 * stores the infos, registers the animation-event handlers and calls PlayStartAnimation, which
 * starts one coroutine; each coroutine waits while the popup is paused and finishes by calling
 * OnAnimationEnd, which unlocks the buttons. Every button checks CanPressAnyButton. Every exit
 * goes through AnimateCloseScreen, which stores the result and plays the out animation; the
 * "outDone" event then calls CloseScreen, which delivers that result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using UnityEngine;
using DG.Tweening;

public class FaceSelectorPopup : MobsPopup
{
	public UIButton				m_NewSelector;
	public MobsEvent<FaceSelectorResult> m_FaceSelectionDone;
	public WalletUI				m_Wallet;

	public UILabel				m_PlanetLabel;
	public UILabel				m_FaceLabel;

	public List<FaceSelectorPlanetIcon> m_PlanetIcons;
	public FaceSelectorBossIcon m_BossIcon;
	public FaceSelectorCurrentStars m_CurrentStars;

	private FaceSelectorIcon	m_CurrentIcon;

	public AnimationEventReceiver m_PopupAnimationReceiver;
	public AnimationEventReceiver m_BossIconAnimationReceiver;

	public Animator				m_FaceSelectorAnimator;
	public Animator				m_LeftPlanetArrowAnimator;
	public Animator				m_RightPlanetArrowAnimator;
	public Animator				m_StarCounterAnimator;

	public UIButton				m_RetryButton;
	public UILabel				m_RetryButtonLabel;
	public UIButton				m_NextButton;
	public UILabel				m_NextButtonLabel;
	public UILabel				m_StarCounterLabel;

	public UIButton				m_CloseButton;

	/// <summary>
	/// Static, so pause ids are shared by every instance of the popup and keep counting up; it is
	/// never reset.
	/// </summary>
	static int m_PauseId;
	/// <summary>
	/// Ids returned by Pause that have not been released yet; m_Pause is true while any remain.
	/// </summary>
	List<int> m_Pausers = new List<int>();

	private FaceSelectorInfos			m_Infos;
	private PlayerProgression			m_SelectedProgression;
	private FaceSelectorResult			m_Result;
	public static MobsEvent<FaceSelectorPopup, FaceSelectorInfos>	m_OnFaceSelectorOpen;

	private bool						m_IsScreenClosing = false;
	private bool						m_IsDoingPlanetChange = false;
	private bool						m_IsDoingInitialAnim = false;
	private bool						m_SetProgressionBossAnim = false;
	private bool						m_Pause;

	/// <summary>
	/// Buttons are blocked while the popup closes, while the intro animation runs and during the
	/// 0.75 s planet change.
	/// </summary>
	bool CanPressAnyButton
	{
		get { return !m_IsScreenClosing && !m_IsDoingInitialAnim && !m_IsDoingPlanetChange; }
	}
	
	public override bool CanBack
	{
		get { return false; }
	}
	
	protected override void		OnShowPopup(object a_Infos)
	{
		m_Infos = (FaceSelectorInfos)a_Infos;
		SetProgression(m_Infos.m_LastProgression, true, false);

		// Listeners get the popup before PlayStartAnimation runs, so a Pause call made here holds
		// the intro coroutines at their m_Pause wait loops.
		m_OnFaceSelectorOpen.Invoke(this, m_Infos);
		m_StarCounterAnimator.SetTrigger("In");

		// Both receivers route to OnAnimationEvent; the "outDone" event is the only path to
		// CloseScreen.
		m_PopupAnimationReceiver.m_Event.Register(OnAnimationEvent, this);
		m_BossIconAnimationReceiver.m_Event.Register(OnAnimationEvent, this);

		m_Wallet.StarStarsCurrencyMode();

		// Button_Close and BackButton check m_AllowBacking again, so the flag gates both the close
		// button and the back key.
		if (m_Infos.m_AllowBacking)
		{
			BackButtonManager.Add(this, () => BackButton());
			m_CloseButton.gameObject.SetActive(true);
		}

		PlayStartAnimation();
	}

	/// <summary>
	/// Each call returns a distinct id. For example, two calls return 0 and 1; Unpause(0) leaves
	/// m_Pause true until Unpause(1) also runs.
	/// </summary>
	public int Pause()
	{
		var currentPauseId = m_PauseId;
		m_PauseId++;

		m_Pausers.Add(currentPauseId);
		m_Pause = true;
		return currentPauseId;
	}

	public void Unpause(int aPauseId)
	{
		// Removing an id that is not held changes nothing; m_Pause is recomputed from the
		// remaining count.
		m_Pausers.Remove(aPauseId);
		m_Pause = m_Pausers.Count > 0;
	}

	private void PlayStartAnimation()
	{
		m_IsDoingInitialAnim = true;

		// SeeBoss marks the boss as seen before the animation plays, so a later opening will not
		// replay the unlock.
		bool playBossUnlock = LevelManager.Instance.IsBossAvailable(m_Infos.m_CurrentProgression) && !LevelManager.Instance.HasBossBeenSeen(m_Infos.m_CurrentProgression);
		if (playBossUnlock)
		{
			LevelManager.Instance.SeeBoss(m_Infos.m_CurrentProgression);
		}

		// MobWave plays win, fail or nothing. BossWave plays fail or nothing. Any other wave type
		// plays the boss unlock alone, or nothing.
		if (m_Infos.m_WaveType == WaveType.MobWave)
		{
			PlayMobWaveAnim(playBossUnlock);
		}
		else if (m_Infos.m_WaveType == WaveType.BossWave)
		{
			PlayBossWaveAnim(playBossUnlock);
		}
		else if (playBossUnlock)
		{
			PlayBossUnlockAlone();
		}
		else
		{
			// This still runs as a coroutine so it can wait out a pause before calling
			// OnAnimationEnd.
			StartCoroutine(PlayNoAnimation());
		}

	}

	/// <summary>
	/// Closes with a Cancel result like Button_Close, but without the CanPressAnyButton or
	/// m_AllowBacking checks. It also starts the world UI animation, using the fade delay stored
	/// under "FaceSelector From InGame".
	/// </summary>
	public void OnNewSelectorclic()
	{
		FaceSelectorResult result = new FaceSelectorResult();
		{
			result.m_Popup = this;
			result.m_PlayerProgression = m_SelectedProgression;
			result.m_Action = FaceSelectorAction.Cancel;
		}

		AnimateCloseScreen(result);
		WorldManager.Instance.AnimateUI();
		GameManager.Instance.OnNewSelector(CameraManager.Instance.m_FadeDelays["FaceSelector From InGame"]);
	}


	private void PlayMobWaveAnim(bool playBossUnlock)
	{
		// Stars gained take precedence; the fail branch is reached only when no stars were gained.
		if (m_Infos.m_StarsGainedFace > 0)
		{
			if (playBossUnlock)
			{
				StartCoroutine(PlayWinThenBossAnim(OnAnimationEnd));
			}
			else
			{
				StartCoroutine(PlayWinAnim(true, OnAnimationEnd));
			}
		}
		else if (m_Infos.m_FailedMobWave)
		{
			if (playBossUnlock)
			{
				StartCoroutine(PlayFailThenBossAnim(OnAnimationEnd));
			}
			else
			{
				StartCoroutine(PlayFailAnimation(OnAnimationEnd));
			}
		}
		else
		{
			StartCoroutine(PlayNoAnimation());
		}
	}

	private void PlayBossWaveAnim(bool playBossUnlock)
	{
		// When the boss was beaten, PlayNoAnimation runs and playBossUnlock has no effect in this
		// branch.
		if (m_Infos.m_FailedBoss)
		{
			if (playBossUnlock)
			{
				StartCoroutine(PlayFailThenBossAnim(OnAnimationEnd));
			}
			else
			{
				StartCoroutine(PlayFailAnimation(OnAnimationEnd));
			}
		}
		else
		{
			StartCoroutine(PlayNoAnimation());
		}

	}

	private void PlayBossUnlockAlone()
	{
		// Shows the current face first. The boss progression then replaces
		// m_Infos.m_CurrentProgression, and m_SetProgressionBossAnim makes OnBossAnimEnded select
		// the boss once "bossAnimationDone" fires.
		SetProgression(m_Infos.m_CurrentProgression, true, true);
		
		var bossProgression = LevelManager.Instance.TryCreateBossWaveProgression(m_Infos.m_CurrentProgression);
		if (bossProgression.HasValue)
		{
			m_Infos.m_CurrentProgression = bossProgression.Value;
			m_SetProgressionBossAnim = true;
			StartCoroutine(PlayBossAnimation(OnAnimationEnd));
			return;
		}
	}
	
	private IEnumerator PlayNoAnimation()
	{
		SetProgression(m_Infos.m_CurrentProgression, true, false);
		while(m_Pause)
		{
			yield return null;
		}
		m_CurrentStars.RefreshState(m_Infos.m_CurrentProgression, false);
		OnAnimationEnd();
	}

	/// <summary>
	/// Waits for the pause to end, then polls IsPlayingAnim until the boss icon's unlock animation
	/// stops.
	/// </summary>
	private IEnumerator PlayBossAnimation(System.Action aOnDone)
	{
		while(m_Pause)
		{
			yield return null;
		}
		m_BossIcon.PlayUnlockAnimation();
		while (m_BossIcon.IsPlayingAnim)
		{
			yield return null;
		}

		FunctionUtil.SafeInvoke(aOnDone);
	}

	/// <summary>
	/// Starts on m_LastProgression with the wallet counting from StarsBefore, and calls
	/// aOnProgressionSet before any pause wait. The stars stay hidden for 1.6 s under the "Win"
	/// trigger, then replay their sequence. After a 0.85 s hold and the currency effect, it moves
	/// to m_CurrentProgression if aSetProgression is set.
	/// </summary>
	private IEnumerator PlayWinAnim(bool aSetProgression, System.Action aOnDone, System.Action aOnProgressionSet = null)
	{
		if (m_Infos.m_StarsGainedFace > 0)
		{
			m_Wallet.StartAnimation(ECurrencyUI.STAR, new List<string> {CalculateStarGain.StarsBefore.ToString()});
		}

		SetProgression(m_Infos.m_LastProgression, true, false);
		FunctionUtil.SafeInvoke(aOnProgressionSet);
		while(m_Pause)
		{
			yield return null;
		}

		m_FaceSelectorAnimator.SetTrigger("Win");
		m_CurrentStars.SetActive(false);
		AudioController.Play(ESFXs.UI_FaceSelectorStars2_Window.ToString());
		yield return new WaitForSeconds(1.6f);
		m_CurrentStars.SetActive(true);

		m_CurrentStars.RefreshState(m_Infos.m_LastProgression, true);
		while (!m_CurrentStars.IsSequenceDone)
		{
			yield return null;
		}

        yield return new WaitForSeconds(0.85f);

		yield return StartCoroutine(TryPlayCurrencyFx(CalculateStarGain));

		if (aSetProgression)
		{
			SetProgression(m_Infos.m_CurrentProgression);
		}
		FunctionUtil.SafeInvoke(aOnDone);
	}

	/// <summary>
	/// Treats CurrentStars as already including the gain. For example, with 30 current stars and 3
	/// gained, StarsBefore is 27 and StarsAfter is 30.
	/// </summary>
	private StarGain CalculateStarGain{
		get {
            return new StarGain
            {
                StarsAfter = MonoSingleton<StarManager>.Instance.CurrentStars,
                StarsBefore = MonoSingleton<StarManager>.Instance.CurrentStars - m_Infos.m_StarsGainedFace
            };
        }
	}

	/// <summary>
	/// Waits while the feedback manager is busy, capped at one second of wall-clock time through
	/// DateTime.Now, which is not affected by Unity's time scale.
	/// </summary>
	private IEnumerator TryPlayCurrencyFx(StarGain gain)
	{
		if (m_Infos.m_StarsGainedFace > 0)
		{
			var start = DateTime.Now;
			var delay = TimeSpan.FromSeconds(1);
			CurrencyFxParams aParams = new CurrencyFxParams();
			{
				aParams.MWalletType = WalletType.FaceSelector;
			}

			GameFeedbackManager.Instance.ShowCurrencyFx(gain, aParams);

			while (GameFeedbackManager.Instance.IsBusy && DateTime.Now - start < delay) yield return null;

			if (DateTime.Now - start >= delay)
			{
				yield break;
			}
		}
		else
		{
			yield return new WaitForSeconds(0);
		}
	}

	/// <summary>
	/// PlayWinAnim gets false so it does not change the progression itself; the boss event does
	/// that through m_SetProgressionBossAnim. The callback shows the boss icon locked right after
	/// the last progression is applied, before the unlock plays.
	/// </summary>
	private IEnumerator PlayWinThenBossAnim(System.Action aOnDone)
	{
		m_SetProgressionBossAnim = true;
		yield return StartCoroutine(
            PlayWinAnim(
                false,
                null,
                () => m_BossIcon.ShowLockedIcon()));
		yield return new WaitForSeconds(0.15f);
		yield return StartCoroutine(PlayBossAnimation(null));

		FunctionUtil.SafeInvoke(aOnDone);
	}

	/// <summary>
	/// Shows the current progression with an animated star refresh, then waits a fixed 2.75 s for
	/// the "Fail" animation.
	/// </summary>
	private IEnumerator PlayFailAnimation(System.Action aOnDone)
	{
		SetProgression(m_Infos.m_CurrentProgression, true, false);
		while (m_Pause)
		{
			yield return null;
		}

		m_CurrentStars.RefreshState(m_Infos.m_CurrentProgression, true);
		m_FaceSelectorAnimator.SetTrigger("Fail");
		AudioController.Play(ESFXs.UI_FailingAFace.ToString());
		
		yield return new WaitForSeconds(2.75f);

		FunctionUtil.SafeInvoke(aOnDone);
	}

	/// <summary>
	/// m_SetProgressionBossAnim is not set on this path, so OnBossAnimEnded leaves the selection
	/// unchanged.
	/// </summary>
	private IEnumerator PlayFailThenBossAnim(System.Action aOnDone)
	{
		yield return StartCoroutine(PlayFailAnimation(null));
		yield return new WaitForSeconds(0.15f);
		yield return StartCoroutine(PlayBossAnimation(null));

		FunctionUtil.SafeInvoke(aOnDone);
	}

	private void OnBossAnimEnded()
	{
		if (m_SetProgressionBossAnim)
		{
			// aCheck is false, so the icons refresh even when the progression is already selected.
			SetProgression(m_Infos.m_CurrentProgression, false);
		}

	}

	/// <summary>
	/// "winDone" and "failDone" do nothing; the coroutines time the intro with their own waits
	/// instead.
	/// </summary>
	public void OnAnimationEvent(string aEvent)
	{
		switch (aEvent)
		{
			case "winDone":
				break;
			case "failDone":
				break;
			case "bossAnimationDone":
				m_BossIcon.OnUnlockAnimationEnd();
				OnBossAnimEnded();
				break;
			case "outDone":
				CloseScreen();
				break;
			case "enableShake":
				m_BossIcon.EnableShake();
				AudioController.Play(ESFXs.Sfx_Map_BigMonster_Appear.ToString());
				break;
			case "disableShake":
				m_BossIcon.DisableShake();
				break;
			case "playBossUnlockSound":
				AudioController.Play(ESFXs.SFX_GUI_Select_SelectArtifact.ToString());
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Requires a MobsPopupFairySounds component on the same GameObject. Clearing the flag here is
	/// what first enables the buttons.
	/// </summary>
	private void OnAnimationEnd()
	{
		GetComponent<MobsPopupFairySounds>().StartTalk();
		m_IsDoingInitialAnim = false;
	}

    protected override bool AttemptToClosePopup()
    {
        return true;
    }
	
	private void SetProgression(PlayerProgression aPlayerProgression, bool aCheck = true, bool playAnims = true)
	{
		// With aCheck set, selecting the current progression again does nothing at all.
		if (m_SelectedProgression == aPlayerProgression && aCheck) return;
		m_SelectedProgression = aPlayerProgression;
		
		PlayerProgression leftPlanetProgression = PlayerProgression.AddPlanet(aPlayerProgression, -1);
		PlayerProgression rightPlanetProgression = PlayerProgression.AddPlanet(aPlayerProgression, 1);
		
		SelectIcon(aPlayerProgression);

		m_BossIcon.RefreshState(aPlayerProgression);
		if (playAnims)
		{
			// The star display is refreshed without its sequence only when playAnims is true;
			// otherwise it keeps its current state.
			m_CurrentStars.RefreshState(m_SelectedProgression, false);
		}

		// Face numbers are 1 to 6, so m_PlanetIcons needs at least six entries; each icon gets the
		// selected progression with its own face number.
		for (int i = 0; i < 6; i++)
		{
			PlayerProgression prog = m_SelectedProgression;
			prog.m_FaceNumber = i + 1;
			m_PlanetIcons[i].RefreshState(prog);
		}

		m_LeftPlanetArrowAnimator.gameObject.SetActive(LevelManager.Instance.IsPlanetAvailable(leftPlanetProgression));
		// The right arrow depends on the furthest accessible planet. For example, with planet 3
		// selected, it is hidden when the furthest is 3 and shown when it is 4.
		m_RightPlanetArrowAnimator.gameObject.SetActive(StarManager.Instance.FurthestAcceessiblePlanet >= rightPlanetProgression.m_PlanetNumber);
	}

	public void Button_NextPlanet()
	{
		if (!CanPressAnyButton) return;
		ChangePlanet(1);
	}

	public void Button_PreviousPlanet()
	{
		if (!CanPressAnyButton) return;
		ChangePlanet(-1);
	}

	private void ChangePlanet(int aValueToAdd)
	{
		// If no mob wave exists on the target planet, nothing happens. Otherwise "Out" plays at
		// once, and the selection switches after the 0.75 s interval, which also unblocks the
		// buttons.
		PlayerProgression progression = PlayerProgression.AddPlanet(m_SelectedProgression, aValueToAdd);
		PlayerProgression? newProgression = LevelManager.Instance.TryCreateMobWaveProgression(progression);
		if (newProgression != null)
		{
			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(0.75f);
			seq.OnComplete(() => 
			               {
				DeselectAllIcons();
				SetProgression(newProgression.Value);
				m_IsDoingPlanetChange = false;
			});

			m_FaceSelectorAnimator.SetTrigger("Out");
			m_IsDoingPlanetChange = true;
		}
	}

	public void Button_Face0()
	{
		if (!CanPressAnyButton) return;
		SelectFace(0);
	}

	public void Button_Face1()
	{
		if (!CanPressAnyButton) return;
		SelectFace(1);
	}

	public void Button_Face2()
	{
		if (!CanPressAnyButton) return;
		SelectFace(2);
	}

	public void Button_Face3()
	{
		if (!CanPressAnyButton) return;
		SelectFace(3);
	}

	public void Button_Face4()
	{
		if (!CanPressAnyButton) return;
		SelectFace(4);
	}

	public void Button_Face5()
	{
		if (!CanPressAnyButton) return;
		SelectFace(5);
	}

	/// <summary>
	/// Button indices are 0-based and face numbers 1-based: Button_Face0 selects face 1. Faces for
	/// which no mob wave can be created are ignored.
	/// </summary>
	private void SelectFace(int aFaceIndex)
	{
		PlayerProgression progression = m_SelectedProgression;
		progression.m_FaceNumber = aFaceIndex + 1;
		PlayerProgression? newProgression = LevelManager.Instance.TryCreateMobWaveProgression(progression);
		if (newProgression != null)
		{
			SetProgression(newProgression.Value);
		}
	}

	public void Button_Boss()
	{
		if (!CanPressAnyButton) return;
		PlayerProgression? newProgression = LevelManager.Instance.TryCreateBossWaveProgression(m_SelectedProgression);
		if (newProgression != null)
		{
			SetProgression(newProgression.Value);
		}
	}

	public void Button_Retry()
	{
		if (!CanPressAnyButton) return;
		// Retry replays the progression given in the infos, not the one currently selected.
		Play(m_Infos.m_RetryProgression);
	}

	public void Button_Next()
	{
		if (!CanPressAnyButton) return;
		Play(m_SelectedProgression);
	}

	public void Button_Close()
	{
		if (!CanPressAnyButton || !m_Infos.m_AllowBacking) return;
		FaceSelectorResult result = new FaceSelectorResult();
		{
			result.m_Popup = this;
			result.m_PlayerProgression = m_SelectedProgression;
			result.m_Action = FaceSelectorAction.Cancel;
		}
		AnimateCloseScreen(result);
	}

	public bool BackButton()
	{
		// Returns false when the press is ignored and true when closing begins.
		if (!CanPressAnyButton || !m_Infos.m_AllowBacking) return false;
		FaceSelectorResult result = new FaceSelectorResult();
		{
			result.m_Popup = this;
			result.m_PlayerProgression = m_SelectedProgression;
			result.m_Action = FaceSelectorAction.Cancel;
		}
		AnimateCloseScreen(result);
		return true;
	}

	private void Play(PlayerProgression aPlayerProgression)
	{
		FaceSelectorResult result = new FaceSelectorResult();
		{
		    result.m_Popup = this;
			result.m_PlayerProgression = aPlayerProgression;
			result.m_Action = FaceSelectorAction.Play;
		}
		AnimateCloseScreen(result);
	}

	private void SelectIcon(PlayerProgression aProgression)
	{
		// Boss progressions select the boss icon; other progressions select the icon at
		// m_FaceNumber - 1. Selecting the icon that is already current does nothing.
		if (aProgression.m_IsBoss)
		{
			if (m_CurrentIcon != m_BossIcon)
			{
				DeselectAllIcons();
				m_CurrentIcon = m_BossIcon;
				m_BossIcon.Select();
			}
		}
		else
		{
			FaceSelectorPlanetIcon icon = m_PlanetIcons[aProgression.m_FaceNumber - 1];

			if (m_CurrentIcon != icon)
			{
				DeselectAllIcons();
				m_CurrentIcon = icon;
				icon.Select();
			}
		}
	}

	private void DeselectAllIcons()
	{
		// Only a held icon is deselected; the reference is then cleared so SelectIcon sees a
		// change.
		if (m_CurrentIcon)
		{
			m_CurrentIcon.Deselect();
			m_CurrentIcon = null;
		}
	}

	/// <summary>
	/// The result is only stored here; it is delivered when the "outDone" event arrives. A second
	/// call before then overwrites it.
	/// </summary>
	private void AnimateCloseScreen(FaceSelectorResult aResult)
	{
		m_Result = aResult;
		m_IsScreenClosing = true;
		m_FaceSelectorAnimator.SetTrigger("Popup_Out");
		m_StarCounterAnimator.SetTrigger("Out");
	}
	
	private void CloseScreen()
	{
		// Listeners receive the result before the screen is hidden.
		m_FaceSelectionDone.Invoke(m_Result);
		ScreenManager.Instance.HideScreen(this);
	}

	void Update()
	{
		// The labels are rebuilt every frame from m_SelectedProgression, so they follow any
		// selection change without explicit refresh calls.
		m_PlanetLabel.text = LocManager.Instance.GetString(LocSection.POPUP.ToString(), "FACE_SELECTOR_CURRENT_PLANET", m_SelectedProgression.m_PlanetNumber.ToString());
		if (m_SelectedProgression.m_IsBoss)
		{
			m_FaceLabel.text = LocManager.Instance.GetString(LocSection.POPUP.ToString(), "FACE_SELECTOR_BOSS_FIGHT");
		} else {
			m_FaceLabel.text = LocManager.Instance.GetString(LocSection.POPUP.ToString(), "FACE_SELECTOR_CURRENT_FACE", m_SelectedProgression.m_FaceNumber.ToString());
		}
	}
}
