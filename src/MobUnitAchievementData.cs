/*
 * Achievement whose progress is a MobUnit amount rather than an int. Increment adds the amount.
 * When the current tier's goal is reached, it advances one tier, raises OnTierReached and reports
 * that tier to the social service if the tier is unsaved, has an id and the native session is
 * authenticated; a failed report falls back to the native API. Saving writes the quantity as value
 * then unit, then each tier's id and saved flag, and loading reads them back in that order.
 */
using UnityEngine;
using System.IO;

public abstract class MobUnitAchievementData : BaseAchievementData
{
	public MobUnitAchievementDataTier[] m_TierGoals;
	public MobUnit CurrentQuantity { get; private set; }

	protected MobUnitAchievementData() : base(){}

	public override void SaveGameData(BinaryWriter aBinWriter)
	{
		base.SaveGameData(aBinWriter);
		aBinWriter.Write(CurrentQuantity.Value);
		aBinWriter.Write(CurrentQuantity.Unit);

		for (int i = 0; i < m_TierGoals.Length; i++)
		{
			aBinWriter.Write(m_TierGoals[i].m_GooglePlayId);
			aBinWriter.Write(m_TierGoals[i].m_SocialSaved);
		}
	}
	
	public override void LoadGameData(System.IO.BinaryReader aBinReader)
	{
		base.LoadGameData(aBinReader);

		double l_Value = aBinReader.ReadDouble();
		int l_Unit = aBinReader.ReadInt32();
		CurrentQuantity = new MobUnit(l_Value, l_Unit);

		for (int i = 0; i < m_TierGoals.Length; i++)
		{
			m_TierGoals[i].m_GooglePlayId = aBinReader.ReadString();
			m_TierGoals[i].m_SocialSaved = aBinReader.ReadBoolean();
		}
	}

	public override void OnResetGame()
	{
		base.OnResetGame();
		CurrentQuantity = new MobUnit(0, 0);
	}

	public void Increment(MobUnit aToAdd)
	{
		CurrentQuantity += aToAdd;
		// Once every tier is reached, amounts still accumulate but nothing else happens.
		if (m_CurrentTier >= m_TierGoals.Length)
		{
			return;
		}
		
		if (CurrentQuantity >= m_TierGoals[m_CurrentTier].m_Goal)
		{
			m_CurrentTier++;

			OnTierReached.Invoke(this);

			if (m_TierGoals.Length >= m_CurrentTier)
			{
				string l_ID = m_TierGoals[m_CurrentTier - 1].GetID();
				if (!m_TierGoals[m_CurrentTier - 1].m_SocialSaved && !string.IsNullOrEmpty(l_ID) && MonoSingleton<NativeApiManager>.Instance.IsAuthenticated)
				{
					// The index is copied so that the asynchronous callback updates the tier that
					// was just reached.
					int l_Cache = m_CurrentTier - 1;
					Social.ReportProgress(l_ID, 100.0f, delegate(bool a_Worked)
					{
						if (!a_Worked)
						{
							MonoSingleton<NativeApiManager>.Instance.ReportAchievementProgress(l_ID, 100.0f);
							m_TierGoals[l_Cache].m_SocialSaved = false;
						}
						else
						{
							m_TierGoals[l_Cache].m_SocialSaved = true;
						}
					});
				}
			}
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

		int l_Index = (m_CurrentTier >= m_TierGoals.Length) ? (m_TierGoals.Length - 1) : m_CurrentTier;
		return CurrentQuantity.ToString() + "/" + m_TierGoals[l_Index].m_Goal.ToString();
	}
}
