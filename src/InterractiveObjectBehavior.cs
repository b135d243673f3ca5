using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// A part of an interractive object's logic (a wall, a magnet, a damage zone) on the object or
/// one of its children. The object runs it while it is active: Init and OnEnterActive when it
/// becomes active, OnUpdateActive each frame, SetLevel when its level changes, OnExitActive when
/// it leaves, which cleans the behavior. It holds the grid tiles it blocks (collision tiles) and
/// the tiles it acts on (affected tiles, recomputed when the grid's walls change).
/// </summary>
public class InterractiveObjectBehavior : UnityBehaviour
{
	#region Protected
	protected InterractiveObject m_Object;
	protected GridManager m_GridManager;

	protected Vector3 m_Position;
	protected Vector3 m_CollisionCenterPosition;

	protected List<GridTile> m_AffectedTile;
	private uint m_AffectedTileWallVersion;
	private bool m_AffectedTileComputed;

	protected List<GridTile> m_CollisionTile;

	/// <summary>
	/// This starts true, Init clears it and Clean sets it again.
	/// </summary>
	protected bool m_Cleaned = true;
	#endregion

	public virtual void Init(InterractiveObject aObject)
	{
		m_Object = aObject;
		m_GridManager = MonoSingleton<GridManager>.Instance;
		m_Cleaned = false;
		m_AffectedTileComputed = false;
		RefreshPosition();
		SetLevel();
	}

	// Refreshes what depends on the object's level
	public virtual void SetLevel()
	{
	}

	public virtual void OnEnterActive()
	{
	}

	public virtual void OnUpdateActive()
	{
		RefreshPosition();
	}

	public virtual void OnExitActive()
	{
		Clean();
	}

	private void RefreshPosition()
	{
		m_Position = transform.position;
		// The collision center falls back to the behavior's own position. Both values are
		// refreshed every active frame.
		m_CollisionCenterPosition = (m_Object != null && m_Object.m_CollisionCenter != null) ? m_Object.m_CollisionCenter.position : m_Position;
	}

	// Get and compute (if needed) tiles affected by the behavior
	protected List<GridTile> GetAffectedTile()
	{
		// This recomputes when the tiles were never computed since Init or Clean, or when the
		// walls changed.
		if (!m_AffectedTileComputed || m_GridManager.WallChangeNumber != m_AffectedTileWallVersion)
		{
			ComputeAffectedTile();
		}
		return m_AffectedTile;
	}

	// Get and compute (once) the tiles that the behavior blocks
	public List<GridTile> GetCollisionTile()
	{
		// The result is kept until Clean nulls it, so the next activation recomputes. This relies
		// on an override assigning m_CollisionTile.
		if (m_CollisionTile == null)
		{
			ComputeCollisionTile();
		}
		return m_CollisionTile;
	}

	/// <summary>
	/// Overrides call this base so the computed flag and the wall version are stamped.
	/// </summary>
	protected virtual void ComputeAffectedTile()
	{
		if (m_GridManager == null)
		{
			m_GridManager = MonoSingleton<GridManager>.Instance;
		}
		m_AffectedTileComputed = true;
		m_AffectedTileWallVersion = m_GridManager.WallChangeNumber;
	}

	protected virtual void ComputeCollisionTile()
	{
		if (m_GridManager == null)
		{
			m_GridManager = MonoSingleton<GridManager>.Instance;
		}
		RefreshPosition();
	}

	// Reset all to default values
	protected virtual void Clean()
	{
		if (m_AffectedTile != null)
		{
			m_AffectedTile.Clear();
			// The list is dropped as well as emptied, so overrides have to create a new one.
			m_AffectedTile = null;
		}
		m_AffectedTileComputed = false;
		m_CollisionTile = null;
		m_Cleaned = true;
	}

	protected override void OnDestroy()
	{
		Clean();
		base.OnDestroy();
	}
}
