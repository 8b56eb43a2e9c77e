/*
 * Builds the list of aggregation runs offered for a document, each labelled with the pipeline that
 * produced it. GetAll reads every run from the store and matches it to the document's pipelines
 * through Create. It keeps only runs whose identifier parses to a pipeline ID and whose
 * configuration equals that pipeline's current configuration hash. Any pipeline whose name matches
 * no kept run gets a placeholder from CreateEmpty, but only if an HCA setup can be read from its
 * serialized pipeline. The pipeline open in the experiment's editor is marked through
 * IsOpenInEditor.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.documents;
using calnera.objectstore.aggregation;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    ///     Describes an <see cref="IAggregationRun"/> (created by a <see cref="PipelineDescriptor"/>).
    /// </summary>
    internal class AggregationRunDescriptor
    {
        /// <summary>
        ///     The ID of the pipeline used to create the run.
        /// </summary>
        public required long PipelineId { get; init; }

        /// <summary>
        ///     The name of the pipeline used to create the run.
        /// </summary>
        public required string PipelineName { get; init; }

        /// <summary>
        ///     An <see cref="IAggregationRun"/> instance referenced by the descriptor.
        /// </summary>
        public required AggregationRun AggregationRun { get; set; }

        /// <summary>
        ///     True if this <see cref="IAggregationRun"/> was produced by the current version of the pipeline.
        /// </summary>
        public bool IsCurrentRun { get; init; }

        /// <summary>
        ///     True if this pipeline was currently opened in a pipeline editor.
        /// </summary>
        public bool IsOpenInEditor { get; init; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.PipelineName;
        }

        /// <summary>
        ///     Retrieves all <see cref="AggregationRunDescriptor"/> from the aggregation store of the given <paramref name="document"/>.
        /// </summary>
        public static IReadOnlyList<AggregationRunDescriptor> GetAll(
            browser.Document document,
            IAggregationStoreCommands commands)
        {
            var documentPipelines = DocumentPipelines.GetInstance(document);
            // Without a DocumentPipelines instance the store is not queried at all and the caller
            // gets an empty list.
            if (documentPipelines == null)
            {
                return Array.Empty<AggregationRunDescriptor>();
            }
            var pipelineDescriptors = documentPipelines.Pipelines;
            // Null when there is no experiment adapter or experiment, in which case no descriptor
            // is marked as open in the editor.
            PipelineDescriptor? editingDescr = PipelineService.GetExperimentAdapter(document)?.Experiment?.PipelineDescriptor;
            // Only current runs survive the filter, so the unknown-name descriptors that Create
            // returns for unparsable, unmatched or stale runs never reach the caller.
            List<AggregationRunDescriptor> result = commands.GetRuns()
                .Select(run => AggregationRunDescriptor.Create(pipelineDescriptors, run, editingDescr))
                .Where(run => run.IsCurrentRun)
                .ToList();

            // Coverage is checked by pipeline name, not ID: with pipelines A and B and only A's
            // run current, B alone gets a placeholder.
            foreach (PipelineDescriptor pd in pipelineDescriptors.Where(pd => !result.Any(r => r.PipelineName == pd.Name)))
            {
                // generate empty run including the HCAsetup
                string? hcaSetup = new PipelineXml().GetHCASetup(pd.SerializedPipeline);
                bool isOpenInEditor = pd == editingDescr;

                // A pipeline whose serialized form yields no HCA setup gets no entry at all.
                if (hcaSetup != null)
                {
                    result.Add(CreateEmpty(pd, hcaSetup, isOpenInEditor));
                }
            }

            return result;
        }

        private static AggregationRunDescriptor Create(
            IEnumerable<PipelineDescriptor> pipelines,
            AggregationRun run,
            PipelineDescriptor? editingDescr)
        {
            // A run with no identifier cannot be tied to any pipeline, so it gets the generic
            // unknown name and ID -1.
            if (string.IsNullOrEmpty(run.Identifier))
            {
                return new AggregationRunDescriptor
                {
                    AggregationRun = run,
                    IsCurrentRun = false,
                    PipelineId = -1,
                    PipelineName = Resources.ResourceStrings.AggregationWindow_UnknownName
                };
            }

            // A non-numeric identifier such as "abc" is shown inside the unknown-name text so the
            // run can still be told apart.
            if (pipelines == null || !long.TryParse(run.Identifier, out long id))
            {
                return new AggregationRunDescriptor
                {
                    AggregationRun = run,
                    IsCurrentRun = false,
                    PipelineId = -1,
                    PipelineName = string.Format(Resources.ResourceStrings.AggregationWindow_UnknownNameWithContext, run.Identifier)
                };
            }

            // Several descriptors may share one ID; the first whose configuration hash equals the
            // run's configuration is taken as the producer.
            foreach (PipelineDescriptor pipeline in pipelines.Where(p => p.PipelineId == id))
            {
                string? hash = pipeline.ConfigurationHash;
                bool isOpenInEditor = pipeline == editingDescr;
                if (hash == run.Configuration)
                {
                    return new AggregationRunDescriptor
                    {
                        AggregationRun = run,
                        IsCurrentRun = true,
                        IsOpenInEditor = isOpenInEditor,
                        PipelineId = pipeline.PipelineId,
                        PipelineName = pipeline.Name
                    };
                }
            }

            // Reached when no pipeline has the ID or every matching one has a different hash; the
            // name is formatted with -1, not with the run's identifier.
            return new AggregationRunDescriptor
            {
                AggregationRun = run,
                IsCurrentRun = false,
                PipelineId = -1,
                PipelineName = string.Format(Resources.ResourceStrings.AggregationWindow_UnknownNameWithContext, -1L)
            };
        }

        /// <summary>
        /// The synthetic run carries the pipeline ID as its identifier, the current configuration
        /// hash and the HCA setup as Setup, but it is still marked as not current because no stored
        /// run exists.
        /// </summary>
        public static AggregationRunDescriptor CreateEmpty(PipelineDescriptor pipelineDescriptor, string hcaSetup, bool isOpenInEditor)
        {
            return new AggregationRunDescriptor
            {
                AggregationRun = new AggregationRun { Identifier = pipelineDescriptor.PipelineId.ToString(), Configuration = pipelineDescriptor.ConfigurationHash, Setup = hcaSetup },
                IsCurrentRun = false,
                IsOpenInEditor = isOpenInEditor,
                PipelineId = pipelineDescriptor.PipelineId,
                PipelineName = pipelineDescriptor.Name
            };
        }
    }
}
