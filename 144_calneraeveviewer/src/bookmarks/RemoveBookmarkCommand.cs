/*
 * Deletes a stored bookmark entry as an undoable command. redo first reads back the complete
 * stored entry into m_oldEntry and then removes it; undo adds that snapshot back. Store failures
 * are logged and reported as false.
 */
using System;
using System.Linq;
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
    /// Remove Bookmark Command.
    /// </summary>
    class RemoveBookmarkCommand : BookmarkCommand
    {
        public RemoveBookmarkCommand(Document document, BookmarkMetadata bookmark) : base(document, bookmark)
        {
        }

        public override bool redo()
        {
            // Only the id is taken from m_newEntry. The serialised value built by the base
            // constructor plays no part in removal.
            m_oldEntry = new MetadataEntry { Id = m_newEntry.Id };

            try
            {
                using (var store = Document.CreateMetadataStore())
                {
                    // All parts are loaded before the removal, because after RemoveMetadata there
                    // is nothing left to read for undo.
                    store.LoadParts(m_oldEntry, MetadataEntryParts.All);
                    store.RemoveMetadata(m_newEntry.Id);
                    Document.fireMetadataChanged(m_newEntry.Id, MetadataEventArgs.ChangeType.Removed);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<BookmarkCommand>().Error($"Error removing bookmark {m_newEntry.Id} from the document metadata", ex);
                return false;
            }
        }

        public override bool undo()
        {
            try
            {
                using (var store = Document.CreateMetadataStore())
                {
                    store.AddMetadata(m_oldEntry);
                    Document.fireMetadataChanged(m_oldEntry.Id, MetadataEventArgs.ChangeType.Added);
                    // The snapshot is dropped once it has been restored, so the next redo takes a
                    // new one.
                    m_oldEntry = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<BookmarkCommand>().Error($"Error undoing bookmark removal for id {m_oldEntry.Id}. Can not restore bookmark metadata", ex);
                return false;
            }
        }

        public override string getDescription()
        {
            return "Remove 4D Bookmark";
        }
    }
}
