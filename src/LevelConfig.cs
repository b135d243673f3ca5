/*
 * Asset data for levels: each LevelDefinition holds the scene, boss texture and type, planet
 * visuals and localization keys. LevelConfig groups these into mega-boss, regular and seasonal
 * lists, alongside default scene and boss texture references.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

[System.Serializable]
public class LevelDefinition
{
	public string m_Name; //temp to identify the level
	public RData m_Scene;
	public RData m_BossTexture;
	public EInterractiveObject m_Boss;
	public LocSection m_BossNameLocSection = LocSection.HUD;
	public string m_BossNameLocId;
	public string m_PlanetIconName;
	public GameObject m_PlanetPrefab;
	public GameObject m_Lighting;
	public LocSection m_PlanetLocSection = LocSection.PLANETS;
	public string m_PlanetLocTitleId = "PLANETS_1_TITLE";
}
	
public class LevelConfig : ScriptableObject
{
	public RData m_DefaultScene;
	public RData m_DefaultBossTexture;
	
	public List<LevelDefinition> m_MegaBossLevels;

	public List<LevelDefinition> m_Levels;
	public List<LevelDefinition> m_SeasonalLevels; 

}
