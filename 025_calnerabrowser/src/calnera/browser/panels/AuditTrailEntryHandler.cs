using System.Collections.Generic;
using System.Linq;
using imagecore.interop;

namespace calnera.browser
{
    /// <summary>
    /// Reads the audit trail of an image stack entry by entry: the ids of its entries in the
    /// order they were written, and an entry by its id.
    /// </summary>
    public class AuditTrailEntryHandler
    {
        private readonly ImageStackPtr m_imageStack;
        private Dictionary<long, AuditTrailEntry> m_entries;

        public AuditTrailEntryHandler(ImageStackPtr imageStack)
        {
            m_imageStack = imageStack;
        }

        public List<long> getEntryIds()
        {
            m_entries = AuditTrail.GetEntries(m_imageStack).ToDictionary(e => e.Id);
            return m_entries.Keys.ToList();
        }

        /// <summary>The entry with the id; null when the stack has none of that id.</summary>
        public AuditTrailEntry getEntryById(long id)
        {
            if (m_entries == null || !m_entries.ContainsKey(id))
            {
                getEntryIds();
            }
            return m_entries.TryGetValue(id, out AuditTrailEntry entry) ? entry : null;
        }
    }
}
