/*
 * Undoable command that deletes one stored training entry and points the active-training marker at
 * another training's Id. The constructor snapshots the current active-tagged entry, if there is
 * one. It also prepares a replacement marker whose string value is newMetadata.Id. Redo removes
 * the training entry, then updates or adds the marker. Undo adds the removed entry back, then
 * restores or removes the marker. Execute simply runs redo.
 */
using calnera.browser.commands;
using calnera.ImageAbstraction;
using imagecore.metadata;
using calnera.machinelearning.core.oc;
using calnera.browser.objectclassification.model;

namespace calnera.browser.objectclassification.commands
{
    class DeleteTrainingCommand : MetadataCommand
    {
        MetadataEntry oldMetadata;
        MetadataEntry newMetadata;
        MetadataEntry oldChangedMetadata;
        MetadataEntry newChangedMetadata;


        /// <summary>
        /// Only the Id of newMetadata is used, so it must not be null.
        /// </summary>
        public DeleteTrainingCommand(Document document, MetadataEntry oldMetadata, MetadataEntry newMetadata) : base(document)
        {
            this.oldMetadata = oldMetadata;
            this.newMetadata = newMetadata;

            var query = new MetadataQuery {Tag = ObjectClassificationSerializer.METADATA_ACTIVE_TAG, Parts = MetadataEntryParts.All};

            using (var metadataStore = document.CreateMetadataStore())
            {               
                oldChangedMetadata = metadataStore.QueryFirst(query);
                newChangedMetadata = new MetadataEntry();
                // With no existing marker the replacement keeps its default Id, and redo must add
                // it instead of updating it.
                if (oldChangedMetadata != null)
                    newChangedMetadata.Id = oldChangedMetadata.Id;
                newChangedMetadata.Name = "Active Object Classification Training";
                newChangedMetadata.StringValue = this.newMetadata.Id.ToString();
                newChangedMetadata.Tags = new string[] {ObjectClassificationSerializer.METADATA_ACTIVE_TAG};
            }
        }

        public override bool execute()
        {
            return redo();
        }

        public override string getDescription()
        {
            return "Object classification \"" + oldMetadata.Name + "\" deleted";
        }

        public override bool redo()
        {
            using (var metadataStore = Document.CreateMetadataStore())
            {

                metadataStore.RemoveMetadata(oldMetadata.Id);
                Document.fireMetadataChanged(oldMetadata.Id, MetadataEventArgs.ChangeType.Removed);

                // The branch depends on the snapshot taken at construction, not on the store's
                // state when redo runs.
                if (oldChangedMetadata != null)
                    metadataStore.UpdateMetadata(newChangedMetadata);
                else
                    metadataStore.AddMetadata(newChangedMetadata);
                Document.fireMetadataChanged(newChangedMetadata.Id, MetadataEventArgs.ChangeType.Changed);

                return true;
            }         
        }

        public override bool undo()
        {
            using (var metadataStore = Document.CreateMetadataStore())
            {
                metadataStore.AddMetadata(oldMetadata);
                // Mirrors redo's branch: a marker that existed gets its old value back, and one
                // that redo created is removed again.
                if (oldChangedMetadata != null)
                    metadataStore.UpdateMetadata(oldChangedMetadata);
                else
                    metadataStore.RemoveMetadata(newChangedMetadata.Id);
                Document.fireMetadataChanged(oldMetadata.Id, MetadataEventArgs.ChangeType.Added);
                return true;
            }
        }
    }
}
