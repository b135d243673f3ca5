/*
 * Moves a widget between an open and a close local position, by drag or by click. A drag moves the
 * target directly within the range between the two positions, and on release OnDragEnd snaps it to
 * one end using m_OpenThreshold. Open and Close kill any running tween, run their EventDelegate
 * lists with current set to this panel, then start a bounce tween to the chosen end.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class UISlidePanel : UIWidgetContainer 
{
  /// <summary>
  /// Non-null only while the m_OnOpen or m_OnClose callbacks execute, so they can tell which panel
  /// fired.
  /// </summary>
  public static UISlidePanel  current;
  public Vector3 m_OpenPosition;
  public Vector3 m_ClosePosition;
  [Range( 0, 1)]
  public float m_OpenThreshold = 0.5f;
  public float m_TweenLength = 0.5f;
  public bool  m_OpenCloseOnRelease = true;
  public List<EventDelegate> m_OnOpen = new List<EventDelegate>();
  public List<EventDelegate> m_OnClose = new List<EventDelegate>();
  public UIWidget m_MoveTarget;
  public bool m_StartOpen;

  private bool m_InitDone;
  private UIWidget m_Widget;
  private float m_OpenCloseDistance;
  /// <summary>
  /// The drag position. Open and Close set it to their target, so a drag resumes from the target
  /// even if the tween has not finished.
  /// </summary>
  private Vector3 m_CurrentPosition;
  private bool m_IsDraging;
  private bool m_IsOpen;
  private Tweener m_Tweener;

  public virtual bool isEnabled 
  {
    get {
      return enabled; 
    }
    set {
      enabled = value;
    }

  }
  void Awake ()
  {
    if( !m_InitDone)
    {
      OnInit();
    }
  }

  void Start ()
  {
    if( isEnabled)
    {
        if(m_StartOpen)
        {
          Open();
        }
        else
        {
          Close();
        }
    }
  }

  void OnDestroy()
  {
    if(m_Tweener != null)
    {
      m_Tweener.Kill();
      m_Tweener = null;
    }
  }

  void OnInit()
  {
    m_Widget = GetComponent<UIWidget>( );
    
    if(m_MoveTarget == null)
    {
        m_MoveTarget = m_Widget;
      if( m_MoveTarget == null)
      {
        // With no move target, the component disables itself, so Start then skips its initial Open
        // or Close.
        isEnabled = false;
      }
    }
    m_OpenCloseDistance = Vector3.Distance(m_OpenPosition, m_ClosePosition);
    m_InitDone = true;
  }

  void OnDragStart()
  {
    m_IsDraging = true;
  }

  void OnDrag( Vector2 aDelta )
  {
    if( m_IsDraging)
    {
      // Each axis is clamped with the close coordinate as minimum and the open coordinate as
      // maximum.
      m_CurrentPosition.x = Mathf.Clamp(m_CurrentPosition.x + aDelta.x, m_ClosePosition.x, m_OpenPosition.x); 
      m_CurrentPosition.y = Mathf.Clamp(m_CurrentPosition.y + aDelta.y, m_ClosePosition.y, m_OpenPosition.y); 
      m_MoveTarget.transform.localPosition = m_CurrentPosition;
    }
  }

  void OnDragEnd()
  {
    m_IsDraging = true;
    if(m_IsOpen)
    {
      // Example: open (0,0,0), close (-300,0,0) and threshold 0.5 give a 150 limit. An open panel
      // dragged to x -200 is 100 from close, so it closes; otherwise it reopens.
      if( Vector3.Distance(m_CurrentPosition, m_ClosePosition) < m_OpenCloseDistance * m_OpenThreshold)
      {
        Close();  
      }
      else
      {
        Open();
      }

    }
    else
    {
      if(Vector3.Distance(m_CurrentPosition, m_OpenPosition) < m_OpenCloseDistance * m_OpenThreshold)
      {
        Open();  
      }
      else
      {
        Close();
      }
    }
  }

  void OnClick()
  {
    if( m_OpenCloseOnRelease)
    {
      if( m_IsOpen)
      {
        Close();
      }
      else
      {
        Open();
      }
    }
  }

  public void Open()
  {
    if(m_Tweener != null)
    {
      m_Tweener.Kill();
      m_Tweener = null;
    }
    current = this;
    EventDelegate.Execute(m_OnOpen);
    current = null;
    m_CurrentPosition = m_OpenPosition;
    m_Tweener = m_MoveTarget.transform.DOLocalMove(m_CurrentPosition, m_TweenLength).SetEase(Ease.OutBounce).OnComplete(() => {
      m_Tweener = null;
    });

    m_IsOpen = true;
  }

  public void Close()
  {
    if(m_Tweener != null)
    {
      m_Tweener.Kill();
      m_Tweener = null;
    }
    current = this;
    EventDelegate.Execute(m_OnClose);
    current = null;
    m_CurrentPosition = m_ClosePosition;
    m_Tweener = m_MoveTarget.transform.DOLocalMove(m_CurrentPosition, m_TweenLength).SetEase(Ease.OutBounce).OnComplete(() => {
      m_Tweener = null;
    });

    m_IsOpen = false;
  }

}
