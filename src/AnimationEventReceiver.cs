/*
 * Forwards each animation event string to two events: one with the string alone, and one that also
 * passes this receiver.
 */
using UnityEngine;

public class AnimationEventReceiver : FrimaEngine.UnityBehaviour 
{
	public MobsEvent<string> m_Event;
    public MobsEvent<AnimationEventReceiver, string> m_Event2;

    public void OnAnimationEvent(string aEvent)
    {
		m_Event.Invoke(aEvent);
        m_Event2.Invoke(this, aEvent);
    }
}
