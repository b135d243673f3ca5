/*
 * Saves and loads registered profile entries, one binary file each. A caller registers load, save
 * and reset actions under an id. SaveDataToFile writes the entry's version followed by what its
 * save action writes. LoadDataFromFile reads that version back and hands it, with the reader, to
 * the load action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// The player's profile on disk: each registered entry has its own file under
	/// Application.persistentDataPath/User (the folder that the cloud save zips), holding the entry's save version then what its
	/// save function writes.
	/// </summary>
	public class ProfileManager : MonoSingleton<ProfileManager>
	{
		private const string FOLDER = "User";
		private const string EXTENSION = ".sav";

		private class Entry
		{
			public Action<BinaryReader, int> m_Load;
			public Action<BinaryWriter> m_Save;
			public Action m_Reset;
			/// <summary>
			/// Written as the file's first int; the load action receives the stored value, which
			/// may be older than the version registered now.
			/// </summary>
			public int m_Version;
		}

		private readonly Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();

		public static string ProfileFolder
		{
			get { return Path.Combine(Application.persistentDataPath, FOLDER); }
		}

		public void Register(string aId, Action<BinaryReader, int> aLoad, Action<BinaryWriter> aSave, Action aReset, int aVersion)
		{
			// Registering an id again replaces its entry.
			m_Entries[aId] = new Entry { m_Load = aLoad, m_Save = aSave, m_Reset = aReset, m_Version = aVersion };
		}

		public void Unregister(string aId)
		{
			m_Entries.Remove(aId);
		}

		public ESaveResult SaveDataToFile(string aId)
		{
			Entry entry;
			if (!m_Entries.TryGetValue(aId, out entry))
			{
				return ESaveResult.NOT_REGISTERED;
			}
			string path = FilePath(aId);
			// The save action writes to this file first, and it replaces the save only after
			// writing has finished, so an exception midway leaves the previous file in place.
			string temporary = path + ".tmp";
			try
			{
				Directory.CreateDirectory(ProfileFolder);
				using (BinaryWriter writer = new BinaryWriter(File.Create(temporary)))
				{
					writer.Write(entry.m_Version);
					entry.m_Save(writer);
				}
				File.Move(temporary, path, true);
				return ESaveResult.SUCCESS;
			}
			catch (Exception e)
			{
				Debug.LogError("ProfileManager: could not save " + aId + ": " + e.Message);
				return ESaveResult.WRITE_ERROR;
			}
		}

		public ELoadResult LoadDataFromFile(string aId)
		{
			Entry entry;
			if (!m_Entries.TryGetValue(aId, out entry))
			{
				return ELoadResult.NOT_REGISTERED;
			}
			string path = FilePath(aId);
			if (!File.Exists(path))
			{
				return ELoadResult.FILE_NOT_FOUND;
			}
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
				{
					int version = reader.ReadInt32();
					entry.m_Load(reader, version);
				}
				return ELoadResult.LOAD_SUCCESS;
			}
			catch (Exception e)
			{
				Debug.LogError("ProfileManager: could not load " + aId + ": " + e.Message);
				return ELoadResult.READ_ERROR;
			}
		}

		public void ResetDataFile(string aId)
		{
			Entry entry;
			if (m_Entries.TryGetValue(aId, out entry))
			{
				// Only the reset action runs; the file on disk is left as it is.
				entry.m_Reset();
			}
		}

		private static string FilePath(string aId)
		{
			return Path.Combine(ProfileFolder, aId + EXTENSION);
		}
	}
}
