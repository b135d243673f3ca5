using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
///     Config for frenzy mechanic.
/// </summary>
public class FrenzyConfig : ScriptableObject {
    /// <summary>
    ///     Maximum amount of rage the gauge can hold.
    /// </summary>
    public float m_MaxRage;

    /// <summary>
    ///     Duration of the Frenzy activation.
    /// </summary>
    public float m_Duration;

    /// <summary>
    ///     Multiplier for the juice given while frenzy activated.
    /// </summary>
    public float m_Multiplier;

    /// <summary>
    ///     List of frenzy levels.
    /// </summary>
    public List<FrenzyLevel> m_FrenzyLevels;

    /// <summary>
    /// Multiplier of Mobs Animations Speed when the Frenzy is activated.
    /// </summary>
    public float m_MobAnimSpeedMultiplier;

    /// <summary>
    /// Mobiplier of Mobs Positions Lerp Ratios when the Frenzy is activated (1 => Faster, 0 => Unchanged).
    /// </summary>
    public float m_MobMoveSpeedMultiplier;

    /// <summary>
    /// Multiplier of CameraShake Intensity when the Frenzy is activated.
    /// </summary>
    public float m_CameraShakeMultiplier;

    /// <summary>
    /// Multiplier of Mobs Spawn Timers when the Frenzy is activated (1 => Faster, 0 => Unchanged).
    /// </summary>
    public float m_SpawnSpeedMultiplier;

    /// <summary>
    /// Music Pitch Modifier when Frenzy begins 
    /// </summary>
    public float m_MusicPitchMultiplier;
}

/// <summary>
///     Configuration of the frenzy level behaviour.
/// </summary>
[Serializable]
public class FrenzyLevel {
    /// <summary>
    ///     Amount of lightning given for each kill.
    /// </summary>
    public int m_RagePerKill = 1;

    /// <summary>
    ///     Number of kills needed to reach the next level.
    /// </summary>
    public int m_KillsToReachLevel = 1;

    /// <summary>
    ///     Time before loosing kill counter.
    /// </summary>
    public float m_DegenDelay = 1;

    /// <summary>
    ///     Number of kills lost when degen delay is elapsed.
    /// </summary>
    public int m_DegenKillLost = 1;
}
