/*
 * Resolves server endpoints and version numbers from a routing service through one lazily created
 * instance. The constructor fills the routing URL template and sets fallback versions and paths.
 * CallRouting runs as a Unity coroutine: it makes one request, overwrites those fallbacks from the
 * JSON reply and then invokes the callback. Later calls wait for that first answer instead of
 * sending another request.
 */
using Pelrotix.Impl.Json;
using System.Collections;
using System.Linq;
using UnityEngine;


public class RoutingCall
{
    public int m_OfflinePresentVersion = 117;

    /// <summary>
    /// Field initializers have already run here, so the template already carries its per-instance
    /// GUID. If ENVIRONMENT matches none of the three names, the URL placeholder stays unreplaced.
    /// </summary>
    private RoutingCall() {
        SERVER_ROUTING_SERVICE = SERVER_ROUTING_SERVICE.Replace("APP_NAME", APP_NAME);
        SERVER_ROUTING_SERVICE = SERVER_ROUTING_SERVICE.Replace("ENVIRONMENT", ENVIRONMENT);
        SERVER_ROUTING_SERVICE = SERVER_ROUTING_SERVICE.Replace("VERSION", BundleVersion.GetBundleVersion);

        if (ENVIRONMENT == "dev")
        {
            SERVER_ROUTING_SERVICE = SERVER_ROUTING_SERVICE.Replace("URL", FrimaEngine.MonoSingleton<VersioningManager>.Instance.m_ServerConfig.m_DevRoutingService);
        }
        else if (ENVIRONMENT == "staging")
        {
            SERVER_ROUTING_SERVICE = SERVER_ROUTING_SERVICE.Replace("URL", FrimaEngine.MonoSingleton<VersioningManager>.Instance.m_ServerConfig.m_StagingRoutingService);
        }
        else if (ENVIRONMENT == "live")
        {
            SERVER_ROUTING_SERVICE = SERVER_ROUTING_SERVICE.Replace("URL", FrimaEngine.MonoSingleton<VersioningManager>.Instance.m_ServerConfig.m_LiveRoutingService);
        }

        // These fixed versions are kept when routing fails or omits a key. On failure,
        // VersionFromRouting reverts to m_OfflinePresentVersion.
        m_InBuildTemplatesVersion = 117;
        m_OfflinePresentVersion = 117;
        m_VersionFromRouting = 117;
        m_LocVersion = 117;

        m_CdnPath = "http://dev-cdn.example/versionables/";
        // The login, messaging, reporting and transaction paths all default to the live routing
        // service plus a slash, until a routing reply supplies its own URLs.
        m_LoginPath = FrimaEngine.MonoSingleton<VersioningManager>.Instance.m_ServerConfig.m_LiveRoutingService + "/";
        m_MessagingPath = m_LoginPath;
        m_ReportingPath = m_LoginPath;        
        m_TransactionPath = m_LoginPath;

        m_CalledRouting = false;
        m_AnswerReady = false;
        m_SuccessCall = false;
    }

    public MobsEvent OnCallSuccess;
    private int m_InBuildTemplatesVersion;
    public int InBuildTemplatesVersion
    {
        get { return m_InBuildTemplatesVersion; }
    }

    private int m_VersionFromRouting;
    public int VersionFromRouting
    {
        get
        {
            return m_VersionFromRouting;
        }
    }

    private int m_LocVersion;
    public int LocVersion
    {
        get
        {
            return m_LocVersion;
        }
    }

    private string m_LocPath;
    public string LocPath
    {
        get
        {
            return m_LocPath;
        }
    }
    private string m_CdnPath;
    public string CdnPath
    {
        get
        {
            return m_CdnPath;
        }
    }

    private string m_LoginPath;
    public string LoginPath
    {
        get
        {
            return m_LoginPath;
        }
    }

    private string m_MessagingPath;
    public string MessagingPath
    {
        get
        {
            return m_MessagingPath;
        }
    }

    private string m_ReportingPath;
    public string ReportingPath
    {
        get
        {
            return m_ReportingPath;
        }
    }

    private string m_TransactionPath;
    public string TransactionPath
    {
        get
        {
            return m_TransactionPath;
        }
    }

    private bool m_CalledRouting;
    private bool m_AnswerReady;
    private bool m_SuccessCall;
    public bool SuccesCall { get { return m_SuccessCall; } }

    string ENVIRONMENT = "live";
    string APP_NAME = "splashpop_android";
    string SERVER_ROUTING_SERVICE = "URL/api/routing?app=APP_NAME&v=VERSION&env=ENVIRONMENT&ran=" + System.Guid.NewGuid();
    private UnityEngine.WWW m_WebCall;

    private string m_FlurryApiKey = string.Empty;
    public string FlurryApiKey
    {
        get
        {
            return m_FlurryApiKey;
        }
    }

    private int m_AdsPerHour = 4;
    public int AdsPerHour
    {
        get
        {
            return m_AdsPerHour;
        }
    }


    /// <summary>
    /// Also rewrites the routing URL, so it affects the routing request only when called before
    /// CallRouting.
    /// </summary>
    public void ChangeHttpsToNonS()
    {
        m_LoginPath = RemoveHttps(m_LoginPath);
        m_MessagingPath = RemoveHttps(m_MessagingPath);
        m_ReportingPath = RemoveHttps(m_ReportingPath);
        m_TransactionPath = RemoveHttps(m_TransactionPath);
        SERVER_ROUTING_SERVICE = RemoveHttps(SERVER_ROUTING_SERVICE);
    }

    public string RemoveHttps(string aUrl)
    {
        if (string.IsNullOrEmpty(aUrl))
        {
            return aUrl;
        }

        aUrl = aUrl.Replace(":443", ":80");
        aUrl = aUrl.Replace("https:", "http:");
        return aUrl;
    }

    public IEnumerator CallRouting(System.Action aCallback)
    {
        // m_CalledRouting is set before the first yield. Any call made while the request is in
        // flight therefore takes the waiting branch instead of sending a second request.
        if (!m_CalledRouting)
        {
            float callStartTime = Time.time;

            m_CalledRouting = true;
            WWW wwwCall = new WWW(SERVER_ROUTING_SERVICE);

            // Each frame's deltaTime is subtracted from the five-second budget. The loop yields
            // only while the request is unfinished.
            float timeOut = 5.0f;
            while (true)
            {
                timeOut -= Time.deltaTime;
                if (timeOut <= 0f)
                {
                    break;
                }

                if (wwwCall != null && wwwCall.isDone == false)
                {
                    yield return null;
                }
                else if (wwwCall != null && wwwCall.isDone)
                {
                    break;
                }
            }
            float callEndTime = Time.time;

            // A request still running when the budget ran out fails the isDone test and takes the
            // offline branch, as does any request that reports an error.
            if(string.IsNullOrEmpty(wwwCall.error) && wwwCall.isDone)
            {
                // The parse always replaces this value. If parsing throws, the catch records a
                // failed answer, invokes the callback itself and ends the coroutine, so the
                // callback runs once.
                FValue json = Json.Parse("{\"well\":\"damn\"}");
                try
                {
                    json = Json.Parse(wwwCall.text);
                }
                catch
                {
                    m_AnswerReady = true;
                    m_SuccessCall = false;
                    m_VersionFromRouting = m_OfflinePresentVersion;
                    aCallback.Invoke();
                    yield break;
                }

                // These two keys are read without a presence check, unlike the optional keys
                // below.
                m_CdnPath = json["cdn-path"].As<string>();
                m_VersionFromRouting = json["version-templates"].As<int>();

                if(json.Keys.ToList().Contains("flurry-key"))
                {
                    m_FlurryApiKey = json["flurry-key"].As<string>();
                }

                if (json.Keys.ToList().Contains("ads-per-hour"))
                {
                    m_AdsPerHour = json["ads-per-hour"].As<int>();
                }


                // loc-version is read before loc-path because the path's -=-=- marker becomes V
                // plus that version, so version 12 turns "loc/-=-=-/" into "loc/V12/".
                if (json.Keys.ToList().Contains("loc-version"))
                {
                    m_LocVersion = json["loc-version"].As<int>();
                }

                if (json.Keys.ToList().Contains("loc-path"))
                {
                    m_LocPath = json["loc-path"].As<string>();
                    m_LocPath = m_LocPath.Replace("-=-=-", "V" + m_LocVersion);
                }

                if (json.Keys.ToList().Contains("login-url"))
                {
                    m_LoginPath = json["login-url"].As<string>();
                }

                if (json.Keys.ToList().Contains("reporting-url"))
                {
                    m_ReportingPath = json["reporting-url"].As<string>();
                }

                if (json.Keys.ToList().Contains("messaging-url"))
                {
                    m_MessagingPath = json["messaging-url"].As<string>();
                }

                if (json.Keys.ToList().Contains("transaction-url"))
                {
                    m_TransactionPath = json["transaction-url"].As<string>();
                }

                // m_AnswerReady is set only after all fields are written, which releases callers
                // waiting in the branch below.
                m_AnswerReady = true;
                m_CalledRouting = true;
                m_SuccessCall = true;
            }
            else
            {
                m_AnswerReady = true; 
                m_CalledRouting = true;
                m_SuccessCall = false;
                m_VersionFromRouting = m_OfflinePresentVersion;
            }
        }
        else
        {
            // Waiting callers resume once the first call records an answer, success or failure,
            // and then invoke their own callback.
            while (!m_AnswerReady)
            {
                yield return null;
            }
        }

        aCallback.Invoke();
    }

    private static RoutingCall m_Instance;

    /// <summary>
    /// The constructor is private, so this instance is the only one, and the routing URL and its
    /// GUID are fixed on first access.
    /// </summary>
    public static RoutingCall GetInstance()
    {
        if (m_Instance == null)
            m_Instance = new RoutingCall();
        return m_Instance;
    }
}
