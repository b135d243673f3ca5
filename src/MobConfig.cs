/*
 * Treats MobStatus as a bit-flag set and maps each single status to the status-effect component on
 * a mob that is attached or detached when that status is added or removed. MobConfig is a
 * ScriptableObject holding serializable per-race definitions (prefab, animations, UV colour
 * indices), looked up by the numeric value of MobRace, so its list order must follow the enum.
 */
using UnityEngine;
using FrimaEngine;
using System.Collections.Generic;

public class EMobStatus
{
    /// <summary>
    /// True only when every bit of aFlag is set in the status, so a combined flag needs all its
    /// parts; MobStatus.ALL matches any mob, and a zero flag also matches because masking with zero
    /// gives zero.
    /// </summary>
    public static bool HasFlag(ref MobStatus aMobStatus, MobStatus aFlag) { if (aFlag == MobStatus.ALL) { return true; } return (aMobStatus & aFlag) == aFlag; }
    public static void AddFlag(ref MobStatus aMobStatus, MobStatus aFlag) { aMobStatus |= aFlag; }
    /// <summary>
    /// Clears the bits by masking with their complement, so removing Fear from Hit|Fear leaves Hit,
    /// and removing an absent flag changes nothing.
    /// </summary>
    public static void RemoveFlag(ref MobStatus aMobStatus, MobStatus aFlag) { aMobStatus = (aMobStatus & ~aFlag); }
    /// <summary>
    /// ORs every entry into one value; a null or empty list gives 0, and duplicates are harmless
    /// because OR-ing a flag twice changes nothing.
    /// </summary>
    public static MobStatus CrunchList(List<MobStatus> aList)
    {
        MobStatus tmpMobStatus = 0;

        if (aList != null)
        {
            for (int index = 0; index < aList.Count; ++index)
            {
                AddFlag(ref tmpMobStatus, aList[index]);
            }
        }
        return tmpMobStatus;
    }
    public static BaseStatusEffect AddStatusOnMob(Mob aMob, MobStatus aStatus)
    {
        // Nothing is attached when the mob already carries the status or is immune to it; null is
        // returned then, and also when no effect exists for that status.
        if (!HasFlag(ref aMob.m_MobStatus, aStatus) && !HasFlag(ref aMob.m_MobImmunities, aStatus))
        {
            BaseStatusEffect baseStatusEffect = GetStatusEffectByMobStatus(aMob, aStatus);
            if (baseStatusEffect != null)
            {
                baseStatusEffect.OnBehaviorAttached();
                return baseStatusEffect;
            }
        }
        return null;
    }
    public static bool RemoveStatusOnMob(Mob aMob, MobStatus aStatus)
    {
        // Returns true only when the mob had the status and an effect component was found to
        // detach.
        if (HasFlag(ref aMob.m_MobStatus, aStatus))
        {
            BaseStatusEffect baseStatusEffect = GetStatusEffectByMobStatus(aMob, aStatus);
            if (baseStatusEffect != null)
            {
                baseStatusEffect.OnBehaviorDetached();
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Only single listed statuses resolve; combined flags or any other value fall to the default
    /// and give null, and Charmed or Poisoned give null when the mob lacks that component.
    /// </summary>
    private static BaseStatusEffect GetStatusEffectByMobStatus(Mob aMob, MobStatus aStatus)
    {
        switch (aStatus)
        {
            case MobStatus.Hit: return aMob.m_HitStatusEffect;
            case MobStatus.Fear: return aMob.m_FearStatusEffect;
            case MobStatus.Burning: return aMob.m_BurningStatusEffect;
            case MobStatus.Dead: return aMob.m_DeadStatusEffect;
            case MobStatus.Normal: return aMob.m_NormalStatusEffect;
            case MobStatus.SeekGoal: return aMob.m_SeekGoalStatusEffect;
            case MobStatus.Electric: return aMob.m_ElectricStatusEffect;
            case MobStatus.Freeze: return aMob.m_FreezeStatusEffect;
            case MobStatus.Charmed: return aMob.GetComponent<CharmedStatusEffect>();
            case MobStatus.Poisoned: return aMob.GetComponent<PoisonedStatusEffect>();
            default:
                break;
        }

        return null;
    }
}

[System.Serializable]
public class MobDefinition
{
    public string m_Id;
    public string m_IconName = string.Empty;
    public MobRace m_Race;

    public RData m_Prefab = null;
    public List<MobAnimDefinition> m_AnimDef = null;

    public UnityEngine.Vector2[] m_UVColorIndexList;
    public UnityEngine.Vector2 m_UVColorIndexFire;
    public UnityEngine.Vector2 m_UVColorIndexIce;
    public UnityEngine.Vector2 m_UVColorIndexPoison;
    public UnityEngine.Vector2 m_UVColorIndexElectric1;
    public UnityEngine.Vector2 m_UVColorIndexElectric2;

    /// <summary>
    /// Returns the array itself, so changes made by a caller alter the stored definition.
    /// </summary>
    public UnityEngine.Vector2[] GetUVIndexColorList()
    {
        return m_UVColorIndexList;
    }
}

[System.Serializable]
public class MobAnimDefinition
{
	public string m_Name = null;
	public MobAnimation m_MobAnimation;
    public RData m_Data = null;
}

public class MobConfig : ScriptableObject
{
	public List<MobDefinition> m_Mobs = null;
	public List<MobAnimDefinition> m_DefaultAnimDef = null;

    public MobDefinition GetMobDefByMob(MobRace aMobRace)
    {
        // Indexes by the enum's integer value, so m_Mobs must hold one entry per race, in enum
        // order.
        return m_Mobs[(int)aMobRace];
    }
}
