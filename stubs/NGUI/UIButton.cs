// Stand-in for NGUI's UIWidgetContainer, UIButtonColor and UIButton: a button colours the widget of
// its target after its state (normal, hover, pressed, disabled), gives its sprite the sprite name of
// the state, and, clicked while enabled, runs its onClick delegates with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled
	}

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	[SerializeField] private State m_State = State.Normal;
	private bool m_Initialized;
	private Color m_DefaultColor = Color.white;
	protected UIWidget m_Widget;

	// The colour of the normal state: the target widget's colour until set.
	public Color defaultColor
	{
		get
		{
			Initialize();
			return m_DefaultColor;
		}
		set
		{
			Initialize();
			m_DefaultColor = value;
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void Awake()
	{
		Initialize();
	}

	protected void Initialize()
	{
		if (!m_Initialized)
		{
			m_Initialized = true;
			OnInit();
		}
	}

	protected virtual void OnInit()
	{
		if (tweenTarget == null)
		{
			tweenTarget = gameObject;
		}
		m_Widget = tweenTarget.GetComponent<UIWidget>();
		if (m_Widget != null)
		{
			m_DefaultColor = m_Widget.color;
		}
	}

	public virtual void SetState(State aState, bool aInstant)
	{
		Initialize();
		m_State = aState;
		UpdateColor(aInstant);
	}

	// Gives the target widget the colour of the current state (at once: nothing is drawn between).
	public void UpdateColor(bool aInstant)
	{
		Initialize();
		if (m_Widget == null)
		{
			return;
		}
		switch (m_State)
		{
			case State.Hover: m_Widget.color = hover; break;
			case State.Pressed: m_Widget.color = pressed; break;
			case State.Disabled: m_Widget.color = disabledColor; break;
			default: m_Widget.color = m_DefaultColor; break;
		}
	}

	protected virtual void OnPress(bool aIsPressed)
	{
		if (isEnabled)
		{
			SetState(aIsPressed ? State.Pressed : State.Normal, false);
		}
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;

	// The normal sprite is the target sprite's own until set.
	protected override void OnInit()
	{
		base.OnInit();
		UISprite sprite = m_Widget as UISprite;
		if (sprite != null && string.IsNullOrEmpty(normalSprite))
		{
			normalSprite = sprite.spriteName;
		}
	}

	public override void SetState(State aState, bool aInstant)
	{
		base.SetState(aState, aInstant);
		UISprite sprite = m_Widget as UISprite;
		string spriteName = aState == State.Pressed ? pressedSprite : aState == State.Hover ? hoverSprite : normalSprite;
		if (sprite != null && !string.IsNullOrEmpty(spriteName))
		{
			sprite.spriteName = spriteName;
		}
	}

	// Enabled while the script and its collider (if any) are.
	public override bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider collider = GetComponent<Collider>();
			return collider == null || collider.enabled;
		}
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			Collider collider = GetComponent<Collider>();
			if (collider != null)
			{
				collider.enabled = value;
			}
			else
			{
				enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnEnable()
	{
		if (!isEnabled)
		{
			SetState(State.Disabled, true);
		}
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled)
		{
			return;
		}
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}
