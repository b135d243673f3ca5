using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// The way to a goal from every tile of the grid: each tile's distance to the goal in tiles (walls
/// go round) and the direction to walk. Tiles within m_InfluenceRadius of the goal that see it walk
/// straight at it. It is computed again when the grid's walls change.
/// </summary>
public class FlowMap
{
	/// <summary>
	/// Above any distance the search can reach; also returned outside the grid.
	/// </summary>
	public const int UNREACHABLE = 1000000;

	public struct Node
	{
		public int distance;
		public Vector3 direction;
	}

	/// <summary>
	/// Four straight steps, then four diagonal ones; both cost one, so distance counts steps.
	/// </summary>
	private static readonly int[] NEIGHBOUR_X = { 1, -1, 0, 0, 1, 1, -1, -1 };
	private static readonly int[] NEIGHBOUR_Y = { 0, 0, 1, -1, 1, -1, 1, -1 };

	public Node[,] m_Grid;
	public int m_UseCount;

	private Vector3 m_Goal;
	private float m_InfluenceRadius;
	private uint m_WallVersion;
	private bool m_Computed;

	public FlowMap(Vector3 aGoal, float aInfluenceRadius)
	{
		m_Goal = aGoal;
		m_InfluenceRadius = aInfluenceRadius;
		Refresh(true);
	}

	public int GetDistAt(int aX, int aY)
	{
		if (m_Grid == null || aX < 0 || aY < 0 || aX >= m_Grid.GetLength(0) || aY >= m_Grid.GetLength(1))
		{
			return UNREACHABLE;
		}
		return m_Grid[aX, aY].distance;
	}

	/// <summary>Computes the map again when forced or when the walls changed since the last time.</summary>
	public void Refresh(bool aForce)
	{
		GridManager gridManager = MonoSingleton<GridManager>.Instance;
		// Skipped while nothing changed; m_Computed makes the first unforced call still compute.
		if (gridManager == null || (!aForce && m_Computed && m_WallVersion == gridManager.WallChangeNumber))
		{
			return;
		}

		m_WallVersion = gridManager.WallChangeNumber;
		m_Computed = true;
		Compute(gridManager);
	}

	private void Compute(GridManager aGridManager)
	{
		int sizeX = aGridManager.m_GridSizeX;
		int sizeY = aGridManager.m_GridSizeY;
		m_Grid = new Node[sizeX, sizeY];
		for (int x = 0; x < sizeX; x++)
		{
			for (int y = 0; y < sizeY; y++)
			{
				m_Grid[x, y].distance = UNREACHABLE;
			}
		}

		GridTile goalTile = aGridManager.GetGridTileByWorldPosition(m_Goal);
		Queue<GridTile> open = new Queue<GridTile>();
		// The goal tile is seeded whatever its walkability.
		m_Grid[goalTile.mX, goalTile.mY].distance = 0;
		open.Enqueue(goalTile);

		// Distances, breadth first from the goal over walkable tiles.
		while (open.Count > 0)
		{
			GridTile tile = open.Dequeue();
			int distance = m_Grid[tile.mX, tile.mY].distance + 1;
			for (int i = 0; i < NEIGHBOUR_X.Length; i++)
			{
				int x = tile.mX + NEIGHBOUR_X[i];
				int y = tile.mY + NEIGHBOUR_Y[i];
				// A tile already at this distance or less was reached as fast, so each tile is
				// queued once.
				if (x < 0 || y < 0 || x >= sizeX || y >= sizeY || m_Grid[x, y].distance <= distance)
				{
					continue;
				}

				GridTile neighbour = aGridManager.GetGridTile(x, y);
				if (neighbour.CanWalk() && CanCross(aGridManager, tile.mX, tile.mY, x, y))
				{
					m_Grid[x, y].distance = distance;
					open.Enqueue(neighbour);
				}
			}
		}

		// Directions, towards the neighbour nearest to the goal.
		for (int x = 0; x < sizeX; x++)
		{
			for (int y = 0; y < sizeY; y++)
			{
				m_Grid[x, y].direction = ComputeDirection(aGridManager, x, y, sizeX, sizeY);
			}
		}
	}

	private Vector3 ComputeDirection(GridManager aGridManager, int aX, int aY, int aSizeX, int aSizeY)
	{
		Vector3 position = aGridManager.GetWorldPositionByGridPos(aX, aY);
		Vector3 toGoal = m_Goal - position;
		toGoal.y = 0.0f;

		int distance = m_Grid[aX, aY].distance;
		// The goal tile, and reachable tiles within the influence radius that see the goal, head
		// straight for it.
		if (distance == 0 || (distance < UNREACHABLE && toGoal.magnitude <= m_InfluenceRadius && aGridManager.LoS(position, m_Goal)))
		{
			return toGoal.normalized;
		}

		int bestX = -1;
		int bestY = -1;
		int bestDistance = distance;
		for (int i = 0; i < NEIGHBOUR_X.Length; i++)
		{
			int x = aX + NEIGHBOUR_X[i];
			int y = aY + NEIGHBOUR_Y[i];
			// Strictly lower only; on a tie the first in neighbour order wins, straight before
			// diagonal.
			if (x >= 0 && y >= 0 && x < aSizeX && y < aSizeY && m_Grid[x, y].distance < bestDistance && CanCross(aGridManager, aX, aY, x, y))
			{
				bestDistance = m_Grid[x, y].distance;
				bestX = x;
				bestY = y;
			}
		}

		if (bestX < 0)
		{
			// Unreachable tiles with no lower crossable neighbour get a zero direction.
			return distance < UNREACHABLE ? toGoal.normalized : Vector3.zero;
		}

		Vector3 direction = aGridManager.GetWorldPositionByGridPos(bestX, bestY) - position;
		direction.y = 0.0f;
		return direction.normalized;
	}

	/// <summary>A diagonal step may not cut the corner of a wall.</summary>
	private static bool CanCross(GridManager aGridManager, int aFromX, int aFromY, int aToX, int aToY)
	{
		if (aFromX == aToX || aFromY == aToY)
		{
			return true;
		}
		// From (2,2) to (3,3), both (3,2) and (2,3) must be walkable.
		return aGridManager.GetGridTile(aToX, aFromY).CanWalk() && aGridManager.GetGridTile(aFromX, aToY).CanWalk();
	}
}
