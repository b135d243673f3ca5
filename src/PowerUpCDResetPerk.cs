using System;

using FrimaEngine;

/// <summary>
/// Buys an immediate cooldown reset for one power-up with hard currency. The price depends on the
/// power-up's current cooldown percent.
/// </summary>
public class PowerUpCDResetPerk : BasePerk
{
	#region Fields
	public EPowerUp m_TargetPowerUp;
	#endregion

	#region Methods

	#region Public
	public override void Init(com.garrarel.mobs.module.shop.template.ShopArticleTemplate a_ShopTemplate, Action<ECurveId> a_PublishActivationDel)
	{
		base.Init(a_ShopTemplate, a_PublishActivationDel);

		// Create all the cost for this powerup at the server value
		FormulaManager.Instance.RemoveFormulas(m_CurveId, ECurveProperty.PRICE_HARD_CURRENCY);
		FactoryFormula.AddCDPerkCost(m_Template.min, m_Template.max, m_Template.baseCost, m_Template.ax, m_Template.exposant, m_CurveId );
	}

	public override void Activate()
	{
		BasePowerUp targetPow = GetTargetPowerUp();

		if (targetPow == null)
		{
			return;
		}

		int hcPrice = GetCurrentPromoCost(targetPow.CooldownPercent);

		// The cooldown reset and base activation happen only when the purchase reports success.
		TryPurchase(hcPrice, (result) =>
		{
			if (result)
			{
				targetPow.ResetCooldown();
				base.Activate();
			}
		});
	}

	/// <summary>
	/// Using the cooldown percent, get the duration price of the perk
	/// </summary>
	/// <returns>The base cost.</returns>
	/// <param name="a_CDPercent">Cooldown percent.</param>
	public int GetBaseCost(float a_CDPercent)
	{
		// The percent is rounded to a whole number for the formula lookup. Math.Round defaults to
		// banker's rounding, so 42.6 gives 43 but 42.5 gives 42.
		return FormulaManager.Instance.GetIntValue(m_CurveId, ECurveProperty.PRICE_HARD_CURRENCY, (int)Math.Round(a_CDPercent, 0));
	}

	/// <summary>
	/// GetMinCost
	/// </summary>
	/// <param name="aWithPromo">identify if the cost has to consider the active promotion</param>
	/// <returns>return the minimum cost for this perk</returns>
	public int GetMinCost(bool aWithPromo = false)
	{
		if(aWithPromo)
		{
			// 0 and 100 are the ends of the cooldown percent range, giving the cheapest and the
			// dearest price.
			return GetCurrentPromoCost(0);
		}
		return GetBaseCost(0);
	}
	
	/// <summary>
	/// GetMaxCost
	/// </summary>
	/// <param name="aWithPromo">identify if the cost has to consider the active promotion</param>
	/// <returns>return the maximum cost for this perk</returns>
	public int GetMaxCost(bool aWithPromo = false)
	{
		if(aWithPromo)
		{
			return GetCurrentPromoCost(100);
		}
		return GetBaseCost(100);
	}

	/// <summary>
	/// GetCurrentPriceRatioNormalized
	/// </summary>
	/// <returns>return a value between 0 and 1 that represent the ratio of the perk value regarding the MinCost and the MaxCost</returns>
	public float GetCurrentPriceRatioNormalized()
	{
		// With a min of 10, a max of 50 and a current cost of 30, the ratio is 0.5.
		return (float)(GetBaseCost() - GetMinCost()) / (float)(GetMaxCost() - GetMinCost());
	}

	public override bool CanActivate()
	{
		BasePowerUp targetPow = GetTargetPowerUp();

		// Activation needs a target power-up that is on cooldown and a promo price the player's
		// hard currency covers.
		if (targetPow == null || !targetPow.IsCooldown || GetCurrentPromoCost(targetPow.CooldownPercent) > CurrencyManager.Instance.HardCurrency)
		{
			return false;
		}

		return base.CanActivate();
	}

	/// <summary>
	/// Gets the base cost of the perk
	/// </summary>
	/// <returns>Base cost</returns>
	public override int GetBaseCost()
	{
		BasePowerUp targetPow = GetTargetPowerUp();

		if (targetPow == null)
		{
			return INVALID_COST;
		}

		return GetBaseCost(targetPow.CooldownPercent);
	}

	/// <summary>
	/// Gets the promo cost, can considere the current promo
	/// </summary>
	/// <returns>The promo cost.</returns>
	public override int GetPromoCost()
	{
		BasePowerUp targetPow = GetTargetPowerUp();

		if (targetPow == null)
		{
			return INVALID_COST;
		}

		return GetCurrentPromoCost(targetPow.CooldownPercent);
	}

	public int GetCurrentPromoCost(float a_CDPercent)
	{
		return ApplyPromo(GetBaseCost(a_CDPercent));
	}

	public BasePowerUp GetTargetPowerUp()
	{
		// The server's enum field id wins. m_TargetPowerUp is used only when that id maps to
		// INVALID.
		EPowerUp puEnum = ECurveIdUtil.GetEPowerUpByServerEnumFieldId(m_Template.enumFieldId);

		if (puEnum == EPowerUp.INVALID)
		{
			puEnum = m_TargetPowerUp;
		}
		
		return PowerUpsManager.Instance.GetPowerUp(puEnum);
	}
	#endregion

	#endregion
}
