/*
 * Imports analysis objects from a source object store into this operation's single output storage,
 * optionally giving each imported tag its own output. The source is the document's own store, or
 * an SQLite file when an external file path is set. Every property reads and writes one shared
 * ImportObjectSettings instance, which SaveSettings stores as JSON. Configure builds the output
 * tag list through CreateOutputObjectIdentifiers, and RunCore later reads that list back from the
 * output extent to map source tags onto output tags. RemapTags rewrites the tag settings and
 * reports how the old output identifiers pair with the new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.operations;
using calnera.objectstore;
using calnera.objectstore.sqlite;
using calnera.ImageAbstraction;
using calnera.analysis;
using System.Drawing;
using calnera.analysis.extensions;
using calnera.analysisoperations.util;
using static calnera.analysis.AnalysisCore;

namespace calnera.analysisoperations.import {
    public abstract class ImportObjectOperationBase : ObjectSourceOperationBase, IImportObjectsOperation, IExternalObjectsOperation {
        /// <summary>
        /// OutputPorts[0], used throughout the class, is the "Objects" port created here.
        /// </summary>
        public ImportObjectOperationBase (OperationDescriptor descriptor) : base(descriptor) {
            ObjectNamePattern = string.Empty;
            CreateOutputPort ("Objects", StorageType.Objects);
        }

        public override bool SupportsObjectNamePattern () {
            return false;
        }

        protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

        [Scriptable (Name = "Tags")]
        public string TagsForInputAsString {
            // A null tag list reads back as an empty string, so the scripted value never shows
            // null.
            get => m_settings.Tags == null ? string.Empty : string.Join (", ", m_settings.Tags);
            set {
                if (string.IsNullOrWhiteSpace (value)) {
                    TagsForInput = null;
                } else {
                    // For example "A, B,,C " gives ["A","B","C"]; an entry made only of spaces
                    // survives as an empty string, which CreateOutputObjectIdentifiers skips.
                    TagsForInput = value.Split (new [] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select (str => str.Trim ()).ToArray ();
                }
            }
        }

        public string[] TagsForInput {
            get => m_settings.Tags;
            // Change detection compares references, so assigning a new array with the same
            // contents still raises notifications.
            set {
                if (m_settings.Tags != value) {
                    // An empty array is stored as null, so readers only need to handle null.
                    m_settings.Tags = (value == null || value.Length == 0) ? null : value;
                    OnPropertyChanged ("Tags");
                    // Input tags decide which per-tag outputs exist, so the pipeline is told the
                    // outputs changed.
                    Pipeline?.NotifyOperationOutputsChanged (Adapter);
                }
            }
        }

        [Scriptable (Name = "Include compartments")]
        public bool CopyCompartments {
            get => m_settings.CopyCompartments;
            set {
                // No pipeline notification here, because compartments do not change the set of
                // outputs.
                if (m_settings.CopyCompartments != value) {
                    m_settings.CopyCompartments = value;
                    OnPropertyChanged ("CopyCompartments");
                }
            }
        }

        [Scriptable (Name = "Copy stored features")]
        public bool CopyStoredFeatures {
            get => m_settings.CopyStoredFeatures;
            set {
                if (m_settings.CopyStoredFeatures != value) {
                    m_settings.CopyStoredFeatures = value;
                    OnPropertyChanged ("CopyStoredFeatures");
                }
            }
        }

        /// <summary>
        /// Only the legacy import path reads this, and only when CopyTags is set.
        /// </summary>
        public string[] TagsToRemove {
            get => m_settings.TagsToRemove;
            set {
                if (m_settings.TagsToRemove != value) {
                    m_settings.TagsToRemove = (value == null || value.Length == 0) ? null : value;
                    OnPropertyChanged ("TagsToRemove");
                }
            }
        }

        public string[] TagsForOutput {
            get => m_settings.TagsForOutput;
            set {
                if (m_settings.TagsForOutput != value) {
                    m_settings.TagsForOutput = (value == null || value.Length == 0) ? null : value;
                    OnPropertyChanged ("TagsForOutput");
                    Pipeline?.NotifyOperationOutputsChanged (Adapter);
                }
            }
        }

        /// <summary>
        /// When non-empty, ImportObjects reads from this SQLite file instead of the document's
        /// store.
        /// </summary>
        string IExternalObjectsOperation.ObjectFilePath {
            get => m_settings.ObjectFilePath;
            set {
                if (m_settings.ObjectFilePath != value) {
                    m_settings.ObjectFilePath = value;
                    OnPropertyChanged ("ObjectFilePath");
                }
            }
        }

        /// <summary>
        /// Only consulted when a file path is set; without a value the source storage's own scope
        /// is used.
        /// </summary>
        long? IExternalObjectsOperation.ObjectScopeId {
            get => m_settings.ObjectScopeId;
            set {
                if (m_settings.ObjectScopeId != value) {
                    m_settings.ObjectScopeId = value;
                    OnPropertyChanged ("ObjectScopeId");
                }
            }
        }

        string [] IExternalObjectsOperation.Tags {
            get => TagsForInput;
            set => TagsForInput = value;
        }

        /// <summary>
        /// The whole settings object is written as JSON text; null file path and scope are omitted
        /// by their JsonProperty attributes.
        /// </summary>
        public override void SaveSettings (XmlElement element, SerializationContext context) {
            element.InnerText = JsonConvert.SerializeObject (m_settings);
        }

        public const string Id = "calnera.analysis.import.ImportDocumentObjects";

        protected virtual bool UseLegacy => false;

        /// <summary>
        /// An output for source tag "Nuclei" is named "Nuclei - Imported".
        /// </summary>
        private const string ImportTagSuffix = " - Imported";
        internal ImportObjectSettings m_settings;

        /// <summary>
        /// The first entry added is always the adapter-named output holding all objects;
        /// ImportObjectsCore depends on that order. The resulting dictionary is keyed by source tag
        /// name.
        /// </summary>
        private void CreateOutputObjectIdentifiers(bool useOutputInformation, out ObjectTagIdentifierBuilder builder, out Dictionary<string, ObjectTagIdentifier> createdOutputs) {
            var outputObjectTypes = GetOutputObjectTypes(0);

            createdOutputs = new Dictionary<string, ObjectTagIdentifier>();
            builder = new ObjectTagIdentifierBuilder (OutputPorts [0], true);
            builder.AddNew (Adapter.Name, outputObjectTypes, ModificationColorModes, ColorMode.ORIGINAL, Color.Cyan, false, true);
            if (!UseLegacy) {
                // In legacy mode only the adapter-named output is created.
                var tagsForOutput = TagsForOutput ?? Array.Empty<string>();

                if (TagsForInput is { } && TagsForInput.Any()) {
                    foreach (string tag in TagsForInput.Distinct()) {
                        // Empty tags, "0", pattern tags and tags also listed for output are
                        // skipped. For example input ["A","B*","0"] with outputs ["A"] adds
                        // nothing in this loop, because "A" is handled by the next loop.
                        if (!string.IsNullOrEmpty(tag) && tag != "0" && !ObjectStoreRegexHelper.ContainsPattern(tag) && !tagsForOutput.Contains(tag)) {
                            createdOutputs[tag] = builder.AddSource(tag + ImportTagSuffix, outputObjectTypes, NoneColorModes, ColorMode.ORIGINAL, Color.Cyan, true, true, tag);
                        }
                    }
                }

                if (tagsForOutput.Any()) {
                    // Output-listed tags are filtered only for "0", not for patterns, and differ
                    // from input-derived outputs only in the flag passed to AddSource.
                    foreach (string tag in tagsForOutput.Where(t =>  t != "0").Distinct()) {
                        createdOutputs[tag] = builder.AddSource(tag + ImportTagSuffix, outputObjectTypes, NoneColorModes, ColorMode.ORIGINAL, Color.Cyan, false, true, tag);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the identifiers before and after rewriting the tags, then pairs them by tag name.
        /// For example Tags ["A","B"] with mapping {A→X} becomes ["X"], and the identifier for "A"
        /// maps to the one for "X".
        /// </summary>
        Dictionary<InputId, InputId> IImportObjectsOperation.RemapTags (Dictionary<string, string> tagMapping) {
            CreateOutputObjectIdentifiers(false, out _, out var sourceIdentifiers);

            // Tags with no mapping entry are dropped. The arrays are written directly, so an
            // all-dropped list stays an empty array instead of becoming null.
            m_settings.Tags = m_settings.Tags?.Where(tagMapping.ContainsKey).Select(tag => tagMapping[tag]).ToArray();
            m_settings.TagsForOutput = m_settings.TagsForOutput?.Where(tagMapping.ContainsKey).Select(tag => tagMapping[tag]).ToArray();

            CreateOutputObjectIdentifiers(false, out _, out var targetIdentifiers);

            var mapping = new Dictionary<InputId, InputId>();

            foreach (var sourceIdentifier in sourceIdentifiers) {
                // An output switched inactive has no identifier (null), so it has nothing to remap.
                if (sourceIdentifier.Value != null && tagMapping.TryGetValue(sourceIdentifier.Key, out var targetIdentifierKey) &&
                    targetIdentifiers.TryGetValue(targetIdentifierKey, out var targetIdentifier) && targetIdentifier != null) {
                    mapping[sourceIdentifier.Value] = targetIdentifier;
                }
            }

            // Stored output information on the port is moved from the old identifiers to the new
            // ones.
            ObjectTagIdentifierBuilder.RemapOutputInformation(OutputPorts[0], mapping);

            OnPropertyChanged("TagsForInput");
            Pipeline.NotifyOperationOutputsChanged(Adapter);

            return mapping;
        }

        /// <summary>
        /// Fails when no selection object port exists, since RunCore reads its source storage from
        /// that port.
        /// </summary>
        public override OperationResult Configure () {
            var result = base.Configure ();
            if (result.IsError)
                return result;

            if (StorageFactory.GetSelectionObjectPort (Adapter) == null)
                return OperationResult.Error ("Invalid pipeline configuration.");

            CreateOutputObjectIdentifiers(true, out var builder, out _);
            // The extent's tag list fixes the output tags that ImportObjectsCore later maps source
            // tags onto.
            OutputPorts [0].Extent.ObjectTags = builder.ToArray ();

            // Pattern tags never get their own outputs, so users are warned unless they chose
            // outputs explicitly. An all-tags pattern is excluded from the warning.
            if (TagsForOutput == null || TagsForOutput.Length == 0) {
                if (TagsForInput is { } && TagsForInput.Any (tag => !string.IsNullOrEmpty (tag) && !ObjectStoreRegexHelper.IsAllTagsPattern (tag) && ObjectStoreRegexHelper.ContainsPattern (tag)))
                    return OperationResult.Warning ("A tag with wildcard will not be provided as an individual output. Consider defining outputs manually.");
            }
            return result;
        }

        protected override OperationResult RunCore (IProgressMonitor monitor) {
            var sourceStorage = StorageFactory.GetSelectionObjectPort (Adapter).Storage as ObjectStorage;
            var result = AnalysisValidation.CheckInputStorage (sourceStorage);

            if (result.IsError)
                return result;

            var targetStorage = this.GetOutputStorage<ObjectStorage> (0);
            result = AnalysisValidation.CheckOutputStorage (targetStorage);

            if (result.IsError)
                return result;

            ImportObjects (sourceStorage, targetStorage, monitor);

            // Cancellation is checked only after the whole import returns.
            if (monitor.IsCanceled)
                return OperationResult.Canceled ();

            monitor.Done ();
            return OperationResult.Ok ();
        }

        private void ImportObjects (ObjectStorage sourceStorage, ObjectStorage targetStorage, IProgressMonitor monitor) {
            IObjectStoreFactory sourceStoreFactory;
            ScopeID sourceScopeId;

            // With no file path, the document's factory is used and is not closed here.
            if (string.IsNullOrEmpty (m_settings.ObjectFilePath)) {

                sourceStoreFactory = Site.GetObjectStoreFactory (sourceStorage.Document, false);
                sourceScopeId = sourceStorage.ScopeID;
            } else {
                sourceStoreFactory = ObjectStoreFactory.FromSQLiteFile (m_settings.ObjectFilePath);
                // The stored scope id applies only to an external file; otherwise the source
                // storage's scope is used.
                sourceScopeId = m_settings.ObjectScopeId.HasValue ? new ScopeID (m_settings.ObjectScopeId.Value) : sourceStorage.ScopeID;
            }

            try {
                ImportObjectsCore (sourceStorage, sourceStoreFactory, sourceScopeId, targetStorage, monitor);
            } finally {
                // Only a factory opened here from a file is closed and disposed, and the finally
                // block does this even when the import throws.
                if (!string.IsNullOrEmpty (m_settings.ObjectFilePath)) {
                    sourceStoreFactory.Close (false);
                    sourceStoreFactory.Dispose ();
                }
            }
        }

        private void ImportObjectsCore (ObjectStorage sourceStorage, IObjectStoreFactory sourceStoreFactory, ScopeID sourceScopeId, ObjectStorage targetStorage, IProgressMonitor monitor) {
            var sourceExtent = sourceStorage.Extent;
            var selection = sourceExtent.ToSelection ();
            var targetExtent = targetStorage.Extent;
            var targetScopeId = targetStorage.ScopeID;

            using (var sourceStore = sourceStoreFactory.CreateStore ()) {
                // Null means all tags are copied. Otherwise patterns are resolved against the
                // source store into concrete tag names.
                string [] sourceObjectTags = ObjectStoreRegexHelper.ContainsAllTags(TagsForInput) ? null : ObjectStoreRegexHelper.GetTagsMatching(sourceStore, TagsForInput, sourceScopeId).Select(tag => tag.Name).ToArray();
                // If no source tag matches, the import finishes with no objects created and
                // nothing added to the target.
                if (sourceObjectTags is not null && !sourceObjectTags.Any ()) {
                    // completed early since no tags found in source
                    monitor.Done ();
                    return;
                }

                ImportObjectTransform objectTransform;
                if (UseLegacy) {
                    var tagsToRemove = new HashSet<string> ();
                    // Legacy mode removes matching tags only when tags are copied at all.
                    if (m_settings.CopyTags && TagsToRemove is not null && TagsToRemove.Length != 0 ) {
                        tagsToRemove.UnionWith (ObjectStoreRegexHelper.GetTagsMatching(sourceStore, TagsToRemove, sourceScopeId)?.Select (tag => tag.Name));
                    }

                    objectTransform = new ImportObjectTransform (this, targetScopeId, m_settings.CopyTags, tagsToRemove);
                } else {
                    // Skips the first, all-objects entry and maps each source tag to its output
                    // name, for example "A" to "A - Imported". ToDictionary would throw on a
                    // repeated source tag, but CreateOutputObjectIdentifiers adds each tag at most
                    // once.
                    var mapping = targetExtent.ObjectTags.Skip (1).ToDictionary (tag => tag.SourceObjectTag, tag => tag.Name);
                    objectTransform = new ImportObjectTransform (this, targetScopeId, mapping);
                }

                // Source and target origins come from each extent's cropped bounds.
                objectTransform.SourceX = sourceExtent.CroppedBounds.X1;
                objectTransform.SourceY = sourceExtent.CroppedBounds.Y1;
                objectTransform.SourceZ = sourceExtent.CroppedBounds.Z1;

                objectTransform.TargetX = targetExtent.CroppedBounds.X1;
                objectTransform.TargetY = targetExtent.CroppedBounds.Y1;
                objectTransform.TargetZ = targetExtent.CroppedBounds.Z1;
                // The time shift is the source start minus the target start; for example T1 values
                // of 5 and 2 give 3.
                objectTransform.OffsetT = sourceExtent.CroppedBounds.T1 - targetExtent.CroppedBounds.T1;

                // The transform stores the reciprocal of the target zoom, so a zoom of 2 becomes
                // 0.5; unzoomed targets use 1.
                if (targetExtent.IsZoomed) {
                    objectTransform.ZoomX = 1 / targetExtent.ZoomX;
                    objectTransform.ZoomY = 1 / targetExtent.ZoomY;
                    objectTransform.ZoomZ = 1 / targetExtent.ZoomZ;
                } else {
                    objectTransform.ZoomX = 1;
                    objectTransform.ZoomY = 1;
                    objectTransform.ZoomZ = 1;
                }

                long[] createdIds;
                // Copied objects are written under the first output tag, the adapter-named output
                // holding all objects.
                using (var helper = new CopyAnalysisObjectHelper (targetStorage, objectTransform, targetStorage.Extent.ObjectTags.First ())) {
                    // The feature store and features helper are only created when stored features
                    // are copied; otherwise both are null and the using blocks skip disposal.
                    using (var featureStore = CopyStoredFeatures ? targetStorage.Factory.CreateStore () : null) {
                        using (var featuresHelper = CopyStoredFeatures ? new CopyStoredFeaturesHelper (sourceStore, targetStorage.Factory, featureStore, targetStorage.Document, true) : null) {
                            // Two progress units when features exist, one otherwise; each step
                            // below consumes one through its SubProgressMonitor.
                            monitor.BeginTask (featuresHelper is { HasFeatures: true } ? 2 : 1);
                            monitor.Task = "Importing";
                            helper.CopyCompartments = m_settings.CopyCompartments;
                            helper.CopyFrom (sourceStore, sourceScopeId, sourceObjectTags, selection.Bounds, new SubProgressMonitor (monitor, 1));
                            if (featuresHelper is { HasFeatures: true }) {
                                monitor.Task = "Copy Stored Features";
                                // Needs the original-to-copy id map that CopyFrom filled, so this
                                // must run after the object copy.
                                featuresHelper.CopyFeatures (helper.OriginalToCopyMap, new SubProgressMonitor (monitor, 1));
                            }
                            // The created ids are read while the helpers are still alive, before
                            // their using blocks dispose them.
                            createdIds = helper.GetCreatedIds ();
                        }
                    }
                }

                monitor.Done ();
                // Created objects are registered as owned by the target storage, and only when at
                // least one was created.
                if (createdIds.Length > 0) {
                    targetStorage.AddOwned (createdIds, true);
                }
            }
        }
    }

    [Obfuscation]
    class ImportObjectSettings {
        /// <summary>
        /// The default imports all tags ("*") and copies neither compartments nor stored features.
        /// </summary>
        public static ImportObjectSettings CreateDefault () {
            ImportObjectSettings settings = new ImportObjectSettings ();
            settings.Tags = new [] { "*" };
            settings.CopyCompartments = false;
            settings.CopyStoredFeatures = false;
            settings.TagsForOutput = null;
            settings.ObjectFilePath = null;
            settings.ObjectScopeId = null;
            return settings;
        }

        /// <summary>
        /// The legacy default copies tags and compartments and removes no tags.
        /// </summary>
        public static ImportObjectSettings CreateLegacyDefault () {
            ImportObjectSettings settings = new ImportObjectSettings ();
            settings.Tags = new [] { "*" };
            settings.CopyTags = true;
            settings.CopyCompartments = true;
            settings.TagsToRemove = null;
            settings.ObjectFilePath = null;
            settings.ObjectScopeId = null;
            return settings;
        }
        
        public string [] Tags;
        public bool CopyCompartments;
        public bool CopyStoredFeatures;
        public string [] TagsForOutput;
        public bool CopyTags;
        public string [] TagsToRemove;
        /// <summary>
        /// Null values are left out of the JSON, so default settings save without a path or scope.
        /// </summary>
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)] 
        public string ObjectFilePath;
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)] 
        public long? ObjectScopeId;
    }
}
