// The game's server side: the Pelrotix client, as PelrotixAPI wires it, against the server stand-in
// that GameServerStart starts and points ServerConfig at.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using FrimaEngine;
using Pelrotix.ABTest;
using Pelrotix.Login;
using Pelrotix.Messaging;
using Pelrotix.Routing;
using UnityEngine;
using Xunit;

public class ServerTests : EngineTest
{
	private readonly GameServer m_Server = GameServerStart.Start();

	public override void Dispose()
	{
		m_Server.Dispose();
		base.Dispose();
	}

	// Runs frames, in step with the server's answers, until the condition holds.
	private static void RunUntil(Func<bool> aCondition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!aCondition() && watch.Elapsed < TimeSpan.FromSeconds(10))
		{
			PlayerLoop.Frame();
			Thread.Sleep(2);
		}
		Assert.True(aCondition());
	}

	private static T Await<T>(Promise<T> aPromise)
	{
		RunUntil(() => aPromise.State != PromiseState.Pending);
		if (aPromise.State == PromiseState.Rejected)
		{
			throw new Exception("The promise was rejected", aPromise.Error);
		}
		return aPromise.Value;
	}

	[Fact]
	public void TheRoutingAnswerGivesTheCdnLoginMessagingAndReportingPaths()
	{
		ServerConfig config = Resources.Load<ServerConfig>(ServerConfig.RESOURCE_PATH);
		PelrotixAPI.RoutingService.SetContext(config.m_LiveRoutingService, "splashpop_android", Application.version, "live");

		IRoutingData routing = Await(PelrotixAPI.RoutingService.FetchData());

		Assert.Equal(m_Server.Url + "/cdn/", routing.GetValueOrCrash<string>("cdn-path"));
		Assert.Equal(m_Server.TemplatesVersion, routing.GetValueOrCrash<int>("version-templates"));
		Assert.Equal(m_Server.Url, routing.GetValueOrCrash<string>("login-url"));
		Assert.Equal(m_Server.Url, routing.GetValueOrCrash<string>("messaging-url"));
		Assert.Equal(m_Server.Url, routing.GetValueOrCrash<string>("reporting-url"));
		Dictionary<string, string> asked = Assert.Single(m_Server.RoutingRequests);
		Assert.Equal("splashpop_android", asked["app"]);
		Assert.Equal("live", asked["env"]);
	}

	[Fact]
	public void AGuestLogsInAndIsTheSameGuestAfterARestart()
	{
		PelrotixAPI.Cache(CacheKey.LOGIN_URL, m_Server.Url);
		PelrotixAccessToken first = Await(PelrotixAPI.LoginService.GuestLogin());

		PlayerLoop.Reset();
		PelrotixAccessToken second = Await(PelrotixAPI.LoginService.GuestLogin());

		Assert.Equal(first.FrimaId, second.FrimaId);
		Assert.Equal(first.FrimaId, PelrotixAPI.LoginService.GetGuestFrimaId());
		GameServer.Guest guest = Assert.Single(m_Server.Guests);
		Assert.Equal(2, guest.Logins);
		Assert.Equal(second.Token, guest.Token);
	}

	[Fact]
	public void AGuestTheServerDoesNotKnowIsRefusedUntilCleared()
	{
		PelrotixAPI.Cache(CacheKey.LOGIN_URL, m_Server.Url);
		string forgotten = Await(PelrotixAPI.LoginService.GuestLogin()).FrimaId;
		using (GameServer other = GameServer.Start())
		{
			PelrotixAPI.Cache(CacheKey.LOGIN_URL, other.Url);
			Promise<PelrotixAccessToken> refused = PelrotixAPI.LoginService.GuestLogin();
			RunUntil(() => refused.State != PromiseState.Pending);
			Assert.Contains("418", refused.Error.Message);

			PelrotixAPI.LoginService.ClearGuest();
			Assert.NotEqual(forgotten, Await(PelrotixAPI.LoginService.GuestLogin()).FrimaId);
			Assert.Single(other.Guests);
		}
	}

	[Fact]
	public void AGameEventReachesTheServerWithItsFieldsGrouped()
	{
		PelrotixAPI.Cache(CacheKey.REPORTING_URL, m_Server.Url);
		ReportingUtil.SendEvent("Boss_Fight", new Dictionary<string, object> { { "Planet", 3 }, { "Clicks_Per_Second", 1234.5f } }, true);
		PlayerLoop.Frame();
		PlayerLoop.SendToAll("OnApplicationPause", true);

		Await(PelrotixAPI.ReportingService.ForceSendBatchedEvents());

		Dictionary<string, string> reported = Assert.Single(m_Server.Events);
		Assert.Equal("Boss_Fight", reported["eventId"]);
		Assert.Equal("3", reported["Planet"]);
		Assert.Equal("1200", reported["Clicks_Per_Second"]);
		Assert.Equal(Application.identifier, reported["projectId"]);
		Assert.Equal(PelrotixAPI.ReportingService.InstallUID, reported["installId"]);
	}

	[Fact]
	public void ThePageViewPixelReachesTheAnalyticsServer()
	{
		ReportingUtil.SendPageViewPixel();

		RunUntil(() => m_Server.PixelHits.Count == 1);
		Assert.Equal(PelrotixAPI.ReportingService.InstallUID, m_Server.PixelHits[0]["uid"]);
	}

	[Fact]
	public void AnUnreadMessageIsFetchedOnceThenReadUntilDeleted()
	{
		PelrotixAPI.Cache(CacheKey.LOGIN_URL, m_Server.Url);
		PelrotixAPI.Cache(CacheKey.MESSAGING_URL, m_Server.Url);
		PelrotixAccessToken token = Await(PelrotixAPI.LoginService.GuestLogin());
		m_Server.AddMessage(token.FrimaId, new Dictionary<string, string> { { "txt", "MESSAGE=Welcome back&HC=5" } });

		PelrotixMessage message = Assert.Single(Await(PelrotixAPI.MessagingService.FetchUnreadMessages()));
		Assert.Equal("MESSAGE=Welcome back&HC=5", message.Payload["txt"].ToString());
		Assert.Empty(Await(PelrotixAPI.MessagingService.FetchUnreadMessages()));
		Assert.Equal(message.Id, Assert.Single(Await(PelrotixAPI.MessagingService.FetchReadMessages())).Id);

		Await(PelrotixAPI.MessagingService.DeleteMessage(message.Id));
		Assert.Empty(m_Server.Messages);
	}

	[Fact]
	public void AnABTestVariationIsReadAndItsEventsRecorded()
	{
		ServerConfig config = Resources.Load<ServerConfig>(ServerConfig.RESOURCE_PATH);
		PelrotixAPI.Cache(CacheKey.ABTEST_URL, m_Server.Url);
		PelrotixAPI.Cache(CacheKey.ABTEST_PUBLIC_KEY, config.m_ABTestPublicKey);
		PelrotixAPI.Cache(CacheKey.ABTEST_USER_ID, "player-1");
		m_Server.AddTestVariation("DummyTest", "B", new Dictionary<string, string> { { "DummyTestingVariable", "blue" } });

		PelrotixTestVariation variation = Await(PelrotixAPI.ABTestService.GetTestVariation("DummyTest"));
		Assert.Equal("blue", variation.GetOrDefault("DummyTestingVariable", "defaultValue"));
		Assert.Equal("defaultValue", variation.GetOrDefault("MissingVariable", "defaultValue"));

		PelrotixAPI.ABTestService.RecordEvent("DummyTestingViewEvent");
		RunUntil(() => m_Server.TestEvents.Count == 1);
		Assert.Equal("DummyTestingViewEvent", m_Server.TestEvents[0]["event"]);
		Assert.Equal("player-1", m_Server.TestEvents[0]["user"]);
	}
}
