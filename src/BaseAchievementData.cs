using UnityEngine;
using FrimaEngine;

public abstract class BaseAchievementData : ScriptableObject
{
	///<summary>
	///The parameter is this
	///</summary>
	public FrimaEvent<BaseAchievementData> OnTierReached;

	public EAchievement m_AchievementType;

	public LocSection m_DisplayNameLocSection;
	public string m_DisplayNameLocId;
	public string m_UIIconName;

	public string m_GooglePlayId;
	public string m_GameCenterId;

	public int CurrentTier { get { return m_CurrentTier; } }
	protected int m_CurrentTier;

	//the last tier the user was rewarded for. Tiers up to this index are the ones for which the player
	//opened the achievement panel to receive the reward
	public int m_LastTierCollected;

	public abstract void Activate();
	public abstract void Kill();

	public abstract int GetRewardToCollect();
	public abstract string GetProgressionString();
	protected BaseAchievementData(){}

	/// <summary>
	/// LoadGameData reads these two ints back in this order; an override that writes more must read
	/// it back in the same order.
	/// </summary>
	public virtual void SaveGameData(System.IO.BinaryWriter aBinWriter)
	{
		aBinWriter.Write(m_CurrentTier);
		aBinWriter.Write(m_LastTierCollected);	
	}
	
	public virtual void LoadGameData(System.IO.BinaryReader aBinReader)
	{
		m_CurrentTier = aBinReader.ReadInt32();
		m_LastTierCollected = aBinReader.ReadInt32();
	}

	public virtual void OnResetGame()
	{
		m_CurrentTier = 0;
		m_LastTierCollected = 0;
	}

	public virtual string GetAchievementId()
	{
		return m_GooglePlayId;
	}

	public void Collect()
	{
		int rewardToCollect = GetRewardToCollect();

		HardCurrencyGain l_Gain = MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(rewardToCollect, false);
		MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(l_Gain);

		// Each call pays and advances a single tier, so a player several tiers behind collects
		// once per tier while HasRewardToCollect holds.
		m_LastTierCollected++;
	}

	public bool HasRewardToCollect()
	{
		return (m_LastTierCollected < m_CurrentTier);
	}
}
