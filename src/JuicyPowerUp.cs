using FrimaEngine;
using UnityEngine;

public class JuicyPowerUp : BasePowerUp
{
    #region methods
    /// <summary>
    /// Get Multiplier
    /// </summary>
    /// <returns></returns>
    public float GetMultiplier()
    {
        return MonoSingleton<FormulaManager>.Instance.GetFloatValue(m_CurveId, ECurveProperty.MULTIPLIER, MonoSingleton<UpgradeManager>.Instance.GetObjectLevel(m_CurveId));
    }

    /// <summary>
    /// Start Power up
    /// </summary>
    protected override void StartPowerUp()
    {
        base.StartPowerUp();
    }

    /// <summary>
    /// Stop Power up
    /// </summary>
    protected override void StopPowerUp()
    {
        base.StopPowerUp();
    }

    #endregion
}
