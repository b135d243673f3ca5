using System;
using System.IO;
using FrimaEngine;
using UnityEngine;


/// <summary>
/// Tracks active duration, cooldown and idle time. Subclasses hook StartPowerUp, StopPowerUp and
/// UpdateActivePowerup.
/// </summary>
public abstract class BasePowerUp : UpgradableConfig
{
    #region Member Variables
    public FrimaEvent<EPowerUp> OnPowerUpStarted;
    public FrimaEvent<EPowerUp> OnPowerUpStopped;

    public EPowerUp m_PowerUpType;

    /// <summary>
    /// Runtime state is kept out of Unity serialization. Cooldown data persists only through
    /// SaveGameData.
    /// </summary>
    [NonSerialized]
    private bool m_IsPaused;
    [NonSerialized]
    private bool m_IsActive;
    [NonSerialized]
    private bool m_IsCooldown;
    [NonSerialized]
    protected bool m_IsFairyPowerUp;
    [NonSerialized]
    private float m_CurrentDuration;
    [NonSerialized]
    private float m_CurrentDurationMax;
    [NonSerialized]
    private float m_CurrentCooldownMax;
    [NonSerialized]
    private float m_RemainingCooldown;
    [NonSerialized]
    private float m_ReadyToUseDuration;
    #endregion
    #region Accessor

    /// <summary>
    /// if true this powerup is active
    /// </summary>
    public bool IsActive
    {
        get
        {
            return m_IsActive;
        }
    }
    
    /// <summary>
    /// if true this powerup is on cooldown
    /// </summary>
    public bool IsCooldown
    {
        get { return m_IsCooldown; }
    }

    /// <summary>
    /// if true this powerup is fairy
    /// </summary>
    public bool IsFairyPowerUp
    {
        get { return m_IsFairyPowerUp; }
    }

    /// <summary>
    /// the powerup has a cooldown so it s cannot be used before the end
    /// </summary>
    public float Cooldown
    {
        get { return m_RemainingCooldown; }
    }

    /// <summary>
    /// ready to use duration max
    /// </summary>
    public float CooldownMax
    {
        get { return m_CurrentCooldownMax; }
    }

    public float CooldownPercent
    {
        // Percent of the cooldown still remaining: 30 of 120 gives 25.
        get { return Cooldown / CooldownMax * 100; }
    }

    /// <summary>
    /// ready to use duration
    /// </summary>
    public float ReadyToUseDuration
    {
        get { return m_ReadyToUseDuration; }
    }

    /// <summary>
    /// use the current duration
    /// </summary>
    public float Duration
    {
        get { return m_CurrentDuration; }
    }

    /// <summary>
    /// use the duration max
    /// </summary>
    public float DurationMax
    {
        get { return m_CurrentDurationMax; }
    }

    #endregion
    #region inherit methods
    /// <summary>
    /// Init
    /// </summary>
    public virtual void Init()
    {
        m_IsActive = false;
    }
    /// <summary>
    /// Dispose
    /// </summary>
    public virtual void Dispose()
    {
        m_IsActive = false;
    }
    /// <summary>
    /// Cloud save data
    /// </summary>
    /// <param name="iNo"></param>
    /// <returns></returns>
    public int CloudSaveData(int iNo)
    {
        // Returns the slot index unchanged, and nothing is written.
        return iNo;
    }
    /// <summary>
    /// Cloud load data
    /// </summary>
    /// <param name="iNo"></param>
    /// <returns></returns>
    public int CloudLoadData(int iNo)
    {
        return iNo;
    }

    /// <summary>
    /// Save game data
    /// </summary>
    /// <param name="a_BinWrite"></param>
    public void SaveGameData(BinaryWriter a_BinWriter)
    {
        // LoadGameData reads these four values in this exact order. Duration is not saved, so an
        // active run is not restored.
        a_BinWriter.Write(m_IsCooldown);
        a_BinWriter.Write(m_RemainingCooldown);
        a_BinWriter.Write(m_CurrentCooldownMax);
        a_BinWriter.Write(m_ReadyToUseDuration);
    }
    /// <summary>
    /// Load game data
    /// </summary>
    /// <param name="a_BinRead"></param>
    /// <param name="a_Version"></param>
    public void LoadGameData(BinaryReader a_BinReader, int a_Version)
    {
        m_IsCooldown = a_BinReader.ReadBoolean();
        // Version 0 stored an Int64 timestamp here instead of the remaining cooldown. It is read
        // to keep the stream aligned, and the cooldown starts at zero.
        if (a_Version == 0)
        {
            m_RemainingCooldown = 0.0f;
            DateTime.FromBinary(a_BinReader.ReadInt64()); // Read but not used
        }
        else
        {
            m_RemainingCooldown = a_BinReader.ReadSingle();
        }
        m_CurrentCooldownMax = a_BinReader.ReadSingle();
        m_ReadyToUseDuration = a_BinReader.ReadSingle();

        // A non-positive remaining cooldown means the powerup is ready again.
        if (m_RemainingCooldown <= 0)
        {
            m_RemainingCooldown = 0.0f;
            m_IsCooldown = false;
        }
    }
    /// <summary>
    /// clean data for app version upgrade
    /// </summary>
    /// <param name="a_StartingVersion"></param>
    /// <param name="a_TargetVersion"></param>
    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            m_IsCooldown = false;
            m_RemainingCooldown = 0.0f;
            m_CurrentDurationMax = 0.0f;
            m_CurrentCooldownMax = 0.0f;
            m_ReadyToUseDuration = 0.0f;
        }
    }
    /// <summary>
    /// attempt to activate this powerup
    /// </summary>
    public void Activate()
    {
        // Ignored while active or on cooldown. The cooldown starts now but only counts down once
        // the active phase ends.
        if (m_IsActive || m_IsCooldown)
            return;

        // Duration and cooldown come from the curves at the current upgrade level.
        m_CurrentDurationMax = m_CurrentDuration = MonoSingleton<FormulaManager>.Instance.GetFloatValue(m_CurveId, ECurveProperty.DURATION, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));
        m_CurrentCooldownMax = MonoSingleton<FormulaManager>.Instance.GetFloatValue(m_CurveId, ECurveProperty.COOLDOWN, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));
        m_RemainingCooldown = m_CurrentCooldownMax;
        m_IsCooldown = true;
        m_IsActive = true;
        m_IsFairyPowerUp = false;

        StartPowerUp();
    }
    /// <summary>
    /// Activate Fairy
    /// </summary>
    /// <param name="aDuration"></param>
    public void ActivateFairy(float aDuration)
    {
        // A fairy activation ignores any cooldown and starts none. The caller supplies the
        // duration.
        if (m_IsActive)
            return;

        m_CurrentDurationMax = m_CurrentDuration = aDuration;
        m_IsActive = true;
        m_IsFairyPowerUp = true;

        StartPowerUp();
    }
    /// <summary>
    /// attempt to reset the cooldown
    /// </summary>
    public void ResetCooldown()
    {
        if (m_IsCooldown)
            CooldownCompleted();
    }
    /// <summary>
    /// attempt to decrease the cooldown
    /// </summary>
    /// <param name="a_DecInSec"></param>
    public void DecreaseCooldown(float a_DecInSec)
    {
        if (m_IsCooldown)
        {
            m_RemainingCooldown -= a_DecInSec;
            if (m_RemainingCooldown <= 0.0f)
                CooldownCompleted();
        }
    }
    /// <summary>
    /// Duration complet
    /// </summary>
    private void DurationCompleted()
    {
        m_IsActive = false;
        m_IsFairyPowerUp = false;

        StopPowerUp();
    }
    /// <summary>
    /// Cooldown complete
    /// </summary>
    private void CooldownCompleted()
    {
        m_IsCooldown = false;
        m_RemainingCooldown = 0.0f;
        // After a fairy activation the ready-to-use time is kept rather than reset.
        if (!m_IsFairyPowerUp)
        {
            m_ReadyToUseDuration = 0.0f;
        }
    }

    public virtual void UpdateActivePowerup()
    {
    }

    public void UpdatePowerUp(float aDeltaTime)
    {
        if (MonoSingleton<GameManager>.IsInstantiated && m_IsActive && !MonoSingleton<GameManager>.Instance.IsGamePaused)
        {
            // When the duration runs out, UpdateActivePowerup still runs once more on this frame
            // after DurationCompleted.
            m_CurrentDuration -= aDeltaTime;
            if (m_CurrentDuration <= 0.0f)
            {
                DurationCompleted();
            }

            UpdateActivePowerup();
        }
        
        if (m_IsCooldown)
        {
            // The cooldown ticks only while inactive, or during a fairy run, so a fairy run does
            // not stall a pending cooldown.
            if ((!m_IsActive || m_IsFairyPowerUp) && MonoSingleton<GameManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.IsGamePaused)
            {
                m_RemainingCooldown -= aDeltaTime;
                if (m_RemainingCooldown <= 0.0f)
                {
                    CooldownCompleted();
                }
            }
        }

        // Accumulates idle time while the powerup is ready and unused.
        if (MonoSingleton<GameManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.IsGamePaused && !m_IsCooldown && !m_IsActive && !m_IsFairyPowerUp)
        {
            m_ReadyToUseDuration += Time.deltaTime;
        }
    }

    public void Pause()
    {
        if (m_IsActive)
            m_IsPaused = true;
    }

    public void Resume()
    {
        if (m_IsActive && m_IsPaused)
            m_IsPaused = false;
    }
    /// <summary>
    /// Start PowerUp
    /// </summary>
    protected virtual void StartPowerUp()
    {
        // Subclasses call the base first, so listeners are notified before the subclass effect
        // starts.
        OnPowerUpStarted.Invoke(m_PowerUpType);
    }
    /// <summary>
    /// Stop PowerUp
    /// </summary>
    protected virtual void StopPowerUp()
    {
        OnPowerUpStopped.Invoke(m_PowerUpType);
    }

    public virtual void OnGamePause()
    {
    }

    public virtual void OnGameUnpause()
    {
    }
    /// <summary>
    /// Clean Up before scene closure
    /// </summary>
    public virtual void CleanupBeforeSceneClosure()
    {
        
    }

    #endregion
}
