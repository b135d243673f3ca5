/*
 * Shows a planet face icon. RefreshState stores the progression, lights one completed-star sprite
 * per star earned, and gives all three planet sprites the icon name from the level definition.
 * RefreshShownSprite then shows just one of them. That is the next sprite while selected;
 * otherwise it is the completed sprite when the face is available and the incomplete sprite when
 * it is not. Select and Deselect add this swap on top of the base pulse.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class FaceSelectorPlanetIcon : FaceSelectorIcon
{
	private const int m_MaxNumberOfStars = 3;

	public List<UISprite> m_CompletedStarSprites;

	public List<UISprite> m_BackgroundStarSprites;

	public UISprite m_PlanetNextSprite;

	public UISprite m_PlanetIncompleteSprite;

	public UISprite m_PlanetCompletedSprite;

	private bool m_IsSelected;

	private PlayerProgression m_PlanetAndFace;

	public void RefreshState(PlayerProgression aPlanetAndFace)
	{
		m_PlanetAndFace = aPlanetAndFace;
		int starsAt = MonoSingleton<StarManager>.Instance.GetStarsAt(aPlanetAndFace.ToFaceLevel());
		// Example: 2 stars activates sprites 0 and 1 and hides sprite 2; the list must hold at
		// least three entries.
		for (int i = 0; i < 3; i++)
		{
			m_CompletedStarSprites[i].gameObject.SetActive(i + 1 <= starsAt);
		}
		ForeachPlanetIcon(delegate(UISprite x)
		{
			x.spriteName = MonoSingleton<LevelManager>.Instance.GetDefinitionForPlanetAndFace(aPlanetAndFace).m_PlanetIconName;
		});
		RefreshShownSprite();
	}

	public override bool CanSelect(PlayerProgression aPlanetAndFace)
	{
		return MonoSingleton<LevelManager>.Instance.IsFaceAvailable(aPlanetAndFace);
	}

	private void ForeachPlanetIcon(Action<UISprite> aAction)
	{
		aAction(m_PlanetNextSprite);
		aAction(m_PlanetIncompleteSprite);
		aAction(m_PlanetCompletedSprite);
	}

	public override void Select()
	{
		base.Select();
		m_IsSelected = true;
		RefreshShownSprite();
	}

	public override void Deselect()
	{
		base.Deselect();
		m_IsSelected = false;
		RefreshShownSprite();
	}

	private void RefreshShownSprite()
	{
		// All three are hidden first so that exactly one stays visible.
		ForeachPlanetIcon(delegate(UISprite x)
		{
			x.gameObject.SetActive(false);
		});
		if (m_IsSelected)
		{
			m_PlanetNextSprite.gameObject.SetActive(true);
		}
		else if (MonoSingleton<LevelManager>.Instance.IsFaceAvailable(m_PlanetAndFace))
		{
			m_PlanetCompletedSprite.gameObject.SetActive(true);
		}
		else
		{
			m_PlanetIncompleteSprite.gameObject.SetActive(true);
		}
	}
}
