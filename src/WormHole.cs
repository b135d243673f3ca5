/*
 * While held down, pulls mobs on the tiles from GetTilesInRadiusLoS within m_EffectRange toward
 * the hole. Mobs within m_TeleportRange are teleported to m_Destination's position at ground
 * height.
 */
using UnityEngine;

public class WormHole : InterractiveObject
{
    public WormHole m_Destination;

    public float m_EffectRange      = 16f;
    public float m_EffectStrength   = 30f;

    public float m_TeleportRange    = 4f;

    private Vector3 mModifierTemp    = Vector3.zero;
    private Vector3 mOrientationTemp = Vector3.zero;

    protected override void ComputeAffectedTile()
    {
        base.ComputeAffectedTile();

        m_AffectedTile = GridManager.Instance.GetTilesInRadiusLoS(transform.position, m_EffectRange );
    }

    protected void OnDestroy()
    {
        m_Destination = null;
        base.OnDestroy();
    }

    protected override void OnUpdateActive()
    {
        base.OnUpdateActive();

        if (m_IsHeldDown)
        {
            int areaCount = m_AffectedTile.Count;
            for (int i = 0; i < areaCount; i = i + 1)
            {
                if (m_AffectedTile[i].mMobCount > 0)
                {
                    for (int j = 0; j < m_AffectedTile[i].mMobCount; ++j)
                    {
                        ApplyMovementModifier( m_AffectedTile[i].mCharacterList[j] );
                    }
                }
            }
        }
    }

    private void ApplyMovementModifier( Mob aMob )
    {
        float distance = Vector3.Distance(aMob.transform.position, transform.position);
        float explosionRadius = m_EffectRange;

        if(distance <= explosionRadius)
        {
            mOrientationTemp = aMob.transform.position;
            mOrientationTemp -= transform.position;
            mOrientationTemp.Normalize();

            // The pull points from the mob toward the hole and falls linearly with distance: range
            // 16, strength 30 and distance 4 give (1 - 0.25) * 30 = 22.5, and zero at the edge.
            mModifierTemp.x = -mOrientationTemp.x * (1f - distance / explosionRadius) * m_EffectStrength;
            mModifierTemp.y = 0;
            mModifierTemp.z = -mOrientationTemp.z * (1f - distance / explosionRadius) * m_EffectStrength;
            // The pull is added to the mob's modifier, not set, on every active update while held.
            aMob.m_MovementModifier += mModifierTemp;
        }


        // Teleport is checked after the pull in the same call, and only while held, because this
        // method is only called from the held branch.
        if (distance <= m_TeleportRange )
        {
            Vector3 destPos = m_Destination.transform.position;
            destPos.y = 0f;
            aMob.OnTeleport(destPos);
        }
    }
}
