/*
 * Drives the row of power-up widgets on the HUD. Each frame, Update refreshes every widget and
 * switches the wallet between hard currency and juice, depending on whether any widget has its
 * cooldown tray open. ShowUnlocked and HideAll toggle m_IsShown and stop the routines tracked in
 * m_ActiveRoutines. They then clear the widgets' animator triggers and start a cascade that moves
 * each shown widget in or out one after another. Unlocking an upgrade also starts the show
 * cascade.
 */
using FrimaEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerupHUD : MonoBehaviour
{
	/// <summary>
	/// Pause between consecutive widgets in a cascade, and before the first widget is hidden.
	/// </summary>
	private const float CASCADE_DELAY = 0.05f;

	public Color m_DefaultColor = Color.white;

	public Color m_CooldownColor = Color.white;

	public Color m_ActiveColor = Color.yellow;

	public Color m_FairyColor = new Color32(39, 39, 39, 255);

	/// <summary>
	/// Routines started by the show, hide and unlock paths, kept so a later show or hide can stop
	/// them before starting its own.
	/// </summary>
	private List<Coroutine> m_ActiveRoutines = new List<Coroutine>();

	private bool m_IsShown;

	public List<PowerupWidget> m_PowerupWidgets;

	private const float ANIMATION_DURATION = 0.4f;

	/// <summary>
	/// Widget count cached in Start and used by Update, so only the widgets listed at that point
	/// are refreshed each frame.
	/// </summary>
	private int m_PwUpWidgetCount;

	private bool m_WidgetHasTrayOpen;

	private void Start()
	{
		MonoSingleton<UpgradeManager>.Instance.OnUpgradeUnlocked += OnObjectUnlocked;
		m_PwUpWidgetCount = m_PowerupWidgets.Count;
	}

	private void OnDestroy()
	{
		if (MonoSingleton<UpgradeManager>.IsInstantiated)
		{
			MonoSingleton<UpgradeManager>.Instance.OnUpgradeUnlocked -= OnObjectUnlocked;
		}
	}

	private void Update()
	{
		// Starts false each frame so the wallet goes back to hard currency as soon as every tray
		// has closed.
		m_WidgetHasTrayOpen = false;
		for (int i = 0; i < m_PwUpWidgetCount; i++)
		{
			m_PowerupWidgets[i].UpdateDisplay();
			bool isCooldownTrayOpen = m_PowerupWidgets[i].GetIsCooldownTrayOpen();
			if (isCooldownTrayOpen)
			{
				m_WidgetHasTrayOpen = true;
			}
		}
		// Juice is shown while any tray is open, otherwise hard currency.
		MonoSingleton<GameManager>.Instance.m_GameUI.m_WalletUi.SetCurrencyMode((!m_WidgetHasTrayOpen) ? ECurrencyUI.HARD_CURRENCY : ECurrencyUI.JUICE);
	}

	public Coroutine HideAll()
	{
		if (m_IsShown)
		{
			m_IsShown = false;
			// The order matters: earlier cascades are stopped and triggers cleared before the new
			// cascade starts, so leftover In or Out steps cannot interleave with it.
			CoroutineExtensions.SafeStopAndClear(m_ActiveRoutines, this);
			ResetAllTriggers();
			Coroutine item = StartCoroutine(HideAllCoroutine());
			m_ActiveRoutines.Add(item);
		}
		return null;
	}

	/// <summary>
	/// Timing example: with three shown widgets the routine runs 0.05 + 3 × 0.05 + 0.4 = 0.6
	/// seconds; widgets whose power-up is not shown are skipped without waiting.
	/// </summary>
	private IEnumerator HideAllCoroutine()
	{
		yield return new WaitForSeconds(CASCADE_DELAY);
		for (int i = 0; i < m_PowerupWidgets.Count; i++)
		{
			EPowerUp pwUpTyp = m_PowerupWidgets[i].m_PowerUpType;
			if (MonoSingleton<PowerUpsManager>.Instance.IsPowerUpShown(pwUpTyp))
			{
				m_PowerupWidgets[i].Out();
				yield return new WaitForSeconds(CASCADE_DELAY);
			}
		}
		yield return new WaitForSeconds(0.4f);
	}

	public Coroutine ShowUnlocked()
	{
		if (!m_IsShown)
		{
			m_IsShown = true;
			CoroutineExtensions.SafeStopAndClear(m_ActiveRoutines, this);
			ResetAllTriggers();
			Coroutine item = StartCoroutine(ShowUnlockedRoutine());
			m_ActiveRoutines.Add(item);
		}
		return null;
	}

	private IEnumerator ShowUnlockedRoutine()
	{
		for (int i = 0; i < m_PowerupWidgets.Count; i++)
		{
			PowerupWidget widget = m_PowerupWidgets[i];
			bool shown = MonoSingleton<PowerUpsManager>.Instance.IsPowerUpShown(widget.m_PowerUpType);
			if (shown)
			{
				widget.In();
				yield return new WaitForSeconds(CASCADE_DELAY);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Runs the show cascade directly, without checking or changing m_IsShown.
	/// </summary>
	private void OnObjectUnlocked(ECurveId aCurveId)
	{
		Coroutine item = StartCoroutine(ShowUnlockedRoutine());
		m_ActiveRoutines.Add(item);
	}

	private void ResetAllTriggers()
	{
		for (int i = 0; i < m_PowerupWidgets.Count; i++)
		{
			m_PowerupWidgets[i].ResetAllTriggers(i);
		}
	}

	/// <summary>
	/// Finds the widget whose power-up uses the given curve id and returns its button, or null if
	/// no widget matches.
	/// </summary>
	public UIButtonMob GetPowerUpButton(ECurveId aCurveId)
	{
		UIButtonMob result = null;
		for (int i = 0; i < m_PowerupWidgets.Count; i++)
		{
			PowerupWidget powerupWidget = m_PowerupWidgets[i];
			BasePowerUp powerUp = MonoSingleton<PowerUpsManager>.Instance.GetPowerUp(powerupWidget.m_PowerUpType);
			if (powerUp.m_CurveId == aCurveId)
			{
				result = powerupWidget.m_Button;
				break;
			}
		}
		return result;
	}
}
