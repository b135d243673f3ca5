using FrimaEngine;
using UnityEngine;

/// <summary>
/// A camera that the player's touches move inside the game's camera bounds. It reads the bounds when it
/// awakes; SetInput turns the player's control on or off.
/// </summary>
public abstract class AbstractCamera : UnityBehaviour
{
	protected CameraBounds m_CameraBounds;
	protected bool m_InputActivated = true;
	protected bool m_Initialized;

	protected void Awake()
	{
		Init();
	}

	protected virtual void Init()
	{
		// The game manager's bounds are preferred; searching the scene is the fallback when there
		// is no game manager or it holds none.
		m_CameraBounds = GameManager.IsInstantiated ? GameManager.Instance.m_GameCameraBounds : null;
		if (m_CameraBounds == null)
		{
			m_CameraBounds = FindObjectOfType<CameraBounds>();
		}
		// Stays false when no bounds were found anywhere.
		m_Initialized = m_CameraBounds != null;
	}

	public virtual void SetInput(bool aActive)
	{
		m_InputActivated = aActive;
	}
}
