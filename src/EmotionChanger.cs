/*
 * Drives a monster's face by writing a tile index to the _UseTile property of the material on the
 * child InterractiveObject's m_EmotionChangerTarget renderer. Init must run before Update, because
 * Update reads the game manager every frame. ChangeEmotion shows a chosen tile and stops idling.
 * SetIdle shows the open-eye tile and lets Update blink it: the eyes stay open for a random 2 to 5
 * seconds, then close for m_EyeCloseTimer, and this repeats while the game is not paused.
 */
using UnityEngine;

public class EmotionChanger : FrimaEngine.UnityBehaviour
{
	private const string SPRITE_SHEET_TILE_ID = "_UseTile";

	public float m_EyeCloseTimer = 0.125f;

	private float m_EyeBlinkMinTimer = 2.0f;
	private float m_EyeBlinkMaxTimer = 5.0f;

	private GameManager m_GameManager;
	private Renderer m_MeshRenderer;
	private Material m_Material;

	private bool m_IsIdle;

	private enum Emotion
	{
		EYE_OPENED = 0,
		EYE_CLOSED = 1,
		UNDEFINED_1 = 2,
		UNDEFINED_2 = 3,
	};

	/// <summary>
	/// Holds the tile index last written by ChangeEmotion or SetIdle, and -1 matches no tile.
	/// </summary>
	private int m_CurrentEmotion = -1;

	private float m_EyeBlinkTimer;

	private bool m_EyeIsOpen = true;
	private float m_EyeBlinkTime;

	private int m_Eye_Opened = (int)Emotion.EYE_OPENED;
	private int m_Eye_Closed = (int)Emotion.EYE_CLOSED;


	public void Init ()
	{
		m_GameManager = FrimaEngine.MonoSingleton<GameManager>.Instance;
		// If component is created outside the monster prefab. This will clean it if needed.
		m_Eye_Opened = (int)Emotion.EYE_OPENED;
		m_Eye_Closed = (int)Emotion.EYE_CLOSED;

		InterractiveObject lInterractiveObject = this.GetComponentInChildren<InterractiveObject>();
		if (lInterractiveObject.m_EmotionChangerTarget != null)
		{
			m_MeshRenderer = lInterractiveObject.m_EmotionChangerTarget;
			m_Material = m_MeshRenderer.material;
		}
	}

	public void SetCustomEyeState(int aEyeOpenedId, int aEyeClosedId)
	{
		m_Eye_Opened = aEyeOpenedId;
		m_Eye_Closed = aEyeClosedId;
	}

	public void Reset()
	{
		m_IsIdle = false;
		// Clearing to -1 forces ChangeEmotion(0) to rewrite the material even when tile 0 was
		// already current.
		m_CurrentEmotion = -1;
		ChangeEmotion(0);
	}

	protected new void OnDestroy()
	{
		m_GameManager = null;
		m_MeshRenderer = null;
		m_Material = null;

		base.OnDestroy ();
	}

	private void Update ()
	{
		if (!m_GameManager.IsGamePaused)
		{
			if (m_IsIdle)
			{
				m_EyeBlinkTime += Time.deltaTime;
				if (m_EyeIsOpen)
				{
					// m_EyeBlinkTimer starts at 0, so the first idle frame closes the eyes at
					// once.
					if (m_EyeBlinkTime >= m_EyeBlinkTimer)
					{
						m_EyeIsOpen = false;
						m_Material.SetInt(SPRITE_SHEET_TILE_ID, m_Eye_Closed);
						m_EyeBlinkTime = 0.0f;
						m_EyeBlinkTimer = m_EyeCloseTimer;
					}
				}
				else
				{
					if (m_EyeBlinkTime >= m_EyeBlinkTimer)
					{
						m_EyeIsOpen = true;
						m_Material.SetInt(SPRITE_SHEET_TILE_ID, m_Eye_Opened);
						m_EyeBlinkTimer = Random.Range(m_EyeBlinkMinTimer, m_EyeBlinkMaxTimer);
						m_EyeBlinkTime = 0.0f;
					}
				}
			}
		}
	}

	public void ChangeEmotion(int aEmotion)
	{
		if (m_CurrentEmotion != aEmotion)
		{
			m_IsIdle = false;
			m_CurrentEmotion = aEmotion;
			m_Material.SetInt(SPRITE_SHEET_TILE_ID, m_CurrentEmotion);
		}
	}

	public void SetIdle()
	{
		if (!m_IsIdle)
		{
			m_IsIdle = true;
			// Because this stores the open-eye id, a later ChangeEmotion with that same id is
			// ignored and idling continues.
			m_CurrentEmotion = m_Eye_Opened;
			m_Material.SetInt(SPRITE_SHEET_TILE_ID, m_CurrentEmotion);
		}
	}
}
