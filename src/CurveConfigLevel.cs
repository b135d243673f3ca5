/*
 * Stores one level's property values in four typed lists and, once Sort has run, serves them
 * through a single lookup keyed by ECurveProperty. Sort copies every entry of the four lists into
 * that dictionary. GetCurvePropertyData returns the base type, which callers must cast to the
 * matching subclass.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CurveConfigLevel
{
    public int m_Level;

    public List<MobUnitPropertyData> m_MobUnitPropertyDatas;
    public List<IntPropertyData> m_IntPropertyDatas;
    public List<FloatPropertyData> m_FloatPropertyDatas;
    public List<FormulaPropertyData> m_FormulaPropertyDatas;

    private Dictionary<ECurveProperty, CurvePropertyData> m_CurvePropertyDatasSortedByCurveProperty;

    public void Sort(CurveConfig aParent)
    {
        // Rebuilt from scratch on each call, so repeated Sort calls keep no stale entries.
        m_CurvePropertyDatasSortedByCurveProperty = new Dictionary<ECurveProperty, CurvePropertyData>();

        // The lists are merged in the order mob unit, int, float, formula. If two entries share an
        // m_Type the later one overwrites the earlier, so a formula entry replaces an int entry
        // for the same property.
        for (int i = 0; i < m_MobUnitPropertyDatas.Count; i++)
        {
            MobUnitPropertyData data = m_MobUnitPropertyDatas[i];
            if (m_CurvePropertyDatasSortedByCurveProperty.ContainsKey(data.m_Type))
            {
            }

            m_CurvePropertyDatasSortedByCurveProperty[data.m_Type] = (CurvePropertyData)data;
        }

        for (int i = 0; i < m_IntPropertyDatas.Count; i++)
        {
            IntPropertyData data = m_IntPropertyDatas[i];
            if (m_CurvePropertyDatasSortedByCurveProperty.ContainsKey(data.m_Type))
            {
            }

            m_CurvePropertyDatasSortedByCurveProperty[data.m_Type] = (CurvePropertyData)data;
        }

        for (int i = 0; i < m_FloatPropertyDatas.Count; i++)
        {
            FloatPropertyData data = m_FloatPropertyDatas[i];
            if (m_CurvePropertyDatasSortedByCurveProperty.ContainsKey(data.m_Type))
            {
            }

            m_CurvePropertyDatasSortedByCurveProperty[data.m_Type] = (CurvePropertyData)data;
        }

        for (int i = 0; i < m_FormulaPropertyDatas.Count; i++)
        {
            FormulaPropertyData data = m_FormulaPropertyDatas[i];
            if (m_CurvePropertyDatasSortedByCurveProperty.ContainsKey(data.m_Type))
            {
            }

            m_CurvePropertyDatasSortedByCurveProperty[data.m_Type] = (CurvePropertyData)data;
        }
    }

    public CurvePropertyData GetCurvePropertyData(ECurveProperty aCurveProperty)
    {
        // Returns null for a property this level does not define. The dictionary exists only after
        // Sort has run.
        if (m_CurvePropertyDatasSortedByCurveProperty.ContainsKey(aCurveProperty))
        {
            return m_CurvePropertyDatasSortedByCurveProperty[aCurveProperty];
        }
        return null;
    }
}
