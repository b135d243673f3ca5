/*
 * Tracks which monster types have had their finger hint shown, and runs at most one hint at a
 * time. UpdateTutosToShow picks the first listed object that is flagged for a hint and whose type
 * is not yet recorded, then runs an FTUEInterractionTuto on it. When that tuto reports completion,
 * the type is recorded and the manager saves. It never runs through the manager's queue, since
 * StartFTUE and the over-callbacks do nothing.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class FTUEMonster : UnityBehaviour, FTUE
{
	FTUEInterractionTuto m_InterractionTuto = null;
	readonly List<string> m_ShownMonsters = new List<string>();

	public FTUEMonster()
	{
	}

	/// <summary>
	/// Compares a plain count with the upgrade manager's total, so OnFingerTutoComplete skipping
	/// duplicates keeps this test meaningful.
	/// </summary>
	public bool IsComplete
	{
		// only complete when all monsters seen
        get { return (m_ShownMonsters.Count >= MonoSingleton<UpgradeManager>.Instance.TotalMonsterCount); }
	}

	public bool IsEarlyGameFtue { get { return false; } }

	public void Save(BinaryWriter aWriter)
	{
		aWriter.Write(m_ShownMonsters.Count);
		for (int i = 0; i < m_ShownMonsters.Count; i++)
		{
			aWriter.Write(m_ShownMonsters[i]);
		}
	}

	public void Load(BinaryReader aReader, int aVersion)
	{
		// Appends to the list rather than replacing it, relying on the reset FTUEManager.Init
		// performs before loading.
		int count = aReader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			m_ShownMonsters.Add(aReader.ReadString());
		}
		m_ShownMonsters.Sort();
	}

	public void ResetGame()
	{
		m_ShownMonsters.Clear();
		m_InterractionTuto = null;
	}

	public void OnGameManagersCreated()
	{

	}

	public void StartFTUE()
	{
	}

	public void RegisterOnFTUEOver(Action<FTUE> aCallback)
	{
	}

	public void UnregisterOnFTUEOver(Action<FTUE> aCallback)
	{
	}

	void OnFingerTutoComplete()
	{
		// Types are stored in the enum's string form, the same strings Save writes and Load reads
		// back.
		string l_MobType = m_InterractionTuto.m_TargetingObj.m_ObjectType.ToString();
		if (!m_ShownMonsters.Contains(l_MobType))
		{
			m_ShownMonsters.Add(l_MobType);
		}
		m_InterractionTuto.m_OnComplete -= OnFingerTutoComplete;
		m_InterractionTuto = null;
        FTUEManager.Instance.Save();
    }

    public void UpdateTutosToShow(List<InterractiveObject> aInterractiveObject)
	{
        if (m_InterractionTuto == null || // Start a tuto on : A new object
            m_InterractionTuto.m_Completed  ) // End of a tuto triggered a new tuto
        {
            foreach(InterractiveObject l_InterractiveObject in aInterractiveObject)
            {
                if(l_InterractiveObject.m_ShowFingerTuto && !m_ShownMonsters.Contains(l_InterractiveObject.m_ObjectType.ToString()))
                {
					m_InterractionTuto = new FTUEInterractionTuto();
					m_InterractionTuto.m_OnComplete += OnFingerTutoComplete;
					m_InterractionTuto.StepStart(l_InterractiveObject);
                    break;
                }
            }
        }
        else
        {
        }
	}
}
