// Starts the stand-in of the game's servers and points the ServerConfig settings at it: each address
// keeps its path and moves to the stand-in's host and port. It also gives the Pelrotix cache the
// address of the A/B test (insights) platform, which the game never sets: on a device the native
// insights SDK holds it.
using System;
using System.Linq;
using UnityEngine;

public static class GameServerStart
{
	public static GameServer Start()
	{
		GameServer server = GameServer.Start();
		ServerConfig config = Resources.Load<ServerConfig>(ServerConfig.RESOURCE_PATH);
		Func<string, string> pointAt = aAddress => server.Url + new Uri(aAddress).PathAndQuery.TrimEnd('/');
		config.m_DevRoutingService = pointAt(config.m_DevRoutingService);
		config.m_StagingRoutingService = pointAt(config.m_StagingRoutingService);
		config.m_LiveRoutingService = pointAt(config.m_LiveRoutingService);
		config.m_InternetCheckAddress = config.m_InternetCheckAddress.Select(pointAt).ToList();
		config.m_PageViewPixelAddress = pointAt(config.m_PageViewPixelAddress);
		PelrotixAPI.Cache(CacheKey.ABTEST_URL, server.Url);
		return server;
	}
}
