using UnityEngine;

/// <summary>
/// Adds no behavior of its own. Both overrides only call the base.
/// </summary>
public class FrenzyPowerUp : BasePowerUp
{
    #region inherit methods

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
