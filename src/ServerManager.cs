/*
 * Keeps the game's link to the backend. Once routing answers, it loads service settings into the
 * PelrotixAPI cache and logs in as a guest, and in parallel it polls a list of check pages every
 * few seconds to track whether the internet is reachable. A successful login creates the messaging
 * client and posts the player's persona codes to the login service, while a failed login whose
 * message contains 418 clears the guest and retries once. Online and offline events fire only when
 * reachability changes, OnPingDone fires after every round, and Initialized turns true after the
 * first round. Coming back online also sends any pending FTUE feedback text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using Pelrotix.Login;
using System;
using Pelrotix.Impl.Logging;
using Pelrotix.Messaging;
using MiniJSON;
using Pelrotix.ABTest;


public class ServerManager : MonoSingleton<ServerManager>
{
    public ServerConfig m_ServerConfig;
    /// <summary>
    /// Seconds a single check page may take before it counts as unreachable.
    /// </summary>
    float m_TimeOut = 3f;
    /// <summary>
    /// Seconds between the end of one connectivity round and the start of the next.
    /// </summary>
    float m_PingInterval = 5f;
    PelrotixAccessToken m_AccessToken;
    MobsPelrotixMessaging m_Messaging;
    /// <summary>
    /// Starting result of each round; a round ends with it when the address list is empty.
    /// </summary>
    PingResult m_NullPingResult;
    bool m_InternetAvailable = false;
    /// <summary>
    /// Stays false until the first connectivity round finishes; InitManager resets it.
    /// </summary>
    bool m_FirstPingDone = false;

    public FrimaEvent OnPingDone;
    public FrimaEvent OnInternetOnline;
    public FrimaEvent OnInternetOffline;

    public int m_PelrotixReportingMaxEventQteSent = 200;

    public int m_PelrotixReportingSendIntervalHrs = 0;
    public int m_PelrotixReportingSendIntervalSec = 0;
    public int m_PelrotixReportingSendIntervalMin = 1;

    protected override void Init()
    {
        
    }

    public void InitManager()
    {
        
        // Routing and the connectivity checks start together; login waits for the routing
        // callback, while the ping loop does not depend on it.
        StartCoroutine(RoutingCall.GetInstance().CallRouting(OnRoutingReady));
        StartCoroutine(CheckInternetConnection());
        m_NullPingResult = PingResult.NullPingResult();
        m_FirstPingDone = false;
    }

    private void OnRoutingReady()
    {
        
        // The cache is filled before GuestLogin is issued, so the login call runs after the routed
        // URLs and A/B test keys are in place.
        PelrotixAPI.Cache(CacheKey.LOGGING_LOG_LEVEL, LogLevel.Off);

        PelrotixAPI.Cache(CacheKey.LOGIN_URL, RoutingCall.GetInstance().LoginPath);
        PelrotixAPI.Cache(CacheKey.MESSAGING_URL, RoutingCall.GetInstance().MessagingPath);
        PelrotixAPI.Cache(CacheKey.REPORTING_URL, RoutingCall.GetInstance().ReportingPath);
        PelrotixAPI.Cache(CacheKey.ABTEST_PRIVATE_KEY, m_ServerConfig.m_ABTestPrivateKey);
        PelrotixAPI.Cache(CacheKey.ABTEST_PUBLIC_KEY, m_ServerConfig.m_ABTestPublicKey);
        

        // A rejected login goes to OnGuestLoginError, which may retry once.
        PelrotixAPI.LoginService.GuestLogin()
        .Then((accessToken) => OnGuestLogin(accessToken))
        .Catch((del) => OnGuestLoginError(del));

       
    }

   protected void OnDestroy()
    {
        PelrotixAPI.LoginService.Logout();

        StopCoroutine("CheckConnection");

        base.OnDestroy();
    }

   public bool InternetAvailable {
       get { return m_InternetAvailable; }
   }

    public PelrotixAccessToken AccessToken
    {
        get { return m_AccessToken; }
    }

   public bool Initialized
   {
       get { return m_FirstPingDone; }
   }

    IEnumerator CheckInternetConnection()
    {
        PingResult result = m_NullPingResult;

        // Addresses are tried in list order and the loop stops at the first that reports
        // connected; each check waits up to m_TimeOut seconds, so three unreachable addresses make
        // a round last about nine seconds before the interval wait.
        for (int size = 0; size < m_ServerConfig.m_InternetCheckAddress.Count; ++size)
	    {
            string page = m_ServerConfig.m_InternetCheckAddress[size];


            Coroutine<PingResult> ping204Routine = this.StartCoroutine<PingResult>(CheckInternetConnectionPage(page));
            yield return ping204Routine.coroutine;
            result = ping204Routine.Value;

            if (result.m_IsConnected)
                break;
	    }


        // The online and offline events fire only on a change of state, while OnPingDone fires on
        // every round in both branches.
        if (!result.m_IsConnected)
        {           
            if (m_InternetAvailable)
            {
                m_InternetAvailable = false;
                OnInternetOffline.Invoke();
            }

            m_InternetAvailable = false;
            OnPingDone.Invoke();
        }
        else
        {          
            if (!m_InternetAvailable)
            {
                m_InternetAvailable = true;
                OnInternetOnline.Invoke();

                // Feedback goes out only on an offline-to-online transition, which includes the
                // first successful round because m_InternetAvailable starts false.
                SendFeedBack();
            }

            OnPingDone.Invoke();
            m_InternetAvailable = true;
        }

        m_FirstPingDone = true;

        yield return new WaitForSeconds(m_PingInterval);
        // Instead of looping, each round starts a fresh coroutine for the next one after the wait.
        StartCoroutine(CheckInternetConnection());
     
    }

    public IEnumerator CheckInternetConnectionPage(string page)
    {
        PingResult result = new PingResult();

        // The timeout counts down by frame time, e.g. 3 seconds at 60 frames per second gives the
        // request about 180 frames.
        float timeout = m_TimeOut;
       
        result.www = new WWW(page);
 
        while (!result.www.isDone)
        {
            timeout -= Time.deltaTime;  

            if (timeout <= 0)
                break;

            yield return null;
        }

        // A request cut off by the timeout is not done and stays not connected; a finished one
        // counts as connected when any response header value contains 204.
        if (result.www.isDone)
        {
            
            foreach (KeyValuePair<string,string> tmp in result.www.responseHeaders) {
                if (tmp.Value.Contains("204"))
                {
                    result.m_IsConnected = true;
                    break;
                }
            }
        }

        // Remaining time is zero or negative when the timeout ended the wait.
        result.m_RemainingTimeout = timeout;

        // The result is yielded last so CheckInternetConnection can read it back from the
        // coroutine wrapper's Value.
        yield return result;
    }

    public MobsPelrotixMessaging Messaging
    {
        get { return m_Messaging; }
    }

    public bool IsMessagePending()
    {
        // Before a guest login succeeds there is no messaging client, so this reports nothing
        // pending.
        if (m_Messaging != null)
            return m_Messaging.IsMessagePending();
        else
            return false;
    }

    private void ClearGuest()
    {
        // Any exception from clearing the guest is swallowed so the retry in OnGuestLoginError
        // still runs.
        try
        {
            PelrotixAPI.LoginService.ClearGuest();
        }
        catch (Exception)
        {
        }
    }


    private void OnGuestLogin(PelrotixAccessToken aAccessToken)
    {
        m_AccessToken = aAccessToken;
        // A new messaging client is created on each successful login, only once a token exists.
        m_Messaging = new MobsPelrotixMessaging();
        m_Messaging.Init();
        ReportingUtil.SendEvent("LoginSuccessful");
        StartCoroutine(SendPersona(aAccessToken));
    }

    public IEnumerator SendPersona(PelrotixAccessToken aAccessToken)
    {
        // Persona data comes from AnalyticsManager, and IdleGameManager must also exist, so the
        // coroutine waits frame by frame until both singletons are instantiated.
        while (!AnalyticsManager.IsInstantiated || AnalyticsManager.Instance == null || !IdleGameManager.IsInstantiated || IdleGameManager.Instance == null)
        {
            yield return null;
        }
        // Nothing is posted when routing did not succeed, because the URL is built from the routed
        // login path.
        if (RoutingCall.GetInstance().SuccesCall)
        {
            float timeoutSendPersona = 3f;
            string url = RoutingCall.GetInstance().LoginPath + "/api/guest/setInfos";
            string persona = string.Empty;

            Dictionary<string, string> jsonBody = new Dictionary<string, string>();

            jsonBody.Add("frima_id", PelrotixAPI.LoginService.GetGuestFrimaId());

            // The spender persona maps to a two-letter code, e.g. Dolphin becomes do, and any
            // other value becomes no; the player persona below follows the same scheme.
            if (AnalyticsManager.Instance.SpenderPersona == "Minnow")
            {
                persona = "mi";
            }
            else if (AnalyticsManager.Instance.SpenderPersona == "Dolphin")
            {
                persona = "do";
            }
            else if (AnalyticsManager.Instance.SpenderPersona == "Whale")
            {
                persona = "wh";
            }
            else
            {
                persona = "no";
            }
            jsonBody.Add("spp", persona); 

            if (AnalyticsManager.Instance.PlayerPersona == "Power")
            {
                persona = "po";
            }
            else if (AnalyticsManager.Instance.PlayerPersona == "Engaged")
            {
                persona = "en";
            }
            else if (AnalyticsManager.Instance.PlayerPersona == "Slowpoke")
            {
                persona = "sl";
            }
            else
            {
                persona = "no";
            }
            jsonBody.Add("plp", persona);

            // Any cheater count above zero sends tt; zero or less sends le.
            if (AnalyticsManager.Instance.CheaterCount > 0)
                persona = "tt";
            else
                persona = "le";
            jsonBody.Add("chp", persona);
            
            jsonBody.Add("password", "idk");

            
            Dictionary<string, string> head = new Dictionary<string, string>();
            head.Add("Content-Type", "application/json");
            // The body is the UTF-8 bytes of the serialized dictionary, sent as JSON.
            WWW postOurInfos = new WWW(url, EncodeBody(Json.Serialize(jsonBody)), head);

           
            // The wait ends when the request finishes or after 3 seconds; the response is not read
            // either way.
            while (!postOurInfos.isDone)
            {
                timeoutSendPersona -= Time.deltaTime;

                if (timeoutSendPersona <= 0)
                    break;

                yield return null;
            }
        }
    }

    byte[] EncodeBody(string body)
    {
        return (body != null) ? System.Text.Encoding.UTF8.GetBytes(body) : null;
    }

    private void OnGuestLoginError(Exception aException)
    {
        // Only an error message containing 418 triggers a retry after clearing the stored guest;
        // the retry's failure goes to OnGuestLoginErrorAgain, so there is no further loop.
        if (aException != null && aException.Message != null && aException.Message.Contains("418") == true)
        {
            FrimaEngine.MonoSingleton<ServerManager>.Instance.ClearGuest();
            
            PelrotixAPI.LoginService.GuestLogin()
            .Then((accessToken) => OnGuestLogin(accessToken))
            .Catch((del) => OnGuestLoginErrorAgain());
        }
        else
            m_AccessToken = null;
    }

    private void OnGuestLoginErrorAgain()
    {
        // A null token is how a failed login shows through AccessToken.
        m_AccessToken = null;
    }

    private void DoABTestExample()
    {
        // Requests the DummyTest variation and, once it arrives, reads one variable with a
        // fallback and records a view event and a conversion event.
        PelrotixAPI.ABTestService.GetTestVariation("DummyTest").Then((variation) => {
            string displayValue = variation.GetOrDefault("DummyTestingVariable", "defaultValue");

            //Record a View Event when a testing variation is displayed to a client
            PelrotixAPI.ABTestService.RecordEvent("DummyTestingViewEvent");

            //Record a Conversion Event when a testing goal is achieved
            PelrotixAPI.ABTestService.RecordEvent("DummyTestingConversionEvent");
        });
    }

    public void SendFeedBack()
    {
        // Sends only when the FTUE manager exists, is initialized and holds non-empty feedback.
        if (FTUEManager.IsInstantiated && FTUEManager.Instance.Initialized && !String.IsNullOrEmpty(FTUEManager.Instance.m_FeedBack))
        {
            Dictionary<string, string> payload = new Dictionary<string, string>();
            payload.Add("txt", FTUEManager.Instance.m_FeedBack);
            PelrotixAPI.MessagingService.SendMessage("CMS_Messaging", payload)
            .Then((success) => {
                // Feedback is cleared only on success, so a failed send leaves it for the next
                // time the connection comes back online.
                FTUEManager.Instance.m_FeedBack = String.Empty;
            })
            .Catch((err) => {
               
            });

        }
    }

    public string GetGuestFrimaId()
    {
        return PelrotixAPI.LoginService.GetGuestFrimaId();
    }
}
