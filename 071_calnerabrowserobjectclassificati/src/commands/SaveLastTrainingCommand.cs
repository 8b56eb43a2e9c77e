/*
 * Two undoable commands that write object-classification metadata into the document's store.
 * SaveLastTrainingCommand keeps a single active-tagged entry whose string value is a training's
 * Id. SaveTrainingCommand stores a training's XML under the classifier tag. When that training is
 * new, it also moves the active marker to it. Both commands take their "before" snapshots in the
 * constructor, so undo restores the state as it was at construction. Redo and undo each pick the
 * same add-or-update branch from those snapshots, and execute only calls redo.
 */
using System.Linq;
using calnera.browser.commands;
using calnera.browser.objectclassification.model;
using calnera.machinelearning.core.oc;
using imagecore.metadata;
using static calnera.Browser;

namespace calnera.browser.objectclassification.commands
{
    public class SaveLastTrainingCommand : MetadataCommand
    {
        OCMetadata training;
        MetadataEntry oldMetadata;
        MetadataEntry newMetadata;

        /// <summary>
        /// LoadOldMetadata runs last so the snapshot reflects the store before this command changes
        /// anything.
        /// </summary>
        public SaveLastTrainingCommand(Document document, OCMetadata metadata) : base(document)
        {
            training = metadata;
            newMetadata = new MetadataEntry();
            newMetadata.Name = "Active Object Classification Training";
            newMetadata.StringValue = training.Id.ToString();
            newMetadata.Tags = new string[] {ObjectClassificationSerializer.METADATA_ACTIVE_TAG};
            oldMetadata = LoadOldMetadata();
        }

        public override bool execute()
        {
            return redo();
        }

        private MetadataEntry LoadOldMetadata()
        {
            var query = new MetadataQuery {Tag = ObjectClassificationSerializer.METADATA_ACTIVE_TAG, Parts = MetadataEntryParts.All};

            using (var metadataStore = Document.CreateMetadataStore())
            {
                // Returns null when no active entry exists, and that null selects the add path in
                // redo and undo.
                return metadataStore.Query(query).FirstOrDefault();
            }
        }

        public override bool redo()
        {

            using (var metadataStore = Document.CreateMetadataStore())
            {
                if (oldMetadata == null)
                {
                    metadataStore.AddMetadata(newMetadata);
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Added);
                }
                else
                {
                    // Reusing the existing Id makes the update overwrite the one marker instead of
                    // leaving two active-tagged entries.
                    newMetadata.Id = oldMetadata.Id;
                    metadataStore.UpdateMetadata(newMetadata);
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Changed);
                }
                return true;
            }

        }

        public override bool undo()
        {
            using (var metadataStore = Document.CreateMetadataStore())
            {
                if (oldMetadata == null)
                {
                    // Removes by newMetadata.Id, so this relies on the Id the entry held after
                    // redo added it.
                    metadataStore.RemoveMetadata(newMetadata.Id);
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Removed);
                }
                else
                {
                    metadataStore.UpdateMetadata(oldMetadata);
                    // After redo, newMetadata.Id equals oldMetadata.Id, so the event names the
                    // restored entry.
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Changed);
                }
                return true;
            }
        }

        public override string getDescription()
        {
            return "Active OC Training changed";
        }
    }

    /// <summary>
    /// Saves a training's XML and, for a training that is not yet stored, makes it the active one.
    /// </summary>
    public class SaveTrainingCommand : MetadataCommand
    {
        MetadataEntry oldMetadata;
        MetadataEntry newMetadata;
        MetadataEntry oldChangedMetadata;
        MetadataEntry newChangedMetadata;

        OCMetadata training;

        /// <summary>
        /// Set by the caller and returned as the history text. It stays null unless assigned.
        /// </summary>
        public string Description {get; set;}

        public SaveTrainingCommand(Document document, OCMetadata metadata) : base(document)
        {
            training = metadata;
            newMetadata = new MetadataEntry();
            // The Id must be set before LoadOldMetadata runs, because that lookup decides whether
            // this save is new or an overwrite.
            newMetadata.Id = metadata.Id;
            newMetadata.Name = metadata.Name;
            newMetadata.StringValue = metadata.Xml;
            newMetadata.Tags = new string[] {ObjectClassificationSerializer.METADATA_CLASSIFIER_TAG};
            oldMetadata = LoadOldMetadata();

            var query = new MetadataQuery {Tag = ObjectClassificationSerializer.METADATA_ACTIVE_TAG, Parts = MetadataEntryParts.All};

            using (var metadataStore = document.CreateMetadataStore())
            {               
                oldChangedMetadata = metadataStore.QueryFirst(query);
                newChangedMetadata = new MetadataEntry();
                newChangedMetadata.Name = "Active Object Classification Training";
                // This value is provisional. Redo rewrites it after adding the training, in case
                // the stored entry's Id differs.
                newChangedMetadata.StringValue = training.Id.ToString();
                newChangedMetadata.Tags = new string[] {ObjectClassificationSerializer.METADATA_ACTIVE_TAG};
            }
        }

        public override bool execute()
        {
            return redo();
        }

        public override string getDescription()
        {
            return Description;
        }

        public override bool redo()
        {   

            using (var metadataStore = Document.CreateMetadataStore())
            {
                // Saving an existing training only replaces its XML and leaves the active marker
                // unchanged.
                if (oldMetadata == null)
                {
                    metadataStore.AddMetadata(newMetadata);
                    // Copies the Id held by the entry after AddMetadata back into the training, so
                    // later saves find the existing entry.
                    training.Id = newMetadata.Id;
                    newChangedMetadata.StringValue = training.Id.ToString();

                    if (oldChangedMetadata == null)
                    {
                        metadataStore.AddMetadata(newChangedMetadata);
                    }
                    else
                    {
                        // Reusing the marker's Id makes the update overwrite it instead of adding
                        // a second one.
                        newChangedMetadata.Id = oldChangedMetadata.Id;
                        metadataStore.UpdateMetadata(newChangedMetadata);
                    }

                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Added);
                }
                else
                {
                    metadataStore.UpdateMetadata(newMetadata);
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Changed);                   
                }
                return true;              
            }
            
        }

        public override bool undo()
        {
            
             using (var metadataStore = Document.CreateMetadataStore())
            {
                if (oldMetadata == null)
                {
                    // Undoing a first save removes the training, then undoes the marker change the
                    // same way redo made it.
                    metadataStore.RemoveMetadata(newMetadata.Id);
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Removed);                   

                    if (oldChangedMetadata == null)
                    {
                        metadataStore.RemoveMetadata(newChangedMetadata.Id);
                        Document.fireMetadataChanged(newChangedMetadata.Id, MetadataEventArgs.ChangeType.Removed);
                    }
                    else
                    {
                        // The Id is copied first so the change event names the restored marker.
                        newChangedMetadata.Id = oldChangedMetadata.Id;
                        metadataStore.UpdateMetadata(oldChangedMetadata);
                        Document.fireMetadataChanged(newChangedMetadata.Id, MetadataEventArgs.ChangeType.Changed);
                    }

                }
                else
                {
                    // Restores the XML captured at construction.
                    metadataStore.UpdateMetadata(oldMetadata);
                    Document.fireMetadataChanged(newMetadata.Id, MetadataEventArgs.ChangeType.Changed);                   
                }
                return true;              
            }
            
        }

        private MetadataEntry LoadOldMetadata()
        {
            using (var metadataStore = Document.CreateMetadataStore())
            {
                // A null result means no entry with this Id is stored yet.
                return metadataStore.GetMetadataById(newMetadata.Id, MetadataEntryParts.All);
            }
        }
       
    }
}
