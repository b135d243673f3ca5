/*
 * Holds one routing response as a flat string-to-string map parsed from JSON, plus the time the
 * map was built. Lookups convert the stored string to the requested type through Parser.Parse<T>.
 * One accessor falls back to the caller's default with a warning; the other logs an error and
 * throws.
 */
using System.Collections.Generic;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Logging;
using Pelrotix.Impl.Parsing;

namespace Pelrotix.Routing.Impl {

    public class RoutingData : IRoutingData {

        // Provided data
        private double m_UnixTimeStamp = 0;

        //Other fetched data
        private Dictionary<string, string> m_Data = new Dictionary<string, string> ();

        public RoutingData (string a_SourceQueryUrl, string a_JsonData) {

            // Fetch other data
            FValue dict = Pelrotix.Impl.Json.Json.Parse(a_JsonData);

            // An empty object only logs a warning. The instance still builds with no keys, so
            // every later lookup misses.
            if (dict.DictCount <= 0) {
                Logger.Warn("Provided Json Routing Data doesn't contain any data. Make sure the provided path is the right one and that your source data is properly set on server.");
            }
            else {
                foreach (KeyValuePair<string, FValue> keyValue in dict.DictItems)
                {
                    // Every value is stored as a string through As<string> and converted only when
                    // it is looked up.
                    m_Data.Add(keyValue.Key, keyValue.Value.As<string>());
                }
            }

            // Records the build time as whole seconds since the Unix epoch in UTC. The int cast
            // drops the fraction, so 90.9 s becomes 90.
            m_UnixTimeStamp = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
        }

        public T GetValueOrDefault<T>(string a_Key) {
           // Falls back to default(T), such as 0 for int or null for string.
           return GetValueOrDefault(a_Key, default(T));
        }

        public T GetValueOrDefault<T>(string a_Key, T a_DefaultValue) {

            string val;
            if (!m_Data.TryGetValue(a_Key, out val)) {
                Logger.Warn("The requested key doesn't exist in the routing data that was fetched, returning default value = " + a_DefaultValue);
                return a_DefaultValue;
            }

            Logger.Info("Found value for key " + a_Key + " = " + val);
            // Pre-set to the default so a failed parse returns it. Any exception thrown by
            // Parser.Parse is swallowed here.
            T ret = a_DefaultValue;
            try {
                ret = Parser.Parse<T>(val);
            } catch {
                Logger.Warn("The value for the requested key couldn't be casted in the desired type, returning default value = " + a_DefaultValue);
            }
            return ret;
        }

        public T GetValueOrCrash<T>(string a_Key)
        {
            string val;
            if (!m_Data.TryGetValue(a_Key, out val))
            {
                System.ArgumentException ex = new System.ArgumentException("The requested key " + a_Key + " couldn't be found within fetched data.");
                Logger.Error(ex.Message);
                throw ex;
            }

            Logger.Info("Found value for key " + a_Key + " = " + val);
            try
            {
                return Parser.Parse<T>(val);
            }
            catch (System.Exception ex)
            {
                // Wraps any parse exception and keeps its message at the front.
                System.InvalidCastException newEx =  new System.InvalidCastException(ex.Message + "\nThe value for requested key " + a_Key + " couldn't be found within fetched data.");
                Logger.Error(newEx.Message);
                throw newEx;
            }
        }

        public double TimeStamp {
            get {
                return m_UnixTimeStamp;
            }
        }

        public System.DateTime TimeStampAsDateTime {
            get {
                System.DateTime dtDateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                // Adds the stored seconds to the UTC epoch, then converts the result to the
                // machine's local time zone.
                dtDateTime = dtDateTime.AddSeconds(m_UnixTimeStamp).ToLocalTime();
                return dtDateTime;
            }
        }
    }
}
