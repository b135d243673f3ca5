using UnityEngine;
using FrimaEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Achievement manager. This manager handles cloud saves of the achievement in addition to
/// creating all the achievement processes that this game has.
/// </summary>
[FrimaManager]
public class AchievementManagerMobs : MonoSingleton<AchievementManagerMobs>, ISavable
{
	#region Constants
	
	/// <summary>
	/// The path to the achievement configs.
	/// </summary>
	private const string ACHIEVEMENTS_CONFIG_PATH = "Configs/Achievements";

	#endregion

	#region Variables

	/// <summary>
	/// The achievement info list of all the achievements defined in this manager. They are set up in
	/// the Init method.
	/// </summary>
	private List<BaseAchievementData> m_AchievementInfoList;
	/// <summary>
	/// The dictionary containing all achievements defined in this manager. They are set
	/// up in the Init method.
	/// </summary>
	private Dictionary<EAchievement, BaseAchievementData> m_AchievementDictionary;
	
	/// <summary>
	/// The time it takes before we autosave the achievement manager.
	/// </summary>
	private float m_PeriodicSaveTimer = 60;
	/// <summary>
	/// The actual time that has elapsed before we autosave the achievement manager.
	/// </summary>
	private float m_PeriodicSaveTime = 0;
	/// <summary>
	/// The current version of the save.
	/// </summary>
	private static readonly int SAVE_VERSION = 0;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the achievement infos.
	/// </summary>
	/// <value>The achievement info list.</value>
	public List<BaseAchievementData> AchievementInfoList
	{
		get{ return m_AchievementInfoList; }
	}

	#endregion
	
	#region Methods
	
	#region MonoBehaviour Methods

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	protected void OnDestroy()
	{
		if (m_AchievementInfoList != null
		    && m_AchievementInfoList.Count > 0)
		{
			// delete all achievements in the achievement info list.
			m_AchievementInfoList.ForEach(ach => ach.Kill ());
		}

		if (SaveManager.IsInstantiated)
		{
			SaveManager.Instance.Unregister(this);
		}
		
		base.OnDestroy();
	}

	#endregion
	
	#region MonoSingleton Methods

	/// <summary>
	/// Init this instance.
	/// </summary>
	protected override void Init()
	{
		// load achievement configs
		m_AchievementInfoList = Resources.LoadAll<BaseAchievementData>(ACHIEVEMENTS_CONFIG_PATH).ToList ();
		for (int i = 0; i < m_AchievementInfoList.Count; i++) 
		{
			m_AchievementInfoList[i].Activate();
		}
		
		// register to the saveManager
		SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.AchievementManager.ToString(), this);
		SaveManager.Instance.Reset(this);
		SaveManager.Instance.Load(this);
	}

	#endregion

	#region ISavable

	/// <summary>
	/// Called when we need to save
	/// </summary>
	/// <param name="a_GuidSave">Guid of the save operation.</param>
	public void OnSaveToCloud(string a_GuidSave)
	{
		
	}
	
	/// <summary>
	/// Called when we need to load from the cloud
	/// </summary>
	public string OnLoadToCloud()
	{
		string t_SaveToSend = string.Empty;
		
		return t_SaveToSend;
	}

	/// <summary>
	/// Called when we need to save
	/// </summary>
	public void OnSaveToFile(System.IO.BinaryWriter aBinWriter)
	{
		int t_Count = m_AchievementDictionary.Count;
		
		aBinWriter.Write(t_Count);
		foreach (KeyValuePair<EAchievement, BaseAchievementData> t_Ach in m_AchievementDictionary)
		{
			aBinWriter.Write((int)t_Ach.Key);
			t_Ach.Value.SaveGameData(aBinWriter);
		}
	}
	
	/// <summary>
	/// Called when we request to load the achievements
	/// </summary>
	public void OnLoadFromFile(System.IO.BinaryReader aBinReader, int aVersion)
	{
		int t_Count = aBinReader.ReadInt32();
		
		for (int i = 0; i < t_Count; ++i)
		{
			EAchievement t_AchievementId = (EAchievement)aBinReader.ReadInt32();
			
			m_AchievementDictionary[t_AchievementId].LoadGameData(aBinReader);
		}
	}
	
	/// <summary>
	/// Called when we request to clear the instance
	/// </summary>
	public void OnResetData()
	{
		m_AchievementDictionary = new Dictionary<EAchievement, BaseAchievementData>(new AchievementEqualityComparer());
		
		foreach (BaseAchievementData t_Achiev in m_AchievementInfoList)
		{
			t_Achiev.OnResetGame();
			m_AchievementDictionary.Add(t_Achiev.m_AchievementType, t_Achiev);
		}
	}
	
	/// <summary>
	/// Gets the save version used by this Savable object.
	/// </summary>
	public int GetSaveVersion()
	{
		return SAVE_VERSION;
	}

	#endregion
	

	/// <summary>
	/// Update this instance for the achievement periodic save system.
	/// </summary>
	private void Update()
	{
		m_PeriodicSaveTime += Time.deltaTime;
		if (m_PeriodicSaveTime > m_PeriodicSaveTimer)
		{
			m_PeriodicSaveTime -= m_PeriodicSaveTimer;
			SaveManager.Instance.Save(this);
		}
	}

	/// <summary>
	/// Cheat entry for the Google Play achievements reset web service.
	/// </summary>
	[Cheat("Achievements", "Reset GooglePlay achievements")]
	public static void ResetAccountAchievementsCheat()
	{
		string t_WebServiceURL = " https://www.googleapis.com/games/v1management/achievements/reset";
		WWW.EscapeURL(t_WebServiceURL);
	}

	/// <summary>
	/// Gets the achievement with the given achievement enum.
	/// </summary>
	/// <returns>The achievement.</returns>
	/// <param name="aAchievement">the enum for the achievement you want to retrieve.</param>
	public BaseAchievementData GetAchievement(EAchievement aAchievement)
	{
		return m_AchievementDictionary[aAchievement];
	}

	public KeyValuePair<int, int> GetAchievement(string aAchievementID)
	{
		foreach (BaseAchievementData achievement in m_AchievementInfoList) 
		{
			if(achievement is IntAchievementData)
			{
				foreach (IntAchievementDataTier ia in ((IntAchievementData)achievement).m_TierGoals)
				{
					if(aAchievementID.Equals(ia.m_GooglePlayId))
					{
						return new KeyValuePair<int, int>(((IntAchievementData)achievement).CurrentQuantity, ia.m_Goal);
					}
				}
			}
			else if(achievement is MobUnitAchievementData)
			{
				foreach (MobUnitAchievementDataTier ma in  ((MobUnitAchievementData) achievement).m_TierGoals)
				{
					if(aAchievementID.Equals(ma.m_GooglePlayId))
					{
						return new KeyValuePair<int, int>((int)((MobUnitAchievementData)achievement).CurrentQuantity.Value, (int)ma.m_Goal.Value);
					}
				}
			}
			else if( aAchievementID.Equals(achievement.m_GameCenterId))
			{
				return new KeyValuePair<int, int>(0, 0);
			}
		}

		return new KeyValuePair<int, int>(0, 0);
	}

	/// <summary>
	/// Increments the value of an int type achievement.
	/// </summary>
	/// <param name="aAchievement">The enum for the achievement you want to increment.</param>
	/// <param name="aToAdd">
	/// The amount you want to increment the achievement by. It can be a negative number if
	/// you want to enumerate the achievement.
	/// </param>
	/// <param name="aSaveNow"> save the game instantly </param>
	public void IncrementIntAchievement(EAchievement aAchievement, int aToAdd, bool aSaveNow = false)
	{
		IntAchievementData t_AchievementToIncrement = GetAchievement(aAchievement) as IntAchievementData;

		if (t_AchievementToIncrement == null)
		{
			return;
		}

		t_AchievementToIncrement.Increment(aToAdd);

		// save when needed
		if (aSaveNow)
		{
			SaveManager.Instance.Save(this);
		}
	}

	/// <summary>
	/// Increments the value of a mob unit type achievement.
	/// </summary>
	/// <param name="aAchievement">The enum for the achievement you want to increment.</param>
	/// <param name="aToAdd">
	/// The mob unit you just killed. 
	/// </param>
	/// <param name="aSaveNow"> save the game instantly </param>
	public void IncrementMobUnitAchievement(EAchievement aAchievement, MobUnit aToAdd, bool aSaveNow = false)
	{
		MobUnitAchievementData t_AchievementToIncrement = GetAchievement(aAchievement) as MobUnitAchievementData;

		if (t_AchievementToIncrement == null)
		{
			return;
		}

		t_AchievementToIncrement.Increment(aToAdd);

		// save when needed
		if (aSaveNow)
		{
			SaveManager.Instance.Save(this);
		}
	}
	
	#endregion
	
	
	private class AchievementEqualityComparer:IEqualityComparer<EAchievement>
	{
		public AchievementEqualityComparer()
		{

		}
		
		public bool Equals (EAchievement aX, EAchievement aY)
		{
			return aX == aY;
		}
		
		public int GetHashCode(EAchievement aObj)
		{
			return aObj.GetHashCode();
		}
	}
	
}
