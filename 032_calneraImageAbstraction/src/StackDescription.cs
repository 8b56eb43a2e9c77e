/*
 * Collects the scope descriptions to be stored together, with a compression name and a tiling flag
 * that default to no compression and tiling on. Scopes are looked up by Id; the first match wins,
 * FindScope gives null and IndexOf -1 when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.ImageAbstraction
{
    public class StackDescription
    {
        private List<ScopeDescription> m_scopes;

        public StackDescription()
        {
            m_scopes = new List<ScopeDescription>();
            Compression = KnownImageCompressions.None;
            UseTiling = true;
        }

        public StackDescription(ScopeDescription scope)
        {
            m_scopes = new List<ScopeDescription>();
            Compression = KnownImageCompressions.None;
            UseTiling = true;

            m_scopes.Add(scope);
        }

        public List<ScopeDescription> Scopes
        {
            get => m_scopes;

            // Null becomes an empty list so lookups never meet a null list; the getter hands out
            // the live list, so outside changes show up here.
            set => m_scopes = value ?? new List<ScopeDescription>();
        }

        public string Compression { get; set; }

        public bool UseTiling { get; set; }

        public ScopeDescription? FindScope(string scopeId)
        {
            return m_scopes.FirstOrDefault(x => x.Id == scopeId);
        }

        public int IndexOf(string scopeId)
        {
            return m_scopes.FindIndex(x => x.Id == scopeId);
        }
    }
}
