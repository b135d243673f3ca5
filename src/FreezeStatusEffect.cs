/*
 * Freeze slows a mob for 6 seconds by dividing its current speed by 3 on every tick (9 becomes 3),
 * without taking movement control, and removes burning, poison and electric effects.
 */
using UnityEngine;

public class FreezeStatusEffect : BaseStatusEffect
{
    public override void OnBehaviorAttached()
    {
        m_Status = MobStatus.Freeze;
        m_FX = EFX.NONE;
        m_UpdateTimer = 0.5f;
        base.OnBehaviorAttached();

        m_StatusEndTimer = 6.0f;

        m_IsContagious = false;

        m_DieAfterEffect = false;

        m_Curable = true;

        m_Mob.RemoveStatusEffect(MobStatus.Burning);
        m_Mob.RemoveStatusEffect(MobStatus.Poisoned);
        m_Mob.RemoveStatusEffect(MobStatus.Electric);
    }

    public override void OnBehaviorTick()
    {
        base.OnBehaviorTick();
        m_Mob.m_CurrentSpeed /= 3.0f;
    }
}
