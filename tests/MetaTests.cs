// Quests, achievements, leaderboards, stillframes and game feedback, from the start of the game:
// the managers as the Start scene's launcher creates them.
using System.Linq;
using FrimaEngine;
using UnityEngine;
using Xunit;

public abstract class MetaTest : EngineTest
{
	protected readonly MetaGame m_Game;

	protected MetaTest()
	{
		Social.AchievementProgress.Clear();
		Social.Scores.Clear();
		m_Game = new MetaGame();
		m_Game.UntilManagersReady();
		PlayerLoop.Frame();
	}

	public override void Dispose()
	{
		m_Game.Dispose();
		base.Dispose();
	}
}

public class AchievementTests : MetaTest
{
	private static AchievementManagerMobs Achievements
	{
		get { return MonoSingleton<AchievementManagerMobs>.Instance; }
	}

	private static void AssertFirstTierReported(EAchievement aAchievement)
	{
		BaseAchievementData achievement = Achievements.GetAchievement(aAchievement);
		Assert.True(achievement.CurrentTier >= 1, aAchievement + " is at " + achievement.GetProgressionString());
		string tierId = achievement is IntAchievementData
			? ((IntAchievementData)achievement).m_TierGoals[0].m_GooglePlayId
			: ((MobUnitAchievementData)achievement).m_TierGoals[0].m_GooglePlayId;
		Assert.Equal(100.0, Social.AchievementProgress[tierId]);
	}

	[Fact]
	public void EachAchievementAdvancesThroughItsEventAndAReachedTierIsReportedToSocial()
	{
		QuestManager quests = MonoSingleton<QuestManager>.Instance;
		Assert.Empty(Social.AchievementProgress);

		// A mob killed by the finger, as Mob.Kill tells the quest manager
		for (int i = 0; i < 100; ++i)
		{
			quests.OnMobDied(EQuestRestriction.FINGER_ONLY, ECurveId.FINGER);
		}
		for (int i = 0; i < 10; ++i)
		{
			quests.OnWaveEndedEvent.Invoke(false);
		}
		MonoSingleton<LevelManager>.Instance.SetPlayerProgression(new PlayerProgression(1, 2));
		for (int i = 0; i < 5; ++i)
		{
			MonoSingleton<PowerUpsManager>.Instance.OnPowerUpStarted.Invoke(EPowerUp.FINGER);
		}
		MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(1, 5), CurrencyManager.JuiceSource.MOB);
		for (int i = 0; i < 5; ++i)
		{
			MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FINGER);
		}
		MonoSingleton<UpgradeManager>.Instance.UnlockUpgrade(ECurveId.FLAME_THROWER, true);
		for (int i = 0; i < 5; ++i)
		{
			MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FLAME_THROWER);
		}
		quests.OnQuestCollectedEvent.Invoke(quests.m_ActiveDaily.First(quest => !quests.IsDailyPermaQuest(quest)));

		AssertFirstTierReported(EAchievement.MOBS_KILLED);
		AssertFirstTierReported(EAchievement.WAVES_COMPLETED);
		AssertFirstTierReported(EAchievement.PLANETS_REACHED);
		AssertFirstTierReported(EAchievement.POWERUP_USES);
		AssertFirstTierReported(EAchievement.LIFETIME_JUICE);
		AssertFirstTierReported(EAchievement.UPGRADE_FINGER);
		AssertFirstTierReported(EAchievement.UPGRADE_MONSTERS);
		AssertFirstTierReported(EAchievement.DAILY_QUESTS);
		Assert.Equal("100/1000", Achievements.GetAchievement(EAchievement.MOBS_KILLED).GetProgressionString());
	}
}
