using System.Collections.Generic;
using System.Linq;
using Pelrotix.Impl.FileIO;

namespace Pelrotix.Reporting.Impl
{
	/// <summary>
	/// The ids of the reporting sessions kept on the device, in the order they were added, themselves
	/// kept in an index file of the sessions' folder.
	/// </summary>
	public class PersistentSessionDataList
	{
		private const string INDEX_FILE_NAME = "sessions";

		private readonly IFileIOBoundary m_FileIO;
		private readonly string m_Folder;
		private readonly List<string> m_SessionIds = new List<string>();

		public PersistentSessionDataList(IFileIOBoundary a_FileIO, string a_Folder)
		{
			m_FileIO = a_FileIO;
			m_Folder = a_Folder;
		}

		public int Count
		{
			get { return m_SessionIds.Count; }
		}

		public string At(int a_Index)
		{
			return m_SessionIds[a_Index];
		}

		public void Load()
		{
			m_SessionIds.Clear();
			string index = m_FileIO.ReadFile(m_Folder, INDEX_FILE_NAME);
			if (index != null)
			{
				m_SessionIds.AddRange(index.Split('\n').Where(id => id.Length > 0));
			}
		}

		public void Add(string a_SessionId, bool a_Save)
		{
			if (!m_SessionIds.Contains(a_SessionId))
			{
				m_SessionIds.Add(a_SessionId);
				if (a_Save)
				{
					Save();
				}
			}
		}

		public void Remove(string a_SessionId, bool a_Save)
		{
			if (m_SessionIds.Remove(a_SessionId) && a_Save)
			{
				Save();
			}
		}

		private void Save()
		{
			m_FileIO.WriteFile(m_Folder, INDEX_FILE_NAME, string.Join("\n", m_SessionIds));
		}
	}
}
