// Stand-in for Google Play Games' saved games (GooglePlayGames.BasicApi.SavedGame): each saved game
// is a file of the "cloud" folder under the run's folder, its last write time being the save's
// time. Callbacks are answered at once.
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly,
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success = 1,
		TimeoutError = -1,
		InternalError = -2,
		AuthenticationError = -3,
		BadInputError = -4,
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
		UseOriginal,
		UseUnmerged,
	}

	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }
		string Filename { get; }
		string Description { get; }
		TimeSpan TotalTimePlayed { get; }
		DateTime LastModifiedTimestamp { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public string UpdatedDescription { get; private set; }
		public TimeSpan? UpdatedPlayedTime { get; private set; }

		/// <summary>
		/// Only the played time can be set here; the real builder also sets the description and a
		/// PNG cover image, so UpdatedDescription is always null in this stub.
		/// </summary>
		public struct Builder
		{
			private string m_Description;
			private TimeSpan? m_PlayedTime;

			public Builder WithUpdatedPlayedTime(TimeSpan aPlayedTime)
			{
				m_PlayedTime = aPlayedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { UpdatedDescription = m_Description, UpdatedPlayedTime = m_PlayedTime };
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string aFilename, DataSource aSource, ConflictResolutionStrategy aResolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> aCallback);
		void ReadBinaryData(ISavedGameMetadata aMetadata, Action<SavedGameRequestStatus, byte[]> aCallback);
		void CommitUpdate(ISavedGameMetadata aMetadata, SavedGameMetadataUpdate aUpdate, byte[] aData, Action<SavedGameRequestStatus, ISavedGameMetadata> aCallback);
		void Delete(ISavedGameMetadata aMetadata);
	}

	// The saved games of the local player, kept in the run's "cloud" folder.
	internal class SavedGameClient : ISavedGameClient
	{
		private class Metadata : ISavedGameMetadata
		{
			public bool IsOpen { get; set; }
			public string Filename { get; set; }
			public string Description { get; set; }
			public TimeSpan TotalTimePlayed { get; set; }
			public DateTime LastModifiedTimestamp { get; set; }
		}

		public static string Folder
		{
			get { return Path.Combine(Application.RunFolder, "cloud"); }
		}

		private static string PathOf(string aFilename)
		{
			return Path.Combine(Folder, aFilename);
		}

		// Opens a saved game; one that was never written is open and empty, dated never.
		public void OpenWithAutomaticConflictResolution(string aFilename, DataSource aSource, ConflictResolutionStrategy aResolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> aCallback)
		{
			// aSource and aResolutionStrategy are ignored, since one local file leaves no conflict
			// to resolve, unlike the real client, which reads by the given source and resolves
			// conflicts by the given strategy.
			if (string.IsNullOrEmpty(aFilename))
			{
				aCallback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			string path = PathOf(aFilename);
			Metadata metadata = new Metadata { IsOpen = true, Filename = aFilename, LastModifiedTimestamp = File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.MinValue };
			aCallback(SavedGameRequestStatus.Success, metadata);
		}

		public void ReadBinaryData(ISavedGameMetadata aMetadata, Action<SavedGameRequestStatus, byte[]> aCallback)
		{
			if (aMetadata == null || !aMetadata.IsOpen)
			{
				aCallback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			string path = PathOf(aMetadata.Filename);
			aCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}

		// Writes the saved game and closes its metadata; the returned metadata is the new one.
		public void CommitUpdate(ISavedGameMetadata aMetadata, SavedGameMetadataUpdate aUpdate, byte[] aData, Action<SavedGameRequestStatus, ISavedGameMetadata> aCallback)
		{
			if (aMetadata == null || !aMetadata.IsOpen)
			{
				aCallback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			Directory.CreateDirectory(Folder);
			string path = PathOf(aMetadata.Filename);
			File.WriteAllBytes(path, aData);
			((Metadata)aMetadata).IsOpen = false;
			aCallback(SavedGameRequestStatus.Success, new Metadata
			{
				Filename = aMetadata.Filename,
				Description = aUpdate.UpdatedDescription ?? aMetadata.Description,
				TotalTimePlayed = aUpdate.UpdatedPlayedTime ?? aMetadata.TotalTimePlayed,
				LastModifiedTimestamp = File.GetLastWriteTime(path),
			});
		}

		public void Delete(ISavedGameMetadata aMetadata)
		{
			File.Delete(PathOf(aMetadata.Filename));
		}
	}
}
