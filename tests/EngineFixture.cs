// The engine stand-in is one global state: the tests run one at a time, each from an empty scene.
using System;
using System.Reflection;
using FrimaEngine;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the engine tests. xUnit builds one instance per test, so the constructor gives each test
/// an empty scene and its own run folder
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected EngineTest()
	{
		PlayerLoop.Reset();
		Debug.WriteToConsole = false;
		// A new GUID folder per test, so no test reads another's saves; Restart keeps it
		Application.RunFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mobs-tests-" + Guid.NewGuid().ToString("N"));
		ForgetProcessState();
	}

	// Ends the scene and forgets what the game keeps for the whole process (the singletons' destroyed
	// instances, the routing answer, the transaction caller, the loaded templates, the buttons' shared
	// click delay, the ads SDK's listeners, the session's wave count, the loaded assets), as when the
	// program is started again; the run folder stays.
	protected static void Restart()
	{
		PlayerLoop.Reset();
		ForgetProcessState();
		// Drops the loaded assets, as Dispose does
		Resources.RootPath = Resources.RootPath;
	}

	private static void ForgetProcessState()
	{
		// Walks each type's base chain up to the closed MonoSingleton<T>. An open generic type has
		// no settable static field, so it is skipped
		foreach (Type type in typeof(MonoSingleton<>).Assembly.GetTypes())
		{
			Type singleton = type.BaseType;
			while (singleton != null && !(singleton.IsGenericType && singleton.GetGenericTypeDefinition() == typeof(MonoSingleton<>)))
			{
				singleton = singleton.BaseType;
			}
			if (singleton != null && !singleton.ContainsGenericParameters)
			{
				// GetField returns null if a field is renamed, and SetValue then throws, so every
				// test fails at construction
				singleton.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
		}
		typeof(RoutingCall).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(TransactionCall).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(frima.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Each test starts with a new shared delay of 2 frames
		typeof(UIButtonMob).GetField("m_FrameDelay", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new FrameDelay { m_FrameDelay = 2 });
		UIButtonMob.m_OnlyClickableButton = null;
		typeof(SpawnManager).GetField("m_WavesThisSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
		// Clears every non-public static field of the callback class, so no listener registered by
		// an earlier test survives
		foreach (FieldInfo listeners in typeof(FyberPlugin.FyberCallback).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
		{
			listeners.SetValue(null, null);
		}
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
		// The assets that the test loaded keep what the run did to them (unlocks, cooldowns, perks):
		// the next test reads them afresh, as a new run of the program would.
		Resources.RootPath = Resources.RootPath;
	}
}
