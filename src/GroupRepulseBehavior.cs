using System;
using UnityEngine;
using FrimaEngine;

public class GroupRepulseBehavior : BaseBehavior
{
    Vector3	m_RepulseForce;       // The force use to repulse from other mobs.
    float	m_UpdateTimer;
    float	m_UpdateTime;
    Vector3	m_FinalForce;
    float   m_RepulsionForce = 2.5f;
    float   m_RepulsionRange = 4.5f;

    public override void OnBehaviorAttached()
    {
        base.OnBehaviorAttached();

        // Repulsion is recomputed every 1/15 s (about 0.067 s) on HIGH quality, otherwise every
        // 0.1 s.
        m_UpdateTimer       = PlayerProfile.Instance.Quality == PlayerProfile.MobQuality.HIGH ? 1.0f/15.0f : 0.1f;
        m_RepulseForce      = Vector3.zero;
        m_FinalForce        = Vector3.zero;
        // A random starting phase spreads the grid queries of many mobs across frames.
        m_UpdateTime        = UnityEngine.Random.Range(0.0f, m_UpdateTimer);
    }

    public override void OnBehaviorDetached()
    {
        base.OnBehaviorDetached();
    }

    public override void OnBehaviorTick()
    {
        base.OnBehaviorTick();

        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= m_UpdateTimer)
        {
            m_RepulseForce = m_GridManager.GetSurroundingMobsRepulsion(m_Mob, m_RepulsionRange);
            // Subtracting keeps the overshoot, so the average rate holds. For example, 0.12 s
            // elapsed with a 0.1 s period leaves 0.02 s.
            m_UpdateTime -= m_UpdateTimer;

            m_FinalForce = m_RepulseForce * m_RepulsionForce;
        }

        // Between recomputations the same force is applied every tick. It is subtracted from
        // movement, so the tile checked is the one the push leads to.
        GridTile gridTile = m_GridManager.GetGridTileByWorldPosition(m_Mob.m_Position - m_FinalForce);
        if (gridTile.CanWalk())
        {
            m_Mob.m_MovementModifier -= m_FinalForce;
        }
        else
        {
            // No Forces will be applied this turn, then next turn, As I use a timer, I don't need to reset the force during the update if the condition is false.
            m_FinalForce = Vector3.zero;
        }
    }
}
