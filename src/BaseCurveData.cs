/*
 * A plain class that holds a single public integer level field.
 */
using UnityEngine;

public class BaseCurveData
{
    public int m_Level;
}
