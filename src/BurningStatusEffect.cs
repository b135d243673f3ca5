/*
 * Burning makes a mob run fast along a wandering heading for a random 2 to 4 seconds, spreads to
 * up to three mobs within 5 units, and removes poison, freeze and electric effects from the same
 * mob. On attach it picks a random base heading and a random phase. On each tick with control,
 * DoMove bends that heading by a swinging angle and raises the mob's speed. A kill made by a
 * finger sets every mob in a wider area burning.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class BurningStatusEffect : ActiveStatusEffect
{
    #region Data

    private float m_RandomConst;

    private float m_AngleRange = 60.0f;

    private static string m_FireSoundString = ESFXs.ono_mobs_fire.ToString();

    #endregion

    #region MonoBehavior methods

    public override void OnBehaviorAttached()
    {
        // Set before the base call so that ActiveStatusEffect registers the effect as a move
        // controller with BURNING priority.
        m_Status = MobStatus.Burning;
        m_ControlPriority = StatusEffectControlPriority.BURNING;
        m_FX = EFX.MOB_BURNING;
        m_IsAccessingControl = true;
        base.OnBehaviorAttached();

        m_Forward.x = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_Forward.z = UnityEngine.Random.Range(-1.0f, 1.0f);
        m_Forward.Normalize();

        // A random phase offset, so that different burning mobs do not swing in step.
        m_RandomConst = UnityEngine.Random.Range(0.0f, 1000.0f);

        m_StatusEndTimer = UnityEngine.Random.Range(2.0f, 4.0f);

        m_UpdateTimer = 0.3f;

        m_IsContagious = true;
        m_EffectToPropagate = MobStatus.Burning;
        m_ChanceToSpread = 1.0f;
        m_MaxMobSpread = 3;
        m_SpreadRange = 5.0f;

        m_RemoveHPPercentPerSec = 0.0f;

        m_DieAfterEffect = false;

        m_Curable = true;

        m_Mob.RemoveStatusEffect(MobStatus.Poisoned);
        m_Mob.RemoveStatusEffect(MobStatus.Freeze);
        m_Mob.RemoveStatusEffect(MobStatus.Electric);
    }

    public override void OnBehaviorDetached()
    {
        base.OnBehaviorDetached();
    }

    protected override void OnGotControl()
    {
        base.OnGotControl();

        MonoSingleton<CrowdSFXManager>.Instance.PlaySFX(m_FireSoundString);
    }

    protected override void OnLostControl()
    {
        base.OnLostControl();
    }

    protected override void UpdateStatusEffect()
    {
        base.UpdateStatusEffect();
    }

    protected override void DoMove()
    {
        base.DoMove();

		// The angle is in radians and swings within plus or minus m_AngleRange degrees; for
		// example, a sine of 0.5 gives 30 degrees, which is about 0.524 radians.
		float oscillateAngle = 0.017453292f * Mathf.Sin(m_StatusEndTime + m_RandomConst) * m_AngleRange;
		Vector3 naveAngle = new Vector3(m_Forward.x * Mathf.Cos(oscillateAngle) - m_Forward.z * Mathf.Sin(oscillateAngle), 0, m_Forward.x * Mathf.Sin(oscillateAngle) - m_Forward.z * Mathf.Cos(oscillateAngle));

        m_Mob.m_MovementModifier += naveAngle;

        m_Mob.m_CurrentSpeed += 16.0f;
    }

    protected override BaseStatusEffect SpreadEffectOnMob(Mob aMob)
    {
        BaseStatusEffect burningEffect = base.SpreadEffectOnMob(aMob);
        if (burningEffect != null)
        {
            // The new effect inherits this effect's spread count.
            burningEffect.MobSpread = m_MobSpread;
        }
        return null;
    }

    protected override void OnStatusEffectEnd()
    {
        base.OnStatusEffectEnd();
    }

    public override void OnKillMob(bool aFromFinger)
    {
        if (aFromFinger == true)
        {
            // The radius is twice the spread range (10 world units here), converted to grid units,
            // and each mob returned gets this status.
            List<Mob> surroundingMobs = m_GridManager.GetSurroundingMobs(m_Mob, m_GridManager.WorldToGrid(m_SpreadRange * 2.0f), true);
            if (surroundingMobs != null)
            {
                for (int i = 0; i < surroundingMobs.Count; ++i)
                {
                    surroundingMobs[i].AddStatusEffect(m_Status);
                }
            }
        }
        base.OnKillMob(aFromFinger);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }

    #endregion
}
