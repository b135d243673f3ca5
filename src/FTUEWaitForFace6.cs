/*
 * Early-game step with no UI that only waits. It completes once the face level is above 6, or when
 * a planet change starts, sending its event and saving once. StartFTUE does nothing, and
 * over-callbacks are not stored.
 */
using UnityEngine;
using System.IO;
using FrimaEngine;

[System.Serializable]
public class FTUEWaitForFace6 : FTUEBaseStep, FTUE
{
    private bool m_IsComplete;

    #region FTUE impl.
    public bool IsComplete
    {
        get { return m_IsComplete; }
    }

    public bool IsEarlyGameFtue
    {
        get { return true; }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsComplete);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        if (aVersion >= 1)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
    }

    public void OnGameManagersCreated()
    {
        if (!m_IsComplete)
        {
			// Checked at startup so a save already past face 6 completes without waiting for a
			// planet change.
			CheckPassedFace();
            MonoSingleton<MainManager>.Instance.m_OnStartPlanetChange += OnPlanetChange;
        }
    }

    public void StartFTUE()
    {
        
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
    }
    #endregion

    private void CheckPassedFace()
    {
        if(MonoSingleton<LevelManager>.Instance.FaceLevel>6)
        {
            Complete();
        }
    }

	/// <summary>
	/// Any planet change completes the step, whatever the face level.
	/// </summary>
	private void OnPlanetChange()
	{
		Complete();
	}

    private void Complete()
    {
        // The guard makes repeated planet changes send the event and save only once.
        if (!IsComplete)
        {
            SendEvent();

            m_IsComplete = true;

            MonoSingleton<FTUEManager>.Instance.Save();
        }
    }
}
