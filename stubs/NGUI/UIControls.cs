// Stand-in for NGUI's UIProgressBar, UIInput, UIPopupList, UIScrollView, UIEventListener and
// UIDragObject's DragEffect: controls that keep their value and run their delegates when it changes
// or when they are used.
using System.Collections.Generic;
using UnityEngine;

// A bar whose value stays within 0..1; a change runs onChange with UIProgressBar.current set.
public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	[SerializeField] private float m_Value = 1f;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get { return m_Value; }
		set
		{
			float clamped = Mathf.Clamp01(value);
			if (m_Value == clamped)
			{
				return;
			}
			m_Value = clamped;
			UIProgressBar previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

// A text field: its value holds at most characterLimit characters (no limit at 0) and shows in its
// label; while it is selected (tapped) it takes the characters typed (Input.inputString), Return runs
// onSubmit, and losing the selection runs onDeselect, with UIInput.current set.
public class UIInput : MonoBehaviour
{
	public static UIInput current;

	[SerializeField] private string m_Value = string.Empty;
	public int characterLimit;
	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onDeselect = new List<EventDelegate>();

	public string value
	{
		get { return m_Value; }
		set
		{
			m_Value = value ?? string.Empty;
			if (characterLimit > 0 && m_Value.Length > characterLimit)
			{
				m_Value = m_Value.Substring(0, characterLimit);
			}
			if (label != null)
			{
				label.text = m_Value;
			}
		}
	}

	private void Update()
	{
		if (UICamera.selectedObject != gameObject)
		{
			return;
		}
		if (Input.inputString.Length > 0)
		{
			value += Input.inputString;
		}
		if (Input.GetKeyDown(KeyCode.Return))
		{
			Run(onSubmit);
		}
	}

	private void OnSelect(bool aIsSelected)
	{
		if (!aIsSelected)
		{
			Run(onDeselect);
		}
	}

	private void Run(List<EventDelegate> aDelegates)
	{
		UIInput previous = current;
		current = this;
		EventDelegate.Execute(aDelegates);
		current = previous;
	}
}

// A list of choices; choosing another runs onChange with UIPopupList.current set.
public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	[SerializeField] private string m_Value;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public string value
	{
		get { return m_Value; }
		set
		{
			if (m_Value == value)
			{
				return;
			}
			m_Value = value;
			UIPopupList previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

// A scrolled view: moving its content moves the panel's transform and shifts its clipping back so
// the view stays in place.
public class UIScrollView : MonoBehaviour
{
	public void MoveRelative(Vector3 aRelative)
	{
		transform.localPosition += aRelative;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.clipOffset -= new Vector2(aRelative.x, aRelative.y);
		}
	}
}

// Forwards the events that UICamera sends to its GameObject to the delegates given to it.
public class UIEventListener : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject aObject, bool aState);
	public delegate void VectorDelegate(GameObject aObject, Vector2 aDelta);

	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	public static UIEventListener Get(GameObject aObject)
	{
		return NGUITools.AddMissingComponent<UIEventListener>(aObject);
	}

	private void OnPress(bool aIsPressed)
	{
		if (onPress != null)
		{
			onPress(gameObject, aIsPressed);
		}
	}

	private void OnDrag(Vector2 aDelta)
	{
		if (onDrag != null)
		{
			onDrag(gameObject, aDelta);
		}
	}
}

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring
	}
}
