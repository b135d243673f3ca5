/*
 * Keeps the shop's article lists and promotion lists, pairs each article with the promotions
 * currently running for it, and tracks one-time purchases by external product ID. Init waits for
 * VersioningManager, then registers with SaveManager, resets, loads and subscribes to availability
 * changes. ManageTemplates rebuilds the article and promotion lists from templates on reset and on
 * every availability change, so the lists stay null until it has run. The save data holds the seen
 * flags of active promotions and the purchased state of one-time purchases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq.Expressions;
using System.IO;
using System.Linq;

using FrimaEngine;
using frima.common.patterns;
using com.garrarel.mobs.module.shop.template;

using com.garrarel.snowstorm.template;

[FrimaManager]
public class ShopManager : MonoSingleton<ShopManager>, ISavable
{
    #region Variables
	/// <summary>
	/// Returned by GetSaveVersion; OnLoadFromFile reads the one-time purchase block only when the
	/// saved version is 1 or higher.
	/// </summary>
	private const int	SAVE_VERSION			= 1;
	public string		m_IosShopTemplateID;
	/// <summary>
	/// Template whose articles fill mNativeShop in ManageTemplates.
	/// </summary>
	public string		m_GoogleShopTemplateID;
	/// <summary>
	/// Template whose articles ManageTemplates registers as one-time purchases.
	/// </summary>
	public string 		m_GooglePermaShopTemplateID = "5769467a0058987f00000027";
	public string m_IosPermaShopTemplateID = "57694d140044139d00000019";
    
	public string		mHCShopTemplateID;
	public string		mResetPwUpCDPerksShopTemplateID;

    private List<ShopArticleTemplate> mNativeShop		= null;
    private List<ShopArticleTemplate> mHCShop			= null;
	private List<ShopArticleTemplate> mResetPwUpCDPerksShop = null;
	/// <summary>
	/// Keyed by external product ID. ManageTemplates creates it once and then only adds or updates
	/// entries, so purchased flags survive template rebuilds.
	/// </summary>
	private Dictionary<string, OneTimePurchase> mOneTimePurchases = null;

	/// <summary>
	/// Promotions taken from AvailabilityManager.m_AllPromo, split by whether they have a quantity
	/// or a price template; read and written by the save methods.
	/// </summary>
	List<Promo> mQtyPromotions							= null;
	List<Promo> mPricePromotions						= null;

    /// <summary>
    /// Set only after save registration, load and the availability subscription have all run.
    /// </summary>
    private bool m_Initialized = false;

    public FrimaEvent OnPurchaseConsumedEvent;
    #endregion

    #region Methods
	public void OnSaveToCloud(string a_GuidSave)
	{
		
	}
		
	public string OnLoadToCloud()
	{
		string retVal = string.Empty;
		return retVal;
	}
	
    protected override void Init()
    {
        StartCoroutine("WaitForVersioningManagerReady");
    }

    /// <summary>
    /// Polls once per frame until VersioningManager is initialized. The steps after the loop run in
    /// a fixed order: register, reset, load, then subscribe.
    /// </summary>
    private IEnumerator WaitForVersioningManagerReady()
    {
        while (!VersioningManager.Instance.Initialized)
        {
            yield return null;
        }

        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.ShopManager.ToString(), this);
        SaveManager.Instance.Reset(this);
        // OnLoadFromFile calls Find on the promotion lists and reads mOneTimePurchases, so
        // ManageTemplates must already have built them when a load reaches it.
        SaveManager.Instance.Load(this);

		AvailabilityManager.Instance.m_OnAvailabilitiesChanged.Register(OnAvailabilitiesChange, this);

        m_Initialized = true;
    }

	/// <summary>
	/// Each manager is checked with IsInstantiated first, so unsubscribing only happens while that
	/// manager still exists.
	/// </summary>
	protected void OnDestroy()
	{
		if (AvailabilityManager.IsInstantiated)
		{
			AvailabilityManager.Instance.m_OnAvailabilitiesChanged.Unregister(OnAvailabilitiesChange);
		}
		if (SaveManager.IsInstantiated)
		{
			SaveManager.Instance.Unregister(this);
		}
		base.OnDestroy();
	}

	void OnAvailabilitiesChange()
	{
		ManageTemplates();
	}


    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }


    /// <summary>
    /// Layout: a count, then (seen, id) for each active quantity promotion; a count, then (seen,
    /// id) for each active price promotion; a count, then (template id, product id, purchased) for
    /// each one-time purchase. Inactive or null promotions are left out. OnLoadFromFile reads the
    /// same order.
    /// </summary>
    public void OnSaveToFile(BinaryWriter aBinWriter)
	{
		List<Promo> workPromo = new List<Promo>();
		foreach ( Promo tCurrPromo in mQtyPromotions )
		{
			if (tCurrPromo != null && AvailabilityManager.Instance.IsActive(tCurrPromo.Id) )
			{
				workPromo.Add(tCurrPromo);
			}
		}

        aBinWriter.Write( workPromo.Count );
		foreach (var tCurr in workPromo)
		{
            aBinWriter.Write(tCurr.m_Seen);
            aBinWriter.Write(tCurr.Id);
		}

		workPromo.Clear();
		foreach ( Promo tCurrPromo in mPricePromotions )
		{
			if (tCurrPromo != null && AvailabilityManager.Instance.IsActive(tCurrPromo.Id) )
			{
				workPromo.Add(tCurrPromo);
			}
		}

		aBinWriter.Write( workPromo.Count );
		foreach (var tCurr in workPromo)
        {
			if (tCurr != null && AvailabilityManager.Instance.IsActive(tCurr.Id))
            {
				aBinWriter.Write(tCurr.m_Seen);
				aBinWriter.Write(tCurr.Id);
            }
        }

		// This first pass must use the same test as the writing loop below, or the count would not
		// match the number of records written.
		int tOneTimeCount = 0;
		foreach (var tCurr in mOneTimePurchases)
		{
			if (tCurr.Key != null && tCurr.Value.mTemplate != null )
			{
				tOneTimeCount++;
			}
		}

        aBinWriter.Write(tOneTimeCount);
		foreach (var tCurr in mOneTimePurchases)
        {
			if (tCurr.Key != null && tCurr.Value.mTemplate != null )
			{
				aBinWriter.Write(tCurr.Value.mTemplate.Id);
				aBinWriter.Write(tCurr.Key);
				aBinWriter.Write(tCurr.Value.mPurchased);
			}
        }
    }

    /// <summary>
    /// Each record is read even when its id matches no known promotion, so the stream stays aligned
    /// with the next block. Unknown ids are dropped.
    /// </summary>
    public void OnLoadFromFile(BinaryReader aBinReader, int aVersion)
    {
        int tQty = aBinReader.ReadInt32();
		
		bool seen;
		string id;
        for (int i = 0; i < tQty; ++i)
        {
			seen = aBinReader.ReadBoolean();
            id = aBinReader.ReadString();

			Promo tProm= mQtyPromotions.Find(promo => promo.Id == id);
			if ( tProm != null ) 
			{
				tProm.m_Seen = seen;
			}
        }

        tQty  = aBinReader.ReadInt32();
        for (int i = 0; i < tQty; ++i)
        {
			seen = aBinReader.ReadBoolean();
            id = aBinReader.ReadString();

			Promo tProm= mPricePromotions.Find(promo => promo.Id == id);
			if ( tProm != null ) 
			{
				tProm.m_Seen = seen;
			}
        }

        if (aVersion >= 1)
        {
            tQty = aBinReader.ReadInt32();
            string productId = string.Empty;
            for (int i = 0; i < tQty; ++i)
            {
                id = aBinReader.ReadString();
                productId = aBinReader.ReadString();
                seen = aBinReader.ReadBoolean();

                // A product not yet known gets an entry built from its template id. Its flag is
                // then set from the file either way.
                if (!mOneTimePurchases.ContainsKey(productId))
                {
                    ShopArticleTemplate tDef = frima.common.patterns.Singleton<TemplateManager>.Instance.GetTemplate<ShopArticleTemplate>(id);
                    mOneTimePurchases[productId] = new OneTimePurchase(seen, tDef );
                }
                OneTimePurchase tOtP = mOneTimePurchases[productId];
                tOtP.mPurchased = seen;
				mOneTimePurchases[productId] = tOtP;
            }
        }
    }

    /// <summary>
    /// Rebuilds every list from templates. Existing one-time purchase entries and their purchased
    /// flags are kept.
    /// </summary>
    public void OnResetData()
    {
		ManageTemplates();
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    /// <summary>
    /// Two promotions are equal when their Id values match. The extra overloads compare a promotion
    /// with a quantity or price promotion template the same way.
    /// </summary>
    private class PromoEqualityComparer : IEqualityComparer<Promo>
    {
        public bool Equals(Promo aX, Promo aY)
        {
            return aX.Id == aY.Id;
        }

		public bool Equals(Promo aX, QuantityPromotionTemplate aY)
		{
			return aX.Id == aY.Id;
		}

		public bool Equals(Promo aX, PricePromotionTemplate aY)
		{
			return aX.Id == aY.Id;
		}

		public bool Equals(QuantityPromotionTemplate aX, Promo aY)
		{
			return aX.Id == aY.Id;
		}

		public bool Equals(PricePromotionTemplate aX, Promo aY)
		{
			return aX.Id == aY.Id;
		}
			
        public int GetHashCode(Promo aObj)
        {
            return aObj.GetHashCode();
        }
    }

    public virtual void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            foreach (var promo in mQtyPromotions)
            {
                promo.SetSeen(false, false);
            }

            foreach (var promo in mPricePromotions)
            {
                promo.SetSeen(false, false);
            }
        }
    }

    /// <summary>
    /// Each shop list is rebuilt from scratch, and article ids that do not resolve to a
    /// ShopArticleTemplate are skipped. A promotion with both template types would land in both
    /// promotion lists.
    /// </summary>
    private void ManageTemplates()
    {
        mQtyPromotions = (from promo in AvailabilityManager.Instance.m_AllPromo.Values where (promo.GetTemplate<QuantityPromotionTemplate>() != null ) select promo).ToList();
        mPricePromotions = (from promo in AvailabilityManager.Instance.m_AllPromo.Values where (promo.GetTemplate<PricePromotionTemplate>() != null) select promo).ToList();

        mNativeShop = new List<ShopArticleTemplate>();

        ShopTemplate tOneShop = null;
        tOneShop = TemplateManager.Instance.GetTemplate(m_GoogleShopTemplateID) as ShopTemplate;

        if (tOneShop != null)
        {
            foreach (var item in tOneShop.shopArticleList)
            {
                ShopArticleTemplate tArti = TemplateManager.Instance.GetTemplate(item.shopArticleId) as ShopArticleTemplate;
                if (tArti != null)
                {
                    mNativeShop.Add(tArti);
                }
            }
        }
		
        tOneShop = null;


        mHCShop = new List<ShopArticleTemplate>();
        tOneShop = TemplateManager.Instance.GetTemplate<ShopTemplate>(mHCShopTemplateID);

        if (tOneShop != null)
        {
            foreach (var item in tOneShop.shopArticleList)
            {
                ShopArticleTemplate tArti = TemplateManager.Instance.GetTemplate(item.shopArticleId) as ShopArticleTemplate;
                if (tArti != null)
                {
                    mHCShop.Add(tArti);
                }
            }
        }

		mResetPwUpCDPerksShop = new List<ShopArticleTemplate>();
		tOneShop = TemplateManager.Instance.GetTemplate<ShopTemplate>(mResetPwUpCDPerksShopTemplateID);

		if (tOneShop != null)
		{
			foreach (var item in tOneShop.shopArticleList)
			{
				ShopArticleTemplate tArti = TemplateManager.Instance.GetTemplate(item.shopArticleId) as ShopArticleTemplate;
				if (tArti != null)
				{
					mResetPwUpCDPerksShop.Add(tArti);
				}
			}
		}

        // Created only on first use, so purchases loaded from the save are not wiped by later
        // rebuilds.
        if (mOneTimePurchases == null)
        {
			mOneTimePurchases = new Dictionary<string, OneTimePurchase>();
        }

        tOneShop = null;
		tOneShop = TemplateManager.Instance.GetTemplate<ShopTemplate>(m_GooglePermaShopTemplateID);

		if (tOneShop != null)
		{
			foreach (var item in tOneShop.shopArticleList)
			{
				ShopArticleTemplate tArti = TemplateManager.Instance.GetTemplate(item.shopArticleId) as ShopArticleTemplate;
				if (tArti != null)
				{
					// New products start unpurchased. Known ones only get their template
					// refreshed, which also supplies a template for entries that
					// ActivateOneTimePurchase created with none.
					if (!mOneTimePurchases.ContainsKey(tArti.externalProductId))
					{
						mOneTimePurchases.Add(tArti.externalProductId, new OneTimePurchase( false, tArti ));
					}
					else
					{
						OneTimePurchase tOtP = mOneTimePurchases[tArti.externalProductId];
						tOtP.mTemplate = tArti;
					}
				}
			}
		}

    }
    /// <summary>
    /// An article qualifies if it has no promotion and its reward quantity is at least the
    /// threshold, or if it has a promotion whose newQuantity is at least the threshold. The lowest
    /// article price wins, and ties keep the earlier one. With threshold 100: A (80, price 2, no
    /// promo) is out; B (120, price 5) and C (promo 150, price 4) qualify, and C wins. If none
    /// qualify, both sides of the returned pair are null.
    /// </summary>
    public KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate> GetCheapestHCBundle(int aHigherThenThis)
    {
        KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate> retour = new KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>(null, null);

        var potentialHighest = GetPromoAndArticles().FindAll(testedArt => (testedArt.Value == null && testedArt.Key.reward.quantity >= aHigherThenThis) || (testedArt.Value != null && !(testedArt.Value.newQuantity < aHigherThenThis)));

        potentialHighest.ForEach(potentialBest =>
        {
            if (retour.Key == null)
                retour = potentialBest;

            if (potentialBest.Key != null && potentialBest.Key.price < retour.Key.price)
            {
                retour = potentialBest;
            }
        });

        return retour;
    }


    /// <summary>
    /// Follows mNativeShop order. Each article is paired with the first current promotion whose
    /// quantity template targets its Id, or with null.
    /// </summary>
    public List<KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>> GetPromoAndArticles()
    {
        List<KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>> retour = new List<KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>>();

                foreach (var artTem in mNativeShop)
                {
                    var tPromo = AvailabilityManager.Instance.m_CurrentPromo.Find(promo => promo.HasQuantity() && promo.GetTemplate<QuantityPromotionTemplate>().shopArticleTemplateId.Equals(artTem.Id));
                    if (tPromo != null)
                    {
                        retour.Add(new KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>(artTem, tPromo.GetTemplate<QuantityPromotionTemplate>()));
                    }
                    else
                    {
                        retour.Add(new KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>(artTem, null));
                    }
                }

        return retour;
    }
    /// <summary>
    /// Same pairing as GetPromoAndArticles, but for the hard-currency shop, matched on price
    /// promotion templates.
    /// </summary>
    public List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>> GetPromoAndHCPerk()
    {
        List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>> retour = new List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>>();

        foreach (var artTem in mHCShop)
        {
            var tPromo = AvailabilityManager.Instance.m_CurrentPromo.Find(promo => promo.HasPrice() && promo.GetTemplate<PricePromotionTemplate>().shopArticleTemplateId.Equals(artTem.Id));
            if (tPromo != null)
            {
                retour.Add(new KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>(artTem, tPromo.GetTemplate<PricePromotionTemplate>()));
            }
            else
            {
                retour.Add(new KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>(artTem, null));
            }
        }

        return retour;
    }
	/// <summary>
	/// Same pairing again, for the reset shop's articles.
	/// </summary>
	public List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>> GetPromoAndResetPwUpCDPerk()
	{
		List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>> retour = new List<KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>>();

		foreach (var artTem in mResetPwUpCDPerksShop)
		{
			var tPromo = AvailabilityManager.Instance.m_CurrentPromo.Find(promo => promo.HasPrice() && promo.GetTemplate<PricePromotionTemplate>().shopArticleTemplateId.Equals(artTem.Id));
			if (tPromo != null)
			{
				retour.Add(new KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>(artTem, tPromo.GetTemplate<PricePromotionTemplate>()));
			}
			else
			{
				retour.Add(new KeyValuePair<ShopArticleTemplate, PricePromotionTemplate>(artTem, null));
			}
		}

		return retour;
	}


    /// <summary>
    /// Scans the current promotions that target the article. A promotion with a positive new price
    /// wins when nothing is chosen yet or when its price is lower than the chosen one's. Otherwise
    /// a positive new quantity wins when nothing is chosen or when it beats the chosen promotion's
    /// GetNewQty, so a quantity promotion can replace a chosen price promotion. A null article, or
    /// one with no match, gives null.
    /// </summary>
    public Promo GetActivePromo(ShopArticleTemplate aArticle)
    {
        Promo chosenPromo = null;
        if (aArticle != null)
        {
            List<Promo> promosForCurrentArticle = findPromo(aArticle.Id);

            promosForCurrentArticle.ForEach(tPro =>
            {
                if (tPro.GetNewPrice() > 0 && (chosenPromo == null || chosenPromo.GetNewPrice() > tPro.GetNewPrice()))
                {
                    chosenPromo = tPro;
                }
                else
                {
                    if (tPro.GetNewQty() > 0)
                    {
                        if (chosenPromo == null || chosenPromo.GetNewQty() < tPro.GetNewQty())
                        {
                            chosenPromo = tPro;
                        }
                    }
                }
            });
        }
        return chosenPromo;
    }

    /// <summary>
    /// Prefers the positive new quantity and otherwise returns the new price. Returns 0 when no
    /// promotion applies.
    /// </summary>
    public int GetMaxPromoValue(ShopArticleTemplate aArticle)
    {
        var tProm = GetActivePromo(aArticle);
        if (tProm == null)
            return 0;
        if (tProm.GetNewQty() > 0)
            return tProm.GetNewQty();
        return tProm.GetNewPrice();
    }

    public Promo GetPromo(string aPromoId)
    {
        if (AvailabilityManager.Instance.m_AllPromo.ContainsKey(aPromoId))
        {
            return AvailabilityManager.Instance.m_AllPromo[aPromoId];
        }
        return null;
    }

	/// <summary>
	/// DateTime.MaxValue when the promotion is dead or neither active nor scheduled. Otherwise its
	/// end time if active, or its start time if pending. The overload below does the same for an
	/// article.
	/// </summary>
	public DateTime TimeToChange(Promo aPromo)
    {
        ActivationInformation tInfo = AvailabilityManager.Instance.GetInfos(aPromo.Id);
        if (tInfo.IsDead || (!tInfo.m_WillActivate && !tInfo.m_Active))
        {
			return DateTime.MaxValue;
        }
        if (tInfo.m_Active)
        {
            return tInfo.m_End;
        }
        return tInfo.m_Start;
    }


    public DateTime TimeToChange(ShopArticleTemplate aShopArticle)
    {
        ActivationInformation tInfo = AvailabilityManager.Instance.GetInfos(aShopArticle.Id);
        if (tInfo.IsDead || (!tInfo.m_WillActivate && !tInfo.m_Active))
        {
			return DateTime.MaxValue;
        }
        if (tInfo.m_Active)
        {
            return tInfo.m_End;
        }
        return tInfo.m_Start;
    }

    /// <summary>
    /// Searches only the promotions current in AvailabilityManager, matched on mTarget rather than
    /// on the template's article id.
    /// </summary>
    private List<Promo> findPromo(string aShopArticleID)
    {
        return AvailabilityManager.Instance.m_CurrentPromo.FindAll( promo => promo.mTarget == aShopArticleID );
    }

    /// <summary>
    /// Returns the live dictionary, so callers' changes reach the saved state.
    /// </summary>
    public Dictionary<string, OneTimePurchase> GetOneTimePurchasesShop_ProductID()
    {
        return mOneTimePurchases;
    }

	/// <summary>
	/// Builds a new dictionary that holds only the entries not yet purchased.
	/// </summary>
	public Dictionary<string, OneTimePurchase> BuyableOneTimePurchase()
    {
		Dictionary<string, OneTimePurchase> retVal = new Dictionary<string, OneTimePurchase>();
		foreach (var item in mOneTimePurchases )
		{
            if (!item.Value.mPurchased)
            {
                retVal.Add(item.Key, item.Value);
            }
		}

        return retVal;
    }

    /// <summary>
    /// These getters return the live lists, which are null until ManageTemplates has run.
    /// </summary>
    public List<ShopArticleTemplate> GetNativeShop()
    {
        return mNativeShop;
    }

	public List<ShopArticleTemplate> GetHCShop()
	{
		return mHCShop;
	}

	public List<ShopArticleTemplate> GetResetPwUpCDPerksShop()
	{
		return mResetPwUpCDPerksShop;
	}

	/// <summary>
	/// True when no promotion is current. Otherwise true only when every promotion chosen by
	/// GetActivePromo that has a quantity template is seen; price promotions are ignored.
	/// </summary>
	public bool AllSeen()
	{
		if (AvailabilityManager.Instance.m_CurrentPromo.Count == 0)
		{
			return true;
		}

		//All quantityPromo seen 
		return (from tProm in (from tProm in GetAllActivePromos() where tProm.GetTemplateType() == typeof(QuantityPromotionTemplate) select tProm) where !tProm.Seen select tProm).Count() == 0;
	}

	/// <summary>
	/// Gives at most one promotion per article, from the native, hard-currency and reset shops in
	/// that order.
	/// </summary>
	public List<Promo> GetAllActivePromos()
	{
		Promo tCurrProm;
		List<Promo> retVal = new List<Promo>();
		foreach (var item in mNativeShop)
		{
			tCurrProm = GetActivePromo(item);
			if (tCurrProm != null)
			{
				retVal.Add(tCurrProm);
			}
		}

		foreach (var item in mHCShop)
		{
			tCurrProm = GetActivePromo(item);
			if (tCurrProm != null)
			{
				retVal.Add(tCurrProm);
			}
		}
		foreach (var item in mResetPwUpCDPerksShop)
		{
			tCurrProm = GetActivePromo(item);
			if (tCurrProm != null)
			{
				retVal.Add(tCurrProm);
			}
		}

		return retVal;
	}

	public Promo GetActivePromoByExternalProductId(string aProductId)
	{
		ShopArticleTemplate tArtTemp = GetShopArticleTemplateByExternalProductId(aProductId);

		return GetActivePromo(tArtTemp);
	}

	/// <summary>
	/// Searches only the native shop and returns the first match, or null.
	/// </summary>
	public ShopArticleTemplate GetShopArticleTemplateByExternalProductId(string aProductId)
	{
		ShopArticleTemplate tArtTemp = null;
		for (int i = 0; i < mNativeShop.Count; i++) 
		{
			if (mNativeShop[i].externalProductId == aProductId)
			{
				tArtTemp = mNativeShop[i];
				break;
			}
		}

		return tArtTemp;
	}

	/// <summary>
	/// 0 when the product is not in the native shop. Otherwise the article's reward quantity,
	/// replaced by the active promotion's GetNewQty when a promotion exists.
	/// </summary>
	public int GetHardCurrencyValueByExternalProductId(string aProductId)
	{
		Promo tActivePromo = null;
		ShopArticleTemplate tArtTemp = GetShopArticleTemplateByExternalProductId(aProductId);
		if (tArtTemp != null) 
		{
			tActivePromo = GetActivePromoByExternalProductId(tArtTemp.externalProductId);
		} else {
			return 0;
		}

		int retVal = tArtTemp.reward.quantity;
		if ( tActivePromo != null )
		{
			retVal = tActivePromo.GetNewQty();
		}

		return retVal;
	}

	/// <summary>
	/// When the hard-currency shop has articles, any ID not among them counts as one-time, without
	/// checking the dictionary. For example, with "x" in that shop, "x" gives false and "y" gives
	/// true. Only an empty or null hard-currency shop falls back to the dictionary's keys.
	/// </summary>
	public bool IsOneTimePurchase(string aPurchaseId)
	{
		if (mHCShop != null && mHCShop.Count > 0)
        {
            return !mHCShop.Any(item => item.externalProductId == aPurchaseId);
        }
		if (mOneTimePurchases == null)
			return false;
		if (mOneTimePurchases.ContainsKey(aPurchaseId))
			return true;
		return false;
	}

	public bool BoughtOneTimePurchase(string aProductId)
	{
		if (mOneTimePurchases == null)
			return false;
		return mOneTimePurchases.ContainsKey(aProductId) && mOneTimePurchases[aProductId].mPurchased;
	}

	/// <summary>
	/// An unknown product gets an entry with no template. OnSaveToFile skips such entries until
	/// ManageTemplates assigns a template from the permanent shop.
	/// </summary>
	public void ActivateOneTimePurchase(string aProductId)
	{
		if (!mOneTimePurchases.ContainsKey(aProductId))
		{
			mOneTimePurchases[aProductId] = new OneTimePurchase( true, null );

		}
		OneTimePurchase tOtP = mOneTimePurchases[aProductId];
		tOtP.mPurchased = true;
		mOneTimePurchases[aProductId] = tOtP;

		// Unlock double juice
		if(!BuffManager.Instance.IsBuffUnlocked(BuffManager.Instance.GetBuff(ECurveId.IAP_DOUBLE_JUICE)))
		{
			BuffManager.Instance.UnlockBuff(BuffManager.Instance.GetBuff(ECurveId.IAP_DOUBLE_JUICE), true);
		}
	}
    #endregion
}
