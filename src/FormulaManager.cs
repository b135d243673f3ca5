/*
 * Answers a curve property's value at a level for the game's mobs and upgrades. Init loads every
 * CurveConfig found under Resources/Configs/Curves, keyed by curve id so that a later config with
 * the same id replaces an earlier one, then runs FactoryFormula.InitFormulas before reporting
 * itself initialized. A lookup first asks the formulas kept per curve and property, sorted by
 * starting level, and only when there is none does it read the config's levels around the one
 * asked and interpolate between them. Integer lookups round that interpolated float unless a
 * formula answers directly.
 */
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

/// <summary>
/// Gives each curve's property at a level: from the formulas that FactoryFormula adds (each one
/// holding from its starting level on), or else from the curve configs (Resources/Configs/Curves),
/// interpolated between their levels.
/// </summary>
[FrimaManager]
public class FormulaManager : MonoSingleton<FormulaManager>
{
	/// <summary>
	/// Seconds in a day, 24 × 60 × 60.
	/// </summary>
	public const int SECOND_IN_DAY = 86400;

	/// <summary>Highest level of a curve that only formulas define.</summary>
	public const int MAX_FORMULA_LEVEL = 9999;

	private const string CURVE_CONFIG_PATH = "Configs/Curves/";

	/// <summary>
	/// Curve, then property, then formulas keyed by their starting level; the SortedList keeps keys
	/// ascending so GetFormula can stop at the first key above the level.
	/// </summary>
	private Dictionary<ECurveId, Dictionary<ECurveProperty, SortedList<int, MobFormula>>> m_Formulas;
	private Dictionary<ECurveId, CurveConfig> m_CurveConfigs;
	private bool m_Initialized;

	public bool Initialized
	{
		get { return m_Initialized; }
	}

	protected override void Init()
	{
		m_Formulas = new Dictionary<ECurveId, Dictionary<ECurveProperty, SortedList<int, MobFormula>>>();
		m_CurveConfigs = new Dictionary<ECurveId, CurveConfig>();

		foreach (CurveConfig config in Resources.LoadAll<CurveConfig>(CURVE_CONFIG_PATH))
		{
			config.Sort();
			m_CurveConfigs[config.m_CurveId] = config;
		}

		FactoryFormula.InitFormulas();
		m_Initialized = true;
	}

	#region Formulas

	public void AddFormula(ECurveId aCurveId, ECurveProperty aProperty, int aStartLevel, MobFormula aFormula)
	{
		// Creates the map when a formula arrives before Init has run.
		if (m_Formulas == null)
		{
			m_Formulas = new Dictionary<ECurveId, Dictionary<ECurveProperty, SortedList<int, MobFormula>>>();
		}

		Dictionary<ECurveProperty, SortedList<int, MobFormula>> properties;
		if (!m_Formulas.TryGetValue(aCurveId, out properties))
		{
			properties = new Dictionary<ECurveProperty, SortedList<int, MobFormula>>();
			m_Formulas[aCurveId] = properties;
		}

		SortedList<int, MobFormula> formulas;
		if (!properties.TryGetValue(aProperty, out formulas))
		{
			formulas = new SortedList<int, MobFormula>();
			properties[aProperty] = formulas;
		}

		// A second formula with the same starting level replaces the first.
		formulas[aStartLevel] = aFormula;
	}

	public void RemoveFormulas(ECurveId aCurveId, ECurveProperty aProperty)
	{
		Dictionary<ECurveProperty, SortedList<int, MobFormula>> properties;
		if (m_Formulas != null && m_Formulas.TryGetValue(aCurveId, out properties))
		{
			// Drops every formula of the property; the curve's entry stays, possibly empty, and
			// later lookups fall back to the configs.
			properties.Remove(aProperty);
		}
	}

	/// <summary>
	/// The formula that holds at the level: the one with the highest starting level not above it,
	/// or the first one for a level below them all.
	/// </summary>
	private MobFormula GetFormula(ECurveId aCurveId, ECurveProperty aProperty, int aLevel)
	{
		Dictionary<ECurveProperty, SortedList<int, MobFormula>> properties;
		SortedList<int, MobFormula> formulas;
		if (m_Formulas == null || !m_Formulas.TryGetValue(aCurveId, out properties) ||
			!properties.TryGetValue(aProperty, out formulas) || formulas.Count == 0)
		{
			return null;
		}

		// Example with starting levels 1, 10 and 50: level 25 takes 1, then 10, and stops at 50,
		// giving the formula of 10; level 0 never enters the loop and keeps the one of 1.
		MobFormula formula = formulas.Values[0];
		for (int i = 0; i < formulas.Count && formulas.Keys[i] <= aLevel; i++)
		{
			formula = formulas.Values[i];
		}
		return formula;
	}

	#endregion

	#region Values

	public bool HasProperty(ECurveId aCurveId, ECurveProperty aProperty)
	{
		// Any non-empty formula list answers at every level, since GetFormula falls back to its
		// first entry, so the level passed here does not matter.
		if (GetFormula(aCurveId, aProperty, 1) != null)
		{
			return true;
		}

		CurveConfig config;
		if (m_CurveConfigs != null && m_CurveConfigs.TryGetValue(aCurveId, out config))
		{
			return Contains(config.m_MobUnitCurveProperties, aProperty) || Contains(config.m_IntCurveProperties, aProperty) ||
				Contains(config.m_FloatCurveProperties, aProperty) || Contains(config.m_FormulaCurveProperties, aProperty);
		}
		return false;
	}

	public MobUnit GetMobUnitValue(ECurveId aCurveId, ECurveProperty aProperty, int aLevel)
	{
		return GetValue(aCurveId, aProperty, aLevel, (aFormula, aAt) => aFormula.GetMobUnits(aAt), GetConfigMobUnit, MobUnit.Lerp, MobUnit.ZERO);
	}

	public float GetFloatValue(ECurveId aCurveId, ECurveProperty aProperty, int aLevel)
	{
		return GetValue(aCurveId, aProperty, aLevel, (aFormula, aAt) => aFormula.GetFloat(aAt), GetConfigFloat, Mathf.Lerp, 0.0f);
	}

	// A property's value at a level: from its formula, or else between the config levels around it (aNone without any)
	private T GetValue<T>(ECurveId aCurveId, ECurveProperty aProperty, int aLevel, System.Func<MobFormula, int, T> aFromFormula,
		System.Func<CurvePropertyData, int, T> aFromConfig, System.Func<T, T, float, T> aLerp, T aNone)
	{
		MobFormula formula = GetFormula(aCurveId, aProperty, aLevel);
		if (formula != null)
		{
			return aFromFormula(formula, aLevel);
		}

		CurveConfig.GetCurveConfigLevelResult result;
		float ratio;
		if (!TryGetConfigLevels(aCurveId, aLevel, out result, out ratio))
		{
			return aNone;
		}
		// Both ends read formula data at the asked level, not at their own config levels; when
		// both ends are the same level the ratio stays 0 and the start value comes back unchanged.
		return aLerp(aFromConfig(result.m_From.GetCurvePropertyData(aProperty), aLevel), aFromConfig(result.m_To.GetCurvePropertyData(aProperty), aLevel), ratio);
	}

	public int GetIntValue(ECurveId aCurveId, ECurveProperty aProperty, int aLevel)
	{
		MobFormula formula = GetFormula(aCurveId, aProperty, aLevel);
		if (formula != null)
		{
			return formula.GetInt(aLevel);
		}
		// Mathf.RoundToInt sends a halfway value to the even integer, so an interpolated 2.5 gives
		// 2 and 3.5 gives 4.
		return Mathf.RoundToInt(GetFloatValue(aCurveId, aProperty, aLevel));
	}

	/// <summary>
	/// The highest level of a curve: its config's last level, or MAX_FORMULA_LEVEL for a curve of formulas.
	/// </summary>
	public int GetCurveMaxLevel(ECurveId aCurveId)
	{
		CurveConfig config;
		if (m_CurveConfigs != null && m_CurveConfigs.TryGetValue(aCurveId, out config))
		{
			return config.GetMaxCurveConfigLevel();
		}
		return MAX_FORMULA_LEVEL;
	}

	#endregion

	#region Curve configs

	private bool TryGetConfigLevels(ECurveId aCurveId, int aLevel, out CurveConfig.GetCurveConfigLevelResult aResult, out float aRatio)
	{
		aResult = new CurveConfig.GetCurveConfigLevelResult();
		aRatio = 0.0f;

		CurveConfig config;
		if (m_CurveConfigs == null || !m_CurveConfigs.TryGetValue(aCurveId, out config))
		{
			return false;
		}

		aResult = config.GetCurveConfigLevel(aLevel);
		// The config has no level pair for this level, so the caller gets its default value.
		if (aResult.IsNull())
		{
			return false;
		}

		// A level below the first one takes the first one's values.
		if (aResult.m_From == null)
		{
			aResult.m_From = aResult.m_To;
		}

		if (aResult.m_To.m_Level != aResult.m_From.m_Level)
		{
			// Example: From at level 10, To at level 20, asked level 15 gives (15 − 10) / (20 −
			// 10) = 0.5.
			aRatio = (float)(aLevel - aResult.m_From.m_Level) / (aResult.m_To.m_Level - aResult.m_From.m_Level);
		}
		return true;
	}

	private static MobUnit GetConfigMobUnit(CurvePropertyData aData, int aLevel)
	{
		if (aData is MobUnitPropertyData)
		{
			return ((MobUnitPropertyData)aData).GetValue();
		}
		if (aData is FormulaPropertyData)
		{
			return ToFormula((FormulaPropertyData)aData).GetMobUnits(aLevel);
		}
		// Int and float data, and data of any other kind, go through the float reader and are
		// converted through double.
		return (MobUnit)(double)GetConfigFloat(aData, aLevel);
	}

	private static float GetConfigFloat(CurvePropertyData aData, int aLevel)
	{
		if (aData is IntPropertyData)
		{
			return ((IntPropertyData)aData).GetValue();
		}
		if (aData is FloatPropertyData)
		{
			return ((FloatPropertyData)aData).GetValue();
		}
		if (aData is MobUnitPropertyData)
		{
			return ((MobUnitPropertyData)aData).GetValue().ToFloat();
		}
		if (aData is FormulaPropertyData)
		{
			return ToFormula((FormulaPropertyData)aData).GetFloat(aLevel);
		}
		// A null entry also ends here, since every is test fails on null, so a property missing
		// from a config level reads as 0.
		return 0.0f;
	}

	private static MobFormula ToFormula(FormulaPropertyData aData)
	{
		// A fresh MobFormula is built on each call from the config's polynomial and exponential
		// terms; a null term list adds nothing.
		MobFormula formula = new MobFormula();
		if (aData.m_Polynomials != null)
		{
			aData.m_Polynomials.ForEach(tPoly => formula.Polynomials.Add(new PolynomialParameter(tPoly.m_Base, tPoly.m_Exponent)));
		}
		if (aData.m_Exponentials != null)
		{
			aData.m_Exponentials.ForEach(tExp => formula.Exponentials.Add(new ExponentParameter(tExp.m_Multiplier, tExp.m_Base)));
		}
		return formula;
	}

	private static bool Contains(List<ECurveProperty> aList, ECurveProperty aProperty)
	{
		// A config without a list for that type counts as not having the property.
		return aList != null && aList.Contains(aProperty);
	}

	#endregion
}
