/*
 * Serializable tier of an integer achievement: goal, reward, platform ids and whether the social
 * service confirmed it.
 */
using UnityEngine;
using System;

[System.Serializable]
public class IntAchievementDataTier
{
	public int m_Goal = 0;
	public int m_Reward = 0;

	public string m_GooglePlayId = null;
	public string m_GameCenterId = null;

	public bool m_SocialSaved = false;

	public string GetID()
	{
		return m_GooglePlayId;
	}
}
