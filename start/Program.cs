// The program's start: it plays the host's part. It builds the first scene as the scene would hold
// it, then runs the Unity stand-in's player loop for a number of frames (--frames N, 300 by default)
// or until the game quits, writing what the game logs to the console.
using System;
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
		FirstScene.Build();
		PlayerLoop.RunFrames(frames);
		int ran = Time.frameCount;
		if (!PlayerLoop.QuitRequested)
		{
			Application.Quit();
		}
		server.Dispose();
		Console.WriteLine("Ran " + ran + " frames (" + Time.time.ToString("0.0") + " s of game time).");
		return 0;
	}
}
