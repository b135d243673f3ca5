/*
 * Fires m_Seen while a breadcrumb marker is vertically on screen, and hides the marker once it has
 * been seen and then scrolled 20 pixels past an edge. Update projects the marker through the
 * camera of the nearest ancestor UIScrollListMob, which BreadcrumbCamera finds once and caches.
 * CheckBreadcrumbSeen then acts on the resulting edge distance. SetState(false) clears the seen
 * flag, so a reactivated marker has to be seen again before it can hide itself.
 */
using System.Linq;
using FrimaEngine;
using UnityEngine;

public class Breadcrumb : UnityBehaviour
{
    public UISprite m_Breadcrumb;
    public MobsEvent m_Seen;

    Camera m_ScrollCamera;
    bool m_WasSeen = false;

    protected Camera BreadcrumbCamera
    {
        get
        {
            if (!m_ScrollCamera)
            {
                GameObject currentGO = transform.parent.gameObject;
                while (m_ScrollCamera == null && currentGO != null)
                {
                    UIScrollListMob newScrollListMob = currentGO.GetComponent<UIScrollListMob>();
                    if (newScrollListMob != null)
                    {
                        m_ScrollCamera = newScrollListMob.m_Cam;
                    }
                    else
                    {
                        currentGO = currentGO.transform.parent.gameObject;
                    }
                }
            }
            return m_ScrollCamera;
        }
    }

    public void SetState(bool aState)
    {
        gameObject.SetActive(aState);

        if (!aState)
        {
            m_WasSeen = false;
        }
    }

    public bool GetState()
    {
        return gameObject.activeSelf;
    }

    void Update()
    {
        Vector3 breadcrumbPosition = BreadcrumbCamera.WorldToScreenPoint(m_Breadcrumb.transform.position);
        int screenHeight = BreadcrumbCamera.pixelHeight;

        float breadcrumbY = breadcrumbPosition.y;
        // This is the distance to the nearer top or bottom screen edge, and it is negative when
        // the marker is off screen. With a height of 1000 and y at 1030, it is min(-30, 1030) =
        // -30.
        float distanceToBreadcrumb = Mathf.Min(screenHeight - breadcrumbY, breadcrumbY);

        CheckBreadcrumbSeen(distanceToBreadcrumb);
    }

    // Check whether the breadcrumb is out of view or partially visible
    void CheckBreadcrumbSeen(float edgeDistance)
    {
        if (edgeDistance > 0f)
        {
            m_Seen.Invoke();
            m_WasSeen = true;
        }
        else if (m_WasSeen && edgeDistance <= -20f)
        {
            SetState(false);
        }
    }
}
