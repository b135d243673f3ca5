/*
 * Holds the census items last given to Set, shared through Instance; a null list is stored as
 * empty, so lookups by type always have a list to search.
 */
using System.Collections.Generic;

namespace com.garrarel.snowstorm.versioning.census
{
	/// <summary>
	/// The census last loaded: its version and its items.
	/// </summary>
	public class CensusCache
	{
		private static readonly CensusCache s_Instance = new CensusCache();

		private List<CensusItem> m_Items = new List<CensusItem>();

		public static CensusCache Instance
		{
			get { return s_Instance; }
		}

		public void Set(int aVersion, List<CensusItem> aItems)
		{
			m_Items = aItems ?? new List<CensusItem>();
		}

		public List<CensusItem> GetByCensusItemType(string aType)
		{
			return m_Items.FindAll(item => item.type == aType);
		}
	}
}
