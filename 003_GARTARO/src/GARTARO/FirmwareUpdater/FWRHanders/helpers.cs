/*
 * Small collection helpers: a dictionary of lists that skips null values, and a firmware version
 * paired with the hardware revisions it supports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace GARTARO.FirmwareUpdater.FWRHanders {
    class MapToList<KeyType, ValueType> {
        void AddIfNotExistsKey(KeyType key) {
            if (!m_mapToList.ContainsKey(key)) {
                m_mapToList.Add(key, new List<ValueType>());
            }
        }
        public void Add(KeyType key, ValueType value) {
            if (value == null) { 
                return; // must not add nulls
            }
            AddIfNotExistsKey(key);
            m_mapToList[key].Add(value);
        }

        public List<ValueType> Get(KeyType key) {
            // A known key returns the stored list itself. An unknown key returns a fresh empty
            // list that is not stored, so adding to it does not reach the map.
            if (m_mapToList.ContainsKey(key)) {
                return m_mapToList[key];
            }
            return new List<ValueType>();
        }

        Dictionary<KeyType, List<ValueType>> m_mapToList = new Dictionary<KeyType, List<ValueType>>();
    }




    class VersionAndHwRevision {
        string m_version;
        /// <summary>
        /// The sorted set drops any duplicate revisions passed to the constructor.
        /// </summary>
        SortedSet<string> m_hwRevisions = new SortedSet<string>();

        public VersionAndHwRevision(string versionArg, string[] hwRevsionsArg) {
            m_version = versionArg;
            if (hwRevsionsArg != null) { 
                foreach (string rev in hwRevsionsArg) {
                    m_hwRevisions.Add(rev);
                }
            }
        }

        public bool HasHwRevision(string hwRevisionArg) {
            // An empty revision set accepts any revision. Otherwise the revision must equal one
            // entry ignoring case, so "b2" matches a stored "B2".
            return m_hwRevisions.Count == 0 || m_hwRevisions.Any(rev => rev.Equals(hwRevisionArg.ToString(CultureInfo.InvariantCulture), System.StringComparison.InvariantCultureIgnoreCase));
        }

        public string GetVersion() {
            return m_version;
        }
        public int HWRevisionCount() {
            return m_hwRevisions.Count;
        }
    }
}
