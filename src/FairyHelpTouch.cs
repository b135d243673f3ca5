/*
 * Help screen that each frame moves an object onto the fairy's center. It takes the center's
 * screen position from the game UI camera and converts it through this screen's camera. The screen
 * hides itself when the game UI is missing or the fairy HUD is no longer active. Hide plays the
 * "out" trigger, then hides the screen after five seconds.
 */
using FrimaEngine;
using System.Collections;
using UnityEngine;

public class FairyHelpTouch : UIScreen
{
    public Transform m_ObjectToMove;
    public Animator m_Animator;
    private Coroutine m_OutRoutine;

    public void Hide()
    {        
        // Update calls Hide on every frame while its condition holds. This check starts only one
        // coroutine, and since the field is never cleared, later calls do nothing.
        if (m_OutRoutine == null)
            m_OutRoutine = StartCoroutine(AnimateOut());
    }

    private IEnumerator AnimateOut()
    {
        m_Animator.SetTrigger("out");
        yield return new WaitForSeconds(5f);
        ScreenManagerMobs.Instance.HideScreen(this);
    }

    public void Update()
    {
        if (GameManager.IsInstantiated == true && GameManager.Instance.m_GameUI != null)
        {
            GameObject center = GameManager.Instance.m_GameUI.GetComponent<FairyHud>().m_FairyCenter;            
            Vector2 slingshotScreenPos = GameManager.Instance.m_GameUI.m_ScreenCameras[0].WorldToScreenPoint(center.transform.position);            
            Vector3 fingerPos = m_ScreenCameras[0].ScreenToWorldPoint(slingshotScreenPos);
            m_ObjectToMove.transform.position = fingerPos;

            if (GameManager.Instance.m_GameUI.m_FairyHud.m_FairyActive == false)
                Hide();
        }
        else
            Hide();
    }
}
