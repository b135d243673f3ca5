/*
 * Single-step achievement: Activate rebuilds the tiers as one tier with goal 1 that keeps the
 * first tier's reward and saved flag, and OnEnterOptions adds 1 while the count is below 1.
 */
using UnityEngine;

public class AchievementEvent : IntAchievementData
{
	public AchievementEvent()
	{
	}

	public override void Activate()
	{
		if(m_TierGoals.Length == 1 && m_TierGoals[0].m_Goal == 1)
		{
		}
		else
		{
			//we create the list
			IntAchievementDataTier l_Tier = new IntAchievementDataTier();
			l_Tier.m_Goal = 1;

			// With no configured tiers the reward defaults to 5.
			l_Tier.m_Reward =  ((m_TierGoals.Length < 1)?5:m_TierGoals[0].m_Reward);

			l_Tier.m_GooglePlayId = m_GooglePlayId;
			l_Tier.m_SocialSaved = ((m_TierGoals.Length < 1)?false:m_TierGoals[0].m_SocialSaved);

			m_TierGoals = new IntAchievementDataTier[1]{l_Tier};
		}
	}

	public override void Kill()
	{
	}

	public void OnEnterOptions()
	{
		if(CurrentQuantity < 1)
		{
			Increment(1);
		}
	}
}
