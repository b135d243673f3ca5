using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Drag Scroll Camera")]
[ExecuteInEditMode]
public class UIDragScrollCamera : MonoBehaviour
{
	public UIDraggableScrollCamera draggableCamera;
	
	protected void Awake ()
	{
	    // If not assigned, the nearest UIDraggableScrollCamera among the parents is used. If none
	    // is found it stays null, and every input handler below does nothing.
	    if (draggableCamera == null)
	    {
            draggableCamera = NGUITools.FindInParents<UIDraggableScrollCamera>(gameObject);
	    }
	}
	
	protected virtual void OnPress (bool isPressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null)
			draggableCamera.Press(isPressed);
	}

	protected virtual void OnDrag (Vector2 delta)
	{
        if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null)
			draggableCamera.Drag(delta);
	}

	protected virtual void OnScroll (float delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null)
			draggableCamera.Scroll(delta);
	}

	//In Complex Scroll, the ScrollView drag manager fail
	// to disting root and real panel, points for the panel
	//so we hack the manager , by telling a "false" root object, and we'll have the good one for the drag
	protected virtual void OnDragStart ()
	{
		// Redirects the current touch to the swap object and its viewport camera, so NGUI sends
		// the rest of this drag there instead of to the panel it would pick.
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null && draggableCamera.ScrollRef.m_SwapDragScrollObject != null)
		{
			GameObject l_go = draggableCamera.ScrollRef.m_SwapDragScrollObject.gameObject;
			UICamera.currentTouch.pressedCam = draggableCamera.ScrollRef.ViewPort.sourceCamera;
			UICamera.currentTouch.pressed = l_go;
			UICamera.currentTouch.dragged = l_go;
			UICamera.currentTouch.current = l_go;
			UICamera.currentTouch.last = l_go;
		}
	}
}
