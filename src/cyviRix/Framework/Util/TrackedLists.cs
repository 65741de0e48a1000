/*
 * Keeps named lists in a dictionary and creates a list the first time an item is added under a
 * name. Unless duplicates are allowed, it skips items that the list already contains by default
 * equality.
 */
using System.Collections.Generic;

namespace cyviRix.Framework.Util
{
    public class TrackedLists<T> : Dictionary<string, List<T>>
    {
        private readonly bool allowDuplicates;

        public TrackedLists(bool allowDuplicates)
        {
            this.allowDuplicates = allowDuplicates;
        }

        public void AddTrackedItem(string name, T item)
        {
            AddTrackedListOnce(name);
            List<T> trackedList = GetTrackedList(name);
            if (trackedList != null && (allowDuplicates || !trackedList.Contains(item)))
            {
                trackedList.Add(item);
            }
        }

        /// <summary>
        /// Returns null for a name that has never had an item added.
        /// </summary>
        public List<T> GetTrackedList(string name)
        {
            TryGetValue(name, out List<T> value);
            return value;
        }

        private void AddTrackedListOnce(string name)
        {
            if (!ContainsKey(name))
            {
                Add(name, new List<T>());
            }
        }
    }
}
