/*
 * Tracks the first enemy of the game. It listens to MobManager for mob creation and kills, and
 * Update times how long the player takes between the first spawn and the first kill. The first
 * kill, or loading at a face level above 1, completes the step. Completion reports that time to
 * analytics, saves and raises the step event. Completion needs all three saved flags, which are
 * written and read in the same order.
 */
using UnityEngine;
using FrimaEngine;

[System.Serializable]
public class FTUEPlanet1Face1Wave1 : FTUEBaseStep, FTUE
{
    private float m_TimeToKillFirstMob = 0f;
    private bool m_MobCreated = false;
    private bool m_MobKilled = false;
    private bool m_Completed = false;

    /// <summary>
    /// The getter needs all three flags true, and the setter sets them together, which is how
    /// Complete marks the step done.
    /// </summary>
    public bool IsComplete
    {
        get { return m_MobCreated && m_MobKilled && m_Completed; }
        set
        {
            m_MobCreated = value;
            m_MobKilled = value;
            m_Completed = value;
        }
    }

    public bool IsEarlyGameFtue
    {
        get { return true; }
    }

    public void Save(System.IO.BinaryWriter aWriter)
    {
        aWriter.Write(m_MobCreated);
        aWriter.Write(m_MobKilled);
        aWriter.Write(m_Completed);
    }

    public void Load(System.IO.BinaryReader aReader, int aVersion)
    {
        // If everything is set to true after reading then the FTUE is complete, so don't
        // bother listening to what's to come... 
        if (aVersion >= 1)
        {
            m_MobCreated = aReader.ReadBoolean();
            m_MobKilled = aReader.ReadBoolean();
            m_Completed = aReader.ReadBoolean();
        }
    }

    public void ResetGame()
    {
        m_MobCreated = false;
        m_MobKilled = false;
        m_Completed = false;
    }

    public void OnGameManagersCreated()
    {
        // If not completed yet...
        if (m_Completed == false)
        {
            MonoSingleton<MobManager>.Instance.MobCreated.Register(OnMobCreated, this);
            MonoSingleton<MobManager>.Instance.MobKilled.Register(OnMobKilled, this);
            CheckPassedWave();
        }
    }

    public void StartFTUE()
    { }

    public void RegisterOnFTUEOver(System.Action<FTUE> aCallback)
    { }

    public void UnregisterOnFTUEOver(System.Action<FTUE> aCallback)
    { }

    private void CheckPassedWave()
    {
        // On a save already past face 1, completion happens here with m_TimeToKillFirstMob still
        // 0, so the analytics event reports 0.
        if (MonoSingleton<LevelManager>.Instance.FaceLevel > 1)
            Complete();
    }

    private void OnMobCreated(Mob aMob)
    {
        m_MobCreated = true;
    }

    private void OnMobKilled(EQuestRestriction aSource, ECurveId aMonster)
    {
        m_MobKilled = true;
        Complete();
    }

    private void SendAnalytics()
    {
        var eventObject = new System.Collections.Generic.Dictionary<string, object>();
        eventObject.Add(MonoSingleton<AnalyticsManager>.Instance.GameAgeID, MonoSingleton<AnalyticsManager>.Instance.GameAge);
        eventObject.Add(MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, MonoSingleton<AnalyticsManager>.Instance.SessionPlayed);
        // The value is the summed Time.deltaTime, in seconds, from Update.
        eventObject.Add("Time", m_TimeToKillFirstMob);
        eventObject.Add(MonoSingleton<AnalyticsManager>.Instance.GameTimeID, MonoSingleton<AnalyticsManager>.Instance.UnpreciseGameTimeStr);
        ReportingUtil.SendEvent("FTUE_Time_To_Kill_First_Mob", eventObject, true);
    }

    void Update()
    {
        // Seconds accumulate only between the first spawn and the first kill. The timer is not
        // saved, so a reload restarts it at 0.
        if (m_MobCreated && !m_MobKilled)
        {
            m_TimeToKillFirstMob += Time.deltaTime;
        }
    }

    private void Complete()
    {
        // Later kills still reach here, but IsComplete is then true, so analytics and saving run
        // only once.
        if (!IsComplete)
        {
            IsComplete = true;
            SendAnalytics();
            MonoSingleton<FTUEManager>.Instance.Save();
            SendEvent();
        }
    }
}
