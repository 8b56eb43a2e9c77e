/*
 * Source named "Other" that yields no items; each call returns a new empty list.
 */
using System.Collections.Generic;


namespace metadataviewer.document
{
    class OtherSource : IMetadataSource
    {
        public string Name { get { return "Other"; } }

        public IEnumerable<model.ViewItem> GetItems()
        {
            return new List<model.ViewItem> { };
        }
    }
}
