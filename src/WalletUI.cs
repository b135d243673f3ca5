/*
 * Currency wallet widget driven by swappable mode objects. It owns one instance of each WalletMode
 * subclass, and the CurrentWalletMode setter calls OnUnselectedMode on the old mode and
 * OnSelectedMode on the new one. While the animation mode plays, mode changes are not applied, but
 * the newest currency mode is remembered and StopAnimation restores it. A static registry of live
 * wallets lets GetForAnimation pick which wallet plays a currency animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WalletUI : UnityBehaviour
{
	public WalletType m_WalletType;

	public Transform m_IconTarget;
	
	[SerializeField]
	private BounceUi m_JuiceWalletBgBounce;

	[SerializeField]
    private UISprite m_WalletSprite;
	[SerializeField]
    private UILabel m_WalletLabel;
	[SerializeField]
    private UISprite m_WalletBackgroundSprite;
	public ECurrencyUI m_StartType = ECurrencyUI.NONE;
	/// <summary>
	/// Shared by all wallets: each one is added in Awake and removed in OnDestroy.
	/// </summary>
	private static List<WalletUI> m_Instances = new List<WalletUI>();

	public string m_JuiceSpriteName;

	public string m_RelicSpriteName;
	
	public string m_HardCurrencySpriteName;
	public string m_StarsCurrencySpriteName;

    private HiddenWalletMode m_HiddenWalletMode;

	private JuiceWalletMode m_JuiceWalletMode;
	private WalletAnimationMode m_WalletAnimationMode;
	private WalletMode m_CurrentWalletMode;
    private HardCurrencyWalletMode m_HardCurrencyWalletMode;
	private PrestigeWalletMode m_PrestigeWalletMode;
	private StarWalletMode m_StarsWalletMode;

	/// <summary>
	/// Newest currency mode requested, even if a playing animation blocked it; StopAnimation
	/// returns to this mode.
	/// </summary>
	private CurrencyWalletMode m_LatestCurrencyWalletMode;
	
	public UISprite GetWalletSprite
	{
		get
		{
			return m_WalletSprite;
		}
	}
	public WalletMode CurrentWalletMode
	{
		get
		{
			return m_CurrentWalletMode;
		}
		set
		{
			// Setting the mode that is already current does nothing, so the callbacks do not
			// repeat.
			if (value != m_CurrentWalletMode)
			{
				// Recorded before the animation check, so a request that the animation blocks is
				// still the one StopAnimation restores.
				CurrencyWalletMode newCurrencyMode = value as CurrencyWalletMode;
				if (newCurrencyMode != null)
				{
					m_LatestCurrencyWalletMode = newCurrencyMode;
				}

                // While the animation mode plays, the switch is dropped; only the currency request
                // recorded above survives.
                if (!m_WalletAnimationMode.IsPlaying)
				{
					// The current mode is null before the first assignment in Awake, hence the
					// null checks.
					if (m_CurrentWalletMode!=null) m_CurrentWalletMode.OnUnselectedMode(this);
					m_CurrentWalletMode = value;
					if (m_CurrentWalletMode != null) m_CurrentWalletMode.OnSelectedMode(this);
				}
			}
		}
	}

	public void SetWalletVisibility(bool aState)
	{
        m_WalletSprite.gameObject.SetActive(aState);
		m_WalletLabel.gameObject.SetActive(aState);
		m_WalletBackgroundSprite.gameObject.SetActive(aState);
	}
	
	private void Awake()
	{
		// A NONE start type selects the juice mode, not the hidden mode.
		if (m_StartType != ECurrencyUI.NONE)
			SetCurrencyMode(m_StartType);
		else 
			CurrentWalletMode = m_JuiceWalletMode;

		m_Instances.Add(this);
    }

	public WalletUI()
	{
		// The modes are built here, so they exist before Awake selects one.
		m_HiddenWalletMode = new HiddenWalletMode();
		m_WalletAnimationMode = new WalletAnimationMode();
		m_JuiceWalletMode = new JuiceWalletMode();  
		m_HardCurrencyWalletMode = new HardCurrencyWalletMode();        
		m_PrestigeWalletMode = new PrestigeWalletMode();
		m_StarsWalletMode = new StarWalletMode();
	}
	
	private bool m_RefreshNextUpdate;


	private Action<ChangeWalletArgs> m_ChangeCurrencyAction;

	
	public void SetChangeAction(Action<ChangeWalletArgs> aAction, string aAsker)
	{
		// Only one pending action is kept; a second call before LateUpdate replaces the first.
		m_ChangeCurrencyAction = aAction;

	}
	
	public void LateUpdate()
	{
		// The pending action receives the label, icon and bounce and is then cleared, so it is
		// passed to SafeInvoke in only one LateUpdate.
		ChangeWalletArgs arg = new ChangeWalletArgs { m_Label = m_WalletLabel, m_Icon = m_WalletSprite, m_BounceUI = m_JuiceWalletBgBounce };
		FunctionUtil.SafeInvoke(m_ChangeCurrencyAction, arg);
		m_ChangeCurrencyAction = null;
	}

    protected void OnDestroy()
    {
		base.OnDestroy();

		// Keeps GetForAnimation from returning a destroyed wallet.
		m_Instances.Remove(this);
    }
    
	public void StartAnimation(ECurrencyUI aCurrencyType, List<string> aWalletValues)
	{
		// The animation mode is selected before it is started with the values.
		CurrentWalletMode = m_WalletAnimationMode;
		m_WalletAnimationMode.StartAnimation(this, aCurrencyType, aWalletValues);
	}

	public void HideWallet()
	{
        CurrentWalletMode = m_HiddenWalletMode;
    }

	public void StartJuiceWalletMode()
	{
		CurrentWalletMode = m_JuiceWalletMode;
	}

    public void StartHardCurrencyWalletMode()
    {
        CurrentWalletMode = m_HardCurrencyWalletMode;
    }

	public void StartPrestigeCurrencyMode()
	{
		CurrentWalletMode = m_PrestigeWalletMode;
	}

	public void StarStarsCurrencyMode()
	{
		CurrentWalletMode = m_StarsWalletMode;
	}

	public void ShowNextAnimationValue()
	{
		CurrentWalletMode.ShowNextAnimationValue(this);
	}

	public void StopAnimation()
	{
		m_WalletAnimationMode.StopAnimation();
		// Returns to the newest currency mode; if none was ever set, this assigns null.
		CurrentWalletMode = m_LatestCurrencyWalletMode;
	}

	public void SetCurrencyMode(ECurrencyUI aCurrencyType)
	{
		switch (aCurrencyType)
		{
			case ECurrencyUI.NONE:				
				HideWallet();
				break;
			case ECurrencyUI.JUICE:
				StartJuiceWalletMode();
				break;
			case ECurrencyUI.HARD_CURRENCY:
				StartHardCurrencyWalletMode();
				break;
			case ECurrencyUI.RELIC:
				StartPrestigeCurrencyMode();
				break;
			case ECurrencyUI.STAR:
				StarStarsCurrencyMode();
				break;
			// Unlisted values fall back to the juice mode.
			default:
				CurrentWalletMode = m_JuiceWalletMode;
				break;
		}
	}

	/// <summary>
	/// Picks a wallet in this order: a NewBuffScreenHC wallet for hard currency; for a FaceSelector
	/// request, the first FaceSelector wallet or null; the HUD wallet for juice; the upgrade screen
	/// wallet for any currency; otherwise the first SlidingWalletUI, or null. For example, juice
	/// with a visible HUD wallet returns the HUD wallet even when the upgrade screen is open.
	/// </summary>
	public static WalletUI GetForAnimation(ECurrencyUI aCurrencyType, WalletType aWalletType)
	{
		// The currency test does not depend on x, so for any other currency no wallet matches.
		var hardCurrencyWallet = m_Instances.Find(x => x.m_WalletType == WalletType.NewBuffScreenHC && aCurrencyType == ECurrencyUI.HARD_CURRENCY );
		if (hardCurrencyWallet)
		{
			return hardCurrencyWallet;
		}

		if (aWalletType == WalletType.FaceSelector)
		{
			return m_Instances.Find(x => x.m_WalletType == WalletType.FaceSelector);
		}
		// A wallet counts only if GameManager exists, its screen is shown, its mode is not hidden
		// and it is active in the hierarchy; && stops at the first failing check, so later members
		// are read only once earlier ones pass.
		bool isGameWalletValid = MonoSingleton<GameManager>.IsInstantiated &&
		                         MonoSingleton<GameManager>.Instance.m_GameUI &&
		                         MonoSingleton<GameManager>.Instance.m_GameUI.IsHudShown &&
		                         !(MonoSingleton<GameManager>.Instance.m_GameUI.m_WalletUi.m_CurrentWalletMode is HiddenWalletMode) &&
		                         MonoSingleton<GameManager>.Instance.m_GameUI.m_WalletUi.gameObject.activeInHierarchy;
		
		bool isUpgradeScreenWalletValid = MonoSingleton<GameManager>.IsInstantiated &&
		                                  MonoSingleton<GameManager>.Instance.m_UpgradeScreen &&
		                                  MonoSingleton<GameManager>.Instance.m_UpgradeScreen.IsPanelOpen &&
		                                  !(MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_UpgradeScreenWallet.m_CurrentWalletMode is HiddenWalletMode) &&
		                                  MonoSingleton<GameManager>.Instance.m_UpgradeScreen.m_UpgradeScreenWallet.gameObject.activeInHierarchy;

		if (aCurrencyType == ECurrencyUI.JUICE && isGameWalletValid)
		{
			return MonoSingleton<GameManager>.Instance.m_GameUI.m_WalletUi; 
		}
		
		if (isUpgradeScreenWalletValid)
		{
			return
				MonoSingleton<GameManager>.Instance.m_UpgradeScreen
					.m_UpgradeScreenWallet;
		}
		// Last resort: the first registered SlidingWalletUI, or null if there is none.
		var lobbyWallet = m_Instances.Find(x => x is SlidingWalletUI );
		return lobbyWallet;
    }
}
