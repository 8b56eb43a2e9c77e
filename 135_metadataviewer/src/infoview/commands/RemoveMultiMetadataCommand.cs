/*
 * Undoable command that deletes several metadata entries through a metadata store. The store is
 * opened separately for execute, redo and undo, then disposed. It keeps the full entries, not just
 * their ids, so undo can add them back.
 */
using calnera.browser;
using calnera.browser.commands;
using imagecore.interop;
using imagecore;
using imagecore.metadata;
using System.Linq;

namespace infoview.commands
{
    public class RemoveMultiMetadataCommand : MetadataCommand
    {
        private MetadataEntry[] m_entries;

        public RemoveMultiMetadataCommand(Document document, MetadataEntry[] entries) : base(document)
        {
            // Keeps the caller's array rather than a copy.
            this.m_entries = entries;
        }

        public override string getDescription()
        {
            return $"Delete {this.m_entries.Length} Metadata entries";
        }


        public override bool execute()
        {
            var document = this.Document;
            // The store is disposed when the block ends, after the change event has been raised.
            using (var store = document.CreateMetadataStore())
            {
                store.RemoveMetadata(this.m_entries.Select(entry => entry.Id));
                document.fireMetadataChanged(0L, MetadataEventArgs.ChangeType.Changed);
                return true;
            }
        }

        public override bool redo()
        {
            var document = this.Document;
            using (var store = document.CreateMetadataStore())
            {
                // Same steps as execute: removal by id, then a Changed event.
                store.RemoveMetadata(this.m_entries.Select(entry => entry.Id));
                document.fireMetadataChanged(0L, MetadataEventArgs.ChangeType.Changed);
                return true;
            }
        }

        public override bool undo()
        {
            var document = this.Document;
            using (var store = document.CreateMetadataStore())
            {
                // Entries are added back one at a time, in their original array order.
                foreach (var entry in this.m_entries)
                {
                    store.AddMetadata(entry);
                }
                document.fireMetadataChanged(0L, MetadataEventArgs.ChangeType.Added);
                return true;
            }
        }

        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            var entry = new AuditTrailEntry();                       
            // Ids are joined with commas; ids 3 and 7 give "3,7".
            var removedIds = string.Join(",", this.m_entries.Select(x => x.Id));

            entry.AddProperty("Removed", removedIds);
            return entry;

        }
    }
}
