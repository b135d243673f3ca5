/*
 * Timed perk that closes the upgrade panel on start. On each unpaused frame while active, it kills
 * a doomable boss during a boss wave and drains mobs at a rate that spreads the current count over
 * the remaining time.
 */
using System;
using System.Collections.Generic;

using FrimaEngine;

public class DoomPerk : TimedDurationPerk
{
	#region Methods

	#region Protected

	protected override void StartPerk()
	{
		if (GameManager.IsInstantiated)
		{
			GameManager.Instance.m_UpgradeScreen.ClosePanel();
		}
	}

	public override void UpdatePerks(float aDeltaTime)
	{
		if (m_IsActive && !GameManager.Instance.IsGamePaused)
		{
			KillBoss();
			KillMobs(aDeltaTime);
		}

		base.UpdatePerks(aDeltaTime);
	}

	/// <summary>
	/// In a boss wave, m_IsActive is cleared whether or not a boss was killed, so the base
	/// countdown stops running for this perk.
	/// </summary>
	void KillBoss()
	{
		if (SpawnManager.Instance.IsInBossWave)
		{
			var bossMonster = InterractiveObjectManager.Instance.GetActiveBossMonster();
			
			if (bossMonster && bossMonster.IsDoomable)
			{
				bossMonster.Kill();
			}

			m_IsActive = false;
		}
	}

	/// <summary>
	/// Kills per frame = mobs / (seconds left / frame time), at least 1. For 60 mobs, 3 s left and
	/// 0.05 s frames: 60/60 = 1. For 10 mobs, 5 s and 0.02 s: 0.04 rounds to 0, which is raised to
	/// 1.
	/// </summary>
	void KillMobs(float aDeltaTime)
	{
		if (m_RemainingTime > TimeSpan.Zero && aDeltaTime > 0 && MobManager.Instance.GetMobCount() > 0)
		{
			List<Mob> allMobs = MobManager.Instance.GetAllMobs();

			int nbMobKilledPerFrameToKillItAll = Convert.ToInt32((allMobs.Count / (m_RemainingTime.TotalSeconds / aDeltaTime)));
			nbMobKilledPerFrameToKillItAll = nbMobKilledPerFrameToKillItAll <= 0 ? 1 : nbMobKilledPerFrameToKillItAll;

			for (int i = 0; i < nbMobKilledPerFrameToKillItAll && i < allMobs.Count; ++i)
			{
				allMobs[i].RemoveJuice(allMobs[i].MaxJuice, EQuestRestriction.ARMAGEDDON, ECurveId.DOOM);
			}
		}
	}

	protected override void StopPerk()
	{
		if (MobManager.Instance.GetMobCount() > 0)
		{
			List<Mob> allMobs = MobManager.Instance.GetAllMobs();
			for (int i = allMobs.Count; i < allMobs.Count; ++i)
				allMobs[i].RemoveJuice(allMobs[i].MaxJuice, EQuestRestriction.ALL, ECurveId.INVALID_ALL);
		}
	}

	public override bool CanActivate()
	{
		if (!SpawnManager.IsInstantiated)
		{
			return false;
		}

		return SpawnManager.Instance.IsAnythingDoomable && base.CanActivate();
	}
	#endregion
	#endregion
}
