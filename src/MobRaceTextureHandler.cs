/*
 * Precomputes, in Init, every UV set a race's mob can show, one per colour variant and emotion, by
 * shifting the mesh's base UVs into an atlas cell; SetTexture then only picks and assigns one.
 * SetTexture does nothing until Init has run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The texture coordinates of one race's mob mesh for each colour variant and emotion. The atlas holds
/// one cell per colour (rows, from MobDefinition.m_UVColorIndexList) and emotion (columns); burning,
/// frozen and poisoned mobs take their own colour cell.
/// </summary>
public class MobRaceTextureHandler
{
	/// <summary>
	/// One cell spans an eighth of the texture, so cell (2,3) shifts every UV by (0.25, 0.375).
	/// </summary>
	public const float ATLAS_CELL_SIZE = 1.0f / 8.0f;

	private List<Vector2[][]> m_UVsByVariant;

	public void Init(MobDefinition aDefinition, Vector2[] aBaseUVs)
	{
		int emotionCount = System.Enum.GetValues(typeof(EMobEmotion)).Length;
		Vector2[] colorIndexes = aDefinition.GetUVIndexColorList();
		if (colorIndexes == null || colorIndexes.Length == 0)
		{
			// A definition without colours still gets one variant, on row 0.
			colorIndexes = new Vector2[] { Vector2.zero };
		}

		m_UVsByVariant = new List<Vector2[][]>(colorIndexes.Length);
		for (int variant = 0; variant < colorIndexes.Length; variant++)
		{
			Vector2[][] uvsByEmotion = new Vector2[emotionCount][];
			// Each index from 0 to the emotion count minus one is cast to EMobEmotion, so the
			// enum's values are taken as those indexes.
			for (int emotion = 0; emotion < emotionCount; emotion++)
			{
				Vector2 cell = GetCell(aDefinition, colorIndexes[variant], (EMobEmotion)emotion);
				uvsByEmotion[emotion] = Offset(aBaseUVs, cell);
			}
			m_UVsByVariant.Add(uvsByEmotion);
		}
	}

	public void SetTexture(Mob aMob, int aColorVariant, int aEmotion)
	{
		if (m_UVsByVariant == null || aMob.m_MeshFilter == null)
		{
			return;
		}

		// A variant or emotion out of range is clamped to the nearest stored one rather than
		// throwing. Unity requires the assigned array to match the mesh's vertex count.
		Vector2[][] uvsByEmotion = m_UVsByVariant[Mathf.Clamp(aColorVariant, 0, m_UVsByVariant.Count - 1)];
		aMob.m_MeshFilter.mesh.uv = uvsByEmotion[Mathf.Clamp(aEmotion, 0, uvsByEmotion.Length - 1)];
	}

	private static Vector2 GetCell(MobDefinition aDefinition, Vector2 aColorIndex, EMobEmotion aEmotion)
	{
		switch (aEmotion)
		{
		case EMobEmotion.FIRE:
			return aDefinition.m_UVColorIndexFire;
		case EMobEmotion.ICE:
			return aDefinition.m_UVColorIndexIce;
		case EMobEmotion.POISON:
			return aDefinition.m_UVColorIndexPoison;
		default:
			// Ordinary emotions take the emotion's column on the colour's row; the colour's x is
			// not used.
			return new Vector2((int)aEmotion, aColorIndex.y);
		}
	}

	private static Vector2[] Offset(Vector2[] aUVs, Vector2 aCell)
	{
		Vector2[] uvs = new Vector2[aUVs.Length];
		for (int i = 0; i < aUVs.Length; i++)
		{
			uvs[i] = new Vector2(aUVs[i].x + aCell.x * ATLAS_CELL_SIZE, aUVs[i].y + aCell.y * ATLAS_CELL_SIZE);
		}
		return uvs;
	}
}
