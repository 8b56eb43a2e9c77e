/*
 * Named group of view items. ShowName defaults to true, and Items stays null until it is assigned.
 */
using System.Collections.Generic;

namespace metadataviewer.model
{
    internal class ViewCategory
    {
        public string Name { get; set; } = string.Empty;

        public bool ShowName { get; set; } = true;

        public ICollection<ViewItem> Items { get; set; }
    }
}
