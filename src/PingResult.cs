/*
 * Carries the outcome of a connectivity check: the web request, whether it connected and the time
 * left before timeout.
 */
using UnityEngine;

public class PingResult
{
    public WWW www;
    public bool m_IsConnected = false;
    public float m_RemainingTimeout = 0f;

    public static PingResult NullPingResult()
    {
        PingResult res = new PingResult();
        res.m_IsConnected = false;
        res.www = new WWW(string.Empty);
        res.m_RemainingTimeout = 0f;
        return res;
    }
}
