/*
 * Tracks the app version stored in the save, runs a chain of upgraders from that version forward,
 * collects their rewards and later grants them with on-screen feedback. Start builds the ordered
 * upgrader list and registers with SaveManager, and InitManager loads the saved version and
 * rewards and reads the current bundle version. GetMustUpgradeVersion reports whether the saved
 * version needs upgrading, UpgradeVersion runs the chain and ApplyReward grants unconsumed
 * rewards. Granted gains are queued per currency and their animations are played one after
 * another. The save holds the raw version string, the reward count and each reward's type,
 * quantity and consumed flag.
 */
using FrimaEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[FrimaManager]
public class ApplicationVersionUpgradeManager : MonoSingleton<ApplicationVersionUpgradeManager>, IManager, ISavable
{
    private const int SAVE_VERSION = 0;

    /// <summary>
    /// Parses to -1 in all four parts, below any real version.
    /// </summary>
    public static readonly string INVALID_APP_VERSION = "-1.-1.-1.-1";

    private bool m_Initialized = false;

    private List<AppVersionUpgradeReward> m_UpgradeRewardList = new List<AppVersionUpgradeReward>();

    private List<IAppVersionUpgrader> m_UpgraderList = new List<IAppVersionUpgrader>();
    private AppVersionUpgrader_1041_1100 m_1041_1100Upgrader;

    /// <summary>
    /// Invalid until loaded; advanced to each upgrader's target as the chain runs.
    /// </summary>
    private ApplicationVersion m_AppVersionFromSave = new ApplicationVersion(INVALID_APP_VERSION);

    /// <summary>
    /// All parts -2 until InitManager replaces it with the bundle version.
    /// </summary>
    private ApplicationVersion m_CurrentAppVersion = new ApplicationVersion(-2, -2, -2, -2);

    private void Start()
    {
        m_t_s_gain = new List<StarGain>();
        m_t_hc_gain = new List<HardCurrencyGain>();
        m_t_p_gain = new List<PrestigeGain>();
        m_t_j_gain = new List<JuiceGain>();

        m_1041_1100Upgrader = new AppVersionUpgrader_1041_1100();
        m_UpgraderList.Add(m_1041_1100Upgrader);

        m_UpgraderList.Add(new CurrencyGiftAppVersionUpgrader(new ApplicationVersion(1, 1, 0, 0),
                                                              new ApplicationVersion(1, 1, 1, 0),
                                                              AppVersionUpgradeRewardType.HARD_CURRENCY,
                                                              25));

        m_UpgraderList.Add(new CurrencyGiftAppVersionUpgrader(new ApplicationVersion(1, 1, 1, 0),
                                                              new ApplicationVersion(1, 1, 2, 0),
                                                              AppVersionUpgradeRewardType.HARD_CURRENCY,
                                                              25));

        m_UpgraderList.Add(new CurrencyGiftAppVersionUpgrader(new ApplicationVersion(1, 1, 2, 0),
                                                              new ApplicationVersion(1, 1, 3, 0),
                                                              AppVersionUpgradeRewardType.HARD_CURRENCY,
                                                              50));

        m_UpgraderList.Add(new CurrencyGiftAppVersionUpgrader(new ApplicationVersion(1, 1, 3, 0),
                                                              new ApplicationVersion(1, 2, 0, 0),
                                                              AppVersionUpgradeRewardType.HARD_CURRENCY,
                                                              50));

        MonoSingleton<SaveManager>.Instance.Register(this, ApplicationConfig.ManagerId.AppVersionUpgradeManager.ToString(), this);
    }

  	private int IndToUpgrade()
  	{
  		int ret = m_UpgraderList.Count;
  		
  		if (MonoSingleton<EndlessDataCenter>.Instance.LegacyFaceLevel <= 2)
  		{
  			if (MonoSingleton<LevelManager>.Instance.PlayerProgression.ToFaceLevel() <= 2 && MonoSingleton<CurrencyManager>.Instance.PrestigePoint < 1 && MonoSingleton<AnalyticsManager>.Instance.NumberOfPrestige < 1 )
  			{
  				m_1041_1100Upgrader.DoAppVersionUpgrade();
  				m_AppVersionFromSave = m_CurrentAppVersion;
  			}
  	}
  		
  		for (int i = 0; i < m_UpgraderList.Count; ++i)
  		{
  			if (m_UpgraderList[i].GetStartingVersion() >= m_AppVersionFromSave)
  			{
  				return i;
  			}
  		}
  	
  		return ret;
  	}

    protected new void OnDestroy()
    {
        base.OnDestroy();

        // Unregisters only while a SaveManager instance exists.
        if (MonoSingleton<SaveManager>.IsInstantiated)
        {
            MonoSingleton<SaveManager>.Instance.Unregister(this);
        }
    }

    public void UpdateManager(float aDeltaTime)
    {
    }

    public void InitManager()
    {
        MonoSingleton<SaveManager>.Instance.Load(this);
        m_CurrentAppVersion = new ApplicationVersion(BundleVersion.GetBundleVersion);

        m_Initialized = true;
    }

    public void CleanupBeforeSceneClosure() { }

    public bool Initialized { get { return m_Initialized; } }

    public bool GetMustUpgradeVersion()
    {
        return m_AppVersionFromSave > new ApplicationVersion(1, 0, 0, 0) && !m_AppVersionFromSave.Equals(m_CurrentAppVersion);
    }

    /// <summary>
    /// Sums the quantities of unconsumed rewards and reports whether the total is positive.
    /// </summary>
    public bool GetHasPendingReward()
    {
        int count = 0;

        for (int i = 0, l = m_UpgradeRewardList.Count; i < l; ++i)
        {
            if (!m_UpgradeRewardList[i].m_Consummed)
            {
                count += m_UpgradeRewardList[i].m_Quantity;
            }
        }

        return count > 0;
    }

    /// <summary>
    /// Started by name; the returned Coroutine lets a caller yield until the chain finishes.
    /// </summary>
    public Coroutine UpgradeVersion()
    {
        return StartCoroutine("UpgradeVersionCoroutine");
    }

    /// <summary>
    /// Gains queued by ApplyReward and drained by LoopStartConsumedGainAnim.
    /// </summary>
    List<JuiceGain> m_t_j_gain; List<HardCurrencyGain> m_t_hc_gain; List<PrestigeGain> m_t_p_gain; List<StarGain> m_t_s_gain;

    /// <summary>
    /// Plays one feedback per call in the order hard currency, prestige, juice, stars, passing
    /// WaitThenAnim as the callback so the next call follows. The hard currency list is cleared
    /// whole, while the others lose only their last entry, so a list of two gains is shown combined
    /// and then once more with the remaining one.
    /// </summary>
    void LoopStartConsumedGainAnim()
    {
        if (m_t_hc_gain.Count > 0)
        {
            MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(CombineGains(m_t_hc_gain), (WaitThenAnim));        
            m_t_hc_gain.Clear();
        }
        else if (m_t_p_gain.Count > 0)
        {
            MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(CombineGains(m_t_p_gain), (WaitThenAnim));        
            m_t_p_gain.RemoveAt(m_t_p_gain.Count - 1);
        }
        else if (m_t_j_gain.Count > 0)
        {
            MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(CombineGains(m_t_j_gain), (WaitThenAnim), false);        
            m_t_j_gain.RemoveAt(m_t_j_gain.Count - 1);
        }
        else if (m_t_s_gain.Count > 0)
        {
            MonoSingleton<GameFeedbackManager>.Instance.ShowCurrencyFx(CombineGains(m_t_s_gain), (WaitThenAnim));        
            m_t_s_gain.RemoveAt(m_t_s_gain.Count - 1);
        }
    }

    /// <summary>
    /// Requires a non-empty list; the merged span runs from the lowest before value to the highest
    /// after value, so gains 10→35 and 35→60 become 10→60.
    /// </summary>
    StarGain CombineGains(List<StarGain> aGain) {
        var ret = aGain[0];
        for (int i = 1; i < aGain.Count; i++) {
            ret.StarsAfter = System.Math.Max (ret.StarsAfter, aGain[i].StarsAfter);
            ret.StarsBefore = System.Math.Min (ret.StarsBefore, aGain[i].StarsBefore);
        }
        return ret;
    }

    HardCurrencyGain CombineGains(List<HardCurrencyGain> aGain) {
        var ret = aGain[0];
        for (int i = 1; i < aGain.Count; i++) {
            ret.m_AmountAfter = System.Math.Max (ret.m_AmountAfter, aGain[i].m_AmountAfter);
            ret.m_AmountBefore = System.Math.Min (ret.m_AmountBefore, aGain[i].m_AmountBefore);
        }
        return ret;
    }
    PrestigeGain CombineGains(List<PrestigeGain> aGain) {
        var ret = aGain[0];
        for (int i = 1; i < aGain.Count; i++) {
            ret.m_AmountAfter = System.Math.Max (ret.m_AmountAfter, aGain[i].m_AmountAfter);
            ret.m_AmountBefore = System.Math.Min (ret.m_AmountBefore, aGain[i].m_AmountBefore);
        }
        return ret;
    }
    /// <summary>
    /// Juice amounts use MobUnit.Max and MobUnit.Min instead of System.Math.
    /// </summary>
    JuiceGain CombineGains(List<JuiceGain> aGain) {
        var ret = aGain[0];
        for (int i = 1; i < aGain.Count; i++) {
            ret.m_AmountAfter = MobUnit.Max(ret.m_AmountAfter, aGain[i].m_AmountAfter);
            ret.m_AmountBefore = MobUnit.Min(ret.m_AmountBefore, aGain[i].m_AmountBefore);
        }
        return ret;
    }

    public void WaitThenAnim()
    {
        StartCoroutine(WaitThenAnimCoroutine());
    }

    /// <summary>
    /// Waits 0.1 seconds before starting the next queued animation.
    /// </summary>
    IEnumerator WaitThenAnimCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        LoopStartConsumedGainAnim();

    }

    /// <summary>
    /// Skips consumed rewards, grants positive quantities by type and queues each resulting gain
    /// for animation. Every visited reward is marked consumed, even with quantity 0 or less or an
    /// INVALID type, so none is retried. The animations then start, consumed entries are removed
    /// after the loop so indices stay valid, and the state is saved.
    /// </summary>
    public void ApplyReward()
    {
        int l = m_UpgradeRewardList.Count;

        for (int i = 0; i < l; ++i)
        {
            AppVersionUpgradeReward tmpReward = m_UpgradeRewardList[i]; ;

            if (tmpReward.m_Consummed)
            {
                continue;
            }

            if (tmpReward.m_Quantity > 0)
            {
                switch (tmpReward.m_Type)
                {
                    case AppVersionUpgradeRewardType.SOFT_CURRENCY:
                        // The reward quantity is treated as hours: 2 becomes 7200 seconds passed
                        // to getIdleJuice.
                        var tmpCasheout = MonoSingleton<IdleGameManager>.Instance.getIdleJuice(MonoSingleton<FormulaManager>.Instance.GetMobUnitValue(ECurveId.MOB, ECurveProperty.JUICE, MonoSingleton<LevelManager>.Instance.FaceLevel), 100f, tmpReward.m_Quantity * 60 * 60, 1f);

                        m_t_j_gain.Add(MonoSingleton<CurrencyManager>.Instance.AddJuice(tmpCasheout, CurrencyManager.JuiceSource.APP_UPDATE));
                        tmpReward.m_Consummed = true;
                        break;

                    case AppVersionUpgradeRewardType.PRESTIGE_CURRENCY:
                        m_t_p_gain.Add(MonoSingleton<CurrencyManager>.Instance.AddPrestigePoint(tmpReward.m_Quantity, CurrencyManager.PrestigeSource.APP_UPDATE));
                        tmpReward.m_Consummed = true;
                        break;

                    case AppVersionUpgradeRewardType.HARD_CURRENCY:
                        m_t_hc_gain.Add(MonoSingleton<CurrencyManager>.Instance.AddHardCurrency(tmpReward.m_Quantity, false));
                        tmpReward.m_Consummed = true;
                        break;

                    case AppVersionUpgradeRewardType.STAR_CURRENCY:
                        m_t_s_gain.Add(MonoSingleton<StarManager>.Instance.GiveStars(tmpReward.m_Quantity));
                        tmpReward.m_Consummed = true;
                        break;

                    default:
                        break;
                }
            }

            tmpReward.m_Consummed = true;
        }

        LoopStartConsumedGainAnim();
        m_UpgradeRewardList.RemoveAll((AppVersionUpgradeReward entry) => { return entry.m_Consummed; });

        MonoSingleton<SaveManager>.Instance.Save(this);
    }

    #region ISavable

    public void OnSaveToCloud(string a_GuidSave) { }

    public string OnLoadToCloud()
    {
        string ret = string.Empty;
        return ret;
    }

    /// <summary>
    /// Reads the same order that OnSaveToFile writes; rewards are appended to the list, which
    /// OnResetData clears, and a_Version is not used.
    /// </summary>
    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        m_AppVersionFromSave = new ApplicationVersion(a_BinReader.ReadString());

        int rewardCount = a_BinReader.ReadInt32();

        for (int i = 0; i < rewardCount; ++i)
        {
            AppVersionUpgradeRewardType type = (AppVersionUpgradeRewardType)a_BinReader.ReadInt32();
            int qte = a_BinReader.ReadInt32();
            bool consummed = a_BinReader.ReadBoolean();

            m_UpgradeRewardList.Add(new AppVersionUpgradeReward(type, qte, consummed));
        }
    }

    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        a_BinWriter.Write(m_AppVersionFromSave.m_RawString);

        a_BinWriter.Write(m_UpgradeRewardList.Count);

        foreach (AppVersionUpgradeReward reward in m_UpgradeRewardList)
        {
            a_BinWriter.Write((int)reward.m_Type);
            a_BinWriter.Write(reward.m_Quantity);
            a_BinWriter.Write(reward.m_Consummed);
        }
    }

    /// <summary>
    /// Going back to the all -1 version makes GetMustUpgradeVersion false.
    /// </summary>
    public void OnResetData()
    {
        m_AppVersionFromSave = new ApplicationVersion(INVALID_APP_VERSION);
        m_UpgradeRewardList.Clear();
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    #endregion

    IEnumerator UpgradeVersionCoroutine()
    {
        int startInd = IndToUpgrade();

        int i;
        for (i = startInd; i < m_UpgraderList.Count; ++i)
        {
            // Also covers a start index equal to Count, so nothing runs.
            if(i < 0 || i >= m_UpgraderList.Count)
            {
                break;
            }

            IAppVersionUpgrader curUpgrader = m_UpgraderList[i];
            if (curUpgrader != null)
            {
                curUpgrader.DoAppVersionUpgrade();

                m_UpgradeRewardList.Add(curUpgrader.GetUpgradeReward());
                m_AppVersionFromSave = curUpgrader.GetTargetVersion();

                // Reset nulls only the upgrader's field; the reward object already sits in
                // m_UpgradeRewardList.
                curUpgrader.Reset();

                yield return null;
            }
        }

        MonoSingleton<SaveManager>.Instance.SaveAll();
    }

	protected override void Init()
	{
		
	}
}
