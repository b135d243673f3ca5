/*
 * Drives one face tile of a face selector. BindToLevel wraps a face index into 1 to 6, reads that
 * face's stars and availability from the star and level managers, fills the star sprites and
 * labels, and picks an animator state. BindToLevel and SetSelected only record that state in
 * m_AnimatorState. Update pushes it into the Animator's "state" integer and replays "Reset"
 * whenever the two differ. OnClic passes the stored face number to the world manager.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

public class MainSelectorFaceProgression2 : MonoBehaviour
{
	public GameObject m_LockedContainer;
	public GameObject m_UnlockedContainer;
	public UILabel m_LockedFaceNumberLabel;
	public UILabel m_FaceNumberLabel;

	public List<UISprite> m_Stars;
	private int m_FaceIndex;
	/// <summary>
	/// 1 for the selected or current face and 2 otherwise. It stays 0 until BindToLevel runs,
	/// because SetSelected changes it only when an Animator was found.
	/// </summary>
	private int m_AnimatorState;
	private Animator m_Animator;
	
	public float m_FadeTargetValue = 1.0f;

	void Start()
	{
		m_Animator = GetComponent<Animator>();
		
		if(m_Animator != null)
		{
			m_Animator.enabled = true;
		}
	}
	
	void Update()
	{
		if (m_Animator != null && m_AnimatorState != m_Animator.GetInteger("state"))
		{
			m_Animator.SetInteger("state", m_AnimatorState);
			m_Animator.Play("Reset");
		}
	}

	public void SetAlpha(float alphaValue)
	{
	}

	public void Show(bool aFaceIsBehind = false)
	{
		m_FadeTargetValue = aFaceIsBehind ? 0.4f : 1.0f;
	}

	public void Hide()
	{
		m_FadeTargetValue = 0f;
	}

	public void BindToLevel(int aFaceIndex, bool aFaceIsBehind = false)
	{
		// Wraps to 1..6: face 7 gives ((7-1)%6)+1 = 1 and face 12 gives 6. C# remainder keeps the
		// sign, so an input of 0 gives 0.
		aFaceIndex = ((aFaceIndex - 1) % 6) + 1;

		Show(aFaceIsBehind);
		m_FaceIndex = aFaceIndex;

		// Turns the local face back into a global index for the current planet: planet index 2 and
		// face 3 give 15, the form the star and availability lookups take.
		aFaceIndex = MonoSingleton<LevelManager>.Instance.PlanetIndex * 6 + aFaceIndex;

		int starsAtFace = MonoSingleton<StarManager>.Instance.GetStarsAt(aFaceIndex);
		bool isAvailable = MonoSingleton<LevelManager>.Instance.IsFaceAvailable(new PlayerProgression(aFaceIndex,false));

		// Lights as many stars as were earned, capped at the number of star sprites, so extra
		// stars are ignored.
		for (int i = 0; i < starsAtFace && i < m_Stars.Count; i++)
		{
			m_Stars[i].alpha = 1.0f;
			m_Stars[i].spriteName = "ico_stars_on_UI";
		}

		// Unearned stars are dimmed to half alpha on an available face and hidden on a locked one.
		for (int i = starsAtFace; i < m_Stars.Count; i++)
		{
			m_Stars[i].alpha = isAvailable ? 0.5f : 0.0f;
			m_Stars[i].spriteName = "ico_stars_off_UI";
		}

		m_FaceNumberLabel.text = m_FaceIndex.ToString();
		m_LockedFaceNumberLabel.text = m_FaceIndex.ToString();

		// State 1 marks the tile that matches the level manager's current face, wrapped to 1..6
		// the same way as above.
		m_AnimatorState = (m_FaceIndex == (MonoSingleton<LevelManager>.Instance.FaceNumber - 1) % 6 + 1) ? 1 : 2; 

		m_LockedContainer.SetActive(!isAvailable);
		m_UnlockedContainer.SetActive(isAvailable);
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
		 MonoSingleton<WorldManager>.Instance.OnClickFace(m_FaceIndex);
	}

	public void SetSelected(bool aIsSelected)
	{
		if (m_Animator != null)
		{
			if(aIsSelected)
				m_AnimatorState = 1;
			else
				m_AnimatorState = 2;
		}
	}
}
