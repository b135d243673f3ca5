/*
 * Shows one objective node in a completion progression, either a planet face or a boss. Init sets
 * which of the incomplete, completed and next visuals are active. It also sets the checkmarks, the
 * label (localized boss title or planet-face number) and the planet icon. DoFocusAnimation then
 * runs only for the focused node: it shakes it for one second and reveals the completed visuals.
 * It then shows a success or fail checkmark with its sound, bursts a star FX, enables the scale
 * tween and calls back. Init must run first because it stores the focus, boss and win flags that
 * the animation reads.
 */
using UnityEngine;
using System.Collections;
using FrimaEngine;

public class ObjectiveCompletePlanetUI : UnityBehaviour {
    public UILabel m_TextLabel;

    public GameObject m_Incomplete;
    public GameObject m_Next;
    public GameObject m_Completed;

    public GameObject m_Checkmark;
    public GameObject m_FailCheckmark;

    /// <summary>
    /// Set by Init and read by HasFocus and DoFocusAnimation; only a focused node runs the
    /// completion animation.
    /// </summary>
    private bool m_HasFocus = false;
    private bool m_IsBoss = false;
    private bool m_HasWin = true;


    public bool HasFocus()
    {
        return m_HasFocus;
    }

    public void Init(int aFaceLevel, bool aIsCompleted, bool aHasFocus, bool aIsBoss, bool aIsMegaBoss, bool aDoAnim, bool aHasWin = true)
    {
        m_HasFocus = aHasFocus;
        m_IsBoss = aIsBoss;
        m_HasWin = aHasWin;

        if(m_HasFocus)
        {
            // A focused node is drawn as completed and also shows the Next marker; with aDoAnim
            // its checkmarks start hidden so DoCompletedAnimation can reveal them after the shake.
            aIsCompleted = true;
        }

        m_Incomplete.SetActive(!aIsCompleted);
        m_Completed.SetActive(aIsCompleted);
        m_Next.SetActive(aHasFocus);
        if(m_HasFocus)
        {
            if(aDoAnim)
            {
                m_Checkmark.SetActive(false);
                if(m_FailCheckmark != null)
                {
                    m_FailCheckmark.SetActive(false);
                }
            }
            else
            {
                GetComponent<TweenScale>().enabled = true;
                m_Checkmark.SetActive(true);
            }
        }
        else
        {
            m_Checkmark.SetActive(aIsCompleted);
        }
        GetComponent<TweenScale>().enabled = false;

        // Boss and mega-boss nodes take a localized title; other nodes take a planet-face label,
        // for example 2-3 when ToPlanetNumber returns 2 and ToFaceNumber returns 3.
        if(aIsBoss || aIsMegaBoss)
        {
            if (aIsBoss)
            {
                m_TextLabel.text = FrimaEngine.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_BOSS_TITLE");
                m_FailCheckmark.SetActive(false);
            }
            else
            {
                m_TextLabel.text = FrimaEngine.MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OBJECTIVE_MEGABOSS_TITLE");
            }
        }
        else
        {
            m_TextLabel.text = FrimaEngine.MonoSingleton<LevelManager>.Instance.ToPlanetNumber(aFaceLevel) + "-" + FrimaEngine.MonoSingleton<LevelManager>.Instance.ToFaceNumber(aFaceLevel);
            string spriteName = FrimaEngine.MonoSingleton<LevelManager>.Instance.GetPlanetIconByFaceLevel(aFaceLevel);
            UISprite uiSprite = null;

            // The same planet icon goes on all three state objects, so switching which one is
            // active does not change the icon; SetDirty makes the sprite redraw with the new name.
            uiSprite = m_Incomplete.GetComponent<UISprite>(); 
            uiSprite.spriteName = spriteName;
            uiSprite.SetDirty();
            uiSprite = m_Next.GetComponent<UISprite>();
            uiSprite.spriteName = spriteName;
            uiSprite.SetDirty();
            uiSprite = m_Completed.GetComponent<UISprite>();
            uiSprite.spriteName = spriteName;
            uiSprite.SetDirty();
        }
    }

    public void DoFocusAnimation(System.Action aAnimationDone)
    {
        if(m_HasFocus)
        {
            StartCoroutine(DoCompletedAnimation(aAnimationDone));
        }
    }

    private IEnumerator DoCompletedAnimation( System.Action aCompleteCallback )
    {
        float shakeDuration = 1.0f;
        // The wait below uses the same shakeDuration, so the reveal starts as the shake ends.
        FrimaEngine.MonoSingleton<ShakeManager>.Instance.Shake(gameObject, new Vector3(0.05f, 0.05f, 0.05f), shakeDuration, 0f, -1);

        yield return new WaitForSeconds(shakeDuration);
        
        m_Next.SetActive(true);
        m_Completed.SetActive(true);
        m_Incomplete.SetActive(false);

        //Checkmarks
        if(m_IsBoss == false || m_HasWin)
        {
            m_Checkmark.SetActive(true);
            FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.SFX_GUI_Select_SelectArtifact.ToString(), 1.0f, 0.0f, 0.0f);
        }
        else if (m_IsBoss && m_HasWin == false)
        {
            m_FailCheckmark.SetActive(true);
            FrimaEngine.MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESFXs.SFX_GUI_Select_PauseMenuSlideOut.ToString(), 1.0f, 0.0f, 0.0f);
        }

        //FXs
        FrimaEngine.MonoSingleton<FXManager>.Instance.SpawnFX(EFX.UI_STAR_BURST, gameObject.transform.position, null);
        GetComponent<TweenScale>().enabled = true;

        // The callback runs after the shake, the reveal and the FX, so callers can chain the next
        // step on it.
        if (aCompleteCallback != null)
        {
            aCompleteCallback();
        }
    }
}
