// Stand-in for NGUI's UICamera: reads the Unity stand-in's Input each frame (touches, else the
// left mouse button), finds the collider under each touch through the UI cameras, and sends NGUI's
// events to its GameObject (OnPress, OnDragStart, OnDrag, OnDragEnd, OnClick, OnSelect); a touch
// that hits nothing sends them to fallThrough.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta
	}

	// What a touch (or the mouse) is doing: where it is and which objects it deals with.
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool dragStarted;
	}

	public static BetterList<UICamera> list = new BetterList<UICamera>();
	public static bool allowMultiTouch = true;
	public static MouseOrTouch currentTouch;
	public static GameObject fallThrough;

	// How far (in pixels) a touch moves before it drags, and before a click based on delta is cancelled.
	private const float DRAG_THRESHOLD = 40f;
	private const float CLICK_THRESHOLD = 40f;

	private static GameObject s_Selected;
	private static GameObject s_Hovered;
	private static Vector2 s_LastTouchPosition;
	private static int s_LastFrame = -1;
	private static readonly Dictionary<int, MouseOrTouch> s_Touches = new Dictionary<int, MouseOrTouch>();

	public bool AllowInputs = true;
	private Camera m_Camera;

	public Camera cachedCamera
	{
		get
		{
			if (m_Camera == null)
			{
				m_Camera = GetComponent<Camera>();
			}
			return m_Camera;
		}
	}

	// The object under the touch (or the mouse) this frame; null when none is.
	public static GameObject hoveredObject
	{
		get
		{
			ProcessInput();
			return s_Hovered;
		}
	}

	// Where the last touch (or the mouse) was, in screen pixels.
	public static Vector2 lastTouchPosition
	{
		get
		{
			ProcessInput();
			return s_LastTouchPosition;
		}
	}

	// The selected object gets OnSelect(false) when it loses the selection and the new one OnSelect(true).
	public static GameObject selectedObject
	{
		get { return s_Selected; }
		set
		{
			if (s_Selected == value)
			{
				return;
			}
			GameObject previous = s_Selected;
			s_Selected = value;
			Notify(previous, "OnSelect", false);
			Notify(value, "OnSelect", true);
		}
	}

	private void Awake()
	{
		list.Add(this);
	}

	private void OnDestroy()
	{
		list.Remove(this);
		if (list.size == 0)
		{
			s_Touches.Clear();
			s_Selected = null;
			s_Hovered = null;
		}
	}

	private static void Notify(GameObject aTarget, string aMessage, object aValue)
	{
		if (aTarget != null && aTarget.activeInHierarchy)
		{
			aTarget.SendMessage(aMessage, aValue, SendMessageOptions.DontRequireReceiver);
		}
	}

	// The first collider under the screen position, through the enabled UI cameras from the top one down.
	private static bool Raycast(Vector2 aPosition, out GameObject aHit, out Camera aCamera)
	{
		List<UICamera> cameras = new List<UICamera>();
		foreach (UICamera uiCamera in list)
		{
			if (uiCamera.isActiveAndEnabled && uiCamera.AllowInputs && uiCamera.cachedCamera != null && uiCamera.cachedCamera.enabled)
			{
				cameras.Add(uiCamera);
			}
		}
		cameras.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
		foreach (UICamera uiCamera in cameras)
		{
			Camera cam = uiCamera.cachedCamera;
			Vector3 viewport = cam.ScreenToViewportPoint(aPosition);
			if (viewport.x < 0f || viewport.x > 1f || viewport.y < 0f || viewport.y > 1f)
			{
				continue;
			}
			foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(aPosition), cam.farClipPlane, cam.cullingMask))
			{
				if (hit.collider.gameObject.activeInHierarchy)
				{
					aHit = hit.collider.gameObject;
					aCamera = cam;
					return true;
				}
			}
		}
		aHit = null;
		aCamera = null;
		return false;
	}

	private void Update()
	{
		ProcessInput();
	}

	// The input of a frame is handled once for every UI camera, by the first of them to run or by the
	// first read of what it finds, whichever comes first.
	private static void ProcessInput()
	{
		if (s_LastFrame == Time.frameCount)
		{
			return;
		}
		bool running = false;
		foreach (UICamera uiCamera in list)
		{
			running |= uiCamera.isActiveAndEnabled;
		}
		if (!running)
		{
			return;
		}
		s_LastFrame = Time.frameCount;
		if (Input.touchCount > 0)
		{
			int count = allowMultiTouch ? Input.touchCount : 1;
			for (int i = 0; i < count; ++i)
			{
				Touch touch = Input.GetTouch(i);
				bool pressed = touch.phase == TouchPhase.Began;
				bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
				ProcessTouch(touch.fingerId, touch.position, pressed, released, touch.phase == TouchPhase.Ended);
			}
		}
		else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
		{
			ProcessTouch(-1, Input.mousePosition, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), true);
		}
		else
		{
			GameObject hit = null;
			Camera cam;
			if (Input.mousePresent)
			{
				Raycast(Input.mousePosition, out hit, out cam);
			}
			s_Hovered = hit;
		}
	}

	private static void ProcessTouch(int aId, Vector2 aPosition, bool aPressed, bool aReleased, bool aCanClick)
	{
		MouseOrTouch touch;
		if (aPressed || !s_Touches.TryGetValue(aId, out touch))
		{
			touch = new MouseOrTouch();
			touch.pos = aPosition;
			s_Touches[aId] = touch;
			aPressed = true;
		}
		currentTouch = touch;
		touch.lastPos = touch.pos;
		touch.pos = aPosition;
		touch.delta = touch.pos - touch.lastPos;
		s_LastTouchPosition = aPosition;

		GameObject hit;
		Camera cam;
		Raycast(aPosition, out hit, out cam);
		s_Hovered = hit;
		touch.last = touch.current;
		touch.current = hit != null ? hit : fallThrough;

		if (aPressed)
		{
			touch.pressed = touch.current;
			touch.pressedCam = cam;
			touch.dragged = null;
			touch.dragStarted = false;
			touch.totalDelta = Vector2.zero;
			touch.clickNotification = ClickNotification.Always;
			Notify(touch.pressed, "OnPress", true);
			selectedObject = touch.pressed;
		}
		else if (touch.delta != Vector2.zero)
		{
			touch.totalDelta += touch.delta;
			if (!touch.dragStarted && touch.totalDelta.magnitude > DRAG_THRESHOLD)
			{
				touch.dragStarted = true;
				touch.dragged = touch.pressed;
				Notify(touch.dragged, "OnDragStart", null);
			}
			if (touch.dragStarted)
			{
				Notify(touch.dragged, "OnDrag", touch.delta);
			}
			if (touch.clickNotification == ClickNotification.BasedOnDelta && touch.totalDelta.magnitude > CLICK_THRESHOLD)
			{
				touch.clickNotification = ClickNotification.None;
			}
		}

		if (aReleased)
		{
			Notify(touch.pressed, "OnPress", false);
			if (touch.dragStarted)
			{
				Notify(touch.dragged, "OnDragEnd", null);
			}
			if (aCanClick && touch.clickNotification != ClickNotification.None && touch.pressed != null && touch.pressed == touch.current)
			{
				Notify(touch.pressed, "OnClick", null);
			}
			s_Touches.Remove(aId);
		}
		currentTouch = null;
	}
}
