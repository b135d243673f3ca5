/*
 * Pulls mobs toward this object's position. The affected tiles are those within m_EffectRange with
 * line of sight, and on each active update every character on them gets a horizontal pull added to
 * its movement modifier.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;
using DG.Tweening;

public class StaticMagnet : InterractiveObjectBehavior {

	public float m_EffectRange;
	public float m_EffectStrenght;
	public bool m_IsConstant;

	private Vector3 m_ModifierTemp = Vector3.zero;
	private Vector3 m_OrientationTemp = Vector3.zero;

	protected override void ComputeAffectedTile() {
		base.ComputeAffectedTile();
		m_AffectedTile = MonoSingleton<GridManager>.Instance.GetTilesInRadiusLoS(m_Position,m_EffectRange,false);
	}

	public override void OnUpdateActive() {
		base.OnUpdateActive();
		List<GridTile> tiles = GetAffectedTile();
		for(int i=0;i<tiles.Count;i++) {
			// Tiles with no mobs are skipped before their character list is read.
			if(tiles[i].mMobCount > 0) {
				for(int j=0;j<tiles[i].mCharacterList.Count;j++) {
					ApplyMovementModifier(tiles[i].mCharacterList[j]);
				}
			}
		}
	}

	private void ApplyMovementModifier(Mob aMob) {
		float distRelatif = Vector3.Distance(aMob.m_Position,m_Position);
		float max = m_EffectRange;
		if(distRelatif <= max) {
			// Orientation points from the magnet to the mob, so negating it pulls inward; a mob
			// exactly at the center normalizes to zero and gets no pull.
			m_OrientationTemp = aMob.m_Position;
			m_OrientationTemp -= m_Position;
			m_OrientationTemp.Normalize();
			if(m_IsConstant) {
				m_ModifierTemp.x = -m_OrientationTemp.x * m_EffectStrenght;
				m_ModifierTemp.y = 0;
				m_ModifierTemp.z = -m_OrientationTemp.z * m_EffectStrenght;
			}
			else {
				// The pull fades with distance: full strength at the center, none at the edge.
				// Example: range 10, strength 2 and a mob 5 away give 2 * 0.5 = 1.
				m_ModifierTemp.x = -m_OrientationTemp.x * (1 - (distRelatif/max)) * m_EffectStrenght;
				m_ModifierTemp.y = 0;
				m_ModifierTemp.z = -m_OrientationTemp.z * (1 - (distRelatif/max)) * m_EffectStrenght;
			}
			aMob.m_MovementModifier += m_ModifierTemp;
		}
	}
}
