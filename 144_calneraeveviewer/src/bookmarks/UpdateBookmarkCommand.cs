/*
 * Replaces a stored bookmark entry as an undoable command. redo snapshots the current stored entry
 * with all its parts into m_oldEntry, then writes m_newEntry over it. undo writes the snapshot
 * back. Both fire Replaced and log and return false on failure.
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
    /// Update Bookmark Command.
    /// </summary>
    class UpdateBookmarkCommand : BookmarkCommand
    {
        public UpdateBookmarkCommand(Document document, IImage5D image, BookmarkMetadata bookmark) : base(document, image, bookmark)
        {
        }        

        public override bool redo()
        {
            try
            {
                using (var store = Document.CreateMetadataStore())
                {
                    // A new snapshot is taken on every redo, so a redo after an undo captures the
                    // state that is stored at that moment.
                    m_oldEntry = new MetadataEntry { Id = m_newEntry.Id };
                    store.LoadParts(m_oldEntry, MetadataEntryParts.All);

                    // The entry to replace is identified by m_newEntry.Id, which the base
                    // constructor copies only from a bookmark with a positive id.
                    store.UpdateMetadata(m_newEntry);
                    Document.fireMetadataChanged(m_newEntry.Id, MetadataEventArgs.ChangeType.Replaced);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<BookmarkCommand>().Error($"Error updating bookmark {m_newEntry.Id}. Can not update bookmark metadata", ex);
                return false;
            }
        }

        public override bool undo()
        {
            try
            {
                using (var store = Document.CreateMetadataStore())
                {
                    store.UpdateMetadata(m_oldEntry);
                    // The change event is raised on the command's own Document.
                    Document.fireMetadataChanged(m_oldEntry.Id, MetadataEventArgs.ChangeType.Replaced);
                    // The snapshot is cleared after restoring, since the next redo takes a new
                    // one.
                    m_oldEntry = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<BookmarkCommand>().Error($"Error undoing bookmark update for id {m_oldEntry.Id}. Can not restore previous bookmark metadata", ex);
                return false;
            }
        }

        public override string getDescription()
        {
            return "Update 4D Bookmark";
        }
    }
}
