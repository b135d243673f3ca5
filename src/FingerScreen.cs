/*
 * Tutorial finger overlay. FingerScreenInfo holds the finger style, a target transform with the
 * camera that renders it, a Z rotation (-1 keeps the current one) and a blockers flag. InitInfos
 * hides every finger container, shows the one for the style, applies the rotation and sets the
 * blockers. Update then moves that container each frame to the target, mapped through the target
 * camera's screen space into this screen's camera.
 */
using UnityEngine;

public class FingerScreenInfo
{

    /// <summary>
    /// FingerType
    /// HoldingFinger = Finger are a nice pose and circlin for come time, used to indicate the slingshot or something similar 
    /// PointingFinger = The finger do a point like animation, used to indicate something
    /// </summary>
    public EFingerType m_FingerType
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Camera that renders m_Transform; ScreenPosition uses it to project the target to screen
    /// space.
    /// </summary>
    private Camera m_TransformCamera;

    private Transform m_Transform;

    public int mRotation;

    public bool mActivateBlockers;

    public FingerScreenInfo(EFingerType aFingerType, Camera transformCamera, Transform aTransform,int aRotation = -1,bool aActivateBlockers = true)
    {
        m_FingerType = aFingerType;
        m_Transform = aTransform;
        m_TransformCamera = transformCamera;
        // -1 is the "no rotation" value that InitInfos checks before it sets eulerAngles.
        mRotation = aRotation;
        mActivateBlockers = aActivateBlockers;
    }

    /// <summary>
    /// After Clean, ScreenPosition throws inside its try and returns the origin.
    /// </summary>
    public void Clean()
    {
        m_Transform = null;
        m_TransformCamera = null;
    }

    /// <summary>
    /// Projects from world to screen with the target's camera, then from screen to world with the
    /// given camera. Any exception, such as after Clean or with a destroyed target, gives (0,0).
    /// The Vector2 result drops z.
    /// </summary>
    public Vector2 ScreenPosition(Camera camera)
    {
        try
        {
            var v = m_TransformCamera.WorldToScreenPoint(m_Transform.position);            
            return camera.ScreenToWorldPoint(v);
        }
        catch
        {
            return new Vector2(0, 0);
        }
    }
}

public class FingerScreen : FrimaEngine.UIScreen
{

    public GameObject m_HoldingFingerContainer;
    public GameObject m_PointingFingerContainer;
    public GameObject m_SpammingFingerContainer;
    public GameObject m_SwipingFingerContainer;

    public GameObject m_Blockers;

    public Transform m_Finger;

    FingerScreenInfo m_Info;

    public override void InitInfos(object a_Infos)
    {
        m_Info = (FingerScreenInfo)a_Infos;
        m_HoldingFingerContainer.SetActive(false);
        m_PointingFingerContainer.SetActive(false);
        m_SpammingFingerContainer.SetActive(false);
        m_SwipingFingerContainer.SetActive(false);

        m_Blockers.SetActive(m_Info.mActivateBlockers);

        switch (m_Info.m_FingerType)
        {
            case EFingerType.HoldingFinger:
                m_HoldingFingerContainer.SetActive(true);
                // m_Finger becomes the container's transform, so Update moves the whole visible
                // container.
                m_Finger = m_HoldingFingerContainer.GetComponent<Transform>();
                if (m_Info.mRotation != -1)
                    m_HoldingFingerContainer.transform.eulerAngles = new Vector3(0, 0, m_Info.mRotation);
                break;
            case EFingerType.PointingFinger:
                m_PointingFingerContainer.SetActive(true);
                m_Finger = m_PointingFingerContainer.GetComponent<Transform>();
                if (m_Info.mRotation != -1)
                    m_PointingFingerContainer.transform.eulerAngles = new Vector3(0, 0, m_Info.mRotation);
                break;
            case EFingerType.SpammingFinger:
                m_SpammingFingerContainer.SetActive(true);
                m_Finger = m_SpammingFingerContainer.GetComponent<Transform>();
                if (m_Info.mRotation != -1)
                    m_SpammingFingerContainer.transform.eulerAngles = new Vector3(0, 0, m_Info.mRotation);
                break;
            case EFingerType.SwipingFinger:
                m_SwipingFingerContainer.SetActive(true);
                m_Finger = m_SwipingFingerContainer.GetComponent<Transform>();
                if (m_Info.mRotation != -1)
                    m_SwipingFingerContainer.transform.eulerAngles = new Vector3(0, 0, m_Info.mRotation);
                break;
        }

        base.InitInfos(a_Infos);
    }

    void Update()
    {
        //Put the finger to the screen position because it cannot use the same space as info, who is in a virtual space the original camera
        m_Finger.position = m_Info.ScreenPosition(m_ScreenCameras[0]);
    }
}
