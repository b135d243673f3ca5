/*
 * Keeps one reporting session's ID, user ID, file version and event list together with a cached
 * JSON string of that data. RawSessionData is the plain holder that gets serialized. SessionData
 * wraps it and re-serializes lazily, only while a dirty flag is set, so GetSerializedData and
 * GetSerializedCharLength share one cached string and one length. In the other direction,
 * SetSerializedData stores a string, parses it through the threading boundary and rebuilds the raw
 * holder key by key. Callers that change the raw data must call SetDirty so the cache is rebuilt.
 */
using System.Collections.Generic;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Threading;

namespace Pelrotix.Reporting.Impl
{

    /// <summary>
    /// ParseSerializedData reads this holder back by matching these exact field names as keys, so
    /// renaming a field breaks reading it back.
    /// </summary>
    public class RawSessionData
    {
        public string m_SessionId;
        public string m_UserId;
        /// <summary>
        /// Stays -1 after the parameterless constructor unless parsing finds an m_FileVersion key.
        /// </summary>
        public int m_FileVersion = -1;
        /// <summary>
        /// Starts as an empty list, so the parser and callers can append events without a null
        /// check.
        /// </summary>
        public List<Dictionary<string, object>> m_EventList = new List<Dictionary<string, object>>();

        public RawSessionData(string a_SessionId, string a_UserId, int a_FileVersion, List<Dictionary<string, object>> a_EventList = null)
        {
            m_SessionId = a_SessionId;
            m_UserId = a_UserId;
            m_FileVersion = a_FileVersion;

            // A null argument keeps the fresh empty list. A non-null list is stored by reference,
            // not copied, so later changes to it show up here.
            if (a_EventList != null)
            {
                m_EventList = a_EventList;
            }
        }

        public RawSessionData()
        {

        }
    }

    public class SessionData
    {
        /// <summary>
        /// Null after the parameterless constructor until SetSerializedData parses non-empty data;
        /// GetSessionId and GetUserId dereference it without a check.
        /// </summary>
        private RawSessionData m_RawData;
        private string m_SerializedData;
        /// <summary>
        /// Length of m_SerializedData in chars, kept in step with it by SerializeRawData and
        /// SetSerializedData.
        /// </summary>
        private int m_SerializedLength;
        private bool m_IsDirty;

        public SessionData(string a_SessionId, string a_UserId, List<Dictionary<string, object>> a_EventList = null)
        {
            m_RawData = new RawSessionData(a_SessionId, a_UserId, ReportingService.FILE_VERSION, a_EventList);
            // Marked dirty so the first GetSerializedData call serializes the new holder.
            m_IsDirty = true;
        }

        public SessionData()
        {

        }

        /// <summary>
        /// After the parameterless constructor the flag is false and nothing has been stored, so
        /// this returns null.
        /// </summary>
        public string GetSerializedData()
        {
            if (m_IsDirty)
            {
                // Compute serialized data
                SerializeRawData();
            }

            return m_SerializedData;
        }

        /// <summary>
        /// The string is stored before parsing starts, so if parsing fails the new text stays but
        /// m_RawData keeps its previous contents, and the failure is passed to Reject.
        /// </summary>
        public Promise<Void> SetSerializedData(string a_SerializedData, IThreadingBoundary a_Threading)
        {
            return new Promise<Void>((resolver) =>
            {
                m_SerializedData = a_SerializedData;

                ParseSerializedData(a_Threading)
                    .Then(() =>
                    {
                        // Empty or null input gives a length of 0; for example "{}" gives 2.
                        if (!string.IsNullOrEmpty(m_SerializedData))
                        {
                            m_SerializedLength = m_SerializedData.Length;
                        }
                        else
                        {
                            m_SerializedLength = 0;
                        }

                        resolver.Fulfill();
                    })
                    .Catch(resolver.Reject);
            });
        }

        /// <summary>
        /// Returns the live holder, not a copy. After changing it, call SetDirty or the cached JSON
        /// and length stay stale.
        /// </summary>
        public RawSessionData GetRawData()
        {
            return m_RawData;
        }

        public string GetSessionId()
        {
            return m_RawData.m_SessionId;
        }

        public string GetUserId()
        {
            return m_RawData.m_UserId;
        }

        public void SetDirty()
        {
            m_IsDirty = true;
        }

        /// <summary>
        /// Counts UTF-16 chars of the JSON text, not bytes. It serializes first when dirty, so the
        /// count matches what GetSerializedData returns.
        /// </summary>
        public int GetSerializedCharLength()
        {
            if (m_IsDirty)
            {
                // Compute serialized data
                SerializeRawData();
            }

            return m_SerializedLength;
        }

        /// <summary>
        /// Update the serialized data
        /// </summary>
        void SerializeRawData()
        {
            m_SerializedData = Pelrotix.Impl.Json.Json.Serialize(m_RawData);
            m_SerializedLength = m_SerializedData.Length;
            // The flag is cleared only after both text and length are set, which keeps them in
            // step.
            m_IsDirty = false;
        }

        /// <summary>
        /// Parse the serialized data so that the raw data is in sync
        /// </summary>
        Promise<Void> ParseSerializedData(IThreadingBoundary a_Threading)
        {
            return new Promise<Void>((resolver) =>
                {
                    FValue parsedData = null;

                    // Only the JSON parse goes through RunAsync. Conversion into RawSessionData
                    // happens in the continuation, and parsedData is carried between the two by
                    // the closure.
                    a_Threading.RunAsync(() =>
                       {
                           if (!string.IsNullOrEmpty(m_SerializedData))
                           {
                               parsedData = Pelrotix.Impl.Json.Json.Parse(m_SerializedData);
                           }
                       })
                       .Then(() =>
                       {
                           // A null or key-less result keeps the previous m_RawData and still
                           // fulfills, so the caller sees success.
                           if (parsedData == null || parsedData.DictCount <= 0)
                           {
                               Pelrotix.Impl.Logging.Logger.Debug("Trying to parse session event data that got serialized from empty data... Find out how this happened and fix it.");
                           }
                           else
                           {
                               // Create new raw data
                               m_RawData = new RawSessionData();

                               // Keys are matched case-sensitively and unknown keys are ignored.
                               // For example, {"m_SessionId":"a","x":1} yields session ID "a", a
                               // null user ID, file version -1 and no events.
                               foreach (KeyValuePair<string, FValue> keyValue in parsedData.DictItems)
                               {
                                   if (string.Compare(keyValue.Key, "m_SessionId") == 0)
                                   {
                                       m_RawData.m_SessionId = keyValue.Value.As<string>();
                                   }
                                   else if (string.Compare(keyValue.Key, "m_UserId") == 0)
                                   {
                                       m_RawData.m_UserId = keyValue.Value.As<string>();
                                   }
                                   else if (string.Compare(keyValue.Key, "m_FileVersion") == 0)
                                   {
                                       m_RawData.m_FileVersion = keyValue.Value.As<int>();
                                   }
                                   else if (string.Compare(keyValue.Key, "m_EventList") == 0)
                                   {
                                       // Each list item is read as an object. Its entries are
                                       // copied into a new dictionary with values converted by
                                       // As<object>, and the result is appended to the new
                                       // holder's list.
                                       foreach (FValue eventDict in keyValue.Value.ListItems)
                                       {
                                           // Create a new event instance
                                           var newEvent = new Dictionary<string, object>();

                                           foreach (KeyValuePair<string, FValue> paramKeyValue in eventDict.DictItems)
                                           {
                                               newEvent.Add(paramKeyValue.Key, paramKeyValue.Value.As<object>());
                                           }

                                           m_RawData.m_EventList.Add(newEvent);
                                       }
                                   }
                               }
                           }

                           resolver.Fulfill();
                       })
                       .Catch(resolver.Reject);
                });
        }
    }
}
