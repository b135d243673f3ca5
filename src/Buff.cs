/*
 * Serializable record linking a buff's curve to the curve property it modifies.
 */
using System;

[Serializable]
public class Buff
{
	public EBuff m_BuffType;
	public ECurveId m_CurveId;
	public ECurveId m_AffectedCurveId;
	public ECurveProperty m_AffectedCurveProperty;
}
