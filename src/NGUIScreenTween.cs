/*
 * Plays a screen's intro or outro by restarting each tween in the chosen list from its beginning
 * in its set direction, then waiting for the longest tween duration. Entries with no tween are
 * skipped; an empty list waits zero seconds.
 */
using System.Collections;
using UnityEngine;
using FrimaEngine;

public class NGUIScreenTween : UnityBehaviour, IUIScreenAnimation
{
    [System.Serializable]
    public class NGUIScreenTweenInfos
    {
        public UITweener m_Tween;
        /// <summary>
        /// When false, the tween plays in reverse.
        /// </summary>
        public bool m_PlayForward = true;
    }

    public System.Collections.Generic.List<NGUIScreenTweenInfos> m_IntroTweens = new System.Collections.Generic.List<NGUIScreenTweenInfos>();
    public System.Collections.Generic.List<NGUIScreenTweenInfos> m_OutroTweens = new System.Collections.Generic.List<NGUIScreenTweenInfos>();

    public IEnumerator PlayIntro()
    {
        float l_tweenTime = 0f;

        foreach (NGUIScreenTweenInfos l_Tween in  m_IntroTweens)
        {
            if (l_Tween.m_Tween != null)
            {
                if (l_Tween.m_Tween.duration > l_tweenTime)
                {
                    l_tweenTime = l_Tween.m_Tween.duration;
                }

                l_Tween.m_Tween.ResetToBeginning();
                l_Tween.m_Tween.Play(l_Tween.m_PlayForward);
            }
        }

        // The wait covers the longest duration only, so tween delays are not added to it.
        yield return new WaitForSeconds(l_tweenTime);
    }

    public IEnumerator PlayOutro()
    {
        float l_tweenTime = 0f;

        
        foreach (NGUIScreenTweenInfos l_Tween in  m_OutroTweens)
        {
            if (l_Tween.m_Tween != null)
            {
                if (l_Tween.m_Tween.duration > l_tweenTime)
                {
                    l_tweenTime = l_Tween.m_Tween.duration;
                }

                l_Tween.m_Tween.ResetToBeginning();
                l_Tween.m_Tween.Play(l_Tween.m_PlayForward);
            }
        }

        yield return new WaitForSeconds(l_tweenTime);
    }
}
