using System.Collections.Generic;

/// <summary>
/// Lines over the tile grid: the tiles between two tiles, and whether walls block the sight between them.
/// </summary>
public class RayCast2D
{
	/// <summary>
	/// The tiles of the line from (aX0, aY0) to (aX1, aY1), both ends included. With aAllowDiagonals the
	/// line steps diagonally; without, it steps along edges only.
	/// </summary>
	public List<Point> BresenhamLine(int aX0, int aY0, int aX1, int aY1, bool aAllowDiagonals)
	{
		List<Point> points = new List<Point>();

		int dx = System.Math.Abs(aX1 - aX0);
		// dy is negative so one error term serves every direction.
		int dy = -System.Math.Abs(aY1 - aY0);
		int stepX = aX0 < aX1 ? 1 : -1;
		int stepY = aY0 < aY1 ? 1 : -1;
		int error = dx + dy;
		int x = aX0;
		int y = aY0;

		points.Add(new Point(x, y));
		while (x != aX1 || y != aY1)
		{
			int doubleError = 2 * error;
			bool moveX = doubleError >= dy;
			bool moveY = doubleError <= dx;

			// A diagonal step is split, moving x first and adding that corner tile, so consecutive
			// tiles always share an edge.
			if (moveX && moveY && !aAllowDiagonals)
			{
				error += dy;
				x += stepX;
				points.Add(new Point(x, y));
				error += dx;
				y += stepY;
			}
			else
			{
				if (moveX)
				{
					error += dy;
					x += stepX;
				}
				if (moveY)
				{
					error += dx;
					y += stepY;
				}
			}
			points.Add(new Point(x, y));
		}
		return points;
	}

	/// <summary>
	/// True when no wall tile (other than those of aIgnoreTile) lies on the line between the two tiles.
	/// </summary>
	public bool FastRayCast(GridTile[,] aGrid, int aStartX, int aStartY, int aEndX, int aEndY, List<GridTile> aIgnoreTile = null)
	{
		// Edge-only steps keep sight from slipping between two walls that touch only at a corner.
		List<Point> points = BresenhamLine(aStartX, aStartY, aEndX, aEndY, false);
		for (int i = 0; i < points.Count; i++)
		{
			// Both end tiles are tested too, so a wall at either end blocks unless it is ignored.
			GridTile tile = aGrid[points[i].x, points[i].y];
			if (tile.mWall && (aIgnoreTile == null || !aIgnoreTile.Contains(tile)))
			{
				return false;
			}
		}
		return true;
	}
}
