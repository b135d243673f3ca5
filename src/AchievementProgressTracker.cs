using FrimaEngine;
using UnityEngine;

/// <summary>
/// Advances the achievements that the game's managers tell about through their events: waves
/// ended, planets reached, power-ups used, bosses killed, juice gathered and daily quests
/// collected. It sits beside the AchievementManagerMobs; the managers of the planet's scene are
/// listened to each time the game creates them.
/// </summary>
public class AchievementProgressTracker : UnityBehaviour
{
	#region MonoBehaviour Methods

	private void Start()
	{
		// Managers that last the whole game are registered once here. The scene's spawn manager is
		// handled in OnGameManagersCreated.
		MonoSingleton<QuestManager>.Instance.OnWaveEndedEvent.Register(OnWaveEnded, this);
		MonoSingleton<QuestManager>.Instance.OnQuestCollectedEvent.Register(OnQuestCollected, this);
		MonoSingleton<CurrencyManager>.Instance.m_JuiceAdded.Register(OnJuiceAdded, this);
		MonoSingleton<LevelManager>.Instance.OnFaceLevelChanged.Register(OnFaceLevelChanged, this);
		// This is a plain C# event, so OnDestroy removes the handler explicitly.
		MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStarted += OnPowerUpStarted;
		// This runs the listener now if the managers already exist, and again each time they are
		// created.
		GameManager.RegisterManagersCreatedAndInvoke(OnGameManagersCreated, this);

		// Syncs the planet count once at start, in case the player is already past the stored
		// value.
		OnFaceLevelChanged();
	}

	protected override void OnDestroy()
	{
		if (MonoSingleton<PowerUpsManager>.IsInstantiated)
		{
			MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStarted -= OnPowerUpStarted;
		}
		base.OnDestroy();
	}

	#endregion

	#region Listeners

	// The scene's spawn manager is new each time the game creates its managers
	private void OnGameManagersCreated()
	{
		MonoSingleton<SpawnManager>.Instance.m_BossKilled.Register(OnBossKilled, this);
	}

	private void OnWaveEnded(bool aPerfect)
	{
		Achievements.IncrementIntAchievement(EAchievement.WAVES_COMPLETED, 1);
	}

	private void OnQuestCollected(Quest aQuest)
	{
		if (MonoSingleton<QuestManager>.Instance.IsDailyQuest(aQuest))
		{
			Achievements.IncrementIntAchievement(EAchievement.DAILY_QUESTS, 1);
		}
	}

	private void OnJuiceAdded(JuiceGain aGain)
	{
		MobUnit gained = aGain.AmountGained;
		// Zero or negative gains are skipped, so the lifetime total only grows.
		if (gained > MobUnit.ZERO)
		{
			Achievements.IncrementMobUnitAchievement(EAchievement.LIFETIME_JUICE, gained);
		}
	}

	// The achievement counts the furthest planet that the player has reached
	private void OnFaceLevelChanged()
	{
		IntAchievementData planets = Achievements.GetAchievement(EAchievement.PLANETS_REACHED) as IntAchievementData;
		int planetNumber = MonoSingleton<LevelManager>.Instance.PlanetNumber;
		// Only the difference is added. For example, stored 3 and planet 5 adds 2. Returning to a
		// lower planet changes nothing.
		if (planets != null && planetNumber > planets.CurrentQuantity)
		{
			Achievements.IncrementIntAchievement(EAchievement.PLANETS_REACHED, planetNumber - planets.CurrentQuantity);
		}
	}

	private void OnPowerUpStarted(EPowerUp aPowerUp)
	{
		Achievements.IncrementIntAchievement(EAchievement.POWERUP_USES, 1);
	}

	private void OnBossKilled()
	{
		Achievements.IncrementIntAchievement(EAchievement.BOSSES_KILLED, 1);
	}

	#endregion

	private static AchievementManagerMobs Achievements
	{
		get { return MonoSingleton<AchievementManagerMobs>.Instance; }
	}
}
