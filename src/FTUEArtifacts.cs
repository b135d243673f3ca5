/*
 * Runs a tutorial about artifacts (buffs) for players who have prestiged at least once and have
 * enough prestige points for the next buff unlock. Once the game managers exist, an unfinished
 * step listens for wave starts. Each wave start checks the prestige count and points, then asks
 * the FTUE manager to start this step. StartFTUE shows a first bubble whose close opens the
 * upgrade screen on the buff section and chains into a two-slide advice bubble, whose close
 * finishes the step. Save writes only the completion boolean, and Load reads it back.
 */
using System.IO;
using FrimaEngine;
using UnityEngine;

public class FTUEArtifacts : FTUEBaseStep, FTUE
{
    /// <summary>
    /// Set by Complete and cleared by ResetGame and ResetFTUE. It decides whether the wave listener
    /// is registered, whether the wave check runs and whether the analytics event is sent.
    /// </summary>
    private bool m_IsComplete;

    /// <summary>
    /// Starts as an empty lambda, so Complete can invoke it without a null check even when nobody
    /// has registered.
    /// </summary>
    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    #region FTUE implementation
    public bool IsComplete
    {
        get
        {
            return false; ;
        }
    }

    public bool IsEarlyGameFtue
    {
        get
        {
            return false;
        }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsComplete);
    }

    /// <summary>
    /// Saves older than version 1 hold no flag, so the field keeps the value it already had.
    /// </summary>
    public void Load(BinaryReader aReader, int aVersion)
    {
        if (aVersion >= 1)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
    }

    public void OnGameManagersCreated()
    {
        // Registration happens only while the step is unfinished. Nothing here unregisters it, so
        // OnStartSpawningObjects tests the flag again on every wave.
        if(!m_IsComplete)
        {
            MonoSingleton<SpawnManager>.Instance.OnWavesStarted.Register(OnStartSpawningObjects, this);
        }
    }

    public void StartFTUE()
    {
        ShowOpenUpgradeBubble();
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

    private void OnStartSpawningObjects()
    {
        if (!m_IsComplete)
        {
            // Example: one prestige done, an unlock price of 10 and 12 prestige points make both
            // tests true, so a start is requested. With 9 points nothing happens until a later
            // wave start.
            bool HasDonePrestige = MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige >= 1;
            int UnlockPrice = MonoSingleton<BuffManager>.Instance.GetUnlockBuffPrice();
            bool CanAffordUnlock = MonoSingleton<CurrencyManager>.Instance.PrestigePoint >= UnlockPrice;
            if (HasDonePrestige && CanAffordUnlock)
            {
                MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
            }
        }
    }

    private void ShowOpenUpgradeBubble()
    {
        // The blocker is removed only in Complete, after the advice bubble closes, so the back
        // button stays blocked across both bubbles.
        BackButtonManager.AddBackButtonBlocker(this);
        string Text1 = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_ARTIFACT_OPEN_UPGRADE_0");

        string[] Texts = new string[1] { Text1 };

        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = Texts,
            m_Position = TextBubblePosition.Bottom,
            m_RequestNameIndex = -1,
            m_OnClose = (bubbleInfo) =>
                                {
                                    // The buff section is opened when the first bubble closes, so
                                    // the advice bubble shown next appears over it.
                                    MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetPanelOpenState(true,
                                                                                                          UpgradeScreen.
                                                                                                              UpgradeSection.
                                                                                                              Buff, -1, false, true);
                                    AdviceArtifactChoiceBubble();
                                }
        };

        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    private void AdviceArtifactChoiceBubble()
    {
        string Text1 = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_ARTIFACT_ADVICE_0");
        string Text2 = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_ARTIFACT_ADVICE_1");

        string[] Texts = new string[2] { Text1, Text2 };

        BubbleScreenManager.TextBubbleCreationInfo CreationInfo = new BubbleScreenManager.TextBubbleCreationInfo()
        {
            m_Texts = Texts,
            m_Position = TextBubblePosition.Bottom
            ,
            m_OnSlideDisplay = (int slideNb) =>
            {
            },
            m_OnClose = (bubbleInfo) =>
                                {
                                    MonoSingleton<GameManager>.Instance.m_UpgradeScreen.ChangeSection(UpgradeScreen.UpgradeSection.Buff, -1, false);

                                    Complete();
                                }
        };

        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(CreationInfo);
    }

    private void Complete()
    {
        // Listeners are notified before the flag changes. The event is sent only if the flag was
        // still false, which means only on the first completion.
        m_OnFTUEOverDel(this);
        if(!m_IsComplete)
        {
            SendEvent();
        }
        m_IsComplete = true;
        BackButtonManager.RemoveBackButtonBlocker(this);
    }

    /// <summary>
    /// Editor context-menu entry that clears only the completion flag.
    /// </summary>
    [ContextMenu("ResetFTUE")]
    public void ResetFTUE()
    {
        m_IsComplete = false;
    }
}
