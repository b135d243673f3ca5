/*
 * Every member is abstract, so all behaviour comes from a platform subclass; sign-in, meta
 * refresh, cloud save and achievement reports answer through callbacks rather than return values,
 * so callers carry on from the callback.
 */
using System;

/// <summary>
/// The platform's game services as NativeApiManager uses them: sign-in, cloud save and
/// achievements.
/// </summary>
public abstract class AbstractNativeApi
{
	public abstract bool IsAuthenticated { get; }

	public abstract bool IsAuthenticatedForCloud { get; }

	public abstract void Init();

	public abstract void Auth(Action<bool> aCallback, bool aCanRetry, bool aSilent);

	public abstract void RefreshMeta(Action<bool> aCallback);

	public abstract DateTime GetLastSaveTime();

	/// <summary>
	/// Gives the last save time as display text beside the DateTime form; each subclass picks the
	/// text's format.
	/// </summary>
	public abstract string GetLastSaveTimeString();

	public abstract void UploadCloudSave(string aFileName, byte[] aData, TimeSpan aPlayedTime, Action<bool> aCallback);

	public abstract void DownloadCloudSave(string aFileName, Action<bool, byte[]> aCallback);

	public abstract void DeleteCloudSave(string aFileName, Action<bool> aCallback);

	public abstract void ShowNativeAchievementWindow();

	public abstract void ReportAchievementProgress(string aAchievementId, double aProgress, Action<bool> aCallback);
}
