/*
 * Boots the application from an object that survives scene loads. It enables manager objects one
 * per frame and shows a transition screen whose progress bar it updates. It then initializes the
 * versioning, localization and server managers, polling their flags, and starts the data launcher.
 * A second coroutine waits for the launcher to finish loading, loads config, quests and sound
 * banks, opens the main screen and waits until the game manager reports it is initialized.
 * Progress updates made before the transition screen exists are ignored.
 */
using FrimaEngine;
using UnityEngine;
using frima.localization.driver.messaging;
using System.Collections;
using System.Collections.Generic;

public class Starter : UnityBehaviour
{
	public AnalyticsManager m_AnalyticsManager;

	public RDataLauncher 	m_ApplicationManager;

	public GameObject m_NGUIRetinaManager;
	public GameObject m_NGUIScreenManager;
    public GameObject m_ResourceLoader;
    public GameObject m_ProfileManager;
    public GameObject m_PlayerProfile;
    public GameObject m_PushNotificator;
    public GameObject m_SaveManager;

	public RData	m_LevelToLaunch;

	private FadeTransition m_FadeScreen;

	private float		m_StartTime;
	private float		m_StopTime;

	#region MonoBehaviour

	private void Start()
	{
		// Keeps this object alive across scene loads, so the coroutines started here keep running.
		DontDestroyOnLoad(this);

        UICamera.allowMultiTouch = true;

		m_StartTime = Time.time;

        ReportingUtil.CheckInit();
 
		StartCoroutine(StartPersistentManagers());
    }

	#endregion

	private IEnumerator StartPersistentManagers()
	{
        m_NGUIScreenManager.SetActive(true);
        // Each yield return null waits one frame, giving the object just enabled time to start
        // before the next one is enabled.
        yield return null;
            
        m_NGUIRetinaManager.SetActive(true);
		yield return null;

        m_ResourceLoader.SetActive(true);

        Coroutine<UIScreen> transitionScreenRoutine = ScreenManager.Instance.ShowAndGetScreen(ScreenEnumMapper.Value[EScreen.NormalTransition], LayerMask.NameToLayer("Transition"));
        // Resumes only after the screen coroutine completes, and then reads the shown screen from
        // Value.
        yield return transitionScreenRoutine.coroutine;

        // The as-cast leaves m_FadeScreen null if the screen is not a FadeTransition;
        // SetLoadingProgression then does nothing.
        m_FadeScreen = transitionScreenRoutine.Value as FadeTransition;
		SetLoadingProgression(0);

        m_PushNotificator.SetActive(true);
        yield return null;
		SetLoadingProgression(1);

        m_ProfileManager.SetActive(true);
        yield return null;
		SetLoadingProgression(2);

        m_SaveManager.SetActive(true);
        yield return null;
		SetLoadingProgression(3);

		m_AnalyticsManager.gameObject.SetActive(true);
        yield return null;
        SetLoadingProgression(4);

        m_PlayerProfile.SetActive(true);
        yield return null;
		SetLoadingProgression(5);

        // Localization must be initialized when Versioning is registered
		MonoSingleton<VersioningManager>.Instance.SetLoadingFunction(SetLoadingProgression);
        float startTime = Time.time;
        MonoSingleton<VersioningManager>.Instance.InitManager();
        // Polls once per frame until the save manager lists the versioning manager's id as
        // registered; LocManager.InitManager is deferred until then.
        while (!MonoSingleton<SaveManager>.Instance.Registered(ApplicationConfig.ManagerId.VersioningManager.ToString()))
        {
            yield return null;
        }

        MonoSingleton<LocManager>.Instance.InitManager();

        // Both flags must be set; the loop has no timeout, so a manager that never initializes
        // holds the boot here.
        while (!MonoSingleton<VersioningManager>.Instance.Initialized || !MonoSingleton<LocManager>.Instance.Initialized)
		{
			yield return null;
		}

        SetLoadingProgression(21);

        // Saves the versioning data only after both managers have initialized.
        MonoSingleton<SaveManager>.Instance.Save(ApplicationConfig.ManagerId.VersioningManager.ToString());

        SetLoadingProgression(22);
        MonoSingleton<ServerManager>.Instance.InitManager();

        while (!MonoSingleton<ServerManager>.Instance.Initialized)
        {
            yield return null;
        }
        SetLoadingProgression(25);

        // Starts the data launcher whose counters InitializeGame polls next.
        m_ApplicationManager.Begin();

        StartCoroutine(InitializeGame());
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }

    private IEnumerator InitializeGame()
	{
		// The total is read once; the loop waits until ProgressionLoading reaches it.
		int totalToLoad = m_ApplicationManager.CountObjectLoading;

		while (totalToLoad > m_ApplicationManager.ProgressionLoading)
		{
			yield return 0;
		}


        ResourcesLoader.Instance.LoadConfig();

        m_StartTime = Time.time;
		// Wait for Quests to be initialized
		while (!MonoSingleton<QuestManager>.Instance.Initialized)
		{
			yield return null;
		}

		SetLoadingProgression(30);

		m_StartTime = Time.time;

        // Load up AudioBank (is needed at several places during the game)
        List<RData> listSoundbank = new List<RData>()
        {
            ERDataUtil.ToRData(SoundPrefab.MainMusic),
            ERDataUtil.ToRData(SoundPrefab.SFX),
            ERDataUtil.ToRData(SoundPrefab.SFX_GUI)
        };
        yield return AudioManager.Instance.LoadSoundBanks(listSoundbank, null);
        SetLoadingProgression(45);

        MonoSingleton<LocalNotification>.Instance.RefreshLocalNotification();
        SetLoadingProgression(50);

        // Clears Unity's cached asset bundles before the main screen is loaded.
        Caching.CleanCache();
        MainManager.Instance.LoadMainScreen();

        MainManager.Instance.SetFadeTransition(m_FadeScreen);

		// Existence is checked first because Instance is read only once IsInstantiated is true.
		while (!GameManager.IsInstantiated)
		{
			yield return null;
		}

		while (!GameManager.Instance.Initialized)
		{
			yield return null;
		}

		m_StopTime = Time.time;
	}

	private void SetLoadingProgression(int aPercent)
	{
		if (m_FadeScreen != null)
		{
			// For 45 this writes the label "45 %" and sets the bar to 0.45.
			m_FadeScreen.m_CompletionLabel.text = aPercent + " %";
			m_FadeScreen.m_ProgressBar.value = aPercent / 100f;
		}
	}

    /// <summary>
    /// Passes a PEM certificate block to AndroidHttpsHelper.AddCertificate.
    /// </summary>
    private void setCertificateFactory()
    {
        string certificate =
         @"-----BEGIN CERTIFICATE-----
MIIFLDCCBBSgAwIBAgIHBBPRnV/+UDANBgkqhkiG9w0BAQsFADCBtDELMAkGA1UE
BhMCVVMxEDAOBgNVBAgTB0FyaXpvbmExEzARBgNVBAcTClNjb3R0c2RhbGUxGjAY
BgNVBAoTEUdvRGFkZHkuY29tLCBJbmMuMS0wKwYDVQQLEyRodHRwOi8vY2VydHMu
Z29kYWRkeS5jb20vcmVwb3NpdG9yeS8xMzAxBgNVBAMTKkdvIERhZGR5IFNlY3Vy
ZSBDZXJ0aWZpY2F0ZSBBdXRob3JpdHkgLSBHMjAeFw0xNDA4MTkxMTQ3MDNaFw0x
NjA5MTcxMzE1MTFaMD8xITAfBgNVBAsTGERvbWFpbiBDb250cm9sIFZhbGlkYXRl
ZDEaMBgGA1UEAwwRKi5mcmltYXN0dWRpby5jb20wggEiMA0GCSqGSIb3DQEBAQUA
A4IBDwAwggEKAoIBAQC06tLj0oOQLYrhOzGmP0b7ZwGEUngTZ+CSEb96fD2CABFR
XTIymr+OPdGJ/MoG1dcGJvDFmVz4S6vsDoxINFxXSLJbQqO1qr/5r5AUJt5VYpDS
Nu8ANvlehA2jVznfISkJCvEMznDFFyYU2fEn/NGYMzVLTD71uWZeDHofKV58Rewp
qpb2zEH6LkKfj6Ce+GCaS0WusgP/VSw10o4LgWU5QTiRlMmirw54jxPH1nVo55vj
r4kY6H/ye3e+TZwXt22SyGW271FCpDIN4FGPm3eei15FxNVszfUy38rn0JlpbhXI
PCq4x7qxYkOqn/q86UN8fAV7jhhRjq/0UdFnz6F9AgMBAAGjggG1MIIBsTAMBgNV
HRMBAf8EAjAAMB0GA1UdJQQWMBQGCCsGAQUFBwMBBggrBgEFBQcDAjAOBgNVHQ8B
Af8EBAMCBaAwNgYDVR0fBC8wLTAroCmgJ4YlaHR0cDovL2NybC5nb2RhZGR5LmNv
bS9nZGlnMnMxLTg3LmNybDBTBgNVHSAETDBKMEgGC2CGSAGG/W0BBxcBMDkwNwYI
KwYBBQUHAgEWK2h0dHA6Ly9jZXJ0aWZpY2F0ZXMuZ29kYWRkeS5jb20vcmVwb3Np
dG9yeS8wdgYIKwYBBQUHAQEEajBoMCQGCCsGAQUFBzABhhhodHRwOi8vb2NzcC5n
b2RhZGR5LmNvbS8wQAYIKwYBBQUHMAKGNGh0dHA6Ly9jZXJ0aWZpY2F0ZXMuZ29k
YWRkeS5jb20vcmVwb3NpdG9yeS9nZGlnMi5jcnQwHwYDVR0jBBgwFoAUQMK9J47M
NIMwojPX+2yz8LQsgM4wLQYDVR0RBCYwJIIRKi5mcmltYXN0dWRpby5jb22CD2Zy
aW1hc3R1ZGlvLmNvbTAdBgNVHQ4EFgQUz+4LA/9tGCj01VnxQmlANshds+cwDQYJ
KoZIhvcNAQELBQADggEBAHO8DNKyWCtpJX6XMddxWWNiPx0rP8EwXHxPrSO0PwKB
4kiiKlLRzdioz/ikeFpBf/E2kfd5Xzzx3sHHGL7lrRQ7dwu2ROkWJ7gKZ+j/ck9d
RebbP+KYOiRBFuosrWK7pcQ5WPvSo7Dvg9Us/P4QGOi8cJYVQuB0QtycSALevkAE
12SAf/vAjQFMQC+O9jXvl1AeYj59uMRctWOS99lKNcslUzYfrODPjgM37H+3WUBw
jbYDkvMnmvU5kF2Zs3I8yH0N9mFvPz+RIzUCrIo2H3J9oFtzmFfBxlWzSt2l3IQy
SNPAcCsjHY50LZbhcA0cWl/h48YzFMBaDBqbiUt/2jI=
-----END CERTIFICATE-----";
        AndroidHttpsHelper.AddCertificate(certificate);
    }
}
