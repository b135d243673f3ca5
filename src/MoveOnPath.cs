using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves its object along a path of nodes at a constant speed, going back to the first node
/// after the last one, while m_DoUpdate is set. OnNextNode is raised each time a node is reached.
/// </summary>
public class MoveOnPath : MonoBehaviour
{
	public List<Transform> m_Nodes = new List<Transform>();
	public float m_Speed = 5.0f;
	public bool m_DoUpdate = true;

	public event Action OnNextNode;

	private int m_NextNode;

	private void Update()
	{
		if (!m_DoUpdate || m_Nodes == null || m_Nodes.Count == 0)
		{
			return;
		}

		Vector3 target = m_Nodes[m_NextNode].position;
		transform.position = Vector3.MoveTowards(transform.position, target, m_Speed * Time.deltaTime);
		// Exact equality works here because MoveTowards returns the target itself once the
		// remaining distance fits in one step.
		if (transform.position == target)
		{
			// Wraps to node 0 after the last node. OnNextNode fires after the index has advanced,
			// so m_NextNode already names the next target.
			m_NextNode = (m_NextNode + 1) % m_Nodes.Count;
			if (OnNextNode != null)
			{
				OnNextNode();
			}
		}
	}
}
