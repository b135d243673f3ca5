/*
 * Displays one face's entry on the selector: its number, star sprites, lock and play icons, and
 * for face 6 a boss button with unlock progress. BindToLevel wraps the index into 1..6, fills the
 * sprites from StarManager and LevelManager and restarts a fade. Update eases alpha toward
 * m_FadeTargetValue over 1.1 seconds, and SetAlpha spreads it over the widgets, re-reading star
 * and availability state on each call. Show and Hide change the target and restart the fade.
 */
using UnityEngine;
using FrimaEngine;
using System;
using System.Collections.Generic;

public class MainSelectorFaceProgression : MonoBehaviour 
{
	public List<UISprite> m_Stars;
	
	public UILabel m_FaceNumberLabel;
	
	/// <summary>
	/// Fade length and elapsed time; Update stops fading once elapsed reaches the length.
	/// </summary>
	TimeSpan m_DelayToFade;
	TimeSpan m_FadingProgressTime;
	
	/// <summary>
	/// When true, the face number label uses the plain alpha instead of the tripled one.
	/// </summary>
	bool m_IsBehind = false;
	/// <summary>
	/// Alpha the fade ends at; the fade starts from 1 minus this value.
	/// </summary>
	public float m_FadeTargetValue = 1.0f;
	
	/// <summary>
	/// Face number within the planet, 1 to 6 once bound and 0 before the first BindToLevel.
	/// </summary>
	int m_FaceIndex;
	
	public UISprite m_CircleSprite;
	
	// Boss + lock
	public UISprite m_LockedFaceIcon;
	public UISprite m_LockedIcon;
	public UISprite m_PlayIcon;
	public UISprite m_PlayBOSSIcon;
	public UISprite m_LockedBossIcon;
	public UISprite m_AlertIcon;
	
	public UILabel	 m_BossUnlockProgression;
	public GameObject m_BossBtn;
	
	public UISprite m_NeededStarSprite;
	
    // Use this for initialization
    void Start () 
    {
    	m_DelayToFade = TimeSpan.FromSeconds(1.1f);
    	m_FadingProgressTime = TimeSpan.Zero;
    }
	
	// Update is called once per frame
	void Update ()
	{
		// Elapsed time is clamped to the fade length so the lerp factor stays within 0..1.
		if (m_FadingProgressTime < m_DelayToFade)
		{
			m_FadingProgressTime += TimeSpan.FromSeconds(Time.deltaTime);
			if (m_FadingProgressTime < TimeSpan.Zero)
			{
				m_FadingProgressTime = TimeSpan.Zero;
			}
			else if (m_FadingProgressTime > m_DelayToFade)
			{
				m_FadingProgressTime = m_DelayToFade;	
			}
			
			// Calculer un alpha value;
			float alphaValue = Mathf.Lerp(1.0f - m_FadeTargetValue, m_FadeTargetValue, (float)(m_FadingProgressTime.TotalMilliseconds / m_DelayToFade.TotalMilliseconds));
			
			// The lerped value is squared, so change starts slowly; with target 1, halfway gives
			// 0.5 squared = 0.25. With target 0.4, alpha runs from 0.36 to 0.16.
			SetAlpha((Mathf.Pow(alphaValue, 2.0f)));
		}
	}
	
	public void SetAlpha(float alphaValue)
	{
		// The absolute face index is PlanetIndex * 6 + face number.
		int currentStars = MonoSingleton<StarManager>.Instance.GetStarsAt(MonoSingleton<LevelManager>.Instance.PlanetIndex * 6 + m_FaceIndex);
		bool isFaceAvail = MonoSingleton<LevelManager>.Instance.IsFaceAvailable(new PlayerProgression(MonoSingleton<LevelManager>.Instance.PlanetIndex * 6 + m_FaceIndex));
		
		m_CircleSprite.alpha = alphaValue;
		
		UIButtonMob widMob = this.GetComponent<UIButtonMob>();
		UIButtonColor widColor = this.GetComponent<UIButtonColor>();
		if (widMob != null)
		{
			widMob.defaultColor = new Color(1, 1, 1, alphaValue);
			widMob.UpdateColor(true);
		}
		if (widColor != null)
		{
			widColor.defaultColor = new Color(1, 1, 1, alphaValue);
		}
		
		// The face number reaches full opacity at a third of the alpha unless the face is behind.
		m_FaceNumberLabel.alpha = Mathf.Clamp01(alphaValue * 3.0f);
		if (m_IsBehind)
		{
			m_FaceNumberLabel.alpha = alphaValue;
		}
		
		// Earned stars follow alpha, while unearned ones get half of it, capped at 0.5, or 0 on an
		// unavailable face; with 2 stars, indices 0 and 1 follow alpha.
		for(int i = 0; i < m_Stars.Count; i++)
		{
			if (i > currentStars -1)
			{
				m_Stars[i].alpha = Mathf.Clamp(alphaValue * 0.5f, 0, isFaceAvail == true ? 0.5f : 0.0f);
			}
			else
			{
				m_Stars[i].alpha = Mathf.Clamp(alphaValue, 0, 1.0f);
			}
		}
		
		if (m_LockedFaceIcon != null)
		{
			m_LockedFaceIcon.alpha = (isFaceAvail ? 0 : alphaValue);
		}
		if (m_PlayIcon != null)
		{
			m_PlayIcon.alpha = (isFaceAvail ? alphaValue : 0);
		}
		
		// The boss button is tinted through its UIButtonMob when present; otherwise each child
		// sprite is set directly.
		UIButtonMob but = m_BossBtn.GetComponent<UIButtonMob>();
		if (but != null)
		{
			but.defaultColor = new Color(1, 1, 1, alphaValue);
			but.UpdateColor(true);
		}
		else
		{
			UISprite[] sprites = m_BossBtn.GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in sprites)
			{
				sprite.alpha = alphaValue;
			}
		}
		
		// Hidden on every alpha update, including after BindToLevel showed it.
		if (m_NeededStarSprite != null)
		{
			m_NeededStarSprite.alpha = 0;
		}
		
		if (MonoSingleton<StarManager>.Instance.IsBossKilled(MonoSingleton<LevelManager>.Instance.PlanetNumber))
		{
			m_AlertIcon.alpha = 0.0f;
		}
		else
		{
			m_AlertIcon.alpha = alphaValue;
		}
	}
	
	/// <summary>
	/// Behind faces fade to 0.4 instead of 1; resetting elapsed time starts a new fade.
	/// </summary>
	public void Show(bool aFaceIsBehind = false)
	{
		m_FadeTargetValue = aFaceIsBehind ? 0.4f : 1.0f;
		m_FadingProgressTime = TimeSpan.Zero;
	}
	
	public void Hide()
	{
		m_FadeTargetValue = 0.0f;
		m_FadingProgressTime = TimeSpan.Zero;
	}
	
	public void BindToLevel(int aFaceIndex, bool aFaceIsBehind = false)
	{
		// Wraps into 1..6, so 8 becomes 2. The rest runs only when the face changes; rebinding the
		// same face updates only m_IsBehind.
		aFaceIndex = ((aFaceIndex -1) % 6) + 1;

		m_IsBehind = aFaceIsBehind;
		if (m_FaceIndex != aFaceIndex)
		{
			Show(false);
			m_FaceIndex = aFaceIndex;
			// From here aFaceIndex is the absolute index across planets.
			aFaceIndex = MonoSingleton<LevelManager>.Instance.PlanetIndex * 6 + aFaceIndex;

			int currentStars = MonoSingleton<StarManager>.Instance.GetStarsAt(aFaceIndex);
			bool isFaceAvail = MonoSingleton<LevelManager>.Instance.IsFaceAvailable(new PlayerProgression(aFaceIndex));
			
			for(int i = 0; i < currentStars && i < m_Stars.Count; i++)
			{
				m_Stars[i].alpha = 1.0f;
				m_Stars[i].spriteName = "ico_stars_on_UI";
			}
			
			for(int i = currentStars; i < m_Stars.Count; i++)
			{
				m_Stars[i].alpha = (isFaceAvail == true ? 0.5f : 0);
				m_Stars[i].spriteName = "ico_stars_off_UI";
			}
			
			m_FaceNumberLabel.text = (m_FaceIndex).ToString();
			
			if (m_LockedFaceIcon != null)
			{
				m_LockedFaceIcon.alpha = (isFaceAvail ? 0 : 1);
			}
			
			if (m_PlayIcon != null)
			{
				m_PlayIcon.alpha = (isFaceAvail ? 1 : 0);
			}
			
			int aPlanetIndex = MonoSingleton<LevelManager>.Instance.PlanetNumber;
			// Only face 6 shows the boss button. Its icons show play or lock based on boss
			// availability, and when locked the label shows current stars against the stars this
			// planet's boss needs.
			m_BossBtn.SetActive(m_FaceIndex == 6);

			if (m_FaceIndex == 6)
			{
				if (m_BossUnlockProgression != null)
				{
					m_BossUnlockProgression.text = "";
				}
				if (m_NeededStarSprite != null)
				{
					m_NeededStarSprite.alpha = 0;
				}
				if (MonoSingleton<StarManager>.Instance.IsBossAvailable(aPlanetIndex))
				{
					if (m_LockedBossIcon != null)
					{
						m_LockedBossIcon.alpha = 0;
					}
					if (m_PlayBOSSIcon != null)
					{
						m_PlayBOSSIcon.alpha = 1;
					}
					
					if (MonoSingleton<StarManager>.Instance.IsBossKilled(aPlanetIndex))
					{
						m_AlertIcon.alpha = 0.0f;
					}
					else
					{
						m_AlertIcon.alpha = 1.0f;
					}
				}
				else
				{
					if (m_LockedBossIcon != null)
					{
						m_LockedBossIcon.alpha = 1;
					}
					if (m_PlayBOSSIcon != null)
					{
						m_PlayBOSSIcon.alpha = 0;
					}
					if (m_NeededStarSprite != null)
					{
						m_NeededStarSprite.alpha = 1;
					}
						
					m_AlertIcon.alpha = 0.0f;

					if (m_BossUnlockProgression != null)
					{
						m_BossUnlockProgression.text = MonoSingleton<StarManager>.Instance.CurrentStars + " / " + MonoSingleton<StarManager>.Instance.StarsNeededForBoss(aPlanetIndex);
					}
				}
			}
		}
	}
    
    public void AnimateStarsGained(int aPrevStars, int aNewValues)
    {
    }
    
    public int FaceNumber
    {
    	get
		{
			return m_FaceIndex;
		}
    }
    
    
    public void OnClic()
    {
    	// Passes the 1-based face number within the planet to the world.
    	MonoSingleton<WorldManager>.Instance.OnClickFace(m_FaceIndex);
    }
}
