/*
 * Defines still-frame entries as a list of images plus localization pairs. A ScriptableObject
 * looks an entry up by its EStillframe id with a linear scan and returns the first match, or null
 * when none matches.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

[System.Serializable]
public class StillframeDefinition
{
    public string m_Id;

    public EStillframe m_StillframeId;
    public List<RData> m_ImageList;
    public LocalizationPair[] m_Loc;

    /// <summary>
    /// Returns one localized string per m_Loc entry. When m_Loc is null or empty, it returns one
    /// empty string per image instead: three images and no m_Loc give three empty strings. In that
    /// case m_ImageList must be non-null.
    /// </summary>
    public string[] GetText()
    {
        if (m_Loc != null && m_Loc.Length > 0)
        {
            string[] result = new string[m_Loc.Length];
            for (int i = 0; i < m_Loc.Length; i++)
            {
                result[i] = MonoSingleton<LocManager>.Instance.GetString(m_Loc[i].section.ToString(), m_Loc[i].id);
            }
            return result;
        }
        else
        {
            string[] result = new string[m_ImageList.Count];
            for (int i = 0; i < m_ImageList.Count; i++)
            {
                result[i] = string.Empty;
            }
            return result;
        }
    }
}

public class StillframeConfig : ScriptableObject
{
    public List<StillframeDefinition> m_StillframeDefinition;

    public StillframeDefinition GetStillframeDefById(EStillframe aId)
    {
        for (int i = 0; i < m_StillframeDefinition.Count; ++i)
        {
            if (m_StillframeDefinition[i].m_StillframeId == aId)
            {
                return m_StillframeDefinition[i];
            }
        }
        return null;
    }
}
