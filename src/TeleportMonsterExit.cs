/*
 * Exit end of a teleport monster, found by its m_Id. A two-state machine switches between idle and
 * farting when StartFarting and StopFarting are called. Each state's entry sets the emotion, the
 * animation and emission on all child particle systems, which keep playing so that only emission
 * changes.
 */
using UnityEngine;

public class TeleportMonsterExit : InterractiveObject
{    
    private enum State
    {
        IDLE = 0,
        FARTING = 1,
    }
    private enum Emotion : int
    {
        RESERVED_1 = 0,
        RESERVED_2 = 1,
        IDLE = 2,
        FARTING = 3,
    }

    private const string ANIM_IDLE = "Monster_Portal_ExitIdle";
    private const string ANIM_FARTING = "Monster_Portal_FartingEject";

    public ParticleSystem m_PS = null;
    /// <summary>
    /// Filled in OnExitPool. EnableEmission reads it, so OnExitPool has to run before
    /// initialization.
    /// </summary>
    private ParticleSystem[] m_PSList;

    private LegacyAnimation m_AllalorAnim;

    private StateMachine m_SM = null;

    public override void OnExitPool()
    {
        // The list holds the root system as well as its children.
        m_PSList = m_PS.GetComponentsInChildren<ParticleSystem>();
        m_PS.Play(true);
        EnableEmission(false);
        base.OnExitPool();
    }

    protected override void Clean()
    {
        m_PS.Stop(true);
        m_PS.Clear();
        m_SM = null;

        base.Clean();
    }

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        m_AllalorAnim = GetComponentInChildren<LegacyAnimation>();

        m_SM = new StateMachine();

        m_SM.AddState(State.IDLE, StateMachine.TypeActionState.OnEnter, OnEnterIdle);

        m_SM.AddState(State.FARTING, StateMachine.TypeActionState.OnEnter, OnEnterFarting);

        // Starts in IDLE, so the first StartFarting has a state to move from.
        m_SM.SetState(State.IDLE);

        m_AllalorAnim.GoToRandomFrame(ANIM_IDLE);

        EnableEmission(false);
        m_PS.Clear();
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();

        if (m_SM != null)
        {
            m_SM.SMUpdate();
        }
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();

        if (m_SM != null)
        {
            m_SM.SetState(State.IDLE);
        }
    }

    private void EnableEmission(bool aEnabled)
    {
        for (int i = 0; i < m_PSList.Length; ++i)
        {
            var emission = m_PSList[i].emission;
            emission.enabled = aEnabled;
        }
    }

    /// <summary>
    /// Moves only from IDLE. Repeated calls while farting do not rerun the enter actions.
    /// </summary>
    public void StartFarting()
    {
        if (m_SM.CurrentState == (int)State.IDLE)
        {
            m_SM.SetState((int)State.FARTING);
        }
    }

    /// <summary>
    /// Moves only from FARTING, so calling it while idle changes nothing.
    /// </summary>
    public void StopFarting()
    {
        if (m_SM.CurrentState == (int)State.FARTING)
        {
            m_SM.SetState((int)State.IDLE);
        }
    }

    private void OnEnterIdle()
    {
        EnableEmission(false);
        m_EmotionChanger.ChangeEmotion((int)Emotion.IDLE);
        m_AllalorAnim.PlayAnim(ANIM_IDLE);
    }

    private void OnEnterFarting()
    {
        m_EmotionChanger.ChangeEmotion((int)Emotion.FARTING);
        EnableEmission(true);
        m_AllalorAnim.PlayAnim(ANIM_FARTING);
    }
}
