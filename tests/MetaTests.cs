// Quests, achievements, leaderboards, stillframes and game feedback, from the start of the game:
// the managers as the Start scene's launcher creates them.
using System.IO;
using System.Linq;
using System.Reflection;
using FrimaEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// Base for tests that need a fully started game. The Social records are static and shared by every
/// test, so they are emptied before the game starts. This keeps one test's reports from showing up
/// in the next test's assertions.
/// </summary>
public abstract class MetaTest : EngineTest
{
	protected readonly MetaGame m_Game;

	protected MetaTest()
	{
		Social.AchievementProgress.Clear();
		Social.Scores.Clear();
		m_Game = new MetaGame();
		m_Game.UntilManagersReady();
		// One frame after the managers are ready, so each test starts from a game that has updated
		// at least once.
		PlayerLoop.Frame();
	}

	public override void Dispose()
	{
		// The game is disposed before the engine state that EngineTest tears down in base.Dispose.
		m_Game.Dispose();
		base.Dispose();
	}
}

/// <summary>
/// Builds its own MetaGame, without waiting for the managers, because each test calls Play itself.
/// The restart test swaps m_Game for a new game.
/// </summary>
public class QuestTests : EngineTest
{
	/// <summary>
	/// Not readonly, because the restart test replaces the game.
	/// </summary>
	private MetaGame m_Game;

	public QuestTests()
	{
		m_Game = new MetaGame();
	}

	public override void Dispose()
	{
		m_Game.Dispose();
		base.Dispose();
	}

	private static QuestManager Quests
	{
		get { return MonoSingleton<QuestManager>.Instance; }
	}

	private static Quest ReachedDaily()
	{
		// Returns the first active daily that has reached its objective, other than the permanent
		// daily, or null when there is none.
		return Quests.m_ActiveDaily.FirstOrDefault(quest => quest.ReachedObjective() && !Quests.IsDailyPermaQuest(quest));
	}

	// The player taps the wave's mobs and levels the finger up whenever the juice allows
	private void PlayUntil(System.Func<bool> aCondition)
	{
		m_Game.RunUntil(() =>
		{
			// Mobs still spawning or unspawning are skipped. When no other mob is on screen, five
			// frames pass instead of a tap so the wave can move on.
			Mob mob = MonoSingleton<MobManager>.Instance.GetAllMobs().FirstOrDefault(aMob => !aMob.IsSpawningOrUnspawning());
			if (mob != null)
			{
				m_Game.Tap(mob.m_Position);
			}
			else
			{
				m_Game.RunFrames(5);
			}
			// Each pass spends the juice on a finger level as soon as one is affordable, which is
			// what the LEVEL_UP daily counts.
			if (MonoSingleton<UpgradeManager>.Instance.CanUpgradeObject(ECurveId.FINGER))
			{
				MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FINGER);
			}
			// The condition is checked after this pass's tap and upgrade, so the loop stops on the
			// pass that met it.
			return aCondition();
		});
	}

	[Fact]
	public void ADailyCountsItsObjectiveCompletesAndPaysItsRewardWhenCollected()
	{
		m_Game.Play();
		// The regular dailies plus a single permanent daily, as the Single call below confirms.
		Assert.Equal(QuestManager.MAX_ACTIVE_QUESTS + 1, Quests.m_ActiveDaily.Count);
		Quest daily = Quests.m_ActiveDaily.First(quest => quest.m_QuestType == EQuestType.LEVEL_UP);
		Quest permanent = Quests.m_ActiveDaily.Single(quest => Quests.IsDailyPermaQuest(quest));
		Assert.Equal("0/3", daily.GetProgressionString());
		// The player has kept the juice that three finger upgrades cost
		UpgradeManager upgrades = MonoSingleton<UpgradeManager>.Instance;
		int level = upgrades.GetObjectLevel(ECurveId.FINGER);
		// The three consecutive finger prices from the current level: for example, from level L it
		// pays for L to L+1, L+1 to L+2 and L+2 to L+3. That is just enough for the three upgrades
		// the daily asks for.
		MonoSingleton<CurrencyManager>.Instance.AddJuice(upgrades.GetObjectUpgradePrice(ECurveId.FINGER) + FormulaManager.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.PRICE_JUICE, level + 1)
			+ FormulaManager.Instance.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.PRICE_JUICE, level + 2), CurrencyManager.JuiceSource.CHEAT);

		// With the three upgrades bought as soon as the kills allow, the loop ends on the pass
		// that brings the daily to 3/3.
		PlayUntil(() => ReachedDaily() != null);

		Assert.Same(daily, ReachedDaily());
		Assert.Equal("3/3", daily.GetProgressionString());
		Assert.Equal("1/3", permanent.GetProgressionString());
		MobUnit juice = MonoSingleton<CurrencyManager>.Instance.JuiceQuantity;
		// The reward is read before collecting, because collecting removes the quest from the
		// active list.
		MobUnit reward = daily.ConvertRewardToJuice();
		Assert.True(reward > MobUnit.ZERO);

		// The quest's entry collects it as a daily
		Quests.CollectQuest(daily, true);

		Assert.Equal(juice + reward, MonoSingleton<CurrencyManager>.Instance.JuiceQuantity);
		Assert.DoesNotContain(daily, Quests.m_ActiveDaily);
		// Collecting frees a slot and tops it up at once, with a daily from another template.
		Assert.Equal(QuestManager.MAX_ACTIVE_QUESTS + 1, Quests.m_ActiveDaily.Count);
		Assert.DoesNotContain(Quests.m_ActiveDaily, quest => quest.m_Template.Id == daily.m_Template.Id);
	}

	[Fact]
	public void CancellingADailyFreesItsSlotForAnotherDaily()
	{
		m_Game.Play();
		Quest cancelled = Quests.m_ActiveDaily.First(quest => quest.m_QuestType == EQuestType.BEAT_BOSS);
		Quest levelUp = Quests.m_ActiveDaily.First(quest => quest.m_QuestType == EQuestType.LEVEL_UP);

		// The quest's entry cancels it once the player confirms
		Quests.CancelQuest(cancelled);

		Assert.DoesNotContain(cancelled, Quests.m_ActiveDaily);
		// A cancelled daily's slot stays empty, one short of the usual count, until the next
		// collection.
		Assert.Equal(QuestManager.MAX_ACTIVE_QUESTS, Quests.m_ActiveDaily.Count);

		// The dailies are topped up when the next one is collected
		MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(1, 2), CurrencyManager.JuiceSource.MOB);
		for (int i = 0; i < 3; ++i)
		{
			MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FINGER);
		}
		Quests.CollectQuest(levelUp, true);

		Assert.Equal(QuestManager.MAX_ACTIVE_QUESTS + 1, Quests.m_ActiveDaily.Count);
		// Neither the cancelled template nor the collected one comes back among the new dailies.
		Assert.DoesNotContain(Quests.m_ActiveDaily, quest => quest.m_Template.Id == cancelled.m_Template.Id || quest.m_Template.Id == levelUp.m_Template.Id);
	}

	[Fact]
	public void ANewDayHandsOutNewDailiesAndKeepsTheOnesLeftToCollect()
	{
		m_Game.Play();
		MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(1, 2), CurrencyManager.JuiceSource.MOB);
		for (int i = 0; i < 3; ++i)
		{
			MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FINGER);
		}
		// After the three upgrades, this is the LEVEL_UP daily waiting to be collected.
		Quest toCollect = ReachedDaily();
		Quest[] yesterday = Quests.m_ActiveDaily.ToArray();

		// The dailies were handed out yesterday
		typeof(QuestManager).GetField("m_LastBeginingTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Quests, System.DateTime.Now.AddDays(-1));
		PlayerLoop.Frame();

		Assert.Equal(QuestManager.MAX_ACTIVE_QUESTS + 1, Quests.m_ActiveDaily.Count);
		Assert.Contains(toCollect, Quests.m_ActiveDaily);
		Assert.Single(Quests.m_ActiveDaily, quest => Quests.IsDailyPermaQuest(quest));
		Assert.Equal(2, Quests.m_ActiveDaily.Count(quest => !yesterday.Contains(quest)));
		// Every kept or new daily except the one left to collect starts the day at zero.
		Assert.All(Quests.m_ActiveDaily.Where(quest => quest != toCollect), quest => Assert.Equal(0, quest.m_CurrentProgression));
	}

	[Fact]
	public void TheDailiesKeepTheirProgressionWhenANewerTemplatesVersionNoLongerHasASavedQuest()
	{
		m_Game.Play();
		Quest levelUp = Quests.m_ActiveDaily.First(quest => quest.m_QuestType == EQuestType.LEVEL_UP);
		MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(1, 2), CurrencyManager.JuiceSource.MOB);
		// One finger upgrade brings the LEVEL_UP daily to 1/3, the progression that must survive
		// the restart.
		MonoSingleton<UpgradeManager>.Instance.UpgradeObject(ECurveId.FINGER);
		Assert.Equal("1/3", levelUp.GetProgressionString());

		// The CDN holds a newer templates version whose quests lack the first one of the game's own.
		string cdn = BootTests.CdnWithNewerTemplate("QuestTemplate", aInBuild =>
		{
			System.Text.Json.Nodes.JsonArray quests = System.Text.Json.Nodes.JsonNode.Parse(aInBuild).AsArray();
			quests.RemoveAt(0);
			return quests.ToJsonString();
		});

		// The player closes the game and opens it again.
		Application.Quit();
		m_Game.Dispose();
		Restart();
		m_Game = new MetaGame();
		// The CDN folder and templates version are set before the managers start, so the boot
		// loads the newer templates.
		m_Game.Server.CdnFolder = cdn;
		m_Game.Server.TemplatesVersion = 118;
		m_Game.UntilManagersReady();

		// Single fails if the level-up daily was dropped or duplicated when the saved quests were
		// matched against the newer templates.
		Assert.Equal("1/3", Quests.m_ActiveDaily.Single(quest => quest.m_Template.Id == levelUp.m_Template.Id).GetProgressionString());
	}
}

/// <summary>
/// Derives from MetaTest, so Social's records start empty and every report seen here comes from
/// this test.
/// </summary>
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
		// An achievement's tier goals are typed by its data class. Any achievement that is neither
		// IntAchievementData nor MobUnitAchievementData makes the cast throw.
		string tierId = achievement is IntAchievementData
			? ((IntAchievementData)achievement).m_TierGoals[0].m_GooglePlayId
			: ((MobUnitAchievementData)achievement).m_TierGoals[0].m_GooglePlayId;
		// A reached tier is reported at 100 percent under its first tier's m_GooglePlayId.
		Assert.Equal(100.0, Social.AchievementProgress[tierId]);
	}

	[Fact]
	public void EachAchievementAdvancesThroughItsEventAndAReachedTierIsReportedToSocial()
	{
		m_Game.Play();
		QuestManager quests = MonoSingleton<QuestManager>.Instance;
		Assert.Empty(Social.AchievementProgress);

		// A mob killed by the finger, as Mob.Kill tells the quest manager
		for (int i = 0; i < 100; ++i)
		{
			// Each event below is raised the way its game system would, enough times to pass the
			// first tier of the matching achievement in the list of assertions.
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
		// Raises the collected event directly with a regular daily, without collecting it.
		quests.OnQuestCollectedEvent.Invoke(quests.m_ActiveDaily.First(quest => !quests.IsDailyPermaQuest(quest)));
		MonoSingleton<SpawnManager>.Instance.m_BossKilled.Invoke();
		MonoSingleton<PrestigeManager>.Instance.OnGameToSpaceEnd();

		AssertFirstTierReported(EAchievement.MOBS_KILLED);
		AssertFirstTierReported(EAchievement.WAVES_COMPLETED);
		AssertFirstTierReported(EAchievement.PLANETS_REACHED);
		AssertFirstTierReported(EAchievement.POWERUP_USES);
		AssertFirstTierReported(EAchievement.LIFETIME_JUICE);
		AssertFirstTierReported(EAchievement.UPGRADE_FINGER);
		AssertFirstTierReported(EAchievement.UPGRADE_MONSTERS);
		AssertFirstTierReported(EAchievement.DAILY_QUESTS);
		AssertFirstTierReported(EAchievement.BOSSES_KILLED);
		AssertFirstTierReported(EAchievement.PRESTIGE_COUNT);
		// 100 kills passed the first tier, and the progression now counts them against the next
		// goal, 1000.
		Assert.Equal("100/1000", Achievements.GetAchievement(EAchievement.MOBS_KILLED).GetProgressionString());
		// A mob unit achievement's tier, looked up by its id: its quantity and goal without their units.
		Assert.Equal(new System.Collections.Generic.KeyValuePair<int, int>(1, 1), Achievements.GetAchievement("achievement_lifetime_juice_2"));
	}
}
public class StillframeTests : MetaTest
{
	[Fact]
	public void AMonstersBubbleShowsItsTextAtTheWaveThatNamesItAndClosesOnTap()
	{
		// The flame thrower is unlocked with juice to spare before its wave asks for a stillframe.
		MonoSingleton<CurrencyManager>.Instance.AddJuice(new MobUnit(1, 5), CurrencyManager.JuiceSource.MOB);
		MonoSingleton<UpgradeManager>.Instance.UnlockUpgrade(ECurveId.FLAME_THROWER, true);
		StillframeManager stillframes = MonoSingleton<StillframeManager>.Instance;

		// The spawn manager asks for the stillframe of each wave that starts
		Assert.False(stillframes.ShowStillframe(Resources.Load<WaveConfig>("Configs/Levels/Monsters/Saw_01")));
		Assert.True(stillframes.ShowStillframe(Resources.Load<WaveConfig>("Configs/Levels/Monsters/FlameThrower_01")));
		// Ten frames let the bubble screen open and fill its text.
		PlayerLoop.RunFrames(10);

		BubbleTextImageScreen bubble = Object.FindObjectOfType<BubbleTextImageScreen>();
		Assert.True(bubble.gameObject.activeInHierarchy);
		Assert.Equal("The Flame Thrower joins the fight!", bubble.m_Text.text);
		Assert.True(stillframes.Active);

		// The first tap turns to the bubble's second text, and the second tap closes it.
		m_Game.TapButton(bubble, "Button");
		PlayerLoop.RunFrames(10);
		Assert.Equal("It roasts the mobs that walk in front of it.", bubble.m_Text.text);
		m_Game.TapButton(bubble, "Button");
		PlayerLoop.RunFrames(10);

		// Unity's == reports a destroyed component as null, so the bubble may be gone or only
		// hidden.
		Assert.True(bubble == null || !bubble.gameObject.activeInHierarchy);
		Assert.False(stillframes.Active);
		Assert.True(stillframes.HasSeen(ECurveId.FLAME_THROWER));
		// Once the monster is marked as seen, its wave no longer opens the stillframe.
		Assert.False(stillframes.ShowStillframe(Resources.Load<WaveConfig>("Configs/Levels/Monsters/FlameThrower_01")));
	}
}

public class LeaderboardTests : MetaTest
{
	[Fact]
	public void TheOptionsListTheReachedAchievementsAndTheLeaderboardOfTheStarsReported()
	{
		m_Game.UntilMainScreen();
		// A hundred finger kills pass the first mobs-killed tier, as in the achievement test.
		for (int i = 0; i < 100; ++i)
		{
			MonoSingleton<QuestManager>.Instance.OnMobDied(EQuestRestriction.FINGER_ONLY, ECurveId.FINGER);
		}
		MonoSingleton<StarManager>.Instance.GiveStars(3);
		// The count of times the achievements UI was shown is kept, so only this test's tap is
		// measured.
		int achievementsShown = Social.AchievementsUIShown;

		// The achievements and leaderboard buttons of the options
		OptionScreen options = MonoSingleton<ScreenManagerMobs>.Instance.GetOptionScreen();
		m_Game.TapButton(UnityEngine.Object.FindObjectOfType<MainScreen>(), "OptionButton");
		// The option screen opens over several frames, so the test waits before tapping its
		// buttons.
		m_Game.RunUntil(() => options.gameObject.activeInHierarchy);
		m_Game.TapButton(options, "AchievementsButton");
		m_Game.TapButton(options, "LeaderboardButton");

		Assert.Equal(achievementsShown + 1, Social.AchievementsUIShown);
		Assert.Equal(100.0, Social.AchievementProgress["achievement_mobs_killed_1"]);
		Assert.Equal("leaderboard_total_planets", GooglePlayGames.PlayGamesPlatform.Instance.ShownLeaderboardId);
		// The leaderboard button also reports the lifetime stars as the score of the leaderboard
		// it shows.
		Assert.Equal(MonoSingleton<AnalyticsManager>.Instance.LifetimeStars, Social.Scores["leaderboard_total_planets"]);
	}
}

public class GameFeedbackTests : EngineTest
{
	private readonly GameplayScene m_Scene;

	public GameFeedbackTests()
	{
		m_Scene = new GameplayScene();
	}

	public override void Dispose()
	{
		m_Scene.Dispose();
		base.Dispose();
	}

	[Fact]
	public void AWaveEndedWithEveryMobKilledShowsTheMissionCompleteFeedback()
	{
		// A player on the third face, past the tutorial's upgrade step.
		LevelManager.Instance.SetPlayerProgression(new PlayerProgression(3, 1));
		m_Scene.Play();
		// The feedback screen is created up front and only toggled active, so one reference serves
		// both faces.
		GameFeedbackScreen feedback = (GameFeedbackScreen)ScreenManager.Instance.GetScreen(ScreenEnumMapper.Value[EScreen.GameFeedback]);

		// Each face's perfect wave shows it; it hides at its animation's end, then the player goes on to the next face.
		for (int face = 3; face <= 4; ++face)
		{
			Assert.False(feedback.gameObject.activeSelf);
			// The perfect wave ends when its last mob is killed, which shows the feedback.
			m_Scene.TapMobsUntil(() => feedback.gameObject.activeSelf);

			Assert.True(feedback.gameObject.activeSelf);
			Assert.Equal("Perfect!", feedback.m_ObjectiveUi.m_TitleLabel.text);
			Assert.Equal("You get", feedback.m_ObjectiveUi.m_YouGetLabel.text);
			// The face level has not moved yet while the feedback is up. The next face starts only
			// after NextBtn.
			Assert.Equal(face, LevelManager.Instance.FaceLevel);
			// The wait also covers the FullscreenBlocker being gone, so the tap on NextBtn lands.
			m_Scene.TapMobsUntil(() => !feedback.gameObject.activeSelf && UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>() != null && UnityEngine.Object.FindObjectOfType<FullscreenBlocker>() == null);
			m_Scene.TapButton(UnityEngine.Object.FindObjectOfType<NewObjectiveScreen>(), "NextBtn");
		}
	}
}
