/*
 * Declares a named source that yields metadata view items on request.
 */
using metadataviewer.model;
using System.Collections.Generic;

namespace metadataviewer.document
{
    internal interface IMetadataSource
    {
        string Name { get; }
        IEnumerable<ViewItem> GetItems();
    }
}
