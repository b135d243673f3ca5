/*
 * Keeps the player's balances: juice as a MobUnit with a running cumulative total, prestige
 * points, and hard currency split into bought and earned parts. It persists them through
 * SaveManager as an ISavable. Each Add or Remove method updates a balance, reports to
 * AnalyticsManager, fires the matching MobsEvent, and the Add methods return one of the
 * before/after structs declared above. Prestige and hard-currency changes save at once, while
 * juice changes are written by the 15-second periodic save in Update.
 */
using UnityEngine;
using FrimaEngine;
using System.IO;

public struct JuiceGain
{
    public CurrencyManager.JuiceSource m_Source;
    public MobUnit m_AmountBefore;
    public MobUnit m_AmountAfter;

    /// <summary>
    /// Derived from the two snapshots, so it reflects the zero clamp in AddJuice rather than the
    /// amount requested.
    /// </summary>
    public MobUnit AmountGained
    {
        get { return m_AmountAfter - m_AmountBefore; }
    }
}

public struct HardCurrencyGain
{
    public int m_AmountBefore;
    public int m_AmountAfter;
    public int AmountGained
    {
        get { return m_AmountAfter - m_AmountBefore; }
    }
}

public struct PrestigeGain
{
    public CurrencyManager.PrestigeSource m_PrestigeSource;
    public int m_AmountBefore;
    public int m_AmountAfter;
    public int AmountGained
    {
        get { return m_AmountAfter - m_AmountBefore; }
    }
}
    
[FrimaManager]
public class CurrencyManager : MonoSingleton<CurrencyManager>, ISavable
{
    public enum JuiceSource
    {
        MOB,
        BOSS,
        FAIRY,
        QUEST,
        CHEAT,
        IDLE,
        UPGRADE,
        PERK,
        PERFECT,
        PELROTIX,
        APP_UPDATE,
        PRESTIGE_PLANET,
    }

    public enum PrestigeSource
    {
        BOSS,
        MEGABOSS,
        QUEST,
        PRESTIGE,
        PERFECT_WAVE,
        PELROTIX,
        APP_UPDATE,
    }

    /// <summary>
    /// Returned by GetSaveVersion; OnLoadFromFile does not look at its version argument and reads
    /// one fixed layout.
    /// </summary>
    private const int SAVE_VERSION = 0;

    /// <summary>
    /// Juice listeners receive the before/after snapshot; the other two events carry no data, so
    /// their listeners read the properties instead.
    /// </summary>
    public MobsEvent<JuiceGain> m_JuiceAdded;
    public MobsEvent m_HardCurrencyChanged;
    public MobsEvent m_PrestigeCurrencyChanged;
    
    private MobUnit m_JuiceCumulative = (MobUnit)0.0;
    private MobUnit m_JuiceQuantity = (MobUnit)0.0;
    private int m_PrestigePoint = 0;
    
    /// <summary>
    /// Hard currency is kept in two parts so that spending draws on bought units first;
    /// HardCurrency reports their sum.
    /// </summary>
    private int m_HardCurrencyEarned = 0;
    private int m_HardCurrencyBought = 0;

    /// <summary>
    /// Seconds between periodic saves; every Save resets m_PeriodicSaveTime, so an immediate save
    /// also restarts the 15 s countdown.
    /// </summary>
    private float m_PeriodicSaveTimer = 15;
    private float m_PeriodicSaveTime = 0;

    //Properties
    public MobUnit JuiceQuantity
    {
        get { return m_JuiceQuantity; }
    }

    public MobUnit JuiceCumulative
    {
        get { return m_JuiceCumulative; }
    }

    public int PrestigePoint
    {
        get { return m_PrestigePoint; }
    }

    public int HardCurrency
    {
        get { return m_HardCurrencyEarned + m_HardCurrencyBought; }
    }

    public int HardCurrencyBought
    {
        get { return m_HardCurrencyBought; }
    }

    /// <summary>
    /// Registers under the CurrencyManager id and then loads; if Load returns false,
    /// SaveManager.Reset is used instead.
    /// </summary>
    protected override void Init()
    {
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.CurrencyManager.ToString(), this);
        if (!SaveManager.Instance.Load(this))
        {
            SaveManager.Instance.Reset(this);
        }
    }

    protected void OnDestroy()
    {
        // Unregisters only if a SaveManager instance still exists.
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }

        base.OnDestroy();
    }

    private void Update()
    {
        m_PeriodicSaveTime += Time.deltaTime;
        if (m_PeriodicSaveTime >= m_PeriodicSaveTimer)
        {
            // The subtraction keeps any overshoot, but Save sets the counter to 0 right after, so
            // each cycle restarts from zero.
            m_PeriodicSaveTime -= m_PeriodicSaveTimer;
            Save();
        }
    }

    private void Save()
    {
        m_PeriodicSaveTime = 0;
        SaveManager.Instance.Save(this);
    }
    
    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        string saveData = string.Empty;

        return saveData;
    }

    /// <summary>
    /// The layout is cumulative unit and value, current quantity unit and value, then prestige,
    /// earned and bought; OnLoadFromFile must read the same sequence as Int32 and Double values.
    /// </summary>
    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        a_BinWriter.Write(m_JuiceCumulative.Unit);
        a_BinWriter.Write(m_JuiceCumulative.Value);

        a_BinWriter.Write(m_JuiceQuantity.Unit);
        a_BinWriter.Write(m_JuiceQuantity.Value);

        a_BinWriter.Write(m_PrestigePoint);
        a_BinWriter.Write(m_HardCurrencyEarned);
        a_BinWriter.Write(m_HardCurrencyBought);
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        int unit = a_BinReader.ReadInt32();
        double value = a_BinReader.ReadDouble();
        m_JuiceCumulative = new MobUnit(value, unit);

        unit = a_BinReader.ReadInt32();
        value = a_BinReader.ReadDouble();
        m_JuiceQuantity = new MobUnit(value, unit);

        m_PrestigePoint = a_BinReader.ReadInt32();
        m_HardCurrencyEarned = a_BinReader.ReadInt32();
        m_HardCurrencyBought = a_BinReader.ReadInt32();
    }

    public void OnResetData()
    {
        m_JuiceCumulative = (MobUnit)0.0;
        m_JuiceQuantity = (MobUnit)0.0;
        m_PrestigePoint = 0;
        m_HardCurrencyEarned = 0;
        m_HardCurrencyBought = 0;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        if (a_TargetVersion.IsVersion(1,1,0,0))
        {
            m_JuiceCumulative = (MobUnit)0.0;
            m_JuiceQuantity = (MobUnit)0.0;
            m_PrestigePoint = 0;
        }
    }

    public JuiceGain AddJuice(MobUnit aToAdd, JuiceSource aJuiceSource)
    {
        JuiceGain juiceGained = new JuiceGain();
        juiceGained.m_AmountBefore = JuiceQuantity;
        juiceGained.m_Source = aJuiceSource;
        m_JuiceQuantity += aToAdd;
        juiceGained.m_AmountAfter = JuiceQuantity;

        // Only positive amounts raise the cumulative total and analytics, so a negative amount
        // lowers the balance but not the lifetime total.
        if (aToAdd > (MobUnit)0.0)
        {
            m_JuiceCumulative += aToAdd;
            AnalyticsManager.Instance.AddTotalJuice(aToAdd);
        }

        // The balance never stays negative: with 5 held and -8 added, both the quantity and
        // m_AmountAfter become 0, so AmountGained is -5.
        if (m_JuiceQuantity < (MobUnit)0.0)
        {
            m_JuiceQuantity = (MobUnit)0.0f;
            juiceGained.m_AmountAfter = (MobUnit)0.0f;
        }

        // Fires on every call, including zero and clamped amounts; nothing is saved here.
        m_JuiceAdded.Invoke(juiceGained);
        return juiceGained;
    }

    public PrestigeGain AddPrestigePoint(int aToAdd, PrestigeSource aSource)
    {
        PrestigeGain pointGained = new PrestigeGain();
        pointGained.m_AmountBefore = PrestigePoint;
        pointGained.m_AmountAfter = PrestigePoint;
        pointGained.m_PrestigeSource = aSource;

        // Negative amounts are ignored and return a gain of 0 with no event or save, while zero
        // still notifies and saves.
        if (aToAdd < 0)
        {
            return pointGained;
        }

        m_PrestigePoint += aToAdd;
        pointGained.m_AmountAfter = PrestigePoint;
        AnalyticsManager.Instance.TotalPCReceivedAllSource += aToAdd;
        // PELROTIX and APP_UPDATE match no case, so they count only in the all-source total.
        switch (aSource)
        {
            case PrestigeSource.BOSS:
                AnalyticsManager.Instance.TotalPCReceivedBoss += aToAdd;
                break;
            case PrestigeSource.MEGABOSS:
                AnalyticsManager.Instance.TotalPCReceivedMegaBoss += aToAdd;
                break;
            case PrestigeSource.QUEST:
                AnalyticsManager.Instance.TotalPCReceivedQuest += aToAdd;
                break;
            case PrestigeSource.PRESTIGE:
                AnalyticsManager.Instance.TotalPCReceivedPrestige += aToAdd;
                break;
            case PrestigeSource.PERFECT_WAVE:
                AnalyticsManager.Instance.TotalPCReceivedPerfectWave += aToAdd;
                break;
        }

        m_PrestigeCurrencyChanged.Invoke();
        Save();
        return pointGained;
    }

    public void RemovePrestigePoint(int aToRemove)
    {
        // Negative amounts are ignored.
        if (aToRemove < 0)
        {
            return;
        }
        m_PrestigePoint -= aToRemove;
        m_PrestigeCurrencyChanged.Invoke();
        Save();
    }

    /// <summary>
    /// aBought decides which part and which analytics counter receive the amount; a negative amount
    /// returns an unchanged snapshot with no event or save.
    /// </summary>
    public HardCurrencyGain AddHardCurrency(int aToAdd, bool aBought)
    {
        HardCurrencyGain hardGained = new HardCurrencyGain();
        hardGained.m_AmountBefore = HardCurrency;
        hardGained.m_AmountAfter = HardCurrency;

        if (aToAdd < 0)
        {
            return hardGained;
        }

        if (aBought)
        {
            AnalyticsManager.Instance.TotalHardCurrencyBought += aToAdd;
            m_HardCurrencyBought += aToAdd;
        }
        else
        {
            AnalyticsManager.Instance.TotalHardCurrencyEarned += aToAdd;
            m_HardCurrencyEarned += aToAdd;
        }

        hardGained.m_AmountAfter = HardCurrency;
        m_HardCurrencyChanged.Invoke();
        Save();
        return hardGained;
    }

    public void RemoveHardCurrency(int aToRemove)
    {
        if (aToRemove < 0)
        {
            return;
        }
        // Spends bought currency first, then earned: with 3 bought and 10 earned, removing 5
        // leaves 0 bought and 8 earned, adding 3 to the bought-spent and 2 to the earned-spent
        // analytics totals.
        if (m_HardCurrencyBought >= aToRemove)
        {
            AnalyticsManager.Instance.TotalHardCurrencyBoughtSpent += aToRemove;
            m_HardCurrencyBought -= aToRemove;
        }
        else
        {
            aToRemove -= m_HardCurrencyBought;
            AnalyticsManager.Instance.TotalHardCurrencyBoughtSpent += m_HardCurrencyBought;
            m_HardCurrencyBought = 0;
            m_HardCurrencyEarned -= aToRemove;
            AnalyticsManager.Instance.TotalHardCurrencyEarnedSpent += aToRemove;
        }
        m_HardCurrencyChanged.Invoke();
        Save();
    }

    /// <summary>
    /// Clears current and cumulative juice only; prestige points and hard currency stay, and no
    /// event or save runs here.
    /// </summary>
    public void PrestigeReset()
    {
        m_JuiceQuantity = (MobUnit)0.0;
        m_JuiceCumulative = (MobUnit)0.0;
    }
}
