/*
 * Keeps machine-learning trainings as document metadata entries tagged
 * "MachineLearningConfiguration", plus one entry tagged "ActiveMachineLearningConfiguration" whose
 * string value is the id of the active training. RandomForestClassifierMetadata's static helpers
 * open a metadata store per call; its writers return false for a null document or descriptor, or
 * when metadata changes are not allowed. SaveTrainingMetadataCommand creates or updates a training
 * entry as an undoable step. It can also mark that training active through an internal
 * SetActiveTrainingMetadataCommand kept out of history, which writes or removes the active entry
 * and fires metadata-change events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using static calnera.Browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.browser.drawing;
using calnera.browser.MachineLearningPalette.Resources;

using imagecore.metadata;

namespace calnera.browser.MachineLearningPalette.model.saveInMetaData
{
    /// <summary>
    /// Static helpers; each call opens and disposes its own metadata store, so no state is kept
    /// between calls.
    /// </summary>
    class RandomForestClassifierMetadata
    {
        /// <summary>
        /// Load all descriptors from the document
        /// </summary>
        /// <param name="document"></param>
        public static List<RandomForestClassifierDescriptor> Load(Document document)
        {
            // A null document gives an empty list, never null.
            List<RandomForestClassifierDescriptor> newModels = new List<RandomForestClassifierDescriptor>();

            if (document == null)
            {
                return newModels;
            }

            MetadataQuery q = new MetadataQuery();
            q.Tag = "MachineLearningConfiguration";
            // Only each entry's Id and Name are used here, so no entry parts are requested; a
            // descriptor's content is filled in later by GetTrainingAsXMLDoc.
            q.Parts = 0;

            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                IEnumerable<MetadataEntry> models = meta.Query(q);

                foreach (var model in models)
                {
                    newModels.Add(new RandomForestClassifierDescriptor(model.Id, model.Name));
                }

                return newModels;
            }
        }

        /// <summary>
        /// Create new ML config metadata entry in Document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="descriptor"></param>
        public static bool Create(Document document, RandomForestClassifierDescriptor descriptor)
        {
            if (document == null)
            {
                return false;
            }

            if (descriptor == null)
            {
                return false;
            }

            if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
            {
                return false;
            }

            MetadataEntry meta = new MetadataEntry();
            meta.Id = descriptor.MetaDataId;
            meta.Name = descriptor.Name;
            meta.StringValue = descriptor.SerializedClassifier;
            // The tag is what Load queries for, so an entry without it would not be listed.
            meta.Tags = new string[] { "MachineLearningConfiguration" };

            using (IMetadataStore store = document.CreateMetadataStore())
            {
                store.AddMetadata(meta);
                // The descriptor learns the entry's Id only after AddMetadata has run.
                descriptor.Saved(meta.Id);
                return true;
            }
        }

        /// <summary>
        /// Returns the training id stored in the active entry's value, or -1 for a null document or
        /// no active entry; a value that does not parse gives 0, since TryParse writes 0 on
        /// failure.
        /// </summary>
        public static long GetActiveTrainingId(Document document)
        {
            if (document == null)
            {
                return -1;
            }

            MetadataQuery q = new MetadataQuery();
            q.Tag = "ActiveMachineLearningConfiguration";
            q.Parts = MetadataEntryParts.Value;
            long recentlyUsedDescriptorId = -1;

            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                MetadataEntry activeTrainingEntry = meta.QueryFirst(q);
                if (activeTrainingEntry == null)
                {
                    return recentlyUsedDescriptorId;
                }

                long.TryParse(activeTrainingEntry.StringValue, out recentlyUsedDescriptorId);
            }


            return recentlyUsedDescriptorId;
        }


        /// <summary>
        /// Set the active training entry in the Document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="id"></param>
        public static bool UpdateActiveTraining(Document document, long id)
        {
            // Writes the id as decimal text into the active entry, reusing the existing active
            // entry's metadata id so that an entry is updated rather than added when one exists.
            if (document == null)
            {
                return false;
            }

            if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
            {
                return false;
            }

            MetadataEntry meta = new MetadataEntry();
            meta.Id = LoadActiveTrainingEntryId(document);
            meta.Name = "Active Machine Learning Training";
            meta.StringValue = id.ToString();
            meta.Tags = new string[] { "ActiveMachineLearningConfiguration" };

            using (IMetadataStore store = document.CreateMetadataStore())
            {
                // -1 from LoadActiveTrainingEntryId means no active entry exists yet, so a new one
                // is added.
                if (meta.Id != -1)
                {
                    store.UpdateMetadata(meta);
                }
                else
                {
                    store.AddMetadata(meta);
                }

                return true;
            }
        }

        /// <summary>
        /// Delete the active_training entry in MetaData
        /// </summary>
        /// <param name="document"></param>
        public static bool DeleteActiveTrainingEntry(Document document)
        {
            // Returns true whether or not an entry existed; a null document yields -1, so no store
            // is opened.
            long metaDataId = LoadActiveTrainingEntryId(document);

            //delete active training entry
            if (metaDataId != -1)
            {
                using (IMetadataStore store = document.CreateMetadataStore())
                {
                    store.RemoveMetadata(metaDataId);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the metadata id of the active entry itself, not the training id stored in its
        /// value; -1 when there is no document or no such entry.
        /// </summary>
        public static long LoadActiveTrainingEntryId(Document document)
        {
            if (document == null)
            {
                return -1;
            }

            MetadataQuery q = new MetadataQuery();
            q.Tag = "ActiveMachineLearningConfiguration";
            q.Parts = 0;
            long metaId = -1;

            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                MetadataEntry metaData = meta.QueryFirst(q);

                if (metaData != null)
                {
                    metaId = metaData.Id;
                }
                //relevant meta data entry can not be found
            }
            return metaId;
        }

        /// <summary>
        /// Check whether the training can be loaded from the document
        /// </summary>
        /// <param name="viewerContext"></param>
        /// <param name="descriptor"></param>
        /// <returns>return true if ml training descriptor can be loaded</returns>
        public static bool Read(ViewerContext viewerContext, RandomForestClassifierDescriptor descriptor, bool canbeOutdated = false)
        {
            // Restores the descriptor from the document as a side effect, through
            // GetTrainingAsXMLDoc.
            return GetTrainingAsXMLDoc(viewerContext, descriptor) != null;
        }

        /// <summary>
        /// Restore the descriptor from the document and get its training as xml document
        /// </summary>
        /// <param name="viewerContext"></param>
        /// <param name="descriptor"></param>
        public static XmlDocument GetTrainingAsXMLDoc(ViewerContext viewerContext, RandomForestClassifierDescriptor descriptor)
        {
            Document document = (viewerContext != null) ? viewerContext.getDocument() : null;

            if (document == null)
            {
                return null;
            }

            if (descriptor == null)
            {
                return null;
            }
            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                // Name and content stored in the document overwrite the descriptor's own before
                // its XML is produced.
                var entry = meta.GetMetadataById(descriptor.MetaDataId, MetadataEntryParts.All);
                if (entry == null)
                {
                    return null;
                }

                descriptor.Restore(entry.Name, entry.StringValue);
                return descriptor.GetTrainingAsXMLDoc();
            }
        }

        /// <summary>
        /// Update the model in the document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        public static bool Update(Document document, RandomForestClassifierDescriptor newValue, RandomForestClassifierDescriptor oldValue)
        {
            // Looks up the entry by newValue's id; if oldValue is given, it first receives the
            // stored name and content, which is how the save command captures the previous state
            // for undo.
            if (document == null)
            {
                return false;
            }

            if (newValue == null)
            {
                return false;
            }

            if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
            {
                return false;
            }

            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                MetadataEntry entry = meta.GetMetadataById(newValue.MetaDataId, MetadataEntryParts.Value);
                if (entry == null)
                {
                    return false;
                }
                if (oldValue != null)
                {
                    oldValue.Restore(entry.Name, entry.StringValue);
                }
                if (newValue != null)
                {
                    entry.Name = newValue.Name;
                    entry.StringValue = newValue.SerializedClassifier;
                }
                // The tag is rewritten on every update, so the entry stays visible to Load.
                entry.Tags = new string[] { "MachineLearningConfiguration" };

                meta.UpdateMetadata(entry);
                return true;
            }
        }

        /// <summary>
        /// Rewrite the tags of the descriptor's metadata entry
        /// </summary>
        /// <param name="document"></param>
        /// <param name="value"></param>
        public static bool UpdatePosition(Document document, RandomForestClassifierDescriptor value)
        {
            // Leaves name and value unchanged and only resets the tag list to the training tag.
            if (document == null)
            {
                return false;
            }

            if (value == null)
            {
                return false;
            }

            if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
            {
                return false;
            }

            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                MetadataEntry entry = meta.GetMetadataById(value.MetaDataId, MetadataEntryParts.Value);

                if (entry == null)
                {
                    return false;
                }

                entry.Tags = new string[] { "MachineLearningConfiguration" };
                meta.UpdateMetadata(entry);

                return true;
            }
        }

        /// <summary>
        /// Delete the descriptor from the document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="descriptor"></param>
        public static bool Delete(Document document, RandomForestClassifierDescriptor descriptor)
        {
            if (document == null)
            {
                return false;
            }

            if (descriptor == null)
            {
                return false;
            }

            if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
            {
                return false;
            }

            using (IMetadataStore meta = document.CreateMetadataStore())
            {
                // Removes by the descriptor's id without first checking that the entry exists.
                meta.RemoveMetadata(descriptor.MetaDataId);
                return true;
            }
        }
    }

    /// <summary>
    /// Undoable save of one training: a descriptor with id -1 is created as a new entry, any other
    /// id updates the existing entry; optionally the training is also made active.
    /// </summary>
    class SaveTrainingMetadataCommand : UndoableCommand
    {
        /// <summary>
        /// Created by SetActive and undone by SetActiveUndo; null until SetActive has run its
        /// command.
        /// </summary>
        protected SetActiveTrainingMetadataCommand m_setActiveCmd;
        protected bool m_setActive;
        
        /// <summary>
        /// Fixed at construction, so undo and redo keep taking the same branch even after the
        /// descriptor has received an id.
        /// </summary>
        private bool m_originalIdInvalid;

        protected Document m_document;
        protected RandomForestClassifierDescriptor m_oldDescriptor;
        protected RandomForestClassifierDescriptor m_newDescriptor;

        public SaveTrainingMetadataCommand(Document document, RandomForestClassifierDescriptor descriptor, bool setActive)
            :base(document, ChangeType.Metadata)
        {
            m_document = document;
            m_newDescriptor = descriptor;
            // Holds the currently active training id, not necessarily the id of the saved
            // training; its name and content receive the saved entry's previous values.
            m_oldDescriptor = new RandomForestClassifierDescriptor(RandomForestClassifierMetadata.GetActiveTrainingId(m_document), descriptor.Name);
            m_setActive = setActive;
            m_originalIdInvalid = m_newDescriptor.MetaDataId == -1;
        }

        public override bool execute()
        {
            // Execution and redo share one path.
            return redo();
        }
        public override string getDescription()
        {
            string description = ResourceStrings.ImageML_HistoryEntry_EditTraining;
            return description;
        }
        public override bool undo()
        {
            // A newly created entry is removed. Otherwise the previous content is written back to
            // the saved entry.
            if (m_originalIdInvalid)
            {
                // The entry created by redo is removed, and the active-training change is reverted
                // when one was made.
                var success = RandomForestClassifierMetadata.Delete(m_document, m_newDescriptor);
                Raise(MetadataEventArgs.ChangeType.Removed);
                return success && SetActiveUndo();
            }
            else
            {
                // Rebuilds the previous state under the saved entry's id from the name and content
                // that Update copied into m_oldDescriptor during redo; null as oldValue writes it
                // back without capturing again.
                var previous = new RandomForestClassifierDescriptor(m_newDescriptor.MetaDataId, m_oldDescriptor.Name);
                previous.Restore(m_oldDescriptor.Name, m_oldDescriptor.SerializedClassifier);
                var success = RandomForestClassifierMetadata.Update(m_document, previous, null);
                Raise(MetadataEventArgs.ChangeType.Changed);
                return success && SetActiveUndo();
            }
        }
        public override bool redo()
        {
            if (m_newDescriptor == null)
            {
                return false;
            }

            if (m_originalIdInvalid)
            {
                var success = RandomForestClassifierMetadata.Create(m_document, m_newDescriptor);
                Raise(MetadataEventArgs.ChangeType.Added);
                return success && SetActive();
            }
            else
            {
                // Passing m_oldDescriptor lets Update copy the stored name and content into it
                // before they are overwritten, which undo later restores.
                var success = RandomForestClassifierMetadata.Update(m_document, m_newDescriptor, m_oldDescriptor);
                Raise(MetadataEventArgs.ChangeType.Changed);
                return success && SetActive();
            }
        }

        /// <summary>
        /// Makes the saved training active when that was requested or when no active entry exists
        /// yet; m_setActive is then set so undo also reverts activation.
        /// </summary>
        private bool SetActive()
        {
            var activeTrainingId = RandomForestClassifierMetadata.LoadActiveTrainingEntryId(m_document);
            if (m_setActive || activeTrainingId == -1)
            {
                m_setActive = true;
                // The old id is the training that was active when this command was built, taken
                // from the constructor's GetActiveTrainingId call.
                m_setActiveCmd = new SetActiveTrainingMetadataCommand(m_document, m_newDescriptor.MetaDataId, m_oldDescriptor.MetaDataId);
                // Kept out of history because this command's own undo reverts it.
                m_setActiveCmd.PutIntoHistory = false;
                return m_setActiveCmd.execute();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Does nothing when activation was never changed; otherwise it fails if the inner command
        /// is missing or cannot be undone.
        /// </summary>
        private bool SetActiveUndo()
        {
            if (!m_setActive)
            {
                return true;
            }
            return m_setActiveCmd != null && m_setActiveCmd.canUndo() && m_setActiveCmd.undo();
        }

        private void Raise(MetadataEventArgs.ChangeType type)
        {
            // Events always carry the saved entry's metadata id.
            m_document.fireMetadataChanged(m_newDescriptor.MetaDataId, type);
        }

        /// <summary>
        /// -1 when there is no descriptor.
        /// </summary>
        public long SavedMetadataId
        {
            get
            {
                if (m_newDescriptor != null)
                    return m_newDescriptor.MetaDataId;
                return -1;
            }
        }        
    }

    /// <summary>
    /// Undoable switch of the active training id between two values; m_hasBeenExecuted keeps redo
    /// and undo alternating, and a repeated call returns false.
    /// </summary>
    class SetActiveTrainingMetadataCommand : UndoableCommand
    {
        protected Document m_document;

        private long m_newId;
        private long m_oldId;
        private bool m_hasBeenExecuted;
        /// <summary>
        /// Set during redo when no active entry existed, so undo removes the entry instead of
        /// writing the old id back.
        /// </summary>
        private bool m_firstTimeSettingEntry;

        public SetActiveTrainingMetadataCommand(Document document, long newId, long currentId):
            base(document, ChangeType.Metadata)
        {
            m_firstTimeSettingEntry = false;
            m_hasBeenExecuted = false;
            m_newId = newId;
            m_oldId = currentId;
            m_document = document;
        }

        public override bool execute()
        {
            return redo();
        }

        public override string getDescription()
        {
            return "Load training";
        }

        public override bool undo()
        {
            if (m_hasBeenExecuted)
            {
                if (!m_firstTimeSettingEntry)
                {
                    var success = RandomForestClassifierMetadata.UpdateActiveTraining(m_document, m_oldId);
                    // After a successful undo the flag is cleared, so redo can run again.
                    m_hasBeenExecuted = !success;
                    Raise(MetadataEventArgs.ChangeType.Changed);
                    return success;
                }
                else
                {
                    return RandomForestClassifierMetadata.DeleteActiveTrainingEntry(m_document);
                }
            }
            return false;
        }

        public override bool redo()
        {
            if (!m_hasBeenExecuted)
            {
                // Whether the active entry is new is decided each time redo runs, not at
                // construction.
                m_firstTimeSettingEntry = RandomForestClassifierMetadata.LoadActiveTrainingEntryId(m_document) == -1;
                var success = RandomForestClassifierMetadata.UpdateActiveTraining(m_document, m_newId);
                m_hasBeenExecuted = success;
                // Added is reported when the active entry was just created, otherwise Changed.
                Raise(m_firstTimeSettingEntry ? MetadataEventArgs.ChangeType.Added : MetadataEventArgs.ChangeType.Changed);
                return success;
            }
            return false;
        }
        private void Raise(MetadataEventArgs.ChangeType type)
        {
            // The event carries the active entry's own metadata id, looked up afresh, so it is -1
            // if no active entry remains.
            m_document.fireMetadataChanged(RandomForestClassifierMetadata.LoadActiveTrainingEntryId(m_document), type);
        }
    }
}
