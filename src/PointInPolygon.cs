using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tells whether points of the ground plane (x, z) lie in a polygon, convex or not. Precompute prepares
/// the polygon's edges once; each test then counts the edges crossed by a ray towards +x.
/// </summary>
public class PointInPolygon
{
	private float[] m_PolyX;
	private float[] m_PolyY;
	private float[] m_Constant;
	private float[] m_Multiple;
	private int m_Corners;

	/// <summary>
	/// Uses x and z of each vertex and closes the polygon from the last vertex back to the first.
	/// Call again whenever the vertices change.
	/// </summary>
	public void Precompute(List<Vector3> aVertexList)
	{
		m_Corners = aVertexList.Count;
		m_PolyX = new float[m_Corners];
		m_PolyY = new float[m_Corners];
		m_Constant = new float[m_Corners];
		m_Multiple = new float[m_Corners];

		for (int i = 0; i < m_Corners; i++)
		{
			m_PolyX[i] = aVertexList[i].x;
			m_PolyY[i] = aVertexList[i].z;
		}

		int j = m_Corners - 1;
		for (int i = 0; i < m_Corners; i++)
		{
			if (m_PolyY[j] == m_PolyY[i])
			{
				m_Constant[i] = m_PolyX[i];
				m_Multiple[i] = 0.0f;
			}
			else
			{
				// Chosen so that edge (j, i) crosses height y at x = y * m_Multiple[i] +
				// m_Constant[i]. A horizontal edge gets slope 0 but is never tested, because both
				// its ends lie on the same side.
				m_Constant[i] = m_PolyX[i] - (m_PolyY[i] * m_PolyX[j]) / (m_PolyY[j] - m_PolyY[i]) + (m_PolyY[i] * m_PolyX[i]) / (m_PolyY[j] - m_PolyY[i]);
				m_Multiple[i] = (m_PolyX[j] - m_PolyX[i]) / (m_PolyY[j] - m_PolyY[i]);
			}
			j = i;
		}
	}

	public bool IsPointInPolygon(float aX, float aY)
	{
		bool oddNodes = false;
		// An empty polygon gives false. Starting from the last vertex tests the closing edge
		// first.
		bool current = m_Corners > 0 && m_PolyY[m_Corners - 1] > aY;

		for (int i = 0; i < m_Corners; i++)
		{
			bool previous = current;
			current = m_PolyY[i] > aY;
			if (current != previous)
			{
				// Each edge crossed left of the point flips the result, so an odd count means
				// inside.
				oddNodes ^= aY * m_Multiple[i] + m_Constant[i] < aX;
			}
		}
		return oddNodes;
	}
}
