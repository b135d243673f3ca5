// Stand-in for NGUI's UIPanel: the rectangle that holds widgets, with its alpha, its clipping
// region and offset, and the camera that sees it.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] private float m_Alpha = 1f;
	public Vector4 baseClipRegion;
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

	// The clipping region moved by the clip offset; without one, what the camera sees at the panel's depth.
	public override Vector3[] worldCorners
	{
		get
		{
			Camera cam = mCam;
			if ((baseClipRegion.z <= 0f || baseClipRegion.w <= 0f) && cam != null)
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
			float x = baseClipRegion.x + clipOffset.x;
			float y = baseClipRegion.y + clipOffset.y;
			float halfWidth = baseClipRegion.z * 0.5f;
			float halfHeight = baseClipRegion.w * 0.5f;
			return new[]
			{
				transform.TransformPoint(new Vector3(x - halfWidth, y - halfHeight)),
				transform.TransformPoint(new Vector3(x - halfWidth, y + halfHeight)),
				transform.TransformPoint(new Vector3(x + halfWidth, y + halfHeight)),
				transform.TransformPoint(new Vector3(x + halfWidth, y - halfHeight))
			};
		}
	}

	// A panel's own anchors are kept but not applied: the panels of the game are placed by their transform.
	protected override void OnAnchor()
	{
	}
}
