using UnityEngine;
using System.Collections.Generic;

public class EndPoint : InterractiveObject
{
	private const float m_ScanProximityTimer = 0.2f;			// Scan duration.
	private float m_ScanProximityTime;							// Time since last scan.
	public float m_DetectionRadius = 3.0f;						// Scan range.

	// Objects spawning.
	private float m_TeleportTweenTime;							// Time since start teleport tween.
	private const float m_TeleportInTweenTimer = 1.0f;			// Teleport in tween duration.
	private const float m_TeleportOutTweenTimer = 1.0f;			// Teleport out tween duration.

	protected override void OnEnterSpawning()
	{
		m_StateTime = 0.0f;												// Reset state time.
		m_TeleportTweenTime = 0.0f;										// Reset tween time.
		Renderer lRenderer = GetComponentInChildren<Renderer> ();		// Get renderer.
		lRenderer.material.SetColor ("_TintColor", WorldManager.Instance.GetCurrentWorldFace().m_SpawnPointColor);
		Vector3 lPosition = transform.position;
		// Spawning always happens at ground height, whatever y the object had.
		lPosition.y = 0.0f;												// Set teleport height.
		transform.position = lPosition;									// Set position.
		transform.localScale = new Vector3 (0.01f, 0.01f, 0.01f);		// Reset scale.
		// OnUpdateSpawning reads this FX data, so it has to be set on entering the state.
		m_TeleportInFXData = FXManager.Instance.SpawnFX (m_TeleportInFX, lPosition, null);
	}

	protected override void OnUpdateSpawning()
	{
		m_StateTime += Time.deltaTime;									// Increment state time.

		// The scale grows from 0 to 1 over 1 s; the time is clamped so the ratio never passes 1,
		// e.g. 0.99 + 0.03 becomes 1.0.
		if (m_TeleportTweenTime < m_TeleportInTweenTimer)
		{
			// Tween scale to default value.
			m_TeleportTweenTime += Time.deltaTime;
			m_TeleportTweenTime = m_TeleportTweenTime > m_TeleportInTweenTimer ? m_TeleportInTweenTimer : m_TeleportTweenTime;
			float lScale = Mathf.Lerp(0.0f, 1.0f, m_TeleportTweenTime / m_TeleportInTweenTimer);
			transform.localScale = new Vector3(lScale, lScale, lScale);
		}
		else
		{
			// Wait for fx end and tween end.
			if (m_TeleportInFXData.destroyed && m_TeleportTweenTime >= m_TeleportInTweenTimer)
			{
				m_BaseSM.SetState((System.Enum)ObjectState.ACTIVE);	// Go to idle state.
			}
		}
	}

    protected override void OnEnterActive()
    {
        base.OnEnterActive();
        // Registered only while active; the unregister in OnExitActive keeps the manager's list
        // matched.
        FrimaEngine.MonoSingleton<InterractiveObjectManager>.Instance.RegisterEndPoint(this);
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();
        FrimaEngine.MonoSingleton<InterractiveObjectManager>.Instance.UnregisterEndPoint(this);
    }

    protected override void OnEnterEjecting()
	{
		m_StateTime = 0.0f;                                                         // Reset state time.
		m_TeleportTweenTime = 0.0f;                                                 // Reset tween time.
		m_TeleportOutFXData = FXManager.Instance.SpawnFX (m_TeleportOutFX, transform.position, null);
	}

	protected override void OnUpdateEjecting()
	{
		m_StateTime += Time.deltaTime;												// Increment state time.

		if (m_TeleportTweenTime < m_TeleportOutTweenTimer)
		{
			// Tween scale to default value.
			m_TeleportTweenTime += Time.deltaTime;
			m_TeleportTweenTime = m_TeleportTweenTime > m_TeleportOutTweenTimer ? m_TeleportOutTweenTimer : m_TeleportTweenTime;
			// Mirrors the spawn tween, shrinking from 1 to 0 over 1 s before the object goes
			// unused.
			float lScale = Mathf.Lerp(1.0f, 0.0f, m_TeleportTweenTime / m_TeleportOutTweenTimer);
			transform.localScale = new Vector3(lScale, lScale, lScale);
		}
		else
		{
			// Wait for fx end and tween end.
			if (m_TeleportOutFXData.destroyed && m_TeleportTweenTime >= m_TeleportOutTweenTimer)
			{
				m_BaseSM.SetState((System.Enum)ObjectState.UNUSED);
			}
		}
	}

	protected override void ComputeAffectedTile ()
	{
		base.ComputeAffectedTile ();
		// Replaces the base tiles with every tile within the detection radius of the safe position
		// that has line of sight.
		m_AffectedTile = GridManager.Instance.GetTilesInRadiusLoS(m_SafePosition.position, m_DetectionRadius, true, null);
	}

	protected override void OnUpdateActive()
	{
		base.OnUpdateActive();
		Scan();
	}

	private void Scan()
	{
		m_ScanProximityTime += Time.deltaTime;										// Increment scan time.

		// Scans every 0.2 s rather than each frame; resetting to 0 drops any time past the
		// interval.
		if (m_ScanProximityTime >= m_ScanProximityTimer)							// Do a scan.
		{
			m_ScanProximityTime = 0;

			List<GridTile> lGridTileList = GetAffectedTile();
			for (int lTileIndex = 0; lTileIndex < lGridTileList.Count; lTileIndex++)
			{
                for (int lMobIndex = 0; lMobIndex < lGridTileList[lTileIndex].mCharacterList.Count; lMobIndex++)
                {
                    // Every character standing on an affected tile is finished.
                    lGridTileList[lTileIndex].mCharacterList[lMobIndex].Finish();
                }
			}
		}
	}
}
