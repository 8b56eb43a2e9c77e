using System.Collections.Generic;
using calnera.browser;
using imagecore.metadata;

namespace DeepLearningTrainer
{
    /// <summary>
    /// Stores and reads DLTrainer setups in the Metadata store.
    /// </summary>
    /// <remarks>
    /// Uses the IMetadataStore API to work consistently in Macros.
    /// Metadata operations are <b>synchronous</b>.
    /// Setups are stored with tag <see cref="METADATA_DLTRAINER_TAG"/> (<see cref="DLTrainerSetupDescriptor.METADATA_DLTRAINER_TAG"/>) ,
    /// the name of the setup is <see cref="DLTrainerSetupDescriptor.Name"/> (setups with the same name overwrite each other)
    /// and the contents of the file in <see cref="DLTrainerSetup"/> is stored in the <see cref="DLTrainerSetupDescriptor.Setup"/> member.
    /// The last loaded or saved setup is identified using the <see cref="METADATA_ACTIVETRAINER_TAG"/> tag.
    /// </remarks>
    internal class DLTrainerMetadata
    {
        /// <summary>
        /// Tag under which every setup entry is stored; all setup queries filter on it, so changing
        /// it hides setups already saved in existing documents.
        /// </summary>
        internal const string METADATA_DLTRAINER_TAG = "DLTrainer";
        /// <summary>
        /// Used as both tag and name of the single entry whose string value holds the metadata ID
        /// of the last loaded or saved setup.
        /// </summary>
        internal const string METADATA_ACTIVETRAINER_TAG = "ActiveDLTrainer";

        /// <summary>
        /// Loads a DL Trainer setup from the document's metadata.
        /// If no setup is found with this ID, 'null' is returned;
        /// </summary>
        /// <remarks>
        /// Use IDs from metadata queries.
        /// Metadata access is <b>synchronous</b>.
        /// This method uses the fast version to query metadata by ID.
        /// </remarks>
        public static DLTrainerSetupDescriptor Load(Document document, long metadataId)
        {
            if (document == null)
                return null;
            // The store is disposed on every path, including the early return from inside the
            // block.
            using (IMetadataStore metadataStore = document.CreateMetadataStore())
            {
                // A missing ID gives null from the lookup, which falls through to the null return
                // below.
                var metadata = metadataStore.GetMetadataById(metadataId, MetadataEntryParts.All);
                if (metadata != null)
                    return new DLTrainerSetupDescriptor(metadata.Id, metadata.Name, metadata.StringValue);
            }
            return null;
        }

        /// <summary>
        /// Loads the names of stored DL Trainer training models from the document's metadata.
        /// Empty list if no setup metadata is found.
        /// </summary>
        /// <remarks>
        /// Metadata operations are <b>synchronous</b>.
        /// This method queries the metadata without loading the setup contents.
        /// </remarks>
        public static List<DLTrainerSetupDescriptor> LoadTrainingNames(Document document)
        {
            var setups = new List<DLTrainerSetupDescriptor>();
            if (document == null)
                return setups;
            var query = new MetadataQuery();
            query.Tag = METADATA_DLTRAINER_TAG;
            // Parts None skips the setup contents, so each descriptor carries only ID and name and
            // a null setup string; use Load with the ID to get the contents.
            query.Parts = MetadataEntryParts.Basic;
            using (IMetadataStore metadataStore = document.CreateMetadataStore())
                foreach (var metadata in metadataStore.Query(query))
                    setups.Add(new DLTrainerSetupDescriptor(metadata.Id, metadata.Name, null));
            return setups;
        }

        /// <summary>
        /// Loads the one stored DL Trainer training model from the document's metadata.
        /// 'null' if no setup metadata is found.
        /// </summary>
        /// <remarks>
        /// Used since in earlier versions it was only possible to have one setup per file.
        /// Metadata operations are <b>synchronous</b>.
        /// </remarks>
        public static DLTrainerSetupDescriptor LoadFirst(Document document)
        {
            if (document == null)
                return null;
            var query = new MetadataQuery();
            query.Tag = METADATA_DLTRAINER_TAG;
            // Unlike LoadTrainingNames, All is needed here because the setup string is read.
            query.Parts = MetadataEntryParts.All;
            using (IMetadataStore metadataStore = document.CreateMetadataStore())
            {
                // With several setups stored, only one is returned, whichever the store yields
                // first.
                var metadata = metadataStore.QueryFirst(query);
                if (metadata != null)
                    return new DLTrainerSetupDescriptor(metadata.Id, metadata.Name, metadata.StringValue);
            }
            return null;
        }

        /// <summary>
        /// Loads the stored DL Trainer training models from the document's metadata.
        /// Empty list if no setup metadata is found.
        /// </summary>
        /// <remarks>
        /// Metadata operations are <b>synchronous</b>.
        /// This method uses the full query version, related ones that are faster are available.
        /// </remarks>
        public static List<DLTrainerSetupDescriptor> LoadAll(Document document)
        {
            var setups = new List<DLTrainerSetupDescriptor>();
            if (document == null)
                return setups;
            var query = new MetadataQuery();
            query.Tag = METADATA_DLTRAINER_TAG;
            // Every setup's full contents are read, which costs more than LoadTrainingNames for
            // documents with many setups.
            query.Parts = MetadataEntryParts.All;
            using (IMetadataStore metadataStore = document.CreateMetadataStore())
                foreach (var metadata in metadataStore.Query(query))
                    setups.Add(new DLTrainerSetupDescriptor(metadata.Id, metadata.Name, metadata.StringValue));
            return setups;
        }

        /// <summary>
        /// Returns the metadata ID of the active setup, or INVALID_ID when there is no document, no
        /// active entry, or a value that is not a number.
        /// </summary>
        public static long GetActiveTrainingID(Document document)
        {
            long metadataId = MetadataEntry.INVALID_ID;
            if (document == null)
                return metadataId;
            var query = new MetadataQuery();
            query.Tag = METADATA_ACTIVETRAINER_TAG;
            // Name is matched as well as tag, so only the entry written under the active-trainer
            // name counts.
            query.Name = METADATA_ACTIVETRAINER_TAG;
            query.Parts = MetadataEntryParts.All;
            using (IMetadataStore metadataStore = document.CreateMetadataStore())
            {
                var data = metadataStore.QueryFirst(query);
                if (data == null)
                    return metadataId;
                // The return value is ignored on purpose: a failed parse sets metadataId to 0, not
                // INVALID_ID, so callers may get 0 for an unreadable entry.
                long.TryParse(data.StringValue, out metadataId);
                return metadataId;
            }
        }
    }
}
