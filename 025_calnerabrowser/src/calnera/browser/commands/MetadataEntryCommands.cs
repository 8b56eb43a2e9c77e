using imagecore.metadata;

namespace calnera.browser.commands
{
    /// <summary>
    /// Adds a metadata entry to the document; undo removes it again.
    /// </summary>
    public class AddMetadataCommand : MetadataCommand
    {
        private readonly MetadataEntry m_entry;

        public AddMetadataCommand(Document document, MetadataEntry entry)
            : base(document)
        {
            m_entry = entry;
        }

        /// <summary>The id the store gave the entry; 0 before execute.</summary>
        public long CreatedId => m_entry.Id;

        public override bool execute()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                m_entry.Id = 0;
                store.AddMetadata(m_entry);
            }
            Document.fireMetadataChanged(m_entry.Id, MetadataEventArgs.ChangeType.Added);
            return true;
        }

        public override bool undo()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                if (!store.RemoveMetadata(m_entry.Id))
                {
                    return false;
                }
            }
            Document.fireMetadataChanged(m_entry.Id, MetadataEventArgs.ChangeType.Removed);
            return true;
        }

        public override string getDescription()
        {
            return "Add metadata";
        }
    }

    /// <summary>
    /// Writes a changed metadata entry over the stored one; undo writes the stored one back.
    /// </summary>
    public class UpdateMetadataCommand : MetadataCommand
    {
        private readonly MetadataEntry m_entry;
        private MetadataEntry m_before;

        public UpdateMetadataCommand(Document document, MetadataEntry entry)
            : base(document)
        {
            m_entry = entry;
        }

        public override bool execute()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                m_before = store.GetMetadataById(m_entry.Id, MetadataEntryParts.All);
                if (m_before == null)
                {
                    return false;
                }
                store.UpdateMetadata(m_entry);
            }
            Document.fireMetadataChanged(m_entry.Id, MetadataEventArgs.ChangeType.Changed);
            return true;
        }

        public override bool canUndo()
        {
            return m_before != null;
        }

        public override bool undo()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                store.UpdateMetadata(m_before);
            }
            Document.fireMetadataChanged(m_entry.Id, MetadataEventArgs.ChangeType.Changed);
            return true;
        }

        public override bool redo()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                store.UpdateMetadata(m_entry);
            }
            Document.fireMetadataChanged(m_entry.Id, MetadataEventArgs.ChangeType.Changed);
            return true;
        }

        public override string getDescription()
        {
            return "Change metadata";
        }
    }

    /// <summary>
    /// Removes a metadata entry; undo stores it again (under a new id).
    /// </summary>
    public class RemoveMetadataCommand : MetadataCommand
    {
        private long m_id;
        private MetadataEntry m_removed;

        public RemoveMetadataCommand(Document document, long metadataId)
            : base(document)
        {
            m_id = metadataId;
        }

        public long MetadataId => m_id;

        public override bool execute()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                m_removed = store.GetMetadataById(m_id, MetadataEntryParts.All);
                if (m_removed == null || !store.RemoveMetadata(m_id))
                {
                    return false;
                }
            }
            Document.fireMetadataChanged(m_id, MetadataEventArgs.ChangeType.Removed);
            return true;
        }

        public override bool canUndo()
        {
            return m_removed != null;
        }

        public override bool undo()
        {
            using (IMetadataStore store = Document.CreateMetadataStore())
            {
                m_removed.Id = 0;
                store.AddMetadata(m_removed);
            }
            m_id = m_removed.Id;
            Document.fireMetadataChanged(m_id, MetadataEventArgs.ChangeType.Added);
            return true;
        }

        public override string getDescription()
        {
            return "Remove metadata";
        }
    }
}
