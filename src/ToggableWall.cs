/*
 * Makes a wall that turns off when touched and passes the change to linked walls. On entering
 * active it scans the scene for other ToggableWall objects whose m_GroupName equals its
 * m_MirrorGroup or m_OppositeGroup. On release it turns itself off, sets mirror walls to the same
 * state and sets opposite walls to the inverse. RefreshWallState keeps the renderer and the
 * StaticWall in step with m_WallActivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggableWall : InterractiveObject
{
    public string       m_GroupName = "default";
    public string       m_MirrorGroup = string.Empty;
    public string       m_OppositeGroup = string.Empty;
    public bool         m_WallActivated = true;

    private List<ToggableWall> m_MirrorGroupList;
    private List<ToggableWall> m_OppositeGroupList;
    private StaticWall m_StaticWall;

    protected override void OnEnterActive()
    {
        base.OnEnterActive();

        m_StaticWall = gameObject.GetComponent<StaticWall>();

        m_MirrorGroupList = new List<ToggableWall>();
        m_OppositeGroupList = new List<ToggableWall>();

        ToggableWall[] tabSwitch = FindObjectsOfType<ToggableWall>();

        for(int i = 0; i < tabSwitch.Length; i++)
        {
            if(tabSwitch[i] != this)
            {
                // Mirror is tested first, so a wall matching both names joins only the mirror
                // list.
                if (tabSwitch[i].m_GroupName == m_MirrorGroup)
                {
                    m_MirrorGroupList.Add(tabSwitch[i]);
                }
                else if (tabSwitch[i].m_GroupName == m_OppositeGroup)
                {
                    m_OppositeGroupList.Add(tabSwitch[i]);
                }
            }
        }

        RefreshWallState();
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();
    }

    protected override void OnButtonRelease(TouchInfo aInfo)
    {
        base.OnButtonRelease(aInfo);

        SetWall(false, true);
    }

    private void RefreshWallState()
    {
        GetComponent<Renderer>().enabled = m_WallActivated;
        m_StaticWall.ToggleWall(m_WallActivated) ;
    }

    public void SetWall(bool aWallActivated, bool aBroadcast = false)
    {
        m_WallActivated = aWallActivated;

        RefreshWallState();

        // Linked walls are called without broadcast, so the change travels one step and cannot
        // loop back; with mirror B and opposite C, releasing this wall turns B walls off and C
        // walls on.
        if(aBroadcast)
        {
            for (int i = 0; i < m_MirrorGroupList.Count; i++)
            {
                m_MirrorGroupList[i].SetWall(m_WallActivated, false);
            }

            for (int i = 0; i < m_OppositeGroupList.Count; i++)
            {
                m_OppositeGroupList[i].SetWall(!m_WallActivated, false);
            }
        }
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }
}
