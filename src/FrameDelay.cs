/*
 * Rate-limits an action by frame count. CheckAndSetDelay returns true and records the frame only
 * when m_FrameDelay frames have passed since its last success and any extra delay from
 * AddTemporaryFrameDelay has run out.
 */
using FrimaEngine;
using System;
using System.Linq;
using UnityEngine;


[Serializable]
public class FrameDelay
{
    public int m_FrameDelay = 1;
    int m_CurrentFrame = int.MinValue;
    int m_ExtraFrameDelay = int.MinValue;
    public FrameDelay()
    {
    }

    public bool CheckAndSetDelay()
    {
        if (m_CurrentFrame + m_FrameDelay <= Time.frameCount && m_ExtraFrameDelay <= Time.frameCount)
        {
            m_CurrentFrame = Time.frameCount;
            return true;
        }
        return false;
    }

    public void AddTemporaryFrameDelay(int delay)
    {
        m_ExtraFrameDelay = Mathf.Max(Time.frameCount + delay, m_ExtraFrameDelay);
    }
}
