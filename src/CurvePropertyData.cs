/*
 * Defines the serializable records a curve level holds: an abstract base carrying the
 * ECurveProperty key, and subclasses that each add a typed m_Value. Each subclass's GetValue
 * returns its stored m_Value unchanged.
 */
using System;
using System.Collections.Generic;

[Serializable]
public abstract class CurvePropertyData
{
    /// <summary>
    /// CurveConfigLevel.Sort files the record under this key, and entries sharing it overwrite each
    /// other there.
    /// </summary>
    public ECurveProperty m_Type;

    protected CurvePropertyData()
    {
    }
}

[Serializable]
public class MobUnitPropertyData : CurvePropertyData
{
    public MobUnit m_Value;

    public MobUnitPropertyData()
    {
    }

    public MobUnit GetValue()
    {
        return m_Value;
    }
}

[Serializable]
public class IntPropertyData : CurvePropertyData
{
    public int m_Value;

    public IntPropertyData()
    {
    }

    public int GetValue()
    {
        return m_Value;
    }
}

[Serializable]
public class FloatPropertyData : CurvePropertyData
{
    public float m_Value;

    public FloatPropertyData()
    {
    }

    public float GetValue()
    {
        return m_Value;
    }
}

[Serializable]
public class FormulaPropertyData : CurvePropertyData
{
    public List<PolynomialParameterData> m_Polynomials;
    public List<ExponentialParam>  m_Exponentials;

    /// <summary>
    /// FormulaPropertyData.GetValue returns this list, not m_Polynomials.
    /// </summary>
    public List<PolynomialParameterData> m_Value;

    public FormulaPropertyData()
    {
    }

    public List<PolynomialParameterData> GetValue()
    {
        return m_Value;
    }
}

[Serializable]
public class PolynomialParameterData
{
    public float m_Base;
    public float m_Exponent;

    public float m_Value;

    public PolynomialParameterData()
    {
    }

    public float GetValue()
    {
        return m_Value;
    }
}

[Serializable]
public class ExponentialParam
{
    public float m_Base;
    public float m_Multiplier;

    public float m_Value;

    public ExponentialParam()
    {
    }

    public float GetValue()
    {
        return m_Value;
    }
}
