using System.Collections.Generic;
using DraveRix.MiniJSON;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Persistent list of at most MaxCount IDs per pool, most recently saved first. The list is
    /// kept in PlayerPrefs under the pool name as a JSON array.
    /// </summary>
    public class RestrictedCache
    {
        private string m_PoolName;
        private int m_MaxCount;
        private List<string> m_IDs = new List<string>();

        public RestrictedCache(string poolName, int maxCount)
        {
            m_PoolName = poolName;
            m_MaxCount = maxCount;

            foreach (object id in Json.Deserialize(PlayerPrefs.GetString(m_PoolName, "[]")) as List<object>)
            {
                m_IDs.Add((string)id);
            }
            // A pool saved with a larger cap keeps only its most recent IDs.
            Trim();
        }

        /// <summary>
        /// Moves the ID to the front; the oldest IDs beyond the cap are dropped.
        /// </summary>
        public void SaveInCache(string id)
        {
            m_IDs.Remove(id);
            m_IDs.Insert(0, id);
            Trim();
            Save();
        }

        public void RemoveFromCache(string id)
        {
            if (m_IDs.Remove(id))
            {
                Save();
            }
        }

        public void ClearCache()
        {
            m_IDs.Clear();
            Save();
        }

        /// <summary>
        /// A copy of the list, oldest first: saving the IDs again in this order keeps the order.
        /// </summary>
        public List<string> ReadFromCache()
        {
            List<string> ids = new List<string>(m_IDs);
            ids.Reverse();
            return ids;
        }

        private void Trim()
        {
            while (m_IDs.Count > m_MaxCount)
            {
                m_IDs.RemoveAt(m_IDs.Count - 1);
            }
        }

        private void Save()
        {
            PlayerPrefs.SetString(m_PoolName, Json.Serialize(m_IDs));
            if (Config.EnableDebugLog())
            {
                Debug.Log(string.Format("[Unity] Cache pool {0} : {1}", m_PoolName, string.Join(",", m_IDs.ToArray())));
            }
        }
    }
}
