// What the start shows of the gameplay: with --play it plays as a player would once the main screen
// shows (it closes the popups the main screen shows, then presses Play), then it prints each wave
// that starts on a face, the mobs that come on the face and the faces completed.
using System;
using FrimaEngine;
using UnityEngine;

public static class GameplayWatch
{
	private const int READING_FRAMES = 15;

	private static bool s_Played;
	private static int s_MainScreenFrame = -1;
	private static WaveConfig s_Wave;
	private static int s_Mobs;
	private static bool s_Completed;

	/// <summary>Runs once a frame, after the frame.</summary>
	public static void Frame(bool aPlay)
	{
		if (aPlay && !s_Played)
		{
			Play();
		}
		if (!GameManager.IsInstantiated || !GameManager.Instance.Initialized || !SpawnManager.Instance.Initialized)
		{
			return;
		}
		WaveConfig wave = SpawnManager.Instance.CurrentWaveConfig;
		if (wave != null && wave != s_Wave)
		{
			s_Wave = wave;
			PlayerProgression progression = LevelManager.Instance.PlayerProgression;
			Console.WriteLine("Wave " + wave.name + " on face " + progression.m_FaceNumber + " of planet " + progression.m_PlanetNumber + " (world face " + WorldManager.Instance.CurrentWorldFaceId + ")");
		}
		int mobs = MobManager.Instance.GetMobCount();
		if (mobs != s_Mobs)
		{
			Console.WriteLine("Mobs on the face: " + mobs + " (frame " + Time.frameCount + ")");
		}
		s_Mobs = mobs;
		if (ObjectiveManager.Instance.Completed != s_Completed)
		{
			s_Completed = ObjectiveManager.Instance.Completed;
			if (s_Completed)
			{
				Console.WriteLine("Face completed: " + ObjectiveManager.Instance.NbOfStars + " stars");
			}
		}
	}

	// Once the main screen has shown a while, closes its popups, then presses its Play button.
	private static void Play()
	{
		MainScreen mainScreen = UnityEngine.Object.FindObjectOfType<MainScreen>();
		if (mainScreen == null || !GameManager.IsInstantiated || !GameManager.Instance.Initialized)
		{
			return;
		}
		if (s_MainScreenFrame < 0)
		{
			s_MainScreenFrame = Time.frameCount;
		}
		if (Time.frameCount - s_MainScreenFrame < READING_FRAMES)
		{
			return;
		}
		MobsPopup popup = UnityEngine.Object.FindObjectOfType<MobsPopup>();
		if (popup != null)
		{
			popup.ClosePopup();
			s_MainScreenFrame = Time.frameCount;
			return;
		}
		Console.WriteLine("Play (frame " + Time.frameCount + ")");
		mainScreen.transform.Find("PlayButton").gameObject.SendMessage("OnClick");
		s_Played = true;
	}
}
