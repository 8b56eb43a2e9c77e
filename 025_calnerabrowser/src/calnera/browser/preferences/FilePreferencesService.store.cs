using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace calnera.browser.preferences
{
    public partial class FilePreferencesService
    {
        private partial class Node
        {
            public void RemoveAllChildren()
            {
                lock (m_service.m_sync)
                {
                    m_element.Elements("node").Remove();
                    m_service.Save();
                }
            }
        }
    }
}
