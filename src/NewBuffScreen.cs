/*
 * Runs a paused, modal screen that offers up to three randomly drawn buffs from BuffManager. The
 * player can select one, buy it or pay to reroll the offer, and the screen then animates back out.
 * Start pauses the game under a fixed pause id and fades everything in; Back releases that pause
 * and DelayedBack hides the screen. The rerolling, buying and closing state plus the info-box flag
 * gate every click through CanClickButton. Reroll and buy each run as coroutines that disable the
 * artifact buttons, replay roll animations on fixed delays and clear the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FrimaEngine;
using UnityEngine;

public class NewBuffScreen : UIScreen
{
	private const float m_DestroyDelay = 1.5f;

	private const float m_RerollLogicDelay = 1f;

	public List<BuffButton> m_Buffs;

	public MultiSpriteBehavior m_KingMeshRenderer;

	private MultiSprite m_KingMultisprite;

	public UISprite m_CloseBlocker;

	public UIPanel m_Panel;

	public UILabel m_GreetingsLabel;

	public UILabel m_BuyPriceLabel;

	public UILabel m_RerollPriceLabel;

	public UILabel m_SelectionTitleLabel;

	public UILabel m_SelectionLevelLabel;

	public UILabel m_SelectionDescriptionLabel;

	public UILabel m_SelectWiselyLabel;

	public UILabel m_HardCurrencyLabel;

	public UILabel m_PrestigeCurrencyLabel;

	public List<UIButtonMob> m_ArtifactButtons;

	public UIButtonMob m_RerollButton;

	public UIButtonMob m_UnlockBuffButton;

	public List<NewBuffScreenAnimationTriggerItem> m_InOutObjects;

	public Animator m_InfoContainer;

	public Animator m_PayRerollAnimator;

	public AnimationEventReceiver m_InfoboxEventReceiver;

	/// <summary>
	/// The current offer: entry i matches m_Buffs[i], and buttons past its count are disabled.
	/// </summary>
	private List<BuffConfig> m_RandomBuffs;

	private BuffConfig m_SelectedBuff;

	private Sequence m_AlphaInSequence;

	private Coroutine m_BackCoroutine;

	/// <summary>
	/// Null when nothing is selected; cleared after every reroll and purchase.
	/// </summary>
	private int? m_SelectedIndex;

	private bool m_IsRerolling;

	private bool m_IsBuying;

	/// <summary>
	/// Set only by the infobox_in animation event and never cleared here, so clicks stay blocked
	/// until the opening animation reaches that event.
	/// </summary>
	private bool m_InfoboxIn;

	/// <summary>
	/// Last alpha written by SetOverallAlpha; the DOTween getter reads it as each fade's start
	/// value.
	/// </summary>
	private float m_OverallAlpha;

	private static readonly string m_PauseId = "NewBuffScreenPause";

	private bool CanClickButton => !m_IsRerolling && !m_IsBuying && m_BackCoroutine == null && m_InfoboxIn;

	private void Start()
	{
		MonoSingleton<GameManager>.Instance.Paused(true, m_PauseId);
		m_CloseBlocker.gameObject.SetActive(value: false);
		m_InfoboxEventReceiver.m_Event.Register(OnInfoboxAnimEvent, this);
		NewBuffScreenAnimationTriggerItem.PlayIn(m_InOutObjects);
		m_RandomBuffs = MonoSingleton<BuffManager>.Instance.GetRandomBuffsToUnlock();
		RefreshUI();
		BackButtonManager.Add(this, TryBack);
		// The king sprite's material is reached by reading the non-public m_MultiSprite field
		// through reflection. SetOverallAlpha needs it, so this must run before AlphaIn.
		m_KingMultisprite = m_KingMeshRenderer.GetType().GetField("m_MultiSprite", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(m_KingMeshRenderer) as MultiSprite;
		AlphaIn();
	}

	private void Update()
	{
	}

	private void AlphaIn()
	{
		SetOverallAlpha(0f);
		m_AlphaInSequence = DOTween.Sequence();
		m_AlphaInSequence.Append(DOTween.To(() => GetOverallAlpha, SetOverallAlpha, 1f, 0.3f));
	}

	/// <summary>
	/// Kills any running fade-in so both tweens do not drive the alpha at once, then fades from the
	/// cached value to zero over 0.3 s and hides the screen on completion.
	/// </summary>
	private void AlphaOut()
	{
		m_AlphaInSequence?.Kill();
		m_Panel.alpha = 1f;
		Sequence sequence = DOTween.Sequence();
		sequence.Append(DOTween.To(() => GetOverallAlpha, SetOverallAlpha, 0f, 0.3f));
		sequence.OnComplete(delegate
		{
			ScreenManager.Instance.HideScreen(this);
		});
	}

	private float GetOverallAlpha => m_OverallAlpha;

	/// <summary>
	/// Keeps the king shader's _Alpha, the panel alpha and the cached value in step so both layers
	/// fade together.
	/// </summary>
	private void SetOverallAlpha(float aAlpha)
	{
		m_KingMultisprite.GetMaterial().SetFloat("_Alpha", aAlpha);
		m_Panel.alpha = aAlpha;
		m_OverallAlpha = aAlpha;
	}

	/// <summary>
	/// The greeting depends on whether any buff was drawn, with the player name as argument; an
	/// empty offer also hides the select-wisely hint. Reroll is shown only when BuffManager allows
	/// paying for one, and both prices are read fresh on each refresh.
	/// </summary>
	private void RefreshUI()
	{
		if (m_RandomBuffs.Count > 0)
		{
			m_GreetingsLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_ARTEFACT_MENU, "ARTEFACT_MENU_GREETINGS", MonoSingleton<PlayerProfile>.Instance.PlayerName);
			m_SelectWiselyLabel.gameObject.SetActive(value: true);
		}
		else
		{
			m_GreetingsLabel.text = MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_ARTEFACT_MENU, "ARTEFACT_MENU_GREETINGS_EMPTY", MonoSingleton<PlayerProfile>.Instance.PlayerName);
			m_SelectWiselyLabel.gameObject.SetActive(value: false);
		}
		NewBuffScreenAnimationTriggers.InstantIn(m_InfoContainer);
		RefreshSpriteIcons();
		m_RerollButton.gameObject.SetActive(MonoSingleton<BuffManager>.Instance.CanPayReroll());
		m_RerollPriceLabel.text = MonoSingleton<BuffManager>.Instance.GetRerollBuffPrice().ToString();
		m_BuyPriceLabel.text = MonoSingleton<BuffManager>.Instance.GetUnlockBuffPrice().ToString();
	}

	private void RefreshSpriteIcons()
	{
		for (int i = 0; i < m_Buffs.Count; i++)
		{
			m_Buffs[i].m_BuffButtonIcon.spriteName = GetSpriteName(i);
			// Example: two drawn buffs and three buttons give button 2 an empty sprite name and
			// disable it.
			m_Buffs[i].m_Button.isEnabled = i < m_RandomBuffs.Count;
		}
	}

	private void SelectBuff(int aIndex)
	{
		// Re-tapping the selected index is ignored, so the selection sound and animations do not
		// replay.
		if (!CanClickButton || m_SelectedIndex == aIndex)
		{
			return;
		}
		m_SelectedIndex = aIndex;
		if (TryGetBuff(aIndex, out var buffConfig))
		{
			m_SelectedBuff = buffConfig;
		}
		else
		{
			return;
		}
		ActivateBuff(aIndex);
		BuffLocalization localizedString = m_SelectedBuff.GetLocalizedString(EBuffStringType.NEW_BUFF_SCREEN);
		m_SelectionTitleLabel.text = localizedString.m_BuffTitle;
		m_SelectionDescriptionLabel.text = localizedString.m_BuffDescription;
		// Buy stays disabled when CanUnlockBuff rejects the selected buff.
		m_UnlockBuffButton.isEnabled = MonoSingleton<BuffManager>.Instance.CanUnlockBuff(m_SelectedBuff, false);
		// Swapping animators hides the greeting info box and shows the pay/reroll panel.
		NewBuffScreenAnimationTriggers.InstantIn(m_PayRerollAnimator);
		NewBuffScreenAnimationTriggers.InstantOut(m_InfoContainer);
		AudioController.Play(ESFXs.SFX_GUI_Select_Artifact_InMenu.ToString());
	}

	/// <summary>
	/// Every button's triggers are reset before playing, so the chosen index plays Active and all
	/// others ActiveOff from a clean state.
	/// </summary>
	private void ActivateBuff(int aIndex)
	{
		for (int i = 0; i < m_Buffs.Count; i++)
		{
			BuffButton buffButton = m_Buffs[i];
			if (aIndex == i)
			{
				buffButton.m_Triggers.ResetAllTriggers();
				buffButton.m_Triggers.PlayActive();
			}
			else
			{
				buffButton.m_Triggers.ResetAllTriggers();
				buffButton.m_Triggers.PlayActiveOff();
			}
		}
	}

	private string GetSpriteName(int aIndex)
	{
		if (TryGetBuff(aIndex, out var buffConfig) && buffConfig != null)
		{
			return buffConfig.m_UIIconName;
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns false for an empty offer or an index past its end; the click handlers only pass 0, 1
	/// or 2.
	/// </summary>
	private bool TryGetBuff(int aIndex, out BuffConfig buffConfig)
	{
		if (m_RandomBuffs.Count == 0)
		{
			buffConfig = null;
			return false;
		}
		if (aIndex >= m_RandomBuffs.Count)
		{
			buffConfig = null;
			return false;
		}
		buffConfig = m_RandomBuffs[aIndex];
		return true;
	}

	public void OnClickFirstBuffButton()
	{
		if (m_Buffs.Count > 0)
		{
			SelectBuff(0);
		}
	}

	public void OnClickSecondBuffButton()
	{
		if (m_Buffs.Count > 1)
		{
			SelectBuff(1);
		}
	}

	public void OnClickThirdBuffButton()
	{
		if (m_Buffs.Count > 2)
		{
			SelectBuff(2);
		}
	}

	public void OnClickReroll()
	{
		if (CanClickButton && MonoSingleton<BuffManager>.Instance.CanPayReroll())
		{
			// IAPManager reports success through the callback; only on true does BuffManager
			// reroll and the animation start, and on false nothing changes.
			MonoSingleton<IAPManager>.Instance.TryBuyOrShowPopup(MonoSingleton<BuffManager>.Instance.GetRerollBuffPrice(), delegate(bool success)
			{
				if (success)
				{
					MonoSingleton<BuffManager>.Instance.RerollBuffs();
					StartCoroutine(RerollBuffsCoroutine());
				}
			});
		}
	}

	/// <summary>
	/// Lifts the back-button block added by RerollBuffsCoroutine after a 0.05 s wait.
	/// </summary>
	private IEnumerator ReEnableBack()
	{
		yield return new WaitForSeconds(0.05f);
		BackButtonManager.RemoveBackButtonBlocker(this);
	}

	/// <summary>
	/// m_RandomBuffs is replaced at once, but RefreshUI runs only after the 1 s roll-out wait, so
	/// the old icons stay on screen while rolling out. After rolling in, a 0.25 s wait passes
	/// before the selection is cleared and buttons re-enabled.
	/// </summary>
	private IEnumerator RerollBuffsCoroutine()
	{
		BackButtonManager.AddBackButtonBlocker(this);
		m_IsRerolling = true;
		m_ArtifactButtons.ForEach(delegate(UIButtonMob x)
		{
			x.isEnabled = false;
		});
		m_RandomBuffs = MonoSingleton<BuffManager>.Instance.GetRandomBuffsToUnlock();
		NewBuffScreenAnimationTriggers.InstantOut(m_PayRerollAnimator);
		RollOutInBuffs();
		AudioController.Play(ESFXs.SFX_GUI_Select_Button_Reroll_Artifact.ToString());
		yield return new WaitForSeconds(1f);
		RollInAll();
		RefreshUI();
		yield return new WaitForSeconds(0.25f);
		m_IsRerolling = false;
		m_SelectedBuff = null;
		m_SelectedIndex = null;
		m_ArtifactButtons.ForEach(delegate(UIButtonMob x)
		{
			x.isEnabled = true;
		});
		StartCoroutine(ReEnableBack());
	}

	private void RollOutInBuffs()
	{
		for (int i = 0; i < m_Buffs.Count; i++)
		{
			NewBuffScreenAnimationTriggers triggers = m_Buffs[i].m_Triggers;
			triggers.PlayRollOut();
		}
	}

	public void OnClickBuy()
	{
		if (!CanClickButton)
		{
			return;
		}
		// CanUnlockBuff is checked again at tap time before the purchase coroutine starts.
		if (MonoSingleton<BuffManager>.Instance.CanUnlockBuff(m_SelectedBuff, false))
		{
			StartCoroutine(Buy());
		}
	}

	/// <summary>
	/// The unlock happens immediately; the rest is presentation. After the currency effect and 1.5
	/// s, the chosen button vanishes instantly, and after another 1.5 s a new offer is drawn.
	/// </summary>
	private IEnumerator Buy()
	{
		m_IsBuying = true;
		MonoSingleton<BuffManager>.Instance.UnlockBuff(m_SelectedBuff, false);
		AudioController.Play(ESFXs.SFX_GUI_Select_BuyArtifact.ToString());
		NewBuffScreenAnimationTriggers.InstantOut(m_PayRerollAnimator);
		m_ArtifactButtons.ForEach(delegate(UIButtonMob x)
		{
			x.isEnabled = false;
		});
		PlayCurrencyAnimation();
		yield return new WaitForSeconds(1.5f);
		OutOnlySelected();
		yield return new WaitForSeconds(1.5f);
		MonoSingleton<BuffManager>.Instance.RerollBuffs();
		// If no buff in the new offer can be unlocked, the screen closes instead of showing it.
		if (MonoSingleton<BuffManager>.Instance.GetRandomBuffsToUnlock().Any((BuffConfig x) => MonoSingleton<BuffManager>.Instance.CanUnlockBuff(x, false)))
		{
			RollOutExceptSelected();
			yield return new WaitForSeconds(1f);
			m_RandomBuffs = MonoSingleton<BuffManager>.Instance.GetRandomBuffsToUnlock();
			RefreshUI();
			RollInAll();
			yield return new WaitForSeconds(0.25f);
			m_ArtifactButtons.ForEach(delegate(UIButtonMob x)
			{
				x.isEnabled = true;
			});
			m_SelectedBuff = null;
			m_SelectedIndex = null;
			m_IsBuying = false;
		}
		else
		{
			m_SelectedBuff = null;
			m_SelectedIndex = null;
			m_IsBuying = false;
			yield return new WaitForSeconds(0.25f);
			Back();
		}
	}

	private void OutOnlySelected()
	{
		for (int i = 0; i < m_Buffs.Count; i++)
		{
			// With a null selection the comparison is false for every i, so nothing is hidden.
			if (i == m_SelectedIndex)
			{
				m_Buffs[i].m_Triggers.InstantOut();
			}
		}
	}

	private void RollOutExceptSelected()
	{
		for (int i = 0; i < m_Buffs.Count; i++)
		{
			// With a null selection i != m_SelectedIndex is true for every i, so every button
			// rolls out.
			if (i != m_SelectedIndex)
			{
				m_Buffs[i].m_Triggers.PlayRollOut();
			}
		}
	}

	private void RollInAll()
	{
		for (int i = 0; i < m_Buffs.Count; i++)
		{
			m_Buffs[i].m_Triggers.PlayRollIn();
		}
	}

	private Transform GetCurrencyAnimationTransform()
	{
		// Returns null when nothing is selected or the index is past the button list;
		// PlayCurrencyAnimation passes that straight to FXManager.
		if (!m_SelectedIndex.HasValue || m_SelectedIndex >= m_Buffs.Count)
		{
			return null;
		}
		return m_Buffs[m_SelectedIndex.Value].m_CurrencyAnimationTarget;
	}

	private void PlayCurrencyAnimation()
	{
		Transform currencyAnimationTransform = GetCurrencyAnimationTransform();
		MonoSingleton<FXManager>.Instance.PlayAtComponent(EFX.CURRENCY_RELIC, currencyAnimationTransform, PlayerProfile.MobQuality.LOW, false);
	}

	public void OnClickBack()
	{
		TryBack();
	}

	/// <summary>
	/// Registered with BackButtonManager in Start; returns true only when Back actually ran, and
	/// false while clicks are blocked.
	/// </summary>
	private bool TryBack()
	{
		if (CanClickButton)
		{
			Back();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the close blocker, plays the out-animations and releases the pause at once, while
	/// DelayedBack finishes the hide. Setting m_BackCoroutine keeps CanClickButton false from here
	/// on.
	/// </summary>
	private void Back()
	{
		m_CloseBlocker.gameObject.SetActive(value: true);
		NewBuffScreenAnimationTriggerItem.PlayOut(m_InOutObjects);
		m_BackCoroutine = StartCoroutine(DelayedBack());
		AudioController.Play(ESFXs.SFX_GUI_Select_Button_GoBackArtifactMenu.ToString());
		MonoSingleton<GameManager>.Instance.Paused(false, m_PauseId);
	}

	/// <summary>
	/// Refreshes the upgrade screen, waits 0.85 s for the out-animations, then starts the 0.3 s
	/// fade and waits 0.31 s so it ends before hiding and lifting the back block.
	/// </summary>
	private IEnumerator DelayedBack()
	{
		MonoSingleton<GameManager>.Instance.m_UpgradeScreen.RefreshUpgradeScreen();
		BackButtonManager.AddBackButtonBlocker(this);
		yield return new WaitForSeconds(0.85f);
		AlphaOut();
		yield return new WaitForSeconds(0.31f);
		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
		BackButtonManager.RemoveBackButtonBlocker(this);
	}

	private void OnInfoboxAnimEvent(string aAnimEvent)
	{
		// Only the infobox_in event is handled; any other event name is ignored.
		switch (aAnimEvent)
		{
		case "infobox_in":
			m_InfoboxIn = true;
			break;
		}
	}
}
