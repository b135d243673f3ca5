/*
 * Drives the planet face-selection screen. On Start it fills the planet labels, boss lock state
 * and star counts from the singleton managers. It also registers for the world's planet-moved
 * event and starts a coroutine that fades the widgets in and then shows the main screen as an
 * overlay. Once the fade has finished and the main screen is known, Update turns mouse or touch
 * drags into world rotation and counts down a delay before animating the play button in.
 * OnPlanetMoved places the face labels and moves the selection highlight, while OnClickPlay sets
 * the player progression and hands control to the game.
 */
using UnityEngine;
using FrimaEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MainLevelSelector : UIScreen 
{
	/// <summary>
	/// Screen position where the current press began; drag offsets are measured from it.
	/// </summary>
	Vector2 m_MouseDownPos = Vector2.zero;
	/// <summary>
	/// Pointer position from the previous frame of a drag; each frame's rotation uses the movement
	/// since then.
	/// </summary>
	Vector2 m_MouseCurrPos = Vector2.zero;
	
	/// <summary>
	/// True while a press that did not start on a button is tracked across frames.
	/// </summary>
	bool m_WasDown = false;
	
	/// <summary>
	/// Press start time and largest per-axis offset so far; both go to StoppedDrag and decide
	/// whether a release restarts the play delay.
	/// </summary>
	DateTime m_TimeOnDown = DateTime.MinValue;
	Vector2 m_MaxDistanceOnDrag = Vector2.zero;
	
	public UILabel m_PlanetNo = null;
	public UILabel m_PlanetProgression = null;
	public UILabel m_CurrentPlanetName = null;
	public UILabel m_ProgressionPart2 = null;
	
	public UISprite m_PlanetIco = null;
	
	public List<UILabel> m_FaceLabel = null;
	/// <summary>
	/// Entry i is bound to face i + 1 in Start, so OnPlanetMoved finds face n at index n - 1.
	/// </summary>
	public List<MainSelectorFaceProgression2> m_FacesProgression = null;
	
	MainScreen		m_MainScreen = null;
	
	/// <summary>
	/// Set in OnDestroy so the fade coroutine leaves its loop and hides the main screen again if it
	/// arrives late.
	/// </summary>
	bool m_Destroy = false;
	
	/// <summary>
	/// Handle of the running fade coroutine, null when none; Update, OnClickPlay and OnPlanetMoved
	/// use it as a busy flag.
	/// </summary>
	Coroutine m_Animating = null;
	public Animator m_PlanetPanelAnimator;
	
	public GameObject m_LeftPlanetButton = null;
	public GameObject m_RightPlanetButton = null;

	/// <summary>
	/// 1-based face number last highlighted; it starts at 0, which matches no list entry.
	/// </summary>
	int aLastFaceSelected = 0;
	
	public Animator m_PlayButton 			= null;
	public Animator m_BossContainer 		= null;
	public GameObject m_BossLockedContainer = null;
	public GameObject m_BossUnlockedContainer = null;
	public UILabel	 m_BossUnlockProgression = null;
	public UILabel	 m_BossFacesUnlockProgression = null;
	
	/// <summary>
	/// Seconds left before the play button is animated in; Update counts it down only while no
	/// press is tracked.
	/// </summary>
	float m_DelayToShowPlay = 2.0f;
	
	public void ClickPlanetSelector()
	{
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.PlanetSelector]);
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.MainSelector]);
	}


	private bool m_isHidden;
	
	/// <summary>
	/// Forwards to every entry whose FaceNumber matches, so duplicate face numbers all animate.
	/// </summary>
	public void AnimateStarsGained(int aFaceNumber, int aPrevStars, int aNewValues)
	{
		for(int i = 0; i < m_FacesProgression.Count; i++)
		{
			if (m_FacesProgression[i].FaceNumber == aFaceNumber)
			{
				m_FacesProgression[i].AnimateStarsGained(aPrevStars, aNewValues);
			}
		}
	}
	
	/// <summary>
	/// Raises the destroy flag first so a running fade sees it, then hides the main screen if one
	/// was obtained and the screen manager singleton reports it is instantiated.
	/// </summary>
	protected void OnDestroy()
	{
	    m_Destroy = true;
		
		MonoSingleton<WorldManager>.Instance.m_OnPlanetMoved.Unregister(OnPlanetMoved);
		MonoSingleton<WorldManager>.Instance.m_OnPlanetMoved.Unregister(OnPlanetMoved);
		
		if (m_MainScreen != null && MonoSingleton<ScreenManagerMobs>.IsInstantiated)
		{
			MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(m_MainScreen);
		}
	}
	
	public void SetMainScreen (MainScreen aScreen)
	{
		// Null is ignored, so this method never clears a screen already held.
		if (aScreen != null)
		{
			m_MainScreen = aScreen;
		}
	}
	
	
	// Use this for initialization
	void Start ()
	{
		m_Animating	= null;
		m_Destroy = false;
		m_MouseDownPos = Vector2.zero;
		// Planet number and face labels start invisible; OnPlanetMoved and the fade set their
		// alpha later.
		m_PlanetNo.alpha = 0.0f;
		m_FaceLabel.ForEach((aLabel) => {
			aLabel.alpha = 0.0f;
		});
		m_PlanetProgression.text = "";
		// Stars collected on the current planet, shown against a fixed total of 18.
		m_ProgressionPart2.text = MonoSingleton<StarManager>.Instance.GetStarsAtPlanet(MonoSingleton<LevelManager>.Instance.PlanetNumber) + " / 18";
		m_CurrentPlanetName.text = MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_FACE_SELECTOR_PLANET", MonoSingleton<LevelManager>.Instance.PlanetNumber.ToString()) + " - ";
		
		// Registered with this component as owner; OnDestroy unregisters it.
		MonoSingleton<WorldManager>.Instance.m_OnPlanetMoved.Register(OnPlanetMoved, this);
		
		// Fade length comes from a named entry in the camera manager's delay table.
		StartFadeIn(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector From InGame"]);

		m_LeftPlanetButton.GetComponent<UIButtonMob>().isEnabled = true;
		// Each arrow is active only when the neighbouring planet number is available; on planet 1,
		// for example, the left arrow checks planet 0.
		m_LeftPlanetButton.SetActive(MonoSingleton<StarManager>.Instance.IsPlanetAvailable(MonoSingleton<LevelManager>.Instance.PlanetNumber - 1));
		m_RightPlanetButton.GetComponent<UIButtonMob>().isEnabled = true;
		m_RightPlanetButton.SetActive(MonoSingleton<StarManager>.Instance.IsPlanetAvailable(MonoSingleton<LevelManager>.Instance.PlanetNumber + 1));
		
		m_PlanetIco.spriteName = MonoSingleton<LevelManager>.Instance.GetCurrentLevelDefinition.m_PlanetIconName;
		
		// Binds entries to faces 1, 2, 3… in list order.
		for(int i = 0; i < m_FacesProgression.Count; i++)
		{
			m_FacesProgression[i].BindToLevel(i + 1);
		}

		// Face 6 with the boss flag is the boss progression, and the locked and unlocked
		// containers take opposite states from the same check.
		m_BossLockedContainer.SetActive(!MonoSingleton<LevelManager>.Instance.IsBossAvailable(new PlayerProgression(6, MonoSingleton<LevelManager>.Instance.PlanetNumber, true)));
		m_BossUnlockedContainer.SetActive(MonoSingleton<LevelManager>.Instance.IsBossAvailable(new PlayerProgression(6, MonoSingleton<LevelManager>.Instance.PlanetNumber, true)));
		
		
		// The boss container is animated in and fully opaque only while this planet's boss is not
		// killed.
		m_BossContainer.SetBool("In", !MonoSingleton<StarManager>.Instance.IsBossKilled(MonoSingleton<LevelManager>.Instance.PlanetNumber));
		UIWidget widget = m_BossContainer.GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.alpha = MonoSingleton<StarManager>.Instance.IsBossKilled(MonoSingleton<LevelManager>.Instance.PlanetNumber) == false ? 1 : 0;
		}
		// NGUI colour tags: the current star count is red while below the stars needed for the
		// boss and white otherwise; [-] ends the colour before the required count.
		string color = "[FFFFFF]";
		if (MonoSingleton<StarManager>.Instance.CurrentStars < MonoSingleton<StarManager>.Instance.StarsNeededForBoss(MonoSingleton<LevelManager>.Instance.PlanetNumber))
		{
			color = "[FF0000]";
		}
		m_BossUnlockProgression.text = color + MonoSingleton<StarManager>.Instance.CurrentStars + "[-] / " + MonoSingleton<StarManager>.Instance.StarsNeededForBoss(MonoSingleton<LevelManager>.Instance.PlanetNumber);
		
		// Faces completed on this planet are FurthestProgression minus the faces of earlier
		// planets; planet 2 with furthest progression 9 gives 9 - 6 = 3, shown red as 3 / 6. The
		// value is not clamped.
		int numberOfFacesComplete = MonoSingleton<StarManager>.Instance.FurthestProgression - ((MonoSingleton<LevelManager>.Instance.PlanetNumber - 1) * 6);
		if (numberOfFacesComplete >= 6)
		{
			color = "[FFFFFF]";
		}
		else
		{
			color = "[FF0000]";
		}
		
		m_BossFacesUnlockProgression.text = color + numberOfFacesComplete + "[-] / 6";
		
		// Starts the one-second countdown that Update uses to bring in the play button.
		AddDelayPlayButton(1.0f, 3);
	}
	
	/// <summary>
	/// Stops any fade in progress before starting a new one, so m_Animating tracks at most one fade
	/// coroutine.
	/// </summary>
	public void StartFadeIn(float aSeconds = 1.5f, bool aShowAfter = true)
	{
		if (m_Animating != null)
		{
			StopCoroutine(m_Animating);
		}
		
		m_Animating = StartCoroutine(FadeInOnInit(aSeconds, aShowAfter));
	}
	
	/// <summary>
	/// Ramps widget alpha from 0 to 1 over aSeconds, or from 1 to 0 when aShowAfter is false
	/// (playing the planet panel's out animation). It stops early if the component is destroyed.
	/// </summary>
	IEnumerator FadeInOnInit(float aSeconds = 2.0f, bool aShowAfter = true)
	{
	    float timer = aSeconds;
	    float time = 0.0f;
		if (m_PlanetPanelAnimator != null && !aShowAfter)
		{
			m_PlanetPanelAnimator.Play("UI_Anim_PlanetsNavigation_Out");
		}
	    while (time < timer && !m_Destroy)
	    {
	        time += Time.deltaTime;
	        // Linear ramp: with aSeconds 2 and 1 second elapsed, alpha is 0.5 in either direction;
	        // the value is clamped at 1 on the overshooting frame.
	        float alphaValue = time / timer;
            if (alphaValue > 1.0f)
            {
                alphaValue = 1.0f;
            }
            if (!aShowAfter)
            {
                alphaValue = 1.0f - alphaValue;
            }
            
			SetAlphaValues(alphaValue);
			
	        yield return null;
	    }
		
		// After a fade out the selector is hidden, and m_isHidden makes Update and LateUpdate keep
		// its widgets at zero alpha.
		if(!aShowAfter)
		{
			MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.MainSelector]);
			m_isHidden = true;
			
		}
		else if (!m_Destroy)
        {
			int alphaValue = 1;
			if (!aShowAfter)
			{
				alphaValue = 0;
			}
			// Guarantees full alpha even when aSeconds is zero and the loop never ran.
			SetAlphaValues(alphaValue);
			
		    // Waits until the screen manager has shown the main screen, then keeps it as an
		    // overlay; if this component was destroyed during the wait, the screen is hidden
		    // again.
		    Coroutine<UIScreen> mainScreenRoutine = MonoSingleton<ScreenManagerMobs>.Instance.ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
	    
		    yield return mainScreenRoutine.coroutine;
	    
	    	m_MainScreen = mainScreenRoutine.Value.GetComponent<MainScreen>();
			m_MainScreen.SetToBeOverlay(true);
			if (m_Destroy && m_MainScreen != null)
			{
				MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(m_MainScreen);	
			}
		}
		// Clearing the handle unblocks input in Update and play clicks.
		m_Animating = null;
	}
	
	/// <summary>
	/// Applies one alpha to the face labels, the face entries and the three planet text labels;
	/// m_PlanetNo is not touched here.
	/// </summary>
	private void SetAlphaValues(float alphaValue)
	{
		m_FaceLabel.ForEach((aLabel) => {
			aLabel.alpha = alphaValue;
		});
		m_FacesProgression.ForEach((aLabel) => 
		{
			aLabel.SetAlpha(alphaValue);
		});
		
		m_PlanetProgression.alpha = alphaValue;
		m_CurrentPlanetName.alpha = alphaValue;
		m_ProgressionPart2.alpha = alphaValue;
	}
	
	public void SetFaceLabelTransform(Transform aTransform)
	{
	}
	
	public void OnPlanetMoved(SortedList<Vector2, int>  aLstPosPerFaceNo, int aSelectedFace, float aXPosRatio, bool aShouldPlay)
	{
		// With aShouldPlay set, the event is handled only while a fade is running.
		if (aShouldPlay && m_Animating == null)
		{
			return;
		}
		// Screen pixels become local units by subtracting the screen centre and scaling by 1980 /
		// Screen.width; at width 990 the ratio is 2, so a point 100 pixels right of centre lands
		// at x 200.
		float ratio = (float)1980 / Screen.width;
			
		Vector2 center = new Vector2(Screen.width/2,Screen.height/2);
		float adaptedRatio = aXPosRatio;
		m_PlanetNo.transform.localPosition = (new Vector2(Screen.width*adaptedRatio,Screen.height/2)) * ratio - center * ratio;
		// Planet number opacity is 3 * (r - 0.5)^2: 0 at r = 0.5 and 0.75 at r = 0 or 1. Face
		// labels take 1 minus that value.
		m_PlanetNo.alpha = ((aXPosRatio - 0.5f) * (aXPosRatio - 0.5f)) * 3.0f;
	
		int currentLabelIdx = 0;
		
		if (aLstPosPerFaceNo != null)
		{
			// Labels are filled in the sorted list's order until the labels run out; any label
			// beyond the list keeps its previous position and text.
			foreach(KeyValuePair <Vector2, int> aPosOnCircle in aLstPosPerFaceNo)
			{
				if (currentLabelIdx >= m_FaceLabel.Count)
				{
					break;
				}
				m_FaceLabel[currentLabelIdx].transform.localPosition = (aPosOnCircle.Key) * ratio - new Vector2(Screen.width/2,Screen.height/2) * ratio;
				m_FaceLabel[currentLabelIdx].alpha = 1.0f - m_PlanetNo.alpha;
				m_FaceLabel[currentLabelIdx].text = aPosOnCircle.Value + "";
				
				currentLabelIdx++;
			}
		}
		
		// On a change, the old face is deselected and the new one selected, each only if face - 1
		// is a valid index. The play button is then hidden, its delay is reset to at least one
		// second, and it is enabled only if the face is available.
		if (aLastFaceSelected != aSelectedFace)
		{
			if (aLastFaceSelected - 1 >= 0 && aLastFaceSelected - 1 < m_FacesProgression.Count)
			{
				m_FacesProgression[aLastFaceSelected - 1].SetSelected(false);
			}
			aLastFaceSelected = aSelectedFace;
			if (aLastFaceSelected - 1>= 0 && aLastFaceSelected - 1 < m_FacesProgression.Count) 
			{
				m_FacesProgression[aLastFaceSelected - 1].SetSelected(true);	
			}
			
			AddDelayPlayButton(Mathf.Max(m_DelayToShowPlay, 1.0f), 2);
			m_PlayButton.SetBool("In", false);
			
			UIButtonMob button = m_PlayButton.GetComponentInChildren<UIButtonMob>();
			if (button != null)
			{
				button.isEnabled = MonoSingleton<LevelManager>.Instance.IsFaceAvailable(
					new PlayerProgression(aSelectedFace, MonoSingleton<LevelManager>.Instance.PlanetNumber));
			}
		}
	}
	
	public void OnClickPlay2()
	{
		OnClickPlay(false);
	}
	
	/// <summary>
	/// Ignored while a fade runs, so play cannot start mid-transition.
	/// </summary>
	public void OnClickPlay(bool aIsBoss = false)
	{
		if (m_Animating != null)
		{
			return;
		}
		
		if (aIsBoss)
		{
			// Boss play targets face 6 of this planet and falls back to the face after the
			// furthest one reached. It then sets progression, rotates to that face, unpauses,
			// starts play and fades to the level selector.
			PlayerProgression newPlayerProgression = new PlayerProgression(6, MonoSingleton<LevelManager>.Instance.PlanetNumber, true);

			if (!MonoSingleton<LevelManager>.Instance.IsProgressionAvailable(newPlayerProgression))
			{
				newPlayerProgression = new PlayerProgression(MonoSingleton<StarManager>.Instance.FurthestProgression + 1);
			}
			
			MonoSingleton<LevelManager>.Instance.SetPlayerProgression(newPlayerProgression);
			MonoSingleton<WorldManager>.Instance.StartRotateFromHereToFace(newPlayerProgression.m_FaceNumber);
			MonoSingleton<GameManager>.Instance.UnPauseAll();
			
			MonoSingleton<GameManager>.Instance.OnClickPlay();
			
			MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_GUI_Select_Start.ToString(),2f);
			
			MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector FadeOut"], false);
		}
		else
		{
			// Normal play requires the highlighted face to equal the current face level wrapped to
			// 1..6; face level 8 gives (7 % 6) + 1 = 2. On a mismatch the world shakes and nothing
			// starts.
			if ((MonoSingleton<LevelManager>.Instance.FaceLevel - 1) % 6 + 1 != aLastFaceSelected)
			{
				MonoSingleton<WorldManager>.Instance.ShakeIt();
				return;
			}
		
			// Analytics are reported only once the early-game FTUEs are complete.
			if (MonoSingleton<FTUEManager>.Instance.HasCompletedEarlyGameFtues)
			{
				var ftueCompletedParams = new Dictionary<string, object> 
				{ 
					{ MonoSingleton<AnalyticsManager>.Instance.GameAgeID, MonoSingleton<AnalyticsManager>.Instance.GameAge },
					{ MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID,  MonoSingleton<AnalyticsManager>.Instance.SessionPlayed}
				};
				ReportingUtil.SendEvent("FTUE_TapToStart", ftueCompletedParams);
			}
			
			
			// The face comes from the world's current face rather than aLastFaceSelected, with the
			// same fallback to furthest progression + 1.
			PlayerProgression newPlayerProgression = new PlayerProgression(MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().m_Id, MonoSingleton<LevelManager>.Instance.PlanetNumber, aIsBoss);

			if (!MonoSingleton<LevelManager>.Instance.IsProgressionAvailable(newPlayerProgression))
			{
				newPlayerProgression = new PlayerProgression(MonoSingleton<StarManager>.Instance.FurthestProgression + 1);
			}
			
			MonoSingleton<LevelManager>.Instance.SetPlayerProgression(newPlayerProgression);
			MonoSingleton<WorldManager>.Instance.StartRotateFromHereToFace(newPlayerProgression.m_FaceNumber);
			MonoSingleton<GameManager>.Instance.UnPauseAll();
			
			MonoSingleton<GameManager>.Instance.OnClickPlay();
			
			MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_GUI_Select_Start.ToString(),2f);
			
			MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector FadeOut"], false);
		}
	}
	
	public void  OnClickBoss()
	{
		OnClickPlay(true);
	}
	
	
	void LateUpdate()
	{
		// Forces zero alpha again in LateUpdate while hidden, after Update has run for the frame.
		if (m_isHidden)
		{
			SetAlphaValues(0.0f);			
			return;
		}
		
	}
	
	/// <summary>
	/// Overwrites any pending delay rather than adding to it.
	/// </summary>
	void AddDelayPlayButton(float aDelay, int aLogNo)
	{
		m_DelayToShowPlay = aDelay;
	}
	
	void Update ()
	{
		if (m_isHidden)
		{
			SetAlphaValues(0.0f);			
			return;
		}
		// Input is ignored until the fade finishes and the main screen has been obtained.
		if (m_Animating != null || m_MainScreen == null)
		{
			return;
		}
		
		
		// On release, the world receives the drag's duration, maximum offset and endpoints; a drag
		// of 10 pixels or more, or a hold of at least a second, resets the play delay to 3
		// seconds.
		if (Input.GetMouseButtonUp(0))
		{
			if (m_WasDown)
			{
				m_WasDown = false;
				
				MonoSingleton<WorldManager>.Instance.StoppedDrag(DateTime.Now - m_TimeOnDown, m_MaxDistanceOnDrag, m_MouseDownPos, m_MouseCurrPos);
				
				if (m_MaxDistanceOnDrag.magnitude >= 10.0f || (DateTime.Now - m_TimeOnDown) >= TimeSpan.FromSeconds(1))
				{
					AddDelayPlayButton(3.0f, 1);				
				}
			}
			
		}
		else if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.touchCount > 0 || m_WasDown)
		{
			// Uses the mouse position when a mouse is present, otherwise the first touch.
			Vector2 posTouched;
			if (Input.mousePresent)
			{
				posTouched = Input.mousePosition;
			}
			else
			{
				posTouched = Input.GetTouch(0).position;
			}

			// A press that begins over a UI button is left to that button and is not tracked.
			if (!m_WasDown && TouchesButton(posTouched))
			{
				return;
			}

			if (!m_WasDown)
			{
				m_MouseDownPos = posTouched;
				m_MouseCurrPos = posTouched;
				m_MaxDistanceOnDrag = Vector2.zero;
				m_TimeOnDown = DateTime.Now;
			}
			else
			{
				// Keeps the largest horizontal and vertical offsets separately; once their
				// combined length exceeds 20 pixels, the play button is animated out.
				m_MaxDistanceOnDrag = new Vector2(Mathf.Max(Mathf.Abs(m_MouseDownPos.x - posTouched.x), m_MaxDistanceOnDrag.x),
					Mathf.Max(Mathf.Abs(m_MouseDownPos.y - posTouched.y), m_MaxDistanceOnDrag.y));

				if (m_MaxDistanceOnDrag.magnitude > 20.0f)
				{
					m_PlayButton.SetBool("In", false);
				}
			}

			// Rotation input is this frame's pointer movement as a fraction of screen size; 50
			// pixels right on a 1000-pixel-wide screen sends x = 0.05.
			float ratioY = Screen.height;
			float ratioX = Screen.width;
			
			MonoSingleton<WorldManager>.Instance.DirectWorldRotation(
			new Vector2((posTouched.x - m_MouseCurrPos.x) / ratioX, (posTouched.y - m_MouseCurrPos.y) / ratioY));
			
			
			m_MouseCurrPos = posTouched;
			m_WasDown = true;
		}
		
		
		// Runs only while nothing is pressed; the button is set In once, on the frame the delay
		// drops below zero.
		if (!m_WasDown && m_DelayToShowPlay > 0.0f)
		{
			m_DelayToShowPlay -= Time.deltaTime;
			if (m_DelayToShowPlay < 0.0f)
			{
				m_PlayButton.SetBool("In", true);
			}
		}
	}
	
	/// <summary>
	/// Casts through every collider under the point from the first screen camera and reports
	/// whether any of them has a UIButtonMob.
	/// </summary>
	bool TouchesButton(Vector2 aPos)
	{
		Ray ray = m_ScreenCameras[0].ScreenPointToRay(new Vector3(aPos.x, aPos.y, 100.0f));
		RaycastHit[] hits = Physics.RaycastAll(ray);

		bool overUI = false;
		foreach (RaycastHit hit in hits)
		{
			if (!overUI && hit.collider.GetComponent<UIButtonMob>() != null)
			{
				overUI = true;
			}
		}

		return overUI;
	}
	
	
	
	/// <summary>
	/// Targets the next planet number after the player's current progression.
	/// </summary>
	public void OnNextPlanetClic()
	{
		GoToPlanet(MonoSingleton<LevelManager>.Instance.PlayerProgression.m_PlanetNumber + 1);
	}
	
	public void OnPreviousPlanetClic()
	{
		GoToPlanet(MonoSingleton<LevelManager>.Instance.PlayerProgression.m_PlanetNumber - 1);
	}
	
	/// <summary>
	/// A planet's first face is 1 + (planet - 1) * 6, so planet 3 starts at face 13. An unavailable
	/// planet is ignored; otherwise the selector fades out and the game switches planet.
	/// </summary>
	private void GoToPlanet(int aPlanetNo)
	{
		if (!MonoSingleton<LevelManager>.Instance.IsPlanetAvailable(new PlayerProgression(1 + (aPlanetNo - 1) * 6)))
		{
			return;
		}
		
		MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector FadeOut"], false);
		MonoSingleton<GameManager>.Instance.ChangePlanetAndGoToNewSelector(new PlayerProgression(1 + (aPlanetNo - 1) * 6));
	}
}
