/*
 * Loads every perk config from the "Configs/Perks" resources once the ShopManager reports it is
 * initialized, then hooks the perks into saving and availability changes. The operational perks
 * are those config objects that the hard-currency shop and the power-up cooldown-reset shop offer
 * as rewards; OnResetData picks them and gives each one PublishPerkActivation as its activation
 * callback. Update ticks those perks every frame, and GetPerk and GetPerksBySubtype expose them to
 * callers. Save data holds one length-prefixed block per config. Purchases are reported as two
 * analytics events. m_Initialized is set last and gates Update and IsPerkOperational.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using frima.common.patterns;
using FrimaEngine;
using UnityEngine;

using com.garrarel.mobs.module.shop.template;
using com.garrarel.mobs.module.inventory.template;

[FrimaManager]
public class PerkManager : MonoSingleton<PerkManager> , ISavable
{
    #region constants
    private const string CONFIG_PATH = "Configs/Perks";
    #endregion

    #region events
    /// <summary>
    /// Raised with a perk's curve id whenever a perk calls back through PublishPerkActivation.
    /// </summary>
    public MobsEvent<ECurveId> m_OnPerkActivate;
    #endregion

    #region members
    [HideInInspector]
    public BasePerk m_NullPerk;

    // A list of all existing perks
    // The backing store for the configs
    private Dictionary<string, BasePerk> m_PerkConfigs = new Dictionary<string, BasePerk>();
    // A list of all available perks
    private Dictionary<string, BasePerk> m_OperationalPerks = new Dictionary<string, BasePerk>();
    // A list reseting power up perk per CurveId
    private Dictionary<ECurveId, PowerUpCDResetPerk> m_CDResetPerPowerUpCurve = new Dictionary<ECurveId, PowerUpCDResetPerk>();

    private DateTime m_CurrentTime;
    private bool m_Initialized;
    #endregion

    /// <summary>
    /// Written as the save version. OnLoadFromFile reads a per-perk data length only from version 2
    /// on.
    /// </summary>
    private static readonly int SAVE_VERSION = 2;
    #region public properties
    public DateTime CurrentTime
    {
        get
        {
            return m_CurrentTime;
        }
    }

    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }
    #endregion

    #region public methods

    protected override void Init()
    {
        // Starts the coroutine by name, so renaming WaitForVersioningManagerReady breaks startup
        // without a compile error.
        this.StartCoroutine("WaitForVersioningManagerReady");
    }
    /// <summary>
    /// This function allows to save in the cloud
    /// </summary>
    public void OnSaveToCloud(string a_GuidSave)
    {
    }
    /// <summary>
    /// This function allows to load from the cloud
    /// </summary>
    public string OnLoadToCloud()
    {
        string l_CloudData = string.Empty;
        return l_CloudData;
    }
    private IEnumerator WaitForVersioningManagerReady()
    {
        // Wait for the ShopManager
        while (!MonoSingleton<ShopManager>.IsInstantiated || !MonoSingleton<ShopManager>.Instance.Initialized)
            yield return null;

        // Get all the configs
        List<BasePerk> l_RawConfigs = UnityEngine.Resources.LoadAll<BasePerk>(CONFIG_PATH).ToList();
        // Dictionary.Add throws if two configs share a template id, so each id must be unique
        // across the resources folder.
        int l_Count = l_RawConfigs.Count;
        for (int i = 0; i < l_Count; ++i)
        {
            // Fill the Dictionnary
            m_PerkConfigs.Add(l_RawConfigs[i].m_PerkTemplateId, l_RawConfigs[i]);

            // If several configs have type NULL, the last one loaded wins.
            if (l_RawConfigs[i].m_PerkType == EPerk.NULL)
            {
                m_NullPerk = l_RawConfigs[i];
            }
        }
        // Registration comes first, then Reset and Load in that order, so loaded data is applied
        // after any reset state.
        MonoSingleton<SaveManager>.Instance.Register(this, ApplicationConfig.ManagerId.PerkManager.ToString(), this);
        MonoSingleton<SaveManager>.Instance.Reset(this);
        MonoSingleton<SaveManager>.Instance.Load(this);

        // Availability changes refresh promos on the operational perks, which exist once reset and
        // load have run.
        MonoSingleton<AvailabilityManager>.Instance.m_OnAvailabilitiesChanged.Register(AvailabilityManager_OnAvailabilityChanged, this);

        // Set only after loading, so Update and IsPerkOperational stay inactive until save data is
        // applied.
        m_Initialized = true;
    }

    public void OnSaveToFile(System.IO.BinaryWriter a_BinWriter)
    {
        // Save all the configs, each one's data after its length
        int l_Count = m_PerkConfigs.Count;
        a_BinWriter.Write(l_Count);
        foreach(KeyValuePair<string, BasePerk> l_Perk in m_PerkConfigs)
        {
            a_BinWriter.Write(l_Perk.Key);
            // Each perk writes into its own MemoryStream so that its byte length is known and can
            // be written before the bytes. Example: key "abc", then the int 12, then 12 bytes.
            System.IO.MemoryStream l_Data = new System.IO.MemoryStream();
            l_Perk.Value.SaveGameData(new System.IO.BinaryWriter(l_Data));
            a_BinWriter.Write((int)l_Data.Length);
            a_BinWriter.Write(l_Data.ToArray());
        }
    }
    /// <summary>
    /// Reads the layout OnSaveToFile writes: a count, then per perk a key, a length (version 2 on)
    /// and the data.
    /// </summary>
    public void OnLoadFromFile(System.IO.BinaryReader a_BinReader, int a_Version)
    {
        // Load all the configs
        int l_PerkCount = a_BinReader.ReadInt32();
        BasePerk l_Perk = null;
        for (int l_PerkIndex = 0; l_PerkIndex < l_PerkCount; ++l_PerkIndex)
        {
            string l_PerkTemplateId = a_BinReader.ReadString();
            // From version 2 on, the length of a perk's data lets the data of a perk whose config is gone be passed over
            int l_DataLength = a_Version >= 2 ? a_BinReader.ReadInt32() : 0;
            // Known ids hand the reader to the perk, which must consume exactly the bytes it once
            // wrote, or the next key is read from the wrong position.
            if (m_PerkConfigs.TryGetValue(l_PerkTemplateId, out l_Perk))
            {
                l_Perk.LoadGameData(a_BinReader, a_Version);
            }
            else
            {
                // A saved id with no config left is skipped by its stored length. Example: a
                // 12-byte block advances the reader 12 bytes to the next key.
                a_BinReader.ReadBytes(l_DataLength);
            }
        }
    }
    /// <summary>
    /// Rebuilds both lookup tables from the shops. The stored perks are the same objects held in
    /// m_PerkConfigs, not copies.
    /// </summary>
    public void OnResetData()
    {
        m_OperationalPerks.Clear();

        BasePerk l_Perk;
        foreach (ShopArticleTemplate l_ArticleTemplate in MonoSingleton<ShopManager>.Instance.GetHCShop())
        {
            // Only articles whose reward type equals 2 become perks. GetPerkConfig falls back to
            // m_NullPerk for an unknown id.
            if (l_ArticleTemplate.reward.rewardType == 2)
            {
                // Fill the Dictionnary
                l_Perk = this.GetPerkConfig(l_ArticleTemplate.reward.rewardTemplateId);
                l_Perk.Init(l_ArticleTemplate, this.PublishPerkActivation);
                // Add throws if a reward template id appears twice across the two shops, since
                // both loops fill this one dictionary.
                m_OperationalPerks.Add(l_ArticleTemplate.reward.rewardTemplateId, l_Perk);
            }
        }

        //Reset perks
        m_CDResetPerPowerUpCurve.Clear();
        foreach (ShopArticleTemplate l_ArticleTemplate in MonoSingleton<ShopManager>.Instance.GetResetPwUpCDPerksShop())
        {
            if (l_ArticleTemplate.reward.rewardType == 2)
            {
                // Fill the Dictionnary
                l_Perk = this.GetPerkConfig(l_ArticleTemplate.reward.rewardTemplateId);
                l_Perk.Init(l_ArticleTemplate, this.PublishPerkActivation);
                m_OperationalPerks.Add(l_ArticleTemplate.reward.rewardTemplateId, l_Perk);

                //assign reset to curve
                PerkTemplate l_PerkTemplate = frima.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<PerkTemplate>(l_ArticleTemplate.reward.rewardTemplateId);
                if (l_PerkTemplate != null)
                {
                    ECurveId l_CurveId = ECurveIdUtil.GetClientCurveIdByServerEnumFieldId(l_PerkTemplate.enumFieldId);
                    // The indexer overwrites, so the last article for a curve wins. The "as" cast
                    // stores null when the config is not a PowerUpCDResetPerk.
                    m_CDResetPerPowerUpCurve[l_CurveId] = l_Perk as PowerUpCDResetPerk;
                }

            }
        }

    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }
    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1, 1, 0, 0))
        {
            foreach (KeyValuePair<string, BasePerk> l_Perk in m_PerkConfigs)
            {
                l_Perk.Value.CleanDataForAppVersionUpgrade(a_StartingVersion, a_TargetVersion);
            }
        }
    }

    protected void OnDestroy()
    {
        //Free allocs
        if (m_OperationalPerks != null)
        {
            // Only operational perks are disposed. Configs never offered by a shop are just
            // dropped from the dictionary.
            foreach (KeyValuePair<string, BasePerk> l_Perk in m_OperationalPerks)
            {
                l_Perk.Value.Dispose();
            }
            m_OperationalPerks.Clear();
            m_OperationalPerks = null;
        }

        if (m_PerkConfigs != null)
        {
            m_PerkConfigs.Clear();
            m_PerkConfigs = null;
        }

        if (m_CDResetPerPowerUpCurve != null)
        {
            m_CDResetPerPowerUpCurve.Clear();
            m_CDResetPerPowerUpCurve = null;
        }

        //Unreg
        if (MonoSingleton<AvailabilityManager>.IsInstantiated)
        {
            MonoSingleton<AvailabilityManager>.Instance.m_OnAvailabilitiesChanged.Unregister(AvailabilityManager_OnAvailabilityChanged);
        }

        if (MonoSingleton<SaveManager>.IsInstantiated)
        {
            MonoSingleton<SaveManager>.Instance.Unregister(this);
        }

        //Base
        base.OnDestroy();
    }

    private void Update()
    {
        if (m_Initialized)
        {
            // CurrentTime holds this frame's UTC time, so it is stale by up to one frame and stays
            // the default value before initialization.
            m_CurrentTime = DateTime.UtcNow;

            foreach (BasePerk l_Perk in m_OperationalPerks.Values)
            {
                // Each operational perk advances by the frame's delta time.
                l_Perk.UpdatePerks(Time.deltaTime);
            }
        }      
    }
    #endregion

    #region public methods
    public bool IsPerkOperational(string a_PerkTemplateId)
    {
        // Before initialization the dictionaries may still be empty, so every id reads as not
        // operational.
        if (!m_Initialized)
        {
            return false;
        }

        BasePerk l_Perk = null;
        m_OperationalPerks.TryGetValue(a_PerkTemplateId, out l_Perk);
        if (l_Perk == null)
        {
            return false;
        }

        return true;
    }

    // Tries to get the perk
    public BasePerk GetPerk(string a_PerkTemplateId)
    {
        BasePerk l_Perk = null;
        m_OperationalPerks.TryGetValue(a_PerkTemplateId, out l_Perk);
        // Falls back to the null perk, so callers get a non-null perk even for unknown ids or
        // before reset.
        if (l_Perk == null)
        {
            l_Perk = m_NullPerk;
        }

        return l_Perk;
    }

    // Tries to get the PowerUpCDResetPerk of a powerup
    public PowerUpCDResetPerk GetPerkFromPowerUp(ECurveId aPowerUpCurve)
    {
        // Unlike GetPerk this returns null for an unmapped curve, and also for a curve whose perk
        // failed the cast.
        if (m_CDResetPerPowerUpCurve.ContainsKey(aPowerUpCurve))
        {
            return m_CDResetPerPowerUpCurve[aPowerUpCurve];
        }

        return null;
    }

    public List<T> GetPerksBySubtype<T>() where T : BasePerk
    {
        T l_Perk;
        List<T> l_Perks = new List<T>();
        foreach(BasePerk l_BasePerk in m_OperationalPerks.Values)
        {
            // Filters by runtime type, so subclasses of T are included. The order follows the
            // dictionary's enumeration.
            l_Perk = l_BasePerk as T;
            if (l_Perk != null)
            {
                l_Perks.Add(l_Perk);
            }
        }

        return l_Perks;
    }
    #endregion

    #region private methods
    // Publishes the perk activation
    private void PublishPerkActivation(ECurveId a_CurveId)
    {
        m_OnPerkActivate.Invoke(a_CurveId);
    }

    private BasePerk GetPerkConfig(string a_PerkTemplateId)
    {
        BasePerk l_PerkConfig = null;
        m_PerkConfigs.TryGetValue(a_PerkTemplateId, out l_PerkConfig);
        if (l_PerkConfig == null)
        {
            l_PerkConfig = m_NullPerk;
        }

        return l_PerkConfig;
    }

    #endregion
    #region analytics
    /// <summary>
    /// Report when perk is purchased
    /// </summary>
    public void ReportPerkPurchased(BasePerk a_Perk)
    {
        Dictionary<string, object> l_Data = new Dictionary<string, object>();
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.PlayerPersonaID, MonoSingleton<AnalyticsManager>.Instance.PlayerPersona);
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.SpenderPersonaID, MonoSingleton<AnalyticsManager>.Instance.SpenderPersona);
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.GameAgeID, MonoSingleton<AnalyticsManager>.Instance.GameAge);
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, MonoSingleton<AnalyticsManager>.Instance.SessionPlayed);
        l_Data.Add("Currency_Amount", a_Perk.GetPromoCost());
        l_Data.Add("Paid_Currency_Amount", MonoSingleton<CurrencyManager>.Instance.HardCurrencyBought);
        l_Data.Add("Promotion", a_Perk.IsPromoActive());
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestigeID, MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige);
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.CurrentLevelID, MonoSingleton<AnalyticsManager>.Instance.CurrentLevel);
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());

        // This one template id is reported under a fixed event name. Every other perk uses its
        // reporting id.
        if (a_Perk.m_PerkTemplateId == "55b25d1d00c1b19d0000000e")
        {
            ReportingUtil.SendEvent("HC_Purchase_Consumable_Juice", l_Data, true);
        }
        else
        {
            ReportingUtil.SendEvent("HC_Purchase_Consumable_" + a_Perk.m_ReportingId, l_Data, true);
        }

        // Per player paersona event
        l_Data = new Dictionary<string, object>();
        l_Data.Add("Item_Purchased", a_Perk.m_ReportingId);
        l_Data.Add("Currency_Amount", a_Perk.GetPromoCost());
        l_Data.Add("Paid_Currency_Amount", MonoSingleton<CurrencyManager>.Instance.HardCurrencyBought);
        l_Data.Add("Promotion", a_Perk.IsPromoActive());
        l_Data.Add(MonoSingleton<AnalyticsManager>.Instance.PerfectWaveRatioID, MonoSingleton<AnalyticsManager>.Instance.GetPerfectWaveRatio());
        ReportingUtil.SendEvent(MonoSingleton<AnalyticsManager>.Instance.SpenderPersona + "_" + MonoSingleton<AnalyticsManager>.Instance.PlayerPersona + "_HC_Purchase", l_Data, true);

    }
    #endregion

    // ---------------------------------
    #region events callbacks
    private void AvailabilityManager_OnAvailabilityChanged()
    {
        // Promo state is refreshed only for operational perks. Configs outside the shops keep
        // whatever promo state they had.
        foreach (BasePerk l_Perk in m_OperationalPerks.Values)
        {
            l_Perk.UpdatePromo();
        }
    }
    #endregion
}
