/*
 * Keeps the player's settings (music and sound toggles, quality, language, notification opt-in and
 * name) in a singleton and saves them through SaveManager. Init registers the profile and loads
 * it, and calls SaveManager.Reset when loading fails. Loading and resetting assign through the
 * property setters so that each value's side effects run: audio category volumes are recomputed,
 * the frame rate and QualityChangedEvent follow quality, LocManager refreshes on a language
 * change, and push notification registration and tags follow the notification flag. OnLoadFromFile
 * must read fields in the order OnSaveToFile writes them, branching on the save version.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;

using Ionic.Zlib;

using FrimaEngine;

public class PlayerProfile : MonoSingleton<PlayerProfile>, ISavable {

    /// <summary>
    /// Saved as its int value (LOW = 0, HIGH = 1), so reordering the members changes what existing
    /// saves load as.
    /// </summary>
    public enum MobQuality
    {
        LOW,
        HIGH
    }

    /// <summary>
    /// OnLoadFromFile reads the last two fields only when the version is 2 or more; a format change
    /// needs a new version and a matching branch there.
    /// </summary>
    private const int SAVE_VERSION = 2;

    /// <summary>
    /// Category volumes picked by MusicVolume, SfxVolume and SfxGuiVolume; the paused SFX value of
    /// 0 also serves as the muted level for every category.
    /// </summary>
    private const float MUSIC_VOLUME = 1.0f;
    private const float SFX_VOLUME = 0.7f;
    private const float MUSIC_PAUSED_VOLUME = 0.4f;
    private const float SFX_PAUSED_VOLUME = 0.0f;

    public FrimaEngine.FrimaEvent<bool> QualityChangedEvent;
    public FrimaEngine.FrimaEvent<bool> RecordAndShareEvent;

    public PlayerProfile()
    {
    }

    private void Start()
    {
    }

    public void OnSaveToCloud(string a_GuidSave)
    {
    }


    public string OnLoadToCloud()
    {
        string l_Datas = string.Empty;
        return l_Datas;
    }

    protected override void Init()
    {
        // These handlers are removed again in OnDestroy.
        Pushwoosh.Instance.OnRegisteredForPushNotifications += OnRegisteredForPushNotifications;
        Pushwoosh.Instance.OnFailedToRegisteredForPushNotifications += OnFailedToRegisteredForPushNotifications;

        // Only the failed-load branch below sets this true, and OnResetData starts the language
        // coroutine only while it is true.
        m_FirstTimeOpening = false;
        FillDisponibleLanguages();
        // m_Filename is the key this profile is registered under; Load returns false when there is
        // nothing usable to load.
        SaveManager.Instance.Register(this, m_Filename, this);
        if (!SaveManager.Instance.Load(this))
        {
            m_FirstTimeOpening = true;
            SaveManager.Instance.Reset(this);
        }
    }

    //user account management
    private bool m_IsNameValid = false;
    private string m_PlayerName = "Hero";

    /// <summary>
    /// Save key taken from the PlayerProfile member name of ApplicationConfig.ManagerId.
    /// </summary>
    private readonly string m_Filename = ApplicationConfig.ManagerId.PlayerProfile.ToString();
    /// <summary>
    /// Language codes the game offers; null until FillDisponibleLanguages runs, which GetSystemLang
    /// guards against.
    /// </summary>
    private System.Collections.Generic.List<string> lstLan = null;
    
    private bool m_FirstTimeOpening = false;

    /// <summary>
    /// SerializeField makes these two toggles editable as serialized defaults before any save is
    /// loaded.
    /// </summary>
    [SerializeField]
    private bool m_MusicEnabled = true;

    [SerializeField]
    private bool m_SFXEnabled = true;
    private bool m_EnableNotification = true;
    private bool m_RecordAndShare = true;
    

    private MobQuality m_MobQuality = MobQuality.HIGH;
    private string m_Lang = "en";
    private bool m_CanActivateNotifications = true;
#region implementation for frima specific functions
    /// <summary>
    /// Fills the disponible languages.
    /// </summary>
    private void FillDisponibleLanguages()
    {
        // Looks up the client enum template; each of its field ids resolves to a field template
        // whose fieldName is added as an offered language, and ids with no template are skipped.
        var clientEnumtemplate = (com.garrarel.mobs.module.clientenum.template.ClientEnumTemplate)frima.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>
                                                                    .Instance.GetTemplate<com.garrarel.mobs.module.clientenum.template.ClientEnumTemplate>(LocData.ENUM_TEMPLATE_ID);
        lstLan = new List<string>();
        if (clientEnumtemplate != null)
        {
            clientEnumtemplate.enumFields.ForEach(ids => {
                var template = (com.garrarel.mobs.module.clientenum.template.ClientEnumFieldTemplate)frima.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>
                                                                                                        .Instance.GetTemplate<com.garrarel.mobs.module.clientenum.template.ClientEnumFieldTemplate>(ids);
                if (template != null)
                {
                    lstLan.Add(template.fieldName);
                }
            });
        }
        else
        {
            // Used when the enum template cannot be found, so only French and English are offered.
            lstLan.Add("fr");
            lstLan.Add("en");
        }
    }
#endregion

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected void OnDestroy()
    {
        // Unsubscribes only when the push service instance still exists.
        if (Pushwoosh.Instance != null)
        {
            Pushwoosh.Instance.OnRegisteredForPushNotifications -= OnRegisteredForPushNotifications;
            Pushwoosh.Instance.OnFailedToRegisteredForPushNotifications -= OnFailedToRegisteredForPushNotifications;
        }
        // Skips unregistering when no SaveManager instance exists.
        if (SaveManager.IsInstantiated)
            SaveManager.Instance.Unregister(this);

        base.OnDestroy();
    }

    /// <summary>
    /// Loads from file.
    /// </summary>
    /// <param name="aReader">A reader.</param>
    /// <param name="aVersion">A version.</param>
    public void OnLoadFromFile(BinaryReader aReader, int aVersion)
    {
        OptimizedSerialization.OptzSerializer<bool>.Read(aReader, out m_MusicEnabled);
        OptimizedSerialization.OptzSerializer<bool>.Read(aReader, out m_SFXEnabled);
        //universal config
        MusicEnabled = m_MusicEnabled;
        SFXEnabled = m_SFXEnabled;

        int l_MobQuality = 0;
        OptimizedSerialization.OptzSerializer<int>.Read(aReader, out l_MobQuality);
        // The setter also changes the frame rate and raises QualityChangedEvent.
        Quality = (MobQuality)l_MobQuality;

        // Remembers the current language so LocManager is refreshed only when the loaded code
        // differs.
        string m_OldLang = m_Lang;
        OptimizedSerialization.OptzSerializer<string>.Read(aReader, out m_Lang);
        if (m_OldLang != m_Lang)
        {
            LocManager.Instance.RefreshLang();
        }
        // Read into a local because the stored preference is combined with the permission flag
        // before it goes through the EnableNotification setter.
        bool l_EnableNotification;
        OptimizedSerialization.OptzSerializer<bool>.Read(aReader, out l_EnableNotification);
        OptimizedSerialization.OptzSerializer<bool>.Read(aReader, out m_RecordAndShare);
        OptimizedSerialization.OptzSerializer<string>.Read(aReader, out m_PlayerName);
        if (aVersion >= 2)
        {
            OptimizedSerialization.OptzSerializer<bool>.Read(aReader, out m_CanActivateNotifications);
            // Notifications turn on only when both are true; for example, a saved preference of
            // true with permission false sets false and unregisters.
            EnableNotification = m_CanActivateNotifications && l_EnableNotification;
            OptimizedSerialization.OptzSerializer<bool>.Read(aReader, out m_IsNameValid);
        }
        else
        {
            EnableNotification = l_EnableNotification;
            m_CanActivateNotifications = true;
            // Version 1 files lack these fields; any name other than the localized default name
            // counts as validly chosen.
            m_IsNameValid = PlayerName != DefaultPlayerName;
        }
    }

    /// <summary>
    /// Saves to file.
    /// </summary>
    /// <param name="aWriter">A writer.</param>
    public void OnSaveToFile(BinaryWriter aWriter)
    {
        // Write order: music, SFX, quality as int, language, notifications, record-and-share,
        // name, notification permission, name validity.
        OptimizedSerialization.OptzSerializer<bool>.Write(aWriter, m_MusicEnabled);
        OptimizedSerialization.OptzSerializer<bool>.Write(aWriter, m_SFXEnabled);
        //universal config
        OptimizedSerialization.OptzSerializer<int>.Write(aWriter, (int)m_MobQuality);
        OptimizedSerialization.OptzSerializer<string>.Write(aWriter, m_Lang);
        OptimizedSerialization.OptzSerializer<bool>.Write(aWriter, m_EnableNotification);
        OptimizedSerialization.OptzSerializer<bool>.Write(aWriter, m_RecordAndShare);
        OptimizedSerialization.OptzSerializer<string>.Write(aWriter, m_PlayerName);
        OptimizedSerialization.OptzSerializer<bool>.Write(aWriter, m_CanActivateNotifications);
        OptimizedSerialization.OptzSerializer<bool>.Write(aWriter, m_IsNameValid);
    }

    /// <summary>
    /// Resets the data.
    /// </summary>
    public void OnResetData()
    {
        m_CanActivateNotifications = true;
        MusicEnabled = true;
        SFXEnabled = true;
        // The name is set before EnableNotification so the Username tag sent by that setter
        // carries the default name.
        m_PlayerName = DefaultPlayerName;
        EnableNotification = m_CanActivateNotifications;
        Quality = MobQuality.HIGH;
        m_IsNameValid = false;

        // Sets the language from the device only if it is in lstLan, which at this point may still
        // be the French/English fallback.
        SetLanguageToDeviceDefault();

        if (m_FirstTimeOpening)
        {
            StartCoroutine(WaitForTemplatesAndLoadLoc());
        }
    }

    /// <summary>
    /// Waits for templates and load loc.
    /// </summary>
    /// <returns>The for templates and load loc.</returns>
    private IEnumerator WaitForTemplatesAndLoadLoc()
    {
        // Polls once per frame until VersioningManager exists and reports Initialized, then
        // rebuilds the language list and picks the device language again.
        while (!VersioningManager.IsInstantiated || !VersioningManager.Instance.Initialized)
        {
            yield return null;
        }
        FillDisponibleLanguages();
        SetLanguageToDeviceDefault();
    }

    /// <summary>
    /// Sets the language to device default.
    /// </summary>
    private void SetLanguageToDeviceDefault()
    {
        string l_OldLang = m_Lang;
        m_Lang = GetSystemLang();
        if (l_OldLang != m_Lang)
        {
            LocManager.Instance.RefreshLang();
        }
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    //AUDIO & VOLUME STUFF
    public static float MusicVolume
    {
        get
        {
            if (!PlayerProfile.IsInstantiated)
            {
                return MUSIC_VOLUME;
            }

            // A disabled music toggle gives 0, the muted level.
            if (!Instance.MusicEnabled)
            {
                return SFX_PAUSED_VOLUME;
            }

            if (GameManager.IsInstantiated)
            {
                // The main-screen check comes first, so music stays at full volume there even
                // while the game is paused; during gameplay, pausing lowers it to 0.4.
                if (GameManager.Instance.IsInMainScreen())
                {
                    return MUSIC_VOLUME;
                }
                else if (GameManager.Instance.IsGamePaused)
                {
                    return MUSIC_PAUSED_VOLUME;
                }
            }

            return MUSIC_VOLUME;

        }
    }

    private static float SfxVolume
    {
        get
        {
            if (!PlayerProfile.IsInstantiated)
            {
                return SFX_VOLUME;
            }
            if (!Instance.SFXEnabled)
            {
                return SFX_PAUSED_VOLUME;
            }
            // Gameplay sound effects go silent while paused.
            if (GameManager.IsInstantiated && GameManager.Instance.IsGamePaused)
            {
                return SFX_PAUSED_VOLUME;
            }
            return SFX_VOLUME;
        }
    }

    /// <summary>
    /// Interface sounds ignore pause, so menus still play at 0.7 when gameplay effects are at 0.
    /// </summary>
    private static float SfxGuiVolume
    {
        get
        {
            if (!PlayerProfile.IsInstantiated)
            {
                return SFX_VOLUME;
            }

            if (!Instance.SFXEnabled)
            {
                return SFX_PAUSED_VOLUME;
            }

            return SFX_VOLUME;
        }
    }

    public bool MusicEnabled
    {
        get
        {
            return m_MusicEnabled;
        }
        set
        {
            m_MusicEnabled = value;

            RefreshSoundState();
        }
    }

    public bool SFXEnabled
    {
        get
        {
            return m_SFXEnabled;
        }
        set
        {
            m_SFXEnabled = value;

            RefreshSoundState();
        }
    }

    /// <summary>
    /// Volumes are only recomputed when this runs, as the two toggle setters do; it does nothing
    /// when there is no AudioManager instance.
    /// </summary>
    public static void RefreshSoundState()
    {
        if (AudioManager.IsInstantiated)
        {
            // Categories are addressed by the enum member names as strings.
            AudioManager.Instance.SetCategoryVolume(SoundCategory.Music.ToString(), MusicVolume);
            AudioManager.Instance.SetCategoryVolume(SoundCategory.SFX.ToString(), SfxVolume);
            AudioManager.Instance.SetCategoryVolume(SoundCategory.SFX_GUI.ToString(), SfxGuiVolume);
        }
    }

    //PLAYER NAME STUFF

    public string DefaultPlayerName
    {
        // Localized, so the default name depends on the current language; the version 1 load check
        // compares against it.
        get { return LocManager.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_NAME_PROMPT_DEFAULT"); }
    }

    public bool IsNameValid
    {
        get
        {
            // A name counts as valid only when it has been confirmed and is not null or empty.
            return m_IsNameValid && !string.IsNullOrEmpty(PlayerName);
        }
    }

    public string PlayerName
    {
        get
        {
            return m_PlayerName;
        }
    }

    /// <summary>
    /// Clears validity and restores the localized default without saving.
    /// </summary>
    public void ResetName()
    {
        m_IsNameValid = false;
        m_PlayerName = DefaultPlayerName;
    }

    public void ChangePlayerName(string aNewName, bool aCountAsValidChange)
    {
        m_PlayerName = aNewName;
        // aCountAsValidChange can only raise validity; a change passed with false never clears an
        // already valid name.
        if (!m_IsNameValid && aCountAsValidChange)
        {
            m_IsNameValid = true;
        }

        // Updates the push tag only while notifications are on, then saves at once.
        if (EnableNotification)
            Pushwoosh.Instance.SetStringTag("Username", m_PlayerName);

        SaveManager.Instance.Save(this);
    }

    /// <summary>
    /// Gets the quality.
    /// </summary>
    /// <value>The quality.</value>
    public MobQuality Quality
    {
        get { return m_MobQuality; }
        set
        {
                m_MobQuality = value;
                // HIGH runs at 45 frames per second and LOW at 30.
                Application.targetFrameRate = m_MobQuality == MobQuality.HIGH ? 45 : 30;

                QualityChangedEvent.Invoke(m_MobQuality == MobQuality.HIGH);
        }
    }

    /// <summary>
    /// Gets the lang.
    /// </summary>
    /// <returns>The lang.</returns>
    public string Get2LetterISOCodeFromSystemLanguage()
    {
        SystemLanguage currentSystemLanguage = Application.systemLanguage;
        string lang = "EN";
        // Any language without a case keeps the "EN" default; the result is lowercased (French
        // gives "fr"), and GetSystemLang matches it exactly against lstLan entries.
        switch (currentSystemLanguage)
        {
            case SystemLanguage.Afrikaans:
                lang = "AF";
                break;

            case SystemLanguage.Arabic:
                lang = "AR";
                break;

            case SystemLanguage.Basque:
                lang = "EU";
                break;

            case SystemLanguage.Belarusian:
                lang = "BY";
                break;

            case SystemLanguage.Bulgarian:
                lang = "BG";
                break;

            case SystemLanguage.Catalan:
                lang = "CA";
                break;

            case SystemLanguage.Chinese:
                lang = "ZH";
                break;

            // All three Chinese variants collapse to "zh".
            case SystemLanguage.ChineseSimplified:
                lang = "ZH";
                break;

            case SystemLanguage.ChineseTraditional:
                lang = "ZH";
                break;

            case SystemLanguage.Czech:
                lang = "CS";
                break;

            case SystemLanguage.Danish:
                lang = "DA";
                break;

            case SystemLanguage.Dutch:
                lang = "NL";
                break;

            case SystemLanguage.English:
                lang = "EN";
                break;

            case SystemLanguage.Estonian:
                lang = "ET";
                break;

            case SystemLanguage.Faroese:
                lang = "FO";
                break;

            case SystemLanguage.Finnish:
                lang = "FI";
                break;

            case SystemLanguage.French:
                lang = "FR";
                break;

            case SystemLanguage.German:
                lang = "DE";
                break;

            case SystemLanguage.Greek:
                lang = "EL";
                break;

            // Hebrew and Indonesian map to "iw" and "in", so offered language names must use those
            // same codes to match.
            case SystemLanguage.Hebrew:
                lang = "IW";
                break;

            case SystemLanguage.Icelandic:
                lang = "IS";
                break;

            case SystemLanguage.Indonesian:
                lang = "IN";
                break;

            case SystemLanguage.Italian:
                lang = "IT";
                break;

            case SystemLanguage.Japanese:
                lang = "JA";
                break;

            case SystemLanguage.Korean:
                lang = "KO";
                break;

            case SystemLanguage.Latvian:
                lang = "LV";
                break;

            case SystemLanguage.Lithuanian:
                lang = "LT";
                break;

            case SystemLanguage.Norwegian:
                lang = "NO";
                break;

            case SystemLanguage.Polish:
                lang = "PL";
                break;

            case SystemLanguage.Portuguese:
                lang = "PT";
                break;

            case SystemLanguage.Romanian:
                lang = "RO";
                break;

            case SystemLanguage.Russian:
                lang = "RU";
                break;

            case SystemLanguage.SerboCroatian:
                lang = "SH";
                break;

            case SystemLanguage.Slovak:
                lang = "SK";
                break;

            case SystemLanguage.Slovenian:
                lang = "SL";
                break;

            case SystemLanguage.Spanish:
                lang = "ES";
                break;

            case SystemLanguage.Swedish:
                lang = "SV";
                break;

            case SystemLanguage.Thai:
                lang = "TH";
                break;

            case SystemLanguage.Turkish:
                lang = "TR";
                break;

            case SystemLanguage.Ukrainian:
                lang = "UK";
                break;

            case SystemLanguage.Unknown:
                lang = "EN";
                break;

            case SystemLanguage.Vietnamese:
                lang = "VI";
                break;

        }
        return lang.ToLower();
    }

    /// <summary>
    /// Gets the lang.
    /// </summary>
    /// <value>The lang.</value>
    public string Lang
    {
        get { return m_Lang; }
        set { 
                m_Lang = value;
                // Refreshes localization only when a LocManager instance exists.
                if (LocManager.IsInstantiated)
                    LocManager.Instance.RefreshLang(); 
            }
    }
    /// <summary>
    /// Gets the system lang.
    /// </summary>
    /// <returns>The system lang.</returns>
    public string GetSystemLang()
    {
        // A German device gives "de"; when lstLan is the fallback of "fr" and "en", that is not
        // found and the English code is returned.
        if (lstLan != null && lstLan.Contains(Get2LetterISOCodeFromSystemLanguage()))
        {
            return Get2LetterISOCodeFromSystemLanguage();
        }
        return LocData.LANG_EN;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PlayerProfile"/> enable notification.
    /// </summary>
    /// <value><c>true</c> if enable notification; otherwise, <c>false</c>.</value>
    public bool EnableNotification
    {
        get { return m_EnableNotification; }
        set
        {
            m_EnableNotification = value;
            // Enabling registers with the push service and sends the name, guest id and spender
            // persona tags; disabling unregisters.
            if (m_EnableNotification)
            {
                Pushwoosh.Instance.RegisterForPushNotifications();
                Pushwoosh.Instance.SetStringTag("Username", m_PlayerName);
                Pushwoosh.Instance.SetStringTag("User-id", ServerManager.Instance.GetGuestFrimaId());
                Pushwoosh.Instance.SetStringTag("SpenderPersona", AnalyticsManager.Instance.SpenderPersona);
            }
            else if (!m_EnableNotification)
            {
                Pushwoosh.Instance.UnregisterForPushNotifications();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance can activate notifications.
    /// </summary>
    /// <value><c>true</c> if this instance can activate notifications; otherwise, <c>false</c>.</value>
    public bool CanActivateNotifications
    {
        get { return m_CanActivateNotifications; }
        set { m_CanActivateNotifications = value; }
    }

    /// <summary>
    /// Raises the registered for push notifications event.
    /// </summary>
    /// <param name="token">Token.</param>
    private void OnRegisteredForPushNotifications(string token)
    {
    }

    /// <summary>
    /// Raises the failed to registered for push notifications event.
    /// </summary>
    /// <param name="error">Error.</param>
    private void OnFailedToRegisteredForPushNotifications(string error)
    {
        // Sets the backing field directly, so no unregister call is made; the off state is written
        // on the next save.
        m_EnableNotification = false;
    }

    /// <summary>
    /// Handles the completion of an FTUE.
    /// </summary>
    /// <param name="a_Ftue">A ftue.</param>
    private void FTUEManager_OnFTUECompleted(FTUE a_Ftue)
    {
        // Only completing the daily quest tutorial grants permission and turns notifications on.
        if (a_Ftue == FTUEManager.Instance.m_DailyQuestFTUE)
        {
            m_CanActivateNotifications = true;
            EnableNotification = true;
        }
    }

    /// <summary>
    /// Calls the support page.
    /// </summary>
    public void CallSupportPage()
    {
        string l_GuestFrimaId = ServerManager.Instance.GetGuestFrimaId();
        string l_UrlSupport = string.Empty;

        // Compares against LocData.LANG_FR: French gets its own form and every other language gets
        // the other one.
        if (PlayerProfile.Instance.Lang == LocData.LANG_FR)
        {
            l_UrlSupport = "https://docs.google.com/forms/d/SUPPORT_FORM_ID_FR/viewform?entry.630513137=";
        }
        else
        {
            l_UrlSupport = "https://docs.google.com/forms/d/SUPPORT_FORM_ID_EN/viewform?entry.630513137=";
        }

        // The guest id is appended to the form address as a prefilled entry value, and the result
        // is opened externally.
        UnityEngine.Application.OpenURL(l_UrlSupport + l_GuestFrimaId);
    }
}
