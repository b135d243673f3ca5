// Stand-in for NGUI's UIRect: the base of widgets and panels, with the four anchors that tie its
// edges to other objects (a point between a target's edges, plus an offset in pixels).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
		OnStart
	}

	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public UIRect rect;
		public float relative;
		public int absolute;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float aRelative)
		{
			relative = aRelative;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	private bool m_AnchorsPending = true;

	public abstract float alpha { get; set; }

	private bool IsAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	// The closest UIRect above this one.
	public UIRect parent
	{
		get
		{
			Transform t = transform.parent;
			while (t != null)
			{
				UIRect rect = t.GetComponent<UIRect>();
				if (rect != null)
				{
					return rect;
				}
				t = t.parent;
			}
			return null;
		}
	}

	// Makes the anchors be applied again at the next update, whatever the update mode.
	public void ResetAnchors()
	{
		m_AnchorsPending = true;
	}

	public void UpdateAnchors()
	{
		m_AnchorsPending = false;
		if (IsAnchored)
		{
			OnAnchor();
		}
	}

	protected abstract void OnAnchor();

	protected virtual void OnEnable()
	{
		if (updateAnchors == AnchorUpdate.OnEnable)
		{
			m_AnchorsPending = true;
		}
	}

	protected virtual void Update()
	{
		if (m_AnchorsPending || updateAnchors == AnchorUpdate.OnUpdate)
		{
			UpdateAnchors();
		}
	}

	// The world corners (bottom-left, top-left, top-right, bottom-right) that anchors lean on.
	public abstract Vector3[] worldCorners { get; }

	// Where an anchor puts an edge, in the parent's space: a point between the target's edges
	// (the corners of its UIRect, or its position) plus the offset.
	protected float AnchorEdge(AnchorPoint aAnchor, bool aHorizontal)
	{
		UIRect rect = aAnchor.rect != null ? aAnchor.rect : aAnchor.target.GetComponent<UIRect>();
		Vector3 min = aAnchor.target.position;
		Vector3 max = min;
		if (rect != null)
		{
			Vector3[] corners = rect.worldCorners;
			min = corners[0];
			max = corners[2];
		}
		Vector3 point = Vector3.Lerp(min, max, aAnchor.relative);
		Transform parentTransform = transform.parent;
		Vector3 local = parentTransform != null ? parentTransform.InverseTransformPoint(point) : point;
		return (aHorizontal ? local.x : local.y) + aAnchor.absolute;
	}
}
