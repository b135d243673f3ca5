/*
 * Drives a boss icon's animator from player progress. RefreshState clears three state bools and
 * then sets exactly one of Next, Completed or Locked. It also shows a star-cost label and star
 * sprites only while the player's stars fall short of the cost. PlayUnlockAnimation raises a flag,
 * read through IsPlayingAnim, which stays set until OnUnlockAnimationEnd clears it.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class FaceSelectorBossIcon : FaceSelectorIcon
{
	public List<UISprite> m_StarSprites;

	public UILabel m_StarsToUnlock;

	public Animator m_BossIconAnimator;

	/// <summary>
	/// Set by PlayUnlockAnimation; only OnUnlockAnimationEnd clears it.
	/// </summary>
	private bool m_IsPlayingUnlock;

	public bool IsPlayingAnim
	{
		get
		{
			return m_IsPlayingUnlock;
		}
	}

	public void PlayUnlockAnimation()
	{
		m_BossIconAnimator.SetBool("UnlockAnim", true);
		m_IsPlayingUnlock = true;
	}

	public void EnableShake()
	{
		m_BossIconAnimator.SetBool("Shake", true);
	}

	public void DisableShake()
	{
		m_BossIconAnimator.SetBool("Shake", false);
	}

	/// <summary>
	/// Undoes both effects of PlayUnlockAnimation; nothing in this class calls it.
	/// </summary>
	public void OnUnlockAnimationEnd()
	{
		m_IsPlayingUnlock = false;
		m_BossIconAnimator.SetBool("UnlockAnim", false);
	}

	public void RefreshState(PlayerProgression aProgression)
	{
		// Reset first so that only one of the three state bools stays true after this refresh.
		SetInitialState();
		// The killed check and the star-cost comparison below use this derived boss planet and
		// face.
		PlayerProgression aPlanetAndFace = PlayerProgression.ToBossPlanetAndFace(aProgression);
		// Next takes priority over Completed: an available boss on the latest planet shows as next
		// even if the killed check would also pass.
		if (MonoSingleton<LevelManager>.Instance.IsBossAvailable(aProgression) && MonoSingleton<StarManager>.Instance.IsBossLatest(aProgression.m_PlanetNumber))
		{
			m_BossIconAnimator.SetBool("Next", true);
		}
		else if (MonoSingleton<StarManager>.Instance.IsBossKilled(aPlanetAndFace.m_PlanetNumber))
		{
			m_BossIconAnimator.SetBool("Completed", true);
		}
		else
		{
			m_BossIconAnimator.SetBool("Locked", true);
		}
		int currentStars = MonoSingleton<StarManager>.Instance.CurrentStars;
		int num = MonoSingleton<StarManager>.Instance.StarsNeededForBoss(aPlanetAndFace.m_PlanetNumber);
		// Example: 10 stars against a cost of 15 shows the label and the star sprites; at 15 or
		// more both are hidden.
		if (currentStars < num)
		{
			m_StarsToUnlock.text = MonoSingleton<StarManager>.Instance.StarsNeededForBoss(aProgression.m_PlanetNumber).ToString();
			m_StarSprites.ForEach(delegate(UISprite x)
			{
				x.enabled = true;
			});
		}
		else
		{
			m_StarsToUnlock.text = string.Empty;
			m_StarSprites.ForEach(delegate(UISprite x)
			{
				x.enabled = false;
			});
		}
	}

	public override bool CanSelect(PlayerProgression aPlanetAndFace)
	{
		return MonoSingleton<LevelManager>.Instance.IsBossAvailable(aPlanetAndFace);
	}

	private void SetInitialState()
	{
		m_BossIconAnimator.SetBool("Next", false);
		m_BossIconAnimator.SetBool("Completed", false);
		m_BossIconAnimator.SetBool("Locked", false);
	}

	public void ShowLockedIcon()
	{
		SetInitialState();
		m_BossIconAnimator.SetBool("Locked", true);
	}
}
