using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// Prestige: once the player has the stars to buy a planet, the run can be reset. The player chooses
/// on the prestige choice screen how many planets to buy with the stars; the stars left are ground
/// into relics (prestige points) on the prestige screen, then the progression of the run is reset
/// and the game goes to the first planet not bought.
/// </summary>
[FrimaManager]
public class PrestigeManager : MonoSingleton<PrestigeManager>
{
	/// <summary>The shop article that sells relics; promotions that target it show on the prestige entry.</summary>
	public const string PRESTIGE_SHOP_TEMPLATE_ID = "56995a4d00a9e5aa00000050";

	/// <summary>
	/// Both screens are loaded from the "Screens" resources.
	/// </summary>
	private static readonly RData PRESTIGE_CHOICE_SCREEN = new RData("Screens", "PrestigeChoiceScreen", typeof(GameObject));
	private static readonly RData PRESTIGE_SCREEN = new RData("Screens", "PrestigeScreen", typeof(GameObject));

	/// <summary>
	/// A flag that tells its listeners when it changes.
	/// </summary>
	public class WatchedFlag
	{
		public bool m_Value;
		public MobsEvent<bool> m_Event;

		public void Set(bool aValue)
		{
			// Listeners hear only real changes, so setting the same value is silent.
			if (m_Value != aValue)
			{
				m_Value = aValue;
				m_Event.Invoke(aValue);
			}
		}
	}

	#region Fields
	/// <summary>Part of the prestige reward that a mega boss drops.</summary>
	public float m_MegaBossRatio = 0.1f;

	/// <summary>Set once the player has seen that prestige is ready, cleared by each prestige.</summary>
	public WatchedFlag m_HasSeenPrestigeReady = new WatchedFlag();
	#endregion

	#region Accessors
	/// <summary>
	/// True from DoPrestige until the choice is quit or the reset routine ends. It blocks a second
	/// prestige.
	/// </summary>
	public bool isDoingPrestige { get; private set; }

	/// <summary>The planets that the player chose to buy on the prestige choice screen.</summary>
	public int PlanetBuyCountUserChoice { get; private set; }

	/// <summary>The stars needed to prestige: the price of one planet.</summary>
	public int PrestigeStarRequirement
	{
		// The stars of the first boss.
		get { return GetPlanetCostInStar(1); }
	}
	#endregion

	#region Methods
	#region Public
	public bool CanPrestige()
	{
		// False while StarManager is not instantiated.
		return MonoSingleton<StarManager>.IsInstantiated && MonoSingleton<StarManager>.Instance.CurrentStars >= PrestigeStarRequirement;
	}

	/// <summary>True when prestige is ready and the player has not seen it yet.</summary>
	public bool WarnCanPrestige()
	{
		return CanPrestige() && !m_HasSeenPrestigeReady.m_Value;
	}

	public void MarkPrestigeSeen()
	{
		m_HasSeenPrestigeReady.Set(true);
	}

	/// <summary>The stars that buying the next aPlanetQte planets costs: the stars of their bosses.</summary>
	public int GetPlanetCostInStar(int aPlanetQte)
	{
		int cost = 0;
		// Starts at 1, so a count of zero or less costs 0. For example, boss quantities 10 and 20
		// make two planets cost 30.
		for (int i = 1; i <= aPlanetQte; ++i)
		{
			cost += MonoSingleton<FormulaManager>.Instance.GetIntValue(ECurveId.BOSS_MONSTER, ECurveProperty.QUANTITY, i);
		}
		return cost;
	}

	/// <summary>The star cost of buying 0, 1, 2... planets, as far as the current stars go.</summary>
	public List<int> GetPossibleBuyPlanetCostList()
	{
		int stars = MonoSingleton<StarManager>.Instance.CurrentStars;
		List<int> costs = new List<int>();
		for (int count = 0; ; ++count)
		{
			int cost = GetPlanetCostInStar(count);
			// Stops when the next planet is unaffordable or adds no cost. For example, 35 stars
			// with bosses 10, 20 and 40 gives [0, 10, 30].
			if (cost > stars || (count > 0 && cost == costs[count - 1]))
			{
				break;
			}
			costs.Add(cost);
		}
		return costs;
	}

	public int GetPossibleBuyPlanetCount()
	{
		// Minus the zero-planet entry, so the example gives 2. Negative stars leave the list empty
		// and give -1.
		return GetPossibleBuyPlanetCostList().Count - 1;
	}

	/// <summary>The relics that all the current stars give.</summary>
	public int CalculatePrestigePointRewardByStar()
	{
		return CalculatePrestigePointRewardByStar(MonoSingleton<StarManager>.Instance.CurrentStars, true).AmountGained;
	}

	/// <summary>The relics that aStars give, as a gain over the current relics (paid or not).</summary>
	public PrestigeGain CalculatePrestigePointRewardByStar(int aStars, bool aFromPrestige)
	{
		PrestigeGain gain = new PrestigeGain();
		gain.m_PrestigeSource = aFromPrestige ? CurrencyManager.PrestigeSource.PRESTIGE : CurrencyManager.PrestigeSource.MEGABOSS;
		gain.m_AmountBefore = MonoSingleton<CurrencyManager>.Instance.PrestigePoint;
		// Zero or negative stars give nothing, and the formula result is floored at 0.
		int reward = aStars > 0 ? MonoSingleton<FormulaManager>.Instance.GetIntValue(ECurveId.PRESTIGE, ECurveProperty.PRICE_PRESTIGE, aStars) : 0;
		gain.m_AmountAfter = gain.m_AmountBefore + Mathf.Max(0, reward);
		return gain;
	}

	/// <summary>Starts a prestige: the player chooses the planets to buy on the prestige choice screen.</summary>
	public void DoPrestige()
	{
		if (isDoingPrestige || !CanPrestige())
		{
			return;
		}
		isDoingPrestige = true;
		// Cleared so a quit choice leaves no stale count.
		PlanetBuyCountUserChoice = 0;
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(PRESTIGE_CHOICE_SCREEN, OnPrestigeChoiceScreenShown);
	}

	/// <summary>
	/// Called by the game once it has left the planet for space: pays the relics, buys the chosen
	/// planets and resets the progression of the run.
	/// </summary>
	public void OnGameToSpaceEnd()
	{
		StarManager starManager = MonoSingleton<StarManager>.Instance;
		// Read before BuyPlanets and the resets, with the same formula as the choice step and the
		// prestige screen, so the relics paid match those shown.
		int leftoverStars = starManager.CurrentStars - GetPlanetCostInStar(PlanetBuyCountUserChoice);
		int reward = CalculatePrestigePointRewardByStar(leftoverStars, true).AmountGained;

		starManager.BuyPlanets(PlanetBuyCountUserChoice);
		if (reward > 0)
		{
			MonoSingleton<CurrencyManager>.Instance.AddPrestigePoint(reward, CurrencyManager.PrestigeSource.PRESTIGE);
		}
		MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige++;
		MonoSingleton<AchievementManagerMobs>.Instance.IncrementIntAchievement(EAchievement.PRESTIGE_COUNT, 1);

		starManager.PrestigeReset();
		MonoSingleton<CurrencyManager>.Instance.PrestigeReset();
		MonoSingleton<UpgradeManager>.Instance.PrestigeReset();
		MonoSingleton<PowerUpsManager>.Instance.PrestigeReset();
		MonoSingleton<QuestManager>.Instance.PrestigeReset();
		MonoSingleton<AnalyticsManager>.Instance.PrestigeReset();
		if (MonoSingleton<IdleGameManager>.IsInstantiated)
		{
			MonoSingleton<IdleGameManager>.Instance.PrestigeReset();
		}
		if (MonoSingleton<WaveSelectionManager>.IsInstantiated)
		{
			MonoSingleton<WaveSelectionManager>.Instance.PrestigeReset();
		}
		if (MonoSingleton<FairyManager>.IsInstantiated)
		{
			MonoSingleton<FairyManager>.Instance.PrestigeReset();
		}
		MonoSingleton<MainManager>.Instance.PrestigeReset();
		// Cleared so the next prestige that becomes ready warns again.
		m_HasSeenPrestigeReady.Set(false);

		// Saved last, after every reset, so the save holds the finished prestige.
		MonoSingleton<SaveManager>.Instance.SaveAll();
	}

	public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
	{
		if (a_TargetVersion.IsVersion(1, 1, 0, 0))
		{
			// Upgrading to this version shows the ready warning again.
			m_HasSeenPrestigeReady.Set(false);
		}
	}
	#endregion

	#region Private
	private void OnPrestigeChoiceScreenShown(UIScreen aScreen)
	{
		// The shown screen must be a PrestigeChoiceScreen.
		PrestigeChoiceScreen screen = aScreen as PrestigeChoiceScreen;
		screen.OnPrestigeChoiceMade = OnPrestigeChoiceMade;
		screen.OnPrestigeChoiceQuit = OnPrestigeChoiceQuit;
	}

	private void OnPrestigeChoiceQuit(PrestigeChoiceScreen aScreen)
	{
		isDoingPrestige = false;
	}

	private void OnPrestigeChoiceMade(PrestigeChoiceScreen aScreen, int aBoughtPlanets)
	{
		PlanetBuyCountUserChoice = aBoughtPlanets;
		int leftoverStars = MonoSingleton<StarManager>.Instance.CurrentStars - GetPlanetCostInStar(aBoughtPlanets);
		// With no relics to gain, the grinding screen is skipped and the reset starts at once.
		if (CalculatePrestigePointRewardByStar(leftoverStars, true).AmountGained > 0)
		{
			MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(PRESTIGE_SCREEN, OnPrestigeScreenShown);
		}
		else
		{
			StartCoroutine(PrestigeResetRoutine());
		}
	}

	private void OnPrestigeScreenShown(UIScreen aScreen)
	{
		(aScreen as PrestigeScreen).DoPrestige(() => StartCoroutine(PrestigeResetRoutine()));
	}

	private IEnumerator PrestigeResetRoutine()
	{
		yield return StartCoroutine(MonoSingleton<GameManager>.Instance.PrestigeReset());
		// Cleared only after the game reset has finished.
		isDoingPrestige = false;
	}
	#endregion
	#endregion
}
