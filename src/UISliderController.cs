/*
 * Maps a horizontal touch on an input collider to a discrete index and moves a slider button to
 * that index's spot on the track. Init stores the index count and inclusive range, hooks press and
 * drag events on both buttons, and sets the starting index. Touches go through
 * ResolveIndexFromTouchPos and ClampIdxValue into SetIndex. SetIndex repositions the slider, with
 * a DOTween sequence when animating, and calls OnSliderChangeDel.
 */
using UnityEngine;
using System;
using DG.Tweening;
using System.Linq;

public class UISliderController : MonoBehaviour
{
    private bool m_AllowChanges = true;
    /// <summary>
    /// Starts at -1, so while changes are allowed, the first SetIndex with any other value
    /// positions the slider and notifies.
    /// </summary>
    private int m_CurrentIdx = -1;
    private int m_InclusiveMinIdx = -1;
    private int m_InclusiveMaxIdx = -1;
    private Vector3 m_LastSliderTargetPos = Vector3.zero;

    public UIButton m_SliderBtn;
    private Transform m_SliderTransform;

    public UIButton m_InputBtn;
    public Collider m_InputCollider;
    public Camera m_ScreenCamera;

    private bool m_IsDataInit = false;
    private Vector2 m_TopLeftBound;
    private Vector2 m_BottomRightBound;
    private Vector2 m_TopLeftLocalBound;
    private Vector2 m_BottomRightLocalBound;
    private float m_BoundsLength;
    private float m_BoundsLengthLocal;
    private float m_LengthPerIndex;
    private float m_LengthPerIndexLocal;
    private int m_IdxQte;

    public float m_SliderTweenDuration = 0.5f;
    public Ease m_SliderTweenEaseType = Ease.OutQuint;
    private Sequence m_SliderTweener;
    /// <summary>
    /// Offset added to the slider's world x by the last reposition; it is subtracted next time to
    /// get back to the base position.
    /// </summary>
    private float m_LastSliderOffset = 0f;
    public System.Action<int> OnSliderChangeDel = delegate(int aIndex) { };


    private void OnDestroy()
    {
        this.UnregisterEvents();
    }

    public void Init(int a_IndexQte, int a_InclusiveMinIdx, int a_InclusiveMaxIdx, int a_StartingIdx = -1, bool a_CanAnimate = true)
    {
        this.InitData(a_IndexQte, a_InclusiveMinIdx, a_InclusiveMaxIdx);
        this.RegisterEvents();
        // The default starting index of -1 is clamped into the range, for example to 0 when the
        // minimum is 0.
        SetIndex(ClampIdxValue(a_StartingIdx), a_CanAnimate);
    }

    public void SetIndex(int a_Index, bool a_CanAnimate = true)
    {
        if( !m_AllowChanges)
        {
            return;
        }
        // Repeated drags over the same index are ignored, so the tween and callback run only on a
        // change.
        if(m_CurrentIdx == a_Index)
        {
            return;
        }

        m_CurrentIdx = a_Index;

        this.SetSliderVisualToCurrentIndex(a_CanAnimate);
        OnSliderChangeDel.Invoke(m_CurrentIdx);
    }

    private void InitData(int a_IdxQte, int a_InclusiveMinIdx, int a_InclusiveMaxIdx)
    {
        m_IdxQte = a_IdxQte;
        m_InclusiveMinIdx = a_InclusiveMinIdx;
        m_InclusiveMaxIdx = a_InclusiveMaxIdx;
        m_SliderTransform = m_SliderBtn.transform;

        GatherBounds();

        m_IsDataInit = true;
    }

    private void RegisterEvents()
    {
        UIEventListener.Get(m_InputBtn.gameObject).onPress += OnColliderPressed;
        UIEventListener.Get(m_InputBtn.gameObject).onDrag += OnColliderDragged;
        UIEventListener.Get(m_SliderBtn.gameObject).onPress += OnColliderPressed;
        UIEventListener.Get(m_SliderBtn.gameObject).onDrag += OnColliderDragged;
    }
    private void UnregisterEvents()
    {
        UIEventListener.Get(m_InputBtn.gameObject).onPress -= OnColliderPressed;
        UIEventListener.Get(m_InputBtn.gameObject).onDrag -= OnColliderDragged;
        UIEventListener.Get(m_SliderBtn.gameObject).onPress -= OnColliderPressed;
        UIEventListener.Get(m_SliderBtn.gameObject).onDrag -= OnColliderDragged;
    }

    private void OnColliderDragged(GameObject a_Go, Vector2 a_DragVec)
    {
        SetIndex(ClampIdxValue(this.ResolveIndexFromTouchPos()));
    }

    private void OnColliderPressed(GameObject a_Go, bool a_IsPressed)
    {
        // Presses act only on release; drags update on every drag event.
        if(!a_IsPressed)
        {
            SetIndex(ClampIdxValue(this.ResolveIndexFromTouchPos()));
        }
    }

    private int ResolveIndexFromTouchPos()
    {
        Vector3 mouseInput = m_ScreenCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);


        // Bounds are recomputed on each touch, so a moved or resized collider is used.
        GatherBounds();
        // Example: left edge -2, m_LengthPerIndex 1 and touch x 0.4 give round(2.4) = 2.
        // Math.Round rounds halves to even, so 2.5 also gives 2.
        int newIdx = (int)Math.Round((mouseInput.x - m_TopLeftBound.x) / m_LengthPerIndex);

        return newIdx;
    }

    private void GatherBounds()
    {
        var transform = m_InputCollider.transform;
        m_TopLeftBound = new Vector2(transform.position.x - m_InputCollider.bounds.extents.x, transform.position.y + m_InputCollider.bounds.extents.y);
        m_TopLeftLocalBound = new Vector2(-1f*m_InputCollider.bounds.extents.x, m_InputCollider.bounds.extents.y);
        m_BottomRightBound = new Vector2(transform.position.x + m_InputCollider.bounds.extents.x, transform.position.y - m_InputCollider.bounds.extents.y);
        m_BottomRightLocalBound = new Vector2(m_InputCollider.bounds.extents.x, -1f*m_InputCollider.bounds.extents.y);

        m_BoundsLength = m_BottomRightBound.x - m_TopLeftBound.x;
        m_BoundsLengthLocal = m_BottomRightLocalBound.x - m_TopLeftLocalBound.x;
        // The length is split into m_IdxQte + 1 parts: extents.x 2 gives length 4, and with
        // m_IdxQte 3 each index spans 1.
        m_LengthPerIndex = m_BoundsLength / (m_IdxQte+1);
        m_LengthPerIndexLocal = m_BoundsLengthLocal / (m_IdxQte+1);
    }

    private int ClampIdxValue(int a_Value)
    {
        if(a_Value < m_InclusiveMinIdx)
        {
            return m_InclusiveMinIdx;
        }
        else if(a_Value > m_InclusiveMaxIdx)
        {
            return m_InclusiveMaxIdx;
        }

        return a_Value;
    }

    private void SetSliderVisualToCurrentIndex(bool a_CanAnimate = true)
    {
     // If there's still residual tween -> Kill
        if(this.m_SliderTweener != null)
        {
            // Snapping to the previous target before killing makes the new tween start from where
            // the old one was heading, since its start value is read from the current
            // localPosition.
            m_SliderTransform.localPosition = m_LastSliderTargetPos;     // Useful when we spam interaction with the slider
            this.m_SliderTweener.Kill();
        }
        this.m_SliderTweener = DOTween.Sequence();



        // Index times the local span, shifted left by half the track: with length 4 and span 1,
        // index 0 is -2, index 1 is -1 and index 4 is 2.
        float posOnTrack = (m_CurrentIdx * m_LengthPerIndexLocal) - (m_BoundsLengthLocal/2f);
        posOnTrack = ClampSliderPosition(posOnTrack);
     
        var newPos = m_SliderTransform.position; // Consider the pos BEFORE the input collider transf
        newPos.x = (newPos.x - m_LastSliderOffset) + posOnTrack;
        m_LastSliderOffset = posOnTrack;

        var resultingTransform = m_InputCollider.transform;
        // The target ends up in the input collider's local space and is assigned as the slider's
        // localPosition.
        newPos = resultingTransform.InverseTransformPoint(newPos); // Consider the input collider transf
      
        m_LastSliderTargetPos = newPos;
              
        if(!a_CanAnimate)
        {
            m_SliderTransform.localPosition = newPos;
            return;
        }

        // The sound plays only for animated changes.
        AudioController.Play(ESFXs.SFX_GUI_Select_Generic.ToString());
        this.m_SliderTweener.Append(DOTween.To( ( float pos)=>
                                    
                                    {
                                    // Only x is tweened; y and z are read back from the slider at
                                    // each step.
                                    var resultingPos = new Vector3(pos, m_SliderTransform.localPosition.y, m_SliderTransform.localPosition.z);
                                    m_SliderTransform.localPosition = resultingPos;
                                    }, 
                                
                                    m_SliderTransform.localPosition.x, newPos.x, 
                                    m_SliderTweenDuration).SetEase(m_SliderTweenEaseType));
    }

    private float ClampSliderPosition(float a_Pos)
    {
        if(a_Pos < m_TopLeftLocalBound.x)
        {
            a_Pos = m_TopLeftLocalBound.x;
        }
        if(a_Pos > m_BottomRightLocalBound.x)
        {
            a_Pos = m_BottomRightLocalBound.x;
        }

        return a_Pos;
    }

    /// <summary>
    /// While false, SetIndex ignores every request, whether from touch or from code.
    /// </summary>
    public bool AllowChanges
    {
        get{ return m_AllowChanges; }
        set{ m_AllowChanges = value; }
    }
}
