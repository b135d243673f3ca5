/*
 * Value-type tier of a MobUnit achievement: goal amount, reward, platform ids and the social-saved
 * flag.
 */
using UnityEngine;
using System;

[System.Serializable]
public struct MobUnitAchievementDataTier // concept : is this requirement good enough
{
	public MobUnit m_Goal;
	public int m_Reward;

	public string m_GooglePlayId;
	public bool m_SocialSaved;
	public string m_GameCenterId;

	public string GetID()
	{
		return m_GooglePlayId;
	}
}
