/*
 * Holds one curve's per-level configuration and answers level lookups. Sort must run first: it
 * builds the level-keyed dictionary in ascending level order and has each CurveConfigLevel build
 * its own property lookup. GetCurveConfigLevel then returns either the exact level or the two
 * configured levels around the requested one. GetMaxCurveConfigLevel reads the last, highest key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CurveConfig : ScriptableObject
{
    public ECurveId m_CurveId;

    public List<CurveConfigLevel> m_CurveConfigLevels;

    public List<ECurveProperty> m_MobUnitCurveProperties;
    public List<ECurveProperty> m_IntCurveProperties;
    public List<ECurveProperty> m_FloatCurveProperties;
    public List<ECurveProperty> m_FormulaCurveProperties;

    /// <summary>
    /// Created only by Sort, and GetCurveConfigLevel and GetMaxCurveConfigLevel read it, so Sort
    /// must have run before either is called.
    /// </summary>
    private Dictionary<int, CurveConfigLevel> m_CurveConfigLevelsSortedByLevel;

    public void Sort()
    {
        m_CurveConfigLevelsSortedByLevel = new Dictionary<int, CurveConfigLevel>();
        // Inserting in ascending order is what lets the later lookups treat enumeration order as
        // level order. OrderBy is stable, so when a level appears twice, the entry later in
        // m_CurveConfigLevels is written last and wins.
        List<CurveConfigLevel> sortedLevels = m_CurveConfigLevels.OrderBy(l => l.m_Level).ToList();
        for (int i = 0; i < sortedLevels.Count; i++)
        {
            CurveConfigLevel configLevel = sortedLevels[i];
            if (m_CurveConfigLevelsSortedByLevel.ContainsKey(configLevel.m_Level))
            {
            }

            m_CurveConfigLevelsSortedByLevel[configLevel.m_Level] = configLevel;
            configLevel.Sort(this);
        }
    }

    /// <summary>
    /// Example with levels 1, 5 and 10: asking for 5 gives From = To = 5, and 7 gives From 5, To
    /// 10. Asking for 0 gives From null, To 1, and 12 gives From = To = 10. With no levels both are
    /// null and IsNull is true.
    /// </summary>
    public GetCurveConfigLevelResult GetCurveConfigLevel(int aLevel)
    {
        GetCurveConfigLevelResult result = new GetCurveConfigLevelResult();
        CurveConfigLevel curveConfigLevel = null;
        if (m_CurveConfigLevelsSortedByLevel.TryGetValue(aLevel, out curveConfigLevel))
        {
            result.m_From = curveConfigLevel;
            result.m_To = curveConfigLevel;
            return result;
        }

        CurveConfigLevel previousCurveConfigLevel = null;
        foreach (KeyValuePair<int, CurveConfigLevel> pair in m_CurveConfigLevelsSortedByLevel)
        {
            curveConfigLevel = pair.Value;
            // The first level above aLevel ends the walk, and every level visited before it was at
            // or below aLevel.
            if (curveConfigLevel.m_Level > aLevel)
            {
                result.m_From = previousCurveConfigLevel;
                result.m_To = pair.Value;
                return result;
            }
            previousCurveConfigLevel = pair.Value;
        }

        result.m_From = previousCurveConfigLevel;
        result.m_To = previousCurveConfigLevel;
        return result;
    }

    public int GetMaxCurveConfigLevel()
    {
        // An empty config reports 1 as its maximum.
        if (m_CurveConfigLevelsSortedByLevel.Count == 0)
        {
            return 1;
        }

        // The last key is the highest level because Sort inserted the levels in ascending order.
        return m_CurveConfigLevelsSortedByLevel.Keys.ElementAt(m_CurveConfigLevelsSortedByLevel.Count - 1);
    }

    public struct GetCurveConfigLevelResult
    {
        public CurveConfigLevel m_From;
        public CurveConfigLevel m_To;

        public bool IsNull()
        {
            return null == m_From && null == m_To;
        }
    }
}
