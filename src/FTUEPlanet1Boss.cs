/*
 * Runs the first boss tutorial on planet 1. When a boss wave starts, it asks FTUEManager to start
 * the step, which shows two image pages and a helper bubble while the game is paused, then a
 * tapping-finger hint on the boss. Update polls the boss's health each frame, and the step
 * completes once health drops to three quarters or less. It also completes at load when the face
 * level is already above 7. m_TextShown is saved apart from completion, so a restarted step skips
 * straight to the finger.
 */
using System;
using System.IO;
using UnityEngine;
using FrimaEngine;

[System.Serializable]
public class FTUEPlanet1Boss : UnityBehaviour, FTUE
{
    private bool m_IsComplete;
    bool m_TextShown;

    /// <summary>
    /// Starting with a no-op delegate means invoking it never hits null. UnregisterOnFTUEOver
    /// cannot remove this entry.
    /// </summary>
    private System.Action<FTUE> m_OnFTUEOverDel = delegate(FTUE val) { };

    public bool IsComplete
    {
        get { return m_IsComplete; }
    }

    public bool IsEarlyGameFtue
    {
        get { return true; }
    }

    /// <summary>
    /// The write order must match the read order in Load.
    /// </summary>
    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsComplete);
        aWriter.Write(m_TextShown);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        // Saves older than version 1 read nothing and leave both flags at their current values.
        if (aVersion >= 1)
        {
            m_IsComplete = aReader.ReadBoolean();
            m_TextShown = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
        m_TextShown = false;
    }

    public void OnGameManagersCreated()
    {
        if (m_IsComplete == false)
        {
            MonoSingleton<SpawnManager>.Instance.SpawnBossEvent.Register(OnEnterBossWave, this);
            MonoSingleton<SpawnManager>.Instance.ExitBossWave.Register(OnExitBossWave, this);
            CheckPassedWave();
        }
    }

    public void StartFTUE()
    {
        // Only the first start shows the pages, sets IsGrinding on SpawnManager and pauses. Later
        // starts only show the finger.
        if (!m_TextShown)
        {
            m_TextShown = true;

            MonoSingleton<SpawnManager>.Instance.IsGrinding = true;

            string[] stringList = new string[2];
            stringList[0] = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_INTRO_B");
            stringList[1] = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_INTRO_A");

            string[] textureList = new string[2];
            textureList[0] = "GenericUI/HD/StillFrames/Tuto_img_07_UI";
            textureList[1] = "GenericUI/HD/StillFrames/Tuto_img_08_UI";

            // OnBubbleComplete runs when these pages close and chains the helper bubble, whose
            // close unpauses the game.
            MonoSingleton<BubbleScreenManager>.Instance.ShowTextImageBubble(stringList, textureList, null, OnBubbleComplete);
            MonoSingleton<GameManager>.Instance.Paused(true, "FTUE-Planet1Boss");
        }
        else
        {
            ShowFinger();
        }
    }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel += aCallback;
    }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    {
        m_OnFTUEOverDel -= aCallback;
    }

    private void CheckPassedWave()
    {
        // A face level of 8 or higher counts as already past the boss, so the step completes
        // without showing anything.
        if (MonoSingleton<LevelManager>.Instance.FaceLevel > 7)
            Complete();
    }

    private void OnEnterBossWave()
    {
        if (!m_IsComplete
            && MonoSingleton<SpawnManager>.IsInstantiated
            && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig != null
            && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig.m_IsBossWave == true)
        {
            MonoSingleton<FTUEManager>.Instance.RequestStartFTUE(this, 0);
        }
    }

    private void OnExitBossWave()
    {
        // Hides the finger on wave exit, even when the step is not complete.
        DestroyFinger();
    }

    public void Update()
    {
        if (MonoSingleton<SpawnManager>.IsInstantiated)
        {
            // Health is read only while a boss wave is running and the step is open. If there is
            // no active boss, that frame is skipped.
            if (MonoSingleton<SpawnManager>.Instance.IsInBossWave
                && !m_IsComplete)
            {
                BossMonster boss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();
                if (boss != null)
                {
                    OnUpdate(boss.GetNormalizedHP());
                }
            }
        }
    }

    private void ShowFinger()
    {
        BossMonster boss = MonoSingleton<InterractiveObjectManager>.Instance.GetActiveBossMonster();

        if (boss == null) return;

        FingerScreenInfo fingerInfo = new FingerScreenInfo(EFingerType.SpammingFinger, Camera.main, boss.transform, -1, true);
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), fingerInfo);
    }

    private void OnUpdate(float aBossLifePercent)
    {
        // Completes at a normalized health of 0.75 or lower: 0.8 returns, while 0.75 completes.
        if (aBossLifePercent > 0.75f)
        {
            return;
        }
        Complete();
    }

    public void Complete()
    {
        // Listeners and finger hiding run on every call, but only the first call sets the flag and
        // saves.
        m_OnFTUEOverDel(this);

        DestroyFinger();
        if (!IsComplete)
        {
            m_IsComplete = true;

            MonoSingleton<FTUEManager>.Instance.Save();
        }
    }

    private static void DestroyFinger()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
    }

    private void OnBubbleComplete(BubbleScreenManager.TextImageBubbleInfo info)
    {
        info.m_OnClose -= OnBubbleComplete;

        var texts = new string[] 
        {
            MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_TUTORIAL_POPUP, "TUTORIAL_POPUP_FTUE_PLANET_1_FACE_6_BOSS_INTRO_C"),
        };

        var creationInfo = new BubbleScreenManager.TextBubbleCreationInfo
        {
            m_Texts = texts,
            m_Position = TextBubblePosition.Top,
            m_OnClose = OnHelperBubbleComplete
        };
        MonoSingleton<BubbleScreenManager>.Instance.ShowTextBubble(creationInfo);
    }

    private void OnHelperBubbleComplete(BubbleScreenManager.TextBubbleInfo info)
    {
        info.m_OnClose -= OnHelperBubbleComplete;

        ShowFinger();

        MonoSingleton<GameManager>.Instance.Paused(false, "FTUE-Planet1Boss");
    }
}
