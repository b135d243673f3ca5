/*
 * Power-up that, while active, applies a temporary buff on its own curve to every interactive
 * object type that has a curve. Init builds one Buff per such type. StartPowerUp adds them all at
 * the power-up's current level. StopPowerUp and Dispose remove them again.
 */
using System;
using System.Collections.Generic;


public class MonsterBuffPowerUp : BasePowerUp
{
	public ECurveProperty m_AffectedCurveProperty;
	private List<Buff> m_BuffList;

	public override void Init()
	{
		base.Init();

		m_BuffList = new List<Buff>();

		Array arrayEnum = Enum.GetValues(typeof(EInterractiveObject));

		for (int i = 0; i < arrayEnum.Length; i++)
		{
			ECurveId affectedCurveId = InterractiveObjectManager.GetCurveIdByInterractiveObject((EInterractiveObject)arrayEnum.GetValue(i));

			//if ignoring technical IO
			if (affectedCurveId == ECurveId.UNDEFINED)
			{
				continue;
			}

			Buff newBuff = new Buff();
			newBuff.m_CurveId = m_CurveId;
			newBuff.m_AffectedCurveId = affectedCurveId;
			newBuff.m_AffectedCurveProperty = m_AffectedCurveProperty;
			m_BuffList.Add(newBuff);
		}
	}

	public override void Dispose()
	{
		// Removal is skipped when no BuffManager instance exists.
		if (BuffManager.IsInstantiated)
		{
			for (int i = 0; i < m_BuffList.Count; i++)
			{
				BuffManager.Instance.RemoveTemporaryBuff(m_BuffList[i]);
			}
		}

		base.Dispose();
	}

	protected override void StartPowerUp()
	{
		base.StartPowerUp();

		// The level is read once, so every buff in the list uses the same level for this
		// activation.
		int curveLevel = UpgradeManager.Instance.GetObjectLevel(m_CurveId);

		for (int i = 0; i < m_BuffList.Count; i++)
		{
			BuffManager.Instance.AddTemporaryBuff(m_BuffList[i], curveLevel);
		}
	}

	protected override void StopPowerUp()
	{
		base.StopPowerUp();

		for (int i = 0; i < m_BuffList.Count; i++)
		{
			BuffManager.Instance.RemoveTemporaryBuff(m_BuffList[i]);
		}
	}
}
