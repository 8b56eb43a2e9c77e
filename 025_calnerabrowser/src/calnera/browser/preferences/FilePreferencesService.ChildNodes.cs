using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace calnera.browser.preferences
{
    public partial class FilePreferencesService
    {
        private partial class Node
        {
            public IEnumerable<IPreferencesNode> GetChildren(string name)
            {
                lock (m_service.m_sync)
                {
                    return m_element.Elements("node").Where(e => (string)e.Attribute("name") == name).Select(e => new Node(m_service, e)).ToList();
                }
            }

            public IPreferencesNode AddChild(string name)
            {
                var child = new XElement("node", new XAttribute("name", name));
                lock (m_service.m_sync)
                {
                    m_element.Add(child);
                    m_service.Save();
                }
                return new Node(m_service, child);
            }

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
