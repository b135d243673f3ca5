/*
 * Poisons nearby mobs when touched, then waits before it reacts to touches again. A touch release
 * while IDLE enters EXPLOSING, whose entry step marks each eligible mob on the precomputed
 * affected tiles as Poisoned. The next state-machine update moves to COOLDOWN, which counts up to
 * m_CooldownTimer seconds and returns to IDLE. The state machine is built during initialization
 * but is first set to IDLE only when the object becomes active.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoisonerMonster : InterractiveObject
{
    private enum Emotion
    {
        NORMAL     = 0,
        EYE_CLOSED = 1,
        CHARGING   = 2,
        ATTACK     = 3
    }

    // State machine
    private StateMachine m_SM                = null;
    private float        m_CooldownTime = 0.0f;

    // Tweaking Values
    public float m_CooldownTimer = 5.0f;
    public float m_EffectRange   = 25.0f;

    // Parameters
    private MobUnit m_Damage;

    // State machine
    private enum State
    {
        IDLE = 0,
        EXPLOSING,
        COOLDOWN,
    }

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();
        StaticWall stwall = GetComponent<StaticWall>();
        // The tile query is centred on m_SafePosition with radius m_EffectRange, uses line of
        // sight, and is given this object's StaticWall collision tiles.
        m_AffectedTile = GridManager.Instance.GetTilesInRadiusLoS(m_SafePosition.position, m_EffectRange, true, stwall.GetCollisionTile());
    }

    protected override void Clean()
    {
        m_SM = null;
        base.Clean();
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        // Enter exploding state
        if (m_SM.CurrentState == (int)State.IDLE)
        {
            // Releases during EXPLOSING or COOLDOWN are ignored, so tapping cannot skip the
            // cooldown.
            m_SM.SetState(State.EXPLOSING);
        }
    }

    // State machine of this monster
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();
        // Prepare state machine
        m_SM = new StateMachine();
        m_SM.AddState(State.IDLE,         StateMachine.TypeActionState.OnEnter,  OnEnterIdle);
        m_SM.AddState(State.EXPLOSING,    StateMachine.TypeActionState.OnEnter,  OnEnterExplosing);
        m_SM.AddState(State.EXPLOSING,    StateMachine.TypeActionState.Update,   OnUpdateExplosing);
        m_SM.AddState(State.COOLDOWN,     StateMachine.TypeActionState.OnEnter,  OnEnterCooldown);
        m_SM.AddState(State.COOLDOWN,     StateMachine.TypeActionState.Update,   OnUpdateCooldown);
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        m_SM.SetState(State.IDLE);
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();
        if (m_SM != null)
        {
            m_SM.SMUpdate();
        }
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();

        if (m_SM != null)
        {
            m_SM.SetState(State.IDLE);
        }
    }

    private void OnEnterIdle()
    {

    }

    private void OnEnterExplosing()
    {
        List<GridTile> aAffectedTile = GetAffectedTile();
        for (int i=0; i<aAffectedTile.Count; i++)
        {
            if (aAffectedTile[i].mMobCount > 0)
            {
                for (int j = 0; j < aAffectedTile[i].mCharacterList.Count; j++)
                {
                    Mob mob = aAffectedTile[i].mCharacterList[j];

                    // The tiles only approximate the radius, so each mob is also checked against
                    // the exact distance. Dying mobs are skipped, and so are mobs already
                    // Poisoned, so the effect is not added to them again.
                    if (Vector3.Distance(mob.m_Position, m_SafePosition.position) <= m_EffectRange && !mob.Dying && !EMobStatus.HasFlag(ref mob.m_MobStatus, MobStatus.Poisoned))
                    {
                        mob.AddStatusEffect(MobStatus.Poisoned);
                    }
                }
            }
        }
    }

    private void OnUpdateExplosing()
    {
        // EXPLOSING lasts a single update: the poison is applied on entry, and the next tick moves
        // straight to COOLDOWN.
        m_SM.SetState(State.COOLDOWN);
    }

    private void OnEnterCooldown()
    {
        m_CooldownTime = 0.0f;
    }

    private void OnUpdateCooldown()
    {
        // Change state after the cooldown
        m_CooldownTime += Time.deltaTime;
        // With the default 5-second timer, the monster reacts to touches again once about 5
        // seconds of frame time have passed since the explosion.
        if (m_CooldownTime >= m_CooldownTimer)
        {
            m_SM.SetState(State.IDLE);
        }
    }
}
