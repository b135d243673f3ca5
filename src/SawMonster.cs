/*
 * A saw hazard that waits for a tap, then moves along its path with its damage zone live and its
 * visual spinning. A private three-state machine (waiting, activated, stopped) runs inside the
 * base active state. Entering active sets the damage source, subscribes to path node events and
 * waits; leaving active unsubscribes, stops sounds and pauses movement and damage.
 */
using FrimaEngine;
using UnityEngine;

public class SawMonster : InterractiveObject
{
    public DynamicDamageZone m_DamageZone;
    public MoveOnPath m_MoveOnPath;
    public GameObject m_Visual;

    private enum Emotion
    {
        NORMAL,
        EYE_CLOSED,
        ATTACK,
        UNUSED
    }

    private enum State
    {
        WAITING_ACTIVATION,
        ACTIVATED,
        STOPPED
    }
    private StateMachine m_SM;

    protected override void OnEnterInitializing()
    {
        base.OnEnterInitializing();

        // The saw starts paused and still; only OnEnterActivated turns damage and movement on.
        m_DamageZone.Paused = true;
        m_MoveOnPath.m_DoUpdate = false;

        m_SM = new StateMachine();
        m_SM.AddState(State.WAITING_ACTIVATION, StateMachine.TypeActionState.OnEnter, OnEnterWaitingActivation);
        m_SM.AddState(State.ACTIVATED, StateMachine.TypeActionState.OnEnter, OnEnterActivated);
        m_SM.AddState(State.ACTIVATED, StateMachine.TypeActionState.Update, OnUpdateActivated);
        m_SM.AddState(State.STOPPED, StateMachine.TypeActionState.OnEnter, OnEnterStopped);
    }

    protected override void OnButtonDown(TouchInfo aInfo)
    {
        base.OnButtonDown(aInfo);

        if (m_SM.CurrentState == (int)State.WAITING_ACTIVATION)
        {
            // The collider is turned off so further taps do nothing; OnEnterWaitingActivation
            // turns it back on.
            gameObject.GetComponent<BoxCollider>().enabled = false;
            m_SM.SetState(State.ACTIVATED);
        }
    }

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        m_DamageZone.m_Source = ECurveId.SAW_MONSTER;
        // Subscribed here and removed in OnExitActive, so handlers do not pile up over repeated
        // activations.
        m_MoveOnPath.OnNextNode += OnMoveToNextNode;
        m_SM.SetState(State.WAITING_ACTIVATION);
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

        MonoSingleton<AudioManager>.Instance.StopSound(ESFXs.SFX_Monster_Fansaw_Slide.ToString(), 0.5f);
        MonoSingleton<AudioManager>.Instance.StopSound(ESFXs.Sfx_Monster_Saw_Start.ToString(), 0.5f);

        m_MoveOnPath.OnNextNode -= OnMoveToNextNode;
        if (m_SM != null)
        {
            m_SM.SetState(State.STOPPED);
        }
    }

    private void OnMoveToNextNode()
    {
        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Monster_Fansaw_Slide.ToString());
    }

    private void OnEnterWaitingActivation()
    {
        gameObject.GetComponent<BoxCollider>().enabled = true;
        m_EmotionChanger.SetIdle();
    }

    private void OnEnterActivated()
    {
        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.Sfx_Monster_Saw_Start.ToString());

        m_DamageZone.Paused = false;
        m_MoveOnPath.m_DoUpdate = true;
        m_EmotionChanger.ChangeEmotion((int)Emotion.ATTACK);
    }

    private void OnUpdateActivated()
    {
        // 360 × 1.25 degrees per second is 1.25 turns per second about the negative X axis.
        m_Visual.transform.Rotate(Vector3.left, 360 * Time.deltaTime * 1.25f);
    }

    private void OnEnterStopped()
    {
        MonoSingleton<AudioManager>.Instance.StopSound(ESFXs.Sfx_Monster_Saw_Start.ToString(), 0.5f);

        m_DamageZone.Paused = true;
        m_MoveOnPath.m_DoUpdate = false;
        m_EmotionChanger.SetIdle();
    }
}
