/*
 * Holds the four numbers of one exponential term; the float constructor widens the multiplier to
 * MobUnit through double and defers to the main one, and ToString prints the term as text.
 */
using System;

/// <summary>
/// An exponential term of a MobFormula: m_Multiplier * m_Base ^ floor((level - m_DelayZero) / m_Delay).
/// </summary>
[Serializable]
public class ExponentParameter
{
	public MobUnit m_Multiplier;
	public float m_Base;
	public int m_Delay;
	public int m_DelayZero;

	/// <summary>
	/// With the default delay 1 and offset 0, the exponent is the level itself.
	/// </summary>
	public ExponentParameter(MobUnit aMultiplier, float aBase, int aDelay = 1, int aDelayZero = 0)
	{
		m_Multiplier = aMultiplier;
		m_Base = aBase;
		m_Delay = aDelay;
		m_DelayZero = aDelayZero;
	}

	public ExponentParameter(float aMultiplier, float aBase, int aDelay = 1, int aDelayZero = 0)
		: this((MobUnit)(double)aMultiplier, aBase, aDelay, aDelayZero)
	{
	}

	public override string ToString()
	{
		return m_Multiplier.ToString() + " * " + m_Base + "^((x - " + m_DelayZero + ") / " + m_Delay + ")";
	}
}
