/*
 * Stores a number as a mantissa m_Value and a unit index m_Unit, worth m_Value * 1000^m_Unit,
 * which reaches far past the double range and prints with a short suffix. The constructor
 * normalizes with UpdateUnitScale, and every operator that returns a MobUnit goes through it.
 * Normalizing keeps the mantissa in [1, 1000) in absolute value unless unit 0 or MAX_UNIT stops
 * it. The first constructor call starts a background thread that fills the static suffix table
 * used by ToString. All ToString calls share one static StringBuilder.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Threading;

[System.Serializable]
public struct MobUnit
{
    public const double MIN_VALUE = 0;
    public const double MAX_VALUE = 1000;
    public const UInt16 MIN_UNIT = 0;
    public const UInt16 MAX_UNIT = 18277;
    [SerializeField]
    private double m_Value;
    [SerializeField]
    private int m_Unit;

    private static readonly string[] LETTERS = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", 
        "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };

    //NEW... This activates the NEW letters system. 
    private static bool NEW_LETTERS_ON = true;

    /// <summary>
    /// With NEW_LETTERS_ON these suffixes take units 0 to 2 and single letters start at unit 3, so
    /// unit 3 prints as a.
    /// </summary>
    private static readonly string[] NEW_LETTERS = new string[] { "mL", "L", "kL" };


    public MobUnit(double aValue, int aUnit = 0)
    {
        // Only starts the loading thread and does not wait for it; m_IsLoaded turns true when the
        // thread finishes.
        if (!m_IsLoaded)
        {
            LoadLetters();
        }

        m_Value = aValue;
        m_Unit = aUnit;

        if (aValue < -MAX_VALUE || aValue > MAX_VALUE)
        {
            while (aValue > MAX_VALUE)
            {
                aValue /= MAX_VALUE;
                aUnit++;
            }
        }

        // Example: new MobUnit(2500000) becomes 2500 at unit 1 and then 2.5 at unit 2.
        UpdateUnitScale(ref m_Value, ref m_Unit);
    }


    // "Hidden" string conversion implementation.
    private static bool m_IsLoaded = false;
    private static string[] m_StartLetters = new string[] { string.Empty };
    /// <summary>
    /// Holds the three NEW_LETTERS suffixes plus 26 + 676 + 17576 letter combinations. NEW_LETTERS
    /// is declared above this field because static initializers run in textual order and its Length
    /// is read here.
    /// </summary>
    private static string[] m_Letters = new string[18278 + NEW_LETTERS.Length];
    private static Thread m_LoadingThread = null;
    private static System.Text.StringBuilder m_MobUnitBuilder = new StringBuilder(255);

    /// <summary>
    /// Indices 3 to 28 hold a to z, 29 to 704 hold aa to zz and 705 to 18280 hold aaa to zzz, with
    /// the last letter changing fastest. For example, index 29 + 1 * 26 + 2 = 57 is bc.
    /// </summary>
    private static void LoadLettersThread()
    {
        if (NEW_LETTERS_ON == true)
        {
            m_StartLetters = NEW_LETTERS;
        }

        for (int i = 0; i < m_StartLetters.Length; i++)
        {
            m_Letters[i] = m_StartLetters[i];
        }

        for (int i = 0; i < 26; i++)
        {
            m_Letters[i + m_StartLetters.Length] = LETTERS[i] + "";
        }

        for (int j = 0; j < 26; j++)
        {
            for (int i = 0; i < 26; i++)
            {
                m_Letters[j + (i * 26) + 26 + m_StartLetters.Length] = LETTERS[i] + LETTERS[j];
            }
        }

        for (int k = 0; k < 26; k++)
        {
            for (int j = 0; j < 26; j++)
            {
                for (int i = 0; i < 26; i++)
                {
                    m_Letters[k + (j * 26) + (i * 26 * 26) + 702 + m_StartLetters.Length] = LETTERS[i] + LETTERS[j] + LETTERS[k];
                }
            }
        }

        m_IsLoaded = true;
    }

    private static void LoadLetters()
    {
        // The thread reference stops a second thread from starting while the first is still
        // filling the table.
        if (m_IsLoaded == false && m_LoadingThread == null)
        {
            m_LoadingThread = new Thread(LoadLettersThread);
            m_LoadingThread.Start();
        }
    }

    // End "Hidden" string conversion implementation.

    // Other hidden stuff
    public static MobUnit ZERO = new MobUnit(0, 0);

    // Other hidden stuff end.

    //GUI like property impl.

    public double Value
    {
        get
        {
            return m_Value;
        }
    }

    public int Unit
    {
        get
        {
            return this.m_Unit;
        }
    }

    //End GUI like property impl.

    private static void UpdateUnitScale(ref double aValue, ref int aUnit)
    {
        // Example: 0.002 at unit 2 becomes 2 at unit 1, while 0.5 at unit 0 stays as it is. Zero
        // at any unit falls to unit 0, since multiplying keeps it below 1.
        if (aValue >= 0)
        {
            while (aValue >= MAX_VALUE)
            {
                if (aUnit != MAX_UNIT)
                {
                    aValue = aValue / MAX_VALUE;
                    aUnit = aUnit + 1;
                }
                else
                {
                    break;
                }
            }

            while (aValue < MIN_VALUE + 1)
            {
                if (aUnit != MIN_UNIT)
                {
                    aValue = aValue * MAX_VALUE;
                    aUnit = aUnit - 1;
                }
                else
                {
                    break;
                }
            }
        }
        else if (aValue < 0)
        {
            while (aValue <= -(MAX_VALUE))
            {
                if (aUnit != MAX_UNIT)
                {
                    aValue = aValue / MAX_VALUE;
                    aUnit = aUnit + 1;
                }
                else
                {
                    break;
                }
            }

            while (aValue > -(MIN_VALUE + 1))
            {
                if (aUnit != MIN_UNIT)
                {
                    aValue = aValue * MAX_VALUE;
                    aUnit = aUnit - 1;
                }
                else
                {
                    break;
                }
            }
        }
    }

    private static MobUnit UpdateUnitScale(double aValue, int aUnit)
    {
        UpdateUnitScale(ref aValue, ref aUnit);
        return new MobUnit(aValue, aUnit);
    }

    private int UnitWithSign()
    {
        // Zero counts as negative here, but zero is normalized to unit 0, so its signed unit is 0
        // either way.
        int lValueSign = m_Value > 0 ? 1 : -1;
        return m_Unit * lValueSign;
    }

    public static MobUnit Min(MobUnit a1, MobUnit a2)
    {
        if (a1 < a2)
        {
            return a1;
        }
        else
        {
            return a2;
        }
    }

    public static MobUnit Max(MobUnit a1, MobUnit a2)
    {
        if (a1 > a2)
        {
            return a1;
        }
        else
        {
            return a2;
        }
    }

    public static MobUnit MobPow(float aBase, int aExp)
    {
        // Bases under 10 with exponents under 200 go straight to Math.Pow, which also covers
        // negative exponents there, so MobPow(2, -1) is 0.5. Past that shortcut, a negative
        // exponent gives 0.
        if (aBase < 10 && aExp < 200)
        {
            return (MobUnit)System.Math.Pow(aBase, aExp);
        }

        if (aExp < 0)
        {
            return (MobUnit)0;
        }

        if (aExp == 0)
        {
            return (MobUnit)1;
        }

        if (aBase == 0)
        {
            return (MobUnit)0;
        }

        if (aBase == 1)
        {
            return (MobUnit)1;
        }

        // Squaring recurses on base * base with half the exponent and multiplies one base back in
        // for odd exponents: 12^5 = 12 * 144^2 = 12 * 20736 = 248832, held as 248.832 at unit 1.
        if (aExp % 2 == 0)
        {
            return MobUnit.MobPow(new MobUnit(aBase * aBase, 0), aExp / 2);
        }
        else
        {
            return aBase * MobUnit.MobPow(new MobUnit(aBase * aBase, 0), aExp / 2);
        }
    }

    public static MobUnit MobPow(MobUnit aBase, int aExp)
    {
        // MIN_UNIT + 10 is 10, so the Math.Pow shortcut covers bases below 10 at unit 0 with
        // exponents under 200.
        if (aBase.Unit == MIN_UNIT && aBase.Value < MIN_UNIT + 10 && aExp < 200)
        {
            return (MobUnit)System.Math.Pow(aBase.Value, aExp);
        }

        if (aExp < 0)
        {
            return (MobUnit)0;
        }

        if (aExp == 0)
        {
            return (MobUnit)1;
        }

        if (aBase.Value == 0)
        {
            return (MobUnit)0;
        }

        if (aExp % 2 == 0)
        {
            // Each squaring multiplies mantissas and adds units, so the power grows in the unit
            // instead of overflowing a double.
            return MobUnit.MobPow(aBase * aBase, aExp / 2);
        }
        else
        {
            return aBase * MobUnit.MobPow(aBase * aBase, aExp / 2);
        }
    }

    public override int GetHashCode()
    {
        return this.m_Value.GetHashCode() ^ this.m_Unit.GetHashCode();
    }

    public bool Equals(MobUnit aMobInt)
    {
        // Mantissas are compared exactly, so two values that differ only by rounding are unequal;
        // GetHashCode uses the same two fields.
        return aMobInt.m_Value.Equals(this.m_Value) && aMobInt.m_Unit == this.m_Unit;
    }

    public override bool Equals(object aObj)
    {
        if (aObj == null)
        {
            return false;
        }

        if (!(aObj is MobUnit))
        {
            return false;
        }

        return this.Equals((MobUnit)aObj);
    }

    public static MobUnit Lerp(MobUnit aFrom, MobUnit aTo, float aTime)
    {
        // aTime is clamped to [0, 1]: going from 100 to 300 at 0.25 gives 100 + 200 * 0.25 = 150,
        // and 1.5 gives 300.
        MobUnit tDelta = aTo - aFrom;

        //Verbose for debugging convenience :)
        MobUnit scaledValue = tDelta * Mathf.Clamp01(aTime);
        MobUnit retVal = aFrom + scaledValue;

        return retVal;
    }

    public override string ToString()
    {
        m_MobUnitBuilder.Length = 0;
        // The format prints two decimals, so 2.5 at unit 2 gives 2.50kL.
        m_MobUnitBuilder.Append(m_Value.ToString("##0.00"));
        m_MobUnitBuilder.Append(m_Letters[this.m_Unit]);
        string tStr = m_MobUnitBuilder.ToString();
        return tStr;
    }

    public static bool IsVisuallyDifferent(MobUnit? aOldValue, MobUnit aNewValue)
    {
        if (aOldValue == null)
        {
            return true;
        }
        if (aOldValue.Value.Unit != aNewValue.Unit)
        {
            return true;
        }
        if (aOldValue.Value.Unit == aNewValue.Unit)
        {
            // Decided by the stored unit and mantissa, not by the printed text, so 2.501 and 2.502
            // count as different.
            return aOldValue.Value.Value != aNewValue.Value;
        }

        return false;
    }

    public string ToCompareString()
    {
        // Example: 2.5 at unit 4 gives "2.50b vs. 2.50 e+12".
        string lStr = this.ToString() + " vs. ";
        if (m_Unit < NEW_LETTERS.Length)
        {
            lStr += string.Format("{0}{1}", m_Value.ToString("##0.00"), NEW_LETTERS[m_Unit]);
        }
        else
        {
            lStr += m_Value.ToString("##0.00") + " e+" + m_Unit * 3;
        }
        return lStr;
    }

    public float ToFloat()
    {
        // Float tops out near 3.4e38 and 1000^13 is 1e39, so from unit 13 upward the result is
        // infinity.
        return (float)m_Value * Mathf.Pow(1000, m_Unit);
    }

    public static explicit operator double(MobUnit aValue)
    {
        // Double tops out near 1.8e308, so from unit 103 upward the power alone overflows to
        // infinity.
        return aValue.m_Value * Math.Pow(1000, aValue.m_Unit);
    }

    public static implicit operator MobUnit(double aValue)
    {
        return UpdateUnitScale(aValue, 0);
    }

    public static MobUnit operator +(MobUnit a1, MobUnit a2)
    {
        // lSmaller ends up as the operand with the larger unit (a1 when the units are equal), and
        // the other mantissa is divided by 1000 per unit of difference. So 2.5 at unit 2 plus 500
        // at unit 1 gives 2.5 + 0.5 = 3 at unit 2.
        MobUnit lSmaller = a1;
        MobUnit lHigher = a2;
        if (a2.m_Unit > a1.m_Unit)
        {
            lSmaller = a2;
            lHigher = a1;
        }

        double lValue = lSmaller.m_Value;
        int lUnit = lSmaller.m_Unit;

        double lNormal = lHigher.m_Value;
        int lOtherUnit = lHigher.m_Unit;

        int lUnitDiff = lUnit - lOtherUnit;
        lNormal /= Math.Pow(MAX_VALUE, lUnitDiff);

        lValue += lNormal;
        return UpdateUnitScale(lValue, lUnit);
    }

    public static MobUnit operator -(MobUnit a1, MobUnit a2)
    {
        MobUnit lSmaller = a1;
        MobUnit lHigher = a2;
        if (a2.m_Unit > a1.m_Unit)
        {
            lSmaller = a2;
            lHigher = a1;
        }

        double lValue = lSmaller.m_Value;
        int lUnit = lSmaller.m_Unit;

        double lNormal = lHigher.m_Value;
        int lOtherUnit = lHigher.m_Unit;

        int lUnitDiff = lUnit - lOtherUnit;
        lNormal /= Math.Pow(MAX_VALUE, lUnitDiff);

        // Both branches yield a1 - a2. So 3 at unit 2 minus 500 at unit 1 is 2.5 at unit 2, and
        // 500 at unit 1 minus 3 at unit 2 is 0.5 - 3 = -2.5 at unit 2.
        if (lSmaller == a1)
        {
            lValue -= lNormal;
            return UpdateUnitScale(lValue, lUnit);
        }
        else
        {
            lNormal -= lValue;
            return UpdateUnitScale(lNormal, lUnit);
        }
    }

    public static MobUnit operator -(MobUnit a1)
    {
        return new MobUnit(-a1.m_Value, a1.m_Unit);
    }

    public static MobUnit operator *(MobUnit a1, MobUnit a2)
    {
        // 2.5 at unit 2 times 400 at unit 1 is 1000 at unit 3, which is normalized to 1 at unit 4.
        return UpdateUnitScale(a1.Value * a2.Value, a1.Unit + a2.Unit);
    }

    /// <summary>
    /// Returns a plain double ratio after the same rescaling as operator +, so 3 at unit 2 over 500
    /// at unit 1 is 3 / 0.5 = 6. A zero divisor gives infinity signed by the dividend, and 0 / 0
    /// gives positive infinity.
    /// </summary>
    public static double operator /(MobUnit a1, MobUnit a2)
    {
        MobUnit lSmaller = a1;
        MobUnit lHigher = a2;
        if (a2.m_Unit > a1.m_Unit)
        {
            lSmaller = a2;
            lHigher = a1;
        }

        double lValue = lSmaller.m_Value;
        int lUnit = lSmaller.m_Unit;

        double lNormal = lHigher.m_Value;
        int lOtherUnit = lHigher.m_Unit;

        int lUnitDiff = lUnit - lOtherUnit;
        lNormal /= Math.Pow(MAX_VALUE, lUnitDiff);

        if (lSmaller == a1)
        {
            if (lNormal == 0)
            {
                return (lValue >= 0) ? double.PositiveInfinity : double.NegativeInfinity;
            }

            lValue /= lNormal;

            return lValue;
        }
        else
        {
            if (lValue == 0)
            {
                return (lNormal >= 0) ? double.PositiveInfinity : double.NegativeInfinity;
            }

            lNormal /= lValue;
            return lNormal;
        }
    }

    public static MobUnit operator *(MobUnit a1, float a2)
    {
        double lValue = a1.m_Value * a2;
        int lUnit = a1.m_Unit;

        float lFloat = Mathf.Abs(a2);
        if (lFloat > 0.0 && lFloat < 1.0)
        {
            lUnit = lUnit > MAX_UNIT ? MAX_UNIT : lUnit;
        }

        return UpdateUnitScale(lValue, lUnit);
    }

    public static MobUnit operator *(float a1, MobUnit a2)
    {
        return a2 * a1;
    }

    public static MobUnit operator /(MobUnit a1, double a2)
    {
        double lValue = a1.m_Value / a2;
        // 2 at unit 1 divided by 4 is 0.5 at unit 1, which rescales to 500 at unit 0.
        return UpdateUnitScale(lValue, a1.m_Unit);
    }


    public static MobUnit operator /(double a1, MobUnit a2)
    {
        // The MobUnit division yields a double, which the implicit conversion turns back into a
        // MobUnit at unit 0 and normalizes.
        return (MobUnit)a1 / a2;
    }

    public static bool operator >(MobUnit a1, MobUnit a2)
    {
        // Signed units decide first: 5 at unit 2 beats 999 at unit 1, while -5 at unit 2 is below
        // -999 at unit 1.
        if (a1.UnitWithSign() > a2.UnitWithSign())
        {
            return true;
        }

        if (a1.m_Unit == a2.m_Unit && a1.m_Value > a2.m_Value)
        {
            return true;
        }

        return false;
    }

    public static bool operator <(MobUnit a1, MobUnit a2)
    {
        if (a1.UnitWithSign() < a2.UnitWithSign())
        {
            return true;
        }

        if (a1.m_Unit == a2.m_Unit && a1.m_Value < a2.m_Value)
        {
            return true;
        }

        return false;
    }

    public static bool operator >=(MobUnit a1, MobUnit a2)
    {
        return a1 > a2 || a1 == a2;
    }

    public static bool operator <=(MobUnit a1, MobUnit a2)
    {
        return a1 < a2 || a1 == a2;
    }

    public static bool operator ==(MobUnit a1, MobUnit a2)
    {
        return a1.Equals(a2);
    }

    public static bool operator !=(MobUnit a1, MobUnit a2)
    {
        return !(a1 == a2);
    }
}
