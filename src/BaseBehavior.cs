/*
 * Base for behaviors attached to a mob. OnBehaviorAttached caches the grid and mob manager
 * singletons and the Mob component on the same object, then registers with that Mob;
 * OnBehaviorDetached reverses this. The m_Attached flag makes repeated attach or detach calls
 * no-ops, and OnDestroy detaches if still attached. Subclasses override OnBehaviorTick and find
 * the managers null after detach.
 */
using UnityEngine;
using FrimaEngine;

public class BaseBehavior : UnityBehaviour
{
    protected Mob       m_Mob;
    protected bool      m_Attached;
    protected GridManager m_GridManager;
    protected MobManager m_MobManager;

    protected bool  m_Destroyed;

    public bool Attached 
    { 
        get{return m_Attached;}
    }

    public virtual void OnBehaviorAttached()
    {
        if (m_Attached == false)
        {
            m_GridManager = GridManager.Instance;
            m_MobManager = MobManager.Instance;
            m_Mob = GetComponent<Mob>();

            RegisterToMob();
            m_Attached = true;
        }
    }
    protected virtual void RegisterToMob()
    {
        m_Mob.AddBehavior(this);
    }

    protected virtual void UnregisterFromMob()
    {
        if (m_Mob != null)
        {
            m_Mob.RemoveBehavior(this);
        }
    }
    public virtual void OnBehaviorDetached()
    {
        if (m_Attached == true)
        {
            // The flag is cleared before unregistering, so a second detach call during
            // unregistration does nothing.
            m_Attached = false;
            m_GridManager = null;
            m_MobManager = null;
            UnregisterFromMob();
        }
    }

    protected virtual void Clean() { }
    
    protected void OnDestroy()
    {
        m_Destroyed = true;
        if (m_Attached)
            OnBehaviorDetached();
        m_Mob = null;
        base.OnDestroy();
    }

    public virtual void OnBehaviorTick(){}

}
