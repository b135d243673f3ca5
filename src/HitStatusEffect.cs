/*
 * Hit is the reaction to a touch. On gaining control it plays the Hit animation and the hurt
 * sound, and it removes itself when that animation reports done, so it has no timer. A touch FX
 * spawns only at high mob quality and only when the mob is not burning. HitAgain restarts the
 * running Hit animation, which keeps the effect alive longer, only while the effect is attached,
 * in control and requesting control.
 */
using FrimaEngine;
using UnityEngine;

public class HitStatusEffect : ActiveStatusEffect
{
    #region Data

    private static string m_HurdSound = ESFXs.ono_mobs_hurt.ToString();

    #endregion

	#region MonoBehavior methods

	public override void OnBehaviorAttached()
    {
        m_Status = MobStatus.Hit;
        m_FX = EFX.NONE;
        m_ControlPriority = StatusEffectControlPriority.HIT;
        m_IsAccessingControl = true;
        m_UpdateTimer = 0.5f;
        base.OnBehaviorAttached();

        m_StatusEndTimer = -1.0f; // We need to manually exit it on OnHitAnimationDone

        m_IsContagious = false;

        m_DieAfterEffect = false;

        m_Curable = false;

        if (MonoSingleton<PlayerProfile>.Instance.Quality == PlayerProfile.MobQuality.HIGH && m_Mob.HasMobStatus(MobStatus.Burning) == false)
            MonoSingleton<FXManager>.Instance.SpawnFX(EFX.MOB_TOUCH, m_Mob.m_Position, null);
    }

    public override void OnBehaviorDetached()
    {
        m_IsAccessingControl = false;
        base.OnBehaviorDetached();
    }

    protected override void OnGotControl()
    {
        base.OnGotControl();

        // Subscribed on each control gain; both the handler and Clean unsubscribe, so no callback
        // outlives the effect.
        m_Mob.AnimationController.OnMobAnimationDone += OnHitAnimationDone;
        CurrentMobAnimation = MobAnimation.Hit;

        MonoSingleton<CrowdSFXManager>.Instance.PlaySFX(m_HurdSound);
    }

    public void HitAgain()
    {
        if(m_Attached == true && m_HasControl == true && m_IsAccessingControl == true)
        {
            // Restarts only when the mob is still playing this effect's animation.
            if(m_Mob.AnimationController.CurrentAnimation == CurrentMobAnimation)
            {
                m_Mob.AnimationController.RestartCurrentAnim();
            }
        }
    }

    private void OnHitAnimationDone(MobAnimation aAnimation)
    {
        if(aAnimation == MobAnimation.Hit)
        {
            m_Mob.AnimationController.OnMobAnimationDone -= OnHitAnimationDone;
            m_Mob.RemoveStatusEffect(MobStatus.Hit);
        }
    }

    protected override void Clean()
    {
        if(m_Mob != null && m_Mob.AnimationController != null)
        {
            m_Mob.AnimationController.OnMobAnimationDone -= OnHitAnimationDone;
        }
        base.Clean();
    }

    public override void OnBehaviorTick()
    {
        base.OnBehaviorTick();
    }

	#endregion
}
