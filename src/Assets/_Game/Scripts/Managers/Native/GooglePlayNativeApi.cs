using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Google Play's game services through Unity's Social API: the local player signs in, a cloud
/// save is a file of the cloud folder (under the run's data folder), with its save time.
/// </summary>
public class GooglePlayNativeApi : AbstractNativeApi
{
	private bool m_Authenticated;
	private DateTime m_LastSaveTime = DateTime.MinValue;

	private static string CloudFolder
	{
		get
		{
			string folder = Path.Combine(Application.RunFolder, "cloud");
			Directory.CreateDirectory(folder);
			return folder;
		}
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

	public override void Auth(Action<bool> aCallback, bool aCanRetry, bool aSilent)
	{
		Social.localUser.Authenticate(success =>
		{
			m_Authenticated = success;
			aCallback(success);
		});
	}

	public override void RefreshMeta(Action<bool> aCallback)
	{
		string[] saves = Directory.GetFiles(CloudFolder);
		m_LastSaveTime = saves.Length > 0 ? File.GetLastWriteTime(saves[0]) : DateTime.MinValue;
		aCallback(IsAuthenticatedForCloud);
	}

	public override DateTime GetLastSaveTime()
	{
		return m_LastSaveTime;
	}

	public override string GetLastSaveTimeString()
	{
		return m_LastSaveTime == DateTime.MinValue ? string.Empty : m_LastSaveTime.ToString("g");
	}

	public override void UploadCloudSave(string aFileName, byte[] aData, TimeSpan aPlayedTime, Action<bool> aCallback)
	{
		if (!IsAuthenticatedForCloud)
		{
			aCallback(false);
			return;
		}
		File.WriteAllBytes(Path.Combine(CloudFolder, aFileName), aData);
		m_LastSaveTime = DateTime.Now;
		aCallback(true);
	}

	public override void DownloadCloudSave(string aFileName, Action<bool, byte[]> aCallback)
	{
		string path = Path.Combine(CloudFolder, aFileName);
		bool found = IsAuthenticatedForCloud && File.Exists(path);
		aCallback(found, found ? File.ReadAllBytes(path) : null);
	}

	public override void DeleteCloudSave(string aFileName, Action<bool> aCallback)
	{
		string path = Path.Combine(CloudFolder, aFileName);
		if (!IsAuthenticatedForCloud)
		{
			aCallback(false);
			return;
		}
		File.Delete(path);
		m_LastSaveTime = DateTime.MinValue;
		aCallback(true);
	}

	public override void ShowNativeAchievementWindow()
	{
		Social.ShowAchievementsUI();
	}

	public override void ReportAchievementProgress(string aAchievementId, double aProgress, Action<bool> aCallback)
	{
		Social.ReportProgress(aAchievementId, aProgress, aCallback);
	}
}
