/*
 * Places a temporary wall on the grid for pooled use. Activation resets the timers and collects
 * the tiles within m_WallRadius. UpdateObject marks those tiles as walls after m_AddTimer seconds,
 * and after m_RemoveTimer seconds clears them and releases the object to the GAMEPLAY pool.
 * Deactivation also clears the walls.
 */
using UnityEngine;
using FrimaEngine;
using Object = UnityEngine.Object;

public class TouchRepulsor : InterractiveObject
{
    public float m_AddTimer = 0.3f;
    public float m_WallRadius = 6f;
    public float m_RemoveTimer = 3f;
    
    #region INTERNAL VAR
    private float m_AddTime    = 0f;
    private bool m_Added       = false;
    private float m_RemoveTime = 0f;
    #endregion

    #region SIGNALISATION
    public override void OnObjectActivated()
    {
        base.OnObjectActivated();
        m_Added = false;
        m_AddTime = 0f;
        m_RemoveTime = 0f;
        
        m_CollisionTile = m_GridManager.GetTilesInRadius(transform.position, m_WallRadius);
    }

    public override void OnObjectDeactivated()
    {
        // Don't forget to reset your wall
        SetWall(false);
        base.OnObjectDeactivated();
    }

    private void SetWall( bool aAddWall )
    {
        // Does nothing before activation has collected tiles.
        if ( m_CollisionTile != null && m_GridManager != null )
        {
            for( int i = 0; i < m_CollisionTile.Count; i++ )
            {
                m_GridManager.SetWallAt( m_CollisionTile[i].mX, m_CollisionTile[i].mY, aAddWall );
            }
        }
    }

    public override void UpdateObject(float aDeltaTime)
    {
        base.UpdateObject(aDeltaTime);
        
        // Add part
        if (!m_Added)
        {
            m_AddTime += Time.deltaTime;

            if (m_AddTime >= m_AddTimer)
            {
                m_Added = true;
                SetWall(true);

            }
        }

        // Remove part
        m_RemoveTime += Time.deltaTime;
        // Both timers count from activation, so with 0.3 and 3 the wall stands from about 0.3 s to
        // 3 s; the remove step clears tiles even if the add step never ran.
        if (m_RemoveTime >= m_RemoveTimer)
        {
            m_RemoveTime = 0f;
            SetWall(false);
            PoolManager.Instance.GetPoolGroup(EPoolGroup.GAMEPLAY.ToString()).ReleaseInstance(gameObject);
        }
    }
    #endregion
}
