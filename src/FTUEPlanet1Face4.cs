/*
 * Shows a four-slide text bubble when waves start while the player progression is exactly planet
 * 1, face 4. The step completes when that bubble closes. On load, a progression at or past both
 * numbers completes the step at once. m_IsRegistered keeps the wave-start subscription single and
 * lets UnregisterEvents remove it only once. Only m_IsComplete is saved.
 */
using FrimaEngine;
using System;
using System.IO;

[Serializable]
public class FTUEPlanet1Face4 : FTUEBaseStep, FTUE
{
	/// <summary>
	/// An empty delegate lets Complete invoke listeners without a null check.
	/// </summary>
	private System.Action<FTUE> m_OnFTUEOverDel = delegate(FTUE val) {};
	private bool m_IsComplete;
	/// <summary>
	/// Not saved; it stops a second OnGameManagersCreated call from registering the handler twice.
	/// </summary>
	private bool m_IsRegistered;

	public static int PLANET_NUMBER = 1;
	public static int FACE_NUMBER = 4;

	public bool IsComplete
	{
		get { return m_IsComplete; }
	}

	public bool IsEarlyGameFtue
	{
		get { return true; }
	}


	// Save/Load -----------------------------------------------------------------------------------

	public void Save(BinaryWriter aWriter)
	{
		aWriter.Write(m_IsComplete);
	}

	public void Load(BinaryReader aReader, int aVersion)
	{
		// Saves before version 7 carry no flag for this step, so it stays false.
		if (aVersion >= 7)
		{
			m_IsComplete = aReader.ReadBoolean();
		}
	}


	// FTUE methods --------------------------------------------------------------------------------

	public void ResetGame()
	{
		m_IsComplete = false;
	}

	public void OnGameManagersCreated()
	{
		if (!m_IsComplete && !m_IsRegistered)
		{
			MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(OnSpawnStarted, this);
			m_IsRegistered = true;
			CheckPassedFace();
		}
	}

	public void StartFTUE()
	{
		ShowTexts();
	}

	public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel += aCallback;
	}

	public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
	{
		m_OnFTUEOverDel -= aCallback;
	}

	private void CheckPassedFace()
	{
		PlayerProgression currentFceNumber = MonoSingleton<LevelManager>.Instance.PlayerProgression;

		// Each field must reach its threshold on its own: planet 1 face 5 passes, while planet 2
		// face 3 does not, since 3 is under 4.
		if (currentFceNumber.m_PlanetNumber >= PLANET_NUMBER && currentFceNumber.m_FaceNumber >= FACE_NUMBER)
		{
			Complete();
		}
	}

	private void OnSpawnStarted()
	{
		if (IsComplete)
		{
			return;
		}
		PlayerProgression currentFceNumber = MonoSingleton<LevelManager>.Instance.PlayerProgression;

		// Needs an exact match, unlike the at-or-past test in CheckPassedFace.
		if (currentFceNumber.m_PlanetNumber == PLANET_NUMBER && currentFceNumber.m_FaceNumber == FACE_NUMBER)
		{
			MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this);
		}
	}

	private void ShowTexts()
	{
		string[] texts = new string[]
		{
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_A"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_B"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_C"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_3_WAVE_2_D")
		};

		BubbleScreenManager.TextBubbleCreationInfo txxtBubInf = new BubbleScreenManager.TextBubbleCreationInfo()
		{
			m_Texts = texts,
			m_Position = TextBubblePosition.Bottom,
			m_OnClose = OnBubbleComplete
		};

		// OnBubbleComplete runs when the player closes the last slide.
		MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(txxtBubInf);
	}

	private void OnBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
	{
		// Detaches the handler before completing.
		info.m_OnClose -= OnBubbleComplete;
		Complete();
	}

	private void UnregisterEvents()
	{
		if (m_IsRegistered)
		{
			MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Unregister(OnSpawnStarted);
			m_IsRegistered = false;
		}
	}

	private void Complete()
	{
		// Listeners are notified on every call; the save, unregistering and event happen only the
		// first time.
		m_OnFTUEOverDel((FTUE) this);

		if (!IsComplete)
		{
			m_IsComplete = true;
			// Stops further wave-start requests before saving.
			UnregisterEvents();
			MonoSingleton<FTUEManager>.Instance.Save();
			SendEvent();
		}
	}
}
