using System;
using UnityEngine;
using FrimaEngine;

/// <summary>
/// For Scroll rendering
/// </summary>
public class ScrollableRenderer : UnityBehaviour
{
    #region attributs

    /// <summary>
    /// to handle the data sent from scrolllist manager
    /// </summary>
    protected object m_InfoObject;

    /// <summary>
    /// To probe the bounding size of the renderer and use from ScrollList in NGUI
    /// </summary>
    [HideInInspector]
    public RData m_RDataRef;

    protected UIDraggableScrollCamera m_UIDragCameraRef;

    public UIWidget m_SizorGuide;
    
    protected UIDragScrollCamera[] m_UIDragCameras;

    protected Bounds m_Bounds = new Bounds();

    #endregion

    #region events

    public event Action<object> DataModelUpdate;

    #endregion


    #region Accessors
    /// <summary>
    /// Return the UIDragcameras attach to this renderer
    /// the UIDragCameras'll share the UIDraggableCamera through the ComplexscrollObject manager
    /// </summary>
    public UIDragScrollCamera[] UIDragCameras
    {
        get
        {
            // Cached on first read. Children added later are missed until UIDragCamerasRefresh is
            // read.
            if (m_UIDragCameras == null)
            {
                m_UIDragCameras = GetComponentsInChildren<UIDragScrollCamera>();
            }
            return m_UIDragCameras;
        }
    }

    /// <summary>
    /// Return the UIDragcameras attach to this renderer
    /// the UIDragCameras'll share the UIDraggableCamera through the ComplexscrollObject manager
    /// </summary>
    public UIDragScrollCamera[] UIDragCamerasRefresh
    {
        get
        {
            m_UIDragCameras = GetComponentsInChildren<UIDragScrollCamera>();
            return m_UIDragCameras;
        }
    }

    /// <summary>
    /// Provvide by the scrollList, knowing that the renderer haven't  a panel attached
    /// So the scrollList ( derived by the ComplexScrollObject) provide it's draggableCamera to each Renderer
    /// </summary>
    public UIDraggableScrollCamera UIDragCameraRef
    {
        get
        {
            return m_UIDragCameraRef;
        }

        set
        {
            // Only the drag cameras cached at this moment are re-pointed. Assigning null stores
            // null but leaves them on the previous camera.
            if (value != m_UIDragCameraRef)
            {
                m_UIDragCameraRef = value;
                if (m_UIDragCameraRef != null)
                {
                    foreach (UIDragScrollCamera l_DragCamera in m_UIDragCameras)
                    {
                        l_DragCamera.draggableCamera = m_UIDragCameraRef;
                    }
                }
            }
        }
    }

    public Bounds RendererBounds
    {
        get
        {
            // A zero size means "not computed yet", so the bounds are rebuilt from SizorGuide and
            // centred on the origin. For example, a 200x80 guide gives extents 100x40. Setting
            // zero-size bounds forces a rebuild on the next read.
            if (m_Bounds.size == Vector3.zero)
            {
                m_Bounds = new Bounds(Vector3.zero, new Vector3(SizorGuide.width, SizorGuide.height, 0));
            }
            return m_Bounds;
        }

        set
        {
            if (value != m_Bounds)
            {
                m_Bounds = value;
            }
        }
    }

    public Bounds RendererBoundsRefresh
    {
        get
        {          
            m_Bounds = new Bounds(Vector3.zero, new Vector3(SizorGuide.width, SizorGuide.height, 0));
            return m_Bounds;
        }
    }

    public Bounds CalculBounds()
    {
        m_Bounds = new Bounds(Vector3.zero, new Vector3(SizorGuide.width, SizorGuide.height, 0));

        return m_Bounds;
    }

    public object DataModel
    {
        get
        {
            return m_InfoObject;
        }

        set
        {
            if (value != m_InfoObject)
            {
                m_InfoObject = value;
                // Fires only for a changed, non-null model, compared by reference. Clearing to
                // null updates without telling listeners.
                if (value != null && DataModelUpdate != null)
                {
                    DataModelUpdate(m_InfoObject);
                }
            }
        }
    }
	
	public UIWidget SizorGuide {
		get
		{
            if (m_SizorGuide == null)
            {
            }
            return m_SizorGuide;
		}
	}
	
	#endregion

    #region MonoBehaviour Messages
    protected void Awake()
    {
        if (m_UIDragCameras == null)
        {
            m_UIDragCameras = GetComponentsInChildren<UIDragScrollCamera>();
        }
    }


    protected void Start()
    {
        // Used only if nothing set the bounds before Start. It measures all widgets under this
        // transform.
        if (m_Bounds.size == Vector3.zero)
        {
            this.m_Bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
        }

    }


    protected void OnDestroy()
    {
        m_InfoObject = null;
        m_SizorGuide = null;
        m_UIDragCameras = null;
        m_UIDragCameraRef = null;
        DataModelUpdate = null;
    }

    #endregion

	#region UI Life cycle tracking

    public virtual void OnPool()
    {
        // Handlers are dropped before the model is cleared, so pooling never notifies old
        // listeners. Subscribers must register again after OnUnPool.
        DataModelUpdate = null;
        DataModel = null;
    }

    public virtual void OnUnPool(object a_DataModel)
    {
        // DataModelUpdate is raised here only if handlers were attached since OnPool and the model
        // is not null.
        DataModel = a_DataModel;
    }

    #endregion
}
