/*
 * Each load runs as a coroutine on a component of the host object. When the cache holds the file,
 * StartCoroutine runs up to the first yield at once, so the callback fires inside Load itself; a
 * download answers in a later frame. Each failed attempt logs a warning, and when all fail the
 * callback gets false and null.
 */
using System;
using System.Collections;
using System.IO;
using com.garrarel.snowstorm.versioning.loaders;
using com.garrarel.snowstorm.versioning.unity.loaders.scripts;
using UnityEngine;

namespace com.garrarel.snowstorm.versioning.unity.loaders
{
	/// <summary>
	/// Loads versioning files from the local cache (persistentDataPath/caching) when it holds
	/// them, else downloads them from the server's root URL, retrying after a delay; a
	/// downloaded file is kept in the cache when caching is on.
	/// </summary>
	public class UnityJSONLoader<T> : JSONLoader where T : JSONLoadingScript
	{
		private readonly string m_RootUrl;
		private readonly T m_Script;
		private readonly ushort m_RetryCount;
		private readonly float m_RetryDelay;
		private readonly bool m_UseCache;

		public UnityJSONLoader(string aRootUrl, GameObject aHost, ushort aRetryCount, float aRetryDelay, bool aUseCache)
		{
			// The trailing slash lets paths be joined by plain concatenation: root "base" and path
			// "a.json" give "base/a.json".
			m_RootUrl = aRootUrl.EndsWith("/") ? aRootUrl : aRootUrl + "/";
			// A T already on the host is reused, so loaders that share a host run their coroutines
			// on one component.
			m_Script = aHost.GetComponent<T>() ?? aHost.AddComponent<T>();
			m_RetryCount = aRetryCount;
			m_RetryDelay = aRetryDelay;
			m_UseCache = aUseCache;
		}

		public static string CacheFolder
		{
			get { return Application.persistentDataPath + "/caching/"; }
		}

		public override void Load(string aPath, Action<bool, string> aCallback)
		{
			m_Script.StartCoroutine(DoLoad(aPath, aCallback));
		}

		private IEnumerator DoLoad(string aPath, Action<bool, string> aCallback)
		{
			string cachePath = CacheFolder + aPath;
			if (m_UseCache && File.Exists(cachePath))
			{
				aCallback(true, File.ReadAllText(cachePath));
				yield break;
			}
			// The attempt counter runs from 0 to m_RetryCount inclusive, so a retry count of 2
			// gives three downloads with two waits between them.
			for (int attempt = 0; attempt <= m_RetryCount; ++attempt)
			{
				if (attempt > 0)
				{
					yield return new WaitForSeconds(m_RetryDelay);
				}
				WWW www = new WWW(m_RootUrl + aPath);
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					string text = www.text;
					if (m_UseCache)
					{
						// The cache path may name subfolders, which must exist before the write.
						Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
						File.WriteAllText(cachePath, text);
					}
					aCallback(true, text);
					yield break;
				}
				Debug.LogWarning("UnityJSONLoader: " + aPath + ": " + www.error);
			}
			aCallback(false, null);
		}
	}
}
