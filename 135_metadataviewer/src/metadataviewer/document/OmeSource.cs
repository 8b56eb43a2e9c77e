/*
 * Parses OME XML once at construction and turns a few XPath-selected fields into items, then adds
 * one item that holds the whole XML text under "OME/XML". Fields are looked up in a fixed order:
 * image id, image name, then the detector field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace metadataviewer.document
{
    class OmeSource : IMetadataSource
    {
        List<metadataviewer.model.ViewItem> m_items = new List<model.ViewItem>();

        public OmeSource(string omeXml)
        {
            // Any exception stops parsing silently. Items added before it stay, and the XML item
            // is added only if every step before it succeeded.
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(omeXml);

                var namespaceURI = xmlDocument.DocumentElement.NamespaceURI;

                var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);

                var omePrefix = nsmgr.LookupPrefix(namespaceURI);

                // When the manager has no prefix for the root element's namespace, "OME" is bound
                // to it so that the {0} placeholders in the field XPaths resolve.
                if (String.IsNullOrEmpty(omePrefix))
                {
                    omePrefix = "OME";
                    nsmgr.AddNamespace(omePrefix, namespaceURI);
                }

                Find(OmeXmlFields.ImageId, xmlDocument, omePrefix, nsmgr);
                Find(OmeXmlFields.ImageName, xmlDocument, omePrefix, nsmgr);
                Find(OmeXmlFields.Test, xmlDocument, omePrefix, nsmgr);

                var xml = new metadataviewer.model.XmlViewItem
                {
                    Category = "OME/XML",
                    Name = "XML"
                };
                xml.SetContent(omeXml);
                m_items.Add(xml);
            }
            catch { }
        }

        public string Name { get { return "OME"; } }

        public IEnumerable<model.ViewItem> GetItems()
        {
            return m_items;
        }

        void Find(XmlField omeField, XmlDocument xmlDocument, string omePrefix, XmlNamespaceManager nsmgr) 
        {
            var elements = xmlDocument.SelectNodes(String.Format(omeField.Xpath, omePrefix), nsmgr);
            // A field with no matching node adds no item at all.
            if (elements.Count == 0)
                return;

            var values = elements.Cast<XmlNode>()
                                 .Select(omeField.GetValue)
                                 .Where(value=>!String.IsNullOrEmpty(value));

            // Empty values are dropped before joining; for example, two Image elements with IDs
            // "a" and "b" give "a,b".
            var value = String.Join(",", values);

            var item = new metadataviewer.model.ViewItem
            {
                Name = omeField.Name,
                Category = omeField.Category,
                Content = value
            };

            m_items.Add(item);
        }
    }
}
