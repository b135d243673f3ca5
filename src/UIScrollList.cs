using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolled list of ScrollableRenderer entries, each made from the panel its DataModelScroll names
/// and fed with the model it holds. The entries follow each other along the scroll axis of the
/// UIDraggableScrollCamera that views them (rightward when its scale.x is set, else downward), from
/// the list's origin; the camera scrolls by dragging. Entries out of the view give their renderer
/// back to a pool, from which the entries coming into view take theirs.
/// The camera must move in the list's own space (a child of the list).
/// </summary>
public class UIScrollList : MonoBehaviour
{
	#region types

	/// <summary>
	/// Where the view stops at the ends of the list
	/// </summary>
	public enum Alignment
	{
		Center,	// the view centres on the first and last entries
		Border,	// the view's borders meet the first and last entries' borders
	}

	/// <summary>
	/// One entry: its data, its place (centre) and size, and its renderer while it has one
	/// </summary>
	public class ChildData
	{
		public DataModelScroll m_Data;
		public ScrollableRenderer m_Model;
		public Vector3 m_Position;
		public Bounds m_Bounds;
	}

	#endregion

	#region attributs

	/// <summary>
	/// the camera that views the entries, moved by its UIDraggableScrollCamera
	/// </summary>
	public Camera m_Cam;

	public Alignment m_Alignment = Alignment.Border;

	/// <summary>
	/// the object that takes the touch over when a drag starts on an entry
	/// </summary>
	public UIDragScrollCamera m_SwapDragScrollObject;

	/// <summary>
	/// lets the view go past the ends of the list
	/// </summary>
	public bool IgnoreConstraint;

	protected List<ChildData> m_Children = new List<ChildData>();
	/// <summary>
	/// There is one pool per panel RData. A renderer only ever goes back to the pool of the panel
	/// it was made from.
	/// </summary>
	protected Dictionary<RData, Stack<ScrollableRenderer>> m_Pool = new Dictionary<RData, Stack<ScrollableRenderer>>();
	/// <summary>
	/// The size is cached per panel, so every entry of the same panel gets the same bounds.
	/// </summary>
	protected Dictionary<RData, Bounds> m_ModelBounds = new Dictionary<RData, Bounds>();

	// the number of entries kept shown from the first one in view
	protected int m_ShownCount;
	protected float m_SizePixelScroll;

	private UIDraggableScrollCamera m_DragCamera;
	private Coroutine m_PoolRoutine;

	#endregion

	#region Accessors

	public List<ChildData> Children
	{
		get { return m_Children; }
	}

	public ChildData FirstRenderer
	{
		get { return m_Children.Count > 0 ? m_Children[0] : null; }
	}

	public ChildData LastRenderer
	{
		get { return m_Children.Count > 0 ? m_Children[m_Children.Count - 1] : null; }
	}

	public UIDraggableScrollCamera DragCamera
	{
		get
		{
			if (m_DragCamera == null)
			{
				m_DragCamera = m_Cam.GetComponent<UIDraggableScrollCamera>();
				// ScrollRef is set on first access as well, so the camera knows this list even
				// when Awake ran with no m_Cam.
				m_DragCamera.ScrollRef = this;
			}
			return m_DragCamera;
		}
	}

	public UIViewport ViewPort
	{
		get { return m_Cam.GetComponent<UIViewport>(); }
	}

	public bool FreezeDrag
	{
		get { return DragCamera.FreezeDrag; }
		set { DragCamera.FreezeDrag = value; }
	}

	public bool Horizontal
	{
		// A zero or negative scale.x means vertical scrolling.
		get { return DragCamera.scale.x > 0f; }
	}

	/// <summary>
	/// length of all the entries along the scroll axis
	/// </summary>
	public float SizePixelScroll
	{
		get { return m_SizePixelScroll; }
	}

	/// <summary>
	/// length of the view along the scroll axis, between the viewport's corners (else the camera's pixels)
	/// </summary>
	public float SizePixelView
	{
		get
		{
			UIViewport l_ViewPort = ViewPort;
			if (l_ViewPort != null && l_ViewPort.topLeft != null && l_ViewPort.bottomRight != null)
			{
				// Both corners are taken into the list's space, so the size is in the same units
				// as the entry positions.
				Vector3 l_Size = transform.InverseTransformPoint(l_ViewPort.bottomRight.position) - transform.InverseTransformPoint(l_ViewPort.topLeft.position);
				return Horizontal ? Mathf.Abs(l_Size.x) : Mathf.Abs(l_Size.y);
			}
			return Horizontal ? m_Cam.pixelWidth : m_Cam.pixelHeight;
		}
	}

	#endregion

	#region MonoBehaviour Messages

	protected virtual void Awake()
	{
		if (m_Cam != null)
		{
			DragCamera.ScrollRef = this;
		}
	}

	#endregion

	#region Entries

	/// <summary>
	/// Fills the list with aModels, brings the entry aFirst to the start of the view and keeps aCount entries shown from the first in view
	/// </summary>
	public void InitScrollList(int aFirst, int aCount, List<DataModelScroll> aModels)
	{
		// Clear sends the old renderers to the pool, so this fill reuses them before making new
		// ones.
		Clear();
		m_ShownCount = aCount;
		foreach (DataModelScroll l_Model in aModels)
		{
			m_Children.Add(new ChildData { m_Data = l_Model });
		}
		Layout();
		ScrollToFirst(aFirst);
		// Only InitScrollList starts the per-frame refresh, and Clear stops it. Without it, the
		// view refreshes only on insert, remove or ScrollToFirst.
		m_PoolRoutine = StartCoroutine(PoolModel());
	}

	public void AddEntry(DataModelScroll aModel)
	{
		InsertEntry(m_Children.Count, aModel);
	}

	public void InsertEntry(int aIndex, DataModelScroll aModel)
	{
		// aIndex may equal Count, as AddEntry uses; a larger index makes List.Insert throw.
		m_Children.Insert(aIndex, new ChildData { m_Data = aModel });
		Layout();
		RefreshView();
	}

	public void RemoveEntry(int aIndex)
	{
		if (aIndex >= 0 && aIndex < m_Children.Count)
		{
			Recycle(m_Children[aIndex]);
			m_Children.RemoveAt(aIndex);
			Layout();
			RefreshView();
		}
	}

	/// <summary>
	/// Removes the entry holding the model aInfoModel
	/// </summary>
	public void RemoveEntry(object aInfoModel)
	{
		// An entry matches on reference to the model. With no match FindIndex gives -1, which
		// RemoveEntry ignores.
		RemoveEntry(m_Children.FindIndex(x => x.m_Data.m_InfoModel == aInfoModel));
	}

	/// <summary>
	/// Empties the list, its renderers going back to the pool
	/// </summary>
	public void Clear()
	{
		if (m_PoolRoutine != null)
		{
			StopCoroutine(m_PoolRoutine);
			m_PoolRoutine = null;
		}
		foreach (ChildData l_Child in m_Children)
		{
			Recycle(l_Child);
		}
		m_Children.Clear();
		m_SizePixelScroll = 0f;
	}

	/// <summary>
	/// Moves the view at once to show the entry aIndex first (the list's start when there is no such entry), within the list's ends
	/// </summary>
	public void ScrollToFirst(int aIndex)
	{
		// An unknown index uses an empty ChildData with zero position and bounds, which aims the
		// view at the list origin.
		ChildData l_Child = aIndex >= 0 && aIndex < m_Children.Count ? m_Children[aIndex] : new ChildData();
		bool l_Border = m_Alignment == Alignment.Border;
		float l_HalfView = SizePixelView / 2f;
		Vector3 l_Position = m_Cam.transform.localPosition;
		if (Horizontal)
		{
			// Worked example: an entry at x=150 with extents 50, in a view 400 wide, gives camera
			// x = 150 - 50 + 200 = 300. The entry's left edge then meets the view's left edge.
			l_Position.x = l_Border ? l_Child.m_Position.x - l_Child.m_Bounds.extents.x + l_HalfView : l_Child.m_Position.x;
		}
		else
		{
			// Entries run toward negative y, so this puts the entry's top edge on the view's top
			// edge.
			l_Position.y = l_Border ? l_Child.m_Position.y + l_Child.m_Bounds.extents.y - l_HalfView : l_Child.m_Position.y;
		}

		SpringPosition l_Spring = m_Cam.GetComponent<SpringPosition>();
		if (l_Spring != null)
		{
			// The spring and the momentum are cleared so neither carries the camera away from the
			// jump before it is constrained.
			l_Spring.enabled = false;
		}
		DragCamera.currentMomentum = Vector2.zero;
		m_Cam.transform.localPosition = l_Position;
		DragCamera.ConstrainToBounds(true);
		RefreshView();
	}

	#endregion

	#region Layout and pool

	/// <summary>
	/// Keeps the renderers on the entries in view, frame after frame, while the list is filled
	/// </summary>
	protected virtual IEnumerator PoolModel()
	{
		while (true)
		{
			yield return null;
			RefreshView();
		}
	}

	/// <summary>
	/// Places the entries one after the other along the scroll axis, from the list's origin
	/// </summary>
	protected void Layout()
	{
		bool l_Horizontal = Horizontal;
		float l_Cursor = 0f;
		foreach (ChildData l_Child in m_Children)
		{
			l_Child.m_Bounds = ModelBounds(l_Child.m_Data.m_PanelScrollRef);
			float l_Half = l_Horizontal ? l_Child.m_Bounds.extents.x : l_Child.m_Bounds.extents.y;
			// Worked example: vertical entries 100 and 60 high sit at y=-50 and y=-130, and the
			// total length is 160.
			l_Child.m_Position = l_Horizontal ? new Vector3(l_Cursor + l_Half, 0f, 0f) : new Vector3(0f, -l_Cursor - l_Half, 0f);
			l_Cursor += 2f * l_Half;
			if (l_Child.m_Model != null)
			{
				// The renderer is offset by its bounds centre, so the bounds, not the pivot, sit
				// on the entry position.
				l_Child.m_Model.transform.localPosition = l_Child.m_Position - l_Child.m_Bounds.center;
			}
		}
		m_SizePixelScroll = l_Cursor;
	}

	/// <summary>
	/// Gives a renderer to the entries in view and to the m_ShownCount entries from the first in view, and pools the others'
	/// </summary>
	protected void RefreshView()
	{
		bool l_Horizontal = Horizontal;
		float l_HalfView = SizePixelView / 2f;
		Vector3 l_View = m_Cam.transform.localPosition;
		int l_First = -1;
		for (int i = 0; i < m_Children.Count; ++i)
		{
			ChildData l_Child = m_Children[i];
			// l_Gap is the distance from the view centre to the entry's nearer edge. With the view
			// at y=-200 and 400 high, an entry at -450 with extents 50 has a gap of 200, so it is
			// out of view.
			float l_Gap = l_Horizontal ? Mathf.Abs(l_Child.m_Position.x - l_View.x) - l_Child.m_Bounds.extents.x : Mathf.Abs(l_Child.m_Position.y - l_View.y) - l_Child.m_Bounds.extents.y;
			bool l_InView = l_Gap < l_HalfView;
			if (l_InView && l_First < 0)
			{
				l_First = i;
			}
			// Entries before the first one in view are pooled even within m_ShownCount, because
			// the count only extends past it. When nothing is in view, l_First stays -1 and every
			// entry is pooled.
			if (l_InView || (l_First >= 0 && i < l_First + m_ShownCount))
			{
				Show(l_Child);
			}
			else
			{
				Recycle(l_Child);
			}
		}
	}

	protected void Show(ChildData aChild)
	{
		if (aChild.m_Model == null)
		{
			aChild.m_Model = Take(aChild.m_Data.m_PanelScrollRef);
			// The renderer is placed before it is activated and given its model.
			aChild.m_Model.transform.localPosition = aChild.m_Position - aChild.m_Bounds.center;
			aChild.m_Model.gameObject.SetActive(true);
			aChild.m_Model.OnUnPool(aChild.m_Data.m_InfoModel);
		}
	}

	protected void Recycle(ChildData aChild)
	{
		if (aChild.m_Model != null)
		{
			aChild.m_Model.OnPool();
			aChild.m_Model.gameObject.SetActive(false);
			// The pool is chosen from the renderer's own m_RDataRef, not from the entry's data.
			PoolOf(aChild.m_Model.m_RDataRef).Push(aChild.m_Model);
			aChild.m_Model = null;
		}
	}

	/// <summary>
	/// A renderer of the panel aData, from the pool or newly made under the list
	/// </summary>
	protected ScrollableRenderer Take(RData aData)
	{
		Stack<ScrollableRenderer> l_Pool = PoolOf(aData);
		if (l_Pool.Count > 0)
		{
			return l_Pool.Pop();
		}
		// Instantiate returns the template's own type, so target may be a GameObject or a
		// component. Either way it must carry a ScrollableRenderer.
		Object l_Clone = Instantiate(aData.target, transform);
		GameObject l_Object = l_Clone as GameObject ?? ((Component)l_Clone).gameObject;
		ScrollableRenderer l_Renderer = l_Object.GetComponent<ScrollableRenderer>();
		l_Renderer.m_RDataRef = aData;
		l_Renderer.UIDragCameraRef = DragCamera;
		return l_Renderer;
	}

	protected Stack<ScrollableRenderer> PoolOf(RData aData)
	{
		Stack<ScrollableRenderer> l_Pool;
		if (!m_Pool.TryGetValue(aData, out l_Pool))
		{
			l_Pool = new Stack<ScrollableRenderer>();
			m_Pool[aData] = l_Pool;
		}
		return l_Pool;
	}

	/// <summary>
	/// The size of the panel aData, probed once on a renderer that then waits in the pool
	/// </summary>
	protected Bounds ModelBounds(RData aData)
	{
		Bounds l_Bounds;
		if (!m_ModelBounds.TryGetValue(aData, out l_Bounds))
		{
			ScrollableRenderer l_Renderer = Take(aData);
			l_Bounds = l_Renderer.SizorGuide != null ? l_Renderer.RendererBoundsRefresh : NGUIMath.CalculateRelativeWidgetBounds(l_Renderer.transform);
			// The probe renderer was never given a model, so it is deactivated and pooled without
			// OnPool.
			l_Renderer.gameObject.SetActive(false);
			PoolOf(aData).Push(l_Renderer);
			m_ModelBounds[aData] = l_Bounds;
		}
		return l_Bounds;
	}

	#endregion
}
