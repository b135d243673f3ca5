using UnityEngine;
using FrimaEngine;
using System.Collections;
using System.Collections.Generic;
using FyberPlugin;
using System;

/// <summary>
/// Fyber manager. Handles the fyber ads.
/// </summary>
[FrimaManager]
public class FyberManager : MonoSingleton<FyberManager>
{

	#region Constants

	/// <summary>
	/// The wait for ping timeout. This is for the cases where the video doesn't want to launch at all.
	/// </summary>
	private static float WAIT_FOR_PING_TIMEOUT = 10f;

	/// <summary>
	/// The minimum amount a user needs to spend for a non interstitial.
	/// </summary>
	private static readonly float m_MinAmountForNoInterstitial = 0.01F;

	/// <summary>
	/// The seconds a user need to play before we get credited for a video.
	/// </summary>
	private static int SECONDS_TO_CONSIDER_ADD_SEEN = 14;

	/// <summary>
	/// The seconds between ads for interstitial ads.
	/// </summary>
	private static int SECONDS_BETWEEN_ADS = 360;

	/// <summary>
	/// The minimum amount for no interstitial.
	/// </summary>
	public static float MinAmountForNoInterstitial{ get {return m_MinAmountForNoInterstitial;}}
	#endregion

	#region Variables
	
	/// <summary>
	/// The android app identifier.
	/// </summary>
	public string m_AndroidAppId = "";

	/// <summary>
	/// The android security token.
	/// </summary>
	public string m_AndroidSecurityToken = "";
	/// <summary>
	/// The ios app identifier.
	/// </summary>
	public string m_IosAppId = "";
	/// <summary>
	/// The ios security token.
	/// </summary>
	public string m_IosSecurityToken = "";

	/// <summary>
	/// The initialized bool
	/// </summary>
	private bool _initialized;
	/// <summary>
	/// The m user identifier.
	/// </summary>
	private string m_UserId = "";

	/// <summary>
	/// The m video available check.
	/// </summary>
	private bool m_VideoAvailable = false;	

	/// <summary>
	/// The m interstitial available check.
	/// </summary>
	private bool m_InterstitialAvailable = false;
	/// <summary>
	/// The m requesting interstitial.
	/// </summary>
	private bool m_RequestingInterstitial = false;
	/// <summary>
	/// The closed pub event.
	/// </summary>
	public FrimaEvent m_InterstitialClosedEvent;

	/// <summary>
	/// The m detect broken video timer.
	/// </summary>
	private float m_DetectBrokenVideoTimer = 3f;

	/// <summary>
	/// The m video is playing bool.
	/// </summary>
	private bool m_VideoIsPlaying = false;
	/// <summary>
	/// The m requesting video.
	/// </summary>
	private bool m_RequestingVideo = false;
	/// <summary>
	/// The  video ended callback.
	/// </summary>
	public FrimaEvent<bool> m_VideoEndedEvent;

	/// <summary>
	/// The time in seconds to wait for an ads request before sending the request
	/// again, to refresh ad availabiliy.
	/// </summary>
	private float m_RequestTimer = 20f;

	/// <summary>
	/// The time passed for the ads to be requested again, simulating a refresh of ad network.
	/// </summary>
	private float m_RequestTime = 20f;
	/// <summary>
	/// The time when paused.
	/// </summary>
	private DateTime m_TimeWhenPausedVideo = DateTime.MinValue;
	/// <summary>
	/// The time when video started.
	/// </summary>
	private DateTime m_TimeWhenVideoStarted = DateTime.MinValue;
	/// <summary>
	/// The time paused while watching.
	/// </summary>
	private TimeSpan m_TimePausedWhileWatching = TimeSpan.Zero;
	/// <summary>
	/// The m last time requested.
	/// </summary>
	private DateTime m_LastStartedRequestingVid = DateTime.Now;
	private DateTime m_LastStartedRequestingInter = DateTime.Now;
	/// <summary>
	/// The m current video ad if available.
	/// </summary>
	private Ad m_CurrentVideoAd = null;
	/// <summary>
	/// The m current intersitial ad if available.
	/// </summary>
	private Ad m_CurrentIntersitialAd = null;
	/// <summary>
	/// The m can retry.
	/// </summary>
	private bool m_CanRetry = true;

	/// <summary>
	/// The m last started inter.
	/// </summary>
	private DateTime m_LastStartedInter = DateTime.MinValue;

	/// <summary>
	/// The m came back from fyber.
	/// </summary>
	private bool m_CameBackFromFyber = false;

	/// <summary>
	/// The minimum amount of session a user need on a certain date before we nullify an interstitial.
	/// </summary>
	private static readonly int m_MinSessionCountForInterstitial = 8;

	/// <summary>
	/// The minimum account age (in days) a user need on a certain date before we nullify an interstitial.
	/// </summary>
	private static readonly float m_MinAccountAgeInDaysForInterstitial = 4f;

	#endregion

	#region Properties

	public bool Initialized
	{
		get { return _initialized; }
	}

	/// <summary>
	/// Gets a value indicating whether a video is being requested.
	/// </summary>
	/// <value><c>true</c> if requesting video; otherwise, <c>false</c>.</value>
	public bool RequestingVideo
	{
		get{ return m_RequestingVideo;}
	}

	/// <summary>
	/// Gets a value indicating whether an interstitial ad is being requested.
	/// </summary>
	/// <value><c>true</c> if requesting interstitial; otherwise, <c>false</c>.</value>
	public bool RequestingInterstitial
	{
		get{ return m_RequestingInterstitial;}
	}

	/// <summary>
	/// Gets a value indicating whether a video Ad is available.
	/// </summary>
	/// <value><c>true</c> if video available; otherwise, <c>false</c>.</value>
	public bool VideoAvailable
	{
		// Checks the ad object, not m_VideoAvailable. The object is dropped once playback starts,
		// while the flag stays set until the result arrives.
		get{ return m_CurrentVideoAd != null;}
	}

	/// <summary>
	/// Gets a value indicating whether a video is playing.
	/// </summary>
	/// <value><c>true</c> if is video playing; otherwise, <c>false</c>.</value>
	public bool IsVideoPlaying
	{
		get{ return m_VideoIsPlaying;}
	}

	/// <summary>
	/// Gets a value indicating whether the interstitial ad is available for playing.
	/// </summary>
	/// <value><c>true</c> if interstitial available; otherwise, <c>false</c>.</value>
	public bool InterstitialAvailable
	{
		// Both the flag and the ad must be set; a purchase clears both.
		get{ return m_CurrentIntersitialAd != null && m_InterstitialAvailable;}
	}
	/// <summary>
	/// Gets the app identifier used to start the ad SDK.
	/// </summary>
	/// <value>The app identifier.</value>
	private string AppId 
	{
		get
		{
			// Every platform but iPhone, the editor included, uses the Android values.
			return Application.platform == RuntimePlatform.IPhonePlayer ? m_IosAppId : m_AndroidAppId;
		}
	}
	
	/// <summary>
	/// Gets the security token used to start the ad SDK.
	/// </summary>
	/// <value>The security token.</value>
	private string SecurityToken 
	{
		get
		{
			return Application.platform == RuntimePlatform.IPhonePlayer ? m_IosSecurityToken : m_AndroidSecurityToken;
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is debug mode (test ads will be displayed).
	/// </summary>
	/// <value><c>true</c> if is debug; otherwise, <c>false</c>.</value>
	bool IsDebug
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Returns true if the payer is eligible for interstitials.
	/// </summary>
	public bool IsUserEligibleForInterstitials()
	{
		// All four checks must hold: at least 8 sessions, under 0.01 spent, an account at least 4
		// days old, and more than 360 s since the last interstitial started. m_LastStartedInter
		// starts at MinValue, so the spacing check passes before the first interstitial.
		int t_SessionPlayed = AnalyticsManager.Instance.SessionPlayed;
		bool t_SessionCheck = t_SessionPlayed >= m_MinSessionCountForInterstitial;

		float t_AmountSpent = AnalyticsManager.Instance.AmountSpent;
		bool t_SpentAmountCheck = t_AmountSpent < m_MinAmountForNoInterstitial;

		TimeSpan t_AccountAgeTimeSpan = DateTime.UtcNow - AnalyticsManager.Instance.AccountCreation;
		float t_AccountAgeInDays = (float)t_AccountAgeTimeSpan.TotalDays;
		bool t_AccountAgeCheck = t_AccountAgeInDays >= m_MinAccountAgeInDaysForInterstitial;

		TimeSpan t_TimeSpanSinceLastInterSeen = DateTime.Now -m_LastStartedInter;
		bool t_LastAdVideoDateCheck = t_TimeSpanSinceLastInterSeen.TotalSeconds > SECONDS_BETWEEN_ADS;

		return t_SessionCheck && t_SpentAmountCheck && t_AccountAgeCheck && t_LastAdVideoDateCheck;
	}

	#endregion
	
	#region MonoSingleton Methods

	/// <summary>
	/// Init this instance.
	/// </summary>
	protected override void Init()
	{
		m_UserId = PelrotixAPI.ReportingService.InstallUID;
		MonoSingleton<ServerManager>.Instance.OnInternetOffline += ServerManager_OnInternetOffline;

		// The fallback id isn't stored, so each launch without an install id gets a new one.
		if(string.IsNullOrEmpty(m_UserId))
		{
			m_UserId = Guid.NewGuid().ToString();
		}

		Fyber
			.With(AppId)
			.WithUserId(m_UserId)
			.WithSecurityToken(SecurityToken)
			.Start();

		FyberLogger.EnableLogging(false);
		
		#region Register Callbacks
		
		FyberCallback.NativeError +=      OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable +=      OnAdAvailable;
		FyberCallback.AdNotAvailable +=   OnAdNotAvailable;
		FyberCallback.RequestFail +=      OnAdRequestFail;
		FyberCallback.AdFinished +=       OnAdFinished;

		#endregion
		// Update does nothing until this is set.
		_initialized = true;

		// reseted since we start never been paused, preventing initial
		// miscalculations.
		m_TimePausedWhileWatching = TimeSpan.Zero;

		SetUser();

		// A purchase refreshes the SDK's spend data and drops any fetched interstitial, since
		// spending 0.01 or more ends eligibility.
		MonoSingleton<IAPManager>.Instance.OnPurchaseEvent.Register((foo, boo)=>{SetUser(); m_InterstitialAvailable = false; m_RequestingInterstitial = false; m_CurrentIntersitialAd = null;}, this);
	}

	void ServerManager_OnInternetOffline()
	{
		// Going offline drops fetched ads and pending requests, so Update fetches afresh once back
		// online.
		m_RequestingVideo = false;
		m_RequestingInterstitial = false;
		m_CurrentVideoAd = null;
		m_CurrentIntersitialAd = null;
		m_VideoAvailable = false;
		m_InterstitialAvailable = false;
	}

	/// <summary>
	/// Raises the native exception received from SDK event.
	/// </summary>
	/// <param name="message">Message.</param>
	public void OnNativeExceptionReceivedFromSDK(string message)
	{
	}
	#endregion
	
	#region MonoBehaviour Methods
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// While offline the request timer doesn't advance.
		if (!_initialized || !MonoSingleton<ServerManager>.IsInstantiated || !MonoSingleton<ServerManager>.Instance.InternetAvailable)
		{
			return;
		}

		// The timer starts at its period, so the first online frame requests at once. Subtracting
		// the period keeps the overshoot.
		m_RequestTime += Time.deltaTime;
		if (m_RequestTime >= m_RequestTimer)
		{
			m_RequestTime -= m_RequestTimer;

			if (m_CanRetry) 
			{
				// A request pending over 20 s is dropped and reissued. As this runs every 20 s, a
				// stuck request is reissued 20 to 40 s after it began.
				if(m_RequestingVideo && DateTime.Now - m_LastStartedRequestingVid > TimeSpan.FromSeconds (20))
				{
					ResetRequestingVid();
				}

				if(m_RequestingInterstitial && DateTime.Now - m_LastStartedRequestingInter > TimeSpan.FromSeconds (20))
				{
					ResetRequestingInter();
				}
			}

			// if requestint interstitial, already fetched, and user is eligible for interstitial.
			if(!m_RequestingInterstitial && !m_InterstitialAvailable && IsUserEligibleForInterstitials())
			{
				// request interstitials
				RequestInterstitialAds();
			}
			
			// if the video is not already requested and it is not available, re-request the video
			// from fyber
			if (!m_VideoAvailable && !m_RequestingVideo) 
			{
				// request video
				RequestVideoAds();
			}
		}
	}

	/// <summary>
	/// Keeps the audio paused right after an interstitial started, and restores it afterwards.
	/// </summary>
	void LateUpdate()
	{
		// For 5 s after an interstitial starts, audio is re-paused every frame. Up to 45 s, paused
		// music is resumed with a 0.5 s fade. After that nothing here touches audio.
		if ((DateTime.Now - m_LastStartedInter).TotalSeconds < 5) 
		{
			MonoSingleton<AudioManager>.Instance.PauseAll(0f);
			MonoSingleton<AudioManager>.Instance.PauseMusic(0f);
		}
		else if ((DateTime.Now - m_LastStartedInter).TotalSeconds < 45 && MonoSingleton<AudioManager>.Instance.IsMusicPaused) 
		{
			MonoSingleton<AudioManager>.Instance.UnPauseAll(0.5f);
			MonoSingleton<AudioManager>.Instance.UnPauseMusic(0.5f);
		}
	}
	#endregion
	
	#region Methods
	
	#region Request
	/// <summary>
	/// Requests the video ads.
	/// </summary>
	private void RequestVideoAds()
	{
		if (m_VideoAvailable || m_RequestingVideo)
		{
		return;
		}
		m_RequestingVideo = true;
		m_VideoAvailable = false;
		m_LastStartedRequestingVid = DateTime.Now;
		RewardedVideoRequester.Create().NotifyUserOnCompletion(false).Request();
	}

	/// <summary>
	/// Displays the video ads.
	/// </summary>
	public void DisplayVideoAds()
	{
		// In the editor the reward is granted without an ad.
		if(Application.isEditor)
		{
			m_VideoEndedEvent.Invoke(true);
			return;
		}

		if (m_VideoAvailable)
		{
			if (MonoSingleton<ServerManager>.Instance.InternetAvailable)
			{
				// The video starts only after the next ping, through a handler that unsubscribes
				// itself.
				MonoSingleton<ServerManager>.Instance.OnPingDone += ServerManager_OnPingDoneShowVideo;
				//Log user has tried to view a video
				LogUser();
			}
			else
			{
				// pop up against no internet
				MonoSingleton<MainManager>.Instance.HideAllLoading();
				MonoSingleton<PopupManagerMobs>.Instance.ShowYesNoPopup(
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
					null,
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_RETRY"),
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CANCEL"),
					()=>
					{
						MonoSingleton<MainManager>.Instance.ShowLoading();
						// Retry waits up to WAIT_FOR_PING_TIMEOUT for internet and a video, then
						// tries again either way. Cancel reports no reward.
						base.StartCoroutine( WaitForInternetOrTimeoutAndDoAction(() => DisplayVideoAds()));
					},
					() =>
					{
						m_VideoEndedEvent.Invoke(false);
					});
			}
		}
		else
		{
			// pop up against no internet
			MonoSingleton<MainManager>.Instance.HideAllLoading();
			// With no fetched video, the same internet popup is shown.
			MonoSingleton<PopupManagerMobs>.Instance.ShowYesNoPopup(
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
				null,
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_RETRY"),
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CANCEL"),
				()=>
				{
					MonoSingleton<MainManager>.Instance.ShowLoading();
					base.StartCoroutine( WaitForInternetOrTimeoutAndDoAction(() => DisplayVideoAds())); 
				},
				() =>
				{
					m_VideoEndedEvent.Invoke(false);
				});
		}
	}

	/// <summary>
	/// Servers the manager_ on ping done show video.
	/// </summary>
	void ServerManager_OnPingDoneShowVideo()
	{
		MonoSingleton<ServerManager>.Instance.OnPingDone -= ServerManager_OnPingDoneShowVideo;

		// Rechecked, since the connection or the ad may have gone during the ping.
		if (m_VideoAvailable && MonoSingleton<ServerManager>.Instance.InternetAvailable && m_CurrentVideoAd != null)
		{
			m_VideoIsPlaying = true;
			
			MonoSingleton<AudioManager>.Instance.PauseAll(0.5f);
			MonoSingleton<AudioManager>.Instance.PauseMusic(0.5f);
			
			m_TimePausedWhileWatching = TimeSpan.Zero;
			m_TimeWhenVideoStarted = DateTime.Now;
			
			// start the video for real, DO NOT CHANGE THE ORDER OF THESE INSTRUCTIONS, LEAVE THEM EXACTLY AS 
			// THEY ARE MENTIONNED, THE REST OF THE MANAGER RELIES ON THESE INSTRUCTIONS (NIGHTMARISH)

			m_CurrentVideoAd.Start();
			// Dropping the object keeps it from starting twice. m_VideoAvailable stays true until
			// the result, so Update doesn't fetch another video meanwhile.
			m_CurrentVideoAd = null;
		}
		else
		{
			m_VideoIsPlaying = false;
			
			m_CurrentVideoAd = null;

			// pop up against no internet
			MonoSingleton<MainManager>.Instance.HideAllLoading();
			MonoSingleton<PopupManagerMobs>.Instance.ShowYesNoPopup(
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
				null,
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_RETRY"),
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CANCEL"),
				()=>
				{
					MonoSingleton<MainManager>.Instance.ShowLoading();
					base.StartCoroutine( WaitForInternetOrTimeoutAndDoAction(() => DisplayVideoAds()));
				},
				() =>
				{
					m_VideoEndedEvent.Invoke(false);
				});
		}
	}

	/// <summary>
	/// Waits for internet or timeout and do action.
	/// </summary>
	/// <param name="a_Action">The action to do.</param>
	/// <returns>The coroutine.</returns>
	private IEnumerator WaitForInternetOrTimeoutAndDoAction(Action a_Action)
	{
		float timer = 0;
		// The action runs on timeout too, at most WAIT_FOR_PING_TIMEOUT seconds of frame time
		// later.
		while (!MonoSingleton<ServerManager>.Instance.InternetAvailable || !m_VideoAvailable)
		{
			if(timer >= WAIT_FOR_PING_TIMEOUT)
			{
				break;
			}
			yield return null;
			timer += Time.deltaTime;
		}

		a_Action();
	}

	#region INTERSTITIAL
	/// <summary>
	/// Requests the interstitial ads.
	/// </summary>
	private void RequestInterstitialAds()
	{
		if (m_InterstitialAvailable || m_RequestingInterstitial)
		{
			return;
		}

		m_RequestingInterstitial = true;
		m_LastStartedRequestingInter = DateTime.Now;
		InterstitialRequester.Create().Request();
	}

	/// <summary>
	/// Displays the interstitial ads.
	/// </summary>
	public void DisplayInterstitialAds()
	{
		if (m_InterstitialAvailable && m_CurrentIntersitialAd != null)
		{
			MonoSingleton<AudioManager>.Instance.PauseAll(0.5f);
			MonoSingleton<AudioManager>.Instance.PauseMusic(0.5f);
			
			m_TimePausedWhileWatching = TimeSpan.Zero;
			m_TimeWhenVideoStarted = DateTime.Now;
			// Drives the 360 s spacing in IsUserEligibleForInterstitials and the audio window in
			// LateUpdate.
			m_LastStartedInter = DateTime.Now;
			// register to the close event
			m_InterstitialClosedEvent += new Action(OnPubClosed);

			// start the video for real, DO NOT CHANGE THE ORDER OF THESE INSTRUCTIONS, LEAVE THEM EXACTLY AS 
			// THEY ARE MENTIONNED, THE REST OF THE MANAGER RELIES ON THESE INSTRUCTIONS (NIGHTMARISH)

			m_CurrentIntersitialAd.Start();
			m_CurrentIntersitialAd = null;
			// Set by OnPubClosed or by the fallback below, so the 10 s fallback acts only if no
			// close came.
			m_CameBackFromFyber = false;

			base.StartCoroutine(ExecuteAfterTime(10, () => 
			{
				// simulate
				if(!m_CameBackFromFyber)
				{
					MonoSingleton<MainManager>.Instance.HideAllLoading();
					MonoSingleton<GameManager>.Instance.UnPauseAll();
										
					m_InterstitialClosedEvent.Invoke();

					m_CameBackFromFyber = true;
				}
			}));
		}
		else
		{
			// Without an interstitial the closed event fires at once, so callers carry on.
			m_InterstitialClosedEvent.Invoke();
		}
	}

	/// <summary>
	/// Called when the interstitial ad is closed.
	/// </summary>
	private void OnPubClosed()
	{
		// Set first so the 10 s fallback in DisplayInterstitialAds skips its work.
		m_CameBackFromFyber = true;
		m_InterstitialClosedEvent -= new Action(OnPubClosed);

		MonoSingleton<AudioManager>.Instance.UnPauseAll(0.5f);
		MonoSingleton<AudioManager>.Instance.UnPauseMusic(0.5f);

		MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_AFTER_ADD_TITLE"), MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_AFTER_ADD_MESSAGE"), MonoSingleton<LocManager>.Instance.GetString("POPUP", "POPUP_OK"), () => 
        {
        	MonoSingleton<MainManager>.Instance.HideAllLoading();
			MonoSingleton<GameManager>.Instance.UnPauseAll();
        }, null);
	}
	#endregion
	#endregion
	
	#region Ads Callback
	
	#region Main Ad callback
	/// <summary>
	/// Fired when an ad is available to be shown. When StartRequest(ad) is used, also provides a pointer to the ad that's now available.
	/// </summary>
	/// <param name="aAd">A pointer to the Ad object that is now available for viewing until AdNotAvailable() is called.</param>
	void OnAdAvailable(Ad aAd)
	{
		if (aAd.AdFormat == AdFormat.REWARDED_VIDEO)
		{	
			// Formats other than rewarded video and interstitial are ignored.
			OnRequestVideoAdsLoaded(true, aAd);
		}
		else if (aAd.AdFormat == AdFormat.INTERSTITIAL)
		{
			OnInterstitialResponseReceived(true, aAd);
		}
	}
	
	/// <summary>
	/// Fired when an Ad becomes unavailable. This situation can be caused by one of the following events:
	/// An Ad has been consumed, because the user was rewarded or closed the Ad.
	/// StartRequest(Interstitial) was called, but there is no available interstitial Ad.
	/// StartRequest(Ads format) was called, but there is currently no available Ad of that format.
	/// A previously available Ad is no longer actionable (that is, it has expired).
	/// </summary>
	/// <param name="aAdFormat">The format of the unavailable Ad</param>
	void OnAdNotAvailable(AdFormat aAdFormat)
	{
		if (aAdFormat == AdFormat.REWARDED_VIDEO)
		{	
			OnRequestVideoAdsLoaded(false, null);
		}
		else if (aAdFormat == AdFormat.INTERSTITIAL)
		{
			OnInterstitialResponseReceived(false, null);
		}
	}
	
	/// <summary>
	/// Fired when a transaction error occurs, typically because of some user/connectivity error. In this case, another request must be made.
	/// </summary>
	/// <param name="aRequestError">A structure containing information about the error that occured</param>
	void OnAdRequestFail(RequestError aRequestError)
	{
		// The error names no format, so both requests are cleared and Update reissues them.
		m_RequestingVideo = false;
		m_RequestingInterstitial = false;
	}
	
	/// <summary>
	/// Called when an ad's result are available, after it has finished rendering on the device. The status MUST be used to determine whether the user has watched the ad, regardless of the finish method, in order to receive any reward.
	/// </summary>
	/// <param name="aAdResult">A structure containing information about the status of the transaction and/or any pre-/post roll callback</param>
	void OnAdFinished(AdResult aAdResult)
	{
		if (aAdResult.AdFormat == AdFormat.INTERSTITIAL)
		{
			OnInterstitialPlayed(aAdResult);
		}
		else if (aAdResult.AdFormat == AdFormat.REWARDED_VIDEO)
		{
			// Counts as finished only with OK status and a message containing CLOSE_FINISHED in
			// any case. OnVideoAdsResultReceived may still grant the reward by elapsed time.
			OnVideoAdsResultReceived(aAdResult.Status == AdStatus.OK && aAdResult.Message.ToUpper().Contains("CLOSE_FINISHED") );
		}
	}
	#endregion
	
	/// <summary>
	/// Called when the request of the video ad creative succeeded or failed.
	/// </summary>
	/// <param name="aIsOffersAvailable">If set to <c>true</c> a available; otherwise, <c>false</c>.</param>
	/// <param name="aAd">The Ad object that is now available for viewing until AdNotAvailable() is called.</param>
	private void OnRequestVideoAdsLoaded(bool aIsOffersAvailable, Ad aAd)
	{
		m_RequestingVideo = false;
		if (aIsOffersAvailable)
		{
			m_VideoAvailable = true;
			m_CurrentVideoAd = aAd;
		}
		else
		{
			m_VideoAvailable = false;
			m_CurrentVideoAd = null;

			// Raised with false on no fill, even when no video was being shown.
			m_VideoEndedEvent.Invoke(false);
		}
	}
	
	/// <summary>
	/// Called when the video ad has finished.
	/// </summary>
	/// <param name="aOk">If set to <c>true</c> a ok.</param>
	private void OnVideoAdsResultReceived(bool aOk)
	{
		// let's stop the broken ad detection of course!
		base.StopCoroutine("DetectBrokenVideo");
		
		// Wall-clock time since the start, app pauses included. Over SECONDS_TO_CONSIDER_ADD_SEEN
		// (14 s), the reward is granted even without a finished status.
		TimeSpan t_VideoWatchedTimeSpan = DateTime.Now - m_TimeWhenVideoStarted;

		m_VideoEndedEvent.Invoke(aOk || t_VideoWatchedTimeSpan.TotalSeconds > SECONDS_TO_CONSIDER_ADD_SEEN);

		m_VideoIsPlaying = false;
		// Clearing the flag lets Update fetch the next video.
		m_VideoAvailable = false;

		MonoSingleton<AudioManager>.Instance.UnPauseAll(0.5f);
		MonoSingleton<AudioManager>.Instance.UnPauseMusic(0.5f);
	}
	
	/// <summary>
	/// 	Called when the offers wall has finished loading or closed.
	/// </summary>
	/// <param name="aIsAdsAvailable">If set to <c>true</c>, then at least one offer is currently available for the user. If set to <c>false</c>, then the offer wall is empty and the user can't view any offers. In this case, you can notify the user that he/she must try later.</param>
	private void OnInterstitialResponseReceived(bool aIsAdsAvailable, Ad aAd)
	{
		m_RequestingInterstitial = false;

		if (aIsAdsAvailable)
		{
			m_InterstitialAvailable = true;
			m_CurrentIntersitialAd = aAd;
		}
	}
	#endregion
	
	#region Brockening Video
	
	/// <summary>
	/// Detects the broken video if the user watches too few seconds.
	/// </summary>
	private IEnumerator DetectBrokenVideo()
	{
		// Restarted on each resume while a video plays. If the video is still playing 3 s later,
		// it is ended and judged by elapsed time alone. It is started and stopped by name, as
		// StopCoroutine(string) requires.
		float t_Timer = 0f;
		
		while (m_VideoIsPlaying)
		{
			t_Timer += Time.deltaTime;
			
			if (t_Timer >=  m_DetectBrokenVideoTimer)
			{
				OnVideoAdsResultReceived(false);
				
				break;
			}
			yield return null;
		}
	}

	#endregion

	#region Utilities
	/// <summary>
	/// Executes the after time has passed.
	/// </summary>
	/// <returns>The after time.</returns>
	/// <param name="aSec">Seconds to wait.</param>
	/// <param name="aCallback">The action to undergo.</param>
	private IEnumerator ExecuteAfterTime(float aSec, Action aCallback)
	{
		// WaitForSeconds uses scaled time, so a zero timeScale holds these callbacks, the
		// interstitial fallback included.
		yield return new WaitForSeconds(aSec);
		
		if (aCallback != null)
			aCallback();
	}
	#endregion

	#region Fyber methods callbacks

	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name="aPaused">If set to <c>true</c> a paused.</param>
	private void OnApplicationPause(bool aPaused)
	{
	    // Spend and session data go to the SDK 1 s after every pause and resume.
	    base.StartCoroutine(ExecuteAfterTime (1, SetUser));

		if (!aPaused)
		{
			m_TimePausedWhileWatching += DateTime.Now - m_TimeWhenPausedVideo;
			
			// Coming back while an interstitial request is pending or a video plays drops the
			// interstitial state and raises the closed event.
			if (m_RequestingInterstitial || m_VideoIsPlaying)
			{
				m_InterstitialAvailable = false;
				m_RequestingInterstitial = false;
				m_InterstitialClosedEvent.Invoke();
			}

			if (m_VideoIsPlaying)
			{
				base.StopCoroutine("DetectBrokenVideo");
				base.StartCoroutine("DetectBrokenVideo");
			}
		}
		else
		{
			m_TimeWhenPausedVideo = DateTime.Now;
		}
	}

	/// <summary>
	/// Called when the interstitial ad is played.
	/// </summary>
	/// <param name="aAdResult">A structure containing information about the status of the transaction and/or any pre-/post roll callback.</param>
	private void OnInterstitialPlayed(AdResult aAdResult)
	{
		m_InterstitialAvailable = false;
		m_RequestingInterstitial = false;

		m_InterstitialClosedEvent.Invoke();

		// Only OK results count as seen; the closed event fires either way.
		if (aAdResult.Status == AdStatus.OK) 
		{
			MonoSingleton<AnalyticsManager>.Instance.InterstialAdsSeen++;
		}
	}

	/// <summary>
	/// Resets the requesting vid because we took too long or something went wrong in the process.
	/// resut initiate a retry for all ads available
	/// </summary>
	void ResetRequestingVid ()
	{
		// Both flags are cleared so the guard in RequestVideoAds passes and a new request goes
		// out.
		m_VideoAvailable = false;
		m_RequestingVideo = false;
		RequestVideoAds ();
	}
	
	/// <summary>
	/// Resets the requesting inter because we took too long or something went wrong in the process.
	/// resut initiate a retry for all ads available
	/// </summary>
	void ResetRequestingInter ()
	{
		m_InterstitialAvailable = false;
		m_RequestingInterstitial = false;
		RequestInterstitialAds ();
	}

	/// <summary>
	/// Called when the user has tried to view a video.
	/// </summary>
	private void LogUser()
	{
	}

	private void SetUser()
	{
		// AnalyticsManager mush be set!
		if (AnalyticsManager.Instance != null && AnalyticsManager.IsInstantiated)
		{
			// Any persona but NonSpender counts as a payer. Location is sent as 0,0 unless the
			// user enabled it.
			User.SetIap(AnalyticsManager.Instance.SpenderPersona != "NonSpender");
			User.SetIapAmount(AnalyticsManager.Instance.AmountSpent);
			User.SetNumberOfSessions(AnalyticsManager.Instance.SessionPlayed);

			Location t_Loc = new Location();
			t_Loc.Lat = 0;
			t_Loc.Long = 0;

			if(Input.location.isEnabledByUser)
			{
				t_Loc.Lat = Input.location.lastData.latitude;
				t_Loc.Long = Input.location.lastData.longitude;
			}
			User.SetLocation(t_Loc);
		}
	}
	#endregion
	#endregion
}
