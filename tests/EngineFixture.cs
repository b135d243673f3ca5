// The engine stand-in is one global state: the tests run one at a time, each from an empty scene.
using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected EngineTest()
	{
		PlayerLoop.Reset();
		Debug.WriteToConsole = false;
		Application.RunFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mobs-tests-" + Guid.NewGuid().ToString("N"));
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
	}
}
