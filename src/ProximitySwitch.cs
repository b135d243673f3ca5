/*
 * Fires once when a mob with a matching status stands under the object. Every m_ScanZoneInterval
 * seconds ProcessTile checks the tiles covered by the object's bounds. On the first match it runs
 * the Tasklist and the special event list, then destroys this component so it never scans again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProximitySwitch : InterractiveObject
{
    public Tasklist m_Tasklist;
    public List<EventDelegate> m_SpecialTaskList;
    public float m_ScanZoneInterval = 0.2f;
    public MobStatus m_MobStatus = MobStatus.ALL;
    private float m_ScanZoneTimer = 0f;

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        m_AffectedTile = GridManager.Instance.GetTileByObjectBounds(gameObject);
    }

    public override void UpdateObject(float aDeltaTime)
    {
        base.UpdateObject(aDeltaTime);

        m_ScanZoneTimer += Time.deltaTime;

        if (m_ScanZoneTimer >= m_ScanZoneInterval)
        {
            m_ScanZoneTimer = 0f;
            ProcessTile();
        }
    }

    private void ProcessTile()
    {
        int count = m_AffectedTile.Count;
        for (int i = 0; i < count; i = i + 1)
        {

            for (int j = 0; j < m_AffectedTile[i].mMobCount; j++)
            {
                // A match uses EMobStatus.HasFlag on the mob's status against m_MobStatus, which
                // defaults to ALL.
                if (EMobStatus.HasFlag(ref m_AffectedTile[i].mCharacterList[j].m_MobStatus, m_MobStatus))
                {
                    if (m_Tasklist != null)
                    {
                        m_Tasklist.Execute();
                    }
                    if (m_SpecialTaskList != null)
                    {
                        for (int k = 0; k < m_SpecialTaskList.Count; ++k)
                        {
                            if (m_SpecialTaskList[k] != null)
                            {
                                m_SpecialTaskList[k].Execute();
                            }
                        }
                    }
                    // Destroy(this) removes only this component; return stops the loops so the
                    // tasks run once.
                    Destroy(this);
                    return;
                }
            }
        }
    }

}
