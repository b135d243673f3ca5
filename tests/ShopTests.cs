// The shop, purchases, currency rates, fairies and ads, as the program starts them: the server and
// store stand-ins, then the first scene and the managers it launches.
using System;
using System.Linq;
using System.Threading;
using FrimaEngine;
using UnityEngine;
using Xunit;

/// <summary>The game as the program starts it.</summary>
public static class ShopGame
{
	private static readonly System.Collections.Generic.List<string> s_Errors = new System.Collections.Generic.List<string>();

	static ShopGame()
	{
		Debug.LogReceived += (aMessage, aType) =>
		{
			if (aType == LogType.Error || aType == LogType.Exception)
			{
				s_Errors.Add(aMessage);
			}
		};
	}

	/// <summary>Starts the server and store stand-ins and the first scene, as the program does.</summary>
	public static GameServer Start()
	{
		s_Errors.Clear();
		GameServer server = GameServerStart.Start();
		StoreStart.Start();
		FirstScene.Build();
		return server;
	}

	/// <summary>Runs frames, in step with the server's answers, until the condition holds.</summary>
	public static void RunUntil(Func<bool> aCondition, int aMaxFrames = 600)
	{
		for (int i = 0; i < aMaxFrames && !aCondition(); ++i)
		{
			PlayerLoop.Frame();
			Thread.Sleep(1);
		}
		Assert.True(aCondition(), "Not reached; errors logged: " + string.Join("\n", s_Errors));
	}

	/// <summary>The active object of that type, or null.</summary>
	public static T Shown<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
	}

	/// <summary>Taps the named button of a screen: NGUI sends it OnClick.</summary>
	public static void Tap(Component aScreen, string aButton)
	{
		Transform button = aScreen.GetComponentsInChildren<Transform>(true).First(t => t.name == aButton);
		button.gameObject.SendMessage("OnClick");
	}

	/// <summary>Runs until the main screen shows.</summary>
	public static MainScreen RunUntilMainScreen()
	{
		RunUntil(() => Shown<MainScreen>() != null);
		return Shown<MainScreen>();
	}

	/// <summary>Runs until the shop and the store are ready.</summary>
	public static void RunUntilShopReady()
	{
		RunUntil(() => ShopManager.IsInstantiated && ShopManager.Instance.Initialized && IAPManager.IsInstantiated && IAPManager.Instance.IsInit);
	}
}

public class ShopTests : EngineTest
{
	private readonly GameServer m_Server;

	public ShopTests()
	{
		m_Server = ShopGame.Start();
	}

	public override void Dispose()
	{
		m_Server.Dispose();
		base.Dispose();
	}

	#region Currency rates

	[Fact]
	public void TheStoreListsInUSDSoPricesConvertToUSDAtTheRateOne()
	{
		ShopGame.RunUntilShopReady();
		ShopGame.RunUntil(() => CurrencyRateManager.IsCurrencyRateValid);

		Assert.Equal(1d, CurrencyRateManager.CurrencyRate);
		Assert.Equal("USD", IAPManager.Instance.GetPriceCurrencyCode());
		Assert.Equal(9.99, double.Parse(IAPManager.Instance.GetPriceInUSD("com.frima.mobs.hc_bundle_2"), System.Globalization.CultureInfo.InvariantCulture));
		Assert.Equal("-", IAPManager.Instance.GetPriceInUSD("com.frima.mobs.unknown"));
	}

	#endregion
}
