// Stand-in for Unity's UnityEngine.Application, Screen and SystemInfo: a device with a fixed screen,
// whose data folders are folders of the run (RunFolder, settable by the start and the tests).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown
	}

	public static class Application
	{
		private static string s_RunFolder;

		// The folder that holds what a run writes (persistent data, player prefs, cache).
		public static string RunFolder
		{
			get { return s_RunFolder ?? (s_RunFolder = Path.Combine(AppContext.BaseDirectory, "run")); }
			set { s_RunFolder = value; }
		}

		// The URLs that OpenURL was asked to open, newest last.
		public static readonly List<string> OpenedUrls = new List<string>();

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets"); }
		}

		private static string Folder(string aName)
		{
			string path = Path.Combine(RunFolder, aName);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Unity lets platform, isEditor, systemLanguage, version and productName only be read;
		/// this stub lets them be set, and its defaults describe an Android player.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get; set; }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.1.0";
		public static string bundleIdentifier { get; set; } = "com.frima.mobs";
		public static string identifier { get { return bundleIdentifier; } }
		public static string productName { get; set; } = "Mobs";

		public static void OpenURL(string aUrl)
		{
			OpenedUrls.Add(aUrl);
			Debug.Log("OpenURL: " + aUrl);
		}

		public static void Quit()
		{
			PlayerLoop.SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
			PlayerLoop.QuitRequested = true;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Unity's Screen width, height and dpi are read-only and come from the device; here they
		/// are settable, with a fixed portrait size by default.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 320f;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; set; } = "0123456789abcdef";
	}
}
