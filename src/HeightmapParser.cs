using FrimaEngine;
using UnityEngine;

/// <summary>
/// The ground's height over the play area: a grid of heights (m_Width by m_Depth samples, m_CellSize
/// apart, from the object's position), read with bilinear interpolation.
/// </summary>
public class HeightmapParser : UnityBehaviour
{
	public int m_Width = 2;
	public int m_Depth = 2;
	public float m_CellSize = 1.0f;
	public float[] m_Heights = new float[4];

	public float GetHeightAtPos(Vector3 aPos)
	{
		// An absent grid, a grid with fewer than m_Width × m_Depth samples, or a zero size returns
		// 0, not the origin height.
		if (m_Heights == null || m_Heights.Length < m_Width * m_Depth || m_Width < 1 || m_Depth < 1)
		{
			return 0.0f;
		}

		Vector3 origin = transform.position;
		// Points outside the grid clamp to the border samples, so the ground stays flat beyond the
		// edges.
		float x = Mathf.Clamp((aPos.x - origin.x) / m_CellSize, 0.0f, m_Width - 1);
		float z = Mathf.Clamp((aPos.z - origin.z) / m_CellSize, 0.0f, m_Depth - 1);

		int x0 = Mathf.FloorToInt(x);
		int z0 = Mathf.FloorToInt(z);
		// On the last column or row the second sample is the same as the first. Samples are stored
		// row by row, at z * m_Width + x. E.g. with m_CellSize 2, a point 3 units along x gives x
		// = 1.5, x0 = 1, x1 = 2, tx = 0.5.
		int x1 = Mathf.Min(x0 + 1, m_Width - 1);
		int z1 = Mathf.Min(z0 + 1, m_Depth - 1);
		float tx = x - x0;
		float tz = z - z0;

		float near = Mathf.Lerp(m_Heights[z0 * m_Width + x0], m_Heights[z0 * m_Width + x1], tx);
		float far = Mathf.Lerp(m_Heights[z1 * m_Width + x0], m_Heights[z1 * m_Width + x1], tx);
		return origin.y + Mathf.Lerp(near, far, tz);
	}
}
