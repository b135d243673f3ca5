/*
 * Runs the base activation, then executes the assigned Tasklist when one is set.
 */
using UnityEngine;


public class InterractiveSwitch : InterractiveObject 
{
    public Tasklist m_Tasklist;

    public void ExecuteTasklist()
    {
        base.OnObjectActivated();
        if (m_Tasklist != null)
        {
            m_Tasklist.Execute();
        }
    }
}
