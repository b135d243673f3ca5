// Stand-in for NGUI's UIWidget: a rectangle of the UI, centred on its transform, with a colour,
// an alpha and a size in pixels; its anchors move and size it. Nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] protected Color m_Color = Color.white;
	[SerializeField] protected int m_Width = 100;
	[SerializeField] protected int m_Height = 100;

	public Color color
	{
		get { return m_Color; }
		set { m_Color = value; }
	}

	public override float alpha
	{
		get { return m_Color.a; }
		set { m_Color.a = value; }
	}

	public int width
	{
		get { return m_Width; }
		set { m_Width = Mathf.Max(2, value); }
	}

	public int height
	{
		get { return m_Height; }
		set { m_Height = Mathf.Max(2, value); }
	}

	public Vector2 localSize
	{
		get { return new Vector2(m_Width, m_Height); }
	}

	public void SetDimensions(int aWidth, int aHeight)
	{
		width = aWidth;
		height = aHeight;
	}

	// The panel that holds the widget.
	public UIPanel Panel
	{
		get { return NGUITools.FindInParents<UIPanel>(gameObject); }
	}

	public override Vector3[] worldCorners
	{
		get
		{
			float x = m_Width * 0.5f;
			float y = m_Height * 0.5f;
			return new[]
			{
				transform.TransformPoint(new Vector3(-x, -y)),
				transform.TransformPoint(new Vector3(-x, y)),
				transform.TransformPoint(new Vector3(x, y)),
				transform.TransformPoint(new Vector3(x, -y))
			};
		}
	}

	// Nothing is drawn: the widget's state is all there is to refresh.
	public virtual void MarkAsChanged()
	{
	}

	protected override void OnAnchor()
	{
		Vector3 position = transform.localPosition;
		float left = position.x - m_Width * 0.5f;
		float right = position.x + m_Width * 0.5f;
		float bottom = position.y - m_Height * 0.5f;
		float top = position.y + m_Height * 0.5f;
		if (leftAnchor.target != null)
		{
			left = AnchorEdge(leftAnchor, true);
		}
		if (rightAnchor.target != null)
		{
			right = AnchorEdge(rightAnchor, true);
		}
		if (bottomAnchor.target != null)
		{
			bottom = AnchorEdge(bottomAnchor, false);
		}
		if (topAnchor.target != null)
		{
			top = AnchorEdge(topAnchor, false);
		}
		width = Mathf.RoundToInt(right - left);
		height = Mathf.RoundToInt(top - bottom);
		transform.localPosition = new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, position.z);
	}
}
