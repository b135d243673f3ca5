/*
 * Keeps configuration values as strings keyed by cache key names and parses them back to the
 * requested type on read. Each key has three slots: "name:override", "name:<version>" and the
 * plain name. Every read checks them in that order, and uses the version slot only after
 * SetVersion has set a version. Each Set stores value.ToString() in its slot and notifies
 * listeners registered under that exact slot name. Unset removes the plain slot and notifies with
 * null. Setting the plain log level key also applies the level to Logger.
 */
using System.Collections.Generic;
using Pelrotix.Impl.FileIO;
using Pelrotix.Impl.Logging;
using Pelrotix.Impl.Parsing;

namespace Pelrotix.Impl.Cache
{
	public class CacheBoundary : ICacheBoundary
	{
		public static readonly string OVERRIDE_SPLIT_CHAR = ":";
		public static readonly string OVERRIDE_KEYWORD = "override";
		
		private readonly IDictionary<string, string> m_CachedValues = new Dictionary<string, string>();
		/// <summary>
		/// Read at lookup time, so changing it switches which versioned values reads see without
		/// rewriting them.
		/// </summary>
		private string m_Version = null;
		private string m_TempString = null;
		private SafeDelegateDictionary<string,string> m_OnValueChangeMap = new SafeDelegateDictionary<string, string>();

		#region Init methods
		
		public void Set<T>(CacheKey key, T value)
		{
			Set(key.ToName(), value);
		}

		/// <summary>
		/// Example: key "Pelrotix.Login.Url" with version "qa" is stored as
		/// "Pelrotix.Login.Url:qa". Listeners on the plain name are not notified, because
		/// notification uses the full slot name.
		/// </summary>
		public void Set<T>(CacheKey key, string cacheVersion, T value)
		{
			Set(key.ToName() + OVERRIDE_SPLIT_CHAR + cacheVersion, value);
		}

		public void Override<T>(CacheKey key, T value)
		{
			Set(key.ToName() + OVERRIDE_SPLIT_CHAR + OVERRIDE_KEYWORD, value);
		}

		/// <summary>
		/// Override and versioned slots stay, so a read can still return a value after Unset.
		/// </summary>
		public void Unset(CacheKey key)
		{
			m_CachedValues.Remove(key.ToName());
			Logger.Debug("Cache key '" + key.ToName() + "' is now removed");
			m_OnValueChangeMap.InvokeDelegate(key.ToName(), null);
		}
		
		#endregion

		#region Enumerable methods
		
		public T GetOrDefault<T>(CacheKey key, T @default = default(T))
		{
			string temp = GetString(key.ToName());
			if (temp == null)
			{
				return @default;
			}
			return Parser.Parse<T>(temp);
		}

		public T GetOrCrash<T>(CacheKey key)
		{
			string temp = GetString(key.ToName());
			if (temp == null)
			{
				throw new System.Exception("Required cached key is missing: " + key.ToName());
			}
			return Parser.Parse<T>(temp);
		}

		public string GetUrl(CacheKey key, string path)
		{
			// For base "host/api/" and path "/v1/login" the result is "host/api/v1/login": exactly
			// one slash joins them, whatever slashes either side had. Throws if the key has no
			// value.
			string baseUrl = GetOrCrash<string>(key);
			return baseUrl.TrimEnd('/') + '/' + path.TrimStart('/');
		}

		public bool HasValue(CacheKey a_Key)
		{
			return this.HasValue(a_Key.ToName());
		}
		
		public bool HasValue(string a_Key)
		{
			string temp = GetString(a_Key);
			if (temp == null)
			{
				return false;
			}
			return true;
		}

		public void AddListener(CacheKey a_Key, System.Action<string> a_Del)
		{
			this.m_OnValueChangeMap.Add(a_Key.ToName(), a_Del);
		}

		public void AddListener(string a_Key, System.Action<string> a_Del)
		{
			this.m_OnValueChangeMap.Add(a_Key, a_Del);
		}

		public void RemoveListener(CacheKey a_Key, System.Action<string> a_Del)
		{
			this.m_OnValueChangeMap.Remove(a_Key.ToName(), a_Del);
		}

		public void RemoveListener(string a_Key, System.Action<string> a_Del)
		{
			this.m_OnValueChangeMap.Remove(a_Key, a_Del);
		}

		public void SetVersion(string version)
		{
			m_Version = version;
			Logger.Debug("Cache version is now set to '" + version + "'");
		}

		public string Version { get { return m_Version; } }
		
		#endregion

		private void Set<T>(string key, T value)
		{
			// A null value makes ToString throw before anything is stored.
			m_TempString = value.ToString();

			// Only the plain log level slot reaches this branch; override or versioned log levels
			// are stored but do not change Logger.
			if (key == CacheKey.LOGGING_LOG_LEVEL.ToName())
			{
				// LogLevel or int values are converted by number; anything else, such as a string,
				// is parsed by Enum.Parse from its text.
				var logLevel = (value is LogLevel || value is int) ? (LogLevel)(int)(object)value : (LogLevel)System.Enum.Parse(typeof(LogLevel), m_TempString);
				Logger.SetLogLevel(logLevel);
				Logger.Debug("Log level is now set to " + logLevel);
			}
			
			m_CachedValues[key] = m_TempString;
			Logger.Debug("Cache '" + key + "' is now set");
			
			m_OnValueChangeMap.InvokeDelegate(key, m_TempString);
			m_TempString = null;
		}
		
        private string GetString(string key)
		{
			// Case 1: if override key has precedence
			string result;
			if (m_CachedValues.TryGetValue(key + OVERRIDE_SPLIT_CHAR + OVERRIDE_KEYWORD, out result))
			{
				TraceCacheFound(key, key + OVERRIDE_SPLIT_CHAR + OVERRIDE_KEYWORD, result);
				return result;
			}

			// Case 2: if the version has an override, use it
			if ((m_Version != null) && m_CachedValues.TryGetValue(key + OVERRIDE_SPLIT_CHAR + m_Version, out result))
			{
				TraceCacheFound(key, key + OVERRIDE_SPLIT_CHAR + m_Version, result);
				return result;
			}
			
			// Case 3: use default value
			if (m_CachedValues.TryGetValue(key, out result))
			{
				TraceCacheFound(key, key, result);
				return result;
			}
			Logger.Debug(string.Format("Looking for cached key '{0}'... key not found", key));
			return null;
		}

		private void TraceCacheFound(string keySearched, string keyFound, string valueFound)
		{
			Logger.Debug(string.Format("Looking for cached key '{0}'... Found '{1}', using it", keySearched, keyFound));
		}
	}

	public static class CacheBoundaryGetAuthorization
	{
		/// <summary>
		/// Turns a missing or unparsable token into a failed Promise instead of throwing; otherwise
		/// resolves with "Bearer " followed by the token.
		/// </summary>
		public static Promise<string> GetAuthorization(this ICacheBoundary cache)
		{
			try
			{
				var token = cache.GetOrCrash<string>(CacheKey.ACCES_TOKEN);
				return new Promise<string>("Bearer " + token);
			}
			catch (System.Exception ex)
			{
				return new Promise<string>(ex);
			}
		}
	}
}
