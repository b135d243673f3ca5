/*
 * Collects analytics events for the current session, keeps every session on disk, and sends them
 * in batches over HTTP POST. SendEvent adds each event dictionary to m_CurrentSessionData, and a
 * one-shot auto-save timer writes that session to a file and registers its id in m_SessionList. A
 * one-shot auto-send timer moves to the main thread and calls SendBatchedEvents. It gathers
 * sessions into a BatchEventData under a character budget, posts one request per session entry in
 * sequence, then ClearSentData prunes delivered events or deletes fully sent session files. The
 * volatile m_IsRunningSendRequest flag stops overlapping sends and suspends pause/unpause handling
 * while a send is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Pelrotix.Impl.AppState;
using Pelrotix.Impl.Cache;
using Pelrotix.Impl.FileIO;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Logging;
using Pelrotix.Impl.Storage;
using Pelrotix.Impl.Threading;
using Timer = System.Threading.Timer;

namespace Pelrotix.Reporting.Impl
{
    public class ReportingService : IReportingService
    {
        /// <summary>
        /// Injected boundaries through which all cache, HTTP, key/value storage, threading, file
        /// and app-lifecycle work goes.
        /// </summary>
        private readonly ICacheBoundary     m_Cache;
        private readonly IHttpBoundary      m_Http;
        private readonly IStorageBoundary   m_Storage;
        private readonly IThreadingBoundary m_Threading;
        private readonly IFileIOBoundary    m_FileIO;
        private readonly IAppStateBoundary  m_AppState;

        /// <summary>
        /// Stored under StorageKey.INSTALL_ID and created once in the constructor when storage has
        /// none; copied as installId into every session entry of a batch.
        /// </summary>
        private string m_InstallId;

        // Context
        private string m_ProjectId;
        /// <summary>
        /// Together with m_ProjectId, these are written only into the event whose sequence number
        /// is 0, so each session carries the context once, in its first event.
        /// </summary>
        private string m_DeviceType;
        private string m_BuildVersion;
        private string m_GameVersion;
        private string m_DeviceId;
        /// <summary>
        /// Replaced by ResetSession with the stored guest id, and read only when ResetSession
        /// builds the next SessionData.
        /// </summary>
        private string m_UserId;
        /// <summary>
        /// A fresh GUID per session; it names the session's file and identifies which gathered
        /// session is the live one.
        /// </summary>
        private string m_SessionId;

        // Event params
        private int m_SequenceNb;

        // Player Id & Avatar Id
        private string m_PlayerId;
        /// <summary>
        /// Defaults used by the SendEvent overloads that take no player or avatar arguments; while
        /// they are null or empty, the matching keys are left out of the event.
        /// </summary>
        private string m_AvatarId;
        
        // Status
        private bool m_ContextReady;
        /// <summary>
        /// Volatile because timer callbacks run on thread-pool threads and read it. It stays true
        /// from the start of a batch send until ClearSentData finishes or a failure path resets it.
        /// </summary>
        private volatile bool m_IsRunningSendRequest;
        /// <summary>
        /// Both timers are one-shot (period Timeout.Infinite). Each callback rearms its timer after
        /// its work completes, so two runs of the same timer never overlap.
        /// </summary>
        private Timer m_AutoSendTimer;
        private Timer m_AutoSaveTimer;
        /// <summary>
        /// Set by every queued event, and cleared after the auto-save writes the session and when
        /// ResetSession starts a new one.
        /// </summary>
        private bool m_HasNewEventToSave;

        // Config
        private bool     m_AutoSend = true;
        /// <summary>
        /// Defaults to 1 minute. Static fields are initialised before any instance, so the
        /// DEFAULT_* values are ready here.
        /// </summary>
        private TimeSpan m_AutoSendDelay = new TimeSpan(DEFAULT_AUTO_SEND_HOURS, DEFAULT_AUTO_SEND_MINUTES, DEFAULT_AUTO_SEND_SECONDS);

        private bool     m_AutoSave = true;
        /// <summary>
        /// Defaults to 10 seconds between saves of the current session.
        /// </summary>
        private TimeSpan m_AutoSaveDelay = new TimeSpan(DEFAULT_AUTO_SAVE_HOURS, DEFAULT_AUTO_SAVE_MINUTES, DEFAULT_AUTO_SAVE_SECONDS);

        /// <summary>
        /// Starting character budget for the session entries gathered into one batch.
        /// </summary>
        private static readonly int MAX_CHAR_PER_REQUEST = 100000;
        
        // This is the value that is going to be used by default.
        private int m_MaxCharactersPerRequest = MAX_CHAR_PER_REQUEST;
        /// <summary>
        /// Each failed request whose message contains 413 (HTTP Payload Too Large) lowers the
        /// budget by this much, but only while the result stays above 0. From 100000 it steps
        /// 99900, 99800 and so on down to 100, and then stops.
        /// </summary>
        private static readonly int MAX_CHAR_PER_REQUEST_DECREMENT = 100;

        // Default Timers
        private static readonly int DEFAULT_AUTO_SEND_HOURS = 0;
        private static readonly int DEFAULT_AUTO_SEND_MINUTES = 1;
        private static readonly int DEFAULT_AUTO_SEND_SECONDS = 0;
        
        private static readonly int DEFAULT_AUTO_SAVE_HOURS = 0;
        private static readonly int DEFAULT_AUTO_SAVE_MINUTES = 0;
        private static readonly int DEFAULT_AUTO_SAVE_SECONDS = 10;
        
        // Data Persistence
        public static readonly int FILE_VERSION = 0;
        /// <summary>
        /// Folder that holds one file per persisted session, with the session id as the file name.
        /// </summary>
        private static readonly string PERSISTENT_FOLDER_NAME = "73EBCD51EB954928BD9B4615CCB07EBE";
        /// <summary>
        /// Sessions loaded during gathering, keyed by session id. Entries are removed when their
        /// files are deleted, and the whole cache is cleared each time ClearSentData empties its
        /// queue, so every gather pass reloads from disk.
        /// </summary>
        private Dictionary<string, SessionData> m_DataCache = new Dictionary<string, SessionData>();
        /// <summary>
        /// Ids of the sessions that have files. It is loaded in the constructor and walked by index
        /// during gathering.
        /// </summary>
        private PersistentSessionDataList m_SessionList;
        /// <summary>
        /// The live session that SendEvent appends to. It is never deleted after a send, only
        /// pruned and re-saved.
        /// </summary>
        private SessionData m_CurrentSessionData;
        
        // Server URL
        private string m_ReportingUrl;                     
        
        // Configuration parameter names
        public static readonly string PROJECT_ID_KEY     = "projectId";
        /// <summary>
        /// Keys used in the JSON that is sent. Context, sequence, timestamp and event keys go
        /// inside each event; sessionId, userId, installId and lstEvents form the session entry
        /// that wraps the events.
        /// </summary>
        public static readonly string DEVICE_TYPE_KEY    = "deviceType";
        public static readonly string BUILD_VERSION_KEY  = "buildVersion";
        public static readonly string GAME_VERSION_KEY   = "gameVersion";
        public static readonly string DEVICE_ID_KEY      = "deviceId";
        public static readonly string USER_ID_KEY        = "userId";
        public static readonly string INSTALL_ID_KEY     = "installId";
        public static readonly string SESSION_ID_KEY     = "sessionId";
        public static readonly string SEQUENCE_NB_KEY    = "sequenceNb";
        public static readonly string CLIENT_TIMESTAMP_KEY = "clientTimestamp";

        public static readonly string EVENT_ID_KEY       = "eventId";
        public static readonly string EVENT_VALUE_KEY    = "value";
        public static readonly string SUB_EVENT_ID_KEY   = "subEvent";
        public static readonly string DURATION_KEY       = "duration";
        public static readonly string PLAYER_ID_KEY      = "playerId";
        public static readonly string AVATAR_ID_KEY      = "avatarId";
        public static readonly string EVENT_LIST_KEY     = "lstEvents";
        
        

        /// <summary>
        /// State carried through one gather pass: the session entries built so far, the running
        /// character total, a flag set once a session did not fit whole, and the cursor into
        /// m_SessionList.
        /// </summary>
        private class BatchEventData
        {
            public List<Dictionary<string, object>> m_BatchedSessionList = new List<Dictionary<string, object>>();
            public bool m_IsRequestMaxed;
            public int  m_RequestLength;
            public int  m_CurrentSessionIndex;
        }


        /// <summary>
        /// The order matters. The install id and listeners are set first, the session list is
        /// loaded before ResetSession creates the first live session, and the auto-send timer is
        /// started last.
        /// </summary>
        public ReportingService(ICacheBoundary cache, IHttpBoundary http, IStorageBoundary storage, IThreadingBoundary threading, IFileIOBoundary fileIo, IAppStateBoundary appState)
        {
            m_Cache     = cache;
            m_Http      = http;
            m_Storage   = storage;
            m_Threading = threading;
            m_FileIO    = fileIo;
            m_AppState  = appState;

            m_InstallId = m_Storage.Retrieve(StorageKey.INSTALL_ID);
            // An empty stored value is treated like a missing one, so a new GUID is created and
            // stored.
            if (string.IsNullOrEmpty(m_InstallId))
            {
                m_InstallId = Guid.NewGuid().ToString();
                m_Storage.Store(StorageKey.INSTALL_ID, m_InstallId);
            }

            m_AppState.AddListener(AppStateCallbackType.APP_PAUSE, OnAppPause);
            m_AppState.AddListener(AppStateCallbackType.APP_UNPAUSE, OnAppUnPause);
            
            // Empty until the cache holds a reporting URL; OnReportingUrlChanged rebuilds it
            // whenever that cache key changes.
            m_ReportingUrl = ReportingUrl("/api/events/batch");
            m_Cache.AddListener(CacheKey.REPORTING_URL, OnReportingUrlChanged);
            
            m_SessionList = new PersistentSessionDataList(m_FileIO,PERSISTENT_FOLDER_NAME);
            m_SessionList.Load();
            
            // m_CurrentSessionData is still null here, so ResetSession saves nothing and only
            // creates the session and starts the auto-save timer.
            ResetSession();
            LaunchAutoSendTimer();
        }
        
        /// <summary>
        /// Explicit interface implementations, reachable only through an IReportingService
        /// reference.
        /// </summary>
        bool IReportingService.AutoSend
        {
            get { return m_AutoSend; }
        }

        TimeSpan IReportingService.AutoSendInterval
        {
            get { return m_AutoSendDelay; }
        }

        string IReportingService.InstallUID
        {
            get { return m_InstallId; }
        }

        /// <summary>
        /// Only ProjectId is checked. The other values may be null, and null ones are then added as
        /// null entries to the first event of each session. m_ContextReady is never set back to
        /// false.
        /// </summary>
        public void SetContext(string ProjectId, string DeviceType, string BuildVersion, string GameVersion, string DeviceId)
        {
            if (string.IsNullOrEmpty(ProjectId))
            {
                throw new ArgumentNullException("ProjectId");
            }

            m_ProjectId   = ProjectId;
            m_DeviceType  = DeviceType;
            m_BuildVersion = BuildVersion;
            m_GameVersion = GameVersion;
            m_DeviceId    = DeviceId;
            m_ContextReady = true;
        }

        public void SetUserId(string UserId)
        {
            if (string.IsNullOrEmpty(UserId))
            {
                throw new ArgumentNullException("UserId");
            }

            m_UserId = UserId;

            Logger.Debug("Reporting.UserId is now set to " + m_UserId);
        }

        /// <summary>
        /// Both ids must be non-empty. They become the defaults for later SendEvent calls and do
        /// not change events already queued.
        /// </summary>
        public void SetPlayerAndAvatarId(string PlayerId, string AvatarId)
        {
            if (string.IsNullOrEmpty(PlayerId))
            {
                throw new ArgumentNullException("PlayerId");
            }
            if (string.IsNullOrEmpty(AvatarId))
            {
                throw new ArgumentNullException("AvatarId");
            }

            m_PlayerId = PlayerId;
            m_AvatarId = AvatarId;

            Logger.Debug("Reporting.PlayerId is now set to " + m_PlayerId + ", and Reporting.AvatarId is now set to " + m_AvatarId);
        }

        public void SetAutoSend(bool a_Value)
        {
            // Disabling moves the due time to Infinite, which stops the timer but keeps the object
            // for later Change calls. An auto-send already running will not rearm, because
            // LaunchAutoSendTimer returns while m_AutoSend is false.
            if (a_Value == false && m_AutoSend == true)
            {                
                if (m_AutoSendTimer != null)
                {
                    m_AutoSendTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            else if (a_Value == true && m_AutoSend == false)
            {           
                LaunchAutoSendTimer();
            }
            
            m_AutoSend = a_Value;
        }
        
        /// <summary>
        /// For example, (0, 2, 30) gives a 150000 ms interval.
        /// </summary>
        public void SetAutoSendInterval(int a_Hours, int a_Minutes, int a_Seconds)
        {
            var tInterval = new TimeSpan(a_Hours, a_Minutes, a_Seconds);
            SetAutoSendInterval(tInterval);
        }
        
        public void SetAutoSendInterval(TimeSpan a_Interval)
        {
            // Zero or negative intervals throw before anything changes, so the old delay and timer
            // stay in effect.
            if (a_Interval.TotalMilliseconds <= 0.0f)
            {
                Logger.Error("Cannot affect a timer interval value that isn't higher than 0 milliseconds.");
                throw new ArgumentOutOfRangeException("Cannot affect a timer interval value that isn't higher than 0 milliseconds.");
            }
            
            if (m_AutoSendTimer != null && m_AutoSend)
            {
                // Restarts the countdown from now with the new interval. Later rearms read
                // m_AutoSendDelay, which is set just below.
                m_AutoSendTimer.Change((long)a_Interval.TotalMilliseconds, Timeout.Infinite);
            }
                
            m_AutoSendDelay = a_Interval;
        }

        /// <summary>
        /// Every overload ends in the seven-argument SendEvent, using the current m_PlayerId and
        /// m_AvatarId.
        /// </summary>
        public Promise<Void> SendEvent(string EventId)
        {
            return SendEvent(EventId, null, null, null, m_PlayerId, m_AvatarId);
        }
        
        /// <summary>
        /// A single integer is sent under the "value" key.
        /// </summary>
        public Promise<Void> SendEvent(string EventId, int Value)
        {
            var tValues = new Dictionary<string, object>();
            tValues.Add(EVENT_VALUE_KEY, Value);
            
            return SendEvent(EventId, null, tValues, null, m_PlayerId, m_AvatarId);
        }
        
        public Promise<Void> SendEvent(string EventId, string SubEvent)
        {
            return SendEvent(EventId, SubEvent, null, null, m_PlayerId, m_AvatarId);
        }

        public Promise<Void> SendEvent(string EventId, string SubEvent, int Value, int? Duration)
        {
            var tValues = new Dictionary<string, object>();
            tValues.Add(EVENT_VALUE_KEY, Value);
            
            return SendEvent(EventId, SubEvent, tValues, Duration, m_PlayerId, m_AvatarId);
        }

        /// <summary>
        /// The caller's dictionary goes through CheckValues, which removes unsupported entries from
        /// that same dictionary.
        /// </summary>
        public Promise<Void> SendEvent(string EventId, Dictionary<string, object> Values)
        {
            return SendEvent(EventId, null, Values, null, m_PlayerId, m_AvatarId);
        }

        public Promise<Void> SendEvent(string EventId, string SubEvent, Dictionary<string, object> Values, int? Duration)
        {
            return SendEvent(EventId, SubEvent, Values, Duration, m_PlayerId, m_AvatarId);
        }

        /// <summary>
        /// The promise body runs the checks, builds one event dictionary and appends it to the live
        /// session. Nothing is sent here; sending is left to the batch path.
        /// </summary>
        public Promise<Void> SendEvent(string EventId, string SubEvent, Dictionary<string, object> Values, int? Duration, string PlayerId, string AvatarId)
        {
            return new Promise<Void>((resolver) =>
                                     {
                                         // Rejects only the first event of a session (sequence 0)
                                         // when SetContext was never called. m_ContextReady stays
                                         // true once set, so this can only fire before the first
                                         // SetContext.
                                         if (m_SequenceNb == 0 && !m_ContextReady)
                                         {
                                             resolver.Reject(new ApplicationException("Context was not set before calling this function."));
                                             return;
                                         }

                                         if (string.IsNullOrEmpty(EventId))
                                         {
                                             resolver.Reject(new ArgumentNullException("EventId"));
                                             return;
                                         }

                                         // Removes null and unsupported values from Values before
                                         // the copy below is made.
                                         CheckValues(EventId, Values);

                                         Dictionary<string, object> tEventData;
                                         if (Values == null)
                                         {
                                             tEventData = new Dictionary<string, object>();
                                         }
                                         else
                                         {
                                             // A copy, so the keys added below never appear in the
                                             // caller's dictionary. Dictionary.Add throws if
                                             // Values already holds any of these keys, such as
                                             // eventId or sequenceNb.
                                             tEventData = new Dictionary<string, object>(Values);
                                         }

                                         // Only the first event of each session carries the
                                         // context fields. ResetSession sets the counter back to
                                         // 0, so every new session gets them again.
                                         if ( m_SequenceNb == 0)
                                         {
                                             tEventData.Add(PROJECT_ID_KEY,   m_ProjectId);
                                             tEventData.Add(DEVICE_TYPE_KEY,  m_DeviceType);
                                             tEventData.Add(BUILD_VERSION_KEY, m_BuildVersion);
                                             tEventData.Add(GAME_VERSION_KEY,  m_GameVersion);
                                             tEventData.Add(DEVICE_ID_KEY, m_DeviceId);
                                         }
                                         
                                         // Post-increment numbers the events 0, 1, 2 and so on
                                         // within a session. ClearSentData relies on these being
                                         // unique to find sent events.
                                         tEventData.Add(SEQUENCE_NB_KEY,    m_SequenceNb++);
                                         // Whole seconds since the Unix epoch in UTC, cast to int.
                                         tEventData.Add(CLIENT_TIMESTAMP_KEY, (int)DateTime.UtcNow.Subtract(new DateTime(1970,1,1)).TotalSeconds);
                                         tEventData.Add(EVENT_ID_KEY,      EventId);
                                         if (!string.IsNullOrEmpty(SubEvent))
                                         {
                                             tEventData.Add(SUB_EVENT_ID_KEY, SubEvent);
                                         }
                                         if (Duration.HasValue)
                                         {
                                             tEventData.Add(DURATION_KEY, Duration);
                                         }
                                         if (!string.IsNullOrEmpty(PlayerId))
                                         {
                                             tEventData.Add(PLAYER_ID_KEY, PlayerId);
                                         }
                                         if (!string.IsNullOrEmpty(AvatarId))
                                         {
                                             tEventData.Add(AVATAR_ID_KEY, AvatarId);                                         
                                         }
                                         
                                         Logger.Info("Event " + EventId + " successfully added to queue!\n");                                                                                
                                         
                                         // Tells the auto-save timer there is unsaved data. The
                                         // event is added to the live session's raw list, which is
                                         // what gets serialised and gathered.
                                         m_HasNewEventToSave = true;
                                         m_CurrentSessionData.GetRawData().m_EventList.Add(tEventData);
                                         m_CurrentSessionData.SetDirty();
                                         
                                         resolver.Fulfill();
                                         
                                     });
        }

        /// <summary>
        /// Saves the previous session to disk first, so its events stay available for batching,
        /// then starts a fresh session with a new GUID and sequence 0.
        /// </summary>
        public void ResetSession()
        {
            Logger.Debug("Reset Session Invoked");
            
            if ( m_CurrentSessionData != null)
            {   
                SaveToPersistentData(m_CurrentSessionData);
            }
            
            m_SessionId  = Guid.NewGuid().ToString();
            m_SequenceNb = 0;
            // The user id for the new session comes from the stored guest id, not from SetUserId.
            m_UserId     = m_Storage.Retrieve(StorageKey.LOGIN_GUEST_ID);            
            
            m_CurrentSessionData = new SessionData(m_SessionId, m_UserId, null);
                
            m_HasNewEventToSave = false;
                                    
            // Restarts the auto-save countdown for the new session.
            LaunchAutoSaveTimer();
        }

        /// <summary>
        /// Starts a batch send right away. If a send is already running, it resolves without doing
        /// anything.
        /// </summary>
        public Promise<Void> ForceSendBatchedEvents()
        {
            return SendBatchedEvents();
        }

        /// <summary>
        /// Walks m_SessionList one index per step, chaining each step through promises. It stops
        /// when the list is exhausted or a session did not fit whole in the budget.
        /// </summary>
        private Promise<Void> GatherBatchedEventsRecursive(BatchEventData a_BatchData)
        {
            return new Promise<Void>( (resolver) => 
            {
                // Once m_IsRequestMaxed is set, later sessions wait for the next batch.
                if ( a_BatchData.m_IsRequestMaxed || a_BatchData.m_CurrentSessionIndex >= m_SessionList.Count)
                {
                    resolver.Fulfill();
                    return;
                }

                // The cursor moves on before any asynchronous load, so the next step reads the
                // following index.
                var t_CurrentSessionId = m_SessionList.At(a_BatchData.m_CurrentSessionIndex++);
                
                // The live session is taken from memory rather than from disk, so events added
                // since the last save are included.
                if ( t_CurrentSessionId.CompareTo(m_SessionId) == 0)
                {
                    var tCurrentSourceData = m_CurrentSessionData;
                    m_DataCache[t_CurrentSessionId] = tCurrentSourceData;
                    GatherBatchedEventsForSession(a_BatchData, tCurrentSourceData, t_CurrentSessionId);
                    GatherBatchedEventsRecursive(a_BatchData).Then( () => {resolver.Fulfill();});
                }
                else
                {
                    SessionData tCurrentSourceData;
                    if( m_DataCache.TryGetValue(t_CurrentSessionId, out tCurrentSourceData) == false)
                    {
                        // Sessions not yet cached are read from their files. A failed load skips
                        // that session and moves on, so one bad file does not stop the batch.
                        LoadPersistentData(t_CurrentSessionId)
                                .Then( (loadedData) =>
                                {
                                    tCurrentSourceData = loadedData;
                                    m_DataCache.Add(t_CurrentSessionId, tCurrentSourceData);
                                    GatherBatchedEventsForSession(a_BatchData, tCurrentSourceData, t_CurrentSessionId);
                                    GatherBatchedEventsRecursive(a_BatchData).Then( () => {resolver.Fulfill();});
                                })
                                .Catch( (ex) => { GatherBatchedEventsRecursive(a_BatchData).Then( () => {resolver.Fulfill();});} );
                    }
                    else
                    {
                        GatherBatchedEventsForSession(a_BatchData, tCurrentSourceData, t_CurrentSessionId);
                        GatherBatchedEventsRecursive(a_BatchData).Then( () => {resolver.Fulfill();});
                    }
                }
            });
        }

        /// <summary>
        /// Deletes sessions that cannot be sent: those with the wrong file version, and empty
        /// sessions other than the live one. Any other session is copied into a session entry,
        /// which goes into the batch only if it ended up non-empty.
        /// </summary>
        private void GatherBatchedEventsForSession(BatchEventData a_BatchData, SessionData a_SourceSession, string a_SessionId)
        {
            
            var tSessionData = new Dictionary<string, object>();
            if ( a_SourceSession.GetRawData().m_FileVersion != FILE_VERSION)
            {
                Logger.Warn("Found a session that doesn't have the proper file version number. Cleaning event from cache and storage.");
                m_FileIO.DeleteFile(PERSISTENT_FOLDER_NAME, a_SessionId, true);
                m_SessionList.Remove(a_SessionId, true);
                m_DataCache.Remove(a_SessionId);
            }
            else if ( a_SourceSession.GetRawData().m_EventList.Count == 0 && string.Compare(a_SessionId, m_CurrentSessionData.GetSessionId()) != 0 )
            {
                Logger.Warn("Found a session within cache that didn't contain any events. This shouldn't be possible. Cleaning event from cache and storage.");
                m_FileIO.DeleteFile(PERSISTENT_FOLDER_NAME, a_SessionId, true);
                m_SessionList.Remove(a_SessionId, true);
                m_DataCache.Remove(a_SessionId);
            }
            else
            {
                // A true result means the budget is used up, which ends gathering for this batch.
                a_BatchData.m_IsRequestMaxed = CopySessionEvents(a_SourceSession,tSessionData, ref a_BatchData.m_RequestLength);
            }
            
            if ( tSessionData.Count > 0)
            {
                a_BatchData.m_BatchedSessionList.Add(tSessionData);
            }
        }
        
        /// <summary>
        /// One batch cycle: gather, post each session entry in turn, then prune what was delivered.
        /// m_IsRunningSendRequest is reset on both the nothing-to-send path and the completion
        /// path.
        /// </summary>
        private Promise<Void> SendBatchedEvents()
        {
            return new Promise<Void>((resolver) =>
                                     {
                                         // A call made while another batch is running resolves at
                                         // once without sending.
                                         if (m_IsRunningSendRequest == true)
                                         {
                                             resolver.Fulfill();
                                             return;
                                         }

                                         m_IsRunningSendRequest = true;

                                         var batchData = new BatchEventData();
                                         GatherBatchedEventsRecursive(batchData).Then( () => 
                                        {   
                                            if ( !HasDataToSend(batchData.m_BatchedSessionList) )
                                            {
                                                Logger.Info("Didn't have any events to report to servers. Aborting.");
                                                m_IsRunningSendRequest = false;
                                                resolver.Fulfill();
                                                return;
                                            }

                                            Logger.Info("Attempting to send batch of events of total length " + batchData.m_RequestLength + " to URL: ." + m_ReportingUrl.ToString());

                                            // Filled with the indices of batch entries the server
                                            // accepted, in the order they were sent.
                                            var tSentIndexes = new Queue<int>();

                                            SendEventsToServerRecursive(batchData.m_BatchedSessionList, tSentIndexes).Then( () =>
                                                                                                                            {
                                                                                                                                // Runs only after every entry has been tried, so
                                                                                                                                // failed entries keep their events for a later
                                                                                                                                // batch.
                                                                                                                                ClearSentData(batchData.m_BatchedSessionList, tSentIndexes);
                                                                                                                                m_IsRunningSendRequest = false;
                                                                                                                                resolver.Fulfill();
                                                                                                                            });

                                        });
                                     });
        }
        
        /// <summary>
        /// Fills a_Container with one session entry. It returns false when the whole session fit,
        /// and true when the session was cut short or left out, which marks the request as full.
        /// a_CurrentRequestLength is increased by the characters used.
        /// </summary>
        public bool CopySessionEvents(SessionData a_SessionData,Dictionary<string, object> a_Container, ref int a_CurrentRequestLength)
        {
            var r_EventsAvailable = false;
            var tListSize = a_SessionData.GetRawData().m_EventList.Count;
             
            var tEventListContainer = new List<Dictionary<string, object>>();
            
            // Whole-session path. For example, with a 100000 budget, 30000 already used and a
            // 50000-character session, 50000 < 70000, so all events are copied and the total
            // becomes 80000.
            if (a_SessionData.GetSerializedCharLength() < (m_MaxCharactersPerRequest - a_CurrentRequestLength))        
            {
                    a_Container.Add(SESSION_ID_KEY, a_SessionData.GetSessionId());
                    a_Container.Add(USER_ID_KEY, a_SessionData.GetUserId());
                    a_Container.Add(INSTALL_ID_KEY, m_InstallId);
                    
                    for (int i = 0; i < tListSize; i++)
                    {
                        tEventListContainer.Add(a_SessionData.GetRawData().m_EventList[i]);
                    }
                    
                    a_Container.Add(EVENT_LIST_KEY, tEventListContainer);
                    a_CurrentRequestLength += a_SessionData.GetSerializedCharLength();
                
                r_EventsAvailable = false; // We consumed all events in session
            }
            else
            {
                // Partial path. It estimates the entry's header characters and counts each event
                // as 250, adding events from the oldest while the estimate stays under the
                // remaining budget. The events left out stay in the session for a later batch.
                var tCurrentDataIndex = 0;
                
                a_Container.Add(SESSION_ID_KEY, a_SessionData.GetSessionId());
                a_Container.Add(USER_ID_KEY, a_SessionData.GetUserId());
                a_Container.Add(INSTALL_ID_KEY, m_InstallId);                                
                a_Container.Add(EVENT_LIST_KEY, tEventListContainer);

                // The fixed symbol counts and the four key lengths add up to 54. With 36-character
                // GUID session and install ids and a 10-character user id, the estimate starts at
                // 136.
                int tRequestDataLength = 4 + SESSION_ID_KEY.Length + a_SessionData.GetSessionId().Length + 5+ USER_ID_KEY.Length + a_SessionData.GetUserId().Length + 5 + INSTALL_ID_KEY.Length + m_InstallId.Length + 5 + EVENT_LIST_KEY.Length + 2; // #of char used for symbols
                // For example, with 70000 characters remaining and 136 to start, events are added
                // while 136 + 250·k < 70000. That gives up to 280 events, after which the estimate
                // is 70136.
                for (; tCurrentDataIndex < tListSize && tRequestDataLength < (m_MaxCharactersPerRequest - a_CurrentRequestLength) ; tRequestDataLength+=250, tCurrentDataIndex++)
                {
                    // The important outcome is to making sure we're not pushing the payload over the limit.
                    var tEventData = a_SessionData.GetRawData().m_EventList[tCurrentDataIndex];                  
                    tEventListContainer.Add(tEventData);
                }
                
                // No event fit, because the remaining budget did not exceed the header estimate or
                // the list was empty. Clearing the container keeps this session out of the batch.
                if ( tCurrentDataIndex == 0)
                {
                    // This corner case only happens only if the request is going to be malformed. 
                    // This is likely to happen if we have a large upate to our current cache payload AND the request is being processed while the data is being flushed (push + update of last data for example)
                    // We can't really do anything about it. It wasn't perfectly stable in the first place.
                    a_Container.Clear();
                }
                else
                {
                    a_CurrentRequestLength += tRequestDataLength;
                }
                
                // Either way, this path marks the request as full, so no later session is gathered
                // into this batch.
                r_EventsAvailable = true;
            }
            
            return r_EventsAvailable;
        }
        
        
        /// <summary>
        /// Posts each session entry as its own request, strictly one after another. Every entry is
        /// tried whether or not the earlier ones succeeded, so the returned promise resolves only
        /// after the last attempt.
        /// </summary>
        private Promise<Void> SendEventsToServerRecursive(List<Dictionary<string, object>> a_EventList, Queue<int> a_SentIndexList, int a_IndexToProcess = 0)
        {
            return new Promise<Void>( (resolver) => 
                                     {
                                        if ( a_IndexToProcess >= a_EventList.Count)
                                        {
                                            resolver.Fulfill();
                                            return;
                                        }                                        
                                     
                                        string tRequestBodyStr = null;
                                        
                                        // Serializing / deserializing is pretty expensive...Off Loading to another thread.
                                        m_Threading.RunAsync(() =>
                                        {
                                            // The closure assigns tRequestBodyStr on the worker,
                                            // and the continuation reads it only after RunAsync
                                            // completes.
                                            tRequestBodyStr = Json.Serialize(a_EventList[a_IndexToProcess]);
                                        })
                                        .Then( () =>
                                        {
                                            Logger.Info("Attempting to send reporting call to servers. Length = " + tRequestBodyStr.Length + " Request payload = " + tRequestBodyStr);
                                                                                                    
                                            // Execute the actual request on the Main Thread since it calls into UnityEngine functions.
                                            m_Threading.QueueOnMainThread(() =>
                                            {
                                                
                                                m_Http.Send(HttpRequest.Post(m_ReportingUrl, tRequestBodyStr))
                                                  .Then((str) =>
                                                        {
                                                            Logger.Info("Successfully sent event to Reporting Servers. Result = " + str);
                                                            // Only accepted entries are recorded, and
                                                            // ClearSentData prunes nothing else.
                                                            a_SentIndexList.Enqueue(a_IndexToProcess);                                                            
                                                        
                                                            // Send next event
                                                            SendEventsToServerRecursive(a_EventList, a_SentIndexList, a_IndexToProcess+1).Then( () => { resolver.Fulfill(); });
                                                            
                                                        })
                                                  .Catch((ex) =>
                                                         {
                                                             Logger.Warn("Failed to send a batched reporting request : " + ex.ToString());
                                                             
                                                             // For example, after a 413 failure a 100000 budget
                                                             // becomes 99900. This affects batches gathered
                                                             // later, not the entries already built for this one.
                                                             if ( ex.Message.Contains( "413" ) && (m_MaxCharactersPerRequest - MAX_CHAR_PER_REQUEST_DECREMENT) > 0 )
                                                             {
                                                                m_MaxCharactersPerRequest -= MAX_CHAR_PER_REQUEST_DECREMENT;
                                                             }
                                                             
                                                             // Send next event
                                                             SendEventsToServerRecursive(a_EventList, a_SentIndexList, a_IndexToProcess+1).Then( () => { resolver.Fulfill(); });
                                                             
                                                         });                                                
                                            });
                                            
                                        });

                                    }
            );
        }
       
        /// <summary>
        /// Handles one recorded index per call and recurses until the queue is empty. The
        /// InvalidOperationException that Dequeue throws on an empty queue ends the recursion and
        /// clears m_DataCache.
        /// </summary>
        private void ClearSentData(List<Dictionary<string, object>> a_SessionList, Queue<int> a_SentIndexList)
        {
            
            int tCurrentSourceDataIndex;
            try 
            {
                tCurrentSourceDataIndex = a_SentIndexList.Dequeue();                
            }
            catch
            {
                m_DataCache.Clear();
                return;
            }

            object objTemp = null;

            // The sent entry's event list and session id are read back from the dictionary that
            // was serialised, not from the session itself.
            var tCurrentReference = a_SessionList[tCurrentSourceDataIndex];
            
            tCurrentReference.TryGetValue(EVENT_LIST_KEY, out objTemp);
            var tCurrentReferenceList = objTemp as List<Dictionary<string, object>>;
            
            tCurrentReference.TryGetValue(SESSION_ID_KEY, out objTemp);
            var tCurrentSessionId = objTemp as string;
            
            SessionData tCurrentSourceData;

            if (tCurrentSessionId.CompareTo(m_SessionId) == 0)
            {
                tCurrentSourceData = m_CurrentSessionData;
            }
            else
            {
                if (!m_DataCache.TryGetValue(tCurrentSessionId, out tCurrentSourceData))
                {
                    Logger.Debug("Sent Reporting Data For A Session That Is Not Loaded In The Cache. This shouldn't have happened...");
                }
            }

            // When a stored session sent as many events as it holds, the whole session went out,
            // so its file, cache entry and list id are removed. The live session is never deleted,
            // only pruned.
            if ( tCurrentSourceData.GetRawData().m_EventList.Count == tCurrentReferenceList.Count && tCurrentSourceData != m_CurrentSessionData)
            {
                m_FileIO.DeleteFile(PERSISTENT_FOLDER_NAME, tCurrentSessionId, true);
                m_DataCache.Remove(tCurrentSessionId);
                m_SessionList.Remove(tCurrentSessionId, true);
            }
            else
            {
                // Otherwise each sent event is matched by its sequence number and removed from the
                // source session, so unsent events remain.
                int tCurrentSequence;
                
                tCurrentReference.TryGetValue(EVENT_LIST_KEY, out objTemp);
                var tCurrentEventList = objTemp as List<Dictionary<string, object>>;
                
                foreach (var tCurrentData in tCurrentEventList)
                {
                    tCurrentData.TryGetValue(SEQUENCE_NB_KEY, out objTemp);
                    tCurrentSequence = (int)objTemp;                                             
                    
                    Predicate<Dictionary<string, object>> tPredicate = delegate(Dictionary<string, object> dic)
                    {
                        return (int) dic[SEQUENCE_NB_KEY] == tCurrentSequence;
                    };

                    // If no event with that sequence remains, Find returns null and Remove finds
                    // nothing to remove.
                    var tCurrentEvent = tCurrentSourceData.GetRawData().m_EventList.Find (tPredicate);                    
                    
                    tCurrentSourceData.GetRawData().m_EventList.Remove(tCurrentEvent);
                                        
                    tCurrentSourceData.SetDirty();
                }
               
                // Rewrites the pruned session's file and makes sure its id is still listed.
                SaveToPersistentData(tCurrentSourceData);
            }
            
            ClearSentData(a_SessionList, a_SentIndexList);
        }

        /// <summary>
        /// Creates the one-shot timer on first use and otherwise reschedules it. It does nothing
        /// while auto-send is off, which is how a disabled service stops rearming.
        /// </summary>
        private void LaunchAutoSendTimer()
        {
            Logger.Debug("Launching AutoSendTimer");
            
            // If the timer isn't set to be firing, we shouldn't be enqueing up this timer
            if (!m_AutoSend)
            {
                return;
            }
            
            if (m_AutoSendTimer == null)
            {
                m_AutoSendTimer = new Timer(OnAutoSendTimerCallback,  null, (long) m_AutoSendDelay.TotalMilliseconds , Timeout.Infinite );
            }
            else
            {
                m_AutoSendTimer.Change((long) m_AutoSendDelay.TotalMilliseconds, Timeout.Infinite);
            }
        }
        
        /// <summary>
        /// Runs on a thread-pool thread and hands the send to the main thread. Every path ends by
        /// rearming the timer.
        /// </summary>
        private void OnAutoSendTimerCallback(object a_Obj)
        {
            // Dont Send events on multiple threads...Queue this on the main thread
            m_Threading.QueueOnMainThread(() =>
                                                {
                                                    Logger.Debug("Sending Batch Events.");     
                                                
                                                    SendBatchedEvents().Then(() =>
                                                    {
                                                        Logger.Debug("Sent Batch Events.");                                                        
                                                        LaunchAutoSendTimer();
                                                    })
                                                    .Catch( ex =>
                                                    {
                                                        Logger.Debug("An error occurred while attempting to send batch events... Reason : " + ex);
                                                        // Clears the running flag so a failed send does not
                                                        // block every later send.
                                                        m_IsRunningSendRequest = false;
                                                        LaunchAutoSendTimer();
                                                    });
                                                })
                                                .Catch( ex =>
                                                {
                                                    Logger.Debug("An error occurred while attempting to send batch events... Reason : " + ex);
                                                    m_IsRunningSendRequest = false;
                                                    LaunchAutoSendTimer();
                                                });
        
        }

        /// <summary>
        /// Same one-shot pattern as the auto-send timer, using m_AutoSaveDelay (10 seconds by
        /// default).
        /// </summary>
        private void LaunchAutoSaveTimer()
        {
            Logger.Debug("Launching AutoSaveTimer");
            
            if (!m_AutoSave)
            {
                return;
            }
            
            if (m_AutoSaveTimer == null)
            {
                m_AutoSaveTimer = new Timer(OnAutoSaveTimerCallback,  null, (long) m_AutoSaveDelay.TotalMilliseconds , Timeout.Infinite );
            }
            else
            {
                m_AutoSaveTimer.Change((long) m_AutoSaveDelay.TotalMilliseconds, Timeout.Infinite);
            }
        }
        
        private void OnAutoSaveTimerCallback(object a_Obj)
        {
            if ( !m_HasNewEventToSave || m_IsRunningSendRequest)
            {
                LaunchAutoSaveTimer();
            }
            
            // The save runs on the main thread, the unsaved-data flag is cleared after it, and the
            // timer is rearmed on both success and failure.
            m_Threading.QueueOnMainThread(() => 
                                                    {
                                                        SaveToPersistentData(m_CurrentSessionData);
                                                        m_HasNewEventToSave = false;
                                                    })
                                                    .Then( () =>
                                                    {
                                                        LaunchAutoSaveTimer();
                                                    })
                                                    .Catch( ex =>
                                                    {
                                                        Logger.Debug("An error occurred while attempting to save current session... Reason : " + ex);
                                                        LaunchAutoSaveTimer();
                                                    });  
        }
        
              
        /// <summary>
        /// Reads the session's file synchronously, then lets SessionData deserialise it through the
        /// threading boundary. A rejection passes to the caller, which skips that session.
        /// </summary>
        private Promise<SessionData> LoadPersistentData(string a_SessionId)
        {
            return new Promise<SessionData>((resolver) =>
                                    {
                                        var tLoadedData = new SessionData();
                                        tLoadedData.SetSerializedData(m_FileIO.ReadFile(PERSISTENT_FOLDER_NAME, a_SessionId), m_Threading).Then(() => { resolver.Fulfill(tLoadedData); })
                                                   .Catch((ex) => { resolver.Reject(ex); });
                                    });
        }
       
        /// <summary>
        /// Writes the session to a file named by its id and adds that id to m_SessionList, so
        /// gathering will find it later.
        /// </summary>
        private void SaveToPersistentData(SessionData a_Session)
        {
            if (a_Session == null)
            {
                Logger.Debug("Received request to save a null session. How did this get here? Make sure it doesn't happen again.");
                return;
            }
            m_FileIO.WriteFile(PERSISTENT_FOLDER_NAME, a_Session.GetSessionId(), a_Session.GetSerializedData());
            m_SessionList.Add(a_Session.GetSessionId(), true);
        }

        
        /// <summary>
        /// Saves the live session when the app pauses, but only after SetContext and while no batch
        /// send is running.
        /// </summary>
        private void OnAppPause(Void a_Void)
        {
            if (m_CurrentSessionData != null && m_ContextReady && !m_IsRunningSendRequest)
            {
                SaveToPersistentData(m_CurrentSessionData);
            }
        }
   
        /// <summary>
        /// Resuming starts a new session after saving the old one, so each pause-and-resume splits
        /// events into separate sessions. This is skipped while a send is running.
        /// </summary>
        private void OnAppUnPause(Void a_Void)
        {
            if (m_CurrentSessionData != null && m_ContextReady && !m_IsRunningSendRequest)
            {         
                ResetSession();
            }
        }

        /// <summary>
        /// Removes entries from the caller's dictionary in place, keeping only int, float, double
        /// and string values. For example, a null, bool or long value is logged and dropped.
        /// </summary>
        private void CheckValues(string EventId, Dictionary<string, object> a_Values)
        {
            if (a_Values == null)
            {
                return;
            }
            
            var tInvalidValueIds = new List<KeyValuePair<string, object>>();
            foreach (var tCurrentPair in a_Values)
            {
                if (tCurrentPair.Value == null)
                {
                    tInvalidValueIds.Add(tCurrentPair);
                    Logger.Warn("ValuesMap sent to report event " + EventId + " contained a null value for key " +
                                        tCurrentPair.Key + ". This is not supported and this param will not be bundled with the event data", 2);
                    continue;
                }

                if (!(tCurrentPair.Value is int) && !(tCurrentPair.Value is float) && !(tCurrentPair.Value is string) && !(tCurrentPair.Value is double))
                {
                    tInvalidValueIds.Add(tCurrentPair);
					Logger.Warn("ValuesMap sent to report event " + EventId + " contained an unsupported value for key " +
					                    tCurrentPair.Key + ". Type " + tCurrentPair.Value.GetType() + " is not supported. Please use int, float, double or string.", 2);
                }
            }

            // Removal happens after the loop, because changing a Dictionary while enumerating it
            // throws.
            foreach (var tCurrentPair in tInvalidValueIds)
            {
                a_Values.Remove(tCurrentPair.Key);
            }
        }

        /// <summary>
        /// Returns true as soon as any session entry has a non-empty event list. Malformed entries
        /// are only logged and count as empty.
        /// </summary>
        private bool HasDataToSend(List<Dictionary<String, Object>> a_RequestData)
        {
            var r_HasDataToSend = false;

            int i_Size = a_RequestData.Count;
            for (int i = 0; i < i_Size; ++i )
            {
                object tObject;
                if ( a_RequestData[i].TryGetValue(EVENT_LIST_KEY, out tObject) )
                {
                    // Optimization, converting a object into a List<Dictionary<string, object>> requires a awful amoung of time. (~100ms per request.)
                    var tEventList = tObject as List<Dictionary<string, object>>;
                    if ( tEventList != null )
                    {
                        if (tEventList.Count > 0)
                        {
                            r_HasDataToSend = true;
                            break; // No need to continue, we have data!
                        }
                    }
                    else
                    {
                        Logger.Debug("Found an eventList that cannot be casted into List<Dictionary<string, object>>. Figure out how this happened and fix it!");
                    }
                }
                else
                {
                    Logger.Debug("Formatted request data doesn't contain an eventList. Figure out how this happened and fix it!");
                }
            }

            return r_HasDataToSend;
        }

        /// <summary>
        /// Joins the cached base and the path with exactly one slash. For example, "host/" and
        /// "/api/events/batch" give "host/api/events/batch". Without a cached base it returns an
        /// empty string.
        /// </summary>
        private string ReportingUrl(string path)
        {
            var r_AnalyticsUrl = m_Cache.GetOrDefault<string>(CacheKey.REPORTING_URL);
            if (string.IsNullOrEmpty(r_AnalyticsUrl))
            {
                return string.Empty;
            }

            return r_AnalyticsUrl.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// The new value passed in is not used; the URL is rebuilt by reading the cache again.
        /// </summary>
        private void OnReportingUrlChanged(string a_NewValue)
        {
            m_ReportingUrl = ReportingUrl("/api/events/batch");
        }
    }
}
