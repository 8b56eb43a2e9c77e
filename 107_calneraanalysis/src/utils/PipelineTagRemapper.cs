/*
 * Relates object tags to the pipeline operations that use them, and renames tags across a
 * pipeline. Both methods walk pipeline.Items once, in order, and treat import operations, external
 * object operations and all other operations differently. Import operations are the source:
 * GetOperationsByTags records their tagged outputs and the tag features that use them, and
 * RemapTags collects the InputId renames they report. Other operations therefore only see
 * information from import operations listed before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.extensions;
using calnera.analysis.operations;
using calnera.objectstore.features;

namespace calnera.analysis.utils
{
    public class PipelineTagRemapper
    {
        /// <summary>
        /// Returns a map from source tag name to the set of operations touching that tag. Other
        /// operations are linked through their object input connections, which are translated back
        /// to source tag names via outputs. Feature operations are also linked through
        /// tagsByFeature, directly or through the feature's resolved dependencies. Because the
        /// values are sets, an operation linked to the same tag more than once counts once.
        /// </summary>
        public static Dictionary<string, ISet<OperationAdapter>> GetOperationsByTags(Pipeline pipeline)
        {
            var operationsByTag = new Dictionary<string, ISet<OperationAdapter>>();
            // Keyed by output tag id; holds only import output tags that have a source tag.
            var outputs = new Dictionary<string, ObjectTagIdentifier>();
            // Maps a feature id to the source tag names of the import outputs whose tag name that
            // feature uses.
            var tagsByFeature = new Dictionary<string, ISet<string>>();
            foreach (var operationAdapter in pipeline.Items)
                switch (operationAdapter.Operation)
                {
                    case IImportObjectsOperation ioOperation:
                        AddOperationForTags(operationsByTag, operationAdapter, ioOperation.TagsForInput);
                        AddOperationForTags(operationsByTag, operationAdapter, ioOperation.TagsForOutput);
                        foreach (var outputObjectTag in operationAdapter.Operation.OutputPorts
                            .Where(port => port.StorageType == StorageType.Object && port.Extent?.ObjectTags != null)
                            .SelectMany(port => port.Extent!.ObjectTags!)
                            .Where(tag => tag.SourceObjectTag != null))
                        {
                            outputs[outputObjectTag.Id!] = outputObjectTag;
                            foreach (var tagFeature in FeatureRegistry.Instance.Features.OfType<ITagFeatureDescriptor>().Where(tagFeature => tagFeature.UsesTag(outputObjectTag.Name!)))
                            {
                                if (!tagsByFeature.TryGetValue(tagFeature.Id, out var tags))
                                    tagsByFeature[tagFeature.Id] = tags = new HashSet<string>();
                                tags.Add(outputObjectTag.SourceObjectTag!);
                            }
                        }

                        break;
                    case IExternalObjectsOperation exOperation:
                        AddOperationForTags(operationsByTag, operationAdapter, exOperation.Tags);
                        break;
                    default:
                    {
                        foreach (var objectTagConnection in operationAdapter.Operation.InputPorts
                            .Where(port => port.StorageType == StorageType.Object && port.ObjectTags != null)
                            .Select(port => port.ObjectTags!))
                            AddOperationForTags(operationsByTag, operationAdapter, objectTagConnection
                                .Where(tag => outputs.ContainsKey(tag.Id!))
                                .Select(tag => outputs[tag.Id!].SourceObjectTag!));
                        if (operationAdapter.Operation is IFeatureOperation featureOperation && featureOperation.GetFeatureIds() != null)
                            foreach (var featureId in featureOperation.GetFeatureIds()!)
                            {
                                // A direct entry for the feature takes precedence; its
                                // dependencies are consulted only when the feature itself uses
                                // none of the recorded tags.
                                if (tagsByFeature.TryGetValue(featureId, out var tags))
                                    AddOperationForTags(operationsByTag, operationAdapter, tags);
                                else
                                {
                                    var featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(featureId);
                                    var dependencies = FeatureRegistry.Instance.ResolveDependencies(featureDescriptor);
                                    foreach (var dependantFeature in dependencies)
                                        if (tagsByFeature.TryGetValue(dependantFeature.Id, out tags))
                                            AddOperationForTags(operationsByTag, operationAdapter, tags);
                                }
                            }

                        break;
                    }
                }

            return operationsByTag;
        }

        /// <summary>
        /// Adds operation under each tag, creating a set for each new tag; null tags add nothing.
        /// </summary>
        private static void AddOperationForTags(Dictionary<string, ISet<OperationAdapter>> operationsByTag, OperationAdapter operation, IEnumerable<string>? tags)
        {
            if (tags == null) return;
            foreach (var tag in tags)
            {
                if (!operationsByTag.TryGetValue(tag, out var operations))
                    operationsByTag[tag] = operations = new HashSet<OperationAdapter>();
                operations.Add(operation);
            }
        }

        /// <summary>
        /// Applies tagMapping, from old name to new name, to the pipeline. Import operations rename
        /// themselves and return old-to-new InputIds. External operations get their tag names
        /// replaced, with unmapped names kept. Other operations whose object inputs reference a
        /// renamed InputId are reconnected with each id mapped. ConfigureAll runs last so every
        /// operation reconfigures against the new tags.
        /// </summary>
        public static void RemapTags(Pipeline pipeline, Dictionary<string, string> tagMapping)
        {
            var objectTagMapping = new Dictionary<InputId, InputId>();
            foreach (var operationAdapter in pipeline.Items)
                switch (operationAdapter.Operation)
                {
                    case IImportObjectsOperation ioOperation:
                    {
                        foreach (var differentTags in ioOperation.RemapTags(tagMapping))
                            objectTagMapping[differentTags.Key] = differentTags.Value;
                        break;
                    }
                    case IExternalObjectsOperation exOperation:
                    {
                        if (exOperation.Tags != null)
                            exOperation.Tags = exOperation.Tags.Select(tag => tagMapping.TryGetValue(tag, out var mappedTag) ? mappedTag : tag).ToArray();
                        break;
                    }
                    default:
                    {
                        foreach (var inputPort in operationAdapter.Operation.InputPorts
                            .Where(port => port.StorageType == StorageType.Object && port.ObjectTags != null && port.ObjectTags.Any(objectTagMapping.ContainsKey)))
                            inputPort.SetConnection(inputPort.ObjectTags!.Select(tag => objectTagMapping.TryGetValue(tag, out var mapping) ? mapping : tag).ToArray(), true);
                        break;
                    }
                }

            pipeline.ConfigureAll();
        }
    }
}
