/*
 * Integer-count achievement with an ordered tier array. Increment adds to the count, advances at
 * most one tier when the current goal is met, raises OnTierReached and marks the tiers unsaved.
 * ValidateTiersAreSaved then reports each reached, unsaved tier that has an id to the social
 * service, and falls back to the native API when a report fails. Reset subscribes that validation
 * to the internet-online event.
 */
using UnityEngine;

public abstract class IntAchievementData : BaseAchievementData
{
	public IntAchievementDataTier[] m_TierGoals;
	public int CurrentQuantity { get; protected set; }
	/// <summary>
	/// False while a reached tier still awaits confirmation from the social service.
	/// </summary>
	private bool m_AllSaved = true;

	protected IntAchievementData() : base(){}

	/// <summary>
	/// The write order is base fields, then count, then an id and a saved flag per tier, then this
	/// flag; LoadGameData reads in the same order and expects the same tier count.
	/// </summary>
	public override void SaveGameData(System.IO.BinaryWriter aBinWriter)
	{
		base.SaveGameData(aBinWriter);
		aBinWriter.Write(CurrentQuantity);
		for (int i = 0; i < m_TierGoals.Length; i++)
		{
			aBinWriter.Write(m_TierGoals[i].m_GooglePlayId);
			aBinWriter.Write(m_TierGoals[i].m_SocialSaved);
		}
		aBinWriter.Write(m_AllSaved);
	}
	
	public override void LoadGameData(System.IO.BinaryReader aBinReader)
	{
		base.LoadGameData(aBinReader);
		CurrentQuantity = aBinReader.ReadInt32();

		for (int i = 0; i < m_TierGoals.Length; i++)
		{
			m_TierGoals[i].m_GooglePlayId = aBinReader.ReadString();
			m_TierGoals[i].m_SocialSaved = aBinReader.ReadBoolean();
		}
		
		m_AllSaved = aBinReader.ReadBoolean();
		ValidateTiersAreSaved();
	}

	public override void OnResetGame()
	{
		base.OnResetGame();
		CurrentQuantity = 0;

		m_AllSaved = true;
		foreach(IntAchievementDataTier l_AchievementTier in m_TierGoals)
		{
			string l_ID = l_AchievementTier.GetID();
			if (!string.IsNullOrEmpty(l_ID))
			{
				l_AchievementTier.m_SocialSaved = false;
			}
		}

		MonoSingleton<ServerManager>.Instance.OnInternetOnline += ValidateTiersAreSaved;
	}

	protected virtual void ValidateTiersAreSaved()
	{
		// The flag is set true before the reports so that any failed callback can set it false
		// again for a later retry.
		if (!m_AllSaved && MonoSingleton<ServerManager>.Instance.InternetAvailable && m_CurrentTier > 0 && MonoSingleton<NativeApiManager>.Instance.IsAuthenticated)
		{
			m_AllSaved = true;
			
			for (int i = 0; i < m_CurrentTier; i++)
			{
				if (m_TierGoals.Length >= i && !m_TierGoals[i].m_SocialSaved)
				{
					string v_ID = m_TierGoals[i].GetID();
					if (!m_TierGoals[i].m_SocialSaved && !string.IsNullOrEmpty(v_ID))
					{
						int l_Cache = i;
						Social.ReportProgress(v_ID, 100.0f, delegate(bool a_Worked)
						{
							if (a_Worked)
							{
								m_TierGoals[l_Cache].m_SocialSaved = true;
							}
							else
							{
								MonoSingleton<NativeApiManager>.Instance.ReportAchievementProgress(v_ID, 100.0f);
								m_TierGoals[l_Cache].m_SocialSaved = false;
								m_AllSaved = false;
							}
						});
					}
				}
			}
		}
	}
	
	public virtual void Increment(int aToAdd)
	{
		CurrentQuantity += aToAdd;
		// With goals 10 and 20, a count of 0 and Increment(25), only tier 1 is reached; the next
		// call moves to tier 2.
		if (m_CurrentTier < m_TierGoals.Length && CurrentQuantity >= m_TierGoals[m_CurrentTier].m_Goal)
		{
			m_CurrentTier++;
			m_AllSaved = false;
			OnTierReached.Invoke(this);
		}
		
		if (!m_AllSaved)
		{
			ValidateTiersAreSaved();
		}
	}
	
	public override int GetRewardToCollect()
	{
		if(m_LastTierCollected >= m_TierGoals.Length)
		{
			return 0;
		}
		
		return m_TierGoals[m_LastTierCollected].m_Reward;
	}
	
	public override string GetProgressionString()
	{
		if (m_TierGoals.Length == 0)
		{
			return "0/0";
		}
		
		// Past the last tier the last goal is shown: a count of 30 with goals 10 and 20 gives
		// 30/20.
		int l_Index = (m_CurrentTier >= m_TierGoals.Length) ? (m_TierGoals.Length - 1) : m_CurrentTier;
		return CurrentQuantity.ToString() + "/" + m_TierGoals[l_Index].m_Goal.ToString();
	}
}
