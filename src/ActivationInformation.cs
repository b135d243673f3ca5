/*
 * Holds an activation window (start and end times) and three state flags; the parameterless
 * constructor sets every flag false and both times to DateTime.MaxValue, so a default instance
 * reports IsDead.
 */
using System;
using UnityEngine;

public class ActivationInformation
{
    public DateTime m_Start;
    public DateTime m_End;

    public bool m_Active;
    public bool m_WillActivate;
    public bool m_InEvent;


    public ActivationInformation() : this(false, false, false, DateTime.MaxValue, DateTime.MaxValue) { }

    public ActivationInformation(bool aActive, bool aWillActivate, bool aInEvent, DateTime aStart, DateTime aEnd)
    {
        m_End = aEnd;
        m_Start = aStart;
        m_Active = aActive;
        m_InEvent = aInEvent;
        m_WillActivate = aWillActivate;
    }


    /// <summary>
    /// True only when all three flags are false; the start and end times are not consulted.
    /// </summary>
    public bool IsDead
    {
        get
        {
            return (!m_Active && !m_WillActivate && !m_InEvent);
        }
    }
}
