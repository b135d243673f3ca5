using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// A zone of an interractive object that hurts the mobs standing in the tiles under its bounds,
/// found again each frame as the zone moves. It removes the juice of its source's DPS at the
/// object's level (the kill counts for that source); with no source it kills them. Paused, it
/// does nothing.
/// </summary>
public class DynamicDamageZone : InterractiveObjectBehavior
{
	public ECurveId m_Source = ECurveId.NONE;

	private bool m_Paused;

	public bool Paused
	{
		get { return m_Paused; }
		set { m_Paused = value; }
	}

	public override void OnUpdateActive()
	{
		base.OnUpdateActive();
		if (m_Paused)
		{
			return;
		}

		// The zone moves: its tiles are those under its bounds now
		ComputeAffectedTile();
		List<GridTile> tiles = m_AffectedTile;
		if (tiles == null)
		{
			return;
		}

		MobUnit damage = MobUnit.ZERO;
		if (m_Source != ECurveId.NONE)
		{
			// DPS times frame time gives this frame's damage. 40 DPS at 0.02 s removes 0.8 juice
			// from each mob in the zone.
			damage = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(m_Source, ECurveProperty.DPS, m_Object.Level) * Time.deltaTime;
		}

		for (int i = 0; i < tiles.Count; i++)
		{
			// Walked from the end, so a mob that leaves the list as it dies does not make the loop
			// skip another.
			for (int j = tiles[i].mCharacterList.Count - 1; j >= 0; j--)
			{
				Mob mob = tiles[i].mCharacterList[j];
				if (m_Source == ECurveId.NONE)
				{
					mob.Kill(EQuestRestriction.MONSTERS_ONLY, m_Source);
				}
				else
				{
					mob.RemoveJuice(damage, EQuestRestriction.MONSTERS_ONLY, m_Source);
				}
			}
		}
	}

	protected override void ComputeAffectedTile()
	{
		base.ComputeAffectedTile();
		m_AffectedTile = m_GridManager.GetTileByObjectBounds(gameObject);
	}
}
