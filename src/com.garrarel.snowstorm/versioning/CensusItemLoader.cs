/*
 * Loads census item files through a JSONLoader with at most a set number in flight, starting the
 * next as each ends; the subclass's Read turns each file's text into objects passed one by one to
 * the item callback. Each Load makes a LoadingState, shared by its callbacks, that carries Success
 * to the completion callback. Example: with parallelism 2 and items A, B, C, A and B start, C
 * starts when one of them ends, and completion follows the third.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using UnityEngine;

namespace com.garrarel.snowstorm.versioning
{
	/// <summary>
	/// Loads the files of census items, a given number at a time, and reads each into data
	/// objects: each object is passed on as it is read, then the loading state once all files are
	/// done. A failed file ends the loading unless errors are ignored.
	/// </summary>
	public abstract class CensusItemLoader<T> where T : class
	{
		public interface ILoadingState
		{
			bool Success { get; }
			bool IsCancelled { get; }
		}

		private class LoadingState : ILoadingState
		{
			public bool Success { get; set; }
			public bool IsCancelled { get; set; }
		}

		private readonly ushort m_Parallelism;
		private readonly bool m_IgnoreErrors;

		private Queue<CensusItem> m_Pending;
		private int m_Running;
		private LoadingState m_State;
		private JSONLoader m_Loader;
		private Action<ILoadingState> m_OnAllLoaded;
		private Action<CensusItem, T> m_OnItemLoaded;

		protected CensusItemLoader(ushort aParallelism, bool aIgnoreErrors)
		{
			// Zero becomes one; with zero, StartNext would start no file and loading would never
			// finish.
			m_Parallelism = Math.Max((ushort)1, aParallelism);
			m_IgnoreErrors = aIgnoreErrors;
		}

		public void Load(List<CensusItem> aItems, JSONLoader aLoader, Action<ILoadingState> aOnAllLoaded, Action<CensusItem, T> aOnItemLoaded)
		{
			m_Pending = new Queue<CensusItem>(aItems);
			m_Running = 0;
			m_State = new LoadingState { Success = true };
			m_Loader = aLoader;
			m_OnAllLoaded = aOnAllLoaded;
			m_OnItemLoaded = aOnItemLoaded;
			StartNext();
		}

		protected abstract List<T> Read(CensusItem aItem, string aText);

		private void StartNext()
		{
			LoadingState state = m_State;
			while (m_Running < m_Parallelism && m_Pending.Count > 0)
			{
				CensusItem item = m_Pending.Dequeue();
				++m_Running;
				m_Loader.Load(item.path, (aSuccess, aText) => OnFileLoaded(state, item, aSuccess, aText));
			}
			if (m_Running == 0 && m_Pending.Count == 0 && m_OnAllLoaded != null)
			{
				Action<ILoadingState> onAllLoaded = m_OnAllLoaded;
				// Cleared before the call so that completion fires once per Load; an empty item
				// list completes inside Load.
				m_OnAllLoaded = null;
				onAllLoaded(state);
			}
		}

		private void OnFileLoaded(LoadingState aState, CensusItem aItem, bool aSuccess, string aText)
		{
			// A callback of an earlier Load finds a newer state and is dropped, leaving the
			// current counts alone.
			if (aState != m_State)
			{
				return;
			}
			--m_Running;
			if (!aState.IsCancelled)
			{
				List<T> objects = null;
				if (aSuccess)
				{
					try
					{
						objects = Read(aItem, aText);
					}
					catch (Exception e)
					{
						Debug.LogError("CensusItemLoader: " + aItem + ": " + e.Message);
					}
				}
				if (objects == null)
				{
					aState.Success = false;
					if (!m_IgnoreErrors)
					{
						// Only pending items are dropped; files already running still finish, then
						// completion reports Success false.
						m_Pending.Clear();
					}
				}
				else if (m_OnItemLoaded != null)
				{
					objects.ForEach(o => m_OnItemLoaded(aItem, o));
				}
			}
			StartNext();
		}
	}
}
