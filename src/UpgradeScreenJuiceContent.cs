/*
 * Fills the cost and level labels of an upgradable entry from UpgradeManager data for its curve,
 * after the base refresh.
 */
using FrimaEngine;
using UnityEngine;

public class UpgradeScreenJuiceContent : UpgradeScreenUpgradableContent
{
	public UILabel m_LevelLabel;

	public UILabel m_CostLabel;

	public UISprite m_CostSprite;

	public UpgradeScreenJuiceContent()
	{
	}

	public override void RefreshDisplay()
	{
		base.RefreshDisplay();
		ECurveId curveId = m_UpgradeData.m_UpgradableConfig.m_CurveId;
		UpgradeManager upgradeManager = MonoSingleton<UpgradeManager>.Instance;
		m_CostLabel.text = upgradeManager.GetObjectUpgradePrice(curveId).ToString();
		// The cost icon here is always the soft-currency sprite.
		m_CostSprite.spriteName = "ico_currencysoft_UI";
		m_CostSprite.MarkAsChanged();
		bool unlocked = upgradeManager.UpgradeIsUnlocked(m_UpgradeData.m_UpgradableConfig.m_CurveId);
		// A locked upgrade shows level 0 instead of its stored level.
		int level = unlocked ? upgradeManager.GetObjectLevel(curveId) : 0;
		m_LevelLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_MONSTERS_MENU, "MONSTERS_MENU_LVL", level.ToString());
	}
}
