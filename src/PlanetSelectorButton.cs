/*
 * One recyclable planet button. SetPlanet fills the number, icon and star progress, dims
 * unavailable planets and records whether this is the player's current planet; Update copies that
 * state into the Animator only when it changed. OnClicPlanet ignores unavailable planets, returns
 * to the face selector for the current planet, and otherwise hides the selectors and switches to
 * the chosen planet at face 1.
 */
using UnityEngine;
using System.Collections;
using FrimaEngine;

public class PlanetSelectorButton : MonoBehaviour 
{
	public int m_PlanetNo;
	public UILabel m_PlanetNoLbl;
	public UILabel m_Progression;
	public UISprite m_LockedSprite;
	public UISprite m_PlanetIco;

	//1 not current, 2 current
	private int m_AnimState;

	protected virtual void OnButtonClick()
	{
	}

	public void SetPlanet(int aPlanetNo)
	{		
		// Any exception from the lookups below is swallowed, so the fields set before the failure
		// keep their new values.
		try
		{
			m_PlanetNo = aPlanetNo;
			m_PlanetNoLbl.text = m_PlanetNo.ToString();
			// The icon is read from the level definition fetched with the planet number minus one.
			m_PlanetIco.spriteName = MonoSingleton<LevelManager>.Instance.GetLevelDefinitionForFaceLevel(m_PlanetNo-1).m_PlanetIconName;

			m_Progression.text = MonoSingleton<StarManager>.Instance.GetStarsAtPlanet(aPlanetNo).ToString() + " / 18";

			if (!MonoSingleton<LevelManager>.Instance.IsPlanetAvailable(new PlayerProgression(1, m_PlanetNo, false)))
			{
				this.enabled = false;
				m_PlanetIco.alpha = 0.5f;
				m_PlanetIco.color = Color.grey;
				// The padlock shows only for planets beyond the current one; unavailable planets
				// at or before it are greyed without a padlock.
				if(m_PlanetNo > MonoSingleton<LevelManager>.Instance.PlanetNumber)
				{
					m_LockedSprite.alpha = 1;
				}
				else
				{
					m_LockedSprite.alpha = 0;
				}
				m_Progression.text = "- / 18";
				m_Progression.alpha = 0.5f ;
			}
			else
			{
				m_Progression.alpha = 1 ;
				m_LockedSprite.alpha = 0;
				m_PlanetIco.color = Color.white;
				m_PlanetIco.alpha = 1;
			}

			if (m_PlanetNo == MonoSingleton<LevelManager>.Instance.PlanetNumber)
			{
				m_AnimState = 2;
			}
			else
				m_AnimState = 1;
		}
		catch{
		}
	}

	public void Update()
	{
		// Compares with the animator's parameter so values are written only on change.
		// GetComponent runs every frame and needs an Animator on this object.
		if(m_AnimState != GetComponent<Animator>().GetInteger("1NonCurrent2Current"))
		{
			GetComponent<Animator>().SetInteger ("1NonCurrent2Current", m_AnimState);
			GetComponent<Animator>().SetBool ("IsCurrent", m_AnimState == 2);
		}
	}

	public void OnClicPlanet()
	{		

		if (!MonoSingleton<LevelManager>.Instance.IsPlanetAvailable(new PlayerProgression(1, m_PlanetNo, false)))
			return;

		if( m_PlanetNo == MonoSingleton<LevelManager>.Instance.PlanetNumber)
		{
			MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.PlanetSelector]);
            MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector From PlanetSelector"]);
		}
		else
		{
			MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.PlanetSelector]);
            // Hides the main selector, when one is registered, before switching planet.
            UIScreen mainSelector = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainSelector]);
            if (mainSelector != null)
            {
                MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(mainSelector);
            }
			MonoSingleton<GameManager>.Instance.ChangePlanetAndGoToNewSelector( new PlayerProgression(1, m_PlanetNo, false));

		}
	}

    private IEnumerator TransitionPlanet()
    {
        yield return MonoSingleton<GameManager>.Instance.SwitchFromGameToOuterSpace();
    }

}
