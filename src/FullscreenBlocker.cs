/*
 * Counts its holders: each Show returns a new id and turns on the blocker and a back-button block.
 * Hide removes that id and turns everything off only when no ids remain, so overlapping users do
 * not unblock each other.
 */
using FrimaEngine;
using System.Collections.Generic;

public class FullscreenBlocker : UIScreen
{
    private int m_Id;
    private List<int> m_Ids = new List<int>();

    public int Show()
    {
        base.gameObject.SetActive(true);
        int id = m_Id;

        m_Ids.Add(id);
        m_Id++;

        BackButtonManager.AddBackButtonBlocker(this);

        return id;
    }

    public void Hide(int aId)
    {
        m_Ids.Remove(aId);

        if (m_Ids.Count <= 0)
        {
            base.gameObject.SetActive(false);
            BackButtonManager.RemoveBackButtonBlocker(this);
        }
    }
}
