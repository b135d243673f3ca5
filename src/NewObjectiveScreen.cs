/*
 * Shows the result popup after a face is played. SetCompletions fills the planet and face labels,
 * decides which of the next, next-boss and resume buttons appear, sets the feedback text and
 * starts AnimateStarsGained. AnimateStarsGained builds one DOTween sequence that waits, plays the
 * star gain effect, lights each newly earned star in turn, reveals the score, pauses, then raises
 * the three-star flag. Start pauses the game under the "Objective" key and blurs the view, and
 * StartOutro unpauses with the same key. All button handlers share m_AlreadyClicked, so only the
 * first click acts until SetCompletions clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FrimaEngine;

public class NewObjectiveScreen : UIScreen
{
	/// <summary>
	/// Result for one face, or a boss result. The boss constructor fixes the face number at 6 and
	/// leaves the stars at 0.
	/// </summary>
	public class FaceCompletion
	{
		public int m_Stars;
		public int m_FaceNo;
		public bool m_IsBoss;
		public bool m_BossBeaten;

		public FaceCompletion(int aFaceNo, int aStars)
		{ 
			m_Stars = aStars;
			m_FaceNo = aFaceNo;
		}

		public FaceCompletion(bool aBossBeaten)
		{ 
			m_IsBoss = true;
			m_FaceNo = 6;
			m_BossBeaten = aBossBeaten;
		}
	}

	
	public UILabel m_PlanetNo;
	public UISprite m_PlanetIco;
	public UILabel m_FaceNo;

	public UILabel m_CompletedLabel;
	
	public UILabel m_PlanetCompletionLabel;
	
	public float m_DelayBetweenStarsAnimation;
	public float m_DelayForFirstStarsAnimation;

	public UIButtonMob m_ChangeLvlBtn;
	public UIButtonMob m_ResumeBtn;
	public UIButtonMob m_RetryBtn;
	public UIButtonMob m_NextBtn;
	public UIButtonMob m_NextBossBtn;
	
	public float m_DelayBeforeWow = 1f;
	
	public GameObject m_NewScoreContainer;

	/// <summary>
	/// Set by whichever button handler runs first and cleared in SetCompletions. It stops a double
	/// tap, or a press on two buttons, from starting two navigations.
	/// </summary>
	private bool m_AlreadyClicked;

	public List<Animator> m_StarsAnimators;

	public Animator m_ScreenAnimator;

	/// <summary>
	/// Null when no new result was recorded, as when resuming. AnimateStarsGained checks it to
	/// decide whether to play the failure sound.
	/// </summary>
	private FaceCompletion m_NewProgression;
	
	public void SetCompletions(FaceCompletion aPrev, FaceCompletion aNew)
	{
		m_CompletedLabel.text = MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_OBJECTIVE_COMPLETED"); 

		m_NewScoreContainer.SetActive(false);

		m_ScreenCameras[0].depth = 15f;

		//PLANET
		m_PlanetCompletionLabel.text = MonoSingleton<StarManager>.Instance.GetStarsAtPlanet(MonoSingleton<LevelManager>.Instance.PlanetNumber).ToString() + " / 18";

		m_AlreadyClicked = false;
		
		m_PlanetNo.text = MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_FACE_SELECTOR_PLANET", MonoSingleton<LevelManager>.Instance.PlanetNumber.ToString()) + " - ";
		m_FaceNo.text = MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_OBJECTIVE_FACE_NO", MonoSingleton<LevelManager>.Instance.FaceNumber.ToString()); ;
		m_PlanetIco.spriteName = MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition.m_PlanetIconName;
		m_NewProgression = aNew;

		PlayerProgression last = MonoSingleton<LevelManager>.Instance.PlayerProgression;
		// Looks one step past the current progression. The next buttons appear only when that step
		// exists, is valid and the following face level has no stars yet. The boss button replaces
		// the normal one when that step is a boss.
		PlayerProgression? next = MonoSingleton<LevelManager>.Instance.TryIncrement(new PlayerProgression(last.m_FaceNumber, last.m_PlanetNumber, last.m_IsBoss), 1);
		if (next != null && next.Value.IsValid() && MonoSingleton<StarManager>.Instance.GetStarsAt(MonoSingleton<LevelManager>.Instance.FaceLevel + 1) == 0)
		{
			m_NextBtn.gameObject.SetActive(!next.Value.m_IsBoss);
			m_NextBossBtn.gameObject.SetActive(next.Value.m_IsBoss);
		}
		else
		{
			m_NextBtn.gameObject.SetActive(false);
			m_NextBossBtn.gameObject.SetActive(false);
		}
		
		// No new result means the player is resuming. Only resume is offered, and the current
		// stars are shown with prev equal to new, so nothing animates as gained.
		if (aNew == null)
		{
			m_ResumeBtn.gameObject.SetActive(true);
			m_CompletedLabel.gameObject.SetActive(false);

			if (!aPrev.m_IsBoss)
			{
				AnimateStarsGained(aPrev.m_Stars, aPrev.m_Stars);
			}
		}
		else
		{
			m_ResumeBtn.gameObject.SetActive(false);
			
			if (aPrev.m_IsBoss)
			{
				// The completed label shows only when the boss is beaten in this result and was
				// not beaten before.
				if (aNew.m_IsBoss && !aPrev.m_BossBeaten && aNew.m_BossBeaten )
				{
					m_CompletedLabel.gameObject.SetActive(true);
				}
				else
				{
					m_CompletedLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				// The completed label is hidden when the new result earned no stars.
				m_CompletedLabel.gameObject.SetActive(aNew.m_Stars > 0);
				m_CompletedLabel.GetComponentInParent<Transform>().gameObject.SetActive(aNew.m_Stars > 0);
			
				AnimateStarsGained(aPrev.m_Stars, aNew.m_Stars);
			}
		}
		
		
		// Picks feedback by the new star count: 1 gives the completed string, 2 the not-bad
		// string, and any other count, 0 or 3 included, the perfect string.
		if (aNew == null)
		{
			m_CompletedLabel.text = "";
			m_CompletedLabel.GetComponentInParent<Transform>().gameObject.SetActive(false);		
		}
		else if (!aNew.m_IsBoss)
		{
			if (aNew.m_Stars == 1)
			{
				m_CompletedLabel.text = (MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_OBJECTIVE_COMPLETED"))  ;
			}
			else if (aNew.m_Stars == 2)
			{
				m_CompletedLabel.text = MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_OBJECTIVE_NOT_BAD");
			}
			else
			{
				m_CompletedLabel.text = MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_FEEDBACK_PERFECT");
			}
		}
	}
	
	/// <summary>
	/// Builds one sequence in this order: initial delay, gain effect, one callback and delay per
	/// newly earned star, score reveal, wow delay, three-star flag. Stars below aPrevStars go
	/// straight to lit idle and stars at or past aNewValues to empty idle; only the ones between
	/// are animated. For example, with prev 1, new 3 and three animators, star 0 idles lit while
	/// stars 1 and 2 start empty and light one after the other.
	/// </summary>
	public void AnimateStarsGained(int aPrevStars, int aNewValues)
	{
		Sequence s = DOTween.Sequence();
		
		s.AppendInterval(m_DelayForFirstStarsAnimation);

		if(aPrevStars < aNewValues)
		{
			s.AppendCallback(	() => {
										GameFeedbackManager gF = MonoSingleton<GameFeedbackManager>.Instance;
										
										// Before is derived from the current total minus this
										// gain, read when the callback fires. With 40 stars now
										// and a gain from 1 to 3, the effect shows 38 going to 40.
										StarGain starGained = new StarGain() { 
                                            StarsAfter = MonoSingleton<StarManager>.Instance.CurrentStars, 
                                            StarsBefore = MonoSingleton<StarManager>.Instance.CurrentStars - (aNewValues - aPrevStars) 
                                        };

										gF.ShowCurrencyFx(starGained, new CurrencyFxParams() { MWalletType = WalletType.FaceSelector }); 

										AudioController.Play(ESFXs.UI_FaceSelectorStars2_Window.ToString());
									}
		);
		}
		else 
		{
			// With no gain, the failure sound plays only for a fresh result under three stars,
			// never when resuming.
			if(aNewValues < 3 && m_NewProgression != null)
			{
				AudioController.Play(ESFXs.UI_FailingAFace.ToString());
			}
		}
		
		for (int i = 0; i < m_StarsAnimators.Count; i ++)
		{
			if (i < aPrevStars)
			{
				m_StarsAnimators[i].Play("UI_anim_Star_Active_Idle");
			}
			else if (i < aNewValues)
			{
				// Copies the loop index so each callback lights its own star instead of the loop's
				// final value.
				int j = i;
				m_StarsAnimators[i].Play("UI_anim_Star_Empty_Idle");
				s.AppendCallback(() => {
					// The callback runs later in the sequence, so the list and the animator are
					// checked again at that point.
					if (m_StarsAnimators != null && m_StarsAnimators.Count > j && m_StarsAnimators[j] != null)
					{
						m_StarsAnimators[j].Play("UI_anim_Star_Active");
					}
				});
				s.AppendInterval(m_DelayBetweenStarsAnimation);
				
			}
			else
			{
				m_StarsAnimators[i].Play("UI_anim_Star_Empty_Idle");
			}
		}


		if (aPrevStars < aNewValues)
		{
			// Show the score
			s.AppendCallback(() => {
										if (m_NewScoreContainer != null)
										{
											m_NewScoreContainer.SetActive(true);
										}
				});
		}
		
		// The wow delay is appended whether or not a three-star flag follows it.
		s.AppendInterval(m_DelayBeforeWow);
		
		if (aNewValues == 3)
		{
			s.AppendCallback(() => {
										if (m_ScreenAnimator != null)
										{
											m_ScreenAnimator.SetBool("3Stars", true);
										}
			});
		}
		
		s.Play();
	}

	private bool IsLevelCompleted
	{
		get
		{
			return (m_NewProgression != null);
		}
	}

	/// <summary>
	/// The first guarded click hides this screen and returns to the face selector using the in-game
	/// fade delay.
	/// </summary>
	public void OnChangeLevelClic()
	{
        if (!m_AlreadyClicked)
        {
            m_AlreadyClicked = true;
				
			MonoSingleton<ScreenManagerMobs>.Instance.HideNewObjectiveScreen();

            MonoSingleton<GameManager>.Instance.OnNewSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector From InGame"]);
		}
	}
    
	public void OnRetryClic()
	{
        if (!m_AlreadyClicked)
        {
            m_AlreadyClicked = true;
				
			MonoSingleton<ScreenManagerMobs>.Instance.HideNewObjectiveScreen();

			// Retry goes through the selector path with the current progression unchanged.
			MonoSingleton<GameManager>.Instance.ChangePlanetAndGoToNewSelector(MonoSingleton<LevelManager>.Instance.PlayerProgression);
		}
	}
	
	public void OnResumeClic()
	{
        if (!m_AlreadyClicked)
        {
            m_AlreadyClicked = true;
				
			MonoSingleton<ScreenManagerMobs>.Instance.HideNewObjectiveScreen();

            MonoSingleton<GameManager>.Instance.ShowGameUI();
            MonoSingleton<GameManager>.Instance.m_GameUI.m_QuickUpgrade.Show();
		}
	}

	

	public void OnNextBossClic()
	{
		if (!m_AlreadyClicked)
		{
			m_AlreadyClicked = true;

			PlayNext();
		}
	}

	/// <summary>
	/// Recomputes the next progression instead of reusing the one from SetCompletions. The screen
	/// is hidden before the null check, so when no next step exists only the popup remains.
	/// </summary>
	private void PlayNext()
	{
		
		MonoSingleton<ScreenManagerMobs>.Instance.HideNewObjectiveScreen();

		PlayerProgression last = MonoSingleton<LevelManager>.Instance.PlayerProgression;
		
		PlayerProgression? next = MonoSingleton<LevelManager>.Instance.TryIncrement(new PlayerProgression(last.m_FaceNumber, last.m_PlanetNumber, last.m_IsBoss), 1);
		
		if (next == null)
		{
			MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup("Oops", "Next level is not available for you yet!", "Ok", null, null);
			return;
		}

		MonoSingleton<GameManager>.Instance.ChangePlanetAndGoToNewSelector(next.Value);
	}

	public void OnNextClic()
	{
        if (!m_AlreadyClicked)
        {
            m_AlreadyClicked = true;

			PlayNext();
		}
	}

	protected void OnDestroy()
	{
        // Touches the game manager only when an instance exists, and resets blur with a first
        // argument of 0 where ScreenIntro passes the camera manager's blur strength.
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            MonoSingleton<GameManager>.Instance.BlurIn(0f, 1, 1f);
        }
	}

	void Start()
	{
		// Pauses under the "Objective" key, which StartOutro releases, then hides the game UI as a
		// coroutine and re-blurs at 4.
		MonoSingleton<GameManager>.Instance.Paused(true, "Objective");
		StartCoroutine(MonoSingleton<GameManager>.Instance.HideGameUI());

        MonoSingleton<GameManager>.Instance.BlurOut();
        MonoSingleton<GameManager>.Instance.BlurIn(4, 1, 1f);
	}
	
	void Update()
	{
		
	}

	public override Coroutine StartIntro()
	{
		return StartCoroutine(ScreenIntro());
	}

	private IEnumerator ScreenIntro()
	{
        MonoSingleton<GameManager>.Instance.BlurIn(MonoSingleton<CameraManager>.Instance.m_BlurStrength, 1, MonoSingleton<CameraManager>.Instance.m_BlurDelays["Objective In"]);

        yield return null;
	}
	
	public override Coroutine StartOutro()
	{
		// Unpauses with the same key Start used and returns no coroutine for the outro.
		MonoSingleton<GameManager>.Instance.Paused(false, "Objective");

			return null;
	}
}
