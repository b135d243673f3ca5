/*
 * Scrollable grid of planet buttons that keeps only a window of rows alive and recycles the rest.
 * Start places twenty buttons, five rows of four, starting near the current planet, and may scroll
 * toward the furthest reachable planet. Each Update compares the panel's clip offset with row
 * heights: a row more than two rows above or six rows below goes back to the pool, and a new row
 * is added when an edge row comes within one row above or five rows below. AddActivePlanet and
 * UnpoolPlanetButton share m_PlanetsList as the pool and create a button only when the pool is
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

public class PlanetSelector : UIScreen
{
	public PlanetSelectorButton m_PlanetBtnPrefab;
	public List<PlanetSelectorButton> m_PlanetsList;
	public List<PlanetSelectorButton> m_ActivePlanets;

	public UIScrollView m_ScrollView;
	public UIButton m_CloseButton;

	public FrimaEngine.RData m_PlanetButtonRData;

	/// <summary>
	/// Lowest and highest planet numbers in the window. Update moves both by whole rows of
	/// m_ItemsPerRow.
	/// </summary>
	private int m_UnpooledFirst;
	private int m_UnpooledLast;

	public int m_TopOffsetPlusIsDown = 0; 

	public int m_PanelWidth = 800;
	public int m_ItemsPerRow = 4;
	public int m_HeightBetweenItems = 250;

	public UIPanel m_TopGlow;

	public void OnClickClose()
	{
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.PlanetSelector]);
        MonoSingleton<ScreenManagerMobs>.Instance.ShowLevelSelector(MonoSingleton<CameraManager>.Instance.m_FadeDelays["FaceSelector From PlanetSelector"]);
	}


	public void Start()
	{
		m_ActivePlanets = new List<PlanetSelectorButton>();

		//Init Pooling
		m_PlanetsList = new List<PlanetSelectorButton>();

		// Starts twelve planets back, rounded down to a multiple of four and clamped to 1. Planet
		// 30 gives 18, then 16. Planet 5 gives -7, then -7 - (-3) = -4, which is clamped to 1.
		int longestFaceIndex = MonoSingleton<LevelManager>.Instance.PlanetNumber - 12;
		longestFaceIndex -= longestFaceIndex % 4;
		longestFaceIndex = longestFaceIndex < 1 ? 1 : longestFaceIndex;

		m_UnpooledFirst = longestFaceIndex; 
		m_UnpooledLast = longestFaceIndex + 5 * 4 - 1;
		
		for (int i = 0; i < 5 * 4; ++i)
		{
			AddActivePlanet(longestFaceIndex+i);
		}

		// Move it accordingly
		UIPanel panel = m_ScrollView.GetComponent<UIPanel>();
		if (panel != null )
		{
			if(MonoSingleton<StarManager>.Instance.FurthestAcceessiblePlanet > 9)
			{
				m_ScrollView.gameObject.SetActive(true);
				// Integer division: a furthest planet of 14 gives (14-7)/4 = 1 row, so the view
				// moves by one m_HeightBetweenItems.
				m_ScrollView.MoveRelative(new Vector3(0f,(MonoSingleton<StarManager>.Instance.FurthestAcceessiblePlanet-7)/ m_ItemsPerRow * m_HeightBetweenItems,0f));
			}
		}
	}

	public void Update()
	{
		UIPanel panel = m_ScrollView.GetComponent<UIPanel>();
		if (panel != null )
		{
			int offsetY = (int) panel.clipOffset.y;

			int threSholdToRemove = m_HeightBetweenItems * 2;
			
			// When the top row is more than two rows above the view, pools every button in that
			// row and moves the window start down one row.
			if(HeightForPlanet(m_UnpooledFirst) - offsetY > threSholdToRemove)
			{
				List<PlanetSelectorButton> removed = m_ActivePlanets.FindAll(item => item.m_PlanetNo < m_UnpooledFirst + m_ItemsPerRow );
				foreach(PlanetSelectorButton r in removed)
				{
					m_ActivePlanets.Remove(r);
					r.gameObject.SetActive(false);
					m_PlanetsList.Add(r);
				}
				m_UnpooledFirst += m_ItemsPerRow;
			}
			if(offsetY + (-1 * HeightForPlanet(m_UnpooledLast)) > m_HeightBetweenItems * 6)
			{
				List<PlanetSelectorButton> removed = m_ActivePlanets.FindAll(item => item.m_PlanetNo > m_UnpooledLast - m_ItemsPerRow );
				foreach(PlanetSelectorButton r in removed)
				{
					m_ActivePlanets.Remove(r);
					r.gameObject.SetActive(false);
					m_PlanetsList.Add(r);
				}
				m_UnpooledLast -= m_ItemsPerRow;
			}
			
			// Adds a row above, one planet at a time. Numbers below 1 are skipped by
			// AddActivePlanet, and the > 0 check then stops further rows.
			if(m_UnpooledFirst > 0 && HeightForPlanet(m_UnpooledFirst) - offsetY < m_HeightBetweenItems * 1)
			{
				for(int i = 0; i < m_ItemsPerRow; i++)
				{
					m_UnpooledFirst --;
					AddActivePlanet(m_UnpooledFirst);
				}
			}
			
			if(offsetY + (-1 * HeightForPlanet(m_UnpooledLast)) < m_HeightBetweenItems * 5)
			{
				for(int i = 0; i < m_ItemsPerRow; i++)
				{
					m_UnpooledLast ++;
					AddActivePlanet(m_UnpooledLast);
				}
			}

			// The top glow shows once the view scrolls past 200 units. It is toggled only on
			// change, so its alpha is not reset every frame.
			if(offsetY > -200)
			{
				if(m_TopGlow.gameObject.activeSelf)
				{
					m_TopGlow.alpha = 0f;
					m_TopGlow.gameObject.SetActive(false);
				}
			}
			else
			{
				if(!m_TopGlow.gameObject.activeSelf)
				{
					m_TopGlow.alpha = 1f;
					m_TopGlow.gameObject.SetActive(true);
				}
			}
		}
	}

	public void OnClicPlanetX()

	{
	}

	private void AddActivePlanet(int aPlanetNo)
	{
		if (aPlanetNo < 1)
			return;

		PlanetSelectorButton foundPlanet = UnpoolPlanetButton();
		
		foundPlanet.gameObject.SetActive(true);
		foundPlanet.gameObject.transform.localPosition = new Vector3(WidthForPlanet(aPlanetNo), HeightForPlanet(aPlanetNo), 0.0f);
		foundPlanet.SetPlanet(aPlanetNo);
		foundPlanet.enabled = true; 
		m_ActivePlanets.Add(foundPlanet);
	}

	private PlanetSelectorButton UnpoolPlanetButton()
	{
		if(m_PlanetsList.Count == 0)
		{
			PlanetSelectorButton newItem = Instantiate(m_PlanetBtnPrefab) as PlanetSelectorButton;
			newItem.gameObject.transform.SetParent(m_ScrollView.gameObject.transform);
			
			newItem.gameObject.transform.localScale = new Vector3( 1.0f, 1.0f , 1.0f );
			return newItem;
		}
		else
		{
			int index = m_PlanetsList.Count-1;
			PlanetSelectorButton lastMatched = m_PlanetsList[index];
			m_PlanetsList.RemoveAt(index);

			return lastMatched;
		}
	}

	private int WidthForPlanet(int aPlanetNo)
	{
		// Spreads the columns edge to edge: with a width of 800 and 4 per row, planets 1 to 4 sit
		// at -400, -134, 133 and 400.
		return -1*(m_PanelWidth/2) + (((aPlanetNo-1) % m_ItemsPerRow) * m_PanelWidth/(m_ItemsPerRow-1));
	}

	private int HeightForPlanet(int aPlanetNo)
	{
		// Rows step down from 200 by m_HeightBetweenItems: with no offset, planet 5 is in row 1 at
		// 200-250 = -50.
		return 200 -m_HeightBetweenItems * ((aPlanetNo-1)/ m_ItemsPerRow) - m_TopOffsetPlusIsDown;
	}
}
