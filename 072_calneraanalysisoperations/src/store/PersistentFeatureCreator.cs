using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.core;

using calnera.ImageAbstraction;

using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.store
{
    /// <summary>
    /// Creates persistent features on the basis of the given input objects and
    /// the given features.
    /// </summary>
    internal class PersistentFeatureCreator
    {
        public PersistentFeatureCreator(
            IFeatureRegistry featureRegistry,
            Func<IObjectStoreCommands, IPersistentFeatureCommands> persistentFeatureOperationsFactory)
        {
            this.featureRegistry = featureRegistry;
            this.persistentFeatureOperationsFactory = persistentFeatureOperationsFactory;
        }

        /// <summary>
        /// Creates persistent features.
        /// </summary>
        /// <param name="objectStorage">Input object storage.</param>
        /// <param name="features">Features for which a persistent feature should be created.</param>
        /// <param name="objectTagName">Object tag.</param>
        /// <param name="monitor">Monitor to report progress to.</param>
        public void CreatePersistentFeatures(ObjectStorage objectStorage, IReadOnlyList<FeatureMemberReference> features, string objectTagName, IProgressMonitor monitor)
        {
            using (var store = objectStorage.Factory.CreateStore())
            using (var commands = store.CreateCommands())
            {
                var objectIds = GetObjectIds(store, objectTagName, objectStorage.ScopeID);

                // Groups the requested members by feature source, e.g. [(A,x),(B,y),(A,z)] becomes
                // {A:[x,z], B:[y]}. Duplicate member names within a source are kept.
                var featureNamesByDescriptorId = features.GroupBy(
                        static f => f.FeatureDescriptorId,
                        static f => f.FeatureMemberName,
                        static (descriptorId, featureNames) => new { DescriptorId = descriptorId, FeatureNames = featureNames.ToList() })
                    .ToDictionary(f => f.DescriptorId, f => f.FeatureNames);

                // Nothing is written when the tag has no objects or no features were requested. In
                // that case the tag is not changed and no persistent feature ID is created.
                if (!objectIds.Any() || !featureNamesByDescriptorId.Any())
                {
                    return;
                }

                // The commands object created for this store is passed into the factory, so all
                // persistent writes go through the same command scope.
                StoreFeaturesAsPersistentFeatures(
                    objectStorage, objectIds, featureNamesByDescriptorId, persistentFeatureOperationsFactory(commands), monitor, objectTagName);
            }
        }

        /// <summary>
        /// Order matters: the persistent descriptor and its ID must exist before the ID can be
        /// linked to the tag, and values are saved only after that.
        /// </summary>
        private void StoreFeaturesAsPersistentFeatures(ObjectStorage inputStorage, IReadOnlyCollection<long> objectIds, IReadOnlyDictionary<string, List<string>> featureNamesByDescriptorId, IPersistentFeatureCommands featureCommands, IProgressMonitor monitor, string objectTagName)
        {
            var featureDescriptors = featureNamesByDescriptorId.Select(f => featureRegistry.GetFeatureDescriptor(f.Key)).ToList();

            var persistentFeatureInfo = StorePersistentFeatureInfo(featureDescriptors, featureNamesByDescriptorId, featureCommands, objectTagName);
            StorePersistentFeatureIdsAtTag(inputStorage, persistentFeatureInfo, featureCommands, objectTagName);

            // The feature context is opened read-only. It is used only to compute source values,
            // and all writes go through featureCommands.
            using (var featureContext = FeatureContextFactory.ForDocument(inputStorage.Document, featureRegistry.StorageProvider, readOnly: true, featureDescriptors))
            {
                // The per-source name lists are rekeyed from descriptor ID to descriptor object,
                // because the index mapping is built from the descriptors themselves.
                StorePersistentFeatureValues(objectIds, persistentFeatureInfo, featureContext, featureDescriptors.ToDictionary(descriptor => descriptor, descriptor => featureNamesByDescriptorId[descriptor.Id]), featureCommands, monitor);
            }
        }

        private static void StorePersistentFeatureValues(
            IReadOnlyCollection<long> objectIds,
            PersistentFeatureInfo persistentFeatureInfo,
            IFeatureContext featureContext,
            IReadOnlyDictionary<IFeatureDescriptor<IFeature>, List<string>> featureNamesByDescriptor,
            IPersistentFeatureValueCommands featureCommands,
            IProgressMonitor monitor)
        {
            var objectCount = objectIds.Count;
            // One progress unit per object. Cancellation is checked only after an object's values
            // are saved, so a cancel leaves earlier objects already stored.
            monitor.BeginTask(objectCount);

            var featureDefinitionToIndexMapping = persistentFeatureInfo.Descriptor.GetFeatureDefinitionToIndexMapping();
            // Built once and reused for every object, because computing the mapping is costly.
            var featureDescriptorToFeatureIndexMapping = GetDescriptorToFeatureIndexMapping(featureNamesByDescriptor, featureDefinitionToIndexMapping);

            foreach (var objectId in objectIds)
            {
                // A new feature is made for each object, so no values carry over from the previous
                // object.
                var feature = persistentFeatureInfo.Descriptor.CreateFeature();
                feature.UpdateValuesFromFeatureDescriptors(featureDescriptorToFeatureIndexMapping, featureContext, objectId);

                // Values are written in the descriptor's member order, which is the order of the
                // parameter values.
                featureCommands.SavePersistentValue(objectId, persistentFeatureInfo, GetFeatureValues(persistentFeatureInfo.Descriptor.GetFeatureMemberInfos(), feature));

                monitor.Worked();
                monitor.Token.ThrowIfCancellationRequested();
            }

            monitor.Done();
        }

        /// <summary>
        /// For every features that should be persisted we have to calculate the feature
        /// values in the feature source. Those feature values are linked by the feature
        /// member name and the feature index. The persistent feature descriptor also has
        /// those information, but here we use the feature index to address the persistent features.
        /// Therefore we have to match those two entities. Here we create a dictionary that maps
        /// the feature descriptor and the feature index to the feature index used in the
        /// persistent feature descriptor.
        /// </summary>
        /// <remarks>
        /// Call this method once because this operation is very time consuming. After calculating
        /// the mapping it can be reused for every object.
        /// </remarks>
        private static Dictionary<IFeatureDescriptor<IFeature>, Dictionary<(int, ValueDataType), IReadOnlyList<int>>> GetDescriptorToFeatureIndexMapping(
            IReadOnlyDictionary<IFeatureDescriptor<IFeature>, List<string>> featureNamesByDescriptor,
            Dictionary<FeatureMemberReference, List<int>> persistentFeatureInfos)
        {
            return featureNamesByDescriptor.ToDictionary(
                static f => f.Key,
                f =>
                {
                    Dictionary<(int, ValueDataType), IReadOnlyList<int>> mapping = new Dictionary<(int, ValueDataType), IReadOnlyList<int>>();
                    // Only the members requested for this source are mapped. Members with no
                    // matching persistent entry are left out of the mapping.
                    foreach (var info in f.Key.GetFeatureMemberInfos().Where(info => f.Value.Contains(info.Name)))
                    {
                        FeatureMemberReference featureDefinition = new FeatureMemberReference(f.Key.Id, info.Name);
                        if (persistentFeatureInfos.TryGetValue(featureDefinition, out var indices))
                        {
                            // A source member can map to several persistent indices when the same
                            // name was requested more than once.
                            mapping[(info.Index, info.ValueDataType)] = indices;
                        }
                    }

                    return mapping;
                });
        }

        private static List<object> GetFeatureValues(IReadOnlyList<FeatureMemberInfo> featureMemberInfos, IFeature feature)
        {
            var featureValues = new List<object>();
            foreach (var info in featureMemberInfos)
            {
                // Every integer type, including UInt16Array, is read back as Int64. Unknown and
                // unlisted types fall back to a string value.
                switch (info.ValueDataType)
                {
                    case ValueDataType.Double:
                        featureValues.Add(feature.GetDoubleValue(info.Index));
                        break;
                    case ValueDataType.Int16:
                    case ValueDataType.Int32:
                    case ValueDataType.Id:
                    case ValueDataType.UInt32:
                    case ValueDataType.UInt64:
                    case ValueDataType.Int64:
                        featureValues.Add(feature.GetInt64Value(info.Index));
                        break;
                    case ValueDataType.Undefined:
                    case ValueDataType.String:
                    default:
                        featureValues.Add(feature.GetStringValue(info.Index));
                        break;
                }
            }

            return featureValues;
        }

        private static PersistentFeatureInfo StorePersistentFeatureInfo(List<IFeatureDescriptor<IFeature>> featureDescriptors, IReadOnlyDictionary<string, List<string>> featureNamesByDescriptorId, IPersistentFeatureGeneralCommands featureGeneralCommands, string objectTagName)
        {
            var orderedPersistedFeatureMemberReferences = CreatePersistedFeatureParameterValues(featureDescriptors, featureNamesByDescriptorId);

            var descriptor = new PersistentFeatureDescriptor
            (
                parameter: new PersistentFeatureParameter()
                {
                    Identifier = PersistentFeatureParameter.CreateIdentifier(orderedPersistedFeatureMemberReferences),
                    Name = objectTagName,
                    Values = orderedPersistedFeatureMemberReferences
                }
            );

            // Creates one nullable slot per persisted value before an ID is assigned.
            // EnsurePersistentFeatureId is expected to fill ID, which is checked when it is linked
            // to the tag.
            var persistentFeatureInfo = new PersistentFeatureInfo(descriptor, new double?[descriptor.ValueCount]);
            featureGeneralCommands.EnsurePersistentFeatureId(persistentFeatureInfo);

            return persistentFeatureInfo;
        }

        private void StorePersistentFeatureIdsAtTag(ObjectStorage inputStorage, PersistentFeatureInfo persistentFeatureInfo, IPersistentFeatureGeneralCommands featureGeneralCommands, string objectTagName)
        {
            using (var commands = inputStorage.Factory.CreateCommands())
            {
                // Load tag data and store persistent feature ID.
                var objectTag = commands.GetTag(objectTagName, inputStorage.ScopeID);
                if (objectTag == null)
                { throw new InvalidOperationException($"Cannot find the tag with name {objectTagName} and scopeId {inputStorage.Scope.NumericId}."); }

                var tagData = new TagData(objectTag.Data);
                if (!persistentFeatureInfo.ID.HasValue)
                { throw new InvalidOperationException($"Cannot add persistent features to tag {objectTag.Name} because it is missing an ID."); }

                // Union keeps the ID list free of duplicates, so running this again for the same
                // descriptor does not add the ID twice.
                tagData.PersistentFeatureIds = tagData.PersistentFeatureIds.Union([persistentFeatureInfo.ID.Value]).ToArray();

                featureGeneralCommands.UpdateTagData(objectTag.Id, tagData);
            }
        }

        private long[] GetObjectIds(IObjectStore inputStore, string objectTagName, ScopeID scopeId)
        {
            var selection = new FindObjectIdSelection
            {
                ScopeId = scopeId,
                Tags = [objectTagName],
            };

            return inputStore.FindObjectIds(selection).ToArray();
        }

        private static PersistentFeatureParameterValue[] CreatePersistedFeatureParameterValues(List<IFeatureDescriptor<IFeature>> featureDescriptors, IReadOnlyDictionary<string, List<string>> featureNamesByDescriptorId)
        {
            // The output order is descriptor order first, then the requested member order within
            // each descriptor. The persisted value indices follow this order, and the identifier
            // is built from it.
            return featureDescriptors.Select(featureDescriptor => featureNamesByDescriptorId[featureDescriptor.Id].Select(featureName =>
            {
                var featureInfo = featureDescriptor.GetFeatureInfoForFeatureMember(featureName);
                return new PersistentFeatureParameterValue
                {
                    FeatureDescriptorId = featureDescriptor.Id,
                    FeatureDescriptorName = featureDescriptor.Name,
                    FeatureMemberName = featureName,
                    FeatureMemberDescription = featureInfo.Description,
                    DataType = featureInfo.ValueDataType,
                    Unit = featureInfo.MeasureInfo.BaseUnit.Name
                };
            })
            .ToArray()).SelectMany(v => v).ToArray();
        }

        private readonly IFeatureRegistry featureRegistry;
        private readonly Func<IObjectStoreCommands, IPersistentFeatureCommands> persistentFeatureOperationsFactory;
    }

    public static class PersistentFeatureDescriptorExtensions
    {
        /// <summary>
        /// Maps each <see cref="FeatureMemberReference"/> defined in the <paramref name="self"/> to its associated
        /// persisted feature indices.
        /// </summary>
        /// <remarks>
        /// Every feature source can have their own unit based feature member ordering. To adhere to the ordering required
        /// by the persistent feature, we have to map the existing features to the persisted ones.
        /// </remarks>
        public static Dictionary<FeatureMemberReference, List<int>> GetFeatureDefinitionToIndexMapping(this IPersistentFeatureDescriptor self)
        {
            // Flat position in the parameter values becomes the persisted index, e.g. values
            // [(A,x),(B,y),(A,x)] give {(A,x):[0,2], (B,y):[1]}. The cast assumes Parameter is a
            // PersistentFeatureParameter.
            return (self.Parameter as PersistentFeatureParameter).Values.Select((value, index) => (new FeatureMemberReference(value.FeatureDescriptorId, value.FeatureMemberName), index)).GroupBy(info => info.Item1, info => info.index, (featureDefinition, indices) => (featureDefinition, indices.ToList())).ToDictionary(
                static f => f.featureDefinition,
                static f => f.Item2);
        }
    }
}
