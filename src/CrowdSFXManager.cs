/*
 * Plays a named sound through the audio manager singleton, skipping the request while that sound
 * is already playing so repeated requests do not stack.
 */
using UnityEngine;

using FrimaEngine;

public class CrowdSFXManager : MonoSingleton<CrowdSFXManager>, IManager
{
	#region instance variable(s)
	/// <summary>
	/// Set by InitManager and read through Initialized.
	/// </summary>
	private bool m_Initialized = false;

	private string	m_TmpSFX;
	
	private FrimaEngine.AudioManager 	m_AM;
	#endregion


	#region life-cycle functions
	protected override void Init()
	{}

	/* called when instantiated */
	public void InitManager()
	{	
		// InitManager must run before PlaySFX, which uses this cached instance.
		m_AM = MonoSingleton<FrimaEngine.AudioManager>.Instance;
			
		m_Initialized = true;		
	}

	/* called when cleanup */
	public void CleanupBeforeSceneClosure()
	{}
	#endregion
	
	
	#region	public methods
	/* SFX */
	public void PlaySFX(string sfx)
	{
		m_TmpSFX = sfx;

		if (!AudioController.IsPlaying(m_TmpSFX))
		{
			m_AM.PlaySound(m_TmpSFX, 1, 0, 0);
		}

	}
	#endregion
	
	#region	properties
	public bool Initialized
	{
		get { return m_Initialized;}
	}
	#endregion


    #region MonoBehaviour
	/* called each frame */	
	public void UpdateManager(float aDeltaTime)
	{}
    #endregion
}
