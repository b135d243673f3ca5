/*
 * Drags the camera over the ground with one finger. The touch callback turns each held-down drag
 * step into a horizontal velocity. Update adds that velocity to a target position kept inside the
 * camera bounds, then eases the camera toward the target. Only the first finger to touch is
 * tracked; other touch IDs are ignored until it is released. While no finger is tracked, velocity
 * loses 6% per frame, giving an inertial glide.
 */
using UnityEngine;
using FrimaEngine;

public class MoveWith1Finger : AbstractCamera
{
    const float SMOOTH_FACTOR = 1.5f;

    Vector3 m_ScreenPos;
    Vector3 m_LastScreenPos;

    Vector3 m_WishedPos;
    /// <summary>
    /// -1 means no finger is tracked; OnTouch and SetInput use this value.
    /// </summary>
    int m_TouchId = -1;

    Vector3        m_Velocity = Vector3.zero;

    protected override void Init()
    {
        base.Init();
    }

    void OnEnable()
    {
        InputManager.Instance.AddDelegate_Touch(OnTouch);
        m_WishedPos = transform.position;
    }
    void OnDisable()
    {
        if (InputManager.IsInstantiated)
            InputManager.Instance.RemoveDelegate_Touch(OnTouch);
    }

    public override void SetInput(bool aActive)
    {
        base.SetInput(aActive);

        if (!m_InputActivated)
        {
            m_TouchId = -1;
            m_Velocity.Set(0, 0, 0);
            m_WishedPos = transform.position;
        }
    }
    
    void OnTouch(TouchInfo aTouchInfo)
    {
        if (Camera.main == null || aTouchInfo.m_HasStartedOverGUI == true || !m_InputActivated)
            return;

        if (m_TouchId == -1)
        {
            m_TouchId = aTouchInfo.m_TouchID;
        }
        else if (m_TouchId != aTouchInfo.m_TouchID)
        {
            // Dual touch, the second finger is ignored :)
            return;
        }

        if (!aTouchInfo.m_Released)
        {
            if (float.IsNaN(aTouchInfo.m_ScreenPosCur.x) || float.IsNaN(aTouchInfo.m_ScreenPosCur.y)
                || float.IsNaN(aTouchInfo.m_ScreenPosLast.x) || float.IsNaN(aTouchInfo.m_ScreenPosLast.y)
                || !aTouchInfo.m_TouchingGround)
                return;

            if (aTouchInfo.m_IsDown)
            {
                m_Velocity.Set(0, 0, 0);
                m_WishedPos = transform.position;
            }
            else if (aTouchInfo.m_IsHeldDown)
            {
                // Tiny movements are ignored. The traveled screen distance is divided by DPI (160
                // when unknown), so at 160 DPI any travel under 9.6 does not pan.
                if (GetViewportDistanceTraveled(aTouchInfo.m_ScreenDistanceTraveled) < 0.06f)
                    return;

                // Direction is last minus current, so the camera moves against the finger and the
                // ground appears to follow it. After normalising, x is scaled by 1.25. It is then
                // turned into world space and flattened to y = 0. Its length is 100 times this
                // step's viewport distance.
                Vector3 dir             = aTouchInfo.m_ScreenPosLast - aTouchInfo.m_ScreenPosCur;
                Vector3 lastViewPoint   = GetComponent<Camera>().ScreenToViewportPoint(aTouchInfo.m_ScreenPosLast);
                Vector3 curViewPoint    = GetComponent<Camera>().ScreenToViewportPoint(aTouchInfo.m_ScreenPosCur);
                float   distTravelled   = (curViewPoint - lastViewPoint).magnitude;
                float   strength        = 100.0f * distTravelled;

                dir.Normalize();
                dir.x *= 1.25f;

                dir = transform.TransformDirection(dir);
                dir.y = 0.0f;

                m_Velocity = dir * strength;
            }
        }
        else
        {
            m_TouchId = -1;
        }
    }

    float GetViewportDistanceTraveled(float aScreenDistanceTraveled)
    {
        float dpi = Screen.dpi == 0 ? 160 : Screen.dpi;
        float distance = aScreenDistanceTraveled / dpi;
        return distance;

    }

    void Update()
    {
        // Each frame the camera covers two thirds (1 / 1.5) of the gap to the target.
        Vector3 lWishedPos   = m_WishedPos + m_Velocity;

        if (m_CameraBounds.IsPointInsideBounds(lWishedPos))
        {
            m_WishedPos = lWishedPos;
        }
        else
        {
            Vector3 validPos = m_CameraBounds.GetNearestValidPosition(lWishedPos);

            // A -1 in x or z is treated as no valid position, and the target is left unchanged.
            if (validPos.x != -1 && validPos.z != -1)
            {
                m_WishedPos = validPos;
            }
        }


        if (m_TouchId == -1)
        {
            m_Velocity.Set(m_Velocity.x * 0.94f, m_Velocity.y * 0.94f, m_Velocity.z * 0.94f);
        }

        // Compute the camera position, if bounds are reached, then he's stuck :)
        transform.position = transform.position + (m_WishedPos - transform.position) / SMOOTH_FACTOR;
    }
}
