/*
 * Reads, writes and deletes text files in folders under Application.persistentDataPath, which Init
 * must store before any other call.
 */
using System.IO;
using UnityEngine;

namespace Pelrotix.Impl.FileIO
{
	/// <summary>
	/// Files under the application's persistent data path. Reading a missing file gives null.
	/// </summary>
	public class UnityFileIOBoundary : IFileIOBoundary
	{
		private string m_Root;

		public void Init()
		{
			m_Root = Application.persistentDataPath;
		}

		public string ReadFile(string a_Folder, string a_FileName)
		{
			string path = Path.Combine(m_Root, a_Folder, a_FileName);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public void WriteFile(string a_Folder, string a_FileName, string a_Content)
		{
			// The folder is made first so that writing into a new folder works; an existing file
			// is overwritten.
			Directory.CreateDirectory(Path.Combine(m_Root, a_Folder));
			File.WriteAllText(Path.Combine(m_Root, a_Folder, a_FileName), a_Content);
		}

		public void DeleteFile(string a_Folder, string a_FileName, bool a_IgnoreMissing)
		{
			string path = Path.Combine(m_Root, a_Folder, a_FileName);
			if (!File.Exists(path) && !a_IgnoreMissing)
			{
				throw new FileNotFoundException("No file to delete", path);
			}
			// When the file is missing and that is allowed, File.Delete does nothing.
			File.Delete(path);
		}
	}
}
