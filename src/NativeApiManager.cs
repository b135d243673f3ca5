/*
 * Wraps a platform API, created in Init as GooglePlayNativeApi, for sign-in, achievements and a
 * cloud copy of the persistentDataPath "/User" folder. To upload, the folder is zipped
 * uncompressed into a byte array and handed to the API. To download, the bytes are checked as a
 * zip, and then a coroutine tears down the screens, loads an empty scene, resets saves, extracts
 * the archive over the folder and restarts the game. Deferred work runs through ShowPopup, which
 * opens a loading blocker whose id lives in m_BlockerId until HidePopup releases it.
 * RetryAuthentication keeps one attempt counter shared by every retried operation, and
 * TimeoutForCensusLoading drops the loading after 30 seconds if an API callback never arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using FrimaEngine;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using DG.Tweening;

using UnityEngine.SceneManagement;

[FrimaManager]
public class NativeApiManager : MonoSingleton<NativeApiManager>, IManager
{
	/// <summary>
	/// Set up in Init; every member that forwards to it assumes Init has already run.
	/// </summary>
	private AbstractNativeApi m_Api;

	/// <summary>
	/// The single cloud slot name used for upload, delete and download alike.
	/// </summary>
	public static readonly string CLOUD_FILE_NAME = "MobsSaveGame";

	/// <summary>
	/// Works with m_AuthenticationRetryCount below: with it starting at 1, the first
	/// RetryAuthentication raises it to 2, which is still &lt;= 2 and retries; the next raises it
	/// to 3 and fails.
	/// </summary>
	private const int AUTHENTICATION_MAX_RETRY = 2;
	/// <summary>
	/// Reset to 0 only when attempts run out, so after the first failure two further retries are
	/// allowed instead of one.
	/// </summary>
	private int m_AuthenticationRetryCount = 1;

	public LeaderboardConfig m_LeaderboardConfig;
	public Texture2D m_SaveIcon;
	public ScreenManager.Layer m_FingerLayer;
	/// <summary>
	/// Together with m_BlockerId, this tells HidePopup whether a blocker from ShowPopup is still
	/// open.
	/// </summary>
	private bool m_LoadingPopupDisplayed = false;

	/// <summary>
	/// Raised on every Auth completion, before the caller's own callback.
	/// </summary>
	public event System.Action<bool> OnAuthenticationFinished;
	/// <summary>
	/// Starts as an empty lambda so RefreshMeta can invoke it without a null check; it fires only
	/// after a successful metadata refresh.
	/// </summary>
	public static System.Action OnCloudDataChanged = () => { };

	/// <summary>
	/// Loading id returned by MainManager.ShowLoading; -1 means no blocker is held.
	/// </summary>
	private int m_BlockerId = -1;
	private bool m_SimulateGoogleDown = false;

	private bool m_Initialized;

	public void UpdateManager(float aDeltaTime)
	{

	}

	public void CleanupBeforeSceneClosure()
	{
	}

    public bool Initialized {
        get {
            return m_Initialized;
        }
    }

    /// <summary>
    /// True from the moment Auth is called until the API reports back.
    /// </summary>
    private bool m_IsWaiting;
    public bool IsWaiting {
        get {
            return m_IsWaiting;
        }
    }

    public void InitManager()
    {
        
    }

    /// <summary>
    /// Authenticates once at startup with retry allowed; the result reaches listeners only through
    /// OnAuthenticationFinished.
    /// </summary>
    protected override void Init () {
        m_Api = new GooglePlayNativeApi();
        m_Api.Init();
        Auth((success) =>
        {
            if (success)
            {
            }
        }, true);
    }

    public void RefreshMeta ()
    {
        m_Api.RefreshMeta((succ) => {
            if (succ) {
                OnCloudDataChanged ();
            }
        });
    }
    
    public bool IsAuthenticated
    {
        get { return m_Api.IsAuthenticated; }
    }

    public bool IsAuthenticatedForCloud
    {
        get { return m_Api.IsAuthenticatedForCloud; }
    }
    
    public string GetLastSaveTimeString()
    {
        return m_Api.GetLastSaveTimeString();
    }

    /// <summary>
    /// aCanRetry and aSilent are passed straight to the API; aCallback is invoked without a null
    /// check, so callers must supply one.
    /// </summary>
    public void Auth(System.Action<bool> aCallback, bool aCanRetry = true, bool aSilent = false)
    {
        m_IsWaiting = true;

        m_Api.Auth((isSuccess) =>
        {
            m_IsWaiting = false;

            if (OnAuthenticationFinished != null) {
                OnAuthenticationFinished(isSuccess);
            }

            aCallback(isSuccess);
        }, aCanRetry, aSilent);
    }

    #region Cloud save
    /// <summary>
    /// When not yet authenticated, shows loading during an Auth with retry disabled, then picks the
    /// error text by internet availability.
    /// </summary>
    public void ShowCloudSaveDialog()
    {        
        if (IsAuthenticatedForCloud)
        {
            PopupManagerMobs.Instance.ShowMainCloudPopup();
        }
        else
        {
            // This id stays in a local rather than m_BlockerId, so HidePopup never releases it;
            // the HideLoading call after the branches does, whatever the outcome.
            var i = MainManager.Instance.ShowLoading();
            Auth((aSuccess) => {
                if (aSuccess)
                {
                    PopupManagerMobs.Instance.ShowMainCloudPopup();
                }
                else if (!ServerManager.Instance.InternetAvailable)
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK")
                    );
                }
                else
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK")
                    );
                }
                MainManager.Instance.HideLoading(i);
            }, false);
        }
    }

    /// <summary>
    /// Uploads at once when signed in; otherwise OnRetryCloudSave receives the Auth result.
    /// </summary>
    public void OnClickCloudSave()
    {
        if (IsAuthenticatedForCloud)
        {
            UploadCloudSave();
        }
        else
        {
            Auth(OnRetryCloudSave, false);
        }
    }

    public void OnRetryCloudSave(bool aWorked)
    {
        if (aWorked)
        {
            UploadCloudSave();
        }
        else
        {
            PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), 
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));                            
        }
    }

    /// <summary>
    /// Same flow as OnClickCloudSave, but for download.
    /// </summary>
    public void OnClickCloudLoad()
    {
        if (IsAuthenticatedForCloud)
        {
            DownloadCloudSave();
        }
        else
        {
            Auth(OnRetryCloudLoad, false);
        }
    }

    public void OnRetryCloudLoad(bool aWorked)
    {
        if (aWorked)
        {
            NativeApiManager.Instance.DownloadCloudSave();
        }
        else
        {
            PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"), 
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));                            
        }
    }

    /// <summary>
    /// ShowPopup opens the blocker and then calls DoUploadCloudSave synchronously.
    /// </summary>
    public void UploadCloudSave()
    {
        ShowPopup(DoUploadCloudSave);
    }
    
    public void DownloadCloudSave()
    {
        ShowPopup(DoDownloadCloudSave);
    }
    
    private void DoUploadCloudSave()
    {
        // The work starts five frames after the loading blocker appears.
        StartCoroutine(WaitXFramesThenDo(5, () =>
            {
                if (!IsAuthenticatedForCloud)
                {
                    // The retry callback re-enters this method after a silent sign-in whatever its
                    // result; once attempts run out, HidePopup releases the blocker.
                    RetryAuthentication(DoUploadCloudSave, HidePopup);
                    return;
                }

                // Runs before CreateSaveZip reads the folder.
                SaveManager.Instance.SaveAll();

                // A positive gap means the API's last save time lies in the past, so the upload
                // goes ahead; for example, a last save at 10:00 with now at 10:05 gives 300000 ms.
                // A zero or negative gap leads to the delete-and-upload prompt instead.
                if ( (System.DateTime.Now - m_Api.GetLastSaveTime()).TotalMilliseconds > 0 )
                {
                    m_Api.UploadCloudSave(CLOUD_FILE_NAME, CreateSaveZip(), AnalyticsManager.Instance.GameTime, (bool aSuccess) => {
                        HidePopup(); 
                        MainManager.Instance.HideAllLoading();
                    });

                    // Watches the loading started earlier and forces it closed if the upload
                    // callback takes longer than the timeout.
                    StartCoroutine("TimeoutForCensusLoading");
                }
                else
                {
                    ProposeDeleteAndUploadSave();
                }
            }));
    }

    /// <summary>
    /// Releases the current blocker before the yes/no prompt. Cancel has no callback, so it only
    /// closes the prompt.
    /// </summary>
    private void ProposeDeleteAndUploadSave()
    {
        HidePopup();
        MainManager.Instance.HideAllLoading();

        System.Action yesCallback = () =>
        {
            // A fresh blocker with no ready callback covers the delete and upload; each result
            // branch releases it.
            ShowPopup(null);
            m_Api.DeleteCloudSave(CLOUD_FILE_NAME, (result) => { 
                if(result) {
                    m_Api.UploadCloudSave(CLOUD_FILE_NAME, CreateSaveZip(), AnalyticsManager.Instance.GameTime, (bool aSuccess) => {
                        HidePopup(); 
                        MainManager.Instance.HideAllLoading();
                    });
                    
                    StartCoroutine("TimeoutForCensusLoading");
                }  
                else {
                    HidePopup(); 
                    MainManager.Instance.HideAllLoading();
                    PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_TITLE"), 
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_UPLOAD_FAILURE"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"));
                }
            });
        };

        PopupManagerMobs.Instance.ShowYesNoPopup(
            LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_TITLE"),
            LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_FUTURE_ERROR_DESC"),
            null,
            LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
            LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CANCEL"),
            yesCallback
        );
    }

    /// <summary>
    /// Counts down frame time while MainManager shows loading, and stops early once loading ends.
    /// Because it uses Time.deltaTime, the 30 seconds are scaled game time.
    /// </summary>
    public System.Collections.IEnumerator TimeoutForCensusLoading() {
        float timeoutLimit = 30f;

        while (MainManager.Instance.IsShowingLoading) {
            timeoutLimit -= Time.deltaTime;
            if (timeoutLimit <= 0) {
                HidePopup(); 
                MainManager.Instance.HideAllLoading();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Each yield is one frame. With aFrames 0, StartCoroutine runs the callback before returning.
    /// </summary>
    private IEnumerator WaitXFramesThenDo(int aFrames, System.Action aCallback)
    {
        for (int i = 0; i < aFrames; ++i)
        {
            yield return null;
        }

        aCallback();
    }
    
    /// <summary>
    /// Unlike upload, the sign-in check happens before the five-frame wait, and the back button
    /// stays blocked until the download callback.
    /// </summary>
    private void DoDownloadCloudSave()
    {
        if (!IsAuthenticatedForCloud)
        {
            RetryAuthentication(DoDownloadCloudSave, HidePopup);
            return;
        }
        BackButtonManager.AddBackButtonBlocker(this);

        StartCoroutine(WaitXFramesThenDo(5, () =>
        {
            m_Api.DownloadCloudSave(CLOUD_FILE_NAME, (bool aSuccess, byte[] aData) =>
            {
                // A null payload or one of at most one byte counts as a missing or corrupt cloud
                // file, since it cannot hold an archive.
                if (aData == null || aData.Length <= 1) {
                    // File not existing / cloud file corrupted.
                    aSuccess = false;
                }
                else
                {
                    try
                    {
                        // Building a ZipFile over the bytes reads the archive directory, so
                        // non-zip data raises ZipException and the download is marked failed.
                        new ZipFile(new MemoryStream(aData)).Close();
                    }
                    catch (ZipException)
                    {
                        // Cloud file that is no archive.
                        aSuccess = false;
                    }
                }

                // The coroutine runs up to its first yield before the lines below hide the loading
                // and remove the back-button blocker.
                StartCoroutine(ReloadGameCoroutine(aSuccess, aData));
                MainManager.Instance.HideAllLoading();
                HidePopup();
                BackButtonManager.RemoveBackButtonBlocker(this);
            });

            StartCoroutine("TimeoutForCensusLoading");
        }));
    }
    #endregion

    #region Achievements
    public void ShowNativeAchievementWindow()
    {
        ShowPopup(DoShowNativeAchievementWindow);
    }

    /// <summary>
    /// Progress goes straight to DoReportAchievementProgress, with no blocker.
    /// </summary>
    public void ReportAchievementProgress(string aAchievementId, double aProgress)
    {
        DoReportAchievementProgress(aAchievementId, aProgress);
    }

    /// <summary>
    /// aSteps is widened to double and reported as progress through DoReportAchievementProgress.
    /// </summary>
    public void IncrementAchievement(string aAchievementId, int aSteps)
    {
        DoReportAchievementProgress(aAchievementId, aSteps);
    }

    /// <summary>
    /// Reached from inside ShowPopup, so the blocker is released just before the native window
    /// opens.
    /// </summary>
    private void DoShowNativeAchievementWindow()
    {    
        if (!IsAuthenticated)
        {
            RetryAuthentication(DoShowNativeAchievementWindow, HidePopup);
            return;
        }

        HidePopup();
        m_Api.ShowNativeAchievementWindow();
    }
    
    /// <summary>
    /// HidePopup does nothing here unless a blocker is open, because m_BlockerId stays -1
    /// otherwise. A false result from the API is ignored.
    /// </summary>
    private void DoReportAchievementProgress(string aAchievementId, double aProgress)
    {
        if (!IsAuthenticated)
        {
            RetryAuthentication(() => { DoReportAchievementProgress(aAchievementId, aProgress); }, HidePopup);
            return;
        }

        HidePopup();
        m_Api.ReportAchievementProgress(aAchievementId, aProgress, (bool aB) => 
        {
            if (!aB)
            {

            }
        });
    }
    
    private void DoIncrementAchievement(string aAchievementId, int aSteps)
    {
        if (!IsAuthenticated)
        {
            RetryAuthentication(() => { DoIncrementAchievement(aAchievementId, aSteps); }, HidePopup);
            return;
        }

        m_Api.ReportAchievementProgress(aAchievementId, aSteps, (bool aB) => 
        {
            if (!aB)
            {

            }
        });
    }
    #endregion

    /// <summary>
    /// The sign-in is silent with retry off, and aRetryCallback runs even on failure. The
    /// re-entered operation checks authentication again and comes back here, using up another
    /// attempt until aFailCallback runs.
    /// </summary>
    private void RetryAuthentication(System.Action aRetryCallback, System.Action aFailCallback)
    {
        ++m_AuthenticationRetryCount;

        if (m_AuthenticationRetryCount <= AUTHENTICATION_MAX_RETRY)
        {
            Auth((bool aSuccess) =>
                {
                    aRetryCallback();
                }, false, true);
        }
        else
        {
            m_AuthenticationRetryCount = 0;
            aFailCallback();
        }
    }

    /// <summary>
    /// On failure or empty data only HidePopup runs. On success the steps run in order: screens are
    /// torn down behind the transition, the empty scene loads, pools are cleared, saves are reset,
    /// and then the archive is extracted before RestartGame.
    /// </summary>
    private IEnumerator ReloadGameCoroutine(bool aSuccess, byte[] aData)
    {
        if (aSuccess &&
        aData != null && aData.Length > 0)
        {
            // Raised before the teardown starts and never cleared here.
            FrimaEngine.MonoSingleton<MainManager>.Instance.m_IsRestoringCloudSave = true;

            yield return ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.NormalTransition], LayerMask.NameToLayer("Transition"));
            yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);
            ScreenManagerMobs.Instance.HideOptions();
            yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.GameUI]);
            yield return ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.Value[EScreen.Upgrade]);
            ScreenManagerMobs.Instance.HideScreenLayer(m_FingerLayer);
            yield return StartCoroutine(FrimaEngine.MonoSingleton<MainManager>.Instance.LoadEmptyScene());
            // A half-second pause after the empty scene loads, before the pools are cleared.
            yield return new WaitForSeconds(0.5f);

            FrimaEngine.MonoSingleton<PoolManager>.Instance.GetPoolGroup(EPoolGroup.INTERRACTIVE_OBJECT.ToString()).RemoveAllPools();
            FrimaEngine.MonoSingleton<PoolManager>.Instance.GetPoolGroup(EPoolGroup.INTERRACTIVE_OBJECT.ToString()).Clear();

            SaveManager.Instance.ResetAll();

            // Extraction comes after ResetAll, so the files written from the archive are what
            // remains in the folder.
            LoadSaveZip(aData);

            FrimaEngine.MonoSingleton<MainManager>.Instance.RestartGame();
        }

        HidePopup();
    }

    /// <summary>
    /// Level 0 stores the files without compression. The offset trims the folder prefix and
    /// separator: with folder "/data/app/User" (length 14) the offset is 15, so
    /// "/data/app/User/save.dat" becomes the entry "save.dat".
    /// </summary>
    private byte[] CreateSaveZip()
    {
        byte[] allData = null;

        using (MemoryStream outputMemStream = new MemoryStream())
        using (ZipOutputStream zipStream = new ZipOutputStream(outputMemStream))
        { 
            zipStream.SetLevel(0); // 0 - store only to 9 - means best compression

            string folder = Application.persistentDataPath + "/User";
            int folderOffset = folder.Length + (folder.EndsWith("/") ? 0 : 1);

            CompressFolder(folder, zipStream, folderOffset);

            // Close writes the archive's closing directory, while IsStreamOwner false keeps
            // outputMemStream open for ToArray.
            zipStream.IsStreamOwner = false;
            zipStream.Close();

            allData = outputMemStream.ToArray();
        }

        return allData;
    }

    /// <summary>
    /// Recurses over files first and then subfolders, reusing one offset so nested entries keep
    /// paths relative to User, such as "sub/a.dat". A folder with no files adds no entry.
    /// </summary>
    private void CompressFolder(string aPath, ZipOutputStream aZipStream, int aFolderOffset)
    {
        string[] files = Directory.GetFiles(aPath);

        foreach (string filename in files)
        {
            // Contains checks the whole path, so any file whose path includes "log.log" is
            // skipped.
            if (filename.Contains("log.log")) {
                // skip the log file because it's potentially written by the game while we are creating the zip.
                continue;
            }

            FileInfo fi = new FileInfo(filename);

            string entryName = filename.Substring(aFolderOffset); // Makes the name in zip based on the folder
            entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
            ZipEntry newEntry = new ZipEntry(entryName);
            // Using the file's own write time keeps the original timestamp in the archive.
            newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity

            // Specifying the size gets the extraction engine to validate the size, providing stronger security
            newEntry.Size = fi.Length;
            aZipStream.PutNextEntry(newEntry);

            // Zip the file in buffered chunks
            // the "using" will close the stream even if an exception occurs
            byte[] buffer = new byte[4096];
            using (FileStream streamReader = File.OpenRead(filename))
            {
                StreamUtils.Copy(streamReader, aZipStream, buffer);
            }

            aZipStream.CloseEntry();
        }

        string[] folders = Directory.GetDirectories(aPath);

        foreach (string folder in folders)
        {
            CompressFolder(folder, aZipStream, aFolderOffset);
        }
    }

    /// <summary>
    /// The User folder must already exist, because GetFiles throws on a missing directory. The
    /// archive is parsed before anything is deleted, so unreadable data throws with local files
    /// intact.
    /// </summary>
    private void LoadSaveZip(byte[] aData)
    {
        ZipFile zipFile = null;
        try
        {
            string path = Application.persistentDataPath + "/User";

            DirectoryInfo directory = new DirectoryInfo(path);
            string basePath = Path.GetFullPath(path);
            // Ending the prefix with a separator stops a sibling such as "UserX" from passing the
            // containment check.
            string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

            using (MemoryStream inputStream = new MemoryStream(aData))
            {
                zipFile = new ZipFile(inputStream);
                foreach (FileInfo file in directory.GetFiles()) file.Delete();
                foreach (DirectoryInfo subDirectory in directory.GetDirectories()) subDirectory.Delete(true);
                
                foreach (ZipEntry entry in zipFile)
                {
                    if (!entry.IsFile)
                    {
                        continue;
                    }

                    string entryFileName = entry.Name;
                    
                    string fullZipToPath = Path.GetFullPath(Path.Combine(Application.persistentDataPath + "/User", entryFileName));
                    // Entries that resolve outside the User folder, such as "../x", are skipped.
                    if (!fullZipToPath.StartsWith(basePrefix, System.StringComparison.Ordinal))
                    {
                        continue;
                    }

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zipFile.GetInputStream(entry);
                    
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
        
                    // Creates intermediate folders for nested entries such as "sub/a.dat" before
                    // the file is written.
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }
        
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
        }
        finally
        {
            if (zipFile != null)
            {
                // With ownership set, Close also closes the MemoryStream the archive was read
                // from.
                zipFile.IsStreamOwner = true;
                zipFile.Close();
            }
        }
    }

    /// <summary>
    /// The new loading opens before HidePopup drops the old blocker, so there is no frame without a
    /// blocker. The callback runs after the new id is stored, so any HidePopup it triggers releases
    /// this blocker.
    /// </summary>
    private void ShowPopup(System.Action aReadyCallback)
    {
        var i = MainManager.Instance.ShowLoading();

        HidePopup();
        m_LoadingPopupDisplayed = true;
        m_BlockerId = i;

        FunctionUtil.SafeInvoke(aReadyCallback);
    }
    
    /// <summary>
    /// Safe to call twice: the first call resets both fields, so later calls do nothing.
    /// </summary>
    private void HidePopup()
    {
        if (m_LoadingPopupDisplayed || m_BlockerId >= 0)
        {
            FrimaEngine.MonoSingleton<MainManager>.Instance.HideLoading(m_BlockerId);
            m_BlockerId = -1;
            m_LoadingPopupDisplayed = false;
        }
    }
}
