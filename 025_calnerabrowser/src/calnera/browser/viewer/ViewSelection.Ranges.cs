using System.Collections.Generic;

namespace calnera.browser
{
    public partial class ViewSelection
    {
        /// <summary>Adds the ids to the selection; tells the listeners once when something was added.</summary>
        public void AddRange(IEnumerable<long> ids)
        {
            int count = m_ids.Count;
            m_ids.UnionWith(ids);
            if (m_ids.Count != count)
            {
                OnChanged();
            }
        }

        /// <summary>Takes the ids off the selection; tells the listeners once when something was taken off.</summary>
        public void RemoveRange(IEnumerable<long> ids)
        {
            int count = m_ids.Count;
            m_ids.ExceptWith(ids);
            if (m_ids.Count != count)
            {
                OnChanged();
            }
        }
    }
}
