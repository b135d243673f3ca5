/*
 * Holds three object lists and, on Execute, destroys, unregisters and registers them in that
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Tasklist
{
    public List<InterractiveObject> m_ObjectToKill;

    public List<InterractiveObject> m_ObjectToActivate;

    public List<InterractiveObject> m_ObjectToDeactivate;

    public void Execute()
    {
        if (m_ObjectToKill != null)
        {
            for (int i = 0; i < m_ObjectToKill.Count; ++i)
            {
                Object.Destroy(m_ObjectToKill[i].gameObject);
            }
            // Nulling the kill list makes later calls skip it, while the activate and deactivate
            // lists repeat on every call.
            m_ObjectToKill = null;
        }

        // Deactivation runs before activation, so an object in both lists ends registered.
        if(m_ObjectToDeactivate != null)
        {
            for (int i = 0; i < m_ObjectToDeactivate.Count; ++i)
            {
                m_ObjectToDeactivate[i].UnregisterObject();
            }
        }

        if (m_ObjectToActivate != null)
        {
            for (int i = 0; i < m_ObjectToActivate.Count; ++i)
            {
                m_ObjectToActivate[i].RegisterObject();
            }
        }
    }
}
