/*
 * Timed perk that adds each buff in m_BuffList as a temporary buff at the current face level when
 * it starts. It removes them all when it stops or is disposed.
 */
using System.Collections.Generic;

using FrimaEngine;

public class BuffPerk : TimedDurationPerk
{
	#region Fields
	public List<Buff> m_BuffList;
	#endregion
	#region Methods
	#region Public
	public override void Dispose()
	{
		// Removal is skipped when BuffManager has no instance; the base teardown runs either way.
		if (BuffManager.IsInstantiated)
		{
			for (var i = 0; i < m_BuffList.Count; ++i)
			{
				BuffManager.Instance.RemoveTemporaryBuff(m_BuffList[i]);
			}
		}

		base.Dispose();
	}
	#endregion
	#region Protected
	protected override void StartPerk()
	{
		for (var i = 0; i < m_BuffList.Count; ++i)
		{
			BuffManager.Instance.AddTemporaryBuff(m_BuffList[i], LevelManager.Instance.FaceLevel);
		}
	}

	protected override void StopPerk()
	{
		for (var i = 0; i < m_BuffList.Count; ++i)
		{
			BuffManager.Instance.RemoveTemporaryBuff(m_BuffList[i]);
		}
	}
	#endregion
	#endregion
}
