/*
 * Tracks lifetime and per-session player statistics, saves them through SaveManager as a
 * fixed-order binary record, and sends session-summary and face-attempt events through
 * ReportingUtil. Init registers with SaveManager and loads, or resets to defaults when loading
 * fails, and only then starts the session clock. Most setters call Save(), which only raises a
 * flag; Update turns that flag into a real write on the next frame and also saves every
 * m_SaveFrequency seconds and counts whole seconds of game time. The persona getters sort the
 * player into labels by money spent and by sessions per day of account age, and the session
 * summary puts those labels into its event names. OnSaveToFile and OnLoadFromFile must agree field
 * by field, with newer fields read only behind version checks.
 */
using UnityEngine;
using System;
using System.Text;
using FrimaEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manage analytics for general statistical purpose
/// </summary>
public class AnalyticsManager : MonoSingleton<AnalyticsManager>, ISavable
{
    #region Constants
    /// <summary>
    /// Passed as the grouping flag to both events sent by SendSessionSummaryAnalytics.
    /// </summary>
    public const bool SHOULD_GROUP_VALUES = true;

    /// <summary>
    /// Player persona labels returned by PlayerPersona. The label is chosen from sessions played
    /// per day of account age.
    /// </summary>
    public const string PLAYER_PERSONA_POWER = "Power";
    public const string PLAYER_PERSONA_ENGAGED = "Engaged";
    public const string PLAYER_PERSONA_NORMAL = "Normal";
    public const string PLAYER_PERSONA_SLOWPOKE = "Slowpoke";

    /// <summary>
    /// Spender persona labels returned by SpenderPersona. The label is chosen from thresholds on
    /// m_AmountSpent.
    /// </summary>
    public const string SPENDER_PERSONA_WHALE = "Whale";
    public const string SPENDER_PERSONA_DOLPHIN = "Dolphin";
    public const string SPENDER_PERSONA_MINNOW = "Minnow";
    public const string SPENDER_PERSONA_NONSPENDER = "NonSpender";

    public const string CHEAT_PERSONA_LEGIT = "Legit";
    public const string CHEAT_PERSONA_TIME_TRAVELER = "TimeTraveler";
    public const string CHEAT_PERSONA_THIEF = "Thief";

    /// <summary>
    /// Number of the current save layout. GetSaveVersion returns the same number, 7, and 7 also
    /// gates the newest block read in OnLoadFromFile.
    /// </summary>
    private const int SAVE_VERSION = 7;
    #endregion


    #region Events
    /// <summary>
    /// Invoked by the SessionPlayed setter after daily playtime and the session timestamps have
    /// been updated.
    /// </summary>
    public MobsEvent m_SessionChanged;      //! A new session has been started.
    /// <summary>
    /// Invoked by the AmountSpent setter, but only when the new value differs from the stored one.
    /// </summary>
    public MobsEvent m_AmountSpentChanged;      //! The amount spent has changed.

    #endregion
    

    #region members

    /// <summary>
    /// Time between save in seconds
    /// </summary>
    public float m_SaveFrequency = 30;
    /// <summary>
    /// Seconds counted since the last save. Update subtracts m_SaveFrequency instead of zeroing, so
    /// the overshoot carries over, and SaveNow zeroes it so the period restarts after any save.
    /// </summary>
    private float m_SaveTime;

	#endregion


    #region private vars
    private int m_MaxFaceLevel = 1;
    /// <summary>
    /// Dirty flag raised by Save() and consumed by Update. Many setter calls within one frame
    /// therefore cause a single write.
    /// </summary>
    private bool m_MustSaveOnThisFrame = false;

    /// <summary>
    /// Creation date of the Player Account
    /// stored as DateTime.ToBinary()
    /// </summary>
    private DateTime m_AccountCreation;

    /// <summary>
    /// Start time of the current session
    /// </summary>
    private DateTime m_SessionStartTime;

    /// <summary>
    /// The total time played in game
    /// stored in seconds
    /// </summary>
    private double m_GameTimeInSecond = 0;

    /// <summary>
    /// The total number of session played
    /// </summary>
    private int m_SessionPlayed = 0;

    /// <summary>
    /// The total Number of Prestige
    /// </summary>
    private int m_NumberOfPrestige = 0;

    /// <summary>
    /// The number of transactions
    /// </summary>
    private int m_NumberOfTransaction = 0;

    /// <summary>
    /// How many interstitial we've seen over the lifetime
    /// </summary>
    private int m_InterstialAdsSeen = 0;

    /// <summary>
    /// The total amount of money spent by the player on the Game
    /// </summary>
    private float m_AmountSpent = 0;

    /// <summary>
    /// The amount of money spent by the player during the current session
    /// </summary>
    private float m_AmountSpentSession = 0;
	
    /// <summary>
    /// The total amount of hard currency earned by the player throughout the game.
    /// </summary>
    private int m_TotalHardCurrencyEarned = 0;

    /// <summary>
    /// The total amount of hard currency bought by the player throughout the game.
    /// </summary>
    private int m_TotalHardCurrencyBought = 0;

    /// <summary>
    /// The total amount of hard currency earned that had been spent.
    /// </summary>
    private int m_TotalHardCurrencyEarnedSpent = 0;

    /// <summary>
    /// The total amount of hard currency bought that had been spent.
    /// </summary>
    private int m_TotalHardCurrencyBoughtSpent = 0;

    #region PC earned analytics
    /// <summary>
    /// The total amount of PC received throughout the game. No specification on how it was obtained.
    /// </summary>
    private int m_TotalPCReceivedAllSource = 0;

    /// <summary>
    /// The total amount of PC received throughout the game from killing a boss.
    /// </summary>
    private int m_TotalPCReceivedBoss = 0;

    /// <summary>
    /// The total amount of PC received throughout the game from killing a mega boss.
    /// </summary>
    private int m_TotalPCReceivedMegaBoss = 0;

    /// <summary>
    /// The total amount of PC received throughout the game by completing a quest.
    /// </summary>
    private int m_TotalPCReceivedQuest = 0;

    /// <summary>
    /// The total amount of PC received throughout the game from Prestiges.
    /// </summary>
    private int m_TotalPCReceivedPrestige = 0;

    /// <summary>
    /// The total amount of PC received throughout the game from collecting perfect wave.
    /// </summary>
    private int m_TotalPCReceivedPerfectWave = 0;

    #endregion

    #region UI Visited analytics
    /// <summary>
    /// How many time the shop UI was visited.
    /// </summary>
    private int m_ShopVisited = 0;

    /// <summary>
    /// How many time the artifact UI was visited.
    /// </summary>
    private int m_ArtefactVisited = 0;

    /// <summary>
    /// How many time the quest UI was visited.
    /// </summary>
    private int m_QuestVisited = 0;
    #endregion

    /// <summary>
    /// The total Juice Collected
    /// </summary>
    private MobUnit m_TotalJuice;

    /// <summary>
    /// Total number of juice collected by destroying mob while idle.
    /// </summary>
    private MobUnit m_IdleJuiceCollected;

    /// <summary>
    /// How many waves were perfectly killed by the player
    /// </summary>
    private int m_PerfectWaveCount;

    /// <summary>
    /// Total number of waves done by the player
    /// </summary>
    private int m_TotalWaveCount;

    /// <summary>
    /// Time when the last session ended
    /// </summary>
    private DateTime m_LastSessionEndTime;

    /// <summary>
    /// Total amount of time played today since player install.
    /// </summary>
    private double m_DailyPlayTimeInSeconds;

    /// <summary>
    /// The last time the game was played since install. <see cref="GameAge"/>
    /// </summary>
    private long m_LastGameAgeForDailyPlaytime;

    /// <summary>
    /// Precisely how long has the game benefitted from the cheat.
    /// </summary>
    private double m_HoursGained;

    /// <summary>
    /// Last time at which the player was prompted for a rate request.
    /// Independently of whether they rated or not.
    /// </summary>
    private DateTime m_LastPromptDate;

    /// <summary>
    /// Last session where the player was prompted for a rate request.
    /// Independently of whether they rated or not.
    /// </summary>
    private int m_LastPromptSession = -1;

    /// <summary>
    /// Has the user ever rated the game. 
    /// Independently of whether they've been asked or not.
    /// </summary>
    private bool m_HasEverRated;

    /// <summary>
    /// How Many mobs were already spawned inside the current wave.
    /// </summary>
    private int m_CurrentWaveSpawned;
    /// <summary>
    /// -1 means the wave's spawn total is not known yet. CurrentMobSpawnPercentRaw fills it in from
    /// ObjectiveManager the first time it is read, and ResetCurrentWaveMobAnalytics sets it back to
    /// -1.
    /// </summary>
    private int m_CurrentWaveMaxSpawns = -1;

	/// <summary>
    /// Sum up of stars obtained from all sources : Gaiden, face quota and face time.
    /// </summary>
    private int m_LifetimeStars;

    private int m_TotalStarsFromQuests;

    /// <summary>
    /// Running total raised by AddQuestStars. It has been saved since version 7 of the layout.
    /// </summary>
    private int m_TotalQuestStars;

    /// <summary>
    /// Stores how many times in the row the player tries and fails
    /// to complete the same face.
    /// </summary>
    private int m_ConsecutiveRetry;

    /// <summary>
    /// How many times did the player end a face without any stars.
    /// </summary>
    private int m_LifetimeFails;

    /// <summary>
    /// The Face/Stage progression information of the current (unfinished) face.
    /// </summary>
    private FaceEndObjective m_LastFaceTry;

    #endregion
	
    /// <summary>
    /// Set at the end of Init. OnApplicationPause checks it, so a pause that arrives before loading
    /// has finished neither saves nor reports.
    /// </summary>
    private bool m_Ready = false;
	
    /// <summary>
    /// Registers with SaveManager under this manager's id before calling Load and Reset, because
    /// both of those calls are given this instance.
    /// </summary>
    protected override void Init()
    {
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.AnalyticsManager.ToString(), this);

        // Load returning false means no usable data was loaded, so Reset is asked to put this
        // object back to its defaults.
        if (!SaveManager.Instance.Load(this))
		{
			SaveManager.Instance.Reset( this );
		}

        // Loaded data carries no session start. Without this line SessionDuration would be
        // measured from DateTime's default value, and the first SessionPlayed assignment would add
        // a huge span to daily playtime.
        m_SessionStartTime = DateTime.UtcNow;

        // From this point OnApplicationPause may save and send the session summary.
        m_Ready = true;

        ReportingUtil.SendEvent("InitialLoading_Started");
        ReportingUtil.SendPageViewPixel();


    }

    /// <summary>
    /// Cloud save does nothing here; persistence happens only through the binary file callbacks
    /// below.
    /// </summary>
    public void OnSaveToCloud( string a_GuidSave )
    {
    }

	/// <summary>
	/// Always returns an empty string, so there is no cloud payload.
	/// </summary>
	public string OnLoadToCloud()
	{
        string _XMLString = string.Empty;

        return _XMLString;
	}

	/// <summary>
	/// Writes every persisted field in a fixed order that OnLoadFromFile reads back in the same
	/// order. A new field must be appended at the end, read behind a new version check, and matched
	/// by a raised GetSaveVersion. Dates are written with ToBinary and restored with FromBinary.
	/// </summary>
	public void OnSaveToFile(BinaryWriter a_BinWriter)
	{
        a_BinWriter.Write(m_AccountCreation.ToBinary());
        a_BinWriter.Write(m_SessionPlayed);
        a_BinWriter.Write(m_GameTimeInSecond);
        a_BinWriter.Write(m_NumberOfPrestige);
        a_BinWriter.Write(m_NumberOfTransaction);
        a_BinWriter.Write(m_InterstialAdsSeen);
        a_BinWriter.Write(m_AmountSpent);
        a_BinWriter.Write(m_TotalHardCurrencyEarned);
        a_BinWriter.Write(m_TotalHardCurrencyBought);
        a_BinWriter.Write(m_TotalHardCurrencyEarnedSpent);
        a_BinWriter.Write(m_TotalHardCurrencyBoughtSpent);
        a_BinWriter.Write(m_TotalPCReceivedAllSource);
        a_BinWriter.Write(m_TotalPCReceivedBoss);
        a_BinWriter.Write(m_TotalPCReceivedMegaBoss);
        a_BinWriter.Write(m_TotalPCReceivedQuest);
        a_BinWriter.Write(m_TotalPCReceivedPrestige);
        a_BinWriter.Write(m_TotalPCReceivedPerfectWave);
        a_BinWriter.Write(m_ShopVisited);
        a_BinWriter.Write(m_ArtefactVisited);
        a_BinWriter.Write(m_QuestVisited);
        // Each MobUnit is split into its unit and its value. The loader reads them back as an
        // Int32 unit followed by a Double value.
        a_BinWriter.Write(m_TotalJuice.Unit);
        a_BinWriter.Write(m_TotalJuice.Value);
        a_BinWriter.Write(m_IdleJuiceCollected.Unit);
        a_BinWriter.Write(m_IdleJuiceCollected.Value);
        a_BinWriter.Write(m_PerfectWaveCount);
        a_BinWriter.Write(m_TotalWaveCount);
        a_BinWriter.Write(m_MaxFaceLevel);
        a_BinWriter.Write(m_LastSessionEndTime.ToBinary());
        a_BinWriter.Write(m_DailyPlayTimeInSeconds);
        a_BinWriter.Write(m_LastGameAgeForDailyPlaytime);
        a_BinWriter.Write(m_HoursGained);
        a_BinWriter.Write(m_LastPromptDate.ToBinary());
        a_BinWriter.Write(m_LastPromptSession);
        a_BinWriter.Write(m_HasEverRated);
        a_BinWriter.Write(m_LifetimeStars);
        a_BinWriter.Write(m_TotalQuestStars);
        a_BinWriter.Write(m_ConsecutiveRetry);
        a_BinWriter.Write(m_LifetimeFails);
        // Makes sure the four trailing face fields are always written, because a version-7 load
        // always reads them. The field stays non-null afterwards, so the next FinishedFace call
        // compares against this default entry instead of simply storing its argument.
        if (m_LastFaceTry == null)
        {
            m_LastFaceTry = new FaceEndObjective();
        }
        // The face is stored only as its face level number. The loader rebuilds a
        // PlayerProgression from that number.
        a_BinWriter.Write(m_LastFaceTry.m_Face.ToFaceLevel());
        a_BinWriter.Write(m_LastFaceTry.m_Stars);
        a_BinWriter.Write(m_LastFaceTry.m_TotalWaves);
        a_BinWriter.Write(m_LastFaceTry.m_WavesDone);
    }

    /// <summary>
    /// a_Version is the layout version the data was written with. The fixed prefix is read first,
    /// then each later block only if the save is new enough. Fields a block would have filled keep
    /// their current values when the save is older.
    /// </summary>
    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
	{
	    m_AccountCreation = DateTime.FromBinary(a_BinReader.ReadInt64());
	    m_SessionPlayed = a_BinReader.ReadInt32();
	    // Version 0 stored game time as TimeSpan ticks in an Int64, converted here to seconds. For
	    // example, 36,000,000,000 ticks give 3600 seconds.
	    if (a_Version == 0)
	    {
	        TimeSpan _Span = TimeSpan.FromTicks(a_BinReader.ReadInt64());
	        m_GameTimeInSecond = _Span.TotalSeconds;
	    }
	    else
	    {
	        m_GameTimeInSecond = a_BinReader.ReadDouble();
	    }
	    m_NumberOfPrestige = a_BinReader.ReadInt32();
	    m_NumberOfTransaction = a_BinReader.ReadInt32();
	    m_InterstialAdsSeen = a_BinReader.ReadInt32();
	    m_AmountSpent = a_BinReader.ReadSingle();
	    m_TotalHardCurrencyEarned = a_BinReader.ReadInt32();
	    m_TotalHardCurrencyBought = a_BinReader.ReadInt32();
	    m_TotalHardCurrencyEarnedSpent = a_BinReader.ReadInt32();
	    m_TotalHardCurrencyBoughtSpent = a_BinReader.ReadInt32();
	    m_TotalPCReceivedAllSource = a_BinReader.ReadInt32();
	    m_TotalPCReceivedBoss = a_BinReader.ReadInt32();
	    m_TotalPCReceivedMegaBoss = a_BinReader.ReadInt32();
	    m_TotalPCReceivedQuest = a_BinReader.ReadInt32();
	    m_TotalPCReceivedPrestige = a_BinReader.ReadInt32();
	    m_TotalPCReceivedPerfectWave = a_BinReader.ReadInt32();
	    m_ShopVisited = a_BinReader.ReadInt32();
	    m_ArtefactVisited = a_BinReader.ReadInt32();
	    m_QuestVisited = a_BinReader.ReadInt32();


	    // Rebuilds the MobUnit from its unit, which is read first, and then its value.
	    int unit = a_BinReader.ReadInt32();
	    double val = a_BinReader.ReadDouble();
	    m_TotalJuice = new MobUnit(val, unit);

	    unit = a_BinReader.ReadInt32();
	    val = a_BinReader.ReadDouble();
	    m_IdleJuiceCollected = new MobUnit(val, unit);

	    m_PerfectWaveCount = a_BinReader.ReadInt32();
	    m_TotalWaveCount = a_BinReader.ReadInt32();

	    // Saves before version 1 had no max face level. The loader uses LevelManager's current
	    // face level if that manager exists, and 1 otherwise.
	    if (a_Version < 1)
	    {
	        m_MaxFaceLevel = 1;
	        if (LevelManager.IsInstantiated)
	        {
	            m_MaxFaceLevel = LevelManager.Instance.FaceLevel;
	        }
	    }
	    else
	    {
	        m_MaxFaceLevel = a_BinReader.ReadInt32();
	    }

	    // Saves before version 2 had no session end time. It is placed 365000 days in the future,
	    // so DaysSinceLastSession returns about -365000 until the SessionPlayed setter records a
	    // real time. Daily playtime starts at zero for the current game day.
	    if (a_Version < 2)
	    {
	        m_LastSessionEndTime = DateTime.UtcNow + TimeSpan.FromDays(365000);
	        m_DailyPlayTimeInSeconds = 0;
	        m_LastGameAgeForDailyPlaytime = GameAgeFloored;
	    }
	    else
	    {
	        m_LastSessionEndTime = DateTime.FromBinary(a_BinReader.ReadInt64());
	        m_DailyPlayTimeInSeconds = a_BinReader.ReadDouble();
	        m_LastGameAgeForDailyPlaytime = a_BinReader.ReadInt64();
	        // Daily playtime belongs to an earlier game day and is cleared when the stored day
	        // index differs from today's. For example, a stored 4 against an account 5.3 days old
	        // (floored to 5) resets it. This relies on m_AccountCreation having been read first.
	        if (m_LastGameAgeForDailyPlaytime != GameAgeFloored)
	        {
	            m_DailyPlayTimeInSeconds = 0;
	            m_LastGameAgeForDailyPlaytime = GameAgeFloored;
	        }
	    }

	    // Version 3 added m_HoursGained.
	    if (a_Version >= 3)
	    {
	        m_HoursGained = a_BinReader.ReadDouble();
	    }

	    // Version 4 added the date and the session of the last rating prompt.
	    if (a_Version >= 4)
	    {
	        m_LastPromptDate = DateTime.FromBinary(a_BinReader.ReadInt64());
	        m_LastPromptSession = a_BinReader.ReadInt32();
	    }

	    // Version 5 added the flag for whether the player has rated.
	    if (a_Version >= 5)
	    {
	        m_HasEverRated = a_BinReader.ReadBoolean();
	    }
        // Version 7 added star totals, the retry and fail counters, and the face attempt in
        // progress, in the same order OnSaveToFile writes them.
        if( a_Version >= 7 )
        {
            m_LifetimeStars = a_BinReader.ReadInt32();
            m_TotalQuestStars = a_BinReader.ReadInt32();
            m_ConsecutiveRetry = a_BinReader.ReadInt32();
            m_LifetimeFails = a_BinReader.ReadInt32();
            m_LastFaceTry = new FaceEndObjective();
            // The face is rebuilt from its stored level number, with false passed as the second
            // argument.
            m_LastFaceTry.m_Face = new PlayerProgression( a_BinReader.ReadInt32(), false );
            m_LastFaceTry.m_Stars = a_BinReader.ReadInt32();
            m_LastFaceTry.m_TotalWaves = a_BinReader.ReadInt32();
            m_LastFaceTry.m_WavesDone = a_BinReader.ReadInt32();
        }

	}
	
	/// <summary>
	/// Sets up a fresh account: creation time is now, the session count is 1 so the running session
	/// counts, and the counters are zeroed. The session end time uses the same far-future
	/// placeholder as pre-version-2 saves.
	/// </summary>
	public void OnResetData()
	{
        m_AccountCreation = DateTime.UtcNow;
        m_SessionPlayed = 1;
        m_GameTimeInSecond = 0;
        m_SessionStartTime = DateTime.UtcNow;
        m_NumberOfPrestige = 0;
        m_NumberOfTransaction = 0;
        m_InterstialAdsSeen = 0;
        m_AmountSpent = 0;
        m_TotalHardCurrencyEarned = 0;
        m_TotalHardCurrencyBought = 0;
        m_TotalHardCurrencyEarnedSpent = 0;
        m_TotalHardCurrencyBoughtSpent = 0;
        m_TotalPCReceivedAllSource = 0;
        m_TotalPCReceivedBoss = 0;
        m_TotalPCReceivedMegaBoss = 0;
        m_TotalPCReceivedQuest = 0;
        m_TotalPCReceivedPrestige = 0;
        m_TotalPCReceivedPerfectWave = 0;
        m_ShopVisited = 0;
        m_ArtefactVisited = 0;
        m_QuestVisited = 0;
        m_TotalJuice = 0;
        m_IdleJuiceCollected = 0;
        m_PerfectWaveCount = 0;
        m_TotalWaveCount = 0;
        m_MaxFaceLevel = 1;

        m_LastSessionEndTime = DateTime.UtcNow + TimeSpan.FromDays(365000);
        m_DailyPlayTimeInSeconds = 0;
        m_LastGameAgeForDailyPlaytime = GameAgeFloored;

        // DateTime.MinValue and -1 record that no rating prompt has happened yet.
        m_LastPromptDate = DateTime.MinValue;
        m_LastPromptSession = -1;
        m_HasEverRated = false;
        m_LifetimeStars = 0;
    }

    /// <summary>
    /// Layout version reported to SaveManager. It must stay equal to the newest version check in
    /// OnLoadFromFile, which is currently 7.
    /// </summary>
    public int GetSaveVersion()
    {
        return 7;
    }

    public void CleanDataForAppVersionUpgrade( ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion )
    {

        if( a_TargetVersion.IsVersion( 1, 1, 0, 0 ) )
        {
            m_NumberOfPrestige = 0;
            m_TotalPCReceivedAllSource = 0;
            m_TotalPCReceivedBoss = 0;
            m_TotalPCReceivedMegaBoss = 0;
            m_TotalPCReceivedQuest = 0;
            m_TotalPCReceivedPrestige = 0;
            m_TotalPCReceivedPerfectWave = 0;
            m_ShopVisited = 0;
            m_ArtefactVisited = 0;
            m_QuestVisited = 0;
            m_TotalJuice = 0;
            m_IdleJuiceCollected = 0;
            m_PerfectWaveCount = 0;
            m_TotalWaveCount = 0;
            m_MaxFaceLevel = 1;
        }
    }

	/// <summary>
	/// Clears only the idle juice; total juice keeps growing across prestiges. There is no Save()
	/// call, so the change reaches disk with the next save Update makes.
	/// </summary>
	public void PrestigeReset()
	{
		m_IdleJuiceCollected = 0;
	}
	
	/// <summary>
	/// Unregisters only while a SaveManager instance still exists, so Instance is not touched once
	/// that manager is gone.
	/// </summary>
	protected void OnDestroy()
	{
		if( SaveManager.IsInstantiated )
		{
			SaveManager.Instance.Unregister( this );
		}

		base.OnDestroy();
	}

    #region Quest Stars
    public int TotalQuestStars
    {
        get { return m_TotalQuestStars; }
    }

    /// <summary>
    /// There is no Save() call, so the new total is written with the next save. A negative argument
    /// lowers the total.
    /// </summary>
    public void AddQuestStars( int aToAdd )
    {
        m_TotalQuestStars += aToAdd;
    }
    #endregion

    /// <summary>
    /// Hint from the level end screen when the face is over.
    /// Handle progress tracking on attempts.
    /// </summary>
    /// <param name="aFaceEnd">Rich informations about the end.</param>
    public void FinishedFace( FaceEndObjective aFaceEnd )
    {
        // Four cases. On the very first result, it is just stored. On a different face, a
        // Face_Attempt_End event is sent for the previous face, the retry count is reset, a
        // lifetime fail is counted if that face has 0 stars, and the new result is stored. On the
        // same face when it is not a boss, the retry count is raised and the result stored. A
        // repeated boss face is ignored. None of these cases calls Save().
        if( null != aFaceEnd )
        {
            if( null == m_LastFaceTry )
            {
                m_LastFaceTry = aFaceEnd;
            }
            else if( aFaceEnd.m_Face != m_LastFaceTry.m_Face ) //IS a new face.
            {

                // Send last attempt results.
                Dictionary<string, object> _Attempts = new Dictionary<string, object>();
                // The star count comes from StarManager for the previous face, not from
                // m_LastFaceTry.m_Stars. Ratio_Stars divides it by 3 and rounds to three decimals,
                // so 2 stars give 0.667.
                int _StarsOfLastTryFace = StarManager.Instance.GetStarsAt( m_LastFaceTry.m_Face.ToFaceLevel() );
                _Attempts.Add( "Ratio_Stars", (float) Math.Round( ( (float) _StarsOfLastTryFace ) / 3, 3 ) );
                _Attempts.Add( "Number_Of_Retries", m_ConsecutiveRetry );
                _Attempts.Add( "Level", m_LastFaceTry.m_Face.ToFaceLevel() );
                _Attempts.Add( "Waves_Done", m_LastFaceTry.m_WavesDone );
                _Attempts.Add( "Waves_To_Do", m_LastFaceTry.m_TotalWaves );

                ReportingUtil.SendEvent( "Face_Attempt_End", _Attempts, true );
                // Set to 1, not 0, so the attempt that just ended on the new face counts as its
                // first try.
                m_ConsecutiveRetry = 1;
                
                if( 0 == _StarsOfLastTryFace )
                {
                    ++m_LifetimeFails;
                }

                // Overwrite
                m_LastFaceTry = aFaceEnd;
            }
            else if( false == aFaceEnd.m_Face.m_IsBoss ) //same face, not a boss
            {
                ++m_ConsecutiveRetry;

                // Overwrite
                m_LastFaceTry = aFaceEnd;
            }
            // Same face, but a boss : Ignore.
        }
    }

    #region AccountCreation
    /// <summary>
    /// Each ...ID property returns the key name used for its paired value in analytics
    /// dictionaries, as in SendSessionSummaryAnalytics.
    /// </summary>
    public string AccountCreationID
    {
        get { return "Account_Creation"; }
    }

    public System.DateTime AccountCreation
    {
        get { return m_AccountCreation; }
    }
    #endregion

    #region GameAge
    public string GameAgeID
    {
        get { return "Game_Age"; }
    }

    /// <summary>
    /// Fractional days since account creation, measured in UTC. For example, 36 hours gives 1.5.
    /// </summary>
    public double GameAge
    {
        get
        {
            return ( DateTime.UtcNow - m_AccountCreation ).TotalDays;
        }
    }

    /// <summary>
    /// Whole days since creation: 1.5 becomes 1. This is the day index for daily playtime, so a
    /// game day rolls over at the account's creation time of day, not at midnight.
    /// </summary>
    public long GameAgeFloored
    {
        get
        {
            return (long) Math.Floor( GameAge );
        }
    }
    #endregion

    #region SessionPlayed
    public string SessionPlayedID
    {
        get { return "Sessions_Played"; }
    }

    public int SessionPlayed
    {
        get { return m_SessionPlayed; }
        // Assigning this marks the start of a new session. SessionDuration must be read before
        // m_SessionStartTime is reset, or almost nothing would be added. For example, a session
        // that started at 10:00 and is replaced at 10:20 on the same game day adds 1200 seconds.
        // On a new game day the total is zeroed and that session's time is not counted.
        set
        {
            m_SessionPlayed = value;
            if( GameAgeFloored == m_LastGameAgeForDailyPlaytime )
            {
                m_DailyPlayTimeInSeconds += SessionDuration.TotalSeconds;
            }
            else
            {
                m_DailyPlayTimeInSeconds = 0;
                m_LastGameAgeForDailyPlaytime = GameAgeFloored;
            }
            m_SessionStartTime = DateTime.UtcNow;
            // The end time is set to the moment the new session begins, which DaysSinceLastSession
            // measures from.
            m_LastSessionEndTime = DateTime.UtcNow;

            m_SessionChanged.Invoke();
            Save();
        }
    }
    #endregion

    #region SessionDuration
    public string SessionDurationID
    {
        get { return "Session_Duration"; }
    }

    /// <summary>
    /// Time since m_SessionStartTime, which is set in Init and at each SessionPlayed assignment.
    /// </summary>
    public TimeSpan SessionDuration
    {
        get { return DateTime.UtcNow - m_SessionStartTime; }
    }

    /// <summary>
    /// Formats as "(hours;minutes)", with hours taken from the floored total. For example, 2h05m
    /// gives "(2;5)" and 26h gives "(26;0)".
    /// </summary>
    public string SessionDurationFormated
    {
        get
        {
            TimeSpan _Span = SessionDuration;

            StringBuilder _StringBuilder = new StringBuilder();
            return _StringBuilder.Append( "(" ).Append( Mathf.FloorToInt( (float) _Span.TotalHours ) ).Append( ";" ).Append( _Span.Minutes ).Append( ")" ).ToString();
        }
    }
    #endregion

    public string DaysSinceLastSessionID
    {
        get { return "Days_Since_Last_Session"; }
    }

    /// <summary>
    /// Measures from m_LastSessionEndTime, which is loaded from the save or set by the
    /// SessionPlayed setter. With the far-future placeholder the result is about -365000.
    /// </summary>
    public int DaysSinceLastSession
    {
        get
        {
            //Floor is needed to make sure that session played on the same day of the week at the same hour counts into the new week.
            return ((int) Math.Floor( ( DateTime.UtcNow - m_LastSessionEndTime ).TotalDays ) );
        }
    }

    public string DailyPlaytimeID
    {
        get { return "Daily_Play_Time"; }
    }

    /// <summary>
    /// Seconds from earlier sessions on the current game day. The running session is only added
    /// when SessionPlayed is next assigned.
    /// </summary>
    public double DailyPlaytime
    {
        get { return m_DailyPlayTimeInSeconds; }
    }

    /// <summary>
    /// Same "(hours;minutes)" format as SessionDurationFormated; 5400 seconds gives "(1;30)".
    /// </summary>
    public string DailyPlaytimeFormated
    {
        get
        {
            TimeSpan _Span = TimeSpan.FromSeconds( DailyPlaytime );

            StringBuilder _StringBuilder = new StringBuilder();
            return _StringBuilder.Append( "(" ).Append( Mathf.FloorToInt( (float) _Span.TotalHours ) ).Append( ";" ).Append( _Span.Minutes ).Append( ")" ).ToString();
        }
    }

    #region GameTime
    public string GameTimeID
    {
        get { return "Game_Time"; }
    }

    /// <summary>
    /// Built from the seconds counter that Update increments once per accumulated second.
    /// </summary>
    public TimeSpan GameTime
    {
        get { return TimeSpan.FromSeconds( m_GameTimeInSecond ); }
    }

    /// <summary>
    /// The seconds total is passed through ReportingUtil.ToGroupedValue before being turned into a
    /// TimeSpan.
    /// </summary>
    public TimeSpan UnpreciseGameTime
    {
        get { return TimeSpan.FromSeconds( ReportingUtil.ToGroupedValue( m_GameTimeInSecond ) ); }
    }

    /// <summary>
    /// Formats as two-digit-minimum hours, minutes and seconds, so 3725 seconds gives "01:02:05". A
    /// value of zero or less gives "-1:00:00".
    /// </summary>
    public string UnpreciseGameTimeStr
    {
        get
        {
            if( UnpreciseGameTime > TimeSpan.Zero )
            {
                return tzNum( Mathf.FloorToInt( (float) UnpreciseGameTime.TotalHours ) ) + ":" + tzNum( UnpreciseGameTime.Minutes % 60 ) + ":" + tzNum( Mathf.FloorToInt( (float) ( UnpreciseGameTime.Seconds % 60 ) ) );
            }
            else
            {
                return "-1:00:00";
            }
        }
    }

    /// <summary>
    /// Adds one leading zero below 10: 7 gives "07" and 12 gives "12".
    /// </summary>
    private string tzNum( int aNumber )
    {
        string _Buf = aNumber < 10 ? "0" : string.Empty;
        return _Buf + aNumber;
    }
    #endregion

    #region CurrentLevel
    public string CurrentLevelID
    {
        get { return "Level"; }
    }

    /// <summary>
    /// Read live from LevelManager each time, never stored here.
    /// </summary>
    public int CurrentLevel
    {
        get
        {
            return LevelManager.Instance.FaceLevel;
        }
    }
    #endregion

    #region CurrentJuiceObjective

    public string CurrentJuiceObjectiveID
    {
        get { return "Current_Juice_Quota"; }
    }

    /// <summary>
    /// The completion fraction scaled to a percentage, so 0.42 gives 42.
    /// </summary>
    public float CurrentJuiceObjectivePercent
    {
        get
        {
            return ObjectiveManager.Instance.CompletionPercent * 100.0f;
        }
    }

    public int CurrentWaveMobSpawn
    {
        get { return m_CurrentWaveSpawned; }
    }

    /// <summary>
    /// Adds a_Qte, which is 1 when left out, to the count of mobs spawned in the current wave.
    /// </summary>
    public void IncrementCurrentWaveMobSpawned( int a_Qte = 1 )
    {
        m_CurrentWaveSpawned += a_Qte;
    }

    /// <summary>
    /// Zeroes the spawn count and clears the known total back to -1, so the next ratio read fetches
    /// the new wave's total from ObjectiveManager.
    /// </summary>
    public void ResetCurrentWaveMobAnalytics()
    {
        m_CurrentWaveSpawned = 0;
        m_CurrentWaveMaxSpawns = -1;
    }

    /// <summary>
    /// Setting this directly skips the lazy ObjectiveManager lookup in CurrentMobSpawnPercentRaw.
    /// </summary>
    public int CurrentWaveMobMaxSpawn
    {
        get { return m_CurrentWaveMaxSpawns; }
        set { m_CurrentWaveMaxSpawns = value; }
    }

    public string CurrentMobSpawnPercentID
    {
        get { return "Current_Mob_Spawn_Ratio"; }
    }

    public float CurrentMobSpawnPercent
    {
        get
        {
            return CurrentMobSpawnPercentRaw * 100.0f;
        }
    }

    /// <summary>
    /// Spawned mobs divided by the wave total, fetched lazily while the total is -1. For example,
    /// 15 of 60 gives 0.25, which CurrentMobSpawnPercent reports as 25.
    /// </summary>
    public float CurrentMobSpawnPercentRaw
    {
        get
        {
            if( m_CurrentWaveMaxSpawns < 0 )
            {
                m_CurrentWaveMaxSpawns = ObjectiveManager.Instance.TotalMobsInCurrentWave;
            }

            return ( (float) m_CurrentWaveSpawned ) / ( (float) m_CurrentWaveMaxSpawns );
        }
    }

    #endregion

    #region numberOfPrestige
    public string NumberOfPrestigeID
    {
        get { return "Number_Of_Prestiges"; }
    }

    public int NumberOfPrestige
    {
        get { return m_NumberOfPrestige; }
        set
        {
            m_NumberOfPrestige = value;
            Save();
        }
    }
    #endregion

    #region AmountSpent
    public string AmountSpentID
    {
        get { return "Amount_Spent"; }
    }

    /// <summary>
    /// Only a real change fires m_AmountSpentChanged and marks the data for saving. This value
    /// drives SpenderPersona.
    /// </summary>
    public float AmountSpent
    {
        get { return m_AmountSpent; }
        set
        {
			if( m_AmountSpent != value )
			{
				m_AmountSpent = value;
                m_AmountSpentChanged.Invoke();
                Save();
			}
        }
    }
    #endregion

    #region AmountSpentSession
    public string AmountSpentSessionID
    {
        get { return "Amount_Spent_Session"; }
    }

    /// <summary>
    /// Not written by OnSaveToFile, so it starts at 0 every time the app runs.
    /// </summary>
    public float AmountSpentSession
    {
        get { return m_AmountSpentSession; }
        set
        {
            m_AmountSpentSession = value;
        }
    }
    #endregion

    #region NumberOfTransaction
    public string NumberOfTransactionID
    {
        get { return "Number_Of_Transactions"; }
    }

    public int NumberOfTransaction
    {
        get { return m_NumberOfTransaction; }
        set
        {
            m_NumberOfTransaction = value;
            Save();
        }
    }
    #endregion

    #region PriceCurrencyCode
    public string PriceCurrencyCodeID
    {
        get { return "Currency_Code"; }
    }

    /// <summary>
    /// Reports "N/A" when there is no IAPManager instance.
    /// </summary>
    public string PriceCurrencyCode
    {
        get
        {
            if( IAPManager.IsInstantiated )
            {
                return IAPManager.Instance.GetPriceCurrencyCode();
            }
            else
            {
                return "N/A";
            }
        }
    }
    #endregion

    #region SpenderPersona
    public string SpenderPersonaID
    {
        get { return "SpenderPersona"; }
    }

    /// <summary>
    /// Lower bounds are exclusive: above 90 is Whale, above 20 Dolphin, above 0 Minnow, and
    /// anything else NonSpender. Exactly 90 is Dolphin and exactly 20 is Minnow.
    /// </summary>
    public string SpenderPersona
    {
        get
        {
            string _SpenderPersona = String.Empty;

            if( m_AmountSpent > 90 )
            {
                _SpenderPersona = SPENDER_PERSONA_WHALE;
            }
            else if( m_AmountSpent > 20 )
            {
                _SpenderPersona = SPENDER_PERSONA_DOLPHIN;
            }
            else if( m_AmountSpent > 0 )
            {
                _SpenderPersona = SPENDER_PERSONA_MINNOW;
            }
            else
            {
                _SpenderPersona = SPENDER_PERSONA_NONSPENDER;
            }

            return _SpenderPersona;
        }
    }
    #endregion

    #region PlayerPersona
    public string PlayerPersonaID
    {
        get { return "PlayerPersona"; }
    }

    /// <summary>
    /// Sessions divided by account age in days, with exclusive bounds. For example, 10 sessions
    /// over 4 days gives 2.5, which is Power, and 3 over 5 days gives 0.6, which is Normal. A
    /// brand-new account with a tiny GameAge gives a very large ratio and lands in Power.
    /// </summary>
    public string PlayerPersona
    {
        get
        {
            double _SessionPlayed = SessionPlayed;
            double _Ratio = _SessionPlayed / GameAge;

            string _PlayerPersona = string.Empty;

            if( _Ratio > 2 )
            {
                _PlayerPersona = PLAYER_PERSONA_POWER;
            }
            else if( _Ratio > 0.7 )
            {
                _PlayerPersona = PLAYER_PERSONA_ENGAGED;
            }
            else if( _Ratio > 0.3 )
            {
                _PlayerPersona = PLAYER_PERSONA_NORMAL;
            }
            else
            {
                _PlayerPersona = PLAYER_PERSONA_SLOWPOKE;
            }

            return _PlayerPersona;
        }
    }
    #endregion

    #region CheaterCount
    public string CheaterCountID
    {
        get { return "CheaterCount"; }
    }

    /// <summary>
    /// Read live from IdleGameManager; not stored here.
    /// </summary>
    public int CheaterCount
    {
        get { return IdleGameManager.Instance.CheatCount; }
    }
    #endregion

    #region HoursGainCheating
    public string HoursGainedCheatingID
    {
        get { return "HoursGainedCheating"; }
    }

    /// <summary>
    /// Takes the top value of all sources, not cumulative.
    /// </summary>
    public double HoursGainedCheating
    {
        get { return m_HoursGained; }
        // Ignores smaller values: setting 3 and then 2 leaves 3. There is no Save() call, so the
        // value is written with the next save.
        set
        {
            if( value > m_HoursGained )
            {
                m_HoursGained = value;
            }
        }
    }
    #endregion

    #region InterstialAdsSeen
    public string InterstialAdsSeenID
    {
        get { return "Interstitial_Ads_Seen"; }
    }

    public int InterstialAdsSeen
    {
        get { return m_InterstialAdsSeen; }
        set
        {
            m_InterstialAdsSeen = value;
            Save();
        }
    }
    #endregion

    #region TotalHardCurrencyEarned
    public string TotalHardCurrencyEarnedID
    {
        get { return "Total_HC_Earned"; }
    }

    /// <summary>
    /// Like the other counter setters below, this stores the value and raises the save flag; Update
    /// writes it on the next frame.
    /// </summary>
    public int TotalHardCurrencyEarned
    {
        get { return m_TotalHardCurrencyEarned; }
        set
        {
            m_TotalHardCurrencyEarned = value;
            Save();
        }
    }
    #endregion

    #region TotalHardCurrencyBought
    public string TotalHardCurrencyBoughtID
    {
        get { return "Total_HC_Bought"; }
    }

    public int TotalHardCurrencyBought
    {
        get { return m_TotalHardCurrencyBought; }
        set
        {
            m_TotalHardCurrencyBought = value;
            Save();
        }
    }
    #endregion

    #region TotalHardCurrencyEarnedSpent
    public string TotalHardCurrencyEarnedSpentID
    {
        get { return "Total_HC_Earned_Spent"; }
    }

    public int TotalHardCurrencyEarnedSpent
    {
        get { return m_TotalHardCurrencyEarnedSpent; }
        set
        {
            m_TotalHardCurrencyEarnedSpent = value;
            Save();
        }
    }
    #endregion
    #region TotalHardCurrencyBoughtSpent
    public string TotalHardCurrencyBoughtSpentID
    {
        get { return "Total_HC_Bought_Spent"; }
    }

    public int TotalHardCurrencyBoughtSpent
    {
        get { return m_TotalHardCurrencyBoughtSpent; }
        set
        {
            m_TotalHardCurrencyBoughtSpent = value;
            Save();
        }
    }
    #endregion

    #region PC received analytics
    #region TotalPCReceivedAllSource
    public string TotalPCReceivedAllSourceID
    {
        get { return "Total_PC_Received_AllSources"; }
    }

    public int TotalPCReceivedAllSource
    {
        get { return m_TotalPCReceivedAllSource; }
        set
        {
            m_TotalPCReceivedAllSource = value;
            Save();
        }
    }
    #endregion
    #region TotalPCReceivedBoss
    public string TotalPCReceivedBossID
    {
        get { return "Total_PC_Received_Boss"; }
    }

    public int TotalPCReceivedBoss
    {
        get { return m_TotalPCReceivedBoss; }
        set
        {
            m_TotalPCReceivedBoss = value;
            Save();
        }
    }
    #endregion
    #region TotalPCReceivedMegaBoss
    public string TotalPCReceivedMegaBossID
    {
        get { return "Total_PC_Received_MegaBoss"; }
    }

    public int TotalPCReceivedMegaBoss
    {
        get { return m_TotalPCReceivedMegaBoss; }
        set
        {
            m_TotalPCReceivedMegaBoss = value;
            Save();
        }
    }
    #endregion
    #region TotalPCReceivedQuest
    public string TotalPCReceivedQuestID
    {
        get { return "Total_PC_Received_Quest"; }
    }

    public int TotalPCReceivedQuest
    {
        get { return m_TotalPCReceivedQuest; }
        set
        {
            m_TotalPCReceivedQuest = value;
            Save();
        }
    }
    #endregion
    #region TotalPCReceivedPrestige
    public string TotalPCReceivedPrestigeID
    {
        get { return "Total_PC_Received_Prestige"; }
    }

    public int TotalPCReceivedPrestige
    {
        get { return m_TotalPCReceivedPrestige; }
        set
        {
            m_TotalPCReceivedPrestige = value;
            Save();
        }
    }
    #endregion
    #region MTotalPCReceivedPerfectWave
    public string TotalPCReceivedPerfectWaveID
    {
        get { return "Total_PC_Received_Perfect_Wave"; }
    }

    public int TotalPCReceivedPerfectWave
    {
        get { return m_TotalPCReceivedPerfectWave; }
        set
        {
            m_TotalPCReceivedPerfectWave = value;
            Save();
        }
    }
    #endregion
    #endregion PC received analytics

    #region Visited analytics
    #region ShopVisited analytics
    public string ShopVisitedID
    {
        get { return "Shop_Visited"; }
    }

    public int ShopVisited
    {
        get { return m_ShopVisited; }
        set
        {
            m_ShopVisited = value;
            Save();
        }
    }
    #endregion
    #region ArtefactVisited analytics
    public string ArtefactVisitedID
    {
        get { return "Artifacts_Visited"; }
    }

    public int ArtefactVisited
    {
        get { return m_ArtefactVisited; }
        set
        {
            m_ArtefactVisited = value;
            Save();
        }
    }
    #endregion
    #region QuestVisited analytics
    public string QuestVisitedID
    {
        get { return "Quests_Visited"; }
    }

    public int QuestVisited
    {
        get { return m_QuestVisited; }
        set
        {
            m_QuestVisited = value;
            Save();
        }
    }
    #endregion
    #endregion Visited analytics

    #region Rate User
    /// <summary>
    /// The rating-prompt properties are plain accessors without Save(). They reach disk with the
    /// next flagged or periodic save.
    /// </summary>
    public DateTime LastPromptDate
    {
        get
        {
            return m_LastPromptDate;
        }
        set
        {
            m_LastPromptDate = value;
        }
    }

    public int LastPromptSession
    {
        get
        {
            return m_LastPromptSession;
        }
        set
        {
            m_LastPromptSession = value;
        }
    }

    public bool HasEverRated
    {
        get
        {
            return m_HasEverRated;
        }
        set
        {
            m_HasEverRated = value;
        }
    }
    #endregion Rate User

    #region TotalJuice
    /// <summary>
    /// Unlike AddIdleJuiceCollected, this does not raise the save flag.
    /// </summary>
    public void AddTotalJuice( MobUnit aToAdd )
    {
        m_TotalJuice += aToAdd;
    }

    /// <summary>
    /// The boss check comes first, so if SpawnManager reports both wave kinds it returns "Boss".
    /// </summary>
    public string When
    {
        get
        {
            if( SpawnManager.Instance.IsInBossWave )
            {
                return "Boss";
            }
            else if( SpawnManager.Instance.IsInMegaBossWave )
            {
                return "MegaBoss";
            }
            else
            {
                return "Arena";
            }
        }
    }

    public string TotalJuiceID
    {
        get { return "Total_Juice"; }
    }

    public string TotalJuice
    {
        get { return m_TotalJuice.ToString(); }
    }

    #endregion

    #region IdleJuiceCollected
    public string IdleJuiceCollectedID
    {
        get { return "Idle_Juice_Collected"; }
    }

    public string IdleJuiceCollected
    {
        get { return m_IdleJuiceCollected.ToString(); }
    }

    /// <summary>
    /// Raises the save flag, so the new idle total is written on the next frame.
    /// </summary>
    public void AddIdleJuiceCollected( MobUnit aToAdd )
    {
        m_IdleJuiceCollected += aToAdd;
        Save();
    }

    #endregion
    #region MaxFaceLevel
    public int MaxFaceLevel
    {
        // While an EndlessDataCenter instance exists, the getter also raises the stored maximum to
        // LevelManager's current face level. The setter only raises it, so setting 5 when it is 8
        // leaves 8. Neither raises the save flag.
        get
        {
            if( EndlessDataCenter.IsInstantiated )
            {
                if( LevelManager.Instance.FaceLevel > m_MaxFaceLevel )
                {
                    m_MaxFaceLevel = LevelManager.Instance.FaceLevel;
                }
            }

            return m_MaxFaceLevel;
        }
        set
        {
            if( value > m_MaxFaceLevel )
            {
                m_MaxFaceLevel = value;
            }
        }
    }
    #endregion

    #region PerfectWaveCount
    /// <summary>
    /// Each call adds one wave to the total, adds one perfect wave when the flag is true, and
    /// raises the save flag.
    /// </summary>
    public void IncrementWaveCount( bool aWasPerfect )
    {
        ++m_TotalWaveCount;

        if( aWasPerfect )
        {
            ++m_PerfectWaveCount;
        }
		
		Save();
    }

    public string PerfectWaveRatioID
    {
        get { return "PerfectWaveRatio"; }
    }

    public int LifetimeStars
    {
        get{ return m_LifetimeStars; }
        set{ m_LifetimeStars = value; }
    }

    public int GetPerfectWaveCount()
    {
        return m_PerfectWaveCount;
    }

    /// <summary>
    /// Returns 0 when there are no perfect waves; otherwise perfect waves over total waves, so 3 of
    /// 12 gives 0.25.
    /// </summary>
    public float GetPerfectWaveRatio()
    {
        if( m_PerfectWaveCount <= 0 )
        {
            return 0;
        }

        float _PerfectWaveRatio = ( ( float ) m_PerfectWaveCount ) / ( ( float ) m_TotalWaveCount );
        return _PerfectWaveRatio;
    }
    #endregion
	
    /// <summary>
    /// Acts only when the app is paused, not when it resumes, and only once Init is done and the
    /// session has lasted more than 30 seconds. It then writes immediately instead of waiting for
    /// Update, and sends the summary.
    /// </summary>
    private void OnApplicationPause( bool aPaused )									// Called when the App gets paused or unpaused.
    {
		if( aPaused )
		{
            if( m_Ready && SessionDuration > TimeSpan.FromSeconds( 30 ) )
            {
                SaveNow();
                SendSessionSummaryAnalytics();
            }
        }
    }

    /// <summary>
    /// Sends two events from one dictionary. The first, named after both personas (for example
    /// "Whale_Power_SessionSummary"), carries nine values. The two persona entries are added
    /// afterwards, so the generic "SessionSummary" event carries eleven.
    /// </summary>
    private void SendSessionSummaryAnalytics()
    {
        Dictionary<string, object> _InitParameters = new Dictionary<string, object>();
        _InitParameters.Add( GameAgeID, GameAge );
        _InitParameters.Add( SessionPlayedID, SessionPlayed );
        _InitParameters.Add( GameTimeID, UnpreciseGameTimeStr );
        _InitParameters.Add( CurrentLevelID, CurrentLevel );
        _InitParameters.Add( AmountSpentSessionID, m_AmountSpentSession );
        _InitParameters.Add( ShopVisitedID, ShopVisited );
        _InitParameters.Add( SessionDurationID, SessionDurationFormated );
        _InitParameters.Add( DaysSinceLastSessionID, DaysSinceLastSession );
        _InitParameters.Add( DailyPlaytimeID, DailyPlaytimeFormated );

        ReportingUtil.SendEvent( SpenderPersona + "_" + PlayerPersona + "_SessionSummary", _InitParameters, SHOULD_GROUP_VALUES );

        _InitParameters.Add( PlayerPersonaID, PlayerPersona );
        _InitParameters.Add( SpenderPersonaID, SpenderPersona );

        ReportingUtil.SendEvent( "SessionSummary", _InitParameters, SHOULD_GROUP_VALUES );
    }

    /// <summary>
    /// On quit the summary is sent without the 30-second check and without an immediate save.
    /// </summary>
    private void OnApplicationQuit()
    {
        SendSessionSummaryAnalytics();
    }
    
    /// <summary>
    /// Only raises the flag; the actual write happens in Update on the next frame, which merges
    /// repeated calls into one.
    /// </summary>
    private void Save()
	{
		m_MustSaveOnThisFrame = true;
	}
	
	/// <summary>
	/// Writes immediately through SaveManager. It clears the flag and restarts the periodic timer,
	/// so the next timed save comes a full m_SaveFrequency later.
	/// </summary>
	private void SaveNow()
	{
		m_SaveTime = 0;
		m_MustSaveOnThisFrame = false;
		SaveManager.Instance.Save( this );
	}

    /// <summary>
    /// Accumulates frame time until a whole second of game time can be counted.
    /// </summary>
    private float m_OneSecondTime = 0.0f;
    private float m_OneSecondTimer = 1.0f;

    /// <summary>
    /// Unity callback for each frames
    /// </summary>
    private void Update()
    {
        m_OneSecondTime += Time.deltaTime;

        if( m_OneSecondTime >= m_OneSecondTimer )
        {
            m_OneSecondTime -= m_OneSecondTimer;

            m_GameTimeInSecond++;
        }

        if( m_MustSaveOnThisFrame )
        {
            SaveNow();
        }
		else
		{
			m_SaveTime += Time.deltaTime;
			if( m_SaveTime >= m_SaveFrequency )
			{
                // Subtracting instead of zeroing keeps the overshoot: 30.02 leaves 0.02 toward the
                // next period, although SaveNow then zeroes it.
                m_SaveTime -= m_SaveFrequency;
				SaveNow();
			}
		}
    }
}
