/*
 * A pipeline operation that writes per-tag summary statistics of chosen object features into an
 * aggregation store. The store is a REST endpoint, an external file or the document. Configure
 * first rebuilds the input connections from the configured features, then checks that every
 * referenced tag and feature still resolves. Run resolves the features, builds a run and a region
 * from the pipeline, document and well metadata, and prepares the store. For each tag it then adds
 * statistics for numeric members and an optional object count. The ids of the written run and
 * region are kept so that a reverting Reset can remove that region again.
 */
using calnera.analysis;

using calnera.analysis.core;

using calnera.analysis.design;

using calnera.ImageAbstraction;

using calnera.objectstore;

using calnera.objectstore.aggregation;

using calnera.objectstore.features;

using calnera.objectstore.features.aggregation;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.Linq;

using System.Xml;

namespace calnera.analysisoperations.aggregatefeatures {
    [OperationAttribute("calnera.analysis.store.AggregateFeatures", Name = "Aggregate Features", AllowMultiple = false, CategoryId = "operation.category.export", HelpId = 1091)]
    public class AggregateFeaturesOperation: Operation, IFeatureMemberReferenceOperation, IFeatureOperation {
        /// <summary>
        /// Holds all persisted configuration; the public properties read and write it directly, and
        /// LoadJsonSettings replaces the whole object.
        /// </summary>
        private AggregateFeaturesSettings m_settings;
        /// <summary>
        /// The run and region ids from the last Run, kept only when the storage could remove
        /// regions; both null means Reset has nothing to undo.
        /// </summary>
        private long? m_runId;
        private long? m_regionId;
        public const string Id = "calnera.analysis.store.AggregateFeatures";
        public AggregateFeaturesOperation(OperationDescriptor descriptor) : base(descriptor) {
            m_settings = new AggregateFeaturesSettings();
            // The port may stay unconnected; Run then finishes with Ok and writes nothing.
            CreateInputPort("Objects", StorageType.Objects).MustBeConnected = false;
        }
        public InputId[] Inputs { get {
            return GetPrimaryInputPort().ObjectTags;
        } set {
            // The comparison ignores order, so assigning the same tags reordered, e.g. [A, B] over
            // [B, A], skips the reconnect.
            if (InputId.AreEqualIgnoreOrder(value, Inputs)) {
                return;
            }
            GetPrimaryInputPort().SetConnection(value, true);
        } }
        public AggregateFeatureInfo[] Features { get {
            return m_settings.AggregationFeatures;
        } set {
            // This is a reference comparison: a new array with identical contents still raises the
            // change notification, while editing the current array in place does not.
            if (m_settings.AggregationFeatures != value) {
                m_settings.AggregationFeatures = value;
                OnPropertyChanged(nameof(Features));
            }
        } }
        public string RunIdentifier { get {
            return m_settings.RunIdentifier;
        } set {
            if (m_settings.RunIdentifier != value) {
                m_settings.RunIdentifier = value;
                OnPropertyChanged(nameof(RunIdentifier));
            }
        } }
        public string RunConfiguration { get {
            return m_settings.RunConfiguration;
        } set {
            if (m_settings.RunConfiguration != value) {
                m_settings.RunConfiguration = value;
                OnPropertyChanged(nameof(RunConfiguration));
            }
        } }
        public string RestURL { get {
            return m_settings.RestURL;
        } set {
            if (m_settings.RestURL != value) {
                m_settings.RestURL = value;
                OnPropertyChanged(nameof(RestURL));
            }
        } }
        public string ExternalFile { get {
            return m_settings.ExternalFile;
        } set {
            if (m_settings.ExternalFile != value) {
                m_settings.ExternalFile = value;
                OnPropertyChanged(nameof(ExternalFile));
            }
        } }
        public override OperationResult Configure() {
            // Runs before base.Configure so the port connections match the current feature list
            // when the base validation runs.
            UpdateInputs();
            OperationResult operationResult = base.Configure();
            if (operationResult.IsError) {
                return operationResult;
            }
            // An empty selection is only a warning, because the operation can run without writing
            // anything.
            if (Features == null || Features.Length <= 0) {
                return operationResult + OperationResult.Warning("No feature is selected for aggregation, nothing will be saved in the aggregation store.");
            }
            // UpdateInputs just limited Inputs to available tags, so a feature whose tag no longer
            // exists is missing here. Example: features use tags A and B, only A is available, {A}
            // is no superset of {A, B}, and the result is an error.
            HashSet<string> hashSet = Inputs.Select((InputId x) => {
                return x.Id;
            }).ToHashSet<string>();
            IEnumerable<string> enumerable = (from f in Features select f?.Tag?.Id).Distinct();
            if (!hashSet.IsSupersetOf(enumerable)) {
                return operationResult + OperationResult.Error("Some of the configured object tags are not available anymore.", AnalysisEventIds.OperationsObjects_AggregateFeatureConfigFailed);
            }
            List<ResolvedAggregateFeatureInfo> list;
            // Only success matters here; the resolved list is discarded and rebuilt in Run.
            if (!TryResolveFeatureInfo(Features, out list)) {
                return operationResult + OperationResult.Error("Unknown or invalid aggregation feature.", AnalysisEventIds.OperationsObjects_AggregateFeatureConfigFailed);
            }
            return operationResult;
        }
        public override OperationResult Run(IProgressMonitor monitor) {
            ObjectStorage inputStorage = GetInputStorage<ObjectStorage>(0);
            // No connected tags ends the run as finished and successful, and this is checked
            // before the storage null check.
            if (!(GetPrimaryInputPort().ObjectTags?.Length > 0)) {
                monitor.Done();
                return OperationResult.Ok();
            }
            if (inputStorage == null) {
                return OperationResult.Error("Invalid storage configuration");
            }
            ScopeID scopeId = inputStorage.ScopeID;
            string scopeName = inputStorage.Scope.Id;
            // A negative scope id is treated as having no image set to aggregate.
            if (scopeId.Value < 0) {
                return OperationResult.Error("No image set available");
            }
            if (Features == null || Features.Length <= 0) {
                return OperationResult.Warning("No features selected for aggregation.");
            }
            IObjectStoreFactory objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(inputStorage.Document, true);
            if (objectStoreFactory == null) {
                return OperationResult.Error("Could not get object store.");
            }
            List<ResolvedAggregateFeatureInfo> list;
            if (!TryResolveFeatureInfo(Features, out list)) {
                return OperationResult.Error("Unknown or invalid aggregation feature.");
            }
            // Unless overridden in settings, the identifier is the pipeline id and the
            // configuration a hash of the pipeline, so repeated runs of an unchanged pipeline get
            // equal values.
            string text = (m_settings.RunIdentifier ?? base.Pipeline.Id);
            if (text == null) {
                return OperationResult.Error("Pipeline must have valid Id.");
            }
            string runConfiguration = (m_settings.RunConfiguration ?? PipelineConfigurationHash.Create(base.Pipeline, null));
            var aggregationRun = new AggregationRun {
                Identifier = text,
                Configuration = runConfiguration,
                Setup = base.Pipeline.HcaSetup
            };


            // Region metadata. The well entries are added only when both a well plate and a
            // matching well are found; FileName and ImageSetName are always set.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Well metadata comes from output 1 of the pipeline's selection operation, not from
            // the input storage's scope.
            VoxelStorage outputStorage = base.Pipeline.GetSelectionOperation().GetOutputStorage<VoxelStorage>(1);
            IWellPlateDescriptor wellPlate = outputStorage.Document.ImageContainer.WellPlate;
            if (wellPlate != null) {
                WellDescriptor well = wellPlate.GetWell(outputStorage.Scope.Id);
                if (well != null) {
                    WellPos position = well.Position;
                    dictionary["Well"] = position.WellName;
                    dictionary["Field"] = position.FieldName;
                    dictionary["PlateId"] = well.PlateId;
                    // Formatted as row then column, e.g. row 2 and column 5 give "2, 5".
                    dictionary["StagePosition"] = $"{position.Row}, {position.Column}";
                    dictionary["ImageType"] = position.GetImageAndProjectType();
                }
            }
            
            dictionary["FileName"] = inputStorage.Document.FilePath;
            dictionary["ImageSetName"] = outputStorage.Scope.Name;
            var region = AggregationRegionFactory.Create(aggregationRun, inputStorage.Document.FilePath, scopeName, dictionary);
            HashSet<AggregationFeature> aggregationFeatures = (from x in list
                select x.ToAggregationFeature()).ToHashSet<AggregationFeature>();
            // Maps a descriptor id and member name back to the prepared AggregationFeature. First
            // throws if nothing matches, so every statistic must come from a resolved feature.
            AggregationFeature getAggregationFeature(string featureId, string value) {
                return aggregationFeatures.First((AggregationFeature f) => {
                    return f.Identifier == featureId && f.Value == value;
                });
            }
            using (IAggregationStorage aggregationStorage = CreateAggregationStorage(inputStorage)) {
                // The region and all features are handed to the storage before any statistics are
                // added.
                aggregationStorage.Prepare(region, aggregationFeatures);
                // The ids are recorded only when the storage can remove regions, so Reset attempts
                // removal only where it is supported.
                if (aggregationStorage.SupportRemoveRegion) {
                    m_runId = aggregationRun.Id;
                    m_regionId = region.Id;
                } else {
                    m_runId = null;
                    m_regionId = null;
                }
                bool? removeOldRuns = m_settings.RemoveOldRuns;
                // An unset RemoveOldRuns counts as false.
                if (removeOldRuns.GetValueOrDefault()) {
                    aggregationStorage.RemoveOldRuns(aggregationRun);
                }
                using (IObjectStore objectStore = objectStoreFactory.CreateStore()) {
                    IFeatureContextFactory factory = FeatureContextFactory.GetFactory(inputStorage.Document, true);
                    // Grouping by tag name means object ids are looked up once per tag and shared
                    // by all of that tag's features.
                    foreach (IGrouping<string, ResolvedAggregateFeatureInfo> t in list.GroupBy((ResolvedAggregateFeatureInfo f) => {
                        return f.TagName;
                    })) {
                        // Cancellation is checked between tags. Returning here disposes both
                        // stores and skips RaiseAggregationStoreChanged, while statistics already
                        // added for earlier tags stay in the storage.
                        if (monitor.IsCanceled) {
                            return OperationResult.Canceled();
                        }
                        string key = t.Key;
                        // Only numeric features go to the statistics calculator; count features
                        // are written separately below.
                        ResolvedAggregateFeatureInfo[] array = (from x in t
                            where x.IsNumericFeature
                            select x).ToArray();
                        FindObjectIdSelection selection = new()
                        {
                            ScopeId = scopeId,
                            Tags = new string[1] { key },
                            ObjectTypes = ObjectTypes.GetAll()
                        };
                        // All object types carrying this tag in the current scope; the array
                        // length is the object count.
                        long[] array2 = objectStore.FindObjectIds(selection).ToArray();
                        foreach (FeatureStatistics statistics in StatisticsCalculator.Run(factory, from x in array
                            select x.ToDescriptorWithIndex(), array2, monitor)) {
                            // Each result is matched to its aggregation feature by descriptor id
                            // and the member name at its ValueIndex.
                            AggregationFeature aggregationFeature = getAggregationFeature(statistics.Descriptor.Id, statistics.Descriptor.GetMemberName(statistics.ValueIndex));
                            AggregationStatistics aggregationStatistics = statistics.ToAggregationStatistics(aggregationRun, region, aggregationFeature, key);
                            aggregationStorage.AddOrUpdateStatistics(aggregationStatistics);
                        }
                        // Only the first count feature of a tag is written; further count features
                        // in the same group are ignored.
                        ResolvedAggregateFeatureInfo resolvedAggregateFeatureInfo = t.FirstOrDefault((ResolvedAggregateFeatureInfo f) => {
                            return f.IsCountFeature;
                        });
                        if (resolvedAggregateFeatureInfo != null) {
                            AggregationFeature aggregationFeature2 = getAggregationFeature(resolvedAggregateFeatureInfo.Descriptor.Id, resolvedAggregateFeatureInfo.ValueName);
                            // Each object counts as the value 1, so min, max and mean are 1 and
                            // the variance numerator is 0. With 37 objects, Count and Sum are 37;
                            // with none, both are 0 while min, max and mean stay 1.
                            AggregationStatistics aggregationStatistics2 = new() {
                                Feature = aggregationFeature2,
                                Region = region,
                                Tag = key,
                                Count = array2.Length,
                                Min = 1.0,
                                Max = 1.0,
                                Mean = 1.0,
                                Sum = (array2.Length),
                                VarianceNumerator = 0.0
                            };
                            aggregationStorage.AddOrUpdateStatistics(aggregationStatistics2);
                        }
                    }
                    // Listeners are notified once, after all tags have been written.
                    aggregationStorage.RaiseAggregationStoreChanged(inputStorage.Document, aggregationRun.Id, region.Id);
                    // Cancellation during the last tag's statistics still returns Canceled, even
                    // though its data was written.
                    return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
                }
            }
        }
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) {
            // Replaces the settings wholesale, with the factory supplying a fresh default settings
            // object.
            m_settings = LoadJsonSettings(json, errorHandler, () => {
                return new AggregateFeaturesSettings();
            });
        }
        public override void SaveSettings(XmlElement element, SerializationContext context) {
            // The settings are serialized with Newtonsoft.Json as the element's inner text.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }
        public override void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor) {
            // The storage is recreated from the current settings, so removal targets whatever
            // store RestURL or ExternalFile select at reset time. The base Reset runs in every
            // case.
            if (revertChanges && m_runId.HasValue && m_regionId.HasValue) {
                ObjectStorage inputStorage = GetInputStorage<ObjectStorage>(0);
                using (IAggregationStorage aggregationStorage = CreateAggregationStorage(inputStorage)) {
                    aggregationStorage.RemoveRegion(m_regionId.Value);
                    aggregationStorage.RaiseAggregationStoreChanged(inputStorage.Document, m_runId.Value, m_regionId.Value);
                    m_runId = null;
                    m_regionId = null;
                }
            }
            base.Reset(revertChanges, saveChanges, monitor);
        }
        /// <summary>
        /// Resolves each entry to a registered descriptor and member. Null entries are skipped. An
        /// unknown feature id, null Value, unknown member or missing tag name sets the result to
        /// false, but the loop continues so valid entries are still added. An empty input returns
        /// true with an empty list.
        /// </summary>
        private bool TryResolveFeatureInfo(IEnumerable<AggregateFeatureInfo> aggregateFeatureInfo, out List<ResolvedAggregateFeatureInfo> resolved) {
            bool result = true;
            resolved = new List<ResolvedAggregateFeatureInfo>();
            IFeatureRegistry instance = FeatureRegistry.Instance;
            foreach (AggregateFeatureInfo item in aggregateFeatureInfo) {
                if (item == null) {
                    continue;
                }
                IFeatureDescriptor<IFeature> featureDescriptor = instance.GetFeatureDescriptor(item.FeatureId);
                if (featureDescriptor == null) {
                    result = false;
                } else if (item.Value == null) {
                    result = false;
                } else {
                    FeatureMemberInfo featureInfoForFeatureMember = featureDescriptor.GetFeatureInfoForFeatureMember(item.Value);
                    if (featureInfoForFeatureMember == null) {
                        result = false;
                    } else if (item.Tag?.Name == null) {
                        result = false;
                    } else {
                        ResolvedAggregateFeatureInfo resolvedAggregateFeatureInfo = new() {
                            TagName = item.Tag.Name,
                            Descriptor = featureDescriptor,
                            ValueName = featureInfoForFeatureMember.Name,
                            ValueIndex = featureInfoForFeatureMember.Index
                        };
                        resolved.Add(resolvedAggregateFeatureInfo);
                    }
                }
            }
            return result;
        }
        private void UpdateInputs() {
            // ToDictionary throws if two available tags share an Id.
            Dictionary<string, ObjectTagIdentifier> availableInputsByTag = StorageFactory.FindObjectTags(GetPrimaryInputPort()).ToDictionary((ObjectTagIdentifier tag) => {
                    return tag.Id;
                }, (ObjectTagIdentifier tag) => {
                    return tag;
                });
            // Null Features is treated as empty, which leaves Inputs empty. Duplicate tags are
            // removed using ObjectTagInfo's default equality.
            IEnumerable<ObjectTagInfo> enumerable = (from f in Features ?? Array.Empty<AggregateFeatureInfo>()
                select f?.Tag).Distinct();
            // Tags that are null or no longer available on the port are dropped here; Configure
            // reports them afterwards through its superset check.
            Inputs = (from tag in enumerable
                where tag != null && availableInputsByTag.ContainsKey(tag.Id)
                select (InputId)availableInputsByTag[tag.Id]).ToArray();
        }
        private IAggregationStorage CreateAggregationStorage(ObjectStorage inputStorage) {
            // The storage is chosen by priority: a non-empty RestURL wins, then a non-empty
            // ExternalFile, and otherwise the document itself.
            if (!string.IsNullOrEmpty(m_settings.RestURL)) {
                return AggregationStorages.ForRestAPI(m_settings.RestURL);
            }
            if (!string.IsNullOrEmpty(m_settings.ExternalFile)) {
                return AggregationStorages.ForFile(m_settings.ExternalFile);
            }
            return AggregationStorages.ForDocument(inputStorage.Document);
        }
        public IEnumerable<FeatureMemberReference> GetFeatureMemberReferences() {
            AggregateFeatureInfo[] features = Features;
            // Entries with a null id or value are skipped and duplicates removed; a null Features
            // array gives an empty sequence, never null.
            return ((features != null) ? (from f in features where f?.FeatureId != null && f.Value != null select f).Select(delegate(AggregateFeatureInfo f) {
                return new FeatureMemberReference(f.FeatureId, f.Value);
            }).Distinct() : null) ?? Array.Empty<FeatureMemberReference>();
        }
        public IEnumerable<string> GetFeatureIds() {
            AggregateFeatureInfo[] features = Features;
            // Null entries and null ids are skipped; a null Features array yields an empty
            // sequence.
            return ((features != null) ? (from f in features where f?.FeatureId != null select f.FeatureId).Distinct() : null) ?? Array.Empty<string>();
        }
        public void UpdateFeatures(Dictionary<string, string> featureMapping) {
            var features = Features;
            if (features != null) {
                // Ids found in the mapping get a new record with the same tag and value; other
                // entries are kept as they are. A new array is always assigned, so the setter
                // raises a change notification even when no id was mapped.
                Features = (from f in features
                    select f?.FeatureId == null ? f : (featureMapping.TryGetValue(f.FeatureId, out string text) ? new AggregateFeatureInfo {
                        FeatureId = text,
                        Value = f.Value,
                        Tag = f.Tag
                    } : f)).ToArray();
            }
        }
    }
}
