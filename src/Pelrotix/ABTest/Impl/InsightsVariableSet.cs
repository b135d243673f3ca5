/*
 * Presents the variables of one variation as a read-only dictionary whose values are fetched from
 * the insights boundary one key at a time. The indexer, TryGetValue, ContainsKey and Contains all
 * go through GetInternal. GetInternal asks the boundary only on the first request for a key and
 * reuses the stored answer afterwards. A null answer means the variable is absent. Mutation,
 * Count, Keys, Values and enumeration all throw NotSupportedException, so callers can only query
 * names they already know.
 */
using System.Collections;
using System.Collections.Generic;

namespace Pelrotix.ABTest.Impl
{
    public class InsightsVariableSet: IDictionary<string, string>
    {
        private readonly IInsightsBoundary m_InsightsBoundary;
        private readonly string m_VariationId;
        /// <summary>
        /// Holds null answers too, so a missing variable is requested from the boundary once, not
        /// on every lookup.
        /// </summary>
        private readonly IDictionary<string, string> m_Cache = new Dictionary<string, string>();

        public InsightsVariableSet(IInsightsBoundary insightsBoundary, string variationId)
        {
            m_InsightsBoundary = insightsBoundary;
            m_VariationId = variationId;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool TryGetValue(string key, out string value)
        {
            value = GetInternal(key);
            return value != null;
        }

        public bool IsReadOnly { get { return true; } }

        public bool ContainsKey(string key)
        {
            return GetInternal(key) != null;
        }

        /// <summary>
        /// The getter turns a null answer into KeyNotFoundException, matching the usual dictionary
        /// contract.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value = GetInternal(key);
                if (value == null)
                {
                    throw new KeyNotFoundException();
                }
                return value;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Uses plain string equality, so a pair with a null Value matches a key the boundary has
        /// no variable for.
        /// </summary>
        public bool Contains(KeyValuePair<string, string> item)
        {
            return GetInternal(item.Key) == item.Value;
        }

        /// <summary>
        /// Example: two reads of "color" call GetVariable once, and the second read finds the
        /// stored value. A null key makes the dictionary lookup throw before the boundary is
        /// called.
        /// </summary>
        private string GetInternal(string key)
        {
            string value;
            if (!m_Cache.TryGetValue(key, out value))
            {
                value = m_InsightsBoundary.GetVariable(m_VariationId, key);
                m_Cache[key] = value;
            }
            return value;
        }

        public void Add(string key, string value)
        {
            throw new System.NotSupportedException();
        }

        public void Add(KeyValuePair<string, string> item)
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(string key)
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            throw new System.NotSupportedException();
        }

        public void Clear()
        {
            throw new System.NotSupportedException();
        }

        public int Count
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        public ICollection<string> Values
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            throw new System.NotSupportedException();
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            throw new System.NotSupportedException();
        }
    }
}
