/*
 * Base for the bookmark create, update and remove commands. The constructor serialises the
 * bookmark through BookmarkSerializer into a new MetadataEntry, tagged with
 * BookmarkHandler.MetadataTag so that LoadBookmarksForScope finds it again. execute() simply runs
 * redo(), and subclasses use m_oldEntry to keep what undo needs.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.executioncontexts;
using calnera.browser.metadata;
using calnera.ImageAbstraction;
using imagecore.metadata;

namespace calnera.eveviewer.bookmarks
{
    /// <summary>
    /// Command base class.
    /// </summary>
    abstract class BookmarkCommand : MetadataCommand
    {
        protected MetadataEntry m_oldEntry;
        protected MetadataEntry m_newEntry;

        public BookmarkCommand(Document document, BookmarkMetadata bookmark)
            : base(document)
        {
            m_oldEntry = null;
            m_newEntry = new MetadataEntry();

            m_newEntry.Name = bookmark.Name;
            m_newEntry.Tags = new string[] { BookmarkHandler.MetadataTag };

            m_newEntry.StringValue = BookmarkSerializer.Instance.SaveBookmark(bookmark.Value);

            // Non-positive ids, such as the -1 of an unsaved bookmark, are not copied, so the
            // entry keeps its default Id.
            if (bookmark.Id > 0)
            {
                m_newEntry.Id = bookmark.Id;
            }
        }

        public BookmarkCommand(Document document, IImage5D image, BookmarkMetadata bookmark) : this(document, bookmark)
        {
            // A null image leaves the entry without a region. Otherwise the region scopes the
            // entry to that image's id.
            m_newEntry.Region = (image == null) ? null : new MetadataRegion { ScopeId = image.Id };
        }

        public override bool execute()
        {
            return redo();
        }
    }
}
