/*
 * Keeps lists of Unity callbacks taking zero to four arguments, each optionally tied to a
 * Component so that the callback is dropped once that component is destroyed. Each struct holds
 * one list of registrations, created on first use. Register adds a callback unless an equal
 * delegate is already listed, and Unregister removes matching entries. Invoke calls a snapshot of
 * the list from newest to oldest and removes entries whose action is null or whose tied component
 * is gone. Because these are structs, a copy taken before the list exists builds its own list,
 * while copies taken afterward share one list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// This is the no-argument event; the generic structs below apply the same rules with one to four
/// arguments.
/// </summary>
public struct MobsEvent
{
    /// <summary>
    /// m_CheckComponent records whether a component was given at registration. Invoke needs it
    /// because m_Component tests false both when none was given and when the given one has since
    /// been destroyed.
    /// </summary>
    public struct Registration
    {
        public System.Action m_Action;
        public Component m_Component;
        public bool m_CheckComponent;
    }

    /// <summary>
    /// A default-constructed struct leaves this null, so members reach it only through Actions.
    /// </summary>
    private List<MobsEvent.Registration> m_Actions;

    /// <summary>
    /// The list is created on first access, so a default MobsEvent works without setup; every
    /// member goes through this getter.
    /// </summary>
    private List<MobsEvent.Registration> Actions
    {
        get
        {
            if (m_Actions == null)
            {
                m_Actions = new List<MobsEvent.Registration>();
                return m_Actions;
            }   
                
            return m_Actions;
        }
    }

    /// <summary>
    /// Equality is checked by delegate value, so registering an equal delegate again does nothing
    /// and keeps the component from the first call. A null action is stored like any other, and the
    /// next Invoke drops it.
    /// </summary>
    public void Register(System.Action aAction, Component aComponent = null)
    {
        for (int i = 0; i < Actions.Count; ++i)
        {
            Registration r = Actions[i];
            if (r.m_Action == aAction)
            {
                return;
            }
        }

        Registration registration = new Registration();
        registration.m_Action = aAction;
        registration.m_Component = aComponent;
        // Unity's != null is false for a component that is already destroyed. Such an entry is
        // therefore treated as untied and never expires.
        registration.m_CheckComponent = registration.m_Component != null;
        Actions.Add(registration);
    }

    /// <summary>
    /// This removes every entry whose delegate is equal to aAction, walking backward so that
    /// RemoveAt does not shift entries not yet visited. During Invoke, a handler removed here is
    /// skipped if its turn has not come yet.
    /// </summary>
    public void Unregister(System.Action aAction)
    {
        for (int i = Actions.Count - 1; i >= 0; --i)
        {
            if (Actions[i].m_Action == aAction)
            {
                Actions.RemoveAt(i);
            }
        }
    }

    public void Invoke()
    {
        // The handlers as the event starts: one that a handler unregisters before its turn is passed over
        Registration[] l_Actions = Actions.ToArray();
        // Handlers run newest first: with A, B and C registered in that order, the calls go C, B,
        // A. Handlers added during this loop are not in the snapshot, so they first run on the
        // next Invoke.
        for (int i = l_Actions.Length - 1; i >= 0; --i)
        {
            // An entry runs only if it is still listed, its action is non-null, and it was either
            // registered untied or its component still tests true. Contains compares the whole
            // struct, so action, component and flag must all match.
            if (Actions.Contains(l_Actions[i]) && l_Actions[i].m_Action != null && (l_Actions[i].m_Component || l_Actions[i].m_CheckComponent == false))
	        {
                l_Actions[i].m_Action();
	        }
            else
            {
                // This drops entries with a null action or a destroyed tied component. For an
                // entry already unregistered, Remove finds nothing and does nothing.
                Actions.Remove(l_Actions[i]);
            }
        }
    }

    /// <summary>
    /// If Clear is called from inside a handler, the rest of the snapshot fails Contains, so none
    /// of those handlers run.
    /// </summary>
    public void Clear()
    {
        Actions.Clear();
    }
}

/// <summary>
/// This is the one-argument event. Unlike MobsEvent, Register has no default component, so callers
/// pass null explicitly for an untied callback.
/// </summary>
public struct MobsEvent<T1>
{
    public struct Registration
    {
        public System.Action<T1> m_Action;
        public Component m_Component;
        public bool m_CheckComponent;
    }

    private List<MobsEvent<T1>.Registration> m_Actions;

    private List<MobsEvent<T1>.Registration> Actions
    {
        get
        {
            if (m_Actions == null)
            {
                m_Actions = new List<MobsEvent<T1>.Registration>();
                return m_Actions;
            }

            return m_Actions;
        }
    }

    /// <summary>
    /// Passing null as aComponent sets m_CheckComponent false, so the entry never expires on its
    /// own.
    /// </summary>
    public void Register(System.Action<T1> aAction, Component aComponent)
    {
        for (int i = 0; i < Actions.Count; ++i)
        {
            Registration r = Actions[i];
            if (r.m_Action == aAction)
            {
                return;
            }
        }

        Registration registration = new Registration();
        registration.m_Action = aAction;
        registration.m_Component = aComponent;
        registration.m_CheckComponent = registration.m_Component != null;
        Actions.Add(registration);
    }

    public void Unregister(System.Action<T1> aAction)
    {
        for (int i = Actions.Count - 1; i >= 0; --i)
        {
            if (Actions[i].m_Action == aAction)
            {
                Actions.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The same aArgs value goes to every handler that passes the checks, in newest-first order.
    /// </summary>
    public void Invoke(T1 aArgs)
    {
        // The handlers as the event starts: one that a handler unregisters before its turn is passed over
        Registration[] l_Actions = Actions.ToArray();
        for (int i = l_Actions.Length - 1; i >= 0; --i)
        {
            if (Actions.Contains(l_Actions[i]) && l_Actions[i].m_Action != null && (l_Actions[i].m_Component || l_Actions[i].m_CheckComponent == false))
            {
                l_Actions[i].m_Action(aArgs);
            }
            else
            {
                Actions.Remove(l_Actions[i]);
            }
        }
    }

    public void Clear()
    {
        Actions.Clear();
    }
}

/// <summary>
/// This is the two-argument event. Its registration, pruning and ordering rules match the
/// one-argument struct.
/// </summary>
public struct MobsEvent<T1, T2>
{
    public struct Registration
    {
        public System.Action<T1, T2> m_Action;
        public Component m_Component;
        public bool m_CheckComponent;
    }

    private List<MobsEvent<T1, T2>.Registration> m_Actions;

    private List<MobsEvent<T1, T2>.Registration> Actions
    {
        get
        {
            if (m_Actions == null)
            {
                m_Actions = new List<MobsEvent<T1, T2>.Registration>();
                return m_Actions;
            }

            return m_Actions;
        }
    }

    /// <summary>
    /// An equal delegate already in the list makes this call a no-op, whatever component is passed.
    /// </summary>
    public void Register(System.Action<T1, T2> aAction, Component aComponent)
    {
        for (int i = 0; i < Actions.Count; ++i)
        {
            Registration r = Actions[i];
            if (r.m_Action == aAction)
            {
                return;
            }
        }

        Registration registration = new Registration();
        registration.m_Action = aAction;
        registration.m_Component = aComponent;
        registration.m_CheckComponent = registration.m_Component != null;
        Actions.Add(registration);
    }

    public void Unregister(System.Action<T1, T2> aAction)
    {
        for (int i = Actions.Count - 1; i >= 0; --i)
        {
            if (Actions[i].m_Action == aAction)
            {
                Actions.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Both arguments go unchanged to each surviving handler, and the last one registered is called
    /// first.
    /// </summary>
    public void Invoke(T1 aArgs1, T2 aArgs2)
    {
        // The handlers as the event starts: one that a handler unregisters before its turn is passed over
        Registration[] l_Actions = Actions.ToArray();
        for (int i = l_Actions.Length - 1; i >= 0; --i)
        {
            if (Actions.Contains(l_Actions[i]) && l_Actions[i].m_Action != null && (l_Actions[i].m_Component || l_Actions[i].m_CheckComponent == false))
            {
                l_Actions[i].m_Action(aArgs1, aArgs2);
            }
            else
            {
                Actions.Remove(l_Actions[i]);
            }
        }
    }

    public void Clear()
    {
        Actions.Clear();
    }
}


/// <summary>
/// This is the three-argument event, with the same rules as the structs above.
/// </summary>
public struct MobsEvent<T1, T2, T3>
{
    public struct Registration
    {
        public System.Action<T1, T2, T3> m_Action;
        public Component m_Component;
        public bool m_CheckComponent;
    }

    private List<MobsEvent<T1, T2, T3>.Registration> m_Actions;

    private List<MobsEvent<T1, T2, T3>.Registration> Actions
    {
        get
        {
            if (m_Actions == null)
            {
                m_Actions = new List<MobsEvent<T1, T2, T3>.Registration>();
                return m_Actions;
            }

            return m_Actions;
        }
    }

    /// <summary>
    /// The component is required here too; pass null to keep the callback until it is unregistered.
    /// </summary>
    public void Register(System.Action<T1, T2, T3> aAction, Component aComponent)
    {
        for (int i = 0; i < Actions.Count; ++i)
        {
            Registration r = Actions[i];
            if (r.m_Action == aAction)
            {
                return;
            }
        }

        Registration registration = new Registration();
        registration.m_Action = aAction;
        registration.m_Component = aComponent;
        registration.m_CheckComponent = registration.m_Component != null;
        Actions.Add(registration);
    }

    public void Unregister(System.Action<T1, T2, T3> aAction)
    {
        for (int i = Actions.Count - 1; i >= 0; --i)
        {
            if (Actions[i].m_Action == aAction)
            {
                Actions.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The snapshot means handlers that unregister others during the call only affect handlers not
    /// yet reached.
    /// </summary>
    public void Invoke(T1 aArgs1, T2 aArgs2, T3 aArgs3)
    {
        // The handlers as the event starts: one that a handler unregisters before its turn is passed over
        Registration[] l_Actions = Actions.ToArray();
        for (int i = l_Actions.Length - 1; i >= 0; --i)
        {
            if (Actions.Contains(l_Actions[i]) && l_Actions[i].m_Action != null && (l_Actions[i].m_Component || l_Actions[i].m_CheckComponent == false))
            {
                l_Actions[i].m_Action(aArgs1, aArgs2, aArgs3);
            }
            else
            {
                Actions.Remove(l_Actions[i]);
            }
        }
    }

    public void Clear()
    {
        Actions.Clear();
    }
}

/// <summary>
/// This is the four-argument event, with the same rules as the structs above.
/// </summary>
public struct MobsEvent<T1, T2, T3, T4>
{
    public struct Registration
    {
        public System.Action<T1, T2, T3, T4> m_Action;
        public Component m_Component;
        public bool m_CheckComponent;
    }

    private List<MobsEvent<T1, T2, T3, T4>.Registration> m_Actions;

    private List<MobsEvent<T1, T2, T3, T4>.Registration> Actions
    {
        get
        {
            if (m_Actions == null)
            {
                m_Actions = new List<MobsEvent<T1, T2, T3, T4>.Registration>();
                return m_Actions;
            }

            return m_Actions;
        }
    }

    public void Register(System.Action<T1, T2, T3, T4> aAction, Component aComponent)
    {
        for (int i = 0; i < Actions.Count; ++i)
        {
            Registration r = Actions[i];
            if (r.m_Action == aAction)
            {
                return;
            }
        }

        Registration registration = new Registration();
        registration.m_Action = aAction;
        registration.m_Component = aComponent;
        registration.m_CheckComponent = registration.m_Component != null;
        Actions.Add(registration);
    }

    /// <summary>
    /// The backward walk keeps indexes valid while matching entries are removed.
    /// </summary>
    public void Unregister(System.Action<T1, T2, T3, T4> aAction)
    {
        for (int i = Actions.Count - 1; i >= 0; --i)
        {
            if (Actions[i].m_Action == aAction)
            {
                Actions.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// A destroyed tied component causes its entry to be removed here instead of called.
    /// </summary>
    public void Invoke(T1 aArgs1, T2 aArgs2, T3 aArgs3, T4 aArgs4)
    {
        // The handlers as the event starts: one that a handler unregisters before its turn is passed over
        Registration[] l_Actions = Actions.ToArray();
        for (int i = l_Actions.Length - 1; i >= 0; --i)
        {
            if (Actions.Contains(l_Actions[i]) && l_Actions[i].m_Action != null && (l_Actions[i].m_Component || l_Actions[i].m_CheckComponent == false))
            {
                l_Actions[i].m_Action(aArgs1, aArgs2, aArgs3, aArgs4);
            }
            else
            {
                Actions.Remove(l_Actions[i]);
            }
        }
    }

    /// <summary>
    /// After Clear, the list object is kept and emptied, so copies that share it see it empty too.
    /// </summary>
    public void Clear()
    {
        Actions.Clear();
    }
}
