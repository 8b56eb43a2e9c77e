using System;
using calnera.browser;

namespace Colocalization
{
    /// <summary>
    /// The colocalization palette as the palette manager lists it: its id, label and group, and
    /// the panel adapter it makes for a window.
    /// </summary>
    internal class ColocPanelDescriptor : PanelDescriptor
    {
        private readonly Func<PanelAdapter> m_createAdapter;

        public ColocPanelDescriptor(string id, string label, string category, Func<PanelAdapter> createAdapter)
        {
            this.id = id;
            this.label = label;
            Category = category;
            m_createAdapter = createAdapter;
        }

        public override PanelAdapter CreatePanelAdapter() => m_createAdapter();
    }
}
