/*
 * Models a level-based scaling curve as a sum of stepped power terms multiplied by a product of
 * stepped exponential terms. Each term turns a level into the whole step floor((level - delayZero)
 * / delay). EvaluateAt computes the curve as a double, and GetInt and GetFloat convert that
 * result. GetMobUnits computes the same curve with MobUnit arithmetic, so large results keep their
 * unit scale. The + operators build a new formula from copies of the operands' lists, merging
 * exponential terms that share delay and delayZero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;

public class MobFormula 
{
    private List<PolynomialParameter> m_Polynomials;
    private List<ExponentParameter> m_Exponentials;

    public MobFormula()
    {
        m_Polynomials = new List<PolynomialParameter>();
        m_Exponentials = new List<ExponentParameter>();
    }

    public MobFormula(List<PolynomialParameter> aPolynomials)
        : this()
    {
        // Keeps the caller's list instance rather than copying it, so later edits to that list
        // change this formula; null yields an empty list.
        if (aPolynomials != null)
        {
            m_Polynomials = aPolynomials;
        }
        else
        {
            m_Polynomials = new List<PolynomialParameter>();
        }
    }

    public MobFormula(List<ExponentParameter> aExp)
        : this()
    {
        if (aExp != null)
        {
            m_Exponentials = aExp;
        }
        else
        {
            m_Exponentials = new List<ExponentParameter>();
        }
    }

    public MobFormula(List<PolynomialParameter> aPolynomials, List<ExponentParameter> aExp, int aLevel)
    {
        if (aExp != null)
        {
            m_Exponentials = aExp;
        }
        else
        {
            m_Exponentials = new List<ExponentParameter>();
        }

        if (aPolynomials != null)
        {
            m_Polynomials = aPolynomials;
        }
        else
        {
            m_Polynomials = new List<PolynomialParameter>();
        }
    }

    public List<PolynomialParameter> Polynomials { get { return m_Polynomials; } }

    public List<ExponentParameter> Exponentials { get { return m_Exponentials; } }

    public void SetPolynomials(List<PolynomialParameter> aPolys)
    {
        // Copies the items into a fresh list so the formula stops sharing the caller's list;
        // aPolys must not be null or ForEach throws.
        m_Polynomials = new List<PolynomialParameter>();
        aPolys.ForEach(tPoly => m_Polynomials.Add(tPoly));
    }

    public void SetExponentials(List<ExponentParameter> aExp)
    {
        m_Exponentials = new List<ExponentParameter>();
        aExp.ForEach(tPoly => m_Exponentials.Add(tPoly));
    }

    /// <summary>
    /// Example: a polynomial term with multiplier 2, delayZero 0, delay 1 and exponent 2, and an
    /// exponential term with multiplier 1, base 2, delayZero 0 and delay 5. At level 12 the sum is
    /// 2 * 12^2 = 288 and the exponential step is floor(12 / 5) = 2, so the result is 288 * 2^2 =
    /// 1152. With no terms at all the result is 0.
    /// </summary>
    public Double EvaluateAt(int aLevel)
    {
        double tValue = 0;

        if (m_Polynomials.Count > 0)
        {
            m_Polynomials.ForEach(tPoly => tValue += tPoly.m_Multiplier.ToFloat()*Mathf.Pow(Mathf.Floor(((float)aLevel - (float)tPoly.m_DelayZero) / tPoly.m_Delay), tPoly.m_Exponent));
        }
        else if (m_Exponentials.Count > 0)
        {
            // Starting at 1 lets a formula with only exponential terms evaluate to their product
            // instead of 0.
            tValue = 1;
        }

        m_Exponentials.ForEach(tExp => tValue *= (tExp.m_Multiplier.ToFloat() *Mathf.Pow(tExp.m_Base, Mathf.Floor(((float)aLevel - (float)tExp.m_DelayZero) / tExp.m_Delay))));

        return tValue;
    }

    public MobUnit GetMobUnits(int aLevel, bool aUseMobPow = true)
    {
        // Same calculation as EvaluateAt, but through MobUnit operators and MobPow, so results
        // beyond the float range keep their mantissa and unit.
        MobUnit tValue = new MobUnit(0, 0);

        if (m_Polynomials.Count > 0)
        {
            m_Polynomials.ForEach(tPoly => tValue += tPoly.m_Multiplier * Mathf.Pow(Mathf.Floor(((float)aLevel - (float)tPoly.m_DelayZero) / tPoly.m_Delay), tPoly.m_Exponent));
        }
        else if (m_Exponentials.Count > 0)
        {
            tValue = new MobUnit(1d, 0);
        }

        m_Exponentials.ForEach(tExp => tValue *= tExp.m_Multiplier * MobUnit.MobPow(
            (MobUnit)(double)tExp.m_Base,
            Convert.ToInt32(Mathf.Floor(((float)aLevel - (float)tExp.m_DelayZero) / tExp.m_Delay))));
        return tValue;
    }

    //This is a convenience function to convert the eval back to an int
    public int GetInt(int aLevel)
    {
        // Convert.ToInt32 rounds a double to the nearest int with halves going to even, so 2.5
        // gives 2; it throws OverflowException outside the int range.
        return Convert.ToInt32(EvaluateAt(aLevel));
    }

    //This is a convenience function to convert the eval back to a float
    public float GetFloat(int aLevel)
    {
        return (float)EvaluateAt(aLevel);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public bool Equals(MobFormula aParam)
    {
        if (Object.ReferenceEquals(aParam, null))
        {
            return false;
        }

        // Containment is checked both ways, so term order is ignored and repeats are not counted:
        // a list holding term A twice matches one holding A once.
        return Polynomials.TrueForAll(tPoly => aParam.Polynomials.Contains(tPoly)) &&
            aParam.Polynomials.TrueForAll(tPoly => Polynomials.Contains(tPoly)) &&
            Exponentials.TrueForAll(tExp => aParam.Exponentials.Contains(tExp)) &&
            aParam.Exponentials.TrueForAll(tExp => Exponentials.Contains(tExp));
    }

    public override bool Equals(object aObj)
    {
        if (aObj == null)
        {
            return false;
        }

        if (!(aObj is MobFormula))
        {
            return false;
        }

        return Equals((MobFormula)aObj);
    }

    public override string ToString()
    {
        // For polynomials P1 and P2 and one exponential E1 this yields "( + P1 + P2) * (  * E1 )".
        string output = "(";
        m_Polynomials.ForEach(tPoly => output = output + " + " + tPoly.ToString());
        output += ") * ( ";
        m_Exponentials.ForEach(tExp => output = output + " * " + tExp.ToString());
        output = output + " )";

        return output;
    }

    /// <summary>
    /// Adds Either a floor or exponential to the equation
    /// </summary>
    /// <param name="a1">left side operator</param>
    /// <param name="a2">right side operator</param>
    public static MobFormula operator +(MobFormula a1, MobFormula a2)
    {
        MobFormula lReturn = new MobFormula();

        lReturn.SetPolynomials(a1.Polynomials);
        // Each += goes through the term operators below, so a2's polynomials are appended and its
        // exponentials are merged where delay and delayZero match.
        a2.Polynomials.ForEach(tPoly => lReturn += tPoly);

        lReturn.SetExponentials(a1.Exponentials);
        a2.Exponentials.ForEach(tExp => lReturn += tExp);
        return lReturn;
    }

    public static MobFormula operator +(PolynomialParameter aP, MobFormula aF)
    {
        //Doesn't matter the order since it's just addition.
        return aF + aP;
    }

    public static MobFormula operator +(MobFormula aF, PolynomialParameter aP)
    {

        // Polynomial terms are never merged, so adding the same term twice keeps both in the sum.
        MobFormula lReturn = new MobFormula();

        //copy all the values;
        lReturn.SetPolynomials(aF.Polynomials);
        lReturn.SetExponentials(aF.Exponentials);

        bool lSet = false;

        //if it doesn't match anything simple add it to the set.
        if (!lSet)
        {
            lReturn.Polynomials.Add(aP);
        }

        return lReturn;
    }

    public static MobFormula operator +(ExponentParameter aP, MobFormula aF)
    {
        //Doesn't matter the order since it's just addition.
        return aF + aP;
    }

    public static MobFormula operator +(MobFormula aF, ExponentParameter aP)
    {

        MobFormula lReturn = new MobFormula();

        //copy all the values;
        lReturn.SetPolynomials(aF.Polynomials);
        lReturn.SetExponentials(aF.Exponentials);

        bool lSet = false;

        for (int i = 0; i < lReturn.Exponentials.Count; i++)
        {
            // Terms with equal delay and delayZero share the step n, and m1 * b1^n * m2 * b2^n =
            // (m1 * m2) * (b1 * b2)^n. So multiplier 2 with base 3, combined with multiplier 5
            // with base 4, becomes multiplier 10 with base 12. Only the first match is merged.
            if (aP.m_Delay == lReturn.Exponentials[i].m_Delay &&
                aP.m_DelayZero == lReturn.Exponentials[i].m_DelayZero)
            {
                lSet = true;
                ExponentParameter tOld = lReturn.Exponentials[i];
                lReturn.Exponentials[i] = new ExponentParameter(tOld.m_Multiplier * aP.m_Multiplier, tOld.m_Base * aP.m_Base, tOld.m_Delay, tOld.m_DelayZero);
                break;
            }
        }

        //if it doesn't match anything simple add it to the set.
        if (!lSet)
        {
            lReturn.Exponentials.Add(aP);
        }

        return lReturn;
    }

    public static MobFormula operator -(MobFormula a1)
    {
        // Base 1 keeps the factor at -1 for every step, so the whole result is negated. An
        // existing term with delay 1 and delayZero 0 absorbs it instead, by having its multiplier
        // negated.
        return a1 + new ExponentParameter(-1f, 1f, 1, 0);
    }

    public static bool operator ==(MobFormula a1, MobFormula a2)
    {
        // If both are null, or both are same instance, return true.
        if (Object.ReferenceEquals(a1, null))
        {
            // A null right operand with a non-null left one reaches Equals(MobFormula), which
            // returns false.
            return Object.ReferenceEquals(a2, null);
        }

        // Return true if the fields match:
        return a1.Equals(a2);
    }

    public static bool operator !=(MobFormula a1, MobFormula a2)
    {
        return !(a1 == a2);
    }
}
