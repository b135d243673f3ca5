using System;
using FrimaEngine;
using UnityEngine;
using com.garrarel.mobs.module.commons.template;
using com.garrarel.mobs.module.quest.template;
using frima.localization.driver.messaging;

/// <summary>
/// A quest in play, built from its QuestTemplate: what it counts (its type, restriction and
/// curve), the objective to reach, the player's progression and the reward paid when collected.
/// A quest that reaches its objective raises m_OnQuestFullfilled and counts as completed for the
/// quests that ask to complete quests.
/// </summary>
public class Quest
{
	#region Reward templates
	/// <summary>
	/// Template ids matched by PayReward and ConvertRewardToJuice; a reward with any other id is
	/// paid as juice at ratio 1.
	/// </summary>
	public const string REWARD_HARD_CURRENCY = "559bd45e007247ba0000001a";
	public const string REWARD_PRESTIGE = "559d8453001af9800000014d";
	public const string REWARD_STARS = "56957c52003ac0060000001b";
	#endregion

	private const string ICON_CONFIG_PATH = "Configs/QuestIconConfig";

	public static MobsEvent<Quest> m_OnQuestFullfilled;
	public static MobsEvent<Quest> m_QuestSeen;

	private static QuestIconConfig s_IconConfig;

	public QuestTemplate m_Template;
	public EQuestType m_QuestType;
	public EQuestRestriction m_QuestRestriction;
	public ECurveId m_CurveId;
	public int m_Objective;
	public int m_MinPct;
	public bool m_Consecutive;
	public int m_Reward;

	public int m_CurrentProgression;
	public DateTime m_LastCompleted = DateTime.MinValue;

	private bool m_Seen;

	public Quest(QuestTemplate aTemplate)
	{
		m_Template = aTemplate;
		m_QuestType = (EQuestType)aTemplate.type;
		m_QuestRestriction = (EQuestRestriction)aTemplate.how;
		m_Objective = aTemplate.target;
		m_MinPct = aTemplate.minimumPctPerWave;
		m_Consecutive = aTemplate.consecutive;

		// A missing or unknown enum name falls back to INVALID_ALL, which OnMobDied treats as no
		// curve restriction.
		if (string.IsNullOrEmpty(aTemplate.enumFieldId) || !Enum.TryParse(aTemplate.enumFieldId, out m_CurveId))
		{
			m_CurveId = ECurveId.INVALID_ALL;
		}

		if (aTemplate.rewards != null)
		{
			// Sums every reward's quantity whatever its currency: rewards of 5 and 20 give 25.
			aTemplate.rewards.ForEach(reward => m_Reward += reward.quantity);
		}
	}

	#region Progression
	public void Increment(int aAmount = 1)
	{
		// Once the objective is reached, progression stays put and the event is not raised again
		// until a reset.
		if (ReachedObjective())
		{
			return;
		}

		// Clamped to the objective: 8 of 10 plus 5 gives 10.
		m_CurrentProgression = Mathf.Min(m_CurrentProgression + aAmount, m_Objective);
		if (ReachedObjective())
		{
			m_OnQuestFullfilled.Invoke(this);
			if (MonoSingleton<QuestManager>.IsInstantiated)
			{
				MonoSingleton<QuestManager>.Instance.OnQuestComplete(this);
			}
		}
	}

	public bool ReachedObjective()
	{
		// An objective of zero or less is never reached.
		return m_Objective > 0 && m_CurrentProgression >= m_Objective;
	}

	public void ResetProgression()
	{
		m_CurrentProgression = 0;
	}

	// A quest whose objective is to complete other quests
	public bool IsQuestCeption()
	{
		return m_QuestType == EQuestType.COMPLETE_QUESTS;
	}

	// The player gives up the quest: it leaves the active dailies and does not come back today
	public void Cancel()
	{
		ResetProgression();
		ResetSeen();
		// The cancel time counts as a completion, so the quest is treated as done for that day.
		m_LastCompleted = DateTime.Now;

		QuestManager manager = MonoSingleton<QuestManager>.Instance;
		if (manager.m_ActiveDaily != null)
		{
			manager.m_ActiveDaily.Remove(this);
		}
	}
	#endregion

	#region Reward
	// Pays the reward: a daily of the random pool pays its worth in juice, others pay each of
	// their rewards in its own currency. The quest then starts over.
	public void CollectReward(bool aDaily)
	{
		// aDaily alone is not enough: a permanent daily is paid like a non-daily quest.
		if (aDaily && !MonoSingleton<QuestManager>.Instance.IsDailyPerma(m_Template.Id))
		{
			JuiceGain gain = MonoSingleton<CurrencyManager>.Instance.AddJuice(ConvertRewardToJuice(), CurrencyManager.JuiceSource.QUEST);
			MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(gain);
		}
		else if (m_Template.rewards != null)
		{
			m_Template.rewards.ForEach(PayReward);
		}

		// Reset after paying, so the quest starts again from zero and shows as unseen.
		m_LastCompleted = DateTime.Now;
		ResetProgression();
		ResetSeen();
	}

	private void PayReward(Reward aReward)
	{
		switch (aReward.rewardTemplateId)
		{
			case REWARD_HARD_CURRENCY:
				MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(aReward.quantity, false));
				break;
			case REWARD_PRESTIGE:
				MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(MonoSingleton<CurrencyManager>.Instance.AddPrestigePoint(aReward.quantity, CurrencyManager.PrestigeSource.QUEST));
				break;
			case REWARD_STARS:
				MonoSingleton<AnalyticsManager>.Instance.AddQuestStars(aReward.quantity);
				MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(MonoSingleton<StarManager>.Instance.GiveStars(aReward.quantity));
				break;
			default:
				MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(MonoSingleton<CurrencyManager>.Instance.AddJuice(ToJuice(aReward.quantity, 1.0f), CurrencyManager.JuiceSource.QUEST));
				break;
		}
	}

	// The reward's worth in juice: each unit is worth the juice of the current face's mobs, times
	// the rate of its currency
	public MobUnit ConvertRewardToJuice()
	{
		QuestManager manager = MonoSingleton<QuestManager>.Instance;
		MobUnit juice = MobUnit.ZERO;
		if (m_Template.rewards != null)
		{
			m_Template.rewards.ForEach(reward =>
			{
				float ratio = 1.0f;
				if (reward.rewardTemplateId == REWARD_HARD_CURRENCY)
				{
					ratio = manager.m_RatioHC_To_Juice_Reward;
				}
				else if (reward.rewardTemplateId == REWARD_PRESTIGE)
				{
					ratio = manager.m_RatioPrestige_To_Juice_Reward;
				}
				// With mob juice J, 3 hard currency at ratio 6 gives 18 J.
				juice += ToJuice(reward.quantity, ratio);
			});
		}
		return juice;
	}

	private static MobUnit ToJuice(int aQuantity, float aRatio)
	{
		// Read at the face level current when paid, not when the quest was built.
		MobUnit mobJuice = MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel);
		return mobJuice * (aQuantity * aRatio);
	}
	#endregion

	#region Display
	public string GetLocalizedName()
	{
		LocalizationId loc = m_Template.nameLocId;
		// An incomplete name id gives an empty name; {0} in the text takes the objective.
		if (loc == null || loc.sectionName == null || loc.stringGuid == null)
		{
			return string.Empty;
		}
		return MonoSingleton<LocManager>.Instance.GetString(loc.sectionName, loc.stringGuid).Replace("{0}", m_Objective.ToString());
	}

	public string GetProgressionString()
	{
		return m_CurrentProgression + "/" + m_Objective;
	}

	public string IconName
	{
		get
		{
			// Loaded on first use and kept once found; while the asset is missing every call tries
			// again.
			if (s_IconConfig == null)
			{
				s_IconConfig = Resources.Load<QuestIconConfig>(ICON_CONFIG_PATH);
			}
			return s_IconConfig != null ? s_IconConfig.GetQuestSpriteName(m_QuestType, m_QuestRestriction) : string.Empty;
		}
	}
	#endregion

	#region Seen
	public bool WasSeen()
	{
		return m_Seen;
	}

	public void SeeQuest()
	{
		// m_QuestSeen is raised only on the change from unseen to seen.
		if (!m_Seen)
		{
			m_Seen = true;
			m_QuestSeen.Invoke(this);
		}
	}

	public void ResetSeen()
	{
		m_Seen = false;
	}
	#endregion
}
