using System;
using UnityEngine;

/// <summary>
/// An upgrade that the player unlocks and levels up (the finger, a monster, a power-up, a buff): its curve,
/// how it unlocks, its section of the upgrade screen and its texts.
/// </summary>
public class UpgradableConfig : ScriptableObject
{
	public ECurveId m_CurveId;

	public UnlockRequirementType m_RequirementType;
	public int m_UnlockLevel;
	public MobUnit m_UnlockPrice;
	public int m_MonsterUnlockHCPerFaceMissing;

	public UpgradeScreen.UpgradeSection m_UpgradeSection;

	public LocSection m_LocSection;
	public string m_NameId;
	public string m_DescriptionId;
	public string m_UIIconName;

	/// <summary>
	/// This is a runtime override that is never serialized into the asset; while it is null,
	/// UnlockLevel gives m_UnlockLevel.
	/// </summary>
	[NonSerialized]
	private int? m_CurrentUnlockLevel;

	/// <summary>The level that unlocks it: the configured one until the game sets another.</summary>
	public int UnlockLevel
	{
		get { return m_CurrentUnlockLevel ?? m_UnlockLevel; }
		set { m_CurrentUnlockLevel = value; }
	}

	/// <summary>
	/// Unity does not serialize these auto-properties; UpgradeManager saves and restores them.
	/// </summary>
	public bool Unlocked { get; set; }

	public bool UserSawUpgrade { get; set; }
}
