using FrimaEngine;
using UnityEngine;

/// <summary>
/// The game camera's views (from the game, the in-game menu, space and outer space) and the box the
/// camera may move in while the player pans and zooms: x and z between m_Min and m_Max, height between
/// MinY and MaxY.
/// </summary>
public class CameraBounds : UnityBehaviour
{
	public Transform m_ViewFromGame;
	public Transform m_ViewFromInGameMenu;
	public Transform m_ViewFromSpace;
	public Transform m_ViewOuterSpace;

	public Vector3 m_Min = new Vector3(-50.0f, 20.0f, -50.0f);
	public Vector3 m_Max = new Vector3(50.0f, 120.0f, 50.0f);

	public float MinY
	{
		get { return m_Min.y; }
	}

	public float MaxY
	{
		get { return m_Max.y; }
	}

	public bool IsPointInsideBounds(Vector3 aPoint)
	{
		// All six limits are inclusive, so a point lying exactly on a face counts as inside.
		return aPoint.x >= m_Min.x && aPoint.x <= m_Max.x && aPoint.z >= m_Min.z && aPoint.z <= m_Max.z &&
			aPoint.y >= m_Min.y && aPoint.y <= m_Max.y;
	}

	/// <summary>The point of the box nearest to aPoint on the ground plane (its height kept).</summary>
	public Vector3 GetNearestValidPosition(Vector3 aPoint)
	{
		// Height passes through unclamped; callers limit height themselves with MinY and MaxY.
		return new Vector3(Mathf.Clamp(aPoint.x, m_Min.x, m_Max.x), aPoint.y, Mathf.Clamp(aPoint.z, m_Min.z, m_Max.z));
	}
}
