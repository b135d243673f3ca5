/*
 * Marks grid tiles as walls while the object is active and clears them when it leaves ACTIVE or is
 * cleaned. m_TileSelectionMode chooses the tiles, which are computed on first need and cached in
 * m_CollisionTile.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class StaticWall : InterractiveObjectBehavior {
	public enum TileSelection {
		USE_SPECIFIC_BOUNDS,
		USE_OBJECT_BOUNDS,
		USE_RADIUS_WITH_LOS,
		USE_RADIUS
	}
	/// <summary>
	/// Tracks whether the tiles are currently set, so repeated ToggleWall calls with the same value
	/// do nothing.
	/// </summary>
	private bool m_WallActivated = false;
	public TileSelection m_TileSelectionMode = TileSelection.USE_OBJECT_BOUNDS;
	public float m_WorldRadius;
	public List<GameObject> m_Bounds;

	protected override void ComputeCollisionTile() {
		base.ComputeCollisionTile();
		switch(m_TileSelectionMode) {
		case TileSelection.USE_OBJECT_BOUNDS:
			m_CollisionTile = m_GridManager.GetTileByObjectBounds(this.gameObject);
			    	break;
		case TileSelection.USE_SPECIFIC_BOUNDS:
			m_CollisionTile = m_GridManager.GetTileByArea(m_Bounds);
			    	break;
		case TileSelection.USE_RADIUS_WITH_LOS:
			m_CollisionTile = m_GridManager.GetTilesInRadiusLoS(m_CollisionCenterPosition,m_WorldRadius,true);
			    	break;
		case TileSelection.USE_RADIUS:
			m_CollisionTile = m_GridManager.GetTilesInRadius(m_CollisionCenterPosition,m_WorldRadius,true);
			    	break;
		}
	}

	public virtual void ToggleWall(bool aSetWall) {
		if (!MonoSingleton<GridManager>.IsInstantiated) {
			return;
		}
		if(m_CollisionTile != null) {
			// The cached tiles are written only when the wall state actually changes.
			if(m_WallActivated != aSetWall) {
				m_WallActivated = aSetWall;
				for(int i=0,c=m_CollisionTile.Count;i<c;i++) {
					m_GridManager.SetWallAt(m_CollisionTile[i].mX,m_CollisionTile[i].mY,aSetWall);
				}
			}
		}
		else {
			// If no tiles are cached yet, they are computed first and the call is retried.
			ComputeCollisionTile();
			ToggleWall(aSetWall);
		}
	}

	public override void OnEnterActive() {
		base.OnEnterActive();
		// The flag is forced to false so ToggleWall(true) rewrites the tiles even if they were
		// thought to be set already.
		if(m_WallActivated) {
			m_WallActivated = false;
		}
		ToggleWall(true);
	}

	public override void OnExitActive() {
		ToggleWall(false);
		base.OnExitActive();
	}

	protected override void Clean() {
		// Clearing happens only once, and only while the grid is initialized; the cached tiles are
		// then dropped so the next use recomputes them.
		if(!m_Cleaned) {
			if(m_GridManager != null && m_GridManager.Initialized) {
				ToggleWall(false);
				if(m_CollisionTile != null) {
					m_CollisionTile.Clear();
					m_CollisionTile = null;
				}
			}
		}
		base.Clean();
	}

	protected void OnDestroy() {
		base.OnDestroy();
	}
}
