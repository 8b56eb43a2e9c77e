/*
 * Adds a bookmark entry to the document metadata as an undoable command. redo stores m_newEntry,
 * records the id the entry carries afterwards, and fires Added. undo removes the entry by that
 * recorded id and fires Removed. Both steps log any exception and return false instead of
 * throwing.
 */
using System;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.executioncontexts;
using calnera.browser.metadata;
using calnera.ImageAbstraction;
using imagecore.metadata;
using Microsoft.Extensions.Logging;

namespace calnera.eveviewer.bookmarks
{
    /// <summary>
    /// Create Bookmark Command.
    /// </summary>
    class CreateBookmarkCommand : BookmarkCommand
    {
        /// <summary>
        /// Stays -1 until a redo succeeds. BookmarkHandler copies this value into the bookmark, so
        /// a failed save leaves the bookmark at -1.
        /// </summary>
        private long m_createdId = -1;

        public CreateBookmarkCommand(Document document, IImage5D image, BookmarkMetadata bookmark) : base(document, image, bookmark)
        {
        }

        public override bool redo()
        {
            try
            {
                using (var store = Document.CreateMetadataStore())
                {
                    store.AddMetadata(m_newEntry);

                    // The id is read back from the entry only after AddMetadata has returned, and
                    // the same id is used for the change event and for a later undo.
                    m_createdId = m_newEntry.Id;
                    Document.fireMetadataChanged(m_createdId, MetadataEventArgs.ChangeType.Added);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<BookmarkCommand>().Error($"Error creating bookmark {m_newEntry.Id} (\"{m_newEntry.Name}\"). Can not write bookmark metadata", ex);
                return false;
            }
        }

        public override bool undo()
        {
            try
            {
                using (var store = Document.CreateMetadataStore())
                {
                    store.RemoveMetadata(m_createdId);

                    Document.fireMetadataChanged(m_createdId, MetadataEventArgs.ChangeType.Removed);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<BookmarkCommand>().Error($"Error undoing bookmark creation for id {m_createdId}. Can not remove bookmark metadata", ex);
                return false;
            }
        }

        public override string getDescription()
        {
            return "Create 4D Bookmark";
        }

        // Access to created metadata id.
        // - is the id created for the bookmark on redo()
        public long CreatedId { get { return m_createdId; } }
    }
}
