/*
 * Makes its GameObject NGUI's fall-through target, so clicks that no UI element handles reach
 * OnClick, which calls each listener whose owning component still exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FrimaEngine;
using FrimaTools;

[FrimaManager]
public class FallthroughUiManager : MonoSingleton<FallthroughUiManager>
{
    protected override void Init()
    {
        UICamera.fallThrough = gameObject;
    }

    private List<MobsEvent.Registration> m_Listeners = new List<MobsEvent.Registration>();

    public void AddListener(Action aAction, Component aComponent)
    {
        m_Listeners.Add(new MobsEvent.Registration
        {
            m_Component = aComponent,
            m_Action = aAction
        });
    }

    public void RemoveListener(Component aComponent)
    {
        // Removal also drops listeners whose component has been destroyed, because Unity's == null
        // is true for destroyed objects.
        m_Listeners.RemoveAll(x => x.m_Component == null || x.m_Component == aComponent);
    }

    private void OnClick()
    {
        m_Listeners.RemoveAll(x => x.m_Component == null);

        for (int i = 0; i < m_Listeners.Count; i++)
        {
            m_Listeners[i].m_Action.SafeInvoke();
        }
    }
}
