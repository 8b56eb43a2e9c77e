/*
 * Turns a JSON array of objects with K and V fields into view items that are named by K, hold V as
 * content and all fall under the "Custom" category.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace metadataviewer.document
{
    class KeyValueSource : IMetadataSource
    {
        List<metadataviewer.model.ViewItem> m_items;

        public KeyValueSource(string keyValueJson) 
        {
            m_items = new List<metadataviewer.model.ViewItem>();
            // Any failure is swallowed and leaves the empty list. This covers malformed JSON and
            // also the literal null, where Select throws on the null array.
            try
            {
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<KV[]>(keyValueJson);
                m_items = data.Select(x => new metadataviewer.model.ViewItem { Name = x.K, Content = x.V, Category = this.Name }).ToList();
            }
            catch { }
        }

        public string Name { get { return "Custom"; } }

        public IEnumerable<model.ViewItem> GetItems()
        {
            return m_items;
        }

        [Obfuscation(Exclude = true)]
        private class KV
        {
            public string K;
            public string V;
        }
    }
}
