/*
 * Holds selected annotation ids with a scope id and a related id list, tells whether the selection
 * can be added to or removed from that list, and changes the list in place. Every query and change
 * gives false, an empty result or nothing when the selection is empty or the list is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.scopefusion
{
    class AnnotationSelection
    {
        long[] m_selection;
        string m_scopeId;
        IList<long> m_relatedAnnoList;
        public AnnotationSelection(long[] selection, string scopeId, IList<long> relatedAnnoList)
        {
            // A null selection becomes an empty array, so Selection is never null and IsEmpty is
            // true.
            m_selection = selection ?? new long[0];
            m_scopeId = scopeId;
            m_relatedAnnoList = relatedAnnoList;
        }
        public static AnnotationSelection Empty { get { return new AnnotationSelection(new long[0], null, null); } }
        public long[] Selection { get { return m_selection; } }
        public string ScopeId { get { return m_scopeId; } }
        public IList<long> RelatedAnnoList { get { return m_relatedAnnoList; } }
        public bool IsEmpty { get { return (m_selection == null || m_selection.Length == 0); } }
        public bool IsAddPossible
        {
            get
            {
                if (IsEmpty || m_relatedAnnoList == null)
                    return false;
                return m_selection.Any(id => !m_relatedAnnoList.Contains(id));
            }
        }

        public bool IsRemovePossible
        {
            get
            {
                if (IsEmpty || m_relatedAnnoList == null)
                    return false;
                return m_selection.Any(id => m_relatedAnnoList.Contains(id));
            }
        }

        public bool IsContainedInRelatedAnnoList
        {
            get
            {
                if (IsEmpty || m_relatedAnnoList == null)
                    return false;
                // Intersect yields distinct ids, so this is true only when every selected id is in
                // the list and the selection repeats no id.
                return m_relatedAnnoList.Intersect(m_selection).Count() == m_selection.Length;
            }
        }

        public uint[] GetIndexInRelatedAnnoList()
        {
            if (IsEmpty || m_relatedAnnoList == null)
                return [];

            // IndexOf gives -1 for a missing id, which the uint cast turns into uint.MaxValue and
            // the filter drops: list [5,9] with selection [9,7] gives [1].
            return m_selection.Select(id => (uint)m_relatedAnnoList.IndexOf(id)).Where(index => index != uint.MaxValue).ToArray();
        }

        public void Add()
        {
            if (IsEmpty || m_relatedAnnoList == null)
                return;

            // Except drops ids already in the list and repeats within the selection, so each new
            // id is appended once, in selection order.
            var toAdd = m_selection.Except(m_relatedAnnoList).ToArray();
            foreach (var id in toAdd)
                m_relatedAnnoList.Add(id);
        }

        public void Remove()
        {
            if (IsEmpty || m_relatedAnnoList == null)
                return;

            // Each call removes only the first occurrence of an id; ids not in the list are passed
            // over.
            foreach (var id in m_selection)
                m_relatedAnnoList.Remove(id);
        }
    }
}
