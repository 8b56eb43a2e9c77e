using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    /// <summary>
    /// The objects selected in a viewer, by object id.
    /// </summary>
    public partial class ViewSelection
    {
        private readonly HashSet<long> m_ids = new HashSet<long>();

        public event ViewSelectionEventHandler ViewSelectionChanged;

        public int Count => m_ids.Count;

        public bool IsEmpty => m_ids.Count == 0;

        public long[] ToArray() => m_ids.ToArray();

        public HashSet<long> ToSet() => new HashSet<long>(m_ids);

        /// <summary>The selected id when exactly one object is selected, else -1.</summary>
        public long GetSingle() => m_ids.Count == 1 ? m_ids.First() : -1;

        /// <summary>The first selected id, or -1 when none is selected.</summary>
        public long GetFirst() => m_ids.Count > 0 ? m_ids.First() : -1;

        /// <summary>Selects only the given object.</summary>
        public void Set(long id)
        {
            SetRange(new[] { id });
        }

        /// <summary>Selects only the given objects.</summary>
        public void SetRange(IEnumerable<long> ids)
        {
            var next = new HashSet<long>(ids);
            if (next.SetEquals(m_ids))
            {
                return;
            }
            m_ids.Clear();
            m_ids.UnionWith(next);
            OnChanged();
        }

        public void Add(long id)
        {
            if (m_ids.Add(id))
            {
                OnChanged();
            }
        }

        public void Clear()
        {
            if (m_ids.Count == 0)
            {
                return;
            }
            m_ids.Clear();
            OnChanged();
        }

        private void OnChanged()
        {
            ViewSelectionChanged?.Invoke(this, new ViewSelectionEventArgs("Selection"));
        }
    }
}
