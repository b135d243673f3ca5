/*
 * Drives one power-up button on the HUD. Each frame PowerupHUD calls UpdateDisplay, which reads
 * the power-up's state from PowerUpsManager. It then sets colours, the progress bar, the timer
 * label and animator flags for the fairy, active, cooldown, ready or locked state. A click on a
 * cooling-down power-up opens a tray, and a second click activates the perk that resets the
 * cooldown. The tray closes after 2.5 seconds, on a touch outside it, or when the widget goes out.
 * In and Out set m_IsIn, which gates clicks, and reset the cached timer values so the labels
 * redraw.
 */
using FrimaEngine;
using System.Text;
using UnityEngine;

public class PowerupWidget : MonoBehaviour
{
	public Animator m_Animator;

	public EPowerUp m_PowerUpType;

	public UIButtonMob m_Button;

	public UIProgressBar m_ProgressBar;

	public GameObject m_TimerContainer;

	public GameObject m_SoftBlockerSearchFrom;

	public UISprite m_ColorSprite;

	public StateMachine m_StateMachine;

	public PowerupHUD m_PowerupHud;

	public UILabel m_TimerLabel;

	public UILabel m_CooldownPromoPrice;

	public UILabel m_CooldownNormalPrice;

	public UISprite m_LockSprite;

	private readonly int m_InTriggerName = Animator.StringToHash("In");

	private readonly int m_ReadyTriggerName = Animator.StringToHash("Ready");

	private readonly int m_ClicTriggerName = Animator.StringToHash("Clic");

	private readonly int m_BreakerTriggerName = Animator.StringToHash("Breaker");

	private readonly int m_ActiveBoolName = Animator.StringToHash("Active");

	private readonly int m_ShowCooldownBool = Animator.StringToHash("ShowCooldown");

	private readonly int m_CooldownTrayInBool = Animator.StringToHash("CooldownTrayIn");

	private readonly int m_CooldownPulseTrigger = Animator.StringToHash("CooldownPulse");

	/// <summary>
	/// A single builder shared by all widgets and cleared before each format, so no new builder is
	/// allocated per label update.
	/// </summary>
	private static readonly StringBuilder m_StringBuilder = new StringBuilder();

	/// <summary>
	/// The last durations written to the label, compared by TimeChanged so text is rebuilt only
	/// when the displayed minute or second changes.
	/// </summary>
	private float m_LastDuration;

	private float m_LastCooldownTimer;

	/// <summary>
	/// Seconds left before an open tray closes by itself, reloaded to 2.5 every frame while the
	/// tray is closed.
	/// </summary>
	private float m_TimeAutoTrayClose;

	private bool m_IsIn;

	private BasePerk m_ResetCooldownPerk;

	/// <summary>
	/// Backed by an animator bool, so the animator holds this state rather than a field.
	/// </summary>
	private bool IsCooldownShown
	{
		get
		{
			return m_Animator.GetBool(m_ShowCooldownBool);
		}
		set
		{
			m_Animator.SetBool(m_ShowCooldownBool, value);
		}
	}

	public bool GetIsCooldownTrayOpen()
	{
		return IsCooldownTrayOpen;
	}

	private bool IsCooldownTrayOpen
	{
		get
		{
			return m_Animator.GetBool(m_CooldownTrayInBool);
		}
		set
		{
			m_Animator.SetBool(m_CooldownTrayInBool, value);
		}
	}

	private void Awake()
	{
		m_ColorSprite.color = Color.white;
		MonoSingleton<InputManager>.Instance.AddDelegate_Touch(OnTouch);
		// The perk is looked up through the power-up's curve id. UpdateResetCooldownDisplay uses
		// it right after this line, so it is needed from Awake on.
		m_ResetCooldownPerk = MonoSingleton<PerkManager>.Instance.GetPerkFromPowerUp(MonoSingleton<PowerUpsManager>.Instance.GetPowerUp(m_PowerUpType).m_CurveId);
		MonoSingleton<PerkManager>.Instance.m_OnPerkActivate.Register(PerkManager_OnPerkActivate, this);
		UpdateResetCooldownDisplay();
	}

	protected virtual void OnDestroy()
	{
		if (MonoSingleton<InputManager>.IsInstantiated)
		{
			MonoSingleton<InputManager>.Instance.RemoveDelegate_Touch(OnTouch);
		}
		if (MonoSingleton<PerkManager>.IsInstantiated)
		{
			MonoSingleton<PerkManager>.Instance.m_OnPerkActivate.Unregister(PerkManager_OnPerkActivate);
		}
		m_ResetCooldownPerk = null;
	}

	public void UpdateDisplay()
	{
		// Widgets whose power-up is not shown are left untouched.
		if (MonoSingleton<PowerUpsManager>.Instance.IsPowerUpShown(m_PowerUpType))
		{
			BasePowerUp powerUp = MonoSingleton<PowerUpsManager>.Instance.GetPowerUp(m_PowerUpType);
			bool flag = powerUp.IsCooldown || powerUp.IsActive;
			// SetActive is called only when the desired state differs from the current one.
			if (m_TimerContainer.activeSelf != flag)
			{
				m_TimerContainer.SetActive(flag);
			}
			UpdatePowerup(powerUp);
			UpdateCooldownPulse(powerUp);
			UpdateTryCloseOpenTray();
		}
	}

	/// <summary>
	/// Only one state branch runs, in this order of precedence: fairy, then active, then cooldown,
	/// then ready if unlocked. The lock sprite and the animator's Active bool are set afterwards,
	/// on top of whichever branch ran.
	/// </summary>
	private void UpdatePowerup(BasePowerUp powerUp)
	{
		if (powerUp.IsFairyPowerUp)
		{
			UpdateFairyPowerup();
		}
		else if (powerUp.IsActive)
		{
			UpdateActive(powerUp);
		}
		else if (powerUp.IsCooldown)
		{
			UpdateInCooldown(powerUp);
		}
		else if (!powerUp.IsCooldown && powerUp.Unlocked)
		{
			UpdateReady();
		}
		if (!powerUp.Unlocked)
		{
			UpdateLocked();
		}
		else
		{
			m_LockSprite.gameObject.SetActive(false);
		}
		m_Animator.SetBool(m_ActiveBoolName, powerUp.IsActive && powerUp.Unlocked);
	}

	private void UpdateFairyPowerup()
	{
		m_ColorSprite.color = m_PowerupHud.m_FairyColor;
		m_ProgressBar.value = 1f;
		m_TimerLabel.text = string.Empty;
		IsCooldownShown = false;
	}

	private void UpdateActive(BasePowerUp powerUp)
	{
		m_ColorSprite.invert = false;
		m_ColorSprite.color = m_PowerupHud.m_ActiveColor;
		// Fills in proportion to the time left, for example 5 of 20 seconds gives 0.25.
		m_ProgressBar.value = powerUp.Duration / powerUp.DurationMax;
		if (TimeChanged(m_LastDuration, powerUp.Duration))
		{
			m_TimerLabel.text = TimeToString(powerUp.Duration);
			m_LastDuration = powerUp.Duration;
		}
		IsCooldownShown = false;
	}

	private void UpdateInCooldown(BasePowerUp powerUp)
	{
		m_ColorSprite.invert = true;
		m_ColorSprite.color = m_PowerupHud.m_CooldownColor;
		// Fills as the cooldown runs out, for example 30 of 120 seconds left gives 1 − 0.25 =
		// 0.75.
		m_ProgressBar.value = 1f - powerUp.Cooldown / powerUp.CooldownMax;
		if (TimeChanged(m_LastCooldownTimer, powerUp.Cooldown))
		{
			m_TimerLabel.text = TimeToString(powerUp.Cooldown);
			m_LastCooldownTimer = powerUp.Cooldown;
			// Prices are refreshed only when the displayed second changes, not every frame.
			UpdateResetCooldownDisplay();
		}
		IsCooldownShown = true;
	}

	private void UpdateReady()
	{
		m_Animator.SetTrigger(m_ReadyTriggerName);
		m_ColorSprite.color = m_PowerupHud.m_DefaultColor;
		m_ProgressBar.value = 1f;
		IsCooldownShown = false;
	}

	private void UpdateLocked()
	{
		m_TimerContainer.gameObject.SetActive(true);
		m_TimerLabel.text = string.Empty;
		m_ProgressBar.value = 0f;
		m_LockSprite.gameObject.SetActive(true);
	}

	/// <summary>
	/// Counts frame time down while the tray is open, for example 2.5 seconds at 60 fps is about
	/// 150 frames before the tray closes.
	/// </summary>
	private void UpdateTryCloseOpenTray()
	{
		if (IsCooldownTrayOpen)
		{
			m_TimeAutoTrayClose -= Time.deltaTime;
			if (m_TimeAutoTrayClose <= 0f)
			{
				IsCooldownTrayOpen = false;
			}
		}
		else
		{
			m_TimeAutoTrayClose = 2.5f;
		}
	}

	private void UpdateResetCooldownDisplay()
	{
		// The promo label is hidden by scaling it to zero when no promo is active.
		if (m_ResetCooldownPerk.IsPromoActive())
		{
			SetPromoPrice(true, m_ResetCooldownPerk.GetBaseCost().ToString());
			SetNormalPrice(m_ResetCooldownPerk.GetPromoCost().ToString());
		}
		else
		{
			SetPromoPrice(false, m_ResetCooldownPerk.GetBaseCost().ToString());
			SetNormalPrice(m_ResetCooldownPerk.GetBaseCost().ToString());
		}
	}

	public void Button_ClickPowerup()
	{
		// Clicks are ignored while the widget is out.
		if (m_IsIn)
		{
			if (MonoSingleton<PowerUpsManager>.Instance.IsPowerUpOnCooldown(m_PowerUpType) && !MonoSingleton<PowerUpsManager>.Instance.IsPowerUpActive(m_PowerUpType))
			{
				// The first click opens the tray, and a click while it is open activates the
				// reset-cooldown perk.
				if (!IsCooldownTrayOpen)
				{
					IsCooldownTrayOpen = true;
				}
				else if (IsCooldownTrayOpen)
				{
					m_ResetCooldownPerk.Activate();
				}
			}
			else
			{
				BasePowerUp powerUp = MonoSingleton<PowerUpsManager>.Instance.GetPowerUp(m_PowerUpType);
				// A locked power-up opens the upgrade screen on the power-ups section instead of
				// activating.
				if (!MonoSingleton<UpgradeManager>.Instance.UpgradeIsUnlocked(powerUp.m_CurveId))
				{
					MonoSingleton<GameManager>.Instance.m_UpgradeScreen.SetPanelOpenState(true, UpgradeScreen.UpgradeSection.PowerUps);
					MonoSingleton<GameManager>.Instance.m_OnFirstUnlockPowerUp.Invoke(powerUp.m_CurveId);
				}
				else if (MonoSingleton<PowerUpsManager>.Instance.CanActivatePowerUp(m_PowerUpType))
				{
					MonoSingleton<PowerUpsManager>.Instance.ActivatePowerUP(m_PowerUpType);
					// Ready is reset so the animator does not replay the ready state after the
					// click.
					m_Animator.ResetTrigger(m_ReadyTriggerName);
					m_Animator.SetTrigger(m_ClicTriggerName);
				}
			}
		}
	}

	public void ResetAllTriggers(int i)
	{
		m_Animator.ResetTrigger(m_InTriggerName);
		m_Animator.ResetTrigger(m_ReadyTriggerName);
		m_Animator.ResetTrigger(m_ClicTriggerName);
		m_Animator.ResetTrigger(m_BreakerTriggerName);
	}

	/// <summary>
	/// Compares whole minutes and whole seconds. For 65.9 against 65.3 both give 1 minute and 5
	/// seconds, so the result is false; 65.9 against 64.9 differ in seconds, so the result is true.
	/// </summary>
	private bool TimeChanged(float lastTime, float newTime)
	{
		int num = Mathf.FloorToInt(lastTime / 60f);
		int num2 = Mathf.FloorToInt(lastTime % 60f);
		int num3 = Mathf.FloorToInt(newTime / 60f);
		int num4 = Mathf.FloorToInt(newTime % 60f);
		return num != num3 || num2 != num4;
	}

	/// <summary>
	/// Formats as minutes, a colon and two-digit seconds, for example 125.7 becomes "2:05";
	/// negative times are clamped to "0:00" by default.
	/// </summary>
	private string TimeToString(float time, bool clampZero = true)
	{
		if (clampZero && time < 0f)
		{
			time = 0f;
		}
		int num = Mathf.FloorToInt(time / 60f);
		int num2 = Mathf.FloorToInt(time % 60f);
		m_StringBuilder.Length = 0;
		m_StringBuilder.Append(Mathf.FloorToInt(num));
		m_StringBuilder.Append(':');
		m_StringBuilder.Append(num2.ToString("00"));
		return m_StringBuilder.ToString();
	}

	/// <summary>
	/// Fires the pulse trigger on every frame in which the cooldown is shown, its tray is closed,
	/// the power-up is unlocked and UiConfig.ShouldWarn returns true.
	/// </summary>
	private void UpdateCooldownPulse(BasePowerUp aPowerup)
	{
		if (UiConfig.ShouldWarn() && IsCooldownShown && !IsCooldownTrayOpen && aPowerup.Unlocked)
		{
			m_Animator.SetTrigger(m_CooldownPulseTrigger);
		}
	}

	public void In()
	{
		m_Animator.SetBool("In", true);
		if (!m_IsIn)
		{
			m_IsIn = true;
			ResetCachedValues();
		}
	}

	public void Out()
	{
		m_Animator.SetBool("In", false);
		if (m_IsIn)
		{
			m_IsIn = false;
			IsCooldownTrayOpen = false;
			ResetCachedValues();
		}
	}

	/// <summary>
	/// With −1 cached, floor(−1/60) and floor(−1 % 60) both give −1, which never matches a
	/// non-negative time, so the next update always redraws the label.
	/// </summary>
	private void ResetCachedValues()
	{
		m_LastCooldownTimer = -1f;
		m_LastDuration = -1f;
	}

	private void OnTouch(TouchInfo aTouchInfo)
	{
		// Only a touch-down whose UI hit lies outside the m_SoftBlockerSearchFrom hierarchy closes
		// the tray.
		if (IsCooldownTrayOpen && !GameObjectUtil.IsGameObjectInChildrens(m_SoftBlockerSearchFrom.gameObject, aTouchInfo.m_UIHit) && aTouchInfo.m_IsDown)
		{
			IsCooldownTrayOpen = false;
		}
	}

	private void SetPromoPrice(bool aPromoEnabled, string aPriceText)
	{
		float num = 1f;
		if (!aPromoEnabled)
		{
			num = 0f;
		}
		m_CooldownPromoPrice.transform.localScale = Vector3.one * num;
		m_CooldownPromoPrice.text = aPriceText;
	}

	private void SetNormalPrice(string aPriceText)
	{
		m_CooldownNormalPrice.text = aPriceText;
	}

	private void PerkManager_OnPerkActivate(ECurveId a_PerkCurveId)
	{
		// Reacts only when the activated perk is this widget's reset-cooldown perk, playing a
		// hard-currency effect on the button and a purchase sound.
		if (a_PerkCurveId == m_ResetCooldownPerk.m_CurveId)
		{
			MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_HARD_CURRENCY, m_Button);
			AudioController.Play(ESFXs.SFX_GUI_Select_BuyWithGems.ToString());
		}
	}
}
