/*
 * Camera control for panning and pinch-zooming. OnTouch records up to two touch IDs and, while the
 * input reports a dual touch, turns drag steps into a horizontal pan velocity. LateUpdate turns
 * the change in spacing between the two tracked touches into a zoom velocity along the camera's
 * forward axis. It keeps the zoomed height between the bounds' MinY and MaxY, then pans from the
 * zoomed position within the bounds. Pan velocity decays only while no first finger is tracked;
 * zoom velocity decays on each LateUpdate. SetInput(false) clears tracking and both velocities.
 */
using UnityEngine;
using FrimaEngine;

public class MoveWith2Fingers : AbstractCamera
{
    const float SMOOTH_FACTOR = 1.5f;
    public const float EPSILON  = 0.005f;

    private const string MOUSE_SCROLLWHEEL = "Mouse ScrollWheel";
    //State
    private bool m_IsDualTouching;

    //Panning
    private int m_TouchId = -1;
    int m_TouchId2 = -1;
    private Vector3 m_PanVelocity = Vector3.zero;
    /// <summary>
    /// Multiplier on pan velocity per frame while no finger is tracked; 0.94 loses 6% per frame.
    /// </summary>
    public float m_PanDamping = 0.94f;

    //Zooming
    private Vector3 m_ZoomVelocity = Vector3.zero;
    public bool m_CanZoom = true;

    public float m_ZoomSensivityPC      = 20.0f;
    /// <summary>
    /// Scales the DPI-normalised change in finger spacing into world units along the camera's
    /// forward axis.
    /// </summary>
    public float m_ZoomSensivityMobile  = 20.0f;

    public float m_ZoomDampingPC        = 0.94f;
    public float m_ZoomDampingMobile    = 0.6f;

    protected override void Init()
    {
        base.Init();
    }

    void OnEnable()
    {
        InputManager.Instance.AddDelegate_Touch(OnTouch);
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
            m_TouchId2 = -1;
            m_PanVelocity = Vector3.zero;
            m_ZoomVelocity = Vector3.zero;
           
        }
    }

    void OnTouch(TouchInfo aTouchInfo)
    {
        if (Camera.main == null || aTouchInfo.m_HasStartedOverGUI == true || !m_InputActivated)
            return;

        // Once both slots hold IDs, touches with any other ID are dropped.
        if (m_TouchId != -1 && m_TouchId2 != -1 && aTouchInfo.m_TouchID != m_TouchId && aTouchInfo.m_TouchID != m_TouchId2) // on vérifie qu'on a pas déja fait le premier doigt ni le 2e
        {
            // Dual touch, the second finger is ignored :)
            return;
        }

        // The first slot takes a new finger on its down event. The next different ID, seen while
        // the first slot is filled, goes to the second slot. For example, finger 3 goes down and
        // slot 1 = 3; finger 5 arrives and slot 2 = 5.
        if (aTouchInfo.m_TouchID != m_TouchId2 && m_TouchId == -1 && aTouchInfo.m_IsDown)
            m_TouchId = aTouchInfo.m_TouchID;

        if (aTouchInfo.m_TouchID != m_TouchId && m_TouchId2 == -1 && m_TouchId != -1)
            m_TouchId2 = aTouchInfo.m_TouchID;

        if (!aTouchInfo.m_Released)
        {
            if (aTouchInfo.m_IsDualTouching)
            {
                m_IsDualTouching = true;
                if (float.IsNaN(aTouchInfo.m_ScreenPosCur.x) || float.IsNaN(aTouchInfo.m_ScreenPosCur.y)
                    || float.IsNaN(aTouchInfo.m_ScreenPosLast.x) || float.IsNaN(aTouchInfo.m_ScreenPosLast.y)
                    || !aTouchInfo.m_TouchingGround)
                    return;
                
                if (aTouchInfo.m_IsDown)
                {
                    m_PanVelocity = Vector3.zero;
                    m_ZoomVelocity = Vector3.zero;
                }
                else if (aTouchInfo.m_IsHeldDown)
                {
                    if (GetViewportDistanceTraveled(aTouchInfo.m_ScreenDistanceTraveled) < 0.06f)
                        return;
                    
                    Vector3 dir             = aTouchInfo.m_ScreenPosLast - aTouchInfo.m_ScreenPosCur;
                    Vector3 lastViewPoint   = GetComponent<Camera>().ScreenToViewportPoint(aTouchInfo.m_ScreenPosLast);
                    Vector3 curViewPoint    = GetComponent<Camera>().ScreenToViewportPoint(aTouchInfo.m_ScreenPosCur);
                    float   distTravelled   = (curViewPoint - lastViewPoint).magnitude;
                    float   strength        = 100.0f * distTravelled;
                    
                    dir.Normalize();
                    dir.x *= 1.25f;

                    dir = transform.TransformDirection(dir);
                    dir.y = 0.0f;

                    m_PanVelocity = dir * strength;
                }
            }
            else if (m_IsDualTouching)
            {
                // When the input stops reporting a dual touch after one, the first slot is freed
                // but the second keeps its ID.
                m_TouchId = -1;
                m_IsDualTouching = false;
            }
        }
        else
        {
            m_TouchId = -1;
            m_TouchId2 = -1;
            m_IsDualTouching = false;
        }
    }
    
    float GetViewportDistanceTraveled(float aScreenDistanceTraveled)
    {
        return aScreenDistanceTraveled / ScreenDPI;
    }

    private float ScreenDPI
    {
        get { return Screen.dpi == 0 ? 160 : Screen.dpi; }
    }

    void LateUpdate()
    {
        // Does nothing until the base camera has been initialised.
        if (!m_Initialized)
            return;

        Vector3 originalPosition    = transform.position;
        Vector3 resultPosition      = originalPosition;
        Vector3 wishedPos;

        #region Zoom
        if (m_CanZoom)
        {
            float zoomMvt = 0.0f;
            // Positive zoomMvt means the fingers moved closer. At 160 DPI, spacing going from 400
            // to 320 gives 80 / 160 = 0.5. That is above EPSILON, so the velocity gains forward ×
            // -0.5 × 20, which is 10 units backward.
            if (Input.touchCount >= 2)
            {
                TouchInfo ti0 = InputManager.Instance.GetTouchInfo(m_TouchId);
                TouchInfo ti1 = InputManager.Instance.GetTouchInfo(m_TouchId2);

                float distLastCache = Vector3.Distance(ti0.m_ScreenPosLast, ti1.m_ScreenPosLast);
                float distCurCache = Vector3.Distance(ti0.m_ScreenPosCur, ti1.m_ScreenPosCur);
                zoomMvt = distLastCache - distCurCache;
                zoomMvt /= ScreenDPI;
                
                // Changes within EPSILON after DPI scaling count as none, which filters out
                // jitter.
                if (Mathf.Abs(zoomMvt) <= EPSILON)
                    zoomMvt = 0.0f;

                if (zoomMvt != 0.0f)
                {
                    Vector3 scrollForce = transform.forward * -zoomMvt * m_ZoomSensivityMobile;
                    
                    m_ZoomVelocity += scrollForce;
                }
            }
            
            Vector3 wishedZoomPos = originalPosition + m_ZoomVelocity;
            // Reaching either height limit pins y to that limit, keeps the original x and z, and
            // cancels the zoom velocity.
            if (wishedZoomPos.y <= m_CameraBounds.MinY)
            {
                wishedZoomPos = originalPosition;
                wishedZoomPos.y = m_CameraBounds.MinY;
                m_ZoomVelocity = Vector3.zero;
            }
            else if (wishedZoomPos.y >= m_CameraBounds.MaxY)
            {
                wishedZoomPos = originalPosition;
                wishedZoomPos.y = m_CameraBounds.MaxY;
                m_ZoomVelocity = Vector3.zero;
            }
            
            // If the zoomed point leaves the bounds, x and z stay at the original position and
            // only the y part of the zoom velocity is applied.
            if (!m_CameraBounds.IsPointInsideBounds(wishedZoomPos))
            {
                wishedZoomPos = originalPosition;
                wishedZoomPos.y += m_ZoomVelocity.y;
            }
            {
                resultPosition = wishedZoomPos; // We apply the result with Y only.
                
                originalPosition = wishedZoomPos; // Now the camera has zoomed, the pan should be applied according to its new offset :)
            }
        }
        #endregion

        #region Pan
        Vector3 lWishedPos = originalPosition + m_PanVelocity;
        wishedPos = lWishedPos;

        if (!m_CameraBounds.IsPointInsideBounds(lWishedPos))
        {
            Vector3 validPos = m_CameraBounds.GetNearestValidPosition(lWishedPos);

            // A -1 in x or z means no valid position was found. The clamped point keeps the zoomed
            // height.
            if (validPos.x != -1 && validPos.z != -1)
            {
                wishedPos = validPos;
                wishedPos.y = originalPosition.y; // Safety, we don't want to mix with zoom
            }
        }
        #endregion

        
        if (m_TouchId == -1)
            m_PanVelocity   *= m_PanDamping;

        // With the default 0.6, zoom velocity loses 40% each frame, so a pinch stops quickly.
        m_ZoomVelocity  *= m_ZoomDampingMobile;

        // Compute the camera position, if bounds are reached, then he's stuck :)
        resultPosition += (wishedPos - originalPosition) / SMOOTH_FACTOR;
        transform.position = resultPosition;
    }
}
