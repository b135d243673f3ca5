/*
 * A spawn hole that scales in, registers with the spawn manager while active, and gives out random
 * positions on tiles within a radius and line of sight. Spawning and ejecting each run a
 * one-second scale tween, then wait for their teleport effect to be destroyed before changing the
 * base state. The two tweens share m_TeleportTweenTime, which each state resets on entry.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

public class SpawnPoint : InterractiveObject
{
    public float m_RadiusSpawn = 5;

    /// <summary>
    /// Both tweens last one second; being private, these are not set per instance.
    /// </summary>
    private float m_TeleportInTweenTimer = 1f;
    private float m_TeleportOutTweenTimer = 1f;
    private float m_TeleportTweenTime;


    protected override void OnEnterSpawning()
    {
        // Reset our timers
        m_StateTime = 0;
		m_TeleportTweenTime = 0f;

        // Activate our filter
        Renderer rend = GetComponentInChildren<Renderer>();
        // The tint comes from the current world face's spawn point colour.
        rend.material.SetColor("_TintColor", MonoSingleton<WorldManager>.Instance.GetCurrentWorldFace().m_SpawnPointColor);

        // Fix Y
        Vector3 worldPosition = transform.position;
        worldPosition.y = 0f;
        transform.position = worldPosition;
        // Starts almost invisible; the spawning tween grows it to full size.
        transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        // Spawn the FX
        m_TeleportInFXData = MonoSingleton<FXManager>.Instance.SpawnFX(m_TeleportInFX, worldPosition);

        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Map_MobsHole_Appear.ToString());
    }

    protected override void OnUpdateSpawning()
    {
        m_StateTime += Time.deltaTime;

        // LERP the appearance
        if (m_TeleportTweenTime < m_TeleportInTweenTimer)
        {
            // Update our tween timer
            m_TeleportTweenTime += Time.deltaTime;
            // The clamp keeps the ratio at or below 1: 0.98 + 0.05 becomes 1.0.
            m_TeleportTweenTime = m_TeleportTweenTime > m_TeleportInTweenTimer ? m_TeleportInTweenTimer : m_TeleportTweenTime;
            // Compute our ratio
            float ratio = Mathf.Lerp(0f, 1f, m_TeleportTweenTime / m_TeleportInTweenTimer);
            // Set the scale
            transform.localScale = new Vector3(ratio, ratio, ratio);
        }
        else if (m_TeleportInFXData.destroyed && m_TeleportTweenTime >= m_TeleportInTweenTimer)
        {
            // Go to active when our teleport FX is done
            m_BaseSM.SetState(ObjectState.ACTIVE);
        }
    }


    protected override void OnEnterActive()
    {
        base.OnEnterActive();

        // The spawn manager holds this point only while it is active; OnExitActive removes it.
        MonoSingleton<SpawnManager>.Instance.Register(this);
    }

    protected override void OnExitActive()
    {
        base.OnExitActive();
        // Unregister our spawn
        MonoSingleton<SpawnManager>.Instance.Unregister(this);
    }

    protected override void OnEnterEjecting()
    {
        MonoSingleton<AudioManager>.Instance.PlaySound(ESFXs.SFX_Map_MobsHole_Disappear.ToString());

        // Reset our timers
        m_StateTime = 0;
        m_TeleportTweenTime = 0f;
        // Spawn the teleport out FX
        m_TeleportOutFXData = MonoSingleton<FXManager>.Instance.SpawnFX(m_TeleportOutFX, transform.position);
    }

    protected override void OnUpdateEjecting()
    {
        m_StateTime += Time.deltaTime;

        // LERP the appearance
        if (m_TeleportTweenTime < m_TeleportOutTweenTimer)
        {
            // Update our tween timer
            m_TeleportTweenTime += Time.deltaTime;
            // The ratio runs from 1 down to 0, shrinking the hole away.
            m_TeleportTweenTime = m_TeleportTweenTime > m_TeleportOutTweenTimer ? m_TeleportOutTweenTimer : m_TeleportTweenTime;
            // Compute our ratio
            float ratio = Mathf.Lerp(1f, 0f, m_TeleportTweenTime / m_TeleportOutTweenTimer);
            // Set the scale
            transform.localScale = new Vector3(ratio, ratio, ratio);
        }
        else if (m_TeleportOutFXData.destroyed && m_TeleportTweenTime >= m_TeleportOutTweenTimer)
        {
            // Go to unused after the TP
            m_BaseSM.SetState(ObjectState.UNUSED);
        }
    }

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();
        // Tiles within m_RadiusSpawn of the safe position that are in line of sight, with no tiles
        // excluded.
        m_AffectedTile = MonoSingleton<GridManager>.Instance.GetTilesInRadiusLoS(m_SafePosition.position, m_RadiusSpawn, true, null);
    }

    public bool CanSpawn()
    {
        return IsActive();
    }

    public Vector3 GetRandomSpawnPosition()
    {
        if (!CanSpawn())
            return Vector3.zero;

        List<GridTile> tiles = GetAffectedTile();
        // The int overload excludes its upper bound, so the index is always valid but at least one
        // tile is required.
        int index = Random.Range(0, tiles.Count);

        Vector3 result = tiles[index].WorldPos;
        // The spawn position keeps the spawn point's own height.
        result.y = transform.position.y;
        return result;
    }
}
