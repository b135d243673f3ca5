// Stand-in for EpPathFinding.cs: grid positions and rectangles, and the static grid of walkable
// cells that the path finder searches.
using System;

namespace EpPathFinding
{
	public struct GridPos : IEquatable<GridPos>
	{
		public int x;
		public int y;

		public GridPos(int aX, int aY)
		{
			x = aX;
			y = aY;
		}

		public bool Equals(GridPos aOther)
		{
			return x == aOther.x && y == aOther.y;
		}

		public override bool Equals(object aObject)
		{
			return aObject is GridPos && Equals((GridPos)aObject);
		}

		public override int GetHashCode()
		{
			return x * 397 ^ y;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public struct GridRect
	{
		public int minX;
		public int minY;
		public int maxX;
		public int maxY;
	}

	public class StaticGrid
	{
		private readonly bool[,] m_Walkable;

		public int width { get; private set; }
		public int height { get; private set; }

		// A grid of aWidth x aHeight cells. With aCells, a cell holding no object (or false) is not
		// walkable; without it, every cell is walkable.
		public StaticGrid(int aWidth, int aHeight, object[,] aCells = null)
		{
			width = aWidth;
			height = aHeight;
			m_Walkable = new bool[aWidth, aHeight];
			for (int x = 0; x < aWidth; ++x)
			{
				for (int y = 0; y < aHeight; ++y)
				{
					object cell = aCells != null && x < aCells.GetLength(0) && y < aCells.GetLength(1) ? aCells[x, y] : true;
					m_Walkable[x, y] = cell != null && (!(cell is bool) || (bool)cell);
				}
			}
		}

		public bool IsInside(int aX, int aY)
		{
			return aX >= 0 && aY >= 0 && aX < width && aY < height;
		}

		// False outside the grid.
		public bool IsWalkableAt(int aX, int aY)
		{
			return IsInside(aX, aY) && m_Walkable[aX, aY];
		}

		public void SetWalkableAt(int aX, int aY, bool aWalkable)
		{
			if (IsInside(aX, aY))
			{
				m_Walkable[aX, aY] = aWalkable;
			}
		}
	}
}
