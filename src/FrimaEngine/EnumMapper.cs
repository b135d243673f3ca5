using System;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// An asset that maps each value of an enum to a value; the indexer reads the value of a key
	/// (the default value for a key that the asset does not map).
	/// </summary>
	public class EnumMapper<TKey, TValue> : ScriptableObject where TKey : struct
	{
		[Serializable]
		public class Entry
		{
			public TKey m_Key;
			public TValue m_Value;
		}

		[SerializeField]
		protected List<Entry> m_Entries = new List<Entry>();

		public TValue this[TKey aKey]
		{
			get
			{
				foreach (Entry entry in m_Entries)
				{
					if (EqualityComparer<TKey>.Default.Equals(entry.m_Key, aKey))
					{
						return entry.m_Value;
					}
				}
				return default(TValue);
			}
			set
			{
				foreach (Entry entry in m_Entries)
				{
					if (EqualityComparer<TKey>.Default.Equals(entry.m_Key, aKey))
					{
						entry.m_Value = value;
						return;
					}
				}
				m_Entries.Add(new Entry { m_Key = aKey, m_Value = value });
			}
		}
	}
}
