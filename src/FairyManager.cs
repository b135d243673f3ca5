/*
 * Runs a repeating cycle: wait a random time, show the fairy, and when it is tapped pick a
 * weighted random bonus and deliver it directly, through a rewarded video ad, or through a promo
 * news popup. UpdateManager advances the state machine every frame, and InitManager has to run
 * first because it loads the bonus assets, records their starting weights, builds the states and
 * finds the active promo news. The chosen bonus and its ads flag are held in fields across the
 * asynchronous popup and ad callbacks. HideFairy clears them and returns the cycle to waiting.
 * Each step is sent as an analytics event with player context attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FrimaEngine;

public class FairyManager : AbstractManager<FairyManager>
{
    /// <summary>
    /// ShowFairy moves WAITING to DISPLAYING, ActivateFairyBonus moves DISPLAYING to ACTIVATING,
    /// and HideFairy moves any state back to WAITING.
    /// </summary>
    private enum State
    {
        WAITING_FOR_FAIRY,
        DISPLAYING_FAIRY,
        ACTIVATING_FAIRY,
    }

    private const string FAIRIES_CONFIG_PATH = "Configs/Fairies";

    private const string EVENT_NAME_APPEAR = "Fairy_Appear";
    private const string EVENT_NAME_CLICK_NO_AD = "Fairy_Clicked_No_Ads";
    private const string EVENT_NAME_CLICK_AD_AVAIL = "Fairy_Clicked_Ads_Available";
    private const string EVENT_NAME_CLICK_PROMO = "Fairy_Clicked_Promo";
    private const string EVENT_NAME_AD_ACCEPT = "Fairy_Proposal_Accepted";
    private const string EVENT_NAME_AD_DENY = "Fairy_Proposal_Refused";
    private const string EVENT_NAME_AD_COMPLETE = "Fairy_Ad_Watched";
    private const string EVENT_NAME_AD_INCOMPLETE = "Fairy_Ad_Incomplete";
    private const string EVENT_NAME_TIMEOUT = "Fairy_Timed_Out";

    public FrimaEvent OnDisplayFairyUI;
    public FrimaEvent OnActivateFairyUI;
    public FrimaEvent OnHideFairyUI;
    public FrimaEvent OnAlpha0Request;
    public FrimaEvent OnAlpha1Request;
    public FrimaEvent<BaseFairyBonus, bool> OnDisplayFairyText;

    private List<BaseFairyBonus> m_FairyBonuses;
    // The weights that the loaded assets had before any change, kept for the whole run as the assets are
    private static Dictionary<BaseFairyBonus, float> m_BaseWeights = new Dictionary<BaseFairyBonus, float>();
    private StateMachine m_StateMachine;

    /// <summary>
    /// Bounds of the uniform random wait, drawn again each time the waiting state is entered.
    /// </summary>
    public float m_MinTimer = 30f;
    public float m_MaxTimer = 60f;
    private float m_CurrentTimer;

    private BaseFairyBonus m_NextFairyBonus;
    private bool m_NextFairyBonusIsAds;
    /// <summary>
    /// Number of picks since a HardCurrencyFairyBonus was last chosen. GetFairyBonus resets or
    /// increments it, and it scales the weights set in the final else branch of
    /// RecalculateBonusWeight.
    /// </summary>
    public int m_DisplaysSinceHC;
    /// <summary>
    /// The three promo news ids are filled by CheckActivePromoNews. An empty string means none, and
    /// readers check them in the order HC, perk, prestige.
    /// </summary>
    private string m_ActiveHCPromoNews = string.Empty;
    private string m_ActivePrestigePromoNews = string.Empty;
    private string m_ActivePerkPromoNews = string.Empty;

    public bool IsFairyRewardPending
    {
        get
        {
            // True from the moment OnActivatingFairyEnter picks a bonus until HideFairy clears it.
            return this.m_NextFairyBonus != null;
        }
    }

    public bool IsNextFairyAvailable
    {
        get
        {
            return this.m_StateMachine.CurrentState == (int)FairyManager.State.DISPLAYING_FAIRY;
        }
    }

    public bool IsNextFairyAnAds
    {
        get
        {
            return this.m_NextFairyBonusIsAds;
        }
    }

    /// <summary>
    /// Uses the HC, then perk, then prestige priority. If all three are empty, it returns the empty
    /// prestige id.
    /// </summary>
    private string ActiveNewsId
    {
        get
        {
            if (m_ActiveHCPromoNews != string.Empty)
            {
                return m_ActiveHCPromoNews;
            }
            else if (m_ActivePerkPromoNews != string.Empty)
            {
                return m_ActivePerkPromoNews;
            }
            else
            {
                return m_ActivePrestigePromoNews;
            }
        }
    }
    /// <summary>
    /// Uses the same priority as ActiveNewsId. It falls back to the localized default text when the
    /// id is not in m_AllNews or its entry is null, which includes the case where no promo is
    /// active.
    /// </summary>
    public string FuglyPromoMessage
    {
        get
        {
            string newsId = string.Empty;
            if (this.m_ActiveHCPromoNews != string.Empty)
            {
                newsId = m_ActiveHCPromoNews;
            }
            else if (this.m_ActivePerkPromoNews != string.Empty)
            {
                newsId = m_ActivePerkPromoNews;
            }
            else
            {
                newsId = m_ActivePrestigePromoNews;
            }

            News promoNews = null;
            if (AvailabilityManager.Instance.m_AllNews.ContainsKey(newsId))
            {
                promoNews = AvailabilityManager.Instance.m_AllNews[newsId];
                if (promoNews != null)
                {
                    return promoNews.Description;
                }
            }
            return LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_PROMO_DESCRIPTION");
        }
    }
    /// <summary>
    /// True only when the prioritized id maps to a non-null News. RecalculateBonusWeight uses this
    /// to decide whether the promo bonus can be drawn.
    /// </summary>
    public bool HasPromoToShow
    {
        get
        {
            string newsId = string.Empty;
            if (this.m_ActiveHCPromoNews != string.Empty)
            {
                newsId = m_ActiveHCPromoNews;
            }
            else if (this.m_ActivePerkPromoNews != string.Empty)
            {
                newsId = m_ActivePerkPromoNews;
            }
            else
            {
                newsId = m_ActivePrestigePromoNews;
            }
            News promoNews = null;
            if (AvailabilityManager.Instance.m_AllNews.ContainsKey(newsId))
            {
                promoNews = AvailabilityManager.Instance.m_AllNews[newsId];
                if (promoNews != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override void InitManager()
    {
        // The list order fixes the cumulative ranges that GetFairyBonus walks through.
        this.m_FairyBonuses = UnityEngine.Resources.LoadAll<BaseFairyBonus>(FairyManager.FAIRIES_CONFIG_PATH).ToList<BaseFairyBonus>();
        foreach (BaseFairyBonus bonus in this.m_FairyBonuses)
        {
            // RecalculateBonusWeight overwrites m_RandomWeight on these same objects. TryAdd keeps
            // the first value recorded, so a later InitManager call does not capture an already
            // modified weight.
            m_BaseWeights.TryAdd(bonus, bonus.m_RandomWeight);
        }

        this.m_StateMachine = new StateMachine();
        this.m_StateMachine.AddState((Enum)FairyManager.State.WAITING_FOR_FAIRY, StateMachine.TypeActionState.OnEnter, OnWaitingForFairyEnter);
        this.m_StateMachine.AddState((Enum)FairyManager.State.WAITING_FOR_FAIRY, StateMachine.TypeActionState.Update, OnWaitingForFairyUpdate);
        this.m_StateMachine.AddState((Enum)FairyManager.State.DISPLAYING_FAIRY, StateMachine.TypeActionState.OnEnter, OnDisplayingFairyEnter);
        this.m_StateMachine.AddState((Enum)FairyManager.State.DISPLAYING_FAIRY, StateMachine.TypeActionState.Update, OnDisplayingFairyUpdate);
        // ACTIVATING has only an OnEnter action, so all of its work happens once, on entry.
        this.m_StateMachine.AddState((Enum)FairyManager.State.ACTIVATING_FAIRY, StateMachine.TypeActionState.OnEnter, OnActivatingFairyEnter);
        // Entering WAITING runs OnWaitingForFairyEnter, which starts the first countdown.
        this.m_StateMachine.SetState((Enum)FairyManager.State.WAITING_FOR_FAIRY);

        CheckActivePromoNews();
        // The ids are recomputed every time availabilities change. OnDestroy removes this
        // registration.
        AvailabilityManager.Instance.m_OnAvailabilitiesChanged.Register(CheckActivePromoNews, this);

        Initialized = true;
    }
    /// <summary>
    /// Resets the three ids and then scans the current promos that are active. For each matching
    /// parent availability, a non-quest News whose template id is in targetKeys becomes the linked
    /// news. Within the loops, a later match overwrites an earlier one.
    /// </summary>
    public void CheckActivePromoNews()
    {
        m_ActiveHCPromoNews = string.Empty;
        m_ActivePrestigePromoNews = string.Empty;
        m_ActivePerkPromoNews = string.Empty;
        List<Promo> currentPromoList = AvailabilityManager.Instance.m_CurrentPromo;

        foreach (Promo promo in currentPromoList)
        {
            // HasPrice is tested first, so a promo with both a price and a quantity lands only in
            // this perk branch. Both branches stop matching once an HC id is set, and the quantity
            // branch also stops once a prestige id is set.
            if (promo.HasPrice() && AvailabilityManager.Instance.IsActive(promo.Id) && m_ActiveHCPromoNews == string.Empty)
            {
                foreach (com.garrarel.mobs.module.availability.template.AvailabilityTemplate parentAvail in AvailabilityManager.Instance.GetActiveParentAvailability(promo.Id))
                {
                    foreach (News news in AvailabilityManager.Instance.m_CurrentNews)
                    {
                        if (!news.isFromQuest)
                        {
                            if (news.m_Template != null)
                            {
                                if (parentAvail.targetKeys.Contains(news.m_Template.Id))
                                {
                                    m_ActivePerkPromoNews = news.m_Template.Id;
                                }
                            }
                        }
                    }
                }
            }
            else if (promo.HasQuantity() && AvailabilityManager.Instance.IsActive(promo.Id) && m_ActiveHCPromoNews == string.Empty && m_ActivePrestigePromoNews == string.Empty)
            {
                foreach (com.garrarel.mobs.module.availability.template.AvailabilityTemplate parentAvail in AvailabilityManager.Instance.GetActiveParentAvailability(promo.Id))
                {
                    foreach (News news in AvailabilityManager.Instance.m_CurrentNews)
                    {
                        if (!news.isFromQuest)
                        {
                            if (news.m_Template != null)
                            {
                                if (parentAvail.targetKeys.Contains(news.m_Template.Id))
                                {
                                    // A quantity promo that targets the prestige shop links to
                                    // prestige news. Any other target links to HC news.
                                    if (promo.mTarget == PrestigeManager.PRESTIGE_SHOP_TEMPLATE_ID)
                                    {
                                        m_ActivePrestigePromoNews = news.m_Template.Id;
                                    }
                                    else
                                    {
                                        m_ActiveHCPromoNews = news.m_Template.Id;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    protected void OnDestroy()
    {
        // Avoids touching Instance when no AvailabilityManager exists during teardown.
        if (AvailabilityManager.IsInstantiated)
        {
            AvailabilityManager.Instance.m_OnAvailabilitiesChanged.Unregister(CheckActivePromoNews);
        }
        base.OnDestroy();
    }

    public override void UpdateManager(float aDeltaTime)
    {
        // Skips updates that arrive before InitManager has built the state machine.
        if (m_StateMachine != null)
        {
            m_StateMachine.SMUpdate();
        }
    }

    public override void CleanupBeforeSceneClosure()
    {
    }

    private void ShowFairy()
    {
        this.OnDisplayFairyUI.Invoke();
        this.m_StateMachine.SetState((Enum)FairyManager.State.DISPLAYING_FAIRY);

        // Passes a_ReportBonus as false, so the appear event carries only player and wave context,
        // with no bonus keys.
        this.ReportFairyInteraction(FairyManager.EVENT_NAME_APPEAR, null, false);
    }

    public void OnFairyTimeout()
    {
        // A null bonus with reporting on records "Unclicked" and -1 as the cooldown percent.
        this.ReportFairyInteraction(FairyManager.EVENT_NAME_TIMEOUT, null, true);
        this.HideFairy();
    }

    /// <summary>
    /// Clearing the bonus first makes IsFairyRewardPending false. Re-entering WAITING draws a fresh
    /// timer.
    /// </summary>
    private void HideFairy()
    {
        this.m_NextFairyBonus = null;
        this.m_NextFairyBonusIsAds = false;

        OnHideFairyUI.Invoke();
        this.m_StateMachine.SetState((Enum)FairyManager.State.WAITING_FOR_FAIRY);
    }

    /// <summary>
    /// Rewrites every bonus's weight from the current game state right before each pick. The final
    /// ads check can zero any bonus type, whatever weight an earlier branch gave it.
    /// </summary>
    private void RecalculateBonusWeight()
    {
        for (int i = 0; i < this.m_FairyBonuses.Count; i++)
        {
            // Altering the display delay after a set amount of time playing the game
            float sessionDelayMultiplier = 1f + Mathf.Floor((float)AnalyticsManager.Instance.SessionDuration.TotalMinutes / 30f) / 2f; // +50% delay every 30 minutes
            // For example, 75 session minutes gives Floor(2.5) = 2, so the multiplier is 1 + 2/2 =
            // 2. From 120 minutes on, it stays at 3. Only bonuses in the final else branch use it.
            sessionDelayMultiplier = Mathf.Max(1f, Mathf.Min(sessionDelayMultiplier, 3f)); // cap session delay modifier beetween 1 and 3        

            // A weight of 0 contributes nothing to the draw total.
            if (this.m_FairyBonuses[i] is PowerUpFairyBonus)
            {
                m_FairyBonuses[i].m_RandomWeight = 0f;
            }
            else if (this.m_FairyBonuses[i] is ResetCDFairyBonus)
            {
                ResetCDFairyBonus resetCDFairy = (ResetCDFairyBonus)this.m_FairyBonuses[i];
                BasePowerUp powerUp = PowerUpsManager.Instance.GetPowerUp(resetCDFairy.m_PowerUpType);

                // Disabled while the power-up is running, when it is not cooling down, or when
                // Cooldown is under 60.
                if (powerUp.IsActive || !powerUp.IsCooldown || powerUp.Cooldown < 60f)
                {
                    m_FairyBonuses[i].m_RandomWeight = 0f;
                }
                else if (powerUp.m_PowerUpType == EPowerUp.ARMAGEDDON)
                {
                    // INFERNO PU : Grinders or last boss wave of a prestige
                    if (SpawnManager.Instance.IsGrinding || (LevelManager.Instance.FaceLevel % 6 == 0))
                    {
                        m_FairyBonuses[i].m_RandomWeight = 4f;
                    }
                    else
                    {
                        m_FairyBonuses[i].m_RandomWeight = 0.5f;
                    }
                }
                else
                {
                    // OTHER PU
                    if (MobManager.Instance.GetMobCount() >= 50)
                    {
                        m_FairyBonuses[i].m_RandomWeight = 5f;
                    }
                    else
                    {
                        m_FairyBonuses[i].m_RandomWeight = 1f;
                    }
                }

                // Adjust to player speed
                PowerUpCDResetPerk resetCDPerk = PerkManager.Instance.GetPerkFromPowerUp(PowerUpsManager.Instance.GetCurve((this.m_FairyBonuses[i] as ResetCDFairyBonus).m_PowerUpType));
                if (resetCDPerk != null)
                {
                    m_FairyBonuses[i].m_RandomWeight *= 1f - resetCDPerk.GetCurrentPriceRatioNormalized();
                }
            }
            else if (this.m_FairyBonuses[i] is JuiceFairyBonus)
            {
                // Uses the same condition as the Inferno reset: 4 when grinding or when FaceLevel
                // is a multiple of 6, and 1.333 otherwise.
                if (SpawnManager.Instance.IsGrinding || (LevelManager.Instance.FaceLevel % 6 == 0))
                {
                    m_FairyBonuses[i].m_RandomWeight = 4f;
                }
                else
                {
                    m_FairyBonuses[i].m_RandomWeight = 1.333f;
                }
            }
            else if (this.m_FairyBonuses[i] is PromoFairyBonus)
            {
                // The promo is kept out of the draw until the fairy FTUE is complete, then drawn
                // only when a promo news entry exists.
                if (!FTUEManager.Instance.m_FairyFTUE.IsComplete)
                {
                    m_FairyBonuses[i].m_RandomWeight = 0f;

                }
                else if (HasPromoToShow)
                {
                    m_FairyBonuses[i].m_RandomWeight = 1f;
                }
                else
                {
                    m_FairyBonuses[i].m_RandomWeight = 0f;
                }
            }
            else
            {
                // After 30 session minutes, the configured weight is replaced by 0.4 when
                // FaceLevel % 6 is 1 and by 0.2 otherwise.
                if (AnalyticsManager.Instance.SessionDuration > TimeSpan.FromMinutes(30))
                {
                    if ((LevelManager.Instance.FaceLevel % 6) == 1)
                    {
                        m_FairyBonuses[i].m_RandomWeight = 0.4f;
                    }
                    else
                    {
                        m_FairyBonuses[i].m_RandomWeight = 0.2f;
                    }

                }
                else
                {
                    m_FairyBonuses[i].m_RandomWeight = m_BaseWeights[m_FairyBonuses[i]];
                }

                // With no displays since the last HC pick, the factor is 0.33. With 13 it is 0.33
                // + 1 = 1.33, and it caps at 15, which gives about 1.48.
                m_FairyBonuses[i].m_RandomWeight *= (0.33f + Mathf.Min((float)m_DisplaysSinceHC, 15f) / 13f);

                m_FairyBonuses[i].m_RandomWeight *= sessionDelayMultiplier;

                // diminish chances of HC fairy to be displayed a few time after a player purchase to prevent
                // race-to-purchase scenario
                if (CurrencyManager.Instance.HardCurrency >= 50)
                {
                    // For example, a weight of 0.8 drops to 0.008 once the player holds 50 or more
                    // hard currency.
                    m_FairyBonuses[i].m_RandomWeight /= 100;
                }
            }

            // An ads-only bonus cannot be delivered without a video and internet, so it is removed
            // from the draw.
            if ((!FyberManager.Instance.VideoAvailable || !ServerManager.Instance.InternetAvailable) && this.m_FairyBonuses[i].m_IsAdsOnly)
            {
                m_FairyBonuses[i].m_RandomWeight = 0f;
            }
        }
    }

    /// <summary>
    /// Performs a weighted draw over the list. For example, weights [1, 0, 3] give a total of 4,
    /// and a roll of 2.5 passes the running sums 1 and 1 and stops at 4, returning the third bonus.
    /// If every weight is 0, the roll is 0, which satisfies 0 &lt;= 0 at the first entry, so the
    /// first bonus is returned.
    /// </summary>
    private BaseFairyBonus GetFairyBonus()
    {
        float totalMultipliers = 0f;
        this.RecalculateBonusWeight();
        for (int i = 0; i < this.m_FairyBonuses.Count; i++)
        {
            totalMultipliers += this.m_FairyBonuses[i].m_RandomWeight;
        }

        float random = UnityEngine.Random.Range(0f, totalMultipliers);

        float totalTemp = 0f;

        for (int i = 0; i < this.m_FairyBonuses.Count; i++)
        {
            totalTemp += this.m_FairyBonuses[i].m_RandomWeight;
            if (random <= totalTemp)
            {
                // Picking an HC bonus resets the counter. Any other pick increments it.
                this.m_DisplaysSinceHC = this.m_FairyBonuses[i] is HardCurrencyFairyBonus ? 0 : this.m_DisplaysSinceHC + 1;
                return this.m_FairyBonuses[i];
            }
        }

        return null;
    }

    #region Waiting for Fairy

    private void OnWaitingForFairyEnter()
    {
        this.m_CurrentTimer = UnityEngine.Random.Range(this.m_MinTimer, this.m_MaxTimer);
    }

    private void OnWaitingForFairyUpdate()
    {
        this.m_CurrentTimer -= Time.deltaTime;
        // Clamping holds the timer at 0, so while CanCallFairy is false the fairy appears on the
        // first frame it turns true.
        this.m_CurrentTimer = Mathf.Clamp(this.m_CurrentTimer, 0f, float.MaxValue);

        if (this.m_CurrentTimer <= 0f && this.CanCallFairy())
        {
            this.ShowFairy();
        }
    }

    #endregion

    #region Displaying Fairy

    private void OnDisplayingFairyEnter()
    {
    }

    private bool ShouldHideActiveFairy
    {
        get
        {
            return !SpawnManager.Instance.IsFairyShowable;
        }
    }

    /// <summary>
    /// Pulls the shown fairy away as soon as spawning no longer allows it.
    /// </summary>
    private void OnDisplayingFairyUpdate()
    {
        if (this.ShouldHideActiveFairy)
        {
            this.HideFairy();
        }
    }

    #endregion

    #region Activating Fairy

    private void OnActivatingFairyEnter()
    {
        // Returns before picking anything, so no bonus is set and the FTUE is not completed.
        if (ShouldHideActiveFairy)
        {
            return;
        }

        this.m_NextFairyBonus = this.GetFairyBonus();
        // Ads-only bonuses always go through an ad. Any other bonus gets the ad offer when the
        // roll is at most 0.75, so a roll of 0.8 means a direct reward.
        this.m_NextFairyBonusIsAds = this.m_NextFairyBonus.m_IsAdsOnly || UnityEngine.Random.Range(0f, 1f) <= 0.75f;

        // Dispatch order: a promo shows the news popup, an ad offer with video and internet
        // available shows the ad popup, a bonus that is not ads-only is granted directly, and
        // anything left over just hides the fairy.
        if (this.m_NextFairyBonus is PromoFairyBonus)
        {
            this.DisplayPromoPopup();
        }
        else if (this.m_NextFairyBonusIsAds && FyberManager.Instance.VideoAvailable && ServerManager.Instance.InternetAvailable)
        {
            this.DisplayAdsPopup();
        }
        else if (!this.m_NextFairyBonus.m_IsAdsOnly)
        {
            ReportFairyInteraction(FairyManager.EVENT_NAME_CLICK_NO_AD, this.m_NextFairyBonus);
            // Cleared before GiveFairyReward because ActivateBonus and the text event both receive
            // this flag, which marks the reward as granted without an ad.
            this.m_NextFairyBonusIsAds = false;
            this.GiveFairyReward();
        }
        else
        {
            this.OnActivateFairyUI.Invoke();
            this.HideFairy();
        }

        // Completing the FTUE here lets the promo bonus take weight in later draws.
        FTUEManager.Instance.m_FairyFTUE.Complete();
    }

    private void DisplayAdsPopup()
    {
        // Power-up style bonuses and currency bonuses use different popups. Both send the player's
        // choice to OnAdsPopupConfirm.
        if (this.m_NextFairyBonus is PowerUpFairyBonus || this.m_NextFairyBonus is ResetCDFairyBonus)
        {
            PopupManagerMobs.Instance.ShowFairyVideoPowerupPopup(this.OnAdsPopupConfirm, this.m_NextFairyBonus);
        }
        else
        {
            PopupManagerMobs.Instance.ShowFairyVideoCurrencyPopup(this.OnAdsPopupConfirm, this.m_NextFairyBonus);
        }

        ReportFairyInteraction(FairyManager.EVENT_NAME_CLICK_AD_AVAIL, this.m_NextFairyBonus);
    }

    [ContextMenu("RecieveFuglysPromo")]
    private void DisplayPromoPopup()
    {
        // ActiveNewsId picks the same news that HasPromoToShow checked when the promo was drawn.
        NewsManager.Instance.ShowNews(ActiveNewsId, CallbackFuglysPromo);
        ReportFairyInteraction(FairyManager.EVENT_NAME_CLICK_PROMO, this.m_NextFairyBonus);
        OnAlpha0Request.Invoke();

    }
    /// <summary>
    /// When aOk is true, it opens the shop for an HC promo (showing an error popup if there is no
    /// internet), does nothing extra for a perk promo, and opens the Buff section for a prestige
    /// promo. When aOk is false, it goes straight to the final hide.
    /// </summary>
    private void CallbackFuglysPromo(bool aOk = true)
    {
        if (aOk)
        {
            if (m_ActiveHCPromoNews != string.Empty)
            {
                if (ServerManager.Instance.InternetAvailable)
                {
                    GameManager.Instance.m_UpgradeScreen.SetPanelOpenState(true, UpgradeScreen.UpgradeSection.Shop, -1, false, false);
                }
                else
                {
                    PopupManagerMobs.Instance.ShowGenericOkPopup(
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT"),
                        LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), null);
                }
            }
            else if (m_ActivePerkPromoNews != string.Empty)
            {
                //do nothing
            }
            else if (m_ActivePrestigePromoNews != string.Empty)
            {
                GameManager.Instance.m_UpgradeScreen.SetPanelOpenState(true, UpgradeScreen.UpgradeSection.Buff, -1, false, false);
            }
            // Passing false sends the refused event and hides the fairy through the deny path.
            OnAdsPopupConfirm(false);
        }
        OnActivateFairyUI.Invoke();
        HideFairy();
    }
    /// <summary>
    /// Accepting starts the pause, loading and ad sequence. Refusing ends the fairy without a
    /// reward.
    /// </summary>
    private void OnAdsPopupConfirm(bool aConfirm)
    {
        if (aConfirm)
        {
            ReportFairyInteraction(FairyManager.EVENT_NAME_AD_ACCEPT, m_NextFairyBonus);
            ShowLoadingPopup();
        }
        else
        {
            ReportFairyInteraction(FairyManager.EVENT_NAME_AD_DENY, m_NextFairyBonus);
            OnActivateFairyUI.Invoke();
            HideFairy();
        }
    }

    private void ShowLoadingPopup()
    {
        // The same reason key is passed when OnVideoAdsEvent unpauses.
        GameManager.Instance.Paused(true, "FairyManager-VideoAds");
        MainManager.Instance.ShowLoading();
        this.ShowVideoAd();
    }

    private void ShowVideoAd()
    {
        // Subscribing before DisplayVideoAds ensures the end event is caught. The handler
        // unsubscribes itself, so it runs once per ad shown.
        FyberManager.Instance.m_VideoEndedEvent += OnVideoAdsEvent;
        FyberManager.Instance.DisplayVideoAds();
    }

    /// <summary>
    /// On success, it shows a reward popup whose callback is GiveFairyReward. On failure, it shows
    /// an error popup that hides the fairy when dismissed. Both paths hide the loading screen and
    /// unpause.
    /// </summary>
    private void OnVideoAdsEvent(bool aSuccess)
    {
        FyberManager.Instance.m_VideoEndedEvent -= OnVideoAdsEvent;
        MainManager.Instance.HideAllLoading();

        if (aSuccess)
        {
            this.ReportFairyInteraction(FairyManager.EVENT_NAME_AD_COMPLETE, this.m_NextFairyBonus);
            if (this.m_NextFairyBonus is PowerUpFairyBonus || this.m_NextFairyBonus is ResetCDFairyBonus)
            {
                PopupManagerMobs.Instance.ShowFairyRewardPowerupPopup(this.GiveFairyReward, this.m_NextFairyBonus);
            }
            else
            {
                PopupManagerMobs.Instance.ShowFairyRewardCurrencyPopup(this.GiveFairyReward, this.m_NextFairyBonus);
            }
        }
        else
        {
            this.ReportFairyInteraction(FairyManager.EVENT_NAME_AD_INCOMPLETE, this.m_NextFairyBonus);
            PopupManagerMobs.Instance.ShowGenericOkPopup(
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_ERROR_TITLE"),
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_FUGLY_VIDEO_AD_ERROR_DESCRIPTION"),
                LocManager.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"), () => { HideFairy(); });
        }

        GameManager.Instance.Paused(false, "FairyManager-VideoAds");
    }

    /// <summary>
    /// HideFairy must come last because it nulls m_NextFairyBonus, which the two calls before it
    /// read.
    /// </summary>
    private void GiveFairyReward()
    {
        this.m_NextFairyBonus.ActivateBonus(m_NextFairyBonusIsAds);
        this.OnDisplayFairyText.Invoke(m_NextFairyBonus, this.m_NextFairyBonusIsAds);
        this.OnActivateFairyUI.Invoke();
        this.HideFairy();
    }

    #endregion

    #region Public API

    /// <summary>
    /// Taps outside the DISPLAYING state are ignored, so a second tap cannot trigger a new pick.
    /// </summary>
    public void ActivateFairyBonus()
    {
        if (this.m_StateMachine.CurrentState != (int)FairyManager.State.DISPLAYING_FAIRY)
        {
            return;
        }

        this.m_StateMachine.SetState((Enum)FairyManager.State.ACTIVATING_FAIRY);
    }

    /// <summary>
    /// Every condition must hold. For example, 24 remaining mobs blocks the fairy even when all
    /// other checks pass.
    /// </summary>
    private bool CanCallFairy()
    {
        if (!FTUEManager.Instance.CanDisplayFairy)
        {
            return false;
        }

        if (ObjectiveManager.Instance.Completed)
        {
            return false;
        }

        if (SpawnManager.Instance.IsInBossWave || SpawnManager.Instance.IsInMegaBossWave)
        {
            return false;
        }

        if (!SpawnManager.Instance.IsFairyShowable)
        {
            return false;
        }

        if (ObjectiveManager.Instance.GetRemainingMobCount() < 25)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Private API
    /// <summary>
    /// Removes any shown fairy and drops a pending bonus, then restarts the wait.
    /// </summary>
    public void PrestigeReset()
    {
        this.HideFairy();
    }
    /// <summary>
    /// When a_ReportBonus is true, it adds the bonus id and cooldown percent keys. It then always
    /// adds the player and wave context, using "null" when no wave config is loaded.
    /// </summary>
    private void ReportFairyInteraction(string a_EventName, BaseFairyBonus a_Bonus, bool a_ReportBonus = true)
    {
        Dictionary<string, object> customAttributes = new Dictionary<string, object>();
        if (a_ReportBonus)
        {
            if (a_Bonus != null)
            {
                customAttributes.Add("Bonus_Offered", a_Bonus.GetReportingId());
                ResetCDFairyBonus resetCDBonus = a_Bonus as ResetCDFairyBonus;
                if (resetCDBonus != null)
                {
                    BasePowerUp powerUp = PowerUpsManager.Instance.GetPowerUp(resetCDBonus.m_PowerUpType);
                    customAttributes.Add("Bonus_CD_Percent", powerUp.CooldownPercent);
                }
                else
                {
                    customAttributes.Add("Bonus_CD_Percent", -1f);//not provided in this case : the only where it applies is reset cd fairy;
                }

            }
            else
            {
                customAttributes.Add("Bonus_Offered", "Unclicked");//means that timer elapsed before interaction
                customAttributes.Add("Bonus_CD_Percent", -1f);
            }
        }
        customAttributes.Add(AnalyticsManager.Instance.PlayerPersonaID, AnalyticsManager.Instance.PlayerPersona);
        customAttributes.Add(AnalyticsManager.Instance.SpenderPersonaID, AnalyticsManager.Instance.SpenderPersona);
        customAttributes.Add(AnalyticsManager.Instance.NumberOfPrestigeID, AnalyticsManager.Instance.NumberOfPrestige);
        customAttributes.Add(AnalyticsManager.Instance.PerfectWaveRatioID, AnalyticsManager.Instance.GetPerfectWaveRatio());
        customAttributes.Add(AnalyticsManager.Instance.CurrentLevelID, AnalyticsManager.Instance.CurrentLevel);
        customAttributes.Add(AnalyticsManager.Instance.CurrentJuiceObjectiveID, AnalyticsManager.Instance.CurrentJuiceObjectivePercent);
        customAttributes.Add(AnalyticsManager.Instance.CurrentMobSpawnPercentID, AnalyticsManager.Instance.CurrentMobSpawnPercent);

        WaveConfig waveConfig = SpawnManager.Instance.CurrentWaveConfig;
        customAttributes.Add("Wave_Config_Id", waveConfig != null ? waveConfig.name : "null");

        ReportingUtil.SendEvent(a_EventName, customAttributes);
    }

    #endregion
}
