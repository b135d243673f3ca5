// The program's start: it plays the host's part. It builds the first scene as the scene would hold
// it, then runs the Unity stand-in's player loop for a number of frames (--frames N, 300 by default)
// or until the game quits, writing what the game logs to the console. Meanwhile it prints each
// loading percentage that the transition screen shows and, once shown, the main screen's name.
using System;
using FrimaEngine;
using UnityEngine;

public static class Program
{
	public static int Main(string[] aArgs)
	{
		int frames = 300;
		for (int i = 0; i < aArgs.Length - 1; ++i)
		{
			if (aArgs[i] == "--frames")
			{
				frames = int.Parse(aArgs[i + 1]);
			}
		}
		GameServer server = GameServerStart.Start();
		StoreStart.Start();
		FirstScene.Build();
		string loading = null;
		UIScreen mainScreen = null;
		for (int i = 0; i < frames && !PlayerLoop.QuitRequested; ++i)
		{
			PlayerLoop.Frame();
			string shown = LoadingPercentage();
			if (!string.IsNullOrEmpty(shown) && shown != loading)
			{
				loading = shown;
				Console.WriteLine("Loading: " + loading);
			}
			if (mainScreen == null)
			{
				mainScreen = MainScreen();
				if (mainScreen != null)
				{
					Console.WriteLine("Main screen: " + mainScreen.name + " (frame " + Time.frameCount + ")");
				}
			}
		}
		int ran = Time.frameCount;
		if (!PlayerLoop.QuitRequested)
		{
			Application.Quit();
		}
		server.Dispose();
		Console.WriteLine("Ran " + ran + " frames (" + Time.time.ToString("0.0") + " s of game time).");
		return 0;
	}

	// The text of the transition screen's completion label, while that screen is shown.
	private static string LoadingPercentage()
	{
		FadeTransition transition = UnityEngine.Object.FindObjectOfType<FadeTransition>();
		return transition != null && transition.m_CompletionLabel != null ? transition.m_CompletionLabel.text : null;
	}

	// The main screen, once the screen manager shows it.
	private static UIScreen MainScreen()
	{
		if (!ScreenManager.IsInstantiated || ScreenEnumMapper.Value == null)
		{
			return null;
		}
		UIScreen screen = ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
		return screen != null && screen.gameObject.activeInHierarchy ? screen : null;
	}
}
