/*
 * Holds a list of wave integers, preallocated to the given capacity.
 */
using System.Collections.Generic;
using UnityEngine;

public class SavedWaves
{
    public List<int> m_Waves;

    public SavedWaves(int aCapacity)
    {
        m_Waves = new List<int>(aCapacity);
    }
}
