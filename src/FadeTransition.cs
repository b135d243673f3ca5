/*
 * Loading transition screen. On intro it picks a random localized loading message. Until
 * localization is ready and has that key, it shows a dot count that grows each second, then it
 * shows the message. The outro runs the base outro inside its own coroutine.
 */
using System.Collections;
using UnityEngine;

public class FadeTransition : FrimaEngine.UIScreen
{
    public UILabel m_CompletionLabel;
    public UILabel m_RandomMessage;
    public UIProgressBar m_ProgressBar;

    private int m_DotsAnim = 0;
    private float m_DelayToAddDot = 1.0f;

    public override Coroutine StartIntro()
    {
        m_RandomMessage.text = string.Empty;
        StartCoroutine(WaitLocLoaded());

        return base.StartIntro();
    }

    private IEnumerator WaitLocLoaded()
    {
        // The integer Random.Range excludes its upper bound, so keys run from
        // HOME_LOADING_MESSAGE_1 to HOME_LOADING_MESSAGE_8.
        string chosenMessage = "HOME_LOADING_MESSAGE_" + UnityEngine.Random.Range(1, 9);
        while (LocManager.IsInstantiated == false ||
            LocManager.Instance.Initialized == false || 
            LocManager.Instance.HasString("HOME",chosenMessage) == false)
        {
            m_DelayToAddDot -= Time.deltaTime;
            if( m_DelayToAddDot < 0)
            {
                // Adding 1 instead of resetting keeps the leftover time, so dots stay on a
                // one-second rhythm.
                m_DelayToAddDot += 1;
                string dots = string.Empty;
                // The count goes 1, 2 ... 14, then 0, so the label grows to fourteen dots, clears,
                // and starts again.
                m_DotsAnim = (m_DotsAnim + 1) % 15;
                for( int i = 0; i < m_DotsAnim; i++)
                {
                    dots += ".";
                }
                m_RandomMessage.text = dots;
            }
            yield return null;
        }

        m_RandomMessage.text = LocManager.Instance.GetString("HOME", chosenMessage);
    }

    public override Coroutine StartOutro()
    {
        return StartCoroutine(WaitForLevelReady());
    }

    private IEnumerator WaitForLevelReady()
    {
        yield return base.StartOutro();
    }

    protected void OnDestroy()
    {
        StopAllCoroutines();
        StopCoroutine(WaitForLevelReady());
        base.OnDestroy();
    }
}
