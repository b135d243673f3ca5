/*
 * Wraps Unity IAP for the game's shop. Init registers each shop and promo article as a consumable
 * product and each one-time SKU as non-consumable, then starts UnityPurchasing with this object as
 * listener. A purchase runs ValidateAndBuy, then DoPurchase, then BuyItem, and the store answers
 * through ProcessPurchase or OnPurchaseFailed. Both of those lead into OnPurchaseEventValidated,
 * which grants hard currency or unlocks a one-time purchase, shows a result popup and runs the
 * stored callback. TryBuyOrShowPopup spends hard currency directly or offers the cheapest bundle
 * that covers the shortfall, and two flags persist through SaveManager.
 */
using System;
using System.IO;
using FrimaEngine;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Purchasing;
using com.garrarel.mobs.module.shop.template;



[FrimaManager]
public class IAPManager : MonoSingleton<IAPManager>, IStoreListener, ISavable {
	
	/// <summary>
	/// Passed to SaveManager; OnLoadFromFile reads the same two booleans whatever version it
	/// receives.
	/// </summary>
	private const int SAVE_VERSION = 2;
	
	private IStoreController m_Controller;
	private IExtensionProvider m_Extensions;
	/// <summary>
	/// Set by BuyItem and set to string.Empty at the end of ProcessPurchase; ProcessPurchase uses
	/// it as the product id when it gets null args, and records analytics only while it differs
	/// from string.Empty.
	/// </summary>
	private string m_BuyingItem;
	public MobsEvent<bool, string> OnPurchaseEvent;
	
	public FrimaEvent OnReadyEvent;
	
	/// <summary>
	/// Hard-currency amount to grant on the next successful purchase; zero makes
	/// OnPurchaseEventValidated treat the success as a one-time purchase instead.
	/// </summary>
	public int m_NextHCReward;
	
	/// <summary>
	/// Set on every processed purchase and cleared only by OnResetData; it is not written to the
	/// save.
	/// </summary>
	public bool m_SpentAndPTR;
	
	/// <summary>
	/// Id of the loading indicator from MainManager, or -1 when none is tracked.
	/// </summary>
	private int m_LoaderId = -1;
	
	private bool m_HasMadeTransaction;
	
	private bool m_FacebookUsed;
	
	private ShopArticleTemplate mShopArticle;
	
	private Promo mActivePromo;
	
	private Action mCallBackOnIAP;
	
	/// <summary>
	/// Set when a purchase starts here and reset only in Init; it decides whether success hides all
	/// loading and shows the success popup.
	/// </summary>
	private bool mManuelIAPTransaction;
	
	protected override void Init() {
		m_LoaderId = -1;
		mCallBackOnIAP = null;
		mManuelIAPTransaction = false;
		MonoSingleton<ServerManager>.Instance.OnInternetOnline += ServerManager_OnInternetOnline;
		MonoSingleton<NativeApiManager>.Instance.OnAuthenticationFinished += NativeApiManager_OnAuthenticationFinished;
		// Registration happens before UnityPurchasing starts because OnInitialized calls
		// Load(this).
		MonoSingleton<SaveManager>.Instance.Register(
			this,
			ApplicationConfig.ManagerId.IAPManager.ToString(),
			this);
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		
		var allShopsAndPromo = MonoSingleton<ShopManager>.Instance.GetPromoAndArticles();
		
		allShopsAndPromo.ForEach(shopArt =>
		    builder.AddProduct(shopArt.Key.externalProductId, ProductType.Consumable));
		
		foreach (var sku in MonoSingleton<ShopManager>.Instance.GetOneTimePurchasesShop_ProductID().Keys) {
			builder.AddProduct(sku,  ProductType.NonConsumable);
		}
		
		UnityPurchasing.Initialize(this, builder);
	}
	
	protected void ServerManager_OnInternetOnline() {
	}
	
	/// <summary>
	/// Clears the store's transaction log after authentication, whether it succeeded or not.
	/// </summary>
	protected void NativeApiManager_OnAuthenticationFinished(bool a_IsSuccess) {
		UnityPurchasing.ClearTransactionLog();
	}
	
	
	protected void OnDestroy() {
		if(MonoSingleton<ServerManager>.IsInstantiated) {
			MonoSingleton<ServerManager>.Instance.OnInternetOnline -= ServerManager_OnInternetOnline;
		}
		if(MonoSingleton<NativeApiManager>.IsInstantiated) {
			MonoSingleton<NativeApiManager>.Instance.OnAuthenticationFinished -= NativeApiManager_OnAuthenticationFinished;
		}
		if(MonoSingleton<SaveManager>.IsInstantiated) {
			MonoSingleton<SaveManager>.Instance.Unregister(this);
		}
		base.OnDestroy();
	}
	
	#region IStoreListener related functions
	
	/// <summary>
	/// Save data is loaded only once the store is ready; a failed load falls back to Reset so the
	/// flags still get defined values.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		m_Controller = controller;
		m_Extensions = extensions;
		if(!MonoSingleton<SaveManager>.Instance.Load(this)) {
			MonoSingleton<SaveManager>.Instance.Reset(this);
		}
		OnReadyEvent.Invoke();
	}
	
	/// <summary>
	/// The popup's OK handler is the empty internet-online handler, so closing it does nothing
	/// more.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error) {
		MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_IAP"), 
			MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
			ServerManager_OnInternetOnline,
			null);
	}
	
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
		m_SpentAndPTR = true;
		m_HasMadeTransaction = true;
		string prodId;
		if(e != null) {
			prodId = e.purchasedProduct.definition.id;
		} else {
			prodId = m_BuyingItem;
		}
		// The USD price is the localized price times CurrencyRate, for example 4.99 at a rate of
		// 0.75 gives 3.7425, which is added to both spend totals.
		if(m_BuyingItem != string.Empty) {
			double dd = Convert.ToDouble(GetPriceInUSD(prodId));
			
			MonoSingleton<AnalyticsManager>.Instance.AmountSpent += (float)dd;
			MonoSingleton<AnalyticsManager>.Instance.AmountSpentSession += (float)dd;
			MonoSingleton<AnalyticsManager>.Instance.NumberOfTransaction++;
		}
		// Persists the m_HasMadeTransaction flag set above.
		MonoSingleton<SaveManager>.Instance.Save(this);
		m_BuyingItem = string.Empty;
		OnPurchaseEvent.Invoke(true, prodId);
		OnPurchaseEventValidated(true, prodId);
		// Complete tells Unity IAP the purchase is finished, so it is not delivered again as
		// pending.
		return PurchaseProcessingResult.Complete;
	}
	
	/// <summary>
	/// Failures report an empty product id to listeners.
	/// </summary>
	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		OnPurchaseEvent.Invoke(false, string.Empty);
		OnPurchaseEventValidated(false, string.Empty);
	}
	
	#endregion
	
	#region ISavable implementation
	
	public int GetSaveVersion() {
		return SAVE_VERSION;
	}
	
	/// <summary>
	/// The write order must match OnLoadFromFile: Facebook flag first, then the transaction flag.
	/// </summary>
	public void OnSaveToFile(BinaryWriter a_BinWriter) {
		a_BinWriter.Write(m_FacebookUsed);
		a_BinWriter.Write(m_HasMadeTransaction);
	}
	
	public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version) {
		m_FacebookUsed = a_BinReader.ReadBoolean();
		m_HasMadeTransaction = a_BinReader.ReadBoolean();
	}
	
	/// <summary>
	/// Only the session spend flag is reset; the two saved flags keep their current values.
	/// </summary>
	public void OnResetData() {
		m_SpentAndPTR = false;
	}
	
	public void OnSaveToCloud(string a_GuidSave) {
	}
	
	public string OnLoadToCloud() {
		string retStr = string.Empty;
		return retStr;
	}
	
	#endregion
	
	/// <summary>
	/// Does not query the store; it only hides the loader and runs the pending callback.
	/// </summary>
	public void VerifyPendingPurchase() {
		OnRestoreTransactionDone();
	}
	
	/// <summary>
	/// Needs the store initialized, since m_Controller is null until OnInitialized.
	/// </summary>
	public void BuyItem(string aItemId) {
		mManuelIAPTransaction = true;
		m_BuyingItem = aItemId;
		m_Controller.InitiatePurchase(aItemId);
	}
	
	/// <summary>
	/// Stores the article, promo and callback for DoPurchase and OnPurchaseEventValidated. When
	/// online, it blocks the back button; the close handler of the result popup removes that block.
	/// When offline, it shows a popup whose OK runs the failure path.
	/// </summary>
	public void ValidateAndBuy(ShopArticleTemplate aShopArticle, Promo aActivePromo, Action aCallBackOnIAP = null) {
		FacebookEventTracker.Instance().ReportAddedToCart(aShopArticle.externalProductId,GetPriceCurrencyCode(),GetLocalizedPrice(aShopArticle.externalProductId));

		mShopArticle = aShopArticle;
		mActivePromo = aActivePromo;
		mCallBackOnIAP = aCallBackOnIAP;
		
		if (MonoSingleton<ServerManager>.Instance.InternetAvailable) {	
			BackButtonManager.AddBackButtonBlocker(this);
			mManuelIAPTransaction = true;
			ShowLoader();
			DoPurchase();
		} else {
			MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"), 
				MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
				()=>OnPurchaseEventValidated(false, string.Empty),
				null);
		}
	}
	
	
	/// <summary>
	/// With 30 hard currency and a price of 50, it asks ShopManager for the cheapest bundle
	/// covering 20. The granted quantity is the bundle's reward, or the promo's newQuantity when
	/// that is larger.
	/// </summary>
	public void TryBuyOrShowPopup(int a_HCPrice, Action<bool> a_ResultCallback) {
		try {
			if(a_ResultCallback == null) {
				a_ResultCallback = param1 => {};
			}
			
			if (MonoSingleton<CurrencyManager>.Instance.HardCurrency >= a_HCPrice) {
				MonoSingleton<CurrencyManager>.Instance.RemoveHardCurrency(a_HCPrice);
				a_ResultCallback(true);
			} else {
				var cheapestHCBundle = MonoSingleton<ShopManager>.Instance.GetCheapestHCBundle(a_HCPrice - MonoSingleton<CurrencyManager>.Instance.HardCurrency);
				
				if (cheapestHCBundle.Key != null && cheapestHCBundle.Key.reward != null) {
					
					int qty = cheapestHCBundle.Key.reward.quantity;
					if(cheapestHCBundle.Value != null && cheapestHCBundle.Value.newQuantity > qty)
					{
						qty = cheapestHCBundle.Value.newQuantity;
					}
					
					// m_NextHCReward is set just before buying so the success path grants
					// currency. The callback checks the balance again, because the bundle alone
					// may not cover the price.
					Action btn1Callback = () => {
						m_NextHCReward = qty;
						ValidateAndBuy(cheapestHCBundle.Key, MonoSingleton<ShopManager>.Instance.GetActivePromo(cheapestHCBundle.Key), () => {
							if (MonoSingleton<CurrencyManager>.Instance.HardCurrency >= a_HCPrice) {
								MonoSingleton<CurrencyManager>.Instance.RemoveHardCurrency(a_HCPrice);
								a_ResultCallback(true);
							} else {
								a_ResultCallback(false);
							}
						});
					};
					Action btn2Callback = () => {
						a_ResultCallback(false);
					};
					
					// The buy button shows the store's localized price only when online, since
					// prices come from the store catalog.
					string buy = MonoSingleton<ServerManager>.Instance.InternetAvailable ? GetLocalizedPriceString(cheapestHCBundle.Key.externalProductId) : MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_BUY_BUTTON");
					MonoSingleton<PopupManagerMobs>.Instance.ShowNotEnoughHCPopup(
						MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CANT_PURCHASE_TITLE"),
						MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_NEED_MORE_CRYSTALS"),
						MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_CURRENCY_TO_CRYSTALS", qty.ToString()),
						buy,
						MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_NO"),
						btn1Callback,
						btn2Callback);
				} else {
					a_ResultCallback(false);
				}
			}
		} catch(Exception) {
			if(a_ResultCallback != null) {
				a_ResultCallback(false);
			}
		}
	}
	
	public bool IsInit {
		get { 
			return m_Controller != null && m_Extensions != null;
		}
	}
	
	public bool FacebookUsed {
		get { 
			return m_FacebookUsed; 
		}
		set {
			m_FacebookUsed = value;
			MonoSingleton<SaveManager>.Instance.Save(this);
		}
	}

	
	/// <summary>
	/// Reads the currency code from the first product, so the catalog must hold at least one
	/// product.
	/// </summary>
	public string GetPriceCurrencyCode() {
		return m_Controller.products.all[0].metadata.isoCurrencyCode;
	}

	/// <summary>
	/// Returns "-" when the id is not in the store catalog.
	/// </summary>
	public string GetPriceInUSD(string aItemId) {
		foreach(var p in m_Controller.products.all) {
			if(aItemId == p.definition.id) {
				return  (Convert.ToDouble(p.metadata.localizedPrice) * CurrencyRateManager.CurrencyRate).ToString();
			}
		}
		return "-";
	}

	/// <summary>
	/// Returns 0 when the id is not in the store catalog.
	/// </summary>
	public float GetLocalizedPrice(string a_ItemID){
		
		foreach(var p in m_Controller.products.all) {
			if(a_ItemID == p.definition.id) {
				return (float)(p.metadata.localizedPrice);
			}
		}
		return 0f;
	}
	
	public string GetLocalizedPriceString(string a_ItemID){
		
		foreach(var p in m_Controller.products.all) {
			if(a_ItemID == p.definition.id) {
				return p.metadata.localizedPriceString;
			}
		}
		return "-";
	}
	
	public bool HasMadeTransaction {
		get { 
			return m_HasMadeTransaction; 
		}
	}
	
	protected void OnRestoreTransactionDone() {
		HideLoader();
		InvokeCallbackOnIAP();
	}
	
	private void DoPurchase() {
		BuyItem(mShopArticle.externalProductId);
	}
	
	/// <summary>
	/// Common end point for every purchase result. It hides the loaders, grants or unlocks the
	/// purchase on success, picks a popup, and refreshes the currency display.
	/// </summary>
	private void OnPurchaseEventValidated(bool aSuccess, string aProductId) {
		HideLoader();
		if(mManuelIAPTransaction) {
			MonoSingleton<MainManager>.Instance.HideAllLoading();
		}
		if(aSuccess) {
			if(m_NextHCReward > 0) {
				int hcQty = m_NextHCReward;
				m_NextHCReward = 0;
				// Quantities under 100 for a hard-currency shop article are replaced by the
				// article's reward, or by the active promo's new quantity when it is positive; for
				// example, 50 becomes 60 if the article rewards 60.
				if(hcQty < 100 && MonoSingleton<ShopManager>.Instance.GetHCShop().Exists(temp => temp.externalProductId == aProductId)) {
					ShopArticleTemplate hcShopTemplate = MonoSingleton<ShopManager>.Instance.GetHCShop().Find(temp => temp.externalProductId == aProductId);
					hcQty = hcShopTemplate.reward.quantity;
					if(mActivePromo != null && mActivePromo.GetNewQty() > 0){
						hcQty = mActivePromo.GetNewQty();
					}
				}
				HardCurrencyGain hardCurrencyGain = MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(hcQty, true);
				MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(hardCurrencyGain);
			} else {
				// A zero reward marks the product as a one-time purchase to activate.
				MonoSingleton<ShopManager>.Instance.ActivateOneTimePurchase(aProductId);
			}
			// The OK button runs the pending callback, and closing the popup removes the
			// back-button blocker added in ValidateAndBuy.
			if(mManuelIAPTransaction) {
				MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_IAP_POPUP_TITLE"),
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_IAP_POPUP_TRANSACTION_SUCCESS"), 
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
					()=> {
						InvokeCallbackOnIAP();
					},
					aOkPopup => BackButtonManager.RemoveBackButtonBlocker(this));
			}
		} else {
			// A failure while not authenticated shows the login-required popup instead of the
			// generic failure popup.
			if(!MonoSingleton<NativeApiManager>.Instance.IsAuthenticated) {
				MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_FOR_IAP"), 
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
					()=> {
						InvokeCallbackOnIAP();
					},
					aOkPopup => BackButtonManager.RemoveBackButtonBlocker(this));
			} else {
				MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_IAP_POPUP_TITLE"),
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_SHOP, "SHOP_IAP_POPUP_TRANSACTION_FAILED"), 
					MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
					()=> {
						InvokeCallbackOnIAP();
					},
					aOkPopup => BackButtonManager.RemoveBackButtonBlocker(this));
			}
		}
		// The hard-currency display is refreshed after both success and failure.
		MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetCurrency(ECurrencyUI.HARD_CURRENCY);
	}
	
	/// <summary>
	/// Only ids above zero are hidden, and the field goes back to -1 afterwards.
	/// </summary>
	private void HideLoader() {
		if(m_LoaderId > 0) {
			MonoSingleton<MainManager>.Instance.HideLoading(m_LoaderId);
			m_LoaderId = -1;
		}
	}
	
	/// <summary>
	/// The new loader is shown before the previous one is hidden, so some loader is on screen
	/// throughout.
	/// </summary>
	private void ShowLoader() {
		int loader = m_LoaderId;
		m_LoaderId = MonoSingleton<MainManager>.Instance.ShowLoading();
		if(loader >= 0) {
			MonoSingleton<MainManager>.Instance.HideLoading(loader);
		}
	}
	
	/// <summary>
	/// The field is cleared before the call, so each callback runs at most once even if it starts
	/// another purchase.
	/// </summary>
	private void InvokeCallbackOnIAP() {
		if(mCallBackOnIAP != null) {
			Action callbackOnIAP = mCallBackOnIAP;
			mCallBackOnIAP = null;
			callbackOnIAP();
		}
	}
}
