/*
 * Tracks juice earned while the app is paused or closed, persists it through SaveManager, and
 * offers it to the player in a popup that can double it through a video ad. Loading restores the
 * saved state and runs ProcessLoadedData, which turns the time since the last save into juice,
 * capped in length and priced from the mob curve at the saved face level. A device clock set back
 * more than two hours counts as cheating. ProcessIdleGame stores a completion callback, and the
 * collection paths end in TryToWarnCheater, which shows any pending cheat warning before running
 * that callback. Each save stamps the current time, so any save restarts the idle clock.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;

using DG.Tweening;

using FrimaEngine;

[FrimaManager]
public class IdleGameManager : MonoSingleton<IdleGameManager>, ISavable
{
    #region Save
    /// <summary>
    /// Returned by GetSaveVersion; OnLoadFromFile reads a single layout whatever version it is
    /// given.
    /// </summary>
    const int SAVE_VERSION = 0;

    /// <summary>
    /// Juice earned while idle but not granted yet: ProcessLoadedData adds to it, and the
    /// collection paths grant it and then set it to zero.
    /// </summary>
    MobUnit m_PendingJuice = 0;
    /// <summary>
    /// Idle time behind m_PendingJuice, reported in whole hours when the juice is collected.
    /// </summary>
    TimeSpan m_PendingTime;
    /// <summary>
    /// Overwritten with UtcNow on every save, so it marks the last save rather than only the last
    /// pause.
    /// </summary>
    DateTime m_LastAppPauseTime;
    /// <summary>
    /// Sampled from LevelManager at save time so that idle juice is priced at the level the player
    /// had then.
    /// </summary>
    int m_LastFaceLevel;
    /// <summary>
    /// Incremented per detected backward clock jump; m_DisplayedCheatWarning counts warnings
    /// already shown, and TryToWarnCheater closes the gap one warning per call.
    /// </summary>
    int m_CheatCount = 0;
    int m_DisplayedCheatWarning = 0;
    public int CheatCount { get { return m_CheatCount; } }

    [FrimaTools.Template.Tweak("MOB")]
    [UnityEngine.Serialization.FormerlySerializedAs("ManualMobKillPerMinute")]
    public float m_MobKillPerMinute = 100f;

    [FrimaTools.Template.Tweak("Special Rules")]
    public float m_JuiceMultiplier = 1f;

    [FrimaTools.Template.Tweak("Special Rules")]
    public float m_MaxDurationInHours = 24f * 7f;

    [FrimaTools.Template.Tweak("Special Rules")]
    public int m_SecondsToWait = 3;

    /// <summary>
    /// Reaching this count marks the player as a cheater, after which ProcessLoadedData clears
    /// pending juice instead of adding to it.
    /// </summary>
    public int m_MaxCheatCount = 3;

    #region FrimaManager events (Init/Dispose/Update)
    protected override void Init()
    {
        // Registration comes before Load, which is handed this same object; a failed load falls
        // back to Reset.
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.IdleGameManager.ToString(), this);

        if (SaveManager.Instance.Load(this) == false)
        {
            SaveManager.Instance.Reset(this);
        }
    }

    public bool IsPlayerACheater() {
        // True as soon as the count reaches the maximum; ChangeCheaterState(true) sets it there
        // directly.
        return m_CheatCount >= m_MaxCheatCount;
    }

    protected void OnDestroy()
    {
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }

        base.OnDestroy();
    }
    #endregion
 
    #region Cloud Synchronization
    public void OnSaveToCloud(string a_GuidSave)
    {

    }

    public string OnLoadToCloud()
    {
        string output = String.Empty;

        return output;
    }
    #endregion
    #endregion
    #region Save / load
    public void ChangeCheaterState(bool aIsCheater)
    {
        // Built before the counters change, so "Cheat_Count_Was" carries the old value and
        // "Cheat_Count_Is" the new one.
        var milestoneParms = new System.Collections.Generic.Dictionary<string, object>() {
            { AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona },
            { AnalyticsManager.Instance.SpenderPersonaID, AnalyticsManager.Instance.SpenderPersona },
            { AnalyticsManager.Instance.CheaterCountID, AnalyticsManager.Instance.CheaterCount },
            { AnalyticsManager.Instance.HoursGainedCheatingID, AnalyticsManager.Instance.HoursGainedCheating },
            { "Cheat_Count_Was", m_CheatCount },
        };

        if (aIsCheater)
        {
            // Only the count is raised; m_DisplayedCheatWarning is kept, so the next
            // TryToWarnCheater can show the final warning.
            IdleGameManager.Instance.m_CheatCount = IdleGameManager.Instance.m_MaxCheatCount;
        }
        else
        {
            IdleGameManager.Instance.m_CheatCount = 0;
            IdleGameManager.Instance.m_DisplayedCheatWarning = 0;
        }
        milestoneParms.Add("Cheat_Count_Is", m_CheatCount);
        ReportingUtil.SendEvent("Cheater_State_Changed", milestoneParms, true);

        // Saving also stamps m_LastAppPauseTime with the current time.
        SaveManager.Instance.Save(this);


    }
    /// <summary>
    /// Writes the unit, value, timestamp, face level, both cheat counters and pending ticks;
    /// OnLoadFromFile must read the same types in the same order.
    /// </summary>
    public void OnSaveToFile(System.IO.BinaryWriter a_BinWriter)
    {
        a_BinWriter.Write(m_PendingJuice.Unit);
        a_BinWriter.Write(m_PendingJuice.Value);
        // Stamping here means every save, not just a pause, sets the start of the next idle span.
        m_LastAppPauseTime = DateTime.UtcNow;
        a_BinWriter.Write(m_LastAppPauseTime.ToBinary());
        m_LastFaceLevel = LevelManager.Instance.FaceLevel;
        a_BinWriter.Write(m_LastFaceLevel);
        a_BinWriter.Write(m_CheatCount);
        a_BinWriter.Write(m_DisplayedCheatWarning);
        a_BinWriter.Write(m_PendingTime.Ticks);
    }

    public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version)
    {
        int unit = a_BinReader.ReadInt32();
        double value = a_BinReader.ReadDouble();
        // MobUnit is rebuilt with value first and unit second, the reverse of the write order.
        m_PendingJuice = new MobUnit(value, unit);
        m_LastAppPauseTime = DateTime.FromBinary(a_BinReader.ReadInt64());
        m_LastFaceLevel = a_BinReader.ReadInt32();
        m_CheatCount = a_BinReader.ReadInt32();
        m_DisplayedCheatWarning = a_BinReader.ReadInt32();
        m_PendingTime = new TimeSpan(a_BinReader.ReadInt64());

        StopCoroutine(ProcessLoadedData());
        // ProcessLoadedData has no yield return, so StartCoroutine runs it to the end before
        // returning and pending juice is already updated when OnLoadFromFile returns.
        StartCoroutine(ProcessLoadedData());
    }

    IEnumerator ProcessLoadedData()
    {
        // A cheater gets nothing: pending juice and time are cleared and no idle time is counted.
        if (m_CheatCount >= m_MaxCheatCount)
        {
            m_PendingJuice = 0;
            m_PendingTime = TimeSpan.Zero;
            yield break;
        }

        // Negative when the device clock is earlier than the saved timestamp.
        TimeSpan timeDiff = DateTime.UtcNow - m_LastAppPauseTime;

        float elapsedSecond = (float)timeDiff.TotalSeconds;

        // With no cumulative juice yet, the method returns before cheat detection as well as
        // before payout.
        if(CurrencyManager.Instance.JuiceCumulative == 0)
        {
            yield break;
        }

        // Detect cheating
        if (timeDiff.TotalHours < -2f)
        {
            m_CheatCount++;
            DetectedCheating(timeDiff);
        }

        // Example: 200 hours away with the 168-hour default gives 3600 × 168 = 604800 seconds.
        if (timeDiff.TotalHours > (double)m_MaxDurationInHours) {
            elapsedSecond = 3600 * m_MaxDurationInHours;
        }
        
        // A small backward jump pays nothing; with the default wait of 3, zero seconds then
        // returns below.
        if (elapsedSecond < 0) { elapsedSecond = 0; }


        // Example: a 2-second gap returns here, and since the next save restamps the time, those
        // seconds are dropped.
        if (elapsedSecond < m_SecondsToWait)
        {
            yield break;
        }

        MobUnit lastMobJuiceValue = FormulaManager.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, m_LastFaceLevel);
        MobUnit idleJuice = getIdleJuice(lastMobJuiceValue, m_MobKillPerMinute, elapsedSecond, m_JuiceMultiplier);
        // Added rather than assigned, so loads without a collection in between keep accumulating.
        m_PendingJuice += idleJuice;
        m_PendingTime = m_PendingTime.Add(TimeSpan.FromSeconds(elapsedSecond));
    }

    public MobUnit getIdleJuice(MobUnit aCurrentMobValue, float aMobsPerMinute, float aElapsedSeconds, float aJuiceMultiplier)
    {
        // Example: 100 mobs per minute over 3600 s with multiplier 1 gives 100/60 × 3600 = 6000,
        // so the result is 6000 × the per-mob value.
        return aCurrentMobValue * ((aMobsPerMinute/60) * aElapsedSeconds * aJuiceMultiplier);
    }

    #region Reset
    /// <summary>
    /// Delegates to OnResetData, which leaves the timestamp and face level as they were.
    /// </summary>
    public void PrestigeReset()
    {
        OnResetData();
    }

    public void OnResetData()
    {
        m_PendingJuice = 0;
        m_PendingTime = TimeSpan.Zero;
        m_CheatCount = 0;
        m_DisplayedCheatWarning = 0;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            m_LastFaceLevel = 1;
            m_LastAppPauseTime = DateTime.UtcNow;
            m_PendingJuice = 0;
            m_PendingTime = TimeSpan.Zero;
        }
    }
    
    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    #endregion
    #endregion

    public bool IsJuicePending()
    {
        // Gate for showing the idle popup in ProcessIdleGame.
        return m_PendingJuice > 0;
    }

    /// <summary>
    /// Single slot: a second ProcessIdleGame before completion replaces the earlier callback; it is
    /// cleared after it runs.
    /// </summary>
    Action m_ProcessDoneCallback;

    /// <summary>
    /// Id from ShowLoading, passed back to HideLoading once the ad ends.
    /// </summary>
    int m_BlockerId;
    /// <summary>
    /// Set while an ad is playing, so the 45-second timer does nothing if the ad has already ended.
    /// </summary>
    bool m_ShowingVideoAd = false;

    public void ProcessIdleGame(Action aOnProcessDoneCallback)
    {
        m_ProcessDoneCallback = aOnProcessDoneCallback;

        // && binds tighter than ||: the popup shows when online with a video ready, or when
        // offline; online with no video skips the popup and leaves the juice pending.
        if (IsJuicePending() && GameManager.IsInstantiated && GameManager.Instance.GetMobGameState() == GameManager.GameState.INGAME
            && (FyberManager.Instance.VideoAvailable && ServerManager.Instance.InternetAvailable || ServerManager.Instance.InternetAvailable == false))
        {
            string popupDesc = LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_DESCRIPTION") + " \n" + LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_YOU_EARNED");
            PopupManagerMobs.Instance.ShowIdleJuicePopup(LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_TITLE"), 
                popupDesc,
                m_PendingJuice.ToString(), 
                LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_DOUBLE_IT_BUTTON"),
                LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_TAKE_IT_BUTTON"), 
                OnWantToDouble, 
                OnPopupConfirm); 
        }
        else if (m_ProcessDoneCallback != null)
        {
            // With nothing to show, the callback runs at once and is cleared.
            m_ProcessDoneCallback();
            m_ProcessDoneCallback = null;
        }
    }

    void OnCheatPopupConfirm()
    {
        if (m_ProcessDoneCallback != null)
        {
            m_ProcessDoneCallback();
            m_ProcessDoneCallback = null;
        }
    }

    #region Ads AB Testing Callback
    static Action bdg;
    /// <summary>
    /// Offline shows a notice and then grants the single reward; online with no video grants the
    /// doubled reward anyway; otherwise the ad flow starts.
    /// </summary>
    void OnWantToDouble()
    {
        if (ServerManager.Instance.InternetAvailable == false)
        {
            PopupManagerMobs.Instance.ShowGenericOkPopup(
                LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_INTERNET_REQUIRED_TITLE"), 
                LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_INTERNET_REQUIRED_DESC"),
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), 
                OnInternetRequirementPopupClosed, null);
        }
        else if (FyberManager.Instance.VideoAvailable == false)
        {
            PopupManagerMobs.Instance.ShowGenericOkPopup(
                LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_INTERNET_REQUIRED_TITLE"),
                LocManager.Instance.GetString(LocData.SECTION_IDLE_GAME, "IDLE_GAME_DOUBLE_NO_AD_AVAILABLE_DESC"),
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), 
                () => { GiveIdleJuiceAndSave(TryToWarnCheater, true); }, 
                null
            );
        }
        else {
            OnAdsPopupConfirm(true);
        }
       
    }

    void OnInternetRequirementPopupClosed()
    {
        GiveIdleJuiceAndSave(TryToWarnCheater);
    }

    void OnAdsPopupConfirm(bool aConfirm) {
        

        if (aConfirm) {
            ShowLoadingPopup();
        }
        else {
            // Declining grants the normal reward.
            OnPopupConfirm();
        }
    }

    void ShowLoadingPopup() {
        // The same reason string is used by each unpause call in OnVideoAdsEvent.
        GameManager.Instance.Paused(true, "IdleGameManager-VideoAds");

        m_BlockerId = MainManager.Instance.ShowLoading();

        ShowVideoAd();

    }

    void ShowVideoAd()
    {
        m_ShowingVideoAd = true;

        // Subscribed before the ad is displayed and removed in OnVideoAdsEvent, so each ad gets
        // one handler.
        FyberManager.Instance.m_VideoEndedEvent += OnVideoAdsEvent;

        FyberManager.Instance.DisplayVideoAds();

        // If no result arrives within 45 seconds, the ad counts as failed and pays the single
        // reward.
        StartCoroutine(ExecuteAfterTime(45f, () => { if (m_ShowingVideoAd) { OnVideoAdsEvent(false); } }));
    }

    IEnumerator ExecuteAfterTime(float aSec, Action aCallback)
    {
        yield return new WaitForSeconds(aSec);

        if (aCallback != null)
            aCallback();
    }

    /// <summary>
    /// Callback for the end of the video ad.
    /// </summary>
    /// <param name="aSuccess">(bool) True if user watched the video. False if the video was triggered or the user closed the video.</param>
    void OnVideoAdsEvent(bool aSuccess)
    {
        m_ShowingVideoAd = false;
        FyberManager.Instance.m_VideoEndedEvent -= OnVideoAdsEvent;

        MainManager.Instance.HideLoading(m_BlockerId);

        GameManager.Instance.Paused(false, "IdleGameManager-VideoAds");

        var bonus = new JuiceFairyBonus();

        // Example: 500 pending becomes 1000 after a watched ad and stays 500 otherwise.
        bonus.m_HardCodedReward = m_PendingJuice * (aSuccess ? 2 : 1);

        PopupManagerMobs.Instance.ShowFairyRewardPowerupPopup(
            () =>
            {
                MainManager.Instance.HideAllLoading();

                // The reward is granted through the bonus here, not through
                // CurrencyManager.AddJuice.
                bonus.ActivateBonus(true);

                AnalyticsManager.Instance.SessionPlayed++;
                // Records m_PendingJuice, which is not doubled, even when the bonus carries
                // double.
                AnalyticsManager.Instance.AddIdleJuiceCollected(m_PendingJuice);


                SaveManager.Instance.Save(this);
                SaveManager.Instance.Save(ApplicationConfig.ManagerId.CurrencyManager.ToString());

                var milestoneParms = new System.Collections.Generic.Dictionary<string, object>() { { "Hours", Mathf.RoundToInt((float)m_PendingTime.TotalHours) } };
                ReportingUtil.SendEvent(AnalyticsManager.Instance.SpenderPersona + "_" + AnalyticsManager.Instance.PlayerPersona + "_Idle_Juice_Collected", milestoneParms, true);

                m_PendingJuice = 0;
                m_PendingTime = TimeSpan.Zero;

                GameManager.Instance.Paused(false, "IdleGameManager-VideoAds");
                TryToWarnCheater();
            },
            bonus
            , () =>
            {
                // Closing this way only hides loading and unpauses: pending juice stays and the
                // done callback is not run.
                MainManager.Instance.HideAllLoading();

                GameManager.Instance.Paused(false, "IdleGameManager-VideoAds");
            }
        );
    }
    #endregion

    void OnPopupConfirm()
    {
        GiveIdleJuiceAndSave(TryToWarnCheater);
    }

    /// <summary>
    /// Shows at most one warning per call and saves before the popup; OK runs the done callback.
    /// Example: count 2, shown 1, max 3 gives the ordinary warning; count 3 gives the final one.
    /// </summary>
    public void TryToWarnCheater()
    {
        if (m_DisplayedCheatWarning < m_CheatCount)
        {
            ++m_DisplayedCheatWarning;
            SaveManager.Instance.Save(this);

            if (m_CheatCount < m_MaxCheatCount)
            {
                PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CHEATER_WARNING_TITLE"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CHEATER_WARNING_DESC"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), ExecuteProcessDoneCallback, null);
            }
            else
            {
                PopupManagerMobs.Instance.ShowGenericOkPopup(LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CHEATER_FINAL_WARNING_TITLE"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CHEATER_FINAL_WARNING_DESC"), LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), ExecuteProcessDoneCallback, null);
            }
        }
        else
        {
            ExecuteProcessDoneCallback();
        }
    }

    void DetectedCheating(TimeSpan aTimeDiff)
    {
        // Built before HoursGainedCheating grows, so "Hours_Gained" is the earlier total.
        var milestoneParms = new System.Collections.Generic.Dictionary<string, object>() {
            { AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona },
            { AnalyticsManager.Instance.SpenderPersonaID, AnalyticsManager.Instance.SpenderPersona },
            { AnalyticsManager.Instance.CheaterCountID, AnalyticsManager.Instance.CheaterCount },
            { "Hours_Gained_Now", Math.Abs(aTimeDiff.TotalHours) },
            { "Hours_Gained", AnalyticsManager.Instance.HoursGainedCheating },
        };
        // Example: a −5 h difference adds 5 hours.
        AnalyticsManager.Instance.HoursGainedCheating += Math.Abs(aTimeDiff.TotalHours);
        ReportingUtil.SendEvent("Cheat_Detected", milestoneParms, true);
    }

    void ExecuteProcessDoneCallback()
    {
        if (m_ProcessDoneCallback != null)
        {
            m_ProcessDoneCallback();
            m_ProcessDoneCallback = null;
        }
    }

    void GiveIdleJuiceAndSave(Action aCallback, bool aDoubleReward = false)
    {
        if (aDoubleReward) {
            // Doubled in place, so the analytics, event and granted amount below all use the
            // doubled value.
            m_PendingJuice *= 2;
        }

        AnalyticsManager.Instance.SessionPlayed++;
        AnalyticsManager.Instance.AddIdleJuiceCollected(m_PendingJuice);

        SaveManager.Instance.Save(this);
        SaveManager.Instance.Save(ApplicationConfig.ManagerId.CurrencyManager.ToString());

        var milestoneParms = new System.Collections.Generic.Dictionary<string, object>() { { "Hours", Mathf.RoundToInt((float)m_PendingTime.TotalHours) } };
        ReportingUtil.SendEvent(AnalyticsManager.Instance.SpenderPersona + "_" + AnalyticsManager.Instance.PlayerPersona + "_Idle_Juice_Collected", milestoneParms, true);

        // TryToWarnCheater is passed as the callback for the currency effect, chaining to the done
        // callback.
        JuiceGain gain = CurrencyManager.Instance.AddJuice(m_PendingJuice, CurrencyManager.JuiceSource.IDLE);
       
        GameFeedbackManager.Instance.ShowCurrencyFx(gain, aCallback, false);

        m_PendingJuice = 0;
        m_PendingTime = TimeSpan.Zero;
    }

    void OnApplicationPause(bool aPause)
    {
        if (aPause)
        {
            // Saving here stamps the pause time that the idle span on resume is measured from.
            SaveManager.Instance.Save(this);
        }
        else
        {
            // Reloading recomputes pending juice from the saved timestamp.
            bool load = SaveManager.Instance.Load(this);

            if (load && m_PendingJuice > 0)
            {
                // An open idle popup gets its amount refreshed; if the object has no
                // IdleJuicePopup component, ProcessIdleGame re-runs once all popups close.
                var popup = PopupManagerMobs.Instance.GetPopup<IdleJuicePopup>();
                if (popup != null)
                {
                    var idlePopup = popup.GetComponent<IdleJuicePopup>();
                    if (idlePopup != null)
                    {
                        idlePopup.ChangeQuantity(m_PendingJuice.ToString());
                    }
                    else
                    {
                        StopCoroutine(WaitForPopupClose());
                        StartCoroutine(WaitForPopupClose());
                    }
                }
            }
        }
    }

    IEnumerator WaitForPopupClose()
    {
        // Polls once per frame until no popup is open, then re-runs with the stored callback.
        while (PopupManagerMobs.Instance.CurrentPopupCount != 0)
        {
            yield return null;
        }

        ProcessIdleGame(m_ProcessDoneCallback);
    }
}
