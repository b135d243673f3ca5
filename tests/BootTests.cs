// The boot: the first scene's Starter starts the persistent managers, the templates, the strings,
// the server and the sound banks, then launches the application managers. The tests start the
// game as the program does (FirstScene.Build) against the server stand-in.
using System.IO;
using com.garrarel.mobs.module.clientenum.template;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
	private const int MAX_BOOT_FRAMES = 900;

	private readonly GameServer m_Server = GameServerStart.Start();

	public override void Dispose()
	{
		m_Server.Dispose();
		base.Dispose();
	}

	// Builds the first scene and runs frames until the launched managers are up (the quests have
	// read their templates).
	private static void StartToLaunchedManagers()
	{
		FirstScene.Build();
		Assert.True(PlayerLoop.RunUntil(() => QuestManager.IsInstantiated && QuestManager.Instance.Initialized, MAX_BOOT_FRAMES));
	}

	[Fact]
	public void WithoutTheServerTheGameStartsFromTheInBuildTemplatesAndStrings()
	{
		m_Server.Dispose();

		StartToLaunchedManagers();

		Assert.False(RoutingCall.GetInstance().SuccesCall);
		Assert.True(VersioningManager.Instance.Initialized);
		ClientEnumTemplate languages = TemplateManager.Instance.GetTemplate<ClientEnumTemplate>(LocData.ENUM_TEMPLATE_ID);
		Assert.Equal(12, languages.enumFields.Count);
		Assert.True(LocManager.Instance.Initialized);
		Assert.Equal("Waking up the mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));
	}

	[Fact]
	public void AStringTheChosenLanguageLacksShowsInEnglishAndAnUnknownOneAsItsKey()
	{
		StartToLaunchedManagers();

		PlayerProfile.Instance.Lang = LocData.LANG_GERM;
		Assert.Equal("de", LocManager.Instance.Language);
		Assert.Equal("Waking up the mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));

		PlayerProfile.Instance.Lang = LocData.LANG_FR;
		Assert.Equal("On réveille les mobs", LocManager.Instance.GetString(LocData.SECTION_HOME, "HOME_LOADING_MESSAGE_1"));
		Assert.Equal("Boss fight", LocManager.Instance.GetString(LocData.SECTION_POPUP, "FACE_SELECTOR_BOSS_FIGHT"));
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
		Assert.Equal("Hero", PlayerProfile.Instance.PlayerName);
		Assert.False(PlayerProfile.Instance.IsNameValid);
		Assert.Equal(LocData.LANG_EN, PlayerProfile.Instance.Lang);
	}
}
