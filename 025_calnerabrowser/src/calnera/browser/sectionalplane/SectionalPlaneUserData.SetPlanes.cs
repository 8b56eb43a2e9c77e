using System.Collections.Generic;

namespace calnera.browser.sectionalplane
{
    public partial class SectionalPlaneUserData
    {
        /// <summary>
        /// Replaces the planes of the scope with the given ones (planes of other scopes stay) and tells the listeners.
        /// </summary>
        public void SetPlanes(string scopeId, IEnumerable<SectionalPlane> planes)
        {
            lock (m_planes)
            {
                m_planes.RemoveAll(p => p.ScopeId == scopeId);
                m_planes.AddRange(planes);
            }
            Changed?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
