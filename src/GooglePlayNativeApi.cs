/*
 * Implements the native API for Google Play. Sign-in goes through Unity's Social local user, and a
 * player counts as signed in only when both the stored flag and the platform's state are true.
 * Each cloud call first reports false without any request if the player is not signed in.
 * Otherwise it opens the named saved game from the network, resolving conflicts by longest
 * playtime, and acts on the returned metadata in a nested callback. m_LastSaveTime caches the last
 * modification time seen on a refresh or commit; DateTime.MinValue means no save time is known.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

/// <summary>
/// Google Play's game services: the local player signs in through Unity's Social API; the cloud
/// save is a saved game of Google Play Games, dated by its last modification.
/// </summary>
public class GooglePlayNativeApi : AbstractNativeApi
{
	/// <summary>
	/// Set only by the sign-in callback; a later platform sign-out still makes IsAuthenticated
	/// false.
	/// </summary>
	private bool m_Authenticated;
	private DateTime m_LastSaveTime = DateTime.MinValue;

	private static ISavedGameClient SavedGameClient
	{
		get { return PlayGamesPlatform.Instance.SavedGame; }
	}

	public override bool IsAuthenticated
	{
		get { return m_Authenticated && Social.localUser.authenticated; }
	}

	public override bool IsAuthenticatedForCloud
	{
		get { return IsAuthenticated; }
	}

	public override void Init()
	{
	}

	/// <summary>
	/// aCanRetry and aSilent are not used here. The flag is stored before aCallback runs, so the
	/// callback already sees the new state.
	/// </summary>
	public override void Auth(Action<bool> aCallback, bool aCanRetry, bool aSilent)
	{
		Social.localUser.Authenticate(success =>
		{
			m_Authenticated = success;
			aCallback(success);
		});
	}

	/// <summary>Reads the cloud save's time.</summary>
	public override void RefreshMeta(Action<bool> aCallback)
	{
		if (!IsAuthenticatedForCloud)
		{
			aCallback(false);
			return;
		}
		// Opens the fixed NativeApiManager.CLOUD_FILE_NAME rather than a passed name and reads
		// only its timestamp. A failed open keeps the previously cached time.
		SavedGameClient.OpenWithAutomaticConflictResolution(NativeApiManager.CLOUD_FILE_NAME, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, (status, metadata) =>
		{
			bool success = status == SavedGameRequestStatus.Success;
			if (success)
			{
				m_LastSaveTime = metadata.LastModifiedTimestamp;
			}
			aCallback(success);
		});
	}

	public override DateTime GetLastSaveTime()
	{
		return m_LastSaveTime;
	}

	public override string GetLastSaveTimeString()
	{
		// An empty string stands for no known save; otherwise "g" gives the short date and time in
		// the current culture.
		return m_LastSaveTime == DateTime.MinValue ? string.Empty : m_LastSaveTime.ToString("g");
	}

	public override void UploadCloudSave(string aFileName, byte[] aData, TimeSpan aPlayedTime, Action<bool> aCallback)
	{
		if (!IsAuthenticatedForCloud)
		{
			aCallback(false);
			return;
		}
		SavedGameClient.OpenWithAutomaticConflictResolution(aFileName, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, (openStatus, metadata) =>
		{
			if (openStatus != SavedGameRequestStatus.Success)
			{
				aCallback(false);
				return;
			}
			// Only the played time is changed in the metadata; the commit writes aData as the
			// whole save content.
			SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder().WithUpdatedPlayedTime(aPlayedTime).Build();
			SavedGameClient.CommitUpdate(metadata, update, aData, (commitStatus, written) =>
			{
				bool success = commitStatus == SavedGameRequestStatus.Success;
				if (success)
				{
					m_LastSaveTime = written.LastModifiedTimestamp;
				}
				aCallback(success);
			});
		});
	}

	public override void DownloadCloudSave(string aFileName, Action<bool, byte[]> aCallback)
	{
		if (!IsAuthenticatedForCloud)
		{
			aCallback(false, null);
			return;
		}
		SavedGameClient.OpenWithAutomaticConflictResolution(aFileName, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, (openStatus, metadata) =>
		{
			if (openStatus != SavedGameRequestStatus.Success)
			{
				aCallback(false, null);
				return;
			}
			// The data is passed on together with the read status, whatever that status is.
			SavedGameClient.ReadBinaryData(metadata, (readStatus, data) => aCallback(readStatus == SavedGameRequestStatus.Success, data));
		});
	}

	public override void DeleteCloudSave(string aFileName, Action<bool> aCallback)
	{
		if (!IsAuthenticatedForCloud)
		{
			aCallback(false);
			return;
		}
		SavedGameClient.OpenWithAutomaticConflictResolution(aFileName, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, (status, metadata) =>
		{
			if (status != SavedGameRequestStatus.Success)
			{
				aCallback(false);
				return;
			}
			// Delete takes no callback here, so success is reported and the cached time cleared as
			// soon as the delete is requested.
			SavedGameClient.Delete(metadata);
			m_LastSaveTime = DateTime.MinValue;
			aCallback(true);
		});
	}

	public override void ShowNativeAchievementWindow()
	{
		Social.ShowAchievementsUI();
	}

	public override void ReportAchievementProgress(string aAchievementId, double aProgress, Action<bool> aCallback)
	{
		// The progress value is passed unchanged; aCallback receives the platform's result.
		Social.ReportProgress(aAchievementId, aProgress, aCallback);
	}
}
