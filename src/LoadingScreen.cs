/*
 * Reference-counted loading overlay: each Show call gets its own id, and the screen stays up until
 * every id has been passed back to Hide or ForceHide clears them all. Only the first show and the
 * last hide activate the object, block the back button and pause the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreen : UIScreen
{
    private readonly string PAUSE_SOURCE_ID = "LoadingScreen-PauseSource";
    private bool m_IsShown;
    private int m_IdCounter;
    private List<int> m_RequesterIds = new List<int>();

    public bool IsShown { get { return m_IsShown; } }


    public int Show()
    {
        // Ids count up from 1: two callers get 1 and 2, Hide(1) keeps the screen up, and Hide(2)
        // then hides it.
        m_RequesterIds.Add(++m_IdCounter);
        InternalShow();
        return m_IdCounter;
    }

    public void Hide(int a_RequesterId)
    {
        // An unknown or already released id changes nothing.
        if (m_RequesterIds.Remove(a_RequesterId) && m_RequesterIds.Count == 0)
        {
            InternalHide();   
        }
    }

    public void ForceHide()
    {
        m_RequesterIds.Clear();
        InternalHide();
    }

    private void InternalShow()
    {
        // m_IsShown ensures the blocker and the pause are added once, however many requests are
        // open.
        if (!m_IsShown)
        {
            gameObject.SetActive(true);
            BackButtonManager.AddBackButtonBlocker(this);
            // The pause is skipped when no GameManager exists.
            if (MonoSingleton<GameManager>.IsInstantiated)
                MonoSingleton<GameManager>.Instance.Paused(true, PAUSE_SOURCE_ID);
            m_IsShown = true;
        }        
    }

    private void InternalHide()
    {
        if (m_IsShown)
        {
            gameObject.SetActive(false);
            BackButtonManager.RemoveBackButtonBlocker(this);
            if(MonoSingleton<GameManager>.IsInstantiated)
                MonoSingleton<GameManager>.Instance.Paused(false, PAUSE_SOURCE_ID);
            m_IsShown = false;
        }
    }
}
