/*
 * Shows one upgradable item row. Show stores the scroll data, runs the base Show, registers
 * RefreshDisplay as the data's refresh callback, can point a finger at the button, and wires the
 * click delegate. Hide, OnPool and a click each close the finger screen whenever the data asked
 * for one. Hide also removes the click delegate.
 */
using UnityEngine;

public class UpgradeScreenUpgradableContent : UpgradeScreenBaseContent 
{
	public UILabel m_Title;
	public UILabel m_Description;
	public UISprite m_Icon;

	public UIButtonMob m_Button;
	public UILabel m_ButtonTitle;

	protected UpgradeScreen.UpgradableScrollData m_UpgradeData;

	private EventDelegate m_EventDelegate;
	
	public override void Show(UpgradeScreen.ScrollData aScrollData)
	{
		m_UpgradeData = (UpgradeScreen.UpgradableScrollData)aScrollData;

        base.Show(aScrollData);

        // Lets any holder of the data redraw this row later through m_Refresh.
        m_UpgradeData.m_Refresh = RefreshDisplay;

		if (m_UpgradeData.m_ShowFinger)
        {
            UnityEngine.Transform lElementToAttach = m_Button.transform;
			FingerScreenInfo lInfo = new FingerScreenInfo(EFingerType.PointingFinger, GameManager.Instance.m_UpgradeScreen.CurrentScrollList.m_Cam, lElementToAttach, -135, false);
			
            // This finger goes on the FaceSelector layer, unlike the one in the quest row.
            ScreenManager.Layer lRewardLayer = ScreenManager.Instance.GetLayerByName("FaceSelector");
            ScreenManagerMobs.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen), lInfo, lRewardLayer);
        }

		// Created once and reused, so Hide removes the same instance.
		if(m_EventDelegate == null)
		{
			m_EventDelegate = new EventDelegate(OnButtonClick);
		}

		m_Button.onClick.Add(m_EventDelegate);
	}
	
	public override void Hide()
	{
		// m_ShowFinger is never cleared in this class, so a hide is requested every time the flag
		// is set.
		if (m_UpgradeData.m_ShowFinger)
		{
			ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
		}

		m_Button.onClick.Remove(m_EventDelegate);

		base.Hide();
	}
	
	public override void OnPool()
	{
		if (m_UpgradeData.m_ShowFinger)
		{
			ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
		}

		base.OnPool();
	}

	protected override void OnButtonClick()
	{
		if (m_UpgradeData.m_ShowFinger)
		{
			ScreenManagerMobs.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.FingerScreen));
		}

		base.OnButtonClick();
	}
	
	public override void RefreshDisplay()
	{
		// Does nothing while m_Shown is false; the title, description and icon all come from the
		// upgradable config.
		if(m_Shown)
		{
			m_Title.text = LocManager.Instance.GetString(m_UpgradeData.m_UpgradableConfig.m_LocSection.ToString(), m_UpgradeData.m_UpgradableConfig.m_NameId);
			// "0" is passed as the format argument of the description string.
			m_Description.text = LocManager.Instance.GetString(m_UpgradeData.m_UpgradableConfig.m_LocSection.ToString(), m_UpgradeData.m_UpgradableConfig.m_DescriptionId, "0");
			m_Icon.spriteName = m_UpgradeData.m_UpgradableConfig.m_UIIconName;
			m_Icon.MarkAsChanged();

			base.RefreshDisplay();
		}
	}
}
