// The game as the start runs it, for the meta tests (quests, achievements, stillframes, game
// feedback, tutorial): the server stand-in, the first scene, and frames run in step with the
// server's answers. A restart destroys the scene and builds it again over the same run folder,
// as the player closing and opening the game.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using FrimaEngine;
using UnityEngine;
using Xunit;

public sealed class MetaGame : IDisposable
{
	private GameServer m_Server;

	/// <summary>The server stand-in that the game's current launch talks to.</summary>
	public GameServer Server { get { return m_Server; } }

	/// <summary>The exceptions and errors logged since the game started.</summary>
	public readonly List<string> Errors = new List<string>();

	public MetaGame()
	{
		// Subscribed before the first launch, so errors logged while the first scene builds are
		// collected too.
		UnityEngine.Debug.LogReceived += OnLog;
		Start();
	}

	// A launch of the game reads its assets afresh, then starts as the host does
	private void Start()
	{
		// The self-assignment goes through the property's setter, which is what makes a launch
		// read its assets afresh; it comes before the server and scene so both see the fresh
		// assets.
		Resources.RootPath = Resources.RootPath;
		m_Server = GameServerStart.Start();
		FirstScene.Build();
	}

	private void OnLog(string aMessage, LogType aType)
	{
		if (aType == LogType.Error || aType == LogType.Exception)
		{
			Errors.Add(aMessage);
		}
	}

	/// <summary>Runs frames, in step with the server's answers, until the condition holds.</summary>
	public void RunUntil(Func<bool> aCondition, double aSeconds = 10)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// Stops on the condition, on the timeout or on a quit request. A quit or timeout ends in
		// the assert below failing, with every logged error in its message.
		while (!aCondition() && watch.Elapsed < TimeSpan.FromSeconds(aSeconds) && !PlayerLoop.QuitRequested)
		{
			PlayerLoop.Frame();
			// Every 20th frame the loop sleeps 1 ms, so a long wait still yields the thread
			// without slowing each frame.
			if (Time.frameCount % 20 == 0)
			{
				Thread.Sleep(1);
			}
		}
		// The condition runs once per frame and once more here. A condition that acts (taps,
		// upgrades) therefore acts one extra time.
		Assert.True(aCondition(), "Not reached in " + aSeconds + " s; errors: " + string.Join("\n", Errors));
	}

	/// <summary>Runs frames in step with the server's answers.</summary>
	public void RunFrames(int aCount)
	{
		for (int i = 0; i < aCount && !PlayerLoop.QuitRequested; ++i)
		{
			PlayerLoop.Frame();
			if (Time.frameCount % 20 == 0)
			{
				Thread.Sleep(1);
			}
		}
	}

	/// <summary>Runs frames for a while of real time (for what the game times with the clock).</summary>
	public void RunFor(double aSeconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (watch.Elapsed < TimeSpan.FromSeconds(aSeconds) && !PlayerLoop.QuitRequested)
		{
			// The clock is checked only every 10 frames, so the run can overshoot by up to 9
			// frames.
			RunFrames(10);
		}
	}

	/// <summary>Runs the start until the application managers are launched and the quests handed out.</summary>
	public MetaGame UntilManagersReady()
	{
		RunUntil(() =>
		{
			RDataLauncher launcher = UnityEngine.Object.FindObjectOfType<RDataLauncher>();
			// The check that ProgressionLoading is above 0 keeps 0 >= 0 from passing before the
			// launcher has counted any object.
			return launcher != null && launcher.ProgressionLoading > 0 && launcher.ProgressionLoading >= launcher.CountObjectLoading
				&& QuestManager.IsInstantiated && QuestManager.Instance.Initialized;
		});
		return this;
	}

	/// <summary>Runs the start to the main screen (the planet's scene and its managers are there) and closes the popups it opens with.</summary>
	public MetaGame UntilMainScreen()
	{
		RunUntil(() =>
		{
			MainScreen main = UnityEngine.Object.FindObjectOfType<MainScreen>();
			return main != null && main.gameObject.activeInHierarchy;
		}, 20);
		// Gives the popups the main screen opens with time to appear before they are tapped
		// through.
		RunFrames(30);
		foreach (MobsPopup popup in UnityEngine.Object.FindObjectsOfType<MobsPopup>())
		{
			GameplayScene.TapThrough(popup);
		}
		return this;
	}

	/// <summary>Runs the start to the main screen and plays: the game goes to the planet's face until its wave's first mob runs.</summary>
	public void Play()
	{
		UntilMainScreen();
		TapButton(UnityEngine.Object.FindObjectOfType<MainScreen>(), "PlayOverlay/PlayButton");
		UntilMobsRun();
	}

	/// <summary>Runs frames until a mob of the wave runs.</summary>
	public void UntilMobsRun()
	{
		// A mob still playing its spawn or unspawn does not count, so a later tap finds a mob that
		// can be hit.
		RunUntil(() => MobManager.Instance.GetAllMobs().Exists(aMob => !aMob.IsSpawningOrUnspawning()), 20);
	}

	/// <summary>Touches the screen where the game camera shows the position, for one frame, then lifts the finger.</summary>
	public void Tap(Vector3 aWorldPosition)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(aWorldPosition);
		// Held for one frame; TapButton holds for two.
		GameplayScene.TapScreen(screen, 1);
	}

	/// <summary>Taps a button of a screen, found by its path under the screen, where the screen's camera shows it, then lets the frame after the tap run.</summary>
	public void TapButton(UIScreen aScreen, string aButton)
	{
		// Uses the screen's own first camera, not the main camera, to place the tap. Find returns
		// null for a wrong path, which throws here.
		Vector3 screen = aScreen.m_ScreenCameras[0].WorldToScreenPoint(aScreen.transform.Find(aButton).position);
		GameplayScene.TapScreen(screen, 2);
	}

	/// <summary>Closes the game (the application quits) and opens it again on the same saves.</summary>
	public void Restart()
	{
		// The quit comes first so the game saves before the new launch reads those saves. The old
		// server is gone before Start makes the next one.
		Application.Quit();
		m_Server.Dispose();
		PlayerLoop.Reset();
		Start();
	}

	public void Dispose()
	{
		// Unsubscribing keeps a later test's logs out of this list.
		UnityEngine.Debug.LogReceived -= OnLog;
		m_Server.Dispose();
	}
}
