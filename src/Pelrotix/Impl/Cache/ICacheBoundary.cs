using System;

namespace Pelrotix.Impl.Cache
{
	/// <summary>
	/// The SDK's settings by key (server addresses, access token, log level), with values that a
	/// version or an override may replace, and listeners told when a value changes.
	/// </summary>
	public interface ICacheBoundary
	{
		void Set<T>(CacheKey key, T value);
		void Set<T>(CacheKey key, string cacheVersion, T value);
		void Override<T>(CacheKey key, T value);
		void Unset(CacheKey key);
		T GetOrDefault<T>(CacheKey key, T @default = default(T));
		T GetOrCrash<T>(CacheKey key);
		string GetUrl(CacheKey key, string path);
		void AddListener(CacheKey a_Key, Action<string> a_Del);
		void SetVersion(string version);
	}
}
