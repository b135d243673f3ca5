/*
 * Charming pulls a mob toward an interactive object's safe position, with no time limit, by
 * following that object's flow map for the mob's race. The effect removes itself once the flow
 * map's distance at the mob's tile is within the mob manager's reach range. Flow maps are
 * reference counted through m_UseCount: SetDestination releases the previous map and claims the
 * new one, and Clean releases the current one.
 */
using UnityEngine;

public class CharmedStatusEffect : ActiveStatusEffect
{
    #region Data

    private FlowMap m_FlowMap;
    private Vector3 m_Destination;
    private Vector3 m_CurrentDirection = Vector3.zero;

    #endregion

    #region MonoBehavior methods

    public override void OnBehaviorAttached()
    {
        m_Status = MobStatus.Charmed;
        m_ControlPriority = StatusEffectControlPriority.CHARMED;
        m_FX = EFX.NONE;
        m_StatusEndTimer = -1.0f; // Indefinite status

        base.OnBehaviorAttached();
    }

    public void SetCharmedSource(InterractiveObject aCharmedSource)
    {
        SetDestination(aCharmedSource.gameObject, aCharmedSource.m_SafePosition.position, aCharmedSource.GetFlowMap(m_Mob.m_MobRace));
    }

    protected override void OnGotControl()
    {
        base.OnGotControl();
        m_Mob.ActiveFlowMap = m_FlowMap;
        m_MobAnimation = MobAnimation.Run;
    }

    protected override void Clean()
    {
        if(m_FlowMap != null)
        {
            m_FlowMap.m_UseCount--;
            m_FlowMap = null;
        }
        if((bool)m_Mob)
        {
            m_Mob.ActiveFlowMap = null;
        }
        m_CurrentDirection = Vector3.zero;
        base.Clean();
    }

    protected override void DoMove()
    {
        base.DoMove();
        if (HasReachDestination == true)
        {
            m_Mob.RemoveStatusEffect(MobStatus.Charmed);
            return;
        }
        else
        {
            // DoMove relies on SetDestination having supplied m_FlowMap, which is indexed here at
            // the mob's tile.
            GridTile mobTile = m_Mob.m_RegisteredGridTile;
            m_CurrentDirection = m_FlowMap.m_Grid[mobTile.mX, mobTile.mY].direction;
            if (m_HasControl == true)
            {
                m_Mob.m_MovementModifier += m_CurrentDirection;
            }
        }
    }

    #endregion

    #region Utils

    public Vector3 CurrentDirection
    {
        get
        {
            return m_CurrentDirection;
        }
    }

    public bool HasReachDestination
    {
        get
        {
            return HasReachedPosition(m_Destination);
        }
    }

    private bool HasReachedPosition(Vector3 aPos)
    {
        GridTile mobTile = m_Mob.m_RegisteredGridTile;
        // With no flow map this is always false; otherwise the flow map's stored distance at the
        // mob's current tile is compared with the reach range.
        if (m_FlowMap != null && m_FlowMap.m_Grid[mobTile.mX, mobTile.mY].distance <= m_MobManager.GetReachTargetRange())
        {
            return true;
        }
        return false;
    }

    public void SetDestination(GameObject aTarget, Vector3 aDestination, FlowMap aFlowMap)
    {
        m_Destination = aDestination;
        m_IsAccessingControl = true;
        if (m_FlowMap != null)
        {
            m_FlowMap.m_UseCount--;
        }
        m_FlowMap = aFlowMap;
        // aFlowMap must not be null. The count is raised only after the old map's count was
        // lowered, so assigning the same map again leaves its count unchanged.
        m_FlowMap.m_UseCount++;
        m_Mob.ActiveFlowMap = m_FlowMap;
    }

    #endregion
}
