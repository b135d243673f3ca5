/*
 * Stores one term's four numbers for serialization; the float constructor feeds the MobUnit one,
 * and ToString writes the term with x for the level.
 */
using System;

/// <summary>
/// A polynomial term of a MobFormula: m_Multiplier * floor((level - m_DelayZero) / m_Delay) ^ m_Exponent.
/// </summary>
[Serializable]
public class PolynomialParameter
{
	public MobUnit m_Multiplier;
	public float m_Exponent;
	public int m_Delay;
	public int m_DelayZero;

	public PolynomialParameter(MobUnit aMultiplier, float aExponent, int aDelay = 1, int aDelayZero = 0)
	{
		m_Multiplier = aMultiplier;
		m_Exponent = aExponent;
		m_Delay = aDelay;
		m_DelayZero = aDelayZero;
	}

	/// <summary>
	/// The float widens exactly to double before the cast to MobUnit.
	/// </summary>
	public PolynomialParameter(float aMultiplier, float aExponent, int aDelay = 1, int aDelayZero = 0)
		: this((MobUnit)(double)aMultiplier, aExponent, aDelay, aDelayZero)
	{
	}

	public override string ToString()
	{
		return m_Multiplier.ToString() + " * ((x - " + m_DelayZero + ") / " + m_Delay + ")^" + m_Exponent;
	}
}
