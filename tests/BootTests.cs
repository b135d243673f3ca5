// The boot: the first scene's Starter starts the persistent managers, the templates, the strings,
// the server and the sound banks, launches the application managers, then MainManager loads the
// level and shows the main screen. The tests start the game as the program does
// (FirstScene.Build) against the server stand-in.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.garrarel.mobs.module.clientenum.template;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
	/// <summary>
	/// Frame bound for every boot wait: the boot waits assert on RunUntil's result, so a boot that
	/// never gets there fails instead of running forever
	/// </summary>
	private const int MAX_BOOT_FRAMES = 900;

	private readonly GameServer m_Server = GameServerStart.Start();

	public override void Dispose()
	{
		m_Server.Dispose();
		base.Dispose();
	}

	#region Helpers

	// Builds the first scene and runs frames until the launched managers are up (the quests have
	// read their templates).
	private static void StartToLaunchedManagers()
	{
		FirstScene.Build();
		Assert.True(PlayerLoop.RunUntil(() => QuestManager.IsInstantiated && QuestManager.Instance.Initialized, MAX_BOOT_FRAMES));
	}

	// Builds the first scene and runs frames until the main screen shows with the gameplay managers
	// started and the transition gone; returns the loading percentages that the transition showed.
	private static List<string> StartToMainScreen()
	{
		List<string> shown = new List<string>();
		FirstScene.Build();
		bool reached = PlayerLoop.RunUntil(() =>
		{
			FadeTransition transition = Object.FindObjectOfType<FadeTransition>();
			string label = transition != null ? transition.m_CompletionLabel.text : null;
			// A label is recorded only when it differs from the last one recorded, so a label held
			// over many frames counts once: frames showing "0 %", "0 %", "50 %" give ["0 %", "50
			// %"]
			if (!string.IsNullOrEmpty(label) && (shown.Count == 0 || shown[shown.Count - 1] != label))
			{
				shown.Add(label);
			}
			// The wait ends only once the transition is gone, so the last label it showed has
			// already been recorded
			return transition == null && MainScreen() != null && GameManager.IsInstantiated && GameManager.Instance.Initialized;
		}, MAX_BOOT_FRAMES);
		Assert.True(reached, "The main screen did not show");
		return shown;
	}

	private static UIScreen MainScreen()
	{
		UIScreen screen = ScreenManager.IsInstantiated ? ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.MainScreen]) : null;
		// A screen that exists but is inactive in the hierarchy counts as not shown
		return screen != null && screen.gameObject.activeInHierarchy ? screen : null;
	}

	// Closes with the back key, as a player does, the popups that the main screen shows once they are up.
	private static void CloseThePopupsWithTheBackKey()
	{
		// At most 10 popups are closed. Each round waits up to 30 frames for a popup and stops
		// once none shows, then gives the popup 15 frames before the back key
		for (int i = 0; i < 10 && PlayerLoop.RunUntil(() => PopupManagerMobs.Instance.CurrentPopupCount > 0, 30); ++i)
		{
			PlayerLoop.RunFrames(15);
			UITests.PressBack();
		}
		Assert.Equal(0, PopupManagerMobs.Instance.CurrentPopupCount);
	}

	// Quits as the host does (the game saves), then starts anew with the same run folder.
	private static void QuitAndRestart()
	{
		Application.Quit();
		Restart();
	}

	#endregion

	#region Jobs

	[Fact]
	public void TheGameStartsAndReachesTheMainScreen()
	{
		List<string> shown = StartToMainScreen();

		Assert.Equal("MainScreen", MainScreen().name);
		// The first word of each label must be the percentage, or int.Parse throws
		List<int> percentages = shown.ConvertAll(s => int.Parse(s.Split(' ')[0]));
		Assert.Equal(0, percentages.First());
		Assert.Contains(50, percentages);
		Assert.Equal(100, percentages.Last());
		// The percentages never go down: the list equals its sorted copy
		Assert.Equal(percentages.OrderBy(p => p), percentages);
	}

	[Fact]
	public void OnADeviceWhoseLanguageWritesDecimalsWithACommaTheGameReachesTheMainScreen()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// A culture whose decimal separator is a comma. The finally block puts the previous
		// culture back so the tests that follow do not run under it
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
		try
		{
			StartToMainScreen();
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void ASecondStartLoadsWhatTheFirstSaved()
	{
		StartToMainScreen();
		PlayerProfile.Instance.ChangePlayerName("Zorglub", true);
		PlayerProfile.Instance.MusicEnabled = false;
		// The boss of planet 1's last face
		PlayerProgression firstBoss = new PlayerProgression(PlayerProgression.FACES_PER_PLANET, 1, true);
		LevelManager.Instance.SeeBoss(firstBoss);
		QuitAndRestart();

		StartToMainScreen();

		Assert.Equal("Zorglub", PlayerProfile.Instance.PlayerName);
		Assert.True(PlayerProfile.Instance.IsNameValid);
		Assert.False(PlayerProfile.Instance.MusicEnabled);
		// Sound effects were never changed, so saving music off must leave them at their default
		Assert.True(PlayerProfile.Instance.SFXEnabled);
		Assert.True(LevelManager.Instance.HasBossBeenSeen(firstBoss));
	}

	[Fact]
	public void TheLanguageChosenOnTheLanguageScreenShowsItsStrings()
	{
		StartToMainScreen();
		CloseThePopupsWithTheBackKey();
		GameplayScene.TapButton(MainScreen().transform.Find("OptionButton"));
		OptionScreen options = ScreenManagerMobs.Instance.GetOptionScreen();
		Assert.True(options.gameObject.activeInHierarchy);
		GameplayScene.TapButton(options.transform.Find("LanguageButton"));
		LanguageScreen languages = Object.FindObjectOfType<LanguageScreen>();
		Assert.NotNull(languages);
		Assert.False(options.gameObject.activeInHierarchy);

		// The player looks at the flags and presses each one: it chooses its language. Then the French one.
		PlayerLoop.RunFrames(5);
		// Only the flags whose buttons are active are tapped, and each tap must choose the
		// language whose icon that flag shows
		foreach (LanguageScreen.LangButton shown in languages.m_AllFlags.Where(f => f.m_Btn.gameObject.activeSelf))
		{
			GameplayScene.TapButton(shown.m_Btn.transform);
			Assert.Equal(shown.m_Icon.spriteName, LocData.CodesAndIcon[PlayerProfile.Instance.Lang]);
		}
		string french = LocData.CodesAndIcon[LocData.LANG_FR];
		UIButtonMob flag = languages.m_AllFlags.First(f => f.m_Icon.spriteName == french).m_Btn;
		GameplayScene.TapButton(flag.transform);

		Assert.Equal(LocData.LANG_FR, PlayerProfile.Instance.Lang);
		Assert.Equal("On réveille les mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));
		// The button of the language already chosen is disabled
		Assert.False(flag.isEnabled);
		GameplayScene.TapButton(languages.transform.Find("BackButton"));
		Assert.True(options.gameObject.activeInHierarchy);
		Assert.Equal(french, options.m_LangFlag.spriteName);
		// The screens show their French strings: the options' captions and the credits' roles
		Assert.Equal("Crédits", options.transform.Find("CreditsButton/Label").GetComponent<UILabel>().text);
		GameplayScene.TapScreen(options.m_ScreenCameras[0].WorldToScreenPoint(options.transform.Find("CreditsButton").position), 2);
		ShopGame.RunUntil(() => ShopGame.Shown<CreditsScreen>() != null);
		Assert.Equal("Producteur exécutif", ShopGame.Shown<CreditsScreen>().m_Roles[0].text);
	}

	#endregion

	#region Rules

	[Fact]
	public void WithoutTheServerTheGameStartsFromTheInBuildTemplatesAndStrings()
	{
		// The server stops before the boot, so the routing call fails and the game must fall back
		// on what the build holds
		m_Server.Dispose();

		StartToLaunchedManagers();

		Assert.False(RoutingCall.GetInstance().SuccesCall);
		Assert.True(VersioningManager.Instance.Initialized);
		ClientEnumTemplate languages = TemplateManager.Instance.GetTemplate<ClientEnumTemplate>(LocData.ENUM_TEMPLATE_ID);
		// The build's language list has 12 fields; the CDN test below cuts it to 2
		Assert.Equal(12, languages.enumFields.Count);
		Assert.True(LocManager.Instance.Initialized);
		Assert.Equal("Waking up the mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));
	}

	/// <summary>A CDN folder of the run that holds the game's templates (V117) and a newer version 118 whose census
	/// names its own aTemplate, made by aNewJson from the build's one; returns the folder.</summary>
	internal static string CdnWithNewerTemplate(string aTemplate, System.Func<string, string> aNewJson)
	{
		// File.Copy does not overwrite and throws if the copy already exists, so this builds the
		// folder once per run folder
		string cdn = Path.Combine(Application.RunFolder, "cdn");
		string inBuild = Path.Combine(Application.streamingAssetsPath, "Templates", "versioning", "V117");
		foreach (string file in Directory.GetFiles(inBuild, "*.json", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(cdn, "versioning", "V117", Path.GetRelativePath(inBuild, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		Directory.CreateDirectory(Path.Combine(cdn, "versioning", "V118", "templates"));
		// Only the path of aTemplate is moved to V118. The census's other entries still point into
		// V117, whose copies are made above
		File.WriteAllText(Path.Combine(cdn, "versioning", "V118", "census.json"), File.ReadAllText(Path.Combine(inBuild, "census.json")).Replace("V117/templates/" + aTemplate, "V118/templates/" + aTemplate));
		File.WriteAllText(Path.Combine(cdn, "versioning", "V118", "templates", aTemplate + ".json"), aNewJson(File.ReadAllText(Path.Combine(inBuild, "templates", aTemplate + ".json"))));
		return cdn;
	}

	[Fact]
	public void ANewerTemplatesVersionThatTheRoutingNamesIsLoadedFromTheCdn()
	{
		// The CDN holds the game's templates and a newer census whose language list is English and French only.
		string cdn = CdnWithNewerTemplate("ClientEnumTemplate", aInBuild =>
			"[{ \"Id\": \"" + LocData.ENUM_TEMPLATE_ID + "\", \"enumName\": \"Language\", \"enumFields\": [\"58a000000000000000000001\", \"58a000000000000000000002\"] }]");
		m_Server.CdnFolder = cdn;
		// The server names version 118, which only the CDN folder holds
		m_Server.TemplatesVersion = 118;

		StartToLaunchedManagers();

		ClientEnumTemplate languages = TemplateManager.Instance.GetTemplate<ClientEnumTemplate>(LocData.ENUM_TEMPLATE_ID);
		Assert.Equal(2, languages.enumFields.Count);
		Assert.NotNull(TemplateManager.Instance.GetTemplate<ClientEnumFieldTemplate>("58a000000000000000000002"));
		// The census fetched from the CDN is cached under the persistent data path
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "caching", "versioning", "V118", "census.json")));
	}

	[Fact]
	public void AStringTheChosenLanguageLacksShowsInEnglishAndAnUnknownOneAsItsKey()
	{
		StartToLaunchedManagers();

		// German lacks this string, so it shows in English
		PlayerProfile.Instance.Lang = LocData.LANG_GERM;
		Assert.Equal("de", LocManager.Instance.Language);
		Assert.Equal("Waking up the mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));

		PlayerProfile.Instance.Lang = LocData.LANG_FR;
		Assert.Equal("On réveille les mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));
		// A key that no language holds comes back unchanged
		Assert.Equal("NO_SUCH_STRING", LocManager.Instance.GetString(LocData.SECTION_POPUP, "NO_SUCH_STRING"));
	}

	[Fact]
	public void AProfileThatCannotBeReadStartsAsANewPlayerNamedFromTheInBuildStrings()
	{
		Directory.CreateDirectory(ProfileManager.ProfileFolder);
		// Save version 2, music off, then nothing more.
		File.WriteAllBytes(Path.Combine(ProfileManager.ProfileFolder, "PlayerProfile.sav"), new byte[] { 2, 0, 0, 0, 0 });

		StartToLaunchedManagers();

		Assert.True(PlayerProfile.Instance.MusicEnabled);
		// The name comes from the in-build strings, and it is not valid, so the player still has
		// to choose one
		Assert.Equal("Hero", PlayerProfile.Instance.PlayerName);
		Assert.False(PlayerProfile.Instance.IsNameValid);
		Assert.Equal(LocData.LANG_EN, PlayerProfile.Instance.Lang);
	}

	#endregion
}
