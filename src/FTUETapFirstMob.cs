/*
 * Early-game tutorial that shows a tapping finger over a random mob after the first mob spawns. It
 * ends once the player holds more than one unit of juice or the face level is above 1. OnMobSpawn
 * arms a 4 second timer, and Update shows the finger when it expires and then tracks that mob
 * through OnUpdate. When the mob dies or finishes, the finger is removed, and the step either
 * completes or waits for the next first-mob spawn. Completion is saved through FTUEManager.
 */
using UnityEngine;

using System;
using System.IO;

using FrimaEngine;

[Serializable]
public class FTUETapFirstMob : UnityBehaviour, FTUE
{
    private bool m_IsComplete;
    private bool m_RequireFinger;

    private Mob m_Mob;
    private FingerScreenInfo m_fingerInfo;
    /// <summary>
    /// Wall-clock time after which Update shows the finger. MaxValue means never, which ResetGame
    /// and Complete both set.
    /// </summary>
    private DateTime m_WhenToDisplay;

    private System.Action<FTUE> m_OnFTUEOverDel = (val) => { };

    #region FTUE implementation
    public bool IsComplete
    {
        get { return m_IsComplete; }
    }

    public bool IsEarlyGameFtue
    {
        get { return true; }
    }

    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_IsComplete);
    }

    public void Load(BinaryReader aReader, int aVersion)
    {
        // Only saves of version 9 or newer contain the flag; older saves leave the current value.
        if (aVersion >= 9)
        {
            m_IsComplete = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_IsComplete = false;
        m_RequireFinger = false;
        m_WhenToDisplay = new DateTime(DateTime.MaxValue.Ticks);
    }

    public void OnGameManagersCreated()
    {
        if (!m_IsComplete)
        {
            MonoSingleton<SpawnManager>.Instance.OnFirstMobSpawned.Register(OnMobSpawn, this);
            CheckPassedWave();
        }
    }

    public void StartFTUE()
    {
        if (!IsComplete)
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
    #endregion

    private void CheckPassedWave()
    {
        if (MonoSingleton<LevelManager>.Instance.FaceLevel > 1)
        {
            Complete();
        }
    }

    private void OnMobSpawn()
    {
        CheckPassedWave();
        // Arms the finger only while a wave config exists. For example, a spawn at 12:00:00 lets
        // Update show the finger from 12:00:04.
        if (!m_IsComplete && MonoSingleton<SpawnManager>.IsInstantiated && MonoSingleton<SpawnManager>.Instance.CurrentWaveConfig != null)
        {
            m_RequireFinger = true;
            m_WhenToDisplay = DateTime.Now + TimeSpan.FromSeconds(4);
        }
    }

    private void OnExitBossWave()
    {
        DestroyFinger();
    }

    public void Update()
    {
        // If no mob exists yet, m_RequireFinger stays set and the next frame retries. The juice
        // check below can still end the step meanwhile.
        if (m_RequireFinger && m_WhenToDisplay < DateTime.Now)
        {
            Mob mob = MonoSingleton<MobManager>.Instance.GetRandomMob();
            if (mob != null)
            {
                m_RequireFinger = false;
                ShowFinger();
            }

            // More than one unit of juice means the player already earned currency, so the
            // tutorial ends.
            if (MonoSingleton<CurrencyManager>.Instance.JuiceQuantity > new MobUnit(1, 0))
            {
                Complete();
            }
        }
        else if (MonoSingleton<SpawnManager>.IsInstantiated && !m_IsComplete && m_Mob != null)
        {
            OnUpdate();
        }
    }

    private void ShowFinger()
    {
        m_Mob = MonoSingleton<MobManager>.Instance.GetRandomMob();

        if (m_Mob == null) { return; }

        m_fingerInfo = new FingerScreenInfo(EFingerType.SpammingFinger, Camera.main, m_Mob.transform, -1, true);
        m_fingerInfo.mActivateBlockers = false;
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), m_fingerInfo);
    }

    private void OnUpdate()
    {
        if (m_fingerInfo != null)
        {
            // The finger follows one mob. Once that mob is null, dying or finished, the finger is
            // removed and the outcome is decided from the player's juice.
            if (m_Mob == null || m_Mob.Dying || m_Mob.Finished)
            {
                DestroyFinger();
                m_fingerInfo = null;
                m_Mob = null;

                if (MonoSingleton<CurrencyManager>.Instance.JuiceQuantity > new MobUnit(1, 0))
                {
                    Complete();
                }
                else
                {
                    // Waits for the next first-mob spawn so the timer can be armed again.
                    MonoSingleton<SpawnManager>.Instance.OnFirstMobSpawned.Register(OnMobSpawn, this);
                }
            }
        }
    }

    public void Complete()
    {
        // Listener calls and finger cleanup run on every call; setting the flag and saving happen
        // only on the first.
        m_OnFTUEOverDel(this);

        DestroyFinger();

        m_fingerInfo = null;
        m_Mob = null;
        m_WhenToDisplay = new DateTime(DateTime.MaxValue.Ticks);

        if (!IsComplete)
        {
            m_IsComplete = true;
            MonoSingleton<FTUEManager>.Instance.Save();

            m_fingerInfo = null;
            m_Mob = null;
        }
    }

    private void DestroyFinger()
    {
        if (m_fingerInfo != null)
        {
            m_fingerInfo.Clean();
        }

        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
    }
}
