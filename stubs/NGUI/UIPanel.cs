// Stand-in for NGUI's UIPanel: the rectangle that holds widgets, with its alpha, its clipping
// offset, and the camera that sees it.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] private float m_Alpha = 1f;
	public Vector2 clipOffset;
	private Camera m_Camera;

	public override float alpha
	{
		get { return m_Alpha; }
		set { m_Alpha = Mathf.Clamp01(value); }
	}

	// The camera that sees the panel's layer.
	public Camera mCam
	{
		get
		{
			if (m_Camera == null)
			{
				m_Camera = NGUITools.FindCameraForLayer(gameObject.layer);
			}
			return m_Camera;
		}
	}

	// What the camera sees at the panel's depth; without a camera, the point of the clip offset.
	public override Vector3[] worldCorners
	{
		get
		{
			Camera cam = mCam;
			if (cam != null)
			{
				float distance = Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward);
				return new[]
				{
					cam.ViewportToWorldPoint(new Vector3(0f, 0f, distance)),
					cam.ViewportToWorldPoint(new Vector3(0f, 1f, distance)),
					cam.ViewportToWorldPoint(new Vector3(1f, 1f, distance)),
					cam.ViewportToWorldPoint(new Vector3(1f, 0f, distance))
				};
			}
			Vector3 point = transform.TransformPoint(new Vector3(clipOffset.x, clipOffset.y));
			return new[] { point, point, point, point };
		}
	}

	// A panel's own anchors are kept but not applied: the panels of the game are placed by their transform.
	protected override void OnAnchor()
	{
	}
}
