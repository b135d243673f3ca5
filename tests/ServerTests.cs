// The game's server side, as the first scene's ServerManager, AnalyticsManager and the game's popups
// join it, against the server stand-in that GameServerStart starts and points ServerConfig at.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FrimaEngine;
using UnityEngine;
using Xunit;

public class ServerTests : EngineTest
{
	private readonly GameServer m_Server;
	private readonly ServerConfig m_Config;

	public ServerTests()
	{
		// The routing answer and transaction caller kept in static fields by an earlier test in
		// this process are dropped before this test's server starts, so the managers ask this
		// server again.
		StartNewProcess();
		m_Server = GameServerStart.Start();
		m_Config = Resources.Load<ServerConfig>(ServerConfig.RESOURCE_PATH);
	}

	public override void Dispose()
	{
		// The server stops before the engine test tears down.
		m_Server.Dispose();
		base.Dispose();
	}

	#region The scene

	// What a new process starts without: the routing answer and the transaction caller that the game
	// keeps in static fields.
	private static void StartNewProcess()
	{
		// The private field is found by name, so renaming it in RoutingCall makes GetField return
		// null and this line throw.
		typeof(RoutingCall).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(TransactionCall).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	// The player leaves the game and starts it again.
	private static void Restart()
	{
		// The loop is reset before the statics are dropped, as a new process has neither.
		PlayerLoop.Reset();
		StartNewProcess();
	}

	// The first scene's VersioningManager and ServerManager with the server settings, the ServerManager
	// started as the Starter starts it.
	private ServerManager StartServerManager()
	{
		// The VersioningManager gets the same config and exists before the ServerManager's
		// InitManager runs.
		new GameObject("VersioningManager").AddComponent<VersioningManager>().m_ServerConfig = m_Config;
		ServerManager manager = new GameObject("ServerManager").AddComponent<ServerManager>();
		manager.m_ServerConfig = m_Config;
		manager.InitManager();
		return manager;
	}

	// The ServerManager, started, once its guest is logged in.
	private ServerManager StartAndLogIn()
	{
		ServerManager manager = StartServerManager();
		// A non-null access token is the sign that the guest login ended.
		RunUntil(() => manager.AccessToken != null);
		return manager;
	}

	// A manager of the application, made from its prefab as the application manager launches it.
	private static T Launch<T>(string aName) where T : Component
	{
		// The prefab sits under "Managers/" in Resources.
		GameObject instance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Managers/" + aName));
		// The instance is renamed because Unity adds "(Clone)" to the names of instantiated
		// objects.
		instance.name = aName;
		return instance.GetComponent<T>();
	}

	#endregion

	private static void RunUntil(Func<bool> aCondition)
	{
		// Fails after 300 frames instead of running on forever when the condition never holds.
		Assert.True(PlayerLoop.RunUntil(aCondition, 300));
	}

	private static T Await<T>(Promise<T> aPromise)
	{
		RunUntil(() => aPromise.State != PromiseState.Pending);
		// A rejected promise fails here on its state, before its value is read.
		Assert.Equal(PromiseState.Fulfilled, aPromise.State);
		return aPromise.Value;
	}

	[Fact]
	public void AtStartTheRoutingAnswerSetsTheCdnLoginMessagingAndReportingPaths()
	{
		ServerManager manager = StartAndLogIn();

		RoutingCall routing = RoutingCall.GetInstance();
		Assert.True(routing.SuccesCall);
		Assert.Equal(m_Server.Url + "/cdn/", routing.CdnPath);
		Assert.Equal(m_Server.Url, routing.LoginPath);
		Assert.Equal(m_Server.Url, routing.MessagingPath);
		Assert.Equal(m_Server.Url, routing.ReportingPath);
		// The routing is asked exactly once at start, with the app, environment and bundle
		// version.
		Dictionary<string, string> asked = Assert.Single(m_Server.RoutingRequests);
		Assert.Equal("splashpop_android", asked["app"]);
		Assert.Equal("live", asked["env"]);
		Assert.Equal(BundleVersion.GetBundleVersion, asked["v"]);
		Assert.Equal(manager.AccessToken.FrimaId, Assert.Single(m_Server.Guests).FrimaId);
		// Initialization can end after the login, so the loop runs on until it does.
		RunUntil(() => manager.Initialized);
		Assert.True(manager.InternetAvailable);
	}

	#region Guest login

	[Fact]
	public void AGuestLogsInAndKeepsItsIdAndReceivesAMessageLeftInTheRunFolderAcrossRestartsOfTheProgram()
	{
		string frimaId = StartAndLogIn().GetGuestFrimaId();
		// The server is stopped before its file is edited, so the next GameServerStart.Start reads
		// the edited file back.
		m_Server.Dispose();
		// While the program is stopped, a message for the player is left in the server's file of the run folder
		string kept = System.IO.Path.Combine(Application.RunFolder, "server.json");
		// Replace matches only the exact text of an empty message list; if the file is written
		// otherwise, nothing changes and no message ever arrives.
		System.IO.File.WriteAllText(kept, System.IO.File.ReadAllText(kept).Replace("\"Messages\": []",
			"\"Messages\": [ { \"Id\": \"hello\", \"FrimaId\": \"" + frimaId + "\", \"Payload\": { \"txt\": \"MESSAGE=Welcome back&HC=5\" } } ]"));

		Restart();
		using (GameServer server = GameServerStart.Start())
		{
			ServerManager manager = StartAndLogIn();

			Assert.Equal(frimaId, manager.AccessToken.FrimaId);
			GameServer.Guest guest = Assert.Single(server.Guests);
			// One login for each run: the first run's login is kept in the file.
			Assert.Equal(2, guest.Logins);
			Assert.Equal(guest.Token, manager.AccessToken.Token);
			RunUntil(() => manager.IsMessagePending());
			// Receiving the message marks it read on the server.
			Assert.True(Assert.Single(server.Messages).Read);
		}
	}

	[Fact]
	public void AGuestTheServerDoesNotKnowIsClearedAndLogsInAnew()
	{
		string forgotten = StartAndLogIn().GetGuestFrimaId();
		m_Server.Dispose();
		// Without its file, the restarted server knows no guest, so the id the game kept is
		// refused.
		System.IO.File.Delete(System.IO.Path.Combine(Application.RunFolder, "server.json"));

		Restart();
		using (GameServer other = GameServerStart.Start())
		{
			ServerManager manager = StartAndLogIn();

			Assert.NotEqual(forgotten, manager.AccessToken.FrimaId);
			Assert.Equal(manager.AccessToken.FrimaId, Assert.Single(other.Guests).FrimaId);
			// The kept guest id is replaced by the new one.
			Assert.Equal(manager.AccessToken.FrimaId, manager.GetGuestFrimaId());
		}
	}

	#endregion

	[Fact]
	public void AGameEventReachesTheServerWithItsFields()
	{
		// The player leaves the game, and the reporting service sends what it kept.
		RunAndLeave();
		// The events were only kept when the player left; this sends them.
		Await(PelrotixAPI.ReportingService.ForceSendBatchedEvents());

		List<Dictionary<string, string>> events = m_Server.Events;
		Assert.Equal(new[] { "InitialLoading_Started", "LoginSuccessful" }, events.Select(e => e["eventId"]));
		Dictionary<string, string> first = events[0];
		Assert.Equal(Application.identifier, first["projectId"]);
		Assert.Equal(Application.platform.ToString(), first["deviceType"]);
		Assert.Equal(Application.version, first["buildVersion"]);
		Assert.Equal(BundleVersion.GetBundleVersion, first["gameVersion"]);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, first["deviceId"]);
		Assert.Equal(PelrotixAPI.ReportingService.InstallUID, first["installId"]);
		// The sequence numbers of a run count from 0.
		Assert.Equal(new[] { "0", "1" }, events.Select(e => e["sequenceNb"]));
		// One pixel hit, carrying the install id.
		Assert.Equal(PelrotixAPI.ReportingService.InstallUID, Assert.Single(m_Server.PixelHits)["uid"]);
	}

	// A run of the program that the player leaves before its events were sent: the scene's managers that
	// the Starter turns on before the ServerManager, then the ServerManager.
	private void RunAndLeave()
	{
		new GameObject("ProfileManager").AddComponent<ProfileManager>();
		new GameObject("SaveManager").AddComponent<SaveManager>();
		new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
		StartAndLogIn();
		// The pause stands for the player leaving, before the events were sent.
		PlayerLoop.SendToAll("OnApplicationPause", true);
	}

	private static void SendKeptEvents()
	{
		Promise<Void> sending = PelrotixAPI.ReportingService.ForceSendBatchedEvents();
		// A rejected send never reaches Fulfilled, so the run ends on the frame limit and fails
		// with the logged errors.
		ShopGame.RunUntil(() => sending.State == PromiseState.Fulfilled);
	}

	[Fact]
	public void TheEventsOfEachRunThePlayerLeftBeforeTheyWereSentAllReachTheServer()
	{
		RunAndLeave();
		Restart();
		RunAndLeave();

		SendKeptEvents();

		// Both runs' events reach the server, in the order of the runs.
		Assert.Equal(new[] { "InitialLoading_Started", "LoginSuccessful", "InitialLoading_Started", "LoginSuccessful" }, m_Server.Events.Select(e => e["eventId"]));
	}

	[Fact]
	public void ASessionFileCutShortIsPassedOverAndTheNextRunsEventsStillReachTheServer()
	{
		RunAndLeave();
		// The device stopped while it wrote the session's file: the file holds only its first half.
		string file = System.IO.Directory.GetFiles(System.IO.Path.Combine(Application.persistentDataPath, "73EBCD51EB954928BD9B4615CCB07EBE")).Single(f => System.IO.Path.GetFileName(f) != "sessions");
		// The session file must hold at least 100 characters, or Substring throws.
		System.IO.File.WriteAllText(file, System.IO.File.ReadAllText(file).Substring(0, 100));
		Restart();
		RunAndLeave();

		SendKeptEvents();

		// Only the second run's events arrive: the cut session is dropped without stopping the
		// others.
		Assert.Equal(new[] { "InitialLoading_Started", "LoginSuccessful" }, m_Server.Events.Select(e => e["eventId"]));
	}

	[Fact]
	public void AnUnreadMessageShowsInItsPopupIsMarkedReadAndDeletedWhenClosed()
	{
		string frimaId = StartAndLogIn().GetGuestFrimaId();
		// Added while the game runs; the game only sees it after the restart.
		m_Server.AddMessage(frimaId, new Dictionary<string, string> { { "txt", "MESSAGE=Welcome back&HC=5" } });

		// At the next start, the scene's screen manager and the launched managers that show popups.
		Restart();
		// The popups need the screen manager and these launched managers before the ServerManager
		// shows a message.
		new GameObject("NGUIScreenManager").AddComponent<NGUIScreenManager>();
		Launch<NativeApiManager>("NativeApiManager");
		Launch<ScreenManagerMobs>("ScreenManagerMobs");
		PopupManagerMobs popups = Launch<PopupManagerMobs>("PopupManagerMobs");
		Launch<BackButtonManager>("BackButtonManager");
		ServerManager manager = StartAndLogIn();
		RunUntil(() => manager.IsMessagePending());
		Assert.True(manager.Messaging.ShowMessage(null));
		RunUntil(() => popups.GetPopup<PelrotixMessagePopup>() != null);
		PelrotixMessagePopup popup = (PelrotixMessagePopup)popups.GetPopup<PelrotixMessagePopup>();

		// "MESSAGE=Welcome back&HC=5" splits into the text, a quantity of 5 and the hard currency
		// icon.
		Assert.Equal("Welcome back", popup.m_DescriptionLabel.text);
		Assert.Equal("5", popup.m_QuantityLabel.text);
		Assert.Equal("ico_currencyhard_UI", popup.m_RewardIcon.spriteName);
		// Showing the message marks it read; only closing the popup deletes it.
		Assert.True(Assert.Single(m_Server.Messages).Read);

		// The player closes it: the message is deleted
		GameplayScene.TapButton(popup.transform.Find("CloseButton"));
		RunUntil(() => popups.GetPopup<PelrotixMessagePopup>() == null);
		Assert.Empty(m_Server.Messages);
	}
}
