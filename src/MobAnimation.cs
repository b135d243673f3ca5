/*
 * Plays per-frame position and rotation keyframes on a mob's visual child. Each tick advances the
 * frame by the animation manager's DeltaFrame and writes that keyframe to the visual's local
 * transform. At the end of an animation it raises OnMobAnimationDone and switches to the queued
 * animation. PlayAnim only queues an animation unless told to switch at once, so the current one
 * keeps looping until its next wrap. OnBehaviorAttached must run before ticking, since it loads
 * the Idle data and the visual transform.
 */
using UnityEngine;
using System;
using FrimaEngine;
using DG.Tweening;

public enum MobAnimation
{
    Idle,
    Walk,
    Attack,
    AttackEnd,
    Hyper,
    Happiness,
    DayDeath,
    DayEntrance,
    DayEnd,
    Yawning,
    Run,
    Hit,
    Surprise,
    Spawn,
    Unspawn,
    FrozenWalk,
    PoisonedWalk
}

public class MobAnimationController : BaseBehavior
{
    public delegate void EventHandler(MobAnimation aMobAnimation);
    public event EventHandler OnMobAnimationDone;

    MobAnimData         m_CurrentAnimData;
    int                 m_CurrentFrame;
    AnimationManager    m_AnimationManager;
    MobAnimation        m_NextAnim;
    Transform           m_MobVisualTransform;
            
    Action              m_Callback;

    protected void OnDestroy()
    {
        base.OnDestroy();
    }
    public MobAnimation CurrentAnimation
    {
        get { return m_CurrentAnimData.m_MobAnimation; }
    }

    public override void OnBehaviorAttached()
    {
        base.OnBehaviorAttached();

        m_AnimationManager = AnimationManager.Instance;

        m_CurrentAnimData = m_AnimationManager.GetMobAnimData(m_Mob, MobAnimation.Idle);
        m_CurrentFrame = 0;
        m_MobVisualTransform = m_Mob.m_MobVisual.transform;
    }

    public override void OnBehaviorDetached()
    {
        base.OnBehaviorDetached();
    }

    public override void OnBehaviorTick()
    {
        base.OnBehaviorTick();

        NextFrame();
    }

    public void SetRandomFrameOnCurrentAnim()
    {
        // Range with int arguments excludes the upper bound, so this picks a frame from 0 to
        // frameCount - 1.
        m_CurrentFrame = UnityEngine.Random.Range(0, m_CurrentAnimData.frameCount);
    }

    void NextFrame()
    {
        m_CurrentFrame += m_AnimationManager.DeltaFrame;
       
        if (m_CurrentFrame >= m_CurrentAnimData.frameCount)
        {
            m_CurrentFrame -= m_CurrentAnimData.frameCount; // Save us from some frames if we don't do it frame by frame.
            // Overshooting by a whole loop or more restarts at 0 rather than indexing past the
            // keyframe arrays. For example, with 30 frames, 28 + 65 = 93 wraps to 63, which is
            // still too large.
            if (m_CurrentFrame >= m_CurrentAnimData.frameCount)
            {
                m_CurrentFrame = 0;
            }

            if (OnMobAnimationDone != null)
            {
                OnMobAnimationDone.Invoke(m_CurrentAnimData.m_MobAnimation);
            }

            SelectNextAnim();
        }

        m_MobVisualTransform.localPosition = m_CurrentAnimData.m_Position[m_CurrentFrame];
        m_MobVisualTransform.localEulerAngles = m_CurrentAnimData.m_Rotation[m_CurrentFrame];
    }

    /// <summary>
    /// Switches and resets to frame 0 only when the queued animation differs from the current one,
    /// and returns whether it switched. Queuing the current animation leaves it looping.
    /// </summary>
    bool SelectNextAnim()
    {
        if (m_CurrentAnimData != null && m_CurrentAnimData.m_MobAnimation != m_NextAnim)
        {
            m_CurrentAnimData = m_AnimationManager.GetMobAnimData(m_Mob, m_NextAnim);
            m_CurrentFrame = 0;
            return true;
        }

        return false;
    }

	public void PlayAnim(MobAnimation aAnim, bool aPlayNow = false)
	{
		m_NextAnim = aAnim;
        if (aPlayNow)
        {
            SelectNextAnim();
        }
	}

    public void RestartCurrentAnim()
    {
        m_CurrentFrame = 0;
    }

}
