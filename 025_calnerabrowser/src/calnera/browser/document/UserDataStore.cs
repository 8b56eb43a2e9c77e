using System.Collections.Generic;

namespace calnera.browser
{
    /// <summary>
    /// Values other parts keep with a document or viewer, by key.
    /// </summary>
    public partial class UserDataStore
    {
        private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();

        public void SetData(string key, object value)
        {
            lock (m_data)
            {
                m_data[key] = value;
            }
        }

        public bool GetData<T>(string key, out T value)
        {
            lock (m_data)
            {
                if (m_data.TryGetValue(key, out object o) && o is T t)
                {
                    value = t;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public bool RemoveData(string key)
        {
            lock (m_data)
            {
                return m_data.Remove(key);
            }
        }
    }
}
