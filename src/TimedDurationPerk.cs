/*
 * Base for perks that last a fixed time. Activate computes the start, end and remaining time,
 * calls the subclass StartPerk, publishes through the base and saves. UpdatePerks counts down only
 * while the game is unpaused and then calls DurationCompleted, which clears the flag, calls
 * StopPerk and saves. The start time, end time and active flag are persisted, and the remaining
 * time is rebuilt from the wall clock on load.
 */
using System;
using System.IO;

using FrimaEngine;

public abstract class TimedDurationPerk : BasePerk
{
	#region Fields
	protected bool m_IsActive;
	protected DateTime m_StartTime;
	protected DateTime m_EndTime;

	/// <summary>
	/// Counts down in game time, so pauses extend it, while m_EndTime is wall-clock UTC.
	/// </summary>
	protected TimeSpan m_RemainingTime;
	#endregion

	#region Properties
	public DateTime StartTime
	{
		get
		{
			return m_StartTime;
		}
	}

	public DateTime EndTime
	{
		get
		{
			return m_EndTime;
		}
	}
	#endregion
	#region Methods
	#region Public

	#region Core
	public override void Init(com.garrarel.mobs.module.shop.template.ShopArticleTemplate a_ShopTemplate, Action<ECurveId> a_PublishActivationDel )
	{
		m_IsActive = false;

		base.Init(a_ShopTemplate, a_PublishActivationDel);
	}

	public override void Dispose()
	{
		m_IsActive = false;
	}
	#endregion

	#region Save
	/// <summary>
	/// Writes the active flag, start ticks and end ticks in that order. LoadGameData reads them in
	/// the same order, and the remaining time is not stored.
	/// </summary>
	public override void SaveGameData(BinaryWriter a_BinWriter)
	{
		base.SaveGameData(a_BinWriter);

		a_BinWriter.Write(m_IsActive);
		a_BinWriter.Write(m_StartTime.ToBinary());
		a_BinWriter.Write(m_EndTime.ToBinary());
	}
	public override int CloudSave(int iNo)
	{
		return iNo;
	}
	#endregion
	public override int CloudLoad(int iNo)
	{
		return iNo;
	}
	#region CleanData
	public override void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
	{
		m_IsActive = false;
		m_StartTime = DateTime.MinValue;
		m_EndTime = DateTime.MinValue;
	}
	#endregion
	#region Load
	/// <summary>
	/// An active perk whose end time has already passed is dropped. Otherwise the remaining time is
	/// rebuilt from the clock and StartPerk reapplies the effect.
	/// </summary>
	public override void LoadGameData(BinaryReader a_BinReader, int a_Version)
	{
		base.LoadGameData(a_BinReader, a_Version);

		m_IsActive = a_BinReader.ReadBoolean();
		m_StartTime = DateTime.FromBinary(a_BinReader.ReadInt64());
		m_EndTime = DateTime.FromBinary(a_BinReader.ReadInt64());

		if (m_IsActive && DateTime.UtcNow > m_EndTime)
		{
			// Perk over, not available!
			m_IsActive = false;
		}

		if( m_IsActive )
		{
			m_RemainingTime = m_EndTime - DateTime.UtcNow;
			StartPerk();
		}
	}
	#endregion
	#region API
	public override void Activate()
	{
		if (m_IsActive)
		{
			return;
		}

		float duration = FormulaManager.Instance.GetFloatValue(m_CurveId, ECurveProperty.DURATION, LevelManager.Instance.FaceLevel);

		m_StartTime = DateTime.UtcNow;
		// Duration is truncated to whole seconds: 12.7 gives 12 s.
		m_EndTime = m_StartTime + new TimeSpan(0, 0, 0, (int)(duration));
		m_RemainingTime = new TimeSpan(0, 0, 0, (int)(duration));
		m_IsActive = true;

		StartPerk();

		base.Activate();

		// Saving here persists the new start and end times immediately.
		SaveManager.Instance.Save(ApplicationConfig.ManagerId.PerkManager.ToString());
	}
	#endregion
	#region Status
	public override bool CanActivate()
	{
		return !m_IsActive;
	}

	public override bool IsActive()
	{
		return m_IsActive;
	}
	#endregion
	#endregion
	#region Protected
	protected abstract void StartPerk();
	protected abstract void StopPerk();

	virtual protected void DurationCompleted()
	{
		m_IsActive = false;

		StopPerk();

		SaveManager.Instance.Save(ApplicationConfig.ManagerId.PerkManager.ToString());
	}	

	public override void UpdatePerks(float aDeltaTime)
	{
		base.UpdatePerks(aDeltaTime);

		if (m_IsActive)
		{
            if( !GameManager.Instance.IsGamePaused )
            {
			    m_RemainingTime -= TimeSpan.FromSeconds(aDeltaTime);

			    if (m_RemainingTime <= TimeSpan.Zero)
			    {
				    DurationCompleted();
			    }
            }
		}
	}
	#endregion
	#endregion
}
