/*
 * Remaps a pipeline's image channels to new source indices and keeps its channel-bound features
 * consistent with them. GetOperationsByChannels reads a pipeline and groups its operations by the
 * source channel index they read, either through voxel input ports or through channel features.
 * The two entry points take XML, mapped by channel name, or an XML string, mapped by index. They
 * load it into a Pipeline, call RemapChannels and serialize the result again. RemapChannels
 * redirects input connections through the selection operation and the voxel result operation, then
 * builds a feature id mapping with the two UpdateFeatureMapping overloads, which register new
 * descriptors in the shared FeatureRegistry.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.ImageAbstraction;
using calnera.objectstore.features;

namespace calnera.analysis.utils
{
    public class PipelineChannelRemapper
    {
        /// <summary>
        /// Returns a map from source channel index to the operations that depend on that channel.
        /// Channel ids are resolved to indices through the selection operation's first output port.
        /// Voxel-result outputs derived from a selection channel are aliased to that parent, so an
        /// operation reading a voxel-result channel is counted against the original source index.
        /// </summary>
        public static Dictionary<int, ISet<OperationAdapter>> GetOperationsByChannels(Pipeline pipeline)
        {
            Dictionary<int, ISet<OperationAdapter>> operationsByChannel = new Dictionary<int, ISet<OperationAdapter>>();

            // Maps a channel id to the identifier whose SourceChannelIndex is the index recorded
            // for that id.
            Dictionary<string, ChannelIdentifier> outputs = new Dictionary<string, ChannelIdentifier>();
            var selOp  = pipeline.GetSelectionOperation();
            if (selOp.OutputPorts[0].Extent?.Channels != null)
            {
                foreach (var ch in selOp.OutputPorts[0].Extent.Channels)
                    outputs[ch.Id] = ch;
            }

            // Only the first voxel result operation is considered; this is null if the pipeline
            // has none.
            var voxelResult = pipeline.Items.FirstOrDefault(op => op.Operation is VoxelResultOperation)?.Operation as VoxelResultOperation;
            if (voxelResult != null && voxelResult.OutputPorts[0].Extent?.Channels != null)
            {
                // For example, an output whose ParentId is a selection channel with
                // SourceChannelIndex 2 is also recorded under index 2.
                foreach (var channel in voxelResult.OutputPorts[0].Extent.Channels.Where(ch => outputs.ContainsKey(ch.ParentId)))
                    outputs[channel.Id] = outputs[channel.ParentId];
            }

            foreach (var op in pipeline.Items)
            {
                if (op.Operation is VoxelResultOperation) continue;

                // Input channels whose ids are in neither the selection outputs nor the aliased
                // voxel-result outputs are ignored.
                foreach (var inPort in op.Operation.InputPorts.Where(port => port.StorageType == StorageType.Voxel && port.Channels is not null))
                    AddOperationForChannels(operationsByChannel, op, inPort.Channels
                        .Where(channel => outputs.ContainsKey(channel.Id))
                        .Select(channel => outputs[channel.Id].SourceChannelIndex));

                if (op.Operation is IFeatureOperation featureOp && featureOp.GetFeatureIds() != null)
                {
                    foreach (var featureId in featureOp.GetFeatureIds())
                    {
                        // A feature bound directly to a channel counts for its Channel. Any other
                        // feature is checked through its resolved dependency chain, and each
                        // channel-bound dependency counts.
                        if (FeatureRegistry.Instance.GetFeatureDescriptor(featureId) is IChannelFeatureDescriptor<IFeature> descriptor)
                        {
                            AddOperationForChannels(operationsByChannel, op, new[] { descriptor.Channel });
                        }
                        else
                        {
                            foreach (var depDescriptor in FeatureRegistry.Instance.ResolveDependencies(FeatureRegistry.Instance.GetFeatureDescriptor(featureId)))
                            {
                                if (depDescriptor is IChannelFeatureDescriptor<IFeature> depChannelDescriptor)
                                {
                                    AddOperationForChannels(operationsByChannel, op, new[] { depChannelDescriptor.Channel });
                                }
                            }
                        }
                    }
                }
            }

            // When the voxel result writes new channels and is not an object target, its own
            // output indices are removed after all operations have been collected.
            if (voxelResult is not null && !voxelResult.UseAsObjectTarget && voxelResult.Mode == VoxelResultMode.NewChannels
                && voxelResult.GetPrimaryOutputPort().Extent?.Channels is not null)
            {
                foreach (var output in voxelResult.GetPrimaryOutputPort().Extent?.Channels)
                    operationsByChannel.Remove(output.SourceChannelIndex);
            }

            return operationsByChannel;
        }

        /// <summary>
        /// Adds the operation to the set for each index and creates the set on first use. The
        /// HashSet ignores an operation seen twice for the same channel, and a null sequence does
        /// nothing.
        /// </summary>
        private static void AddOperationForChannels(Dictionary<int, ISet<OperationAdapter>> operationsByChannel, OperationAdapter operation, IEnumerable<int> channels)
        {
            if (channels != null)
            {
                foreach (var channel in channels)
                {
                    if (!operationsByChannel.TryGetValue(channel, out ISet<OperationAdapter> operations))
                        operationsByChannel[channel] = operations = new HashSet<OperationAdapter>();
                    operations.Add(operation);
                }
            }
        }

        /// <summary>
        /// Each newChannels key is matched against the Name of the selection operation's stored
        /// output channels, and the numeric suffix of that channel's Id becomes the old index. For
        /// example, a channel with Name "A" and an Id ending in ".3", given {"A": 0}, yields the
        /// mapping 3 → 0.
        /// </summary>
        public static System.Xml.XmlDocument RemapChannelsByName(System.Xml.XmlDocument xmlDocument, IReadOnlyDictionary<string, int> newChannels)
        {
            // The document must contain a selection operation with an outputs element; otherwise
            // channelsNode is null and the next line throws. The element's text is JSON for an
            // OutputPortSettings array, and only its first entry is read.
            System.Xml.XmlElement channelsNode = xmlDocument.SelectSingleNode("/pipeline/operations/operation[@type-id='calnera.analysis.selection']/outputs") as System.Xml.XmlElement;
            string opNodeId = channelsNode.ParentNode.Attributes["id"].Value;
            ChannelOutputIdentifier[] currentChannels = Newtonsoft.Json.JsonConvert.DeserializeObject<OutputPortSettings[]>(channelsNode.InnerText)[0].Channels;

            Dictionary<int, int> channelMapping = new Dictionary<int, int>();
            foreach (var entry in newChannels)
            {
                // Names that are not present are skipped, and with duplicate names the first
                // channel wins.
                var currentChannel = currentChannels.FirstOrDefault(ch => ch.Name == entry.Key);
                if (currentChannel != null)
                {
                    string parentOpId = currentChannel.Id.Substring(0, currentChannel.Id.LastIndexOf('.'));
                    // The Id must contain a '.' followed by an integer; otherwise Substring or
                    // int.Parse throws.
                    int currentIndex = int.Parse(currentChannel.Id.Substring(currentChannel.Id.LastIndexOf('.') + 1));
                    channelMapping[currentIndex] = entry.Value;
                }
            }
            // If nothing matched, the same document instance is returned without loading the
            // pipeline.
            if (channelMapping.Count == 0) return xmlDocument;

            IErrorHandler errorHandler = new NullErrorHandler();
            var pipeline = new Pipeline(errorHandler);
            var pipelineXml = new PipelineXml();
            pipelineXml.Load(pipeline, xmlDocument, errorHandler);
            RemapChannels(pipeline, channelMapping);

            // When a remap ran, the returned document is a new instance rather than the one passed
            // in.
            xmlDocument = new System.Xml.XmlDocument();
            pipelineXml.Save(pipeline, xmlDocument, errorHandler);
            return xmlDocument;
        }


        /// <summary>
        /// Works like the name-based variant but takes an explicit old → new index mapping and uses
        /// a string for input and output. A null errorHandler is replaced by NullErrorHandler,
        /// which is then used for loading and saving.
        /// </summary>
        public static string RemapChannelsByIndex(string pipelineString, IDictionary<int, int> channelMapping, IErrorHandler errorHandler = null)
        {
            if (errorHandler is null) errorHandler = new NullErrorHandler();
            var pipeline = new Pipeline(errorHandler);
            var pipelineXml = new PipelineXml();
            pipelineXml.LoadXml(pipeline, pipelineString, errorHandler);
            
            RemapChannels(pipeline, channelMapping);

            var xmlDocument = new System.Xml.XmlDocument();
            pipelineXml.Save(pipeline, xmlDocument, errorHandler);
            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Rewrites the pipeline in place, in this order: configure it, let the selection operation
        /// remap and return an InputId mapping, then walk the operations in pipeline order. The
        /// walk redirects voxel inputs and extends the mapping at the voxel result. Finally it
        /// builds and applies a feature id mapping and configures the pipeline again.
        /// </summary>
        public static void RemapChannels(Pipeline pipeline, IDictionary<int, int> channelMapping)
        {
            IDictionary<InputId, InputId> channelInputMapping;

            pipeline.ConfigureAll(); // for safety
            // Captured before any remap, so the voxel result's old output channels can later be
            // matched to their new counterparts. It is null when there is no voxel result or no
            // extent.
            var srcVoxelResultOp = pipeline.Items.FirstOrDefault(op => op.Operation is VoxelResultOperation)?.Operation.GetPrimaryOutputPort().Extent?.Channels;
            // This starts as the same dictionary object as channelMapping, so entries written
            // through srcMapping in NewChannels mode land in the caller's dictionary.
            IDictionary<int, int> srcMapping = channelMapping;

            var selOp = pipeline.GetSelectionOperation();
            channelInputMapping = selOp.RemapChannels(channelMapping);

            foreach (var op in pipeline.Items)
            {
                // Only ports with at least one mapped channel are reconnected, and unmapped
                // channels in the same port keep their id. Mapping entries for voxel-result
                // outputs are added only when that operation is reached, so only operations after
                // it in Items see them.
                foreach (var inPort in op.Operation.InputPorts.Where(port => port.StorageType == StorageType.Voxel && port.Channels is not null && port.Channels.Any(channelInputMapping.ContainsKey)))
                    inPort.SetConnection(inPort.Channels.Select(channel => channelInputMapping.TryGetValue(channel, out InputId id) ? id : channel).ToArray(), true);

                if (op.Operation is VoxelResultOperation voxelResultOp)
                {
                    if (voxelResultOp.GetPrimaryOutputPort().Extent?.Channels is not null && srcVoxelResultOp is not null)
                    {
                        // Configures the operations in order up to and including this voxel
                        // result, so its output extent reflects the remapped inputs before it is
                        // compared with the old channels.
                        foreach (var op2 in pipeline.Items)
                        {
                            op2.Configure();
                            if (op == op2)
                                break;
                        }

                        // IDs are mapped in channelInputMapping but only for the input channels (not the voxel result output!)
                        // The selection operation may hold several channels of the same original source channel
                        // So we need to find which channels of the voxel result op are parents of the selection channels
                        bool updateOutput = false;
                        // As an object target, the feature mapping uses a fresh dictionary filled
                        // only from voxel-result outputs, not from the caller's mapping.
                        if (voxelResultOp.UseAsObjectTarget)
                        {
                            updateOutput = true;
                            srcMapping = new Dictionary<int, int>();
                        }
                        else if (voxelResultOp.Mode == VoxelResultMode.NewChannels)
                        {
                            updateOutput = true;
                        }

                        var voxelResultOutputs = voxelResultOp.GetPrimaryOutputPort().Extent.Channels;
                        // Each old output is matched to a new output first by the remapped
                        // ParentId, then by the remapped OriginalId, and it is kept as is when
                        // neither matches.
                        foreach (var srcChannel in srcVoxelResultOp)
                        {
                            InputId parentId = srcChannel.ParentId is null ? null : new InputId(srcChannel.ParentId);
                            InputId originalId = srcChannel.OriginalId is null ? null : new InputId(srcChannel.OriginalId);
                            if (channelInputMapping.TryGetValue(parentId, out InputId newParentId))
                                parentId = newParentId;

                            if (channelInputMapping.TryGetValue(originalId, out InputId newOriginalId))
                                originalId = newOriginalId;

                            ChannelIdentifier newChannel = voxelResultOutputs.FirstOrDefault(output => output.ParentId == parentId?.Id);
                            if (newChannel is null)
                            {
                                newChannel = voxelResultOutputs.FirstOrDefault(output => output.OriginalId == originalId?.Id);
                                if (newChannel is null)
                                    newChannel = srcChannel;
                            }

                            // Redirects later operations that read this old voxel-result channel
                            // to its new output.
                            channelInputMapping[srcChannel] = newChannel;

                            if (updateOutput)
                            {
                                // For example, an old output at index 4 whose parent now feeds a
                                // new output at index 6 adds the entry 4 → 6.
                                srcMapping[srcChannel.SourceChannelIndex] = newChannel.SourceChannelIndex;
                            }
                        }
                    }
                }
            }

            // Maps an old feature id to a new feature id; identity entries mark features that were
            // already examined.
            System.Collections.Generic.Dictionary<string, string> featureMapping = new Dictionary<string, string>();
            foreach (var op in pipeline.Items)
            {
                if (op.Operation is IFeatureOperation featureOp && featureOp.GetFeatureIds() != null)
                {
                    foreach (var featureId in featureOp.GetFeatureIds())
                    {
                        var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(featureId);

                        if (descriptor is IChannelFeatureDescriptor<IFeature> channelFeature)
                        {
                            UpdateFeatureMapping(featureMapping, srcMapping, channelFeature);
                        }
                        else if (descriptor is IDependentFeatureDescriptor<IFeature> dependentFeature) 
                        {
                            // check dependencies
                            // if one of the dependencies is changed we need to get new version for this feature too
                            // therefore we can pass the result of the dependency resolution directly as argument to updateFeatures 

                            bool dependenciesChanged = false;
                            var dependencies = FeatureRegistry.Instance.ResolveDependencies(FeatureRegistry.Instance.GetFeatureDescriptor(featureId));

                            foreach (var dependency in dependencies)
                            {
                                if (dependency is IChannelFeatureDescriptor<IFeature> channelDependency)
                                {
                                    UpdateFeatureMapping(featureMapping, srcMapping, channelDependency);
                                    // This is set for any channel dependency, even one whose id
                                    // stays the same. Unchanged ids end up as identity entries and
                                    // are removed below.
                                    dependenciesChanged = true;
                                }
                            }

                            if (dependenciesChanged)
                            {
                                // Dependencies are mapped first, so that when the second call
                                // processes the dependent feature, all of its dependencies are
                                // already mapped.
                                UpdateFeatureMapping(featureMapping, dependencies);
                                UpdateFeatureMapping(featureMapping, new IFeatureDescriptor<IFeature>[] { dependentFeature });
                            }
                        }
                    }
                }
            }
            // Identity entries are dropped, so UpdateFeatures runs only if at least one feature id
            // changed.
            featureMapping = featureMapping.Where(kvp => kvp.Key != kvp.Value).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            if (featureMapping.Count > 0) {
                foreach (var op in pipeline.Items)
                {
                    if (op.Operation is IFeatureOperation featureOp)
                    {
                        featureOp.UpdateFeatures(featureMapping);
                    }
                }
            }

            pipeline.ConfigureAll();
        }

        /// <summary>
        /// Maps one channel feature only once, and an id already present is left alone. Only a
        /// custom feature whose channel maps to a different index gets a new descriptor, which is
        /// created by GetOrCreateFeatureDescriptor and then registered; everything else maps to
        /// itself. For example, Channel 2 with the mapping {2 → 5} yields a new id, while {2 → 2}
        /// or no entry for 2 keeps the id.
        /// </summary>
        public static void UpdateFeatureMapping(IDictionary<string, string> featureMapping, IDictionary<int, int> channelMapping, IChannelFeatureDescriptor<IFeature> feature) 
        {
            if(featureMapping.ContainsKey(feature.Id)) return;

            if ((feature is ICustomFeatureDescriptor<IFeature> customFeature) && 
                channelMapping.TryGetValue(feature.Channel, out int targetChannel) && feature.Channel != targetChannel)
            {
                var deps = FeatureRegistry.Instance.GetOrCreateFeatureDescriptor(customFeature, new CustomFeatureMapping { ChannelMapping = channelMapping });
                featureMapping[feature.Id] = deps.Id;
                FeatureRegistry.Instance.RegisterFeature(deps);
            } 
            else 
            {
                featureMapping[feature.Id] = feature.Id;
            }
        }

        /// <summary>
        /// Resolves features to new ids in passes until a pass adds nothing. A custom dependent
        /// feature waits until every dependency id is in featureMapping, and it keeps its id if all
        /// dependencies map to themselves; otherwise a descriptor is built from featureMapping and
        /// registered. All other features map to themselves. Each productive pass adds at least one
        /// key, so the loop ends, and a feature whose dependencies never resolve stays unmapped.
        /// </summary>
        public static void UpdateFeatureMapping(Dictionary<string, string> featureMapping, params IFeatureDescriptor<IFeature>[] features)
        {
            bool updateCnt = false;
            do
            {
                updateCnt = false;
                foreach (var feature in features)
                {
                    if (!featureMapping.ContainsKey(feature.Id))
                    {
                        if (feature is IDependentFeatureDescriptor<IFeature> dep)
                        {
                            // if this is a custom feature it recalculates based on dependencies
                            if (feature is ICustomFeatureDescriptor<IFeature> customFeature)
                            {
                                var dependencies = dep.Dependencies;
                                if (dependencies == null || dependencies.Length == 0)
                                {
                                    featureMapping[feature.Id] = feature.Id;
                                    updateCnt = true;
                                    continue; // should not happen -> this would be a simple feature
                                }

                                // Leaving updateCnt untouched here lets a later pass retry this
                                // feature after its dependencies have been mapped.
                                if (!dependencies.All(featureMapping.ContainsKey))
                                    continue; // wait till dependencies are resolved

                                if (dependencies.All(feat => feat == featureMapping[feat]))
                                {
                                    featureMapping[feature.Id] = feature.Id;
                                }
                                else
                                {
                                    // The live featureMapping is passed in, so the new descriptor
                                    // is based on the dependency ids mapped so far.
                                    var deps = FeatureRegistry.Instance.GetOrCreateFeatureDescriptor(customFeature, new CustomFeatureMapping { FeatureMapping = featureMapping });
                                    featureMapping[feature.Id] = deps.Id;
                                    FeatureRegistry.Instance.RegisterFeature(deps);
                                }

                                updateCnt = true;
                                continue;
                            }
                        }
                        featureMapping[feature.Id] = feature.Id;
                        updateCnt = true;
                    }
                }
            } while (updateCnt);
        }

    }
}
