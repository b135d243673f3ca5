/*
 * Brings templates and localization up to date at startup. InitManager runs RegisterAssembly,
 * which registers type assemblies, restores saved versions and asks RoutingCall for routing. The
 * routing answer starts two chains. The template chain copies bundled templates into the
 * persistent caching folder when routing is not newer than the build, then loads the census and
 * its TEMPLATE items. The loc chain unpacks the bundled loc.zip, or a newer one from the CDN, into
 * the persistent loc folder. Initialized turns true once both chains set their flags, or when a
 * ten second timeout forces them.
 */
using UnityEngine;
using System.Collections;
using com.garrarel.snowstorm.versioning.loaders;
using FrimaEngine;
using frima.common.patterns;
using com.garrarel.snowstorm.versioning.census;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.versioning.unity.loaders.scripts;
using com.garrarel.snowstorm.template.loaders;
using System.Globalization;
using frima.localization.driver;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.unity.loaders;
using System.IO;
using frima.common.typeregistry;
using System;
using com.garrarel.banzai.module.loc;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.mobs.module.quest.template;
using com.garrarel.mobs.module.news.template;
using com.garrarel.mobs.module.availability.template;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

public class VersioningManager : MonoSingleton<VersioningManager>, IManager, ISavable
{


    
    #region Private Member

    /// <summary>
    /// GetSaveVersion returns this value. OnLoadFromFile receives a version argument but reads the
    /// same two values whatever it is.
    /// </summary>
    private const int SAVE_VERSION = 0;

    /// <summary>
    /// This and the delay below are passed to the JSON loader as its retry count and its retry
    /// delay in seconds.
    /// </summary>
    const ushort JSON_LOADER_RETRY_COUNT = 3;
    const float JSON_LOADER_RETRY_DELAY = 2.0f; // s

    /// <summary>
    /// Passed to TemplateLoader as its parallelism setting.
    /// </summary>
    const ushort TEMPLATE_LOADER_PARALLELISM = 5;

    private bool m_TemplateInitialized;
    private bool m_LocInitialized;
    /// <summary>
    /// Set once a loc folder exists, once a web loc check starts, or when the timeout fires.
    /// LocLoadable exposes it.
    /// </summary>
    private bool m_LocLoadable = false;

    private ushort m_RetryTemplateCount = 0;

    [HideInInspector]
    public ServerConfig m_ServerConfig;

    /// <summary>
    /// The inspector default of true would make UpdateLocIfNewWebVersion skip the web check, but
    /// InitManager sets this to false before any loc check can run.
    /// </summary>
    public bool m_ForceLocalLoc = true;

    /// <summary>
    /// LoadCensus builds this once. The census load and the template loader then share it.
    /// </summary>
    private JSONLoader m_JsonLoader = null;
    private TemplateLoader m_TemplateLoader = null;

    /// <summary>
    /// Version of the loc package last unpacked into the persistent loc folder. It is saved and
    /// restored with this manager, and OnResetData sets it to 0.
    /// </summary>
    private int m_LocVersion = 0;
    /// <summary>
    /// Holds the higher of the in-build template version and the routing version; the census for
    /// this version is the one loaded.
    /// </summary>
    private int m_VersionTemplateToLoad;

    /// <summary>
    /// Progress callback for the startup steps. It must be set through SetLoadingFunction before
    /// InitManager, because RegisterAssembly invokes it without a null check.
    /// </summary>
    private Action<int> m_LoadingProgression;

    #endregion




    #region Public method

    public VersioningManager()
    {
    }

    public delegate void OnManagerReady();
    public event VersioningManager.OnManagerReady OnManagerReadyEvent;
    /// <summary>
    /// True only after both the template chain and the loc chain finish, or after the loading
    /// timeout forces both flags.
    /// </summary>
    public bool Initialized { get { return m_LocInitialized && m_TemplateInitialized;} }

    public bool LocLoadable { get { return m_LocLoadable; } }

    public void UpdateManager(float aDeltaTime)
    {

    }


    /// <summary>
    /// Cloud saves carry nothing for this manager: saving writes nothing, and loading returns an
    /// empty string.
    /// </summary>
    public void OnSaveToCloud(string a_GuidSave)
    {
        
    }

    public string OnLoadToCloud()
    {
        string tSave = string.Empty;
        return tSave;
    }

    #endregion

    #region Initialiser

    protected override void Init()
    {

    }


    public void SetLoadingFunction(Action<int> aLoadingAction)
    {
        m_LoadingProgression = aLoadingAction;
    }

    /// <summary>
    /// Clears m_ForceLocalLoc so that the later loc check may download a newer web package, then
    /// starts the staged startup coroutine.
    /// </summary>
    public void InitManager()
    {
        m_ForceLocalLoc = false;

        StartCoroutine(RegisterAssembly());
    }

    /// <summary>
    /// Spreads startup over frames by yielding once before each step. It reports progress values 6
    /// through 19 as the localization driver, each type assembly and the template assembly are set
    /// up.
    /// </summary>
    System.Collections.IEnumerator RegisterAssembly()
    {
        yield return null;

        LocalizationDriverAssembly.Initialize();

        m_LoadingProgression(6);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(FrimaEngine.RData).Assembly);

        m_LoadingProgression(7);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(TagTemplate).Assembly);

        m_LoadingProgression(8);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(ShopTemplate).Assembly);

        m_LoadingProgression(9);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(ShopArticleTemplate).Assembly);

        m_LoadingProgression(10);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(ShopArticleInfo).Assembly);
        
        m_LoadingProgression(11);

        // Quest
        yield return null;
        TypeRegistry.RegisterAssembly(typeof(QuestTemplate).Assembly);

        m_LoadingProgression(12);

        // Promotion
        yield return null;
        TypeRegistry.RegisterAssembly(typeof(QuantityPromotionTemplate).Assembly);

        m_LoadingProgression(13);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(PricePromotionTemplate).Assembly);

        m_LoadingProgression(14);

        // News
        yield return null;
        TypeRegistry.RegisterAssembly(typeof(NewsTemplate).Assembly);

        m_LoadingProgression(15);

        // Availability
        yield return null;
        TypeRegistry.RegisterAssembly(typeof(AvailabilityTemplate).Assembly);

        m_LoadingProgression(16);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(com.garrarel.snowstorm.template.Template).Assembly);

        m_LoadingProgression(17);

        yield return null;
        TypeRegistry.RegisterAssembly(typeof(UnityEngine.Resources).Assembly);

        m_LoadingProgression(18);

        yield return null;

        TemplateAssembly.Initialize();

        m_LoadingProgression(19);


        /////////////////////////////////////////////////////

        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.VersioningManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        SaveManager.Instance.Load(this);

        // The routing request starts only after the save registration, reset and load above, and
        // its answer arrives in OnRoutingServiceAnswer.
        StartCoroutine(RoutingCall.GetInstance().CallRouting(OnRoutingServiceAnswer));

    }


    /// <summary>
    /// Unregisters only if a SaveManager instance still exists. It then clears both flags so that
    /// Initialized reads false.
    /// </summary>
    protected void OnDestroy()
    {

        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }

        m_TemplateInitialized = false;
        m_LocInitialized = false;

        base.OnDestroy();
    }

    /// <summary>
    /// Writes two values: the routing template version, then m_LocVersion. OnLoadFromFile must read
    /// them in this same order.
    /// </summary>
    public void OnSaveToFile(BinaryWriter aBinWriter)
    {
        aBinWriter.Write(RoutingCall.GetInstance().VersionFromRouting);
        aBinWriter.Write(m_LocVersion);
    }

    public void OnLoadFromFile(BinaryReader aBinReader, int aVersion)
    {
        // The stored version can only raise RoutingCall's offline template version, never lower
        // it. A stored 8 over a present 5 gives 8; a stored 3 over 5 leaves 5.
        int oOfflineStoredVersion = aBinReader.ReadInt32();
        if (oOfflineStoredVersion > RoutingCall.GetInstance().m_OfflinePresentVersion)
        {
            RoutingCall.GetInstance().m_OfflinePresentVersion = oOfflineStoredVersion;
        }

        m_LocVersion = aBinReader.ReadInt32();
    }

    public void OnResetData()
    {
        m_LocVersion = 0;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    #endregion


    #region Versioning process
    /// <summary>
    /// Starts both chains. The loc check runs in its own coroutines, while the census load uses the
    /// CDN path, with an http scheme added if it has none.
    /// </summary>
    public void OnRoutingServiceAnswer()
    {
        ValidateLocVersion();

        LoadCensus(OneHTTP(RoutingCall.GetInstance().CdnPath));
    }
    /// <summary>
    /// Version 12 gives versioning/V12/census.json.
    /// </summary>
    private string CensusPathFromVersion(int aVersion)
    {
        return "versioning/V" + aVersion + "/census.json";
    }

    private void LoadCensus(string aServerPath)
    {
        // The loader is built once with the first server path. Later calls reuse it and ignore any
        // different path.
        if (m_JsonLoader == null)
        {
            m_JsonLoader = new UnityJSONLoader<JSONLoadingScript>(aServerPath, this.gameObject, JSON_LOADER_RETRY_COUNT, JSON_LOADER_RETRY_DELAY, true);
        }

        // The template chain continues in this coroutine, which ends by starting the census load.
        StartCoroutine(LoadTemplatePathsAndroid());
    }

    /// <summary>
    /// Templates load whether the census succeeded or not. Only on failure is OnManagerReadyEvent
    /// raised here.
    /// </summary>
    private void OnCensusLoaded(bool success)
    {
        if (success)
        {
            LoadTemplates();
        }
        else
        {
            LoadTemplates();
            
            if (OnManagerReadyEvent != null)
            {
                OnManagerReadyEvent();
            }
        }
    }

	/// <summary>
	/// Ensures the parent folder exists, then writes the data plus a line terminator, overwriting
	/// any existing file. The write is skipped when a directory already occupies the path.
	/// </summary>
	public static void WriteFile(string path, string data)
	{
        CreateFolder(path);
		if (FrimaTools.IO.Directory.Exists (path) == false) {
			StreamWriter writer = new StreamWriter (path);
			writer.WriteLine (data);
			writer.Flush ();
			writer.Close ();
		}
	}

    /// <summary>
    /// Treats everything before the last forward slash as the folder and creates it if it is
    /// absent. The path must contain a '/'; otherwise LastIndexOf returns -1 and Substring throws.
    /// </summary>
    private static void CreateFolder(string path)
    {
        string tPath = path.Substring(0, path.LastIndexOf("/"));
        if (FrimaTools.IO.Directory.Exists(tPath) == false)
        {
            FrimaTools.IO.Directory.CreateDirectory(tPath);
        }
    }

    /// <summary>
    /// Reads the template manifest directly from the file system, splits it on the +-+-+- separator
    /// while dropping empty entries, and copies the listed files.
    /// </summary>
    private void LoadTemplatePaths()
    {
        string streamingAssetPath = System.IO.Path.Combine(Application.streamingAssetsPath, "Templates/pathTemplatesFiles.txt");
        string[] allTemplatePath = System.IO.File.ReadAllText(streamingAssetPath).Split(new string[] { "+-+-+-" }, System.StringSplitOptions.RemoveEmptyEntries);

        CheckAndCopyTemplates(allTemplatePath);
    }
    private void CheckAndCopyTemplates(string[] aRawTemplatesPath)
    {
        List<string> templatesList = FilterTemplatesPaths(aRawTemplatesPath);

        string assetPath = System.IO.Path.Combine(Application.streamingAssetsPath, "Templates/");
        // Copies land under the persistent data path in a caching folder, keeping each template's
        // relative path.
        string localPath = Application.persistentDataPath + "/caching/";

        foreach (string templatePath in templatesList)
        {
            string template = File.ReadAllText(System.IO.Path.Combine(assetPath, templatePath));
            WriteFile(System.IO.Path.Combine(localPath, templatePath), template);
        }

        // For example, an in-build version of 7 and a routing version of 9 give 9.
        m_VersionTemplateToLoad = Math.Max(RoutingCall.GetInstance().InBuildTemplatesVersion, RoutingCall.GetInstance().VersionFromRouting);
    }

    /// <summary>
    /// Reads the same manifest through WWW, polling one frame at a time until the request is done,
    /// and hands the split entries to the copy coroutine.
    /// </summary>
    private IEnumerator LoadTemplatePathsAndroid()
    {
        string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, "Templates/pathTemplatesFiles.txt");
        string[] result = new string[]{};
        WWW www = new WWW(filePath);
        while (!www.isDone)
        {
            yield return null;
        }
        result = www.text.Split(new string[] { "+-+-+-" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string templatePath in result)
        {
            if (templatePath.Contains(".meta") == false &&
                templatePath.Contains("\\") == false && templatePath.Contains("/"))
            {
              
            }
        }

        StartCoroutine(CheckAndCopyTemplatesAndroid(result));
    }

    private IEnumerator CheckAndCopyTemplatesAndroid(string[] aRawTemplatesPath)
    {
        List<string> lstTemplatesPath = FilterTemplatesPaths(aRawTemplatesPath);

        string assetPath = System.IO.Path.Combine(Application.streamingAssetsPath, "Templates/");
        string localPath = Application.persistentDataPath + "/caching/";

        // Copies only when routing offers nothing newer than the build, and then records the build
        // version as the offline version. Otherwise the cached copies stay as they are.
        if (CheckIfCopyFromStreamingAssetsNeeded()) // do not copy the file indide the folder every time
        {
            foreach (string templatePath in lstTemplatesPath)
            {
                WWW www = new WWW(System.IO.Path.Combine(assetPath, templatePath));

                while (!www.isDone)
                {
                    yield return null;
                }

                // A read or write failure on any file stops the remaining copies, but the offline
                // version below is still set to the build version.
                try
                {
                    string template = www.text;
                    WriteFile(System.IO.Path.Combine(localPath, templatePath), template);
                    www.Dispose();
                }
                catch
                {
                    break;
                }
            }

            RoutingCall.GetInstance().m_OfflinePresentVersion = RoutingCall.GetInstance().InBuildTemplatesVersion;
        }

        yield return null;

        // For example, build 7 and routing 9 load versioning/V9/census.json, and OnCensusLoaded
        // continues the chain.
        m_VersionTemplateToLoad = Math.Max(RoutingCall.GetInstance().InBuildTemplatesVersion, RoutingCall.GetInstance().VersionFromRouting);
        CensusLoadingUtils.Load(CensusPathFromVersion(m_VersionTemplateToLoad), m_VersionTemplateToLoad, m_JsonLoader, OnCensusLoaded);
    }

    /// <summary>
    /// Routing 5 with a build version of 7 copies; routing 9 skips the copy; equal versions copy.
    /// </summary>
    private bool CheckIfCopyFromStreamingAssetsNeeded()
    {
        return RoutingCall.GetInstance().VersionFromRouting <= RoutingCall.GetInstance().InBuildTemplatesVersion;
    }

    /// <summary>
    /// Keeps entries without .meta that contain a forward or back slash, then trims them and turns
    /// backslashes into forward slashes: " Quests\a.json " becomes "Quests/a.json".
    /// </summary>
    private List<string> FilterTemplatesPaths(string[] aRawTemplatePaths)
    {
        List<string> templatesList = new List<string>(aRawTemplatePaths);
        return templatesList.FindAll(delegate (string onePath) { return onePath.Contains(".meta") == false && (onePath.Contains("/") || onePath.Contains("\\")); }).ConvertAll<string>(delegate (string original) { return original.Trim().Replace("\\","/"); });
    }

    private void LoadTemplates()
    {
        if (m_TemplateLoader == null)
        {
            m_TemplateLoader = new TemplateLoader(TEMPLATE_LOADER_PARALLELISM, true);
        }

        // Only census items of type TEMPLATE are loaded. OnTemplateLoaded is called per item and
        // OnAllTemplatesLoaded once the batch ends.
        List<CensusItem> templateCensusItems = CensusCache.Instance.GetByCensusItemType("TEMPLATE");
        m_TemplateLoader.Load(templateCensusItems, m_JsonLoader, OnAllTemplatesLoaded, OnTemplateLoaded);

        // Started by name, and every LoadTemplates call starts a fresh timeout.
        StartCoroutine("TimeoutForCensusAndLocLoading");
    }

    /// <summary>
    /// Counts down ten seconds of scaled frame time while either flag is false. On expiry it calls
    /// OnAllTemplatesLoaded with null, which sets the template flag but leaves the offline version
    /// unchanged. It also forces the loc flags, so Initialized turns true even if a chain stalled.
    /// OnManagerReadyEvent is not raised on this path.
    /// </summary>
    public IEnumerator TimeoutForCensusAndLocLoading()
    {
        float timeoutLimit = 10.0f;//sec
        while (!m_TemplateInitialized || !m_LocInitialized)
        {
            timeoutLimit -= Time.deltaTime;
            if (timeoutLimit <= 0.0f)
            {
                OnAllTemplatesLoaded(null);
                m_LocInitialized = true;
                m_LocLoadable = true;
                m_TemplateInitialized = true;
                break;
            }

            yield return null;
        }
        
    }

    private void OnTemplateLoaded(CensusItem censusItem, Template template)
    {
    }

    /// <summary>
    /// The template flag is set on every outcome. Only a successful, uncancelled batch records the
    /// routing version as the templates now present offline.
    /// </summary>
    private void OnAllTemplatesLoaded(CensusItemLoader<Template>.ILoadingState loadingState)
    {
        m_TemplateInitialized = true;

        if (loadingState == null
            || !loadingState.Success
            || loadingState.IsCancelled)
        {
            return;
        }
        RoutingCall.GetInstance().m_OfflinePresentVersion = RoutingCall.GetInstance().VersionFromRouting;
    }
#endregion

    public void CleanupBeforeSceneClosure()
    {
        
    }
    #region Time util
    #region ObjectTime

    /// <summary>
    /// Walks every AvailabilityTemplate that has target keys and resolves each non-empty key to a
    /// template. It pairs the availability with that template when the template is a T that passes
    /// the filter. A template targeted by two availabilities yields two pairs.
    /// </summary>
    private List<KeyValuePair<AvailabilityTemplate, T>> FindTimeObjectPair<T>(List<T> aObjects) where T: Template
    {
        List<KeyValuePair<AvailabilityTemplate, T>> tResult = new List<KeyValuePair<AvailabilityTemplate, T>>();

        List<AvailabilityTemplate> tQuestTime = TemplateManager.Instance.TemplateCache.GetByType<AvailabilityTemplate>();
        foreach (AvailabilityTemplate tTimeAssociateObject in tQuestTime.FindAll(withTargets => withTargets.targetKeys != null))
        {
            foreach (string tTargetKeys in tTimeAssociateObject.targetKeys)
            {
                if (tTargetKeys != null && tTargetKeys != string.Empty)
                {
                    Template tObjects = TemplateManager.Instance.GetTemplate(tTargetKeys);
                    T tTemplate = tObjects as T;
                    if (tObjects != null && tTemplate != null)
                    {
                        // A null filter accepts every match and an empty list accepts none.
                        // Matching is by Id, so distinct instances with equal Ids count as the
                        // same.
                        if (aObjects == null || aObjects.Exists(filtredObj => filtredObj.Id.Equals(tTemplate.Id)))
                        {
                            tResult.Add(new KeyValuePair<AvailabilityTemplate, T>(tTimeAssociateObject, tTemplate));
                        }
                    }
                }
            }
        }

        return tResult;
    }

    public List<KeyValuePair<AvailabilityTemplate, QuestTemplate>> FindTimeQuestPair(List<QuestTemplate> aQuest = null)
    {
        return FindTimeObjectPair<QuestTemplate>(aQuest);
    }

    public List<KeyValuePair<AvailabilityTemplate, NewsTemplate>> FindTimeNewsPair(List<NewsTemplate> aNews = null)
    {
        return FindTimeObjectPair<NewsTemplate>(aNews);
    }

    /// <summary>
    /// Both promotion overloads default to null, so a caller must pass an argument typed as one
    /// list kind. A bare call or a literal null matches both.
    /// </summary>
    public List<KeyValuePair<AvailabilityTemplate, QuantityPromotionTemplate>> FindTimePromotionPair(List<QuantityPromotionTemplate> aNews = null)
    {
        return FindTimeObjectPair<QuantityPromotionTemplate>(aNews);
    }

    public List<KeyValuePair<AvailabilityTemplate, PricePromotionTemplate>> FindTimePromotionPair(List<PricePromotionTemplate> aNews = null)
    {
        return FindTimeObjectPair<PricePromotionTemplate>(aNews);
    }

    #endregion
    #endregion

    #region Loc / Localisation



    /// <summary>
    /// Without a persistent loc folder, the bundled loc.zip is copied and unpacked first. Otherwise
    /// the existing loc is usable at once, and only a newer bundled version replaces it.
    /// </summary>
    private void ValidateLocVersion()
    {

        if (!FrimaTools.IO.Directory.Exists(Application.persistentDataPath + "/loc/"))
        {
            StartCoroutine(CopyStreamingAssets("loc.zip", "loc.zip", OnCopyReady, false));
        }
        else
        {
            m_LocLoadable = true;
            StartCoroutine(CheckIfStreamingAssetHasNewerLoc());
        }
    }

    /// <summary>
    /// Waits for LocManager, then compares the offline template version with the version string
    /// carried in the current loc. An offline version of 8 against "6" recopies the bundled zip; 6
    /// against "6" goes on to the web check.
    /// </summary>
    System.Collections.IEnumerator CheckIfStreamingAssetHasNewerLoc()
    {
        while (!LocManager.Instance.Initialized)
        {
            yield return null;
        }

        int locV = 0;
        // If the string cannot be parsed, locV stays 0.
        int.TryParse(LocManager.Instance.GetString("HOME", "HOME_DEBUG_VERSION"), out locV);

        if (RoutingCall.GetInstance().m_OfflinePresentVersion > locV)
        {
            StartCoroutine(CopyStreamingAssets("loc.zip", "loc.zip", OnCopyReady, true));
        }
        else
        {
            ValidateLocLatestVersion();
            // Each pass adds another handler, so later reconnects or routing successes recheck the
            // web loc until LoadLocFileFromWeb unsubscribes.
            ServerManager.Instance.OnInternetOnline += ValidateLocLatestVersion;
            RoutingCall.GetInstance().OnCallSuccess.Register(ValidateLocLatestVersion, this);
        }
    }

    System.Collections.IEnumerator CopyStreamingAssets(string aSrc, string aDest, Action<string> aCallback, bool aForceUpdate = false)
    {

        string assetPath = Path.Combine(Application.streamingAssetsPath, aSrc);
        if (assetPath.Contains("file:") == false)
        {
            assetPath = "file://" + assetPath;
        }
        WWW wwwSrc;
        try
        {
            wwwSrc = new WWW(assetPath);
        }
        catch
        {
            wwwSrc = null;
        }

        

        if (wwwSrc != null)
        {
            while (!wwwSrc.isDone)
            {
                yield return null;
            }
        }
        
        aDest = Application.persistentDataPath + "/" + aDest;

        if (wwwSrc != null)
        {
            // A null or empty error means success. Only then are the bytes written and
            // m_LocVersion set to the offline template version.
            if (wwwSrc.error == null || wwwSrc.error == string.Empty)
            {
                CreateFolder(aDest);
                File.WriteAllBytes(aDest, wwwSrc.bytes);
                m_LocVersion = RoutingCall.GetInstance().m_OfflinePresentVersion;
            }
        }

        // The callback receives the full destination path even when the copy failed.
        if (aCallback != null)
        {
            aCallback(aDest);
        }
    }

    /// <summary>
    /// Unpacks the copied zip into the loc folder, refreshing the language once that is done, and
    /// deletes the zip. It then starts the web check and subscribes to later retries.
    /// </summary>
    private void OnCopyReady(string aSrc)
    {
        ExtractZipFile(aSrc, Application.persistentDataPath + "/loc/", delegate()
        {
            LocManager.Instance.RefreshLang();
        });

        if (File.Exists(aSrc))
        {
            File.Delete(aSrc);
        }

        // With no successful routing call, the loc chain is marked done here;
        // UpdateLocIfNewWebVersion also sets the flag in that case.
        if (!RoutingCall.GetInstance().SuccesCall)
        {
            m_LocInitialized = true;
        }

        ValidateLocLatestVersion();
        ServerManager.Instance.OnInternetOnline += ValidateLocLatestVersion;
        RoutingCall.GetInstance().OnCallSuccess.Register(ValidateLocLatestVersion, this);
    }

    private void ValidateLocLatestVersion()
    {
        StartCoroutine(UpdateLocIfNewWebVersion());
            
    }

    /// <summary>
    /// Marks the loc as loadable. A download happens only when local loc is not forced and routing
    /// succeeded; every other path marks the loc chain done.
    /// </summary>
    private IEnumerator UpdateLocIfNewWebVersion()
    {
        m_LocLoadable = true;

        if (!m_ForceLocalLoc)
        {
            if (RoutingCall.GetInstance().SuccesCall)
            {
                while (!LocManager.Instance.Initialized)
                {
                    yield return null;
                }

                int locV = 0;
                int.TryParse(LocManager.Instance.GetString("HOME", "HOME_DEBUG_VERSION"), out locV);

                // A routing loc version of 10 against a current "9" downloads; 9 against "9" does
                // not.
                if (RoutingCall.GetInstance().LocVersion > locV)
                {
                    ResourcesLoader.Instance.LoadConfig();
                    StartCoroutine(LoadLocFileFromWeb());
                }
                else
                {
                    m_LocInitialized = true;
                }
            }
            else
            {
                m_LocInitialized = true;
            }
        }
        else
        {
            m_LocInitialized = true;
        }
    }

    /// <summary>
    /// Builds the download URL from the CDN path plus the loc path, adding http if it has no
    /// scheme. Without internet, it only marks the loc chain done.
    /// </summary>
    private IEnumerator LoadLocFileFromWeb()
    {
        string rootPath = OneHTTP(RoutingCall.GetInstance().CdnPath + RoutingCall.GetInstance().LocPath);

        if (ServerManager.Instance.InternetAvailable)
        {

            string path = Application.persistentDataPath + "/" + RoutingCall.GetInstance().LocPath;
            string pathToFolder = Application.persistentDataPath + "/loc/";

            WWW wwwFile = new WWW(rootPath);

            // Yielding the WWW object resumes once the download finishes.
            yield return wwwFile;

            CreateFolder(pathToFolder);

            if (wwwFile.error == null || wwwFile.error == string.Empty)
            {
                CreateFolder(path);
                File.WriteAllBytes(path, wwwFile.bytes);

                ExtractZipFile(path, Application.persistentDataPath + "/loc/", delegate()
                {
                    LocManager.Instance.RefreshLang();
                    // Unsubscribing after a successful unpack keeps later online or routing events
                    // from rechecking the web loc.
                    RoutingCall.GetInstance().OnCallSuccess.Unregister(ValidateLocLatestVersion);
                    ServerManager.Instance.OnInternetOnline -= ValidateLocLatestVersion;
                });

                File.Delete(path);
                wwwFile.Dispose();
                m_LocVersion = RoutingCall.GetInstance().LocVersion;
            }
        }

        // Set on every path, including no internet and a failed download, so the loc chain always
        // ends.
        m_LocInitialized = true;
    }

    /// <summary>
    /// Unpacks each file entry into outFolder in 4096-byte chunks, creating folders as needed, then
    /// invokes the callback. Exceptions from opening or reading reach the caller after the archive
    /// is closed, and the flag and refresh at the end are then skipped.
    /// </summary>
    public void ExtractZipFile(string archiveFilenameIn, string outFolder, Action aCallBack)
    {

        ZipFile zf = null;
        try
        {
            FileStream fs = File.OpenRead(archiveFilenameIn);
            zf = new ZipFile(fs);
            foreach (ZipEntry zipEntry in zf)
            {
                if (!zipEntry.IsFile)
                {
                    continue;           // Ignore directories
                }
                String entryFileName = zipEntry.Name;
                // An entry such as ../x.txt resolves outside outFolder, fails this prefix test and
                // is skipped.
                if (!Path.GetFullPath(Path.Combine(outFolder, entryFileName)).StartsWith(Path.GetFullPath(outFolder), StringComparison.Ordinal))
                {
                    continue;           // Ignore entries outside the output folder
                }

                byte[] buffer = new byte[4096];
                Stream zipStream = zf.GetInputStream(zipEntry);

                String fullZipToPath = Path.Combine(outFolder, entryFileName);

                string directoryName = Path.GetDirectoryName(fullZipToPath);

                // The parent folder is created through both calls; the length check skips an empty
                // directory name.
                CreateFolder(fullZipToPath);

                if (directoryName.Length > 0)
                    FrimaTools.IO.Directory.CreateDirectory(directoryName);

                // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                // of the file, but does not waste memory.
                // The "using" will close the stream even if an exception occurs.
                using (FileStream streamWriter = File.Create(fullZipToPath))
                {
                    StreamUtils.Copy(zipStream, streamWriter, buffer);
                }
            }

            if (aCallBack != null)
            {
                aCallBack.Invoke();
            }
        }
        finally
        {
            if (zf != null)
            {
                zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                zf.Close(); // Ensure we release resources
            }
        }
        // Reached only when extraction did not throw. RefreshLang then runs a second time, after
        // the callback's own refresh.
        m_LocInitialized = true;

        if(LocManager.IsInstantiated)
           LocManager.Instance.RefreshLang();
    }

    string OneHTTP(string aUrl)
    {
        if (!aUrl.StartsWith("http", true, CultureInfo.InvariantCulture))
        {
            aUrl = "http://" + aUrl;
        }
        return aUrl;
    }

    #endregion
}
