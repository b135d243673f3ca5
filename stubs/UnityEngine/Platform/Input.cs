// Stand-in for Unity's UnityEngine.Input: touches, mouse and keys that the start, the tests and
// checks feed (Set... calls); what is fed holds from the next frame on, and the Down/Up queries
// report what changed between two frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
	}

	public class LocationService
	{
		public bool isEnabledByUser { get; set; }
		public LocationInfo lastData { get; set; }

		/// <summary>
		/// Does nothing here: lastData and isEnabledByUser hold only what is set on them, whereas
		/// Unity starts the device's location updates.
		/// </summary>
		public void Start()
		{
		}

		public void Start(float aDesiredAccuracy, float aUpdateDistance)
		{
			Start();
		}
	}

	public static class Input
	{
		private static readonly List<Touch> s_FedTouches = new List<Touch>();
		private static Touch[] s_Touches = new Touch[0];
		private static readonly HashSet<KeyCode> s_FedKeys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_PreviousKeys = new HashSet<KeyCode>();
		private static readonly bool[] s_FedMouse = new bool[3];
		private static readonly bool[] s_Mouse = new bool[3];
		private static readonly bool[] s_PreviousMouse = new bool[3];
		private static Vector3 s_FedMousePosition;
		private static string s_FedInputString = string.Empty;

		/// <summary>
		/// Always false here, as on a phone; Unity reports true whenever a mouse is attached.
		/// </summary>
		public static bool mousePresent { get { return false; } }
		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get; private set; } = string.Empty;
		public static LocationService location { get; } = new LocationService();

		#region Feeding

		// Feeds the touches of the next frame (none once cleared).
		public static void SetTouches(params Touch[] aTouches)
		{
			s_FedTouches.Clear();
			s_FedTouches.AddRange(aTouches);
		}

		public static void SetMousePosition(Vector3 aPosition)
		{
			s_FedMousePosition = aPosition;
		}

		public static void SetMouseButton(int aButton, bool aPressed)
		{
			s_FedMouse[aButton] = aPressed;
		}

		public static void SetKey(KeyCode aKey, bool aPressed)
		{
			if (aPressed)
			{
				s_FedKeys.Add(aKey);
			}
			else
			{
				s_FedKeys.Remove(aKey);
			}
		}

		// Feeds the characters typed in the next frame.
		public static void SetInputString(string aText)
		{
			s_FedInputString = aText;
		}

		internal static void BeginFrame()
		{
			s_Touches = s_FedTouches.ToArray();
			// A touch that began or ended is reported once: the next frame it moves on.
			for (int i = 0; i < s_FedTouches.Count; ++i)
			{
				Touch touch = s_FedTouches[i];
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					s_FedTouches.RemoveAt(i--);
					continue;
				}
				if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
				{
					touch.phase = TouchPhase.Stationary;
					s_FedTouches[i] = touch;
				}
			}
			s_PreviousKeys = s_Keys;
			s_Keys = new HashSet<KeyCode>(s_FedKeys);
			for (int i = 0; i < 3; ++i)
			{
				s_PreviousMouse[i] = s_Mouse[i];
				s_Mouse[i] = s_FedMouse[i];
			}
			mousePosition = s_FedMousePosition;
			inputString = s_FedInputString;
			s_FedInputString = string.Empty;
			// As Unity's default simulateMouseWithTouches: the first touch moves the mouse and holds its first button
			if (s_Touches.Length > 0)
			{
				s_Mouse[0] = s_Touches[0].phase != TouchPhase.Ended && s_Touches[0].phase != TouchPhase.Canceled;
				mousePosition = s_Touches[0].position;
			}
		}

		internal static void Reset()
		{
			s_FedTouches.Clear();
			s_Touches = new Touch[0];
			s_FedKeys.Clear();
			s_FedInputString = inputString = string.Empty;
			s_Keys.Clear();
			s_PreviousKeys.Clear();
			for (int i = 0; i < 3; ++i)
			{
				s_FedMouse[i] = s_Mouse[i] = s_PreviousMouse[i] = false;
			}
		}

		#endregion

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch GetTouch(int aIndex)
		{
			return s_Touches[aIndex];
		}

		public static bool GetMouseButton(int aButton)
		{
			return s_Mouse[aButton];
		}

		public static bool GetMouseButtonDown(int aButton)
		{
			return s_Mouse[aButton] && !s_PreviousMouse[aButton];
		}

		public static bool GetMouseButtonUp(int aButton)
		{
			return !s_Mouse[aButton] && s_PreviousMouse[aButton];
		}

		public static bool GetKeyDown(KeyCode aKey)
		{
			return s_Keys.Contains(aKey) && !s_PreviousKeys.Contains(aKey);
		}
	}
}
