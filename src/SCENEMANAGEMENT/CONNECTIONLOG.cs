using System;
using System.Collections.Generic;
using System.Linq;

namespace SCENEMANAGEMENT
{
    /// <summary>
    /// Most-recent-first log of gamer tags, capped at a fixed size. Keys are insertion times, so
    /// the list stays sorted from oldest to newest.
    /// </summary>
    class CONNECTIONLOG
    {
        private SortedList<DateTime, string> m_GamerTagList;
        private int m_iCapacity;

        public CONNECTIONLOG(int iCapacity)
        {
            m_GamerTagList = new SortedList<DateTime, string>(iCapacity);
            m_iCapacity = iCapacity;
        }
        /// <summary>
        /// Tags are stored lowercased, so "Bob" and "bob" count as one entry. Re-adding a tag moves
        /// it to the newest position.
        /// </summary>
        public void Add(string szTag)
        {
            string szLowerTag = szTag.ToLower();        // always do a lower case comparison of the tags, 

            int iIndex = m_GamerTagList.IndexOfValue(szLowerTag);// always do a lower case comparison of the tags, 
            if (iIndex != -1)
            {
                m_GamerTagList.RemoveAt(iIndex);            // no wasted space. If we already have it, get rid of the old entry
            }

            if (m_GamerTagList.Count() == m_iCapacity)      // this is a random culling method, since we can't easily get the oldest entry first, so we can't update its DateTime
            {
                // Index 0 holds the smallest timestamp, which is the oldest entry.
                m_GamerTagList.RemoveAt(0);                 // if you reach capacity, just get rid of the first thing in the list, since it will be one of the oldest anyway
            }

            DateTime dtNow = DateTime.UtcNow;
            // Keys must be unique. If two adds fall on the same tick, the second is pushed one
            // tick later.
            while (m_GamerTagList.ContainsKey(dtNow))
            {
                dtNow = dtNow.AddTicks(1);
            }
            m_GamerTagList.Add(dtNow, szLowerTag);// always do a lower case comparison of the tags, 
        }
        public bool Contains(string szTag)
        {
            return m_GamerTagList.ContainsValue(szTag.ToLower());           // always do a lower case comparison of the tags, 
        }
        public string [] GetArray()
        {
            return m_GamerTagList.Values.ToArray();
        }
    }
}
