/*
 * Static entry point that builds the library's services from one ServiceContainer. The static
 * constructor registers two kinds of factories. Boundary factories receive a GameObject and mostly
 * add a Unity component to it. Service factories pull their dependencies from the container by
 * interface. The public properties fetch services from the container. The static cache methods
 * write into the single CacheBoundary, which is also the container's registered cache boundary, so
 * values cached here are the ones services read.
 */
using UnityEngine;
using Pelrotix;
using Pelrotix.Impl.AppState;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Logging;
using Pelrotix.Impl.Storage;
using Pelrotix.Impl.FileIO;
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.Threading;
using Pelrotix.Impl;
using Pelrotix.ABTest;
using Pelrotix.ABTest.Impl;
using Pelrotix.Login;
using Pelrotix.Login.Impl;
using Pelrotix.Messaging;
using Pelrotix.Messaging.Impl;
using Pelrotix.Reporting;
using Pelrotix.Reporting.Impl;
using Pelrotix.Transaction;
using Pelrotix.Transaction.Impl;
using Pelrotix.Routing;
using Pelrotix.Routing.Impl;

public static class PelrotixAPI
{
	private static readonly ServiceContainer m_ServiceContainer = new ServiceContainer();
	/// <summary>
	/// Created eagerly and kept outside the container so the static cache methods can reach it
	/// directly; the registered factory ignores its GameObject and returns this same object.
	/// </summary>
	private static readonly ICacheBoundary m_Cache = new CacheBoundary();

	/// <summary>
	/// C# runs this once, before the first access to any member of the class, so even a first Cache
	/// call finds all modules registered.
	/// </summary>
	static PelrotixAPI()
	{
		// Cache
		m_ServiceContainer.RegisterBoundary<ICacheBoundary>(go => m_Cache);

		// Others
		InitCoreModule();
		InitLoginModule();
		InitMessagingModule();
		InitABTestModule();
		InitReportingModule();
		InitTransactionModule();
		InitRoutingModule();
	}

	#region AB Test module

	private static void InitABTestModule()
	{
		// The insights boundary is the Android component type, added to the GameObject like the
		// core boundaries.
		m_ServiceContainer.RegisterBoundary<IInsightsBoundary>(go => go.AddComponent<InsightsBoundaryAndroid>());
		m_ServiceContainer.RegisterService<IABTestService>(c =>
		{
			var cache = c.Get<ICacheBoundary>();
			var boundary = c.Get<IInsightsBoundary>();
			return new ABTestService(cache, boundary);
		});
	}

	public static IABTestService ABTestService { get { return m_ServiceContainer.GetService<IABTestService>(); } }

	#endregion

	#region Core module

	private static void InitCoreModule()
	{
		// http
		m_ServiceContainer.RegisterBoundary<IHttpBoundary>(go => go.AddComponent<UnityHttpBoundary>());

		// storage
		m_ServiceContainer.RegisterBoundary<IStorageBoundary>(go => go.AddComponent<UnityStorageBoundary>());

		// threading
		m_ServiceContainer.RegisterBoundary<IThreadingBoundary>(go => go.AddComponent<UnityThreadingBoundary>());

		// appState
		m_ServiceContainer.RegisterBoundary<IAppStateBoundary>(go => go.AddComponent<UnityAppStateBoundary>());

		// fileIO
		m_ServiceContainer.RegisterBoundary<IFileIOBoundary>(go =>
		{
			// Not a component: built directly and initialized before being returned.
			IFileIOBoundary temp = new UnityFileIOBoundary();
			temp.Init();
			return temp;
		});
	}

	public static void Cache<T>(CacheKey key, T value)
	{
		m_Cache.Set(key, value);
	}

	/// <summary>
	/// The versioned value is only read while SetCacheVersion holds the same version string.
	/// </summary>
	public static void Cache<T>(CacheKey key, string cacheVersion, T value)
	{
		m_Cache.Set(key, cacheVersion, value);
	}

	public static void OverrideCacheValue<T>(CacheKey key, T value)
	{
		// An override takes precedence over the versioned and plain values of the key.
		m_Cache.Override(key, value);
	}

	public static void SetCacheVersion(string version)
	{
		m_Cache.SetVersion(version);
	}

	public static void OverrideService<T>(T impl) where T : class
	{
		m_ServiceContainer.OverrideService(impl);
	}

	public static void OverrideBoundary<T>(T impl) where T : class
	{
		m_ServiceContainer.OverrideBoundary(impl);
	}

	#endregion

	#region Login module

	private static void InitLoginModule()
	{
		// Login also receives storage, unlike messaging and routing, which take only cache and
		// http.
		m_ServiceContainer.RegisterService<ILoginService>(c =>
		{
			var cache = c.Get<ICacheBoundary>();
			var http = c.Get<IHttpBoundary>();
			var storage = c.Get<IStorageBoundary>();
			return new LoginService(cache, http, storage);
		});
	}

	public static ILoginService LoginService { get { return m_ServiceContainer.GetService<ILoginService>(); } }

	#endregion

	#region Messaging module

	private static void InitMessagingModule()
	{
		m_ServiceContainer.RegisterService<IMessagingService>(c =>
		{
			var cache = c.Get<ICacheBoundary>();
			var http = c.Get<IHttpBoundary>();
			return new MessagingService(cache, http);
		});
	}

	public static IMessagingService MessagingService { get { return m_ServiceContainer.GetService<IMessagingService>(); } }

	#endregion

	#region Reporting module

	private static void InitReportingModule()
	{
		m_ServiceContainer.RegisterService<IReportingService>(c =>
		{
			var cache = c.Get<ICacheBoundary>();
			var http = c.Get<IHttpBoundary>();
			var storage = c.Get<IStorageBoundary>();
			var threading = c.Get<IThreadingBoundary>();
			var fileIO = c.Get<IFileIOBoundary>();
			var appState = c.Get<IAppStateBoundary>();
			// Reporting needs every core boundary, including app state and file I/O.
			return new ReportingService(cache, http, storage, threading, fileIO, appState);
		});
	}

	public static IReportingService ReportingService { get { return m_ServiceContainer.GetService<IReportingService>(); } }

	#endregion

	#region Routing module

	private static void InitRoutingModule()
	{
		m_ServiceContainer.RegisterService<IRoutingService>(c =>
		{
			var cache = c.Get<ICacheBoundary>();
			var http = c.Get<IHttpBoundary>();
			return new RoutingService(cache, http);
		});
	}

	public static IRoutingService RoutingService { get { return m_ServiceContainer.GetService<IRoutingService>(); } }

	#endregion

	#region Transaction module

	private static void InitTransactionModule()
	{
		m_ServiceContainer.RegisterService<ITransactionService>(c =>
		{
			var cache = c.Get<ICacheBoundary>();
			var http = c.Get<IHttpBoundary>();
			// Transactions are served by the Android implementation.
			return new AndroidTransactionService(cache, http);
		});
	}

	public static ITransactionService TransactionService { get { return m_ServiceContainer.GetService<ITransactionService>(); } }

	#endregion
}
