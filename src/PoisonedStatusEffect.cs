/*
 * Poison lasts 5 seconds and makes a mob sway: DoMove steers along a heading whose x part swings
 * with a cosine while its z part stays at 1 before normalizing. It removes burning, freeze and
 * electric effects and plays the idle animation while in control.
 */
using UnityEngine;

public class PoisonedStatusEffect : ActiveStatusEffect
{
    #region Data

    private float m_Time;

    #endregion

    #region MonoBehavior methods

    public override void OnBehaviorAttached()
    {
        m_Status = MobStatus.Poisoned;
        m_ControlPriority = StatusEffectControlPriority.POISONED;
        m_FX = EFX.NONE;
        m_StatusEndTimer = 5.0f;
        m_IsAccessingControl = true;
        m_Forward = m_Mob.transform.forward;

        base.OnBehaviorAttached();

        m_IsContagious = false;

        m_DieAfterEffect = false;

        m_Curable = true;

        m_Mob.RemoveStatusEffect(MobStatus.Burning);
        m_Mob.RemoveStatusEffect(MobStatus.Freeze);
        m_Mob.RemoveStatusEffect(MobStatus.Electric);
    }

    protected override void OnGotControl()
    {
        base.OnGotControl();
        m_MobAnimation = MobAnimation.Idle;
    }

    protected override void Clean()
    {
        base.Clean();
    }

    protected override void DoMove()
    {
        base.DoMove();
        m_Time += Time.deltaTime * 2.0f;

        m_Forward = m_Mob.transform.forward;
        // The cosine of the accumulated time gives the sway. At time 0 with a flat forward vector,
        // the result is (1, 0, 1), normalized to about (0.707, 0, 0.707), then scaled by 2 times
        // deltaTime.
        m_Forward.x = Mathf.Cos(m_Time);
        m_Forward.z = 1;
        m_Forward.Normalize();
        m_Mob.m_MovementModifier += m_Forward * 2.0f * Time.deltaTime;
    }

    #endregion
}
