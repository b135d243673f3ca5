/*
 * Builds the localized title, description and "power added" strings for a buff. The level is 1 for
 * the new-buff screen and the buff's current level otherwise. Strength is the curve's multiplier
 * minus one, so a multiplier of 1.25 gives 0.25. The per-upgrade increase is taken at level 1 or
 * at the default. Cooldown buffs, boss HP, cost reduction and all other buffs each format these
 * numbers differently.
 */
using System.Globalization;


public class BuffConfig : UpgradableConfig
{
	public Buff m_Buff;
	
	public BuffLocalization GetLocalizedString(EBuffStringType aStringType)
	{
		BuffLocalization buffLoc = new BuffLocalization();

		ECurveId tAffectedCurveId = m_Buff.m_AffectedCurveId;
		ECurveId tBuffCurveId = m_Buff.m_CurveId;

		int level;
		if (aStringType == EBuffStringType.NEW_BUFF_SCREEN)
		{
			level = 1;
		}
		else
		{
			level = BuffManager.Instance.GetBuffLevel(this);
		}
		float strengthCumulation = FormulaManager.Instance.GetFloatValue(tBuffCurveId, ECurveProperty.MULTIPLIER, level) - 1f;
		float upgradeInteger;
		if (aStringType == EBuffStringType.NEW_BUFF_SCREEN)
		{
			upgradeInteger = UpgradeManager.Instance.GetObjectIncreaseOnUpgradeFloat(tBuffCurveId, ECurveProperty.MULTIPLIER, 1);
		}
		else
		{
			upgradeInteger = UpgradeManager.Instance.GetObjectIncreaseOnUpgradeFloat(tBuffCurveId, ECurveProperty.MULTIPLIER);
		}

		buffLoc.m_BuffTitle = LocManager.Instance.GetString(m_LocSection.ToString(), m_NameId);

		//cooldown string
		if(tBuffCurveId == ECurveId.BUFF_MONSTER_CD_MULT ||
			tBuffCurveId == ECurveId.BUFF_VINDICATIVE_CD_MULT ||
			tBuffCurveId == ECurveId.BUFF_ARMAGEDDON_CD_MULT)
		{
			//get current cooldown

			float lCooldown = FormulaManager.Instance.GetFloatValue(tAffectedCurveId, ECurveProperty.COOLDOWN, UpgradeManager.Instance.GetObjectLevel(tAffectedCurveId));
			
			//only at popup
			if (aStringType == EBuffStringType.NEW_BUFF_SCREEN)
			{
				// On the new-buff screen the cooldown is scaled by the strength before the
				// difference is computed.
				lCooldown *= strengthCumulation;
			}

			// These two steps reduce to lCooldown × upgradeInteger when the strength is nonzero. A
			// 60s cooldown with 0.9 gives 54, so the difference is 6 and shows as minus 6 seconds.
			float lStrengthCumulationInteger = lCooldown / strengthCumulation;

			float lCooldownStrengthToUse = lStrengthCumulationInteger * (strengthCumulation * upgradeInteger);

			//get difference to real value
			float lSpeedCumulationDifference = System.Math.Abs(lCooldownStrengthToUse - lCooldown);

			// The description shows the affected object's cooldown, and the power added shows the
			// gap, prefixed with "-".
			buffLoc.m_BuffDescription = LocManager.Instance.GetString(m_LocSection.ToString(), m_DescriptionId, LocManager.Instance.FormatTimeFromSeconds(lCooldown, 0));
			buffLoc.m_BuffPowerAdded = "-" + LocManager.Instance.FormatTimeFromSeconds(lSpeedCumulationDifference, 0);
		}
		//boss life
		else if (tBuffCurveId == ECurveId.BUFF_BOSS_HP_MULTIPLIER)
		{
			MobUnit lHP = FormulaManager.Instance.GetMobUnitValue(tAffectedCurveId, ECurveProperty.HP, UpgradeManager.Instance.GetObjectLevel(tAffectedCurveId));

			//only at popup
			if (aStringType == EBuffStringType.NEW_BUFF_SCREEN)
			{
				lHP *= strengthCumulation;
			}
			// Shows the multiplier as a percentage, since (strength + 1) × 100 equals the
			// multiplier × 100. A 0.8 multiplier shows as 80.
			buffLoc.m_BuffDescription = LocManager.Instance.GetString(m_LocSection.ToString(), m_DescriptionId, ((strengthCumulation + 1f) * 100f).ToString("0", CultureInfo.InvariantCulture));
			// Abs makes the magnitude positive under the fixed minus sign: 0.05 or -0.05 both give
			// "-5%".
			buffLoc.m_BuffPowerAdded = "-" + System.Math.Abs(upgradeInteger * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";
		}
		else if (tBuffCurveId == ECurveId.BUFF_COST_REDUCE)
		{
			// Shows the strength as a whole percentage with invariant formatting. A multiplier of
			// 0.9 gives -10.
			buffLoc.m_BuffDescription = LocManager.Instance.GetString(m_LocSection.ToString(), m_DescriptionId, (strengthCumulation * 100f).ToString("0", CultureInfo.InvariantCulture));
			buffLoc.m_BuffPowerAdded = "-" + System.Math.Abs(upgradeInteger * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";
		}
		else
		{
			// The default case shows strength × 100, so 0.25 becomes "25". An upgrade of 0.1 fills
			// the increase template with "10".
			buffLoc.m_BuffDescription = LocManager.Instance.GetString(m_LocSection.ToString(), m_DescriptionId, (strengthCumulation * 100).ToString("0", CultureInfo.InvariantCulture));
			buffLoc.m_BuffPowerAdded = LocManager.Instance.GetString(LocData.SECTION_POWER_UPS_MENU, "POWER_UPS_MENU_INCREASED_MULTIPLIER", (upgradeInteger * 100f).ToString("0", CultureInfo.InvariantCulture));
		}

		return buffLoc;
	}
}
