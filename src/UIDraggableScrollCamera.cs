using UnityEngine;

/// <summary>
/// This script makes it possible to move the camera around, probably via a UIDragCamera attached to it.
/// This script works exceptionally well when used in conjunction with a panel. (UIPanel)
/// In its absence it will always treat the contents of the panel as being of infinite size.
/// </summary>
[AddComponentMenu("NGUI/Interaction/Draggable Scroll Camera")]
[RequireComponent(typeof(Camera))]
public class UIDraggableScrollCamera : MonoBehaviour
{
    /// <summary>
    /// how much force is applied to the scroll when the mouse wheel is actioned
    /// </summary>
    public float scrollWheelFactor;
    /// <summary>
    /// capability to describe that the drag sould'be handler or not
    /// </summary>
    public bool FreezeDrag;

    /// <summary>
    /// Scrollable area available inside the scrollList
    /// </summary>
    protected UIScrollList m_Scroll;

    /// <summary>
    /// center the manager on the current element
    /// </summary>
    private bool m_CenterOnChild;

    // Scale value applied to mouse movement
    public Vector2 scale = Vector2.one;

    [SerializeField]
    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
    
    public bool smoothDragStart = true;

    public float momentumAmount = 35f;

    private bool mPressed = false;
    private bool mDragStarted = false;

    public bool FitInCamX = true;
    public bool FitInCamY = true;

    // Amount of momentum applied to the drag operation in the scene view
    private Vector2 mMomentum = Vector2.zero;

    private float mScroll;
    private UIRoot mRoot;
    private Transform mTrans;

    public Vector2 currentMomentum
    {
        get { return mMomentum; }
        set { mMomentum = value; }
    }

    /// <summary>
    /// Drag and drop the element in order to work
    /// </summary>
    public bool CenterOnChild
    {
        get { return m_CenterOnChild; }
        set {
            if (m_CenterOnChild != value)
            {
                m_CenterOnChild = value;
            }
        }
    }


    /// <summary>
    /// Scrollable area available inside the scrollList
    /// </summary>
    public UIScrollList ScrollRef
    {
        get
        {
            return m_Scroll;
        }

        set
        {
            if (value != m_Scroll)
            {
                m_Scroll = value;
            }
        }
    }


    /// <summary>
    /// mTrans is needed by Drag, Update and ConstrainToBounds, so input must not arrive before
    /// Awake.
    /// </summary>
    void Awake () { mTrans = transform; }

    /// <summary>
    /// If there is no UIRoot, drag deltas are used in raw screen pixels.
    /// </summary>
    void Start () { mRoot = NGUITools.FindInParents<UIRoot>(gameObject); }

    /// <summary>
    /// Perform the dragging calculations.
    /// </summary>

    void Update ()
    {
        float rt = RealTime.deltaTime;

        // While pressed, any spring is stopped and wheel input is thrown away, so only Drag moves
        // the camera.
        if (mPressed)
        {
            // Remove the spring constraint during the drag
            SpringPosition sp = GetComponent<SpringPosition>();
            if (sp != null) sp.enabled = false;

            mScroll = 0f;
        }
        else
        {
            {
                //deactivate the momentum when centering on child
                if (!CenterOnChild)
				{
					// Wheel input turns into momentum. For example, mScroll 0.5 with scale (1,0)
					// adds (10,0) per frame, while mScroll decays toward zero with spring strength
					// 20 in real time. With CenterOnChild set, this step is skipped and momentum
					// only decays.
					mMomentum += scale * (mScroll * 20.0f);
					mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, rt);
					
					if (mMomentum.magnitude > 0.1f)
					{
						// SpringDampen both returns this frame's move and decays the momentum, so
						// the early return avoids dampening twice.
						mTrans.localPosition +=	(Vector3)NGUIMath.SpringDampen(ref mMomentum, 9f, rt);
						// When nothing needed constraining, a leftover spring is stopped so it
						// does not fight the momentum.
						if (!ConstrainToBounds(dragEffect == UIDragObject.DragEffect.None))
						{
							SpringPosition sp = GetComponent<SpringPosition>();
							if (sp != null) 
								sp.enabled = false;
						}
						return;
					}
					else
						mScroll = 0f;
				}
            }
        }

        // Dampen the momentum
        NGUIMath.SpringDampen(ref mMomentum, 9f, rt);
    }

    /// <summary>
    /// Calculate the offset needed to be constrained within the panel's bounds.
    /// </summary>
    private Vector3 CalculateConstrainOffset ()
    {
        // No scroll or no children gives a zero offset, which means no constraint.
        if (m_Scroll == null || m_Scroll.Children.Count == 0) return Vector3.zero;
        float min = float.MaxValue;
        float max = float.MaxValue;
        var mOut = Vector3.zero;

        if( !m_Scroll.IgnoreConstraint )
        {
			UIScrollList.ChildData l_firstRender = m_Scroll.FirstRenderer;
			UIScrollList.ChildData l_lastRender = m_Scroll.LastRenderer;
			
			// A positive scale.x means a horizontal list. With Border alignment the limits let the
			// first and last renderer edges touch the view edge; otherwise the limits are their
			// centres. For example, first renderer at x 0 with extent 50 in a 400 view gives min =
			// 0 + 200 - 50 = 150.
			if (scale.x > 0f)
			{
				//Change the bound condition depending of the Scroll Alignment : Start / Center
				min = m_Scroll.m_Alignment == UIScrollList.Alignment.Border ? l_firstRender.m_Position.x + m_Scroll.SizePixelView / 2 - l_firstRender.m_Bounds.extents.x : l_firstRender.m_Position.x;
				max = m_Scroll.m_Alignment == UIScrollList.Alignment.Border ? l_lastRender.m_Position.x - m_Scroll.SizePixelView / 2 + l_lastRender.m_Bounds.extents.x : l_lastRender.m_Position.x;
				if (mTrans.localPosition.x < min)
				{
					mOut.x = mTrans.localPosition.x - min;
				}
				else if (m_Scroll.SizePixelView < m_Scroll.SizePixelScroll || !FreezeDrag)
				{
					// The far limit applies only when the content is longer than the view or drag
					// is not frozen. Otherwise only the start side is enforced.
					if (mTrans.localPosition.x > max)
					{
						mOut.x = mTrans.localPosition.x - max;
					}
				}
			}
			else
			{
				// The vertical list runs downward, so min is the upper limit (exceeded when y >
				// min) and max is the lower one.
				min = m_Scroll.m_Alignment == UIScrollList.Alignment.Border ? l_firstRender.m_Position.y - m_Scroll.SizePixelView / 2 + l_firstRender.m_Bounds.extents.y : l_firstRender.m_Position.y;
				max = m_Scroll.m_Alignment == UIScrollList.Alignment.Border ? l_lastRender.m_Position.y + m_Scroll.SizePixelView / 2 - l_lastRender.m_Bounds.extents.y : l_lastRender.m_Position.y;

				if (mTrans.localPosition.y > min)
				{
					
					mOut.y = mTrans.localPosition.y - min;
				}
				else if (m_Scroll.SizePixelView < m_Scroll.SizePixelScroll || !FreezeDrag)
				{
					if (mTrans.localPosition.y < max)
					{
						
						mOut.y = mTrans.localPosition.y - max;

					}
				}
			}


        }
        // The offset is position minus the limit that was crossed. The caller subtracts it, which
        // lands exactly on that limit.
        return mOut;

    }
    /// <summary>
    /// Constrain the current camera position to be within the panel's bounds.
    /// </summary>

    public bool ConstrainToBounds (bool immediate)
    {
        if (mTrans != null && m_Scroll != null)
        {
            Vector3 offset = CalculateConstrainOffset();

            // FitInCamX and FitInCamY let an axis escape the constraint entirely.
            offset.x = !FitInCamX ? 0 : offset.x;
            offset.y = !FitInCamY ? 0 : offset.y;
            
            if (offset.magnitude > 0f)
            {
                //constrain value

                if (immediate)
                {
                    mTrans.localPosition -= offset;
                }
                else
                {
                    // A spring of strength 13 in local space that ignores time scale, so it also
                    // settles while the game is paused.
                    SpringPosition sp = SpringPosition.Begin(gameObject, mTrans.localPosition - offset, 13f);
                    sp.ignoreTimeScale = true;
                    sp.worldSpace = false;
                }
                
                // Returns true as soon as a correction is started, even though a spring may still
                // be moving.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Manually start the dragging process.
    /// </summary>

    public virtual void Press (bool isPressed)
    {
        // While FreezeDrag is set, press and release are ignored entirely.
        if (FreezeDrag)
        {
            return;
        }

        if (isPressed)
        { 
            // Each press re-arms smoothDragStart, so the first Drag after it is swallowed.
            mDragStarted = false; 
        }

        if (m_Scroll != null)
        {
            mPressed = isPressed;

            if (isPressed)
            {

                // Remove all momentum on press
                mMomentum = Vector2.zero;
                mScroll = 0f;

                // Disable the spring movement
                SpringPosition sp = GetComponent<SpringPosition>();
                if (sp != null) sp.enabled = false;
            }
            else if (dragEffect == UIDragObject.DragEffect.MomentumAndSpring)
            {
                // Animate the position so it's within bounds if necessary
                ConstrainToBounds(false);
            }

            // Runs after ConstrainToBounds, so its SpringPosition.Begin sets the final target on
            // release.
            if (enabled && NGUITools.GetActive(gameObject) && CenterOnChild && !isPressed)
            {
                SetCenterScroll();
            }
        }
    }

    /// <summary>
    /// Drag the object by the specified amount.
    /// </summary>
    public virtual void Drag(Vector2 delta)
    {
        if (FreezeDrag)
        {
            return;
        }

        // Drops the first delta after each press.
        if (smoothDragStart && !mDragStarted)
        {
            mDragStarted = true;
            return;
        }

        // Lets NGUI decide from the movement whether this release still counts as a click.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

        // Converts screen pixels to UIRoot virtual pixels.
        if (mRoot != null) delta *= mRoot.pixelSizeAdjustment;

        // The camera moves against the finger. For example, delta (10,0) with scale (1,0) moves it
        // by (-10,0).
        Vector2 constraint = Vector2.Scale(delta, -scale);
		
        mTrans.localPosition += (Vector3)constraint;
        // With momentumAmount 35, zero momentum and a constraint of (-10,0) give a target of
        // (-3.5,0), and the 0.67 blend yields (-2.345,0).
        mMomentum = Vector2.Lerp(mMomentum, mMomentum + constraint * (0.01f * momentumAmount), 0.67f);

        // With MomentumAndSpring, bounds are enforced only on release. Other effects clamp on
        // every drag and clear momentum and wheel input when a clamp happens.
        if (dragEffect != UIDragObject.DragEffect.MomentumAndSpring)
        {
            if (ConstrainToBounds(true))
            {
                mMomentum = Vector2.zero;
                mScroll = 0f;
            }
        }
    }

    /// <summary>
    /// Manually adjust the scroll position by the specified value.
    /// </summary>

    public void Scroll (float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            //the drag momentum and the scroll can be incoherent, so we reset the scroll if the direction changed
            if (Mathf.Sign(mScroll) != Mathf.Sign(delta))
            {
                // A direction change discards the accumulated wheel value. Mathf.Sign(0) is 1, so
                // from zero a negative delta also resets, which is harmless.
                mScroll = 0f;
            }

            // scrollWheelFactor has no initializer, so if it is left at 0 the wheel has no effect.
            mScroll += delta * scrollWheelFactor;
        }
    }

    /// <summary>
    /// tool to center the scroll on the nearest target
    /// </summary>
    protected virtual void SetCenterScroll()
    {
        if (m_Scroll == null || m_Scroll.Children.Count <= 0) return;

        int l_target = 0;
        float l_minDistance = float.MaxValue;
        float l_distance = 0f;

        //use momentum like predictive value to center
        var l_predictValue = transform.localPosition + new Vector3((currentMomentum * momentumAmount * 0.1f).x * 2.0f, (currentMomentum * momentumAmount * 0.1f).y * 2.0f);
        
        // The predicted stop point is the position plus momentum × momentumAmount × 0.2. For
        // example, momentum (-5,0) with 35 gives -35 on x. The nearest child on the scroll axis
        // wins, and ties keep the lower index.
        for( int index = 0; index < m_Scroll.Children.Count; ++index )
        {
            l_distance =  scale.x > 0f ?
								Mathf.Abs( l_predictValue.x - m_Scroll.Children[index].m_Position.x):
			                    Mathf.Abs( l_predictValue.y - m_Scroll.Children[index].m_Position.y);
			if(l_minDistance > l_distance)
			{
				l_minDistance = l_distance;
				l_target = index;
			}			
        }
        
        // Only the scroll axis moves; the other axis keeps the current position.
        var l_valueDest = m_Scroll.Children[l_target].m_Position;
		
		if (scale.x > 0f)
        {
            l_valueDest.y = transform.localPosition.y;
        }
        else
        {
            l_valueDest.x = transform.localPosition.x;
        }
        
        // Spring the object to the center
        SpringPosition l_Spring = SpringPosition.Begin(gameObject, l_valueDest, 8f);
		// The spring has strength 8 and targets a local position, matching the children's
		// m_Position space.
		l_Spring.worldSpace = false;

    }


}
