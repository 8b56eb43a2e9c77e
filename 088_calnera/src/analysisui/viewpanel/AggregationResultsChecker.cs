/*
 * Runs before an edited pipeline is saved. It checks whether the stored version of the pipeline
 * has aggregation results that the edit would orphan. When the configuration hash changed and
 * results exist, the user chooses Cancel, Save As, or continue; on continue the old results can
 * optionally be deleted. Missing data, a failed load or an unchanged hash all let the save proceed
 * silently.
 */
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using calnera.analysisui.wpf;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.aggregation;
using calnera.objectstore.commands;

namespace calnera.analysisui.viewpanel
{
    internal static class AggregationResultsChecker
    {
        /// <summary>
        /// savedAs is set only when the user picks Save As and the duplicate is created; in every
        /// other case it stays null.
        /// </summary>
        public static SavePipelineOptions SaveActivePipeline(IExperimentAdapter adapter, bool deleteAggregationData, out PipelineDescriptor savedAs)
        {
            savedAs = null;

            var pipelineDescriptor = adapter.Experiment?.PipelineDescriptor;
            var pipeline = adapter.Experiment?.Pipeline;
            var document = adapter.MainDocument;

            if (pipelineDescriptor == null || pipeline == null || document == null)
            {
                return SavePipelineOptions.ContinueSave;
            }

            // The stored version is loaded from the document's pipeline metadata by PipelineId; if
            // that fails, null is returned and the save continues.
            var original = LoadOriginalPipeline(document, pipelineDescriptor);
            // Equal configuration hashes mean the edit did not change the configuration, so no
            // results are at risk.
            if (original == null || PipelineConfigurationHash.Create(pipeline) == original.ConfigurationHash)
            {
                return SavePipelineOptions.ContinueSave;
            }

            if (!PipelineHasResults(document, original))
            {
                return SavePipelineOptions.ContinueSave;
            }

            // The dialog is shown modally; its Option decides the result.
            var dialog = new PipelineHasAggregationResultsDialog();
            BrowserUI.WindowManager.ShowDialog(dialog);

            switch (dialog.Option)
            {
                case PipelineHasAggregationResultsDialog.DialogOptions.Cancel:
                    return SavePipelineOptions.Cancel;
                case PipelineHasAggregationResultsDialog.DialogOptions.SaveAs:
                    {
                        savedAs = PipelineActions.SaveAsDuplicate(adapter);
                        if (savedAs == null)
                        {
                            // A failed or cancelled duplicate cancels the whole save.
                            return SavePipelineOptions.Cancel;
                        }

                        // restore the old pipeline, this prevents the automatic save
                        pipelineDescriptor.Restore(original.Name, original.SerializedPipeline);
                        // ContinueNoSave tells the caller that the edit now lives in the
                        // duplicate.
                        return SavePipelineOptions.ContinueNoSave;
                    }
                // Any option other than Cancel or SaveAs continues the save; old results are
                // deleted only when the caller asked for it.
                default:
                    {
                        if (deleteAggregationData)
                        {
                            PipelineActions.DeleteAggregationResults(original, document);
                        }
                        return SavePipelineOptions.ContinueSave;

                    }
            }
        }

        /// <summary>
        /// Returns true if any aggregation run recorded under this pipeline id has the descriptor's
        /// configuration hash. Any exception, such as a missing aggregation store, gives false.
        /// </summary>
        public static bool PipelineHasResults(calnera.browser.Document document, PipelineDescriptor pipelineDescriptor)
        {
            var factory = document.GetObjectStoreFactory().GetAggregationStoreFactory();
            try
            {
                long pipelineId = pipelineDescriptor.PipelineId;
                string currentPipelineHash = pipelineDescriptor.ConfigurationHash;
                using (var commands = factory.CreateCommands())
                {
                    var runsWithModification = commands.GetRuns(pipelineId.ToString());
                    return runsWithModification.Any(run => run.Configuration == currentPipelineHash);
                }
            }
            catch
            {
                // that should be a normal situation - no aggregation store yet
            }
            return false;
        }

        /// <summary>
        /// Any exception from loading gives null, which the caller treats as nothing to protect.
        /// </summary>
        private static PipelineDescriptor LoadOriginalPipeline(calnera.browser.Document document, PipelineDescriptor currentDescriptor)
        {
            try
            {
                return PipelineMetadata.Load(document, currentDescriptor.PipelineId);
            }
            catch
            {
                // That can happen in case of file damage
                // Or if the pipeline was deleted
                return null;
            }
        }
    }
}
