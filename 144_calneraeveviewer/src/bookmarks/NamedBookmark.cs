/*
 * Pairs a display name with a bookmark for import and export files.
 */
using Newtonsoft.Json;

namespace calnera.eveviewer.bookmarks
{
    internal class NamedBookmark
    {
        public string Name { get; set; }

        public Bookmark Value { get; set; }
    }
}
