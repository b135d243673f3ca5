/*
 * Drives Animator triggers on this GameObject for a buff screen's In/Out, roll and active states.
 * PlayIn and PlayOut stop any pending delayed request, then either wait m_InDelay or m_OutDelay in
 * a coroutine or set the trigger at once. The static InstantIn and InstantOut overloads work on
 * any Animator, and each clears the opposite trigger before setting its own. Awake must cache the
 * Animator before any instance method is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;

public class NewBuffScreenAnimationTriggers : UnityBehaviour {
    /// <summary>
    /// Trigger names are hashed once into shared static ints, so each SetTrigger or ResetTrigger
    /// call passes an id instead of hashing a string again; the static overloads use the same ids.
    /// </summary>
    public static readonly int InTriggerName = Animator.StringToHash("In");
    public static readonly int OutTriggerName = Animator.StringToHash("Out");
    public static readonly int RollOut = Animator.StringToHash("RollOut");
    public static readonly int ActiveOff = Animator.StringToHash("ActiveOff");
    public static readonly int Active = Animator.StringToHash("Active");
    public static readonly int RollIn = Animator.StringToHash("RollIn");
    /// <summary>
    /// Cached in Awake from this GameObject. PlayIn, PlayOut and the roll and active methods skip
    /// work when it is missing; ResetAllTriggers, IsTriggerSet and SetTrigger use it directly.
    /// </summary>
    private Animator m_Animator;
    /// <summary>
    /// Seconds DelayedIn waits before setting In; m_OutDelay does the same for Out.
    /// </summary>
    public float m_InDelay;
    public float m_OutDelay;

    private Coroutine m_InCoroutine;
    private Coroutine m_OutCoroutine;
    public void PlayIn(bool delay = true)
    {
        // Both stored coroutines are passed to SafeStop first, so a delayed Out requested earlier
        // does not fire after this In request.
        CoroutineExtensions.SafeStop(m_InCoroutine, this);
        CoroutineExtensions.SafeStop(m_OutCoroutine, this);
        if (delay)
        {
            m_InCoroutine = StartCoroutine(DelayedIn());
        }
        else
        {
            InstantIn(m_Animator);
        }
    }

    private IEnumerator DelayedIn()
    {
        yield return new WaitForSeconds(m_InDelay);
        InstantIn(m_Animator);
    }

    public void InstantIn()
    {
        InstantIn(m_Animator);
    }

    public static void InstantIn(Animator animator)
    {
        if (animator)
        {
            // Clearing a pending Out before setting In keeps the animator from taking the Out
            // transition right after In; InstantOut mirrors this.
            animator.ResetTrigger(OutTriggerName);
            animator.SetTrigger(InTriggerName);
        }
    }

    public void PlayOut(bool delay = true)
    {
        CoroutineExtensions.SafeStop(m_InCoroutine, this);
        CoroutineExtensions.SafeStop(m_OutCoroutine, this);
        if (delay)
        {
            m_OutCoroutine = StartCoroutine(DelayedOut());
        }
        else
        {
            InstantOut(m_Animator);
        }
    }

    private IEnumerator DelayedOut()
    {
        yield return new WaitForSeconds(m_OutDelay);
        InstantOut(m_Animator);
    }

    public void InstantOut()
    {
        InstantOut(m_Animator);
    }

    public static void InstantOut(Animator animator)
    {
        if (animator)
        {
            animator.ResetTrigger(InTriggerName);
            animator.SetTrigger(OutTriggerName);
        }
    }

    public void PlayRollIn()
    {
        if (m_Animator)
        {
            m_Animator.SetTrigger(RollIn);
        }
    }

    public void PlayRollOut()
    {
        if (m_Animator)
        {
            m_Animator.SetTrigger(RollOut);
        }
    }

    public void PlayActiveOff()
    {
        if (m_Animator)
        {
            m_Animator.SetTrigger(ActiveOff);
        }
    }

    public void PlayActive()
    {
        if (m_Animator)
        {
            m_Animator.SetTrigger(Active);
        }
    }

    public void ResetAllTriggers()
    {
        m_Animator.ResetTrigger(InTriggerName);
        m_Animator.ResetTrigger(OutTriggerName);
        m_Animator.ResetTrigger(RollOut);
        m_Animator.ResetTrigger(ActiveOff);
        m_Animator.ResetTrigger(ActiveOff);
        m_Animator.ResetTrigger(Active);
        m_Animator.ResetTrigger(OutTriggerName);
        m_Animator.ResetTrigger(RollIn);
    }

    /// <summary>
    /// Reads the trigger through GetBool; true means it was set and not yet consumed by a
    /// transition.
    /// </summary>
    public bool IsTriggerSet(int aName)
    {
        return m_Animator.GetBool(aName);
    }

    public void SetTrigger(int aName)
    {
        m_Animator.SetTrigger(aName);
    }

    void Awake()
    {
        m_Animator = GetComponent<Animator>();
    }
}
