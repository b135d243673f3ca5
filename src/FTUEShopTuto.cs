/*
 * Base class for tutorials that point at a power-up button, show a text bubble, then open the
 * upgrade panel on that power-up and grant juice to unlock it. OnGameManagersCreated subscribes to
 * upgrade and wave-waiting events while the step is unfinished. Once the unlock requirement is
 * met, OnLevelChange calls ShowText, which either asks FTUEManager to start the step or completes
 * it. StartFTUE shows the finger and bubble, and closing the bubble calls Complete, which notifies
 * listeners, marks the step done, saves and sends the event. The protected fields and virtual
 * methods let subclasses change the power-up, panel, finger angle, texts and extra show checks.
 */
using UnityEngine;
using System.IO;
using FrimaEngine;
using System.Collections;

public abstract class FTUEShopTuto : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Persisted together with m_ShownText through Save and Load, in that order.
    /// </summary>
    protected bool m_IsCompleted;
    protected ECurveId m_PowerUpID;
    public bool m_ShownText;
    /// <summary>
    /// True while the finger already points at the button, so ShowFingerOnPowerUp does not restart
    /// the finger screen. It is cleared whenever the finger is hidden.
    /// </summary>
    protected bool m_OpenMenuPointed;
    protected UpgradeScreen.UpgradeSection m_PanelToOpen;
    /// <summary>
    /// Rotation handed to FingerScreenInfo for the pointing finger; ResetGame restores 45.
    /// </summary>
    protected int m_RotationFinger=45;
    protected TextBubblePosition m_PositionText=TextBubblePosition.Bottom;

    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    protected FTUEShopTuto() { }
    public virtual string[] GetTexts() 
    {
        return new string[]
        {
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POWERUP_FINGER_UNLOCK_1"),
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POWERUP_FINGER_UNLOCK_2"),
        };
    }

    #region FTUE impl.
    public bool IsComplete
    {
        get { return m_IsCompleted; }
    }

    public bool IsEarlyGameFtue
    {
        get { return false; }
    }

    public void Save(System.IO.BinaryWriter aWriter)
    {
        aWriter.Write(m_IsCompleted);
        aWriter.Write(m_ShownText);
    }

    public void Load(System.IO.BinaryReader aReader, int aVersion)
    {
        // Saves older than version 1 hold none of these flags, so both keep their current values.
        if (aVersion >= 1)
        {
            m_IsCompleted = aReader.ReadBoolean();
            m_ShownText = aReader.ReadBoolean();
        }       
    }

    public virtual void ResetGame()
    {
        m_ShownText = false;
        m_IsCompleted = false;
        m_OpenMenuPointed = false;
        m_PowerUpID = ECurveId.FINGER_POWERUP;
        m_PanelToOpen = UpgradeScreen.UpgradeSection.PowerUps;
        m_RotationFinger = 45;
        m_PositionText = TextBubblePosition.Bottom;
    }

    public virtual void OnGameManagersCreated()
    {
        // A completed step subscribes to nothing, so it stays inert after loading.
        if (!m_IsCompleted)
        {
            MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded += UpgradeManager_OnUpgrade;
            MonoSingleton<SpawnManager>.Instance.OnEnterWaitingEvent.Register(OnLevelChange, this);
            CheckSkipStep();
        }
    }

    protected virtual void OnLevelChange()
    {
        // Runs each time the spawner enters its waiting state. Once the requirement is met, the
        // handler unregisters itself so ShowText is reached only once by this route.
        if (MonoSingleton<UpgradeManager>.Instance.UpgradeUnlockRequirementFulfilled(m_PowerUpID))
        {
            MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
            ShowText();
            m_OpenMenuPointed = false;
            MonoSingleton<SpawnManager>.Instance.OnEnterWaitingEvent.Unregister(OnLevelChange);
        }
    }

    protected void PowerupHUD_OnUnlock(ECurveId aCurveId)
    {
        // Reacts only to this tutorial's power-up, and only while FTUEManager allows the upgrade
        // menu, then drops its subscription.
        if (aCurveId == m_PowerUpID && MonoSingleton<FTUEManager>.Instance.CanDisplayUpgradeMenu)
        {
            ShowText();
            MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
            m_OpenMenuPointed = false;
            MonoSingleton<GameManager>.Instance.m_OnFirstUnlockPowerUp.Unregister(PowerupHUD_OnUnlock);
        }
    }

    public void ShowFingerOnPowerUp()
    {
        if (AdditionalCheclShowFTUE())
        {
            // The upgrade screen's first camera is passed to the finger screen to place the finger
            // over the HUD button.
            Camera m_HUDCamera = MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_ScreenCameras[0];

            UIButtonMob button = MonoSingleton<GameManager>.Instance.m_GameUI.GetPowerUpButton(m_PowerUpID);

            if (button != null)
            {
                FingerScreenInfo info = new FingerScreenInfo(EFingerType.PointingFinger, m_HUDCamera, button.transform, m_RotationFinger, false);

                ScreenManager.Layer layerPopups = ScreenManager.Instance.GetLayerByName("FaceSelector");

                // Hiding and then showing restarts the finger screen with the new info. This is
                // skipped when the finger is already pointing.
                if (!m_OpenMenuPointed)
                {
                    MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
                    MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), info, layerPopups);
                }

                m_OpenMenuPointed = true;

                // Hides the finger again when the spawner destroys its objects, through
                // Spawnmanager_OnDestroy.
                MonoSingleton<SpawnManager>.Instance.OnStateDestroyObjects.Register(Spawnmanager_OnDestroy, this);
            }
        }
    }

    protected void UpgradeManager_OnUpgrade(ECurveId aCurve, int aLevel, bool aWhatIsThis)
    {
        if (aCurve == m_PowerUpID)
        {
            Complete();
        }
    }

    public void StartFTUE()
    {
        // Set first so that any later ShowText call completes the step instead of requesting it
        // again.
        m_ShownText = true;

        ShowFingerOnPowerUp();

        // With a delay of 0, the loop in DelayStart is skipped, so the callback runs immediately
        // inside StartCoroutine.
        StartCoroutine(DelayStart(0f, () =>
        {
            BubbleScreenManager.TextBubbleCreationInfo creationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
            {
                m_Texts = GetTexts(),
                m_Position = m_PositionText,
                m_OnClose = (BubbleScreenManager.TextBubbleInfo bubbleInfo) =>
                {
                    MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
                    MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetPanelOpenState(true, m_PanelToOpen, (int)m_PowerUpID, true,true);

                    Complete();

                    // Saves FTUE data right away so that closing the bubble is not lost if the
                    // game stops.
                    MonoSingleton<SaveManager>.Instance.Save(ApplicationConfig.ManagerId.FTUEManager.ToString());
                }
            };

            MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(creationInfo);

            // The prestige tutorial only hides the finger. Every other power-up grants juice equal
            // to its unlock price, so the player can afford it.
            if (m_PowerUpID == ECurveId.PRESTIGE)
            {
                MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));

            }
            else
            {
                MonoSingleton<CurrencyManager>.Instance.AddJuice(MonoSingleton<UpgradeManager>.Instance.GetUnlockUpgradePrice(m_PowerUpID), CurrencyManager.JuiceSource.UPGRADE);
            }
        }));

    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }
    #endregion

    #region utils
    /// <param name="aCallback">Executed when delay has finished</param>
    protected virtual IEnumerator DelayStart(float aSec, System.Action aCallback)
    {
        float time = aSec;
        // Time counts down only while the game is unpaused. For example, a 2 s delay interrupted
        // by a 1 s pause lasts about 3 s of real time.
        while (time > 0)
        {
            yield return null;

            if (!MonoSingleton<GameManager>.Instance.IsGamePaused)
            {
                time -= Time.deltaTime;
            }
        }
        
        if (aCallback != null)
        {
            aCallback();
        }       
    }

    protected virtual void ShowText()
    {
        // When the text was already shown or the extra check fails, the step completes directly
        // instead of being displayed.
        if (!m_ShownText && AdditionalCheclShowFTUE())
        {
            MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
        }
        else
        {
            Complete();
        }

        // The upgrade subscription is dropped in both branches, because the step now proceeds
        // through FTUEManager or is already complete.
        MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= UpgradeManager_OnUpgrade;
    }

    protected void Spawnmanager_OnDestroy()
    {
        MonoSingleton<SpawnManager>.Instance.OnStateDestroyObjects.Unregister(Spawnmanager_OnDestroy);
        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));

        m_OpenMenuPointed = false;
    }

    protected virtual void CheckSkipStep()
    {
        // Completes the step outright when the power-up is already unlocked, for example from a
        // loaded save. Prestige never takes this shortcut.
        if (m_PowerUpID != ECurveId.PRESTIGE && MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(m_PowerUpID))
        {
            Complete();
        }
    }

    public void Update()
    {

    }

    protected virtual bool AdditionalCheclShowFTUE()
    {
        return true;
    }

    protected virtual void Complete()
    {
        // Listeners are notified on every call, even when the step is already complete. The state
        // change, save and event below happen only once.
        m_OnFTUEOverDel(this);

        GameManager.ManagersCreated.Unregister(OnGameManagersCreated);

        if (!IsComplete)
        {
            m_ShownText = true;
            m_IsCompleted = true;
            m_OpenMenuPointed = false;

            if (MonoSingleton<UpgradeManager>.IsInstantiated)
            {
                MonoSingleton<UpgradeManager>.Instance.OnObjectUpgraded -= UpgradeManager_OnUpgrade;
            }

            MonoSingleton<FTUEManager>.Instance.Save();

            SendEvent();
        }
    }
    #endregion
}
