// Runs the game from its start (the first scene, the server stand-in) until GameManager has started
// the gameplay managers in the level that the scene loading brings, then plays as a player would:
// closes the popups, presses Play and taps at what the game camera shows.
using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public sealed class GameplayScene : IDisposable
{
	private readonly GameServer m_Server;

	/// <summary>The errors and exceptions logged since the start.</summary>
	public readonly List<string> Errors = new List<string>();

	public GameplayScene()
	{
		Debug.LogReceived += OnLog;
		m_Server = GameServerStart.Start();
		FirstScene.Build();
		PlayerLoop.RunUntil(() => GameManager.IsInstantiated && GameManager.Instance.Initialized && UnityEngine.Object.FindObjectOfType<MainScreen>() != null, 3000);
	}

	private void OnLog(string aMessage, LogType aType)
	{
		if (aType == LogType.Error || aType == LogType.Exception)
		{
			Errors.Add(aMessage);
		}
	}

	/// <summary>Closes the popups that the main screen shows, presses Play and runs until the face's first mobs walk.</summary>
	public void Play()
	{
		PlayerLoop.RunFrames(30);
		foreach (MobsPopup popup in UnityEngine.Object.FindObjectsOfType<MobsPopup>())
		{
			popup.ClosePopup();
		}
		UnityEngine.Object.FindObjectOfType<MainScreen>().OnClickPlay();
		PlayerLoop.RunUntil(() => MobManager.Instance.GetAllMobs().Exists(aMob => !aMob.IsSpawningOrUnspawning()), 1200);
	}

	/// <summary>Touches the screen where the game camera shows the position, for one frame, then lifts the finger.</summary>
	public void Tap(Vector3 aWorldPosition)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(aWorldPosition);
		Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(screen.x, screen.y), phase = TouchPhase.Began });
		PlayerLoop.Frame();
		Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(screen.x, screen.y), phase = TouchPhase.Ended });
		PlayerLoop.Frame();
		Input.SetTouches();
		PlayerLoop.Frame();
	}

	public void Dispose()
	{
		Debug.LogReceived -= OnLog;
		m_Server.Dispose();
	}
}
