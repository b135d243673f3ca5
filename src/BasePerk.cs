/*
 * Shared base for shop perks. Init ties a perk to its shop article, loads its PerkTemplate by
 * m_PerkTemplateId and caches any active promo. It also keeps a delegate that Activate calls with
 * the perk's curve id. Costs flow GetPromoCost → GetBaseCost → ApplyPromo. Subclasses override
 * activation, status, saving and per-frame updates, which do nothing here.
 */
using System;
using System.IO;
using com.garrarel.mobs.module.inventory.template;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using FrimaTools;

public abstract class BasePerk : BaseConfig
{
	#region Fields
	/// <summary>
	/// Returned by the cost getters when a perk has no valid price.
	/// </summary>
	public static readonly int INVALID_COST = -1;

	public EPerk m_PerkType;
	public string m_PerkTemplateId;
	public string m_ReportingId;
	protected PerkTemplate m_Template;
	protected ShopArticleTemplate m_ShopArticleTemplate;
	protected Promo m_Promo;
	protected Action<ECurveId> m_PublishActivationDel;

	protected bool m_IsInit = false;
	#endregion
	#region Methods
	#region Public
	/// <summary>
	/// m_PerkTemplateId must already be set, because the template is fetched by it. The promo found
	/// here stays cached until UpdatePromo is called.
	/// </summary>
	public virtual void Init(ShopArticleTemplate a_ShopTemplate, Action<ECurveId> a_PublishActivationDel)
	{
		m_ShopArticleTemplate = a_ShopTemplate;
		m_Template = TemplateManager.Instance.GetTemplate<PerkTemplate>(m_PerkTemplateId);

		m_Promo = ShopManager.Instance.GetActivePromo(m_ShopArticleTemplate);
		m_PublishActivationDel = a_PublishActivationDel;

		m_IsInit = true;
	}

	public virtual void Dispose()
	{
		m_PerkTemplateId = null;
		m_ShopArticleTemplate = null;

		m_IsInit = false;
	}

	public virtual void SaveGameData(BinaryWriter a_BinWriter)
	{

	}

	public virtual void LoadGameData(BinaryReader a_BinReader, int a_Version)
	{

	}
	public virtual int CloudSave(int iNo)
	{
		return iNo;

	}
	public virtual int CloudLoad(int iNo)
	{
		return iNo;
	}
	public virtual void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
	{

	}

	public virtual void Activate()
	{
		m_PublishActivationDel(m_CurveId);
	}

	public virtual void UpdatePerks(float aDeltaTime)
	{

	}

	public bool IsPromoActive()
	{
		return m_Promo != null;
	}

	public void UpdatePromo()
	{
		m_Promo = ShopManager.Instance.GetActivePromo(m_ShopArticleTemplate);
	}

	public virtual int GetPromoCost()
	{
		return ApplyPromo(GetBaseCost());
	}

	public virtual int GetBaseCost()
	{
		return m_ShopArticleTemplate.price;
	}

	/// <summary>
	/// The promo value is treated as a percentage to deduct, rounded up: a base of 10 with 33 gives
	/// 10 - ceil(3.3) = 6.
	/// </summary>
	protected virtual int ApplyPromo(int a_BaseCost)
	{
		if (m_Promo == null)
		{
			return a_BaseCost;
		}
		else
		{
			return a_BaseCost - (int)Math.Ceiling(a_BaseCost * (m_Promo.GetNewPrice() / 100f));
		}
	}

	public virtual bool CanActivate()
	{
		return true;
	}

	public virtual bool IsActive()
	{
		return false;
	}
	#endregion
	#region Protected

	/// <summary>
	/// On success the purchase is reported to PerkManager before the caller's callback receives
	/// true; on failure the callback only receives false.
	/// </summary>
	protected virtual void TryPurchase(int a_HCPrice, Action<bool> a_ResultCallback)
	{
		IAPManager.Instance.TryBuyOrShowPopup(a_HCPrice, (a_Success) =>
		{
			if (a_Success)
			{
				PerkManager.Instance.ReportPerkPurchased(this);
				a_ResultCallback(true);
			}
			else
			{
				a_ResultCallback(false);
			}
		});
	}
	#endregion
	#endregion
}
