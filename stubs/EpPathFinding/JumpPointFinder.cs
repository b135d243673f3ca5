// Stand-in for EpPathFinding.cs's path finder: an A* search over a StaticGrid, in four or eight
// directions, that returns the path's waypoints (its start, each turn, its end).
using System;
using System.Collections.Generic;

namespace EpPathFinding
{
	public enum HeuristicMode
	{
		MANHATTAN,
		EUCLIDEAN,
		CHEBYSHEV,
	}

	public class JumpPointParam
	{
		internal StaticGrid m_Grid;
		internal GridPos m_Start;
		internal GridPos m_End;
		internal readonly bool m_AllowEndNodeUnWalkable;
		internal readonly bool m_CrossCorner;
		internal readonly bool m_CrossAdjacentPoint;
		internal readonly HeuristicMode m_Heuristic;

		// aAllowEndNodeUnWalkable: the end cell may be a wall. aCrossCorner: diagonal steps (across
		// a cell's corner) are allowed, when both side cells are free. aCrossAdjacentPoint: a diagonal
		// step may also pass beside blocked side cells. Without aCrossCorner, steps are orthogonal.
		public JumpPointParam(StaticGrid aGrid, bool aAllowEndNodeUnWalkable, bool aCrossCorner, bool aCrossAdjacentPoint, HeuristicMode aHeuristic)
		{
			m_Grid = aGrid;
			m_AllowEndNodeUnWalkable = aAllowEndNodeUnWalkable;
			m_CrossCorner = aCrossCorner;
			m_CrossAdjacentPoint = aCrossAdjacentPoint;
			m_Heuristic = aHeuristic;
		}

		// Sets the next search's start and end, and its grid unless aGrid is null.
		public void Reset(GridPos aStart, GridPos aEnd, StaticGrid aGrid)
		{
			m_Start = aStart;
			m_End = aEnd;
			if (aGrid != null)
			{
				m_Grid = aGrid;
			}
		}
	}

	public static class JumpPointFinder
	{
		private static readonly int[] s_DirX = { 1, -1, 0, 0, 1, 1, -1, -1 };
		private static readonly int[] s_DirY = { 0, 0, 1, -1, 1, -1, 1, -1 };
		private const double DIAGONAL_COST = 1.4142135623730951;

		// The waypoints of a shortest path from the start to the end; empty when the end cannot be
		// reached.
		public static List<GridPos> FindPath(JumpPointParam aParam)
		{
			StaticGrid grid = aParam.m_Grid;
			GridPos start = aParam.m_Start;
			GridPos end = aParam.m_End;
			List<GridPos> path = new List<GridPos>();
			if (!grid.IsInside(start.x, start.y) || !grid.IsInside(end.x, end.y)
				|| (!aParam.m_AllowEndNodeUnWalkable && !grid.IsWalkableAt(end.x, end.y)))
			{
				return path;
			}

			int width = grid.width;
			int count = width * grid.height;
			double[] cost = new double[count];
			int[] parent = new int[count];
			bool[] closed = new bool[count];
			for (int i = 0; i < count; ++i)
			{
				cost[i] = double.MaxValue;
				parent[i] = -1;
			}
			int startIndex = start.y * width + start.x;
			int endIndex = end.y * width + end.x;
			PriorityQueue<int, double> open = new PriorityQueue<int, double>();
			cost[startIndex] = 0;
			open.Enqueue(startIndex, Heuristic(aParam.m_Heuristic, start.x - end.x, start.y - end.y));

			while (open.Count > 0)
			{
				int current = open.Dequeue();
				if (closed[current])
				{
					continue;
				}
				if (current == endIndex)
				{
					return Waypoints(parent, current, width);
				}
				closed[current] = true;
				int cx = current % width;
				int cy = current / width;
				for (int d = 0; d < 8; ++d)
				{
					int nx = cx + s_DirX[d];
					int ny = cy + s_DirY[d];
					int next = ny * width + nx;
					if (!grid.IsInside(nx, ny) || closed[next] || !CanStep(aParam, cx, cy, s_DirX[d], s_DirY[d], next == endIndex))
					{
						continue;
					}
					double nextCost = cost[current] + (d < 4 ? 1.0 : DIAGONAL_COST);
					if (nextCost < cost[next])
					{
						cost[next] = nextCost;
						parent[next] = current;
						open.Enqueue(next, nextCost + Heuristic(aParam.m_Heuristic, nx - end.x, ny - end.y));
					}
				}
			}
			return path;
		}

		private static bool CanStep(JumpPointParam aParam, int aX, int aY, int aDx, int aDy, bool aIsEnd)
		{
			StaticGrid grid = aParam.m_Grid;
			if (!grid.IsWalkableAt(aX + aDx, aY + aDy) && !aIsEnd)
			{
				return false;
			}
			if (aDx == 0 || aDy == 0)
			{
				return true;
			}
			if (!aParam.m_CrossCorner)
			{
				return false;
			}
			return aParam.m_CrossAdjacentPoint || (grid.IsWalkableAt(aX + aDx, aY) && grid.IsWalkableAt(aX, aY + aDy));
		}

		private static double Heuristic(HeuristicMode aMode, int aDx, int aDy)
		{
			int dx = Math.Abs(aDx);
			int dy = Math.Abs(aDy);
			switch (aMode)
			{
				case HeuristicMode.MANHATTAN:
					return dx + dy;
				case HeuristicMode.CHEBYSHEV:
					return Math.Max(dx, dy);
				default:
					return Math.Sqrt(dx * dx + dy * dy);
			}
		}

		// Walks back from the end and keeps the start, the cells where the direction changes, and the end.
		private static List<GridPos> Waypoints(int[] aParent, int aEnd, int aWidth)
		{
			List<GridPos> cells = new List<GridPos>();
			for (int index = aEnd; index != -1; index = aParent[index])
			{
				cells.Add(new GridPos(index % aWidth, index / aWidth));
			}
			cells.Reverse();
			List<GridPos> path = new List<GridPos>();
			for (int i = 0; i < cells.Count; ++i)
			{
				if (i == 0 || i == cells.Count - 1
					|| cells[i].x - cells[i - 1].x != cells[i + 1].x - cells[i].x
					|| cells[i].y - cells[i - 1].y != cells[i + 1].y - cells[i].y)
				{
					path.Add(cells[i]);
				}
			}
			return path;
		}
	}
}
