/*
 * Serializable records of an upgrade's unlock requirement type, curve id, unlock level and juice
 * price, collected in a ScriptableObject list for configuration.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UpgradeRequirementInfo
{
    public bool Unlocked { get; set; }
	public UnlockRequirementType m_RequirementType;
	public ECurveId m_CurveId;
	public int m_UnlockLevel;
	public MobUnit m_UnlockPrice;
}
	
public class UpgradeRequirementConfig : ScriptableObject
{
    // CONFIGURE
	public List<UpgradeRequirementInfo> m_UpgradeRequirementInfos;
}
