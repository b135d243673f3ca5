/*
 * Drives the mega boss tutorial: a text bubble before the fight, a tapping-finger hint on the
 * boss, and a second bubble once the fight ends. Events from MainManager, SpawnManager and
 * GameManager feed private handlers that coordinate through the m_Is flags. The game is paused
 * while the before bubble is still up at wave entry and while the after bubble is up. Closing the
 * after bubble completes the step, which unregisters every handler, saves and raises the step
 * event. Only the completion flag is saved.
 */
using UnityEngine;
using System.Collections;
using FrimaEngine;

[System.Serializable]
public class FTUEMegaBoss : FTUEBaseStep, FTUE
{
    private bool m_IsComplete = false;
    private bool m_IsBeforeTextDisplayed = false;
    private bool m_IsAfterTextDisplayed = false;
    private bool m_IsFingerDisplayed = false;
    
    /// <summary>
    /// Number of seconds the finger hint stays up before UnfingerBossCoroutine hides it.
    /// </summary>
    public float m_FingerDisplayTimeInSec = 10;

    public bool IsComplete
    {
        get { return m_IsComplete; }
    }

    public bool IsEarlyGameFtue
    {
        get { return false; }
    }

    public void Save(System.IO.BinaryWriter aWriter)
    {
        aWriter.Write(m_IsComplete);
    }

    public void Load(System.IO.BinaryReader aReader, int aVersion)
    {
        // Saves older than version 2 carry no flag for this step, so it starts incomplete.
        if (aVersion >= 2)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
        else
        {
            m_IsComplete = false;
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
        // Reset flags just in case
        m_IsBeforeTextDisplayed = false;
        m_IsAfterTextDisplayed = false;
    }

    public void OnGameManagersCreated()
    {
        // A completed step subscribes to nothing, so none of the handlers below can fire.
        if (m_IsComplete == false)
        {
            MonoSingleton<MainManager>.Instance.m_OnTransitionToMegaBossStarted += OnTransitionToMegaBoss;
            MonoSingleton<SpawnManager>.Instance.EnterMegaBossWave.Register(OnEnterMegaBossWave, this);
            MonoSingleton<SpawnManager>.Instance.ExitMegaBossWave.Register(OnExitMegaBossWave, this);

            MonoSingleton<GameManager>.Instance.m_OnMegaBossEndedEvent.Register(OnMegabossEnded, this);
        }
    }

    public void StartFTUE()
    {
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
    }

    private void OnTransitionToMegaBoss()
    {
        // The flag is cleared when the bubble closes, so it only stops overlapping bubbles. A
        // later transition before completion shows the bubble again.
        if (!m_IsComplete && !m_IsBeforeTextDisplayed)
        {
            m_IsBeforeTextDisplayed = true;
            string message = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_MEGABOSS_BEFORE");
            BubbleScreenManager.TextBubbleCreationInfo info = new BubbleScreenManager.TextBubbleCreationInfo
            {
                m_Texts = new string[] { message },
                m_Position = TextBubblePosition.Bottom,
                m_OnClose = OnBeforeBubbleComplete
            };
            MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(info);
        }
    }

    private void OnEnterMegaBossWave()
    {
        if (!m_IsComplete
            && MonoSingleton<SpawnManager>.IsInstantiated
            && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig != null
            && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig.m_IsMegaBossWave == true)
        {
            // If the before bubble is still open when the wave starts, the game pauses until
            // OnBeforeBubbleComplete unpauses it with the same reason string. Otherwise the finger
            // is shown right away.
            if (m_IsBeforeTextDisplayed)
            {
                MonoSingleton<GameManager>.Instance.Paused(true, "FTUE-MegaBoss-Before");
            }
            else if (!m_IsFingerDisplayed)
            {
                FingerBoss();
            }
        }
    }

    private void OnBeforeBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnBeforeBubbleComplete;

        // Shows the finger once the text is closed, unless wave entry already showed it.
        if (!m_IsFingerDisplayed)
        {
            FingerBoss();
        }

        m_IsBeforeTextDisplayed = false;
        MonoSingleton<GameManager>.Instance.Paused(false, "FTUE-MegaBoss-Before");
    }

    private void FingerBoss()
    {
        MegaBossMonster megaBoss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveMegaBossMonster();

        // With no active mega boss, nothing is shown and m_IsFingerDisplayed stays false, so a
        // later call can try again.
        if (megaBoss == null)
        {
            return;
        }

        FingerScreenInfo fingerInfo = new FingerScreenInfo(EFingerType.SpammingFinger, Camera.main, megaBoss.transform, 135, false);
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), fingerInfo);
        m_IsFingerDisplayed = true;

        // The coroutine is started by name so that StopCoroutine("UnfingerBossCoroutine") in
        // OnMegabossEnded and OnExitMegaBossWave can cancel it.
        base.StartCoroutine("UnfingerBossCoroutine");
    }

    private IEnumerator UnfingerBossCoroutine()
    {
        yield return new WaitForSeconds(m_FingerDisplayTimeInSec);
        UnfingerBoss();
    }

    private void UnfingerBoss()
    {
        // The flag check makes this do nothing when the finger is already hidden, for example by
        // the wave exit before the timer ran out.
        if (m_IsFingerDisplayed)
        {
            MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
            m_IsFingerDisplayed = false;
        }
    }

    private void OnMegabossEnded(bool a_IsWin)
    {
        // a_IsWin is not read, so the after bubble appears whether the fight was won or lost.
        // m_IsAfterTextDisplayed limits it to once while it is open.
        if (!m_IsComplete
            && MonoSingleton<SpawnManager>.IsInstantiated
            && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig != null
            && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig.m_IsMegaBossWave == true
            && !m_IsAfterTextDisplayed)
        {
            m_IsAfterTextDisplayed = true;

            // Removes the finger and stops its timer before the bubble opens, so the timer cannot
            // fire later.
            if (m_IsFingerDisplayed)
            {
                base.StopCoroutine("UnfingerBossCoroutine");
                UnfingerBoss();
            }

            string message = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_MEGABOSS_AFTER");
            BubbleScreenManager.TextBubbleCreationInfo info = new BubbleScreenManager.TextBubbleCreationInfo
            {
                m_Texts = new string[] { message },
                m_Position = TextBubblePosition.Bottom,
                m_OnClose = OnAfterBubbleComplete
            };
            MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(info);
            MonoSingleton<GameManager>.Instance.Paused(true, "FTUE-MegaBoss-After");
        }
    }

    private void OnExitMegaBossWave()
    {
        if (!m_IsComplete && m_IsFingerDisplayed)
        {
            base.StopCoroutine("UnfingerBossCoroutine");
            UnfingerBoss();
        }
    }

    public void Complete()
    {
        if (!IsComplete)
        {
            // Each unsubscribe is skipped when its manager is not instantiated, so completion does
            // not touch that manager.
            if (MonoSingleton<MainManager>.IsInstantiated)
            {
                MonoSingleton<MainManager>.Instance.m_OnTransitionToMegaBossStarted -= OnTransitionToMegaBoss;
            }
            if (MonoSingleton<SpawnManager>.IsInstantiated)
            {
                MonoSingleton<SpawnManager>.Instance.EnterMegaBossWave.Unregister(OnEnterMegaBossWave);
                MonoSingleton<SpawnManager>.Instance.ExitMegaBossWave.Unregister(OnExitMegaBossWave);
            }
            if (MonoSingleton<GameManager>.IsInstantiated)
            {
                MonoSingleton<GameManager>.Instance.m_OnMegaBossEndedEvent.Unregister(OnMegabossEnded);
            }

            m_IsComplete = true;
            // The flag is set before saving so that the saved data marks the step complete.
            MonoSingleton<FTUEManager>.Instance.Save();
            SendEvent();
        }
    }

    private void OnAfterBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnAfterBubbleComplete;
        // The unpause uses the same reason string as the pause in OnMegabossEnded. Complete then
        // ends the step.
        MonoSingleton<GameManager>.Instance.Paused(false, "FTUE-MegaBoss-After");
        m_IsAfterTextDisplayed = false;
        Complete();
    }
}
