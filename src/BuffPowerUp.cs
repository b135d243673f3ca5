/*
 * Adds each buff in m_BuffList as a temporary buff at the current upgrade level when the power-up
 * starts, and removes them when it stops or is disposed.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class BuffPowerUp : BasePowerUp
{
    public List<Buff> m_BuffList;
    #region inherit methods
    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
        // Checked because disposal can run after the buff manager is gone; StopPowerUp has no such
        // guard.
        if (MonoSingleton<BuffManager>.IsInstantiated)
        {
            for (int i = 0; i < m_BuffList.Count; ++i)
                MonoSingleton<BuffManager>.Instance.RemoveTemporaryBuff(m_BuffList[i]);
        }
        base.Dispose();
    }
    /// <summary>
    /// Start power up
    /// </summary>
    protected override void StartPowerUp()
    {
        base.StartPowerUp();

        // The level is read once at start, so an upgrade during the activation does not change the
        // buffs already added.
        int lLevel = MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId);
        for (int i = 0; i < m_BuffList.Count; ++i)
            MonoSingleton<BuffManager>.Instance.AddTemporaryBuff(m_BuffList[i], lLevel);
    }
    /// <summary>
    /// Stop power up
    /// </summary>
    protected override void StopPowerUp()
    {
        base.StopPowerUp();
        for (int i = 0; i < m_BuffList.Count; ++i)
            MonoSingleton<BuffManager>.Instance.RemoveTemporaryBuff(m_BuffList[i]);
    }

    #endregion
}
