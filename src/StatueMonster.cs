/*
 * A statue that, when tapped while idle, charms mobs within m_EffectRange that are not dying or
 * already charmed, then cools down before another tap counts. While idle or cooling down it also
 * strips the charmed status from mobs within the smaller m_RemoveEffectRange, once every
 * m_ScanZoneTimer seconds. Both tile lists come from ComputeAffectedTile, using line of sight and
 * excluding the statue's own collision tiles. A private idle, explosing and cooldown machine runs
 * inside the base active state; explosing lasts one update.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

public class StatueMonster : InterractiveObject
{
    /// <summary>
    /// The interval between charm-clearing scans.
    /// </summary>
    private float m_ScanZoneTimer = 0.2f;
    public float m_CooldownTimer = 5f;
    public float m_EffectRange = 25;
    /// <summary>
    /// Mobs on tiles within this radius lose Charmed at the next scan, including ones this statue
    /// has just charmed.
    /// </summary>
    public float m_RemoveEffectRange = 6f;

    private enum Emotion
    {
        NORMAL,
        EYE_CLOSED,
        CHARGING,
        ATTACK
    }

    private enum State
    {
        IDLE,
        EXPLOSING,
        COOLDOWN,
    }

    private StateMachine m_SM;
    private float m_ScanZoneTime;
    private float m_CooldownTime;

    private MobUnit m_Damage;
    private List<GridTile> m_RemoveEffectTileList;

    public override void SetLevel(int aLevel)
    {
        base.SetLevel(aLevel);
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();
        StaticWall static_wall = GetComponent<StaticWall>();
        m_AffectedTile = MonoSingleton<GridManager>.Instance.GetTilesInRadiusLoS(m_SafePosition.position, m_EffectRange, true, static_wall.GetCollisionTile());
        m_RemoveEffectTileList = MonoSingleton<GridManager>.Instance.GetTilesInRadiusLoS(m_SafePosition.position, m_RemoveEffectRange, true, static_wall.GetCollisionTile());
    }

    protected override void Clean()
    {
        // The list exists only after ComputeAffectedTile, so it may still be null here.
        if (m_RemoveEffectTileList != null)
        {
            m_RemoveEffectTileList.Clear();
            m_RemoveEffectTileList = null;
        }
        m_SM = null;
        base.Clean();
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);
        // Only idle responds to a tap; taps during cooldown do nothing.
        if (m_SM.CurrentState == (int)State.IDLE)
        {
            m_SM.SetState(State.EXPLOSING);
        }
    }

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();
        m_SM = new StateMachine();
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);
        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.Update, OnUpdateIdle);
        m_SM.AddState(State.EXPLOSING, StateMachine.TypeActionState.OnEnter, OnEnterExplosing);
        m_SM.AddState(State.EXPLOSING, StateMachine.TypeActionState.Update, OnUpdateExplosing);
        m_SM.AddState(State.COOLDOWN, StateMachine.TypeActionState.OnEnter, OnEnterCooldown);
        m_SM.AddState(State.COOLDOWN, StateMachine.TypeActionState.Update, OnUpdateCooldown);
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
        m_EmotionChanger.SetIdle();
        // The scan timer restarts each time idle is entered.
        m_ScanZoneTime = 0f;

    }

    private void OnUpdateIdle()
    {
        RemoveCharmedStatusOnNearestMobs();
    }

    private void RemoveCharmedStatusOnNearestMobs()
    {
        m_ScanZoneTime += Time.deltaTime;
        if (m_ScanZoneTime >= m_ScanZoneTimer)
        {
            // Subtracting keeps leftover time, so scans stay on a steady 0.2 s rhythm.
            m_ScanZoneTime -= m_ScanZoneTimer;

            Mob mob;
            for (int i = 0; i < m_RemoveEffectTileList.Count; i++)
            {
                if (m_RemoveEffectTileList[i].mMobCount > 0)
                {
                    for (int j = 0; j < m_RemoveEffectTileList[i].mCharacterList.Count; j++)
                    {
                        mob = m_RemoveEffectTileList[i].mCharacterList[j];
                        if (mob.HasMobStatus(MobStatus.Charmed))
                        {
                            mob.RemoveStatusEffect(MobStatus.Charmed);
                        }
                    }
                }
            }
        }
    }

    private void OnEnterExplosing()
    {
        m_EmotionChanger.ChangeEmotion((int)Emotion.ATTACK);

        List<GridTile> area = GetAffectedTile();

        Mob mob;
        for (int i = 0; i < area.Count; i++)
        {
            if (area[i].mMobCount > 0)
            {
                for (int j = 0; j < area[i].mCharacterList.Count; j++)
                {
                    mob = area[i].mCharacterList[j];

                    // Tiles were chosen by radius, but a mob's own position is checked again
                    // against m_EffectRange.
                    if (Vector3.Distance(mob.m_Position, m_SafePosition.position) <= m_EffectRange
                        && !mob.Dying && !EMobStatus.HasFlag(ref mob.m_MobStatus, MobStatus.Charmed))
                    {
                        // The cast gives null if the added effect is not a CharmedStatusEffect,
                        // which the null check handles.
                        var statusEffect = mob.AddStatusEffect(MobStatus.Charmed) as CharmedStatusEffect;
                        if (statusEffect != null)
                        {
                            // Records this statue as the source of the charm.
                            statusEffect.SetCharmedSource(this);
                        }
                    }
                }
            }
        }
    }

    private void OnUpdateExplosing()
    {
        // Explosing lasts one update, so each tap charms once and then cooldown starts.
        m_SM.SetState(State.COOLDOWN);
    }

    private void OnEnterCooldown()
    {
        m_CooldownTime = 0;
    }

    private void OnUpdateCooldown()
    {
        // Clearing continues during cooldown as well as in idle.
        RemoveCharmedStatusOnNearestMobs();
        m_CooldownTime += Time.deltaTime;
        // With the default of 5 s, the statue returns to idle and accepts taps again.
        if (m_CooldownTime >= m_CooldownTimer)
        {
            m_SM.SetState(State.IDLE);
        }
    }
}
