/*
 * Offers two ways to rewrite an experiment's pipeline: upgrading deprecated operations through an
 * XML upgrade, and moving operations from one channel to another. The dialog-driven entry points
 * ask the user first. Each rewrite then resets the runner, saves the current pipeline, rewrites
 * the serialized XML, and closes the experiment. Only if closing succeeds does it reopen the
 * experiment on the rewritten pipeline. The Has* checks decide whether either command applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.dialogs;
using calnera.analysisui.documents;
using calnera.analysisui.wpf;
using calnera.analysis.impl;
using calnera.analysis.utils;
using calnera.analysis.xml.upgrades;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.analysisui.jobs
{
    public static class PipelineUpgradeHelper
    {
        #region Upgrade Pipeline
        /// <summary>
        /// Only operations that are deprecated but still supported count here. The dialog list in
        /// UpgradePipeline uses the same filter.
        /// </summary>
        public static bool HasDeprecatedOperations(Pipeline pipeline)
        {
            if (pipeline == null)
                return false;

            foreach(var adapter in pipeline.Items)
            {
                if (adapter.Operation is IDeprecatedOperation op && op.IsDeprecated && !op.IsUnsupported)
                    return true;
            }

            return false;
        }

        public static void UpgradePipeline(IExperimentAdapter experimentAdapter)
        {
            // Everything here, including the dialog, runs through BrowserUI.RunUI. Declining the
            // dialog returns before anything is reset or saved.
            BrowserUI.RunUI(() =>
            {
                var experiment = experimentAdapter.Experiment;

                // Ask user
                using (var dlg = new UpgradePipelineDialog())
                {
                    dlg.SetOperationsToUpgrade(experiment.Pipeline.Items
                        .Select(adapter => adapter.Operation)
                        .Where(operation => operation is IDeprecatedOperation op && op.IsDeprecated && !op.IsUnsupported)
                        .ToArray());

                    BrowserUI.WindowManager.showDialog(dlg);
                    if (dlg.DialogResult != DialogResult.OK)
                        return;
                }

                // Save existing pipeline without experiment results (just in case upgrade goes wrong)
                experiment.PipelineRunner.ResetAll(true, false);
                experiment.SavePipeline();

                // Upgrade pipeline without results

                string doc = experiment.PipelineDescriptor.SerializedPipeline;

                // The XML is read after the save above. DeprecatedUpgrade rewrites the parsed
                // document in place, with a NullErrorHandler as its logger.
                try
                {
                    var logger = new NullErrorHandler();
                    var upgradeXML = new XmlDocument();
                    upgradeXML.LoadXml(doc);

                    DeprecatedUpgrade.Upgrade(upgradeXML, logger);

                    var pipelineName = experimentAdapter.Experiment.PipelineDescriptor.Name;
                    var document = experimentAdapter.Experiment.SourceDocument;
                    // The upgraded XML is added as a new pipeline under a fresh name, next to the
                    // original, and only after the experiment closes. If closing returns false,
                    // the upgraded XML is discarded.
                    if (experimentAdapter.CloseExperiment())
                    {
                        var pipelines = DocumentPipelines.GetInstance(document);
                        string newName = GetNewName(pipelines, pipelineName, "upgraded");
                        var pipelineDescriptor = pipelines.AddNewPipeline(newName, upgradeXML.OuterXml, true);
                        experimentAdapter.OpenPipeline(pipelineDescriptor);
                    }

                }
                catch (Exception ex)
                {
                    // Parse, upgrade and reopen failures are reported through the browser error
                    // handler and do not leave RunUI.
                    HandleException(ex);
                    return;
                }

            }
            );


        }
        #endregion


        #region Remap Channels
        /// <summary>
        /// Determines if the pipeline uses channels of its selection operation that could be remapped.
        /// </summary>
        /// <param name="experiment"></param>
        /// <returns></returns>
        public static bool HasChannelsToRemap(Experiment experiment)
        {
            // Returns true only when there is a selection operation with at least one channel and
            // at least one operation is keyed to a channel.
            if (experiment?.Pipeline == null)
                return false;

            var selection = Compatibility.GetSelectionOperation(experiment.Pipeline);
            if (selection == null)
                return false;

            int[] channelsInPipeline = selection.Channels;
            if (!channelsInPipeline.Any())
                return false;

            if (PipelineChannelRemapper.GetOperationsByChannels(experiment.Pipeline).Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens dialog to show the remapping of channels. Upgrades pipeline if user confirms changes.
        /// </summary>
        /// <param name="experiment"></param>
        public static void RemapChannels(Experiment experiment)
        {
            if (experiment?.Pipeline == null)
                return;

            IExperimentAdapter experimentAdapter = PipelineService.GetExperimentAdapter(experiment.SourceDocument);
            if (experimentAdapter == null)
                return;

            var selection = Compatibility.GetSelectionOperation(experiment.Pipeline);
            if (selection == null)
                return;

            var channelsInPipeline = selection.Channels;
            if (!channelsInPipeline.Any())
                return;

            // allChannels covers every channel of the source scope (SizeC 3 gives indices 0, 1 and
            // 2), while the second array covers only the channels the selection uses.
            ChannelIdentifier[] allChannels = ChannelIdentifierBuilder.FromImageSet(selection.GetPrimaryOutputPort(), experiment.SourceScope,
                          Enumerable.Range(0, experiment.SourceScope.Bounds.SizeC).ToArray());

            ChannelIdentifier[] channelsInPipelineIdentifier = ChannelIdentifierBuilder.FromImageSet(selection.GetPrimaryOutputPort(), experiment.SourceScope,
                          channelsInPipeline);

            var operationsByChannelsInPipeline = PipelineChannelRemapper.GetOperationsByChannels(experiment.Pipeline);
            // Operation names per pipeline channel, in the same order as
            // channelsInPipelineIdentifier. A channel that no operation uses gets an empty array,
            // so the arrays the dialog model receives stay aligned.
            var operationsByChannelInPipeline = channelsInPipelineIdentifier.Select(ch =>
                                        {
                                            if (!operationsByChannelsInPipeline.ContainsKey(ch.ChannelIndex))
                                                return Array.Empty<string>();
                                            return operationsByChannelsInPipeline[ch.ChannelIndex].Select(op => op.Name).ToArray();
                                        }).ToArray();


            var dlg = new ChannelMappingDialog();
            dlg.Model = new ChannelMappingModel(allChannels, channelsInPipelineIdentifier, operationsByChannelInPipeline);

            // ShowDialog returns a nullable bool, so only an explicit true confirms; any other
            // outcome leaves the pipeline untouched.
            if (dlg.ShowDialog(true) == true)
            {
                Dictionary<ChannelIdentifier, ChannelIdentifier> channelMapping = dlg.Model.GetMapping();
                RemapChannels(experimentAdapter, channelMapping);
            }
        }

        public static void RemapChannels(IExperimentAdapter experimentAdapter, Dictionary<ChannelIdentifier, ChannelIdentifier> channelMapping)
        {
            BrowserUI.RunUI(() =>
            {
                // An empty mapping returns before the reset and save, so nothing changes.
                if (!channelMapping.Any())
                {
                    return;
                }


                var experiment = experimentAdapter.Experiment;

                // Save existing pipeline without experiment results (just in case upgrade goes wrong)
                experiment.PipelineRunner.ResetAll(true, false);
                experiment.SavePipeline();

                // Identifier pairs become plain index pairs; for example, channel 2 mapped to
                // channel 0 gives {2: 0}. Two keys with the same ChannelIndex make ToDictionary
                // throw.
                var IndexMapping = channelMapping.ToDictionary(kvp => kvp.Key.ChannelIndex, kvp => kvp.Value.ChannelIndex);


                // Upgrade pipeline with channel mapping but without results
                string strRemapped = PipelineChannelRemapper.RemapChannelsByIndex(experiment.PipelineDescriptor.SerializedPipeline,
                                                                        IndexMapping, Browser.ErrorHandler);

                // Here the remapped XML replaces the existing descriptor's pipeline instead of
                // adding a new one, and it is applied only if the experiment closes.
                if (experimentAdapter.CloseExperiment())
                {
                    experiment.PipelineDescriptor.UpgradePipeline(strRemapped);
                    experimentAdapter.OpenPipeline(experiment.PipelineDescriptor);
                }
            }
            );
        }

        #endregion

        #region Shared Code

        static string GetNewName(DocumentPipelines pipelines, string pipelineName, string suffix)
        {
            // Strips an earlier suffix together with the space before it, then appends the suffix
            // again. For example, "Cells upgraded" has the suffix at index 6, is cut to "Cells",
            // becomes "Cells upgraded" again, and CreateUniqueName then checks it against existing
            // names. A suffix at index 0 is not stripped.
            int Index = pipelineName.IndexOf(suffix);
            if (Index > 0)
            {
                pipelineName = pipelineName.Substring(0, Index-1);
            }
            pipelineName = pipelineName + " " + suffix;
            return PipelineNaming.CreateUniqueName(pipelineName, (value) => pipelines.Pipelines.Any(x => x.Name == value));
        }

        static void HandleException(Exception ex)
        {
            // The error shows the exception message with no offered solutions and uses the stack
            // trace as details.
            var description = new ErrorDescription(ex.Message, Array.Empty<ErrorSolution>());
            description.MainInstruction = "Unable to execute the command.";
            description.Details = ex.StackTrace;
            Browser.ErrorHandler.HandleError(description);
        }

        #endregion

    }
   
}
