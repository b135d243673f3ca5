using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// Makes the flow maps that lead mobs to the interactive objects, keeps them up to date with the
/// grid's walls, and drops those that nothing uses any more.
/// </summary>
[FrimaManager]
public class FlowMapManager : MonoSingleton<FlowMapManager>, IManager
{
	private List<FlowMap> m_FlowMaps = new List<FlowMap>();
	private bool m_Initialized;

	public bool Initialized
	{
		get { return m_Initialized; }
	}

	public void InitManager()
	{
		m_FlowMaps.Clear();
		m_Initialized = true;
	}

	public FlowMap CreateFlowMapTo(Vector3 aGoal, float aInfluenceRadius)
	{
		FlowMap flowMap = new FlowMap(aGoal, aInfluenceRadius);
		m_FlowMaps.Add(flowMap);
		return flowMap;
	}

	public void UpdateManager(float aDeltaTime)
	{
		// Backwards so RemoveAt does not skip entries.
		for (int i = m_FlowMaps.Count - 1; i >= 0; i--)
		{
			// A map whose m_UseCount is still zero at the next update is dropped, so users must
			// count themselves in before then.
			if (m_FlowMaps[i].m_UseCount <= 0)
			{
				m_FlowMaps.RemoveAt(i);
			}
			else
			{
				// Recomputes only if the walls changed.
				m_FlowMaps[i].Refresh(false);
			}
		}
	}

	public void CleanupBeforeSceneClosure()
	{
		m_FlowMaps.Clear();
	}
}
