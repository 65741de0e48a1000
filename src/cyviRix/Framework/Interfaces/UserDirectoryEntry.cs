using System;
using System.Collections.Generic;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A user of the directory, or the values to search the directory for. Only the values that were
    /// set are held, so ContainsKey tells whether a value was given (names compare without case).
    /// </summary>
    [Serializable]
    public class UserDirectoryEntry
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        private string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        private void Set(string key, string value)
        {
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
        }

        public string AccountName { get { return Get("AccountName"); } set { Set("AccountName", value); } }
        public string FirstName { get { return Get("FirstName"); } set { Set("FirstName", value); } }
        public string LastName { get { return Get("LastName"); } set { Set("LastName", value); } }
        public string Email { get { return Get("Email"); } set { Set("Email", value); } }
        public string PhoneNumber { get { return Get("PhoneNumber"); } set { Set("PhoneNumber", value); } }
        public string Description { get { return Get("Description"); } set { Set("Description", value); } }
        public string Guid { get { return Get("Guid"); } set { Set("Guid", value); } }
        public string SID { get { return Get("SID"); } set { Set("SID", value); } }
        public string SearchOU { get { return Get("SearchOU"); } set { Set("SearchOU", value); } }
    }
}
