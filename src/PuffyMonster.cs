/*
 * Switches a monster between a small and a large footprint that blocks grid tiles. A touch release
 * while small makes it large; a touch while large restarts its timer, and after m_LargeStateTimer
 * seconds without a touch it shrinks back. Each size change lifts the current walls, recomputes
 * the collision tiles from that size's bounds, sets walls on the new tiles and then scales the
 * visual.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuffyMonster : InterractiveObject
{
	private enum State
    {
		SMALL 	= 0,
        LARGE	= 1,
    }

    // State machine
    private StateMachine m_SM = null;

    // Tweaking Values
    public float m_LargeStateTimer = 3.0f;

    // SHAPE
    private bool m_WallSet = false;
    public  GameObject m_Visual = null;
    private float m_UpdateTime = 0.0f;
    public List<GameObject> m_SmallBounds = null;
    public List<GameObject> m_LargeBounds = null;

    protected override void Clean()
    {
        m_SM = null;
        // The walls are lifted before base.Clean runs, so the tiles this monster blocked are
        // freed.
        ToggleWall(false);
        m_UpdateTime = 0.0f;
        base.Clean();
    }

    protected override void ComputeCollisionTile()
    {
        base.ComputeCollisionTile();

        // Falls back to the base result when there is no state machine or when the bound list for
        // the current size is null or empty.
        if (m_SM != null)
        {
            if (m_SM.CurrentState == (int)State.SMALL)
            {
                if (m_SmallBounds != null && m_SmallBounds.Count > 0)
                {
                    m_CollisionTile = m_GridManager.GetTileByArea(m_SmallBounds);
                }
            }
            else
            {
                if (m_LargeBounds != null && m_LargeBounds.Count > 0)
                {
                    m_CollisionTile = m_GridManager.GetTileByArea(m_LargeBounds);
                }
            }
        }
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        if (m_SM.CompareState(State.SMALL))
        {
            m_SM.SetState(State.LARGE);
        }
        else
        {
            m_UpdateTime = 0.0f;
        }
    }

    // State machine of this monster
    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();
        // Prepare state machine
        m_SM = new StateMachine();
        m_SM.AddState(State.SMALL,       StateMachine.TypeActionState.OnEnter,  OnEnterSmall);
        m_SM.AddState(State.LARGE,       StateMachine.TypeActionState.OnEnter,  OnEnterLarge);
        m_SM.AddState(State.LARGE,       StateMachine.TypeActionState.Update,   OnUpdateLarge);
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        m_SM.SetState(State.SMALL);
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
            m_SM.SetState(State.SMALL);
        }
    }

    private void OnEnterSmall()
    {
        // The old walls must be lifted before the tiles are recomputed; otherwise the tiles of the
        // previous size would stay blocked.
        ToggleWall(false);
        ComputeCollisionTile();
        ToggleWall(true);

        m_Visual.transform.localScale = new Vector3(5.0f, 5.0f, 5.0f);
    }

    private void OnEnterLarge()
    {
        ToggleWall(false);
        ComputeCollisionTile();
        ToggleWall(true);

        m_Visual.transform.localScale = new Vector3(7.6f, 7.6f, 7.6f);
        // Resetting the timer here gives each large phase a full m_LargeStateTimer, which is 3
        // seconds by default.
        m_UpdateTime = 0.0f;
    }

    private void OnUpdateLarge()
    {
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= m_LargeStateTimer)
        {
            m_SM.SetState(State.SMALL);
        }
    }

    private void ToggleWall(bool aSetWall)
    {
        // Without a grid manager instance, nothing is changed.
        if (!GridManager.IsInstantiated)
        {
            return;
        }

        // Acts only when the requested wall state differs from the current one, so repeated calls
        // do nothing and walls are not set twice on the same tiles.
        if ((m_CollisionTile != null) && (m_WallSet != aSetWall))
        {
            m_WallSet = aSetWall;

            for (int i = 0; i < m_CollisionTile.Count; ++i)
            {
                m_GridManager.SetWallAt(m_CollisionTile[i].mX, m_CollisionTile[i].mY, aSetWall);
            }
        }
    }
}
