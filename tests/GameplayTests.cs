// The gameplay core's rules that need no level: the curves' values per level (formulas and configs).
using UnityEngine;
using Xunit;

// The formula rules: the values of the curves per level, from FactoryFormula's formulas and the
// curve configs (Resources/Configs/Curves), as FormulaManager gives them.
public class FormulaTests : EngineTest
{
	private readonly FormulaManager m_Formulas;

	public FormulaTests()
	{
		m_Formulas = new GameObject("FormulaManager").AddComponent<FormulaManager>();
	}

	private double MobJuice(int aFaceLevel)
	{
		return (double)m_Formulas.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, aFaceLevel);
	}

	[Fact]
	public void AMobHoldsTenJuiceOnTheFirstFaceThenGrowsEachFaceAndJumpsEverySixFaces()
	{
		Assert.Equal(10.0, MobJuice(1), 3);
		Assert.Equal(1.2, MobJuice(2) / MobJuice(1), 3);
		Assert.Equal(1.2, MobJuice(6) / MobJuice(5), 3);
		Assert.Equal(1.2 * 1.6666666, MobJuice(7) / MobJuice(6), 3);
		Assert.Equal(10.0 / 1.2, MobJuice(0), 3);
	}

	[Fact]
	public void TheFormulaOfTheHighestStartingLevelNotAboveTheLevelHolds()
	{
		Assert.Equal(100.0, (double)m_Formulas.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 1), 3);
		Assert.Equal(500.0, (double)m_Formulas.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 2), 3);
		Assert.True((double)m_Formulas.GetMobUnitValue(ECurveId.OBJECTIVE, ECurveProperty.JUICE, 3) > 500.0);
		Assert.Equal(10.0, (double)m_Formulas.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.DAMAGE, 1), 3);
		Assert.Equal(1, m_Formulas.GetIntValue(ECurveId.OBJECTIVE, ECurveProperty.DURATION, 0));
	}

	[Fact]
	public void ACurveConfigInterpolatesBetweenItsLevelsAndKeepsItsEndValuesBeyondThem()
	{
		Assert.Equal(4.0f, m_Formulas.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, 0), 3);
		Assert.Equal(4.0f - 4.0f / 9.0f, m_Formulas.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, 5), 3);
		Assert.Equal(1.5f, m_Formulas.GetFloatValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN, 80), 3);
		Assert.Equal(60.0 + (2400.0 - 60.0) * 4 / 9, (double)m_Formulas.GetMobUnitValue(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.DAMAGE, 5), 1);
		Assert.Equal(50, m_Formulas.GetCurveMaxLevel(ECurveId.PROXIMITY_MINE_MONSTER));
		Assert.Equal(FormulaManager.MAX_FORMULA_LEVEL, m_Formulas.GetCurveMaxLevel(ECurveId.MOB));
	}

	[Fact]
	public void ACurveHasThePropertiesOfItsFormulasAndOfItsConfig()
	{
		Assert.True(m_Formulas.HasProperty(ECurveId.FINGER, ECurveProperty.DAMAGE));
		Assert.True(m_Formulas.HasProperty(ECurveId.PROXIMITY_MINE_MONSTER, ECurveProperty.COOLDOWN));
		Assert.False(m_Formulas.HasProperty(ECurveId.FINGER, ECurveProperty.COOLDOWN));
		Assert.Equal(MobUnit.ZERO, m_Formulas.GetMobUnitValue(ECurveId.FINGER, ECurveProperty.COOLDOWN, 3));
	}
}
