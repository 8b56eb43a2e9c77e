/*
 * Turns a machine-learning training configuration, passed as user data, into a new analysis
 * pipeline in the current document. Run first checks that the analysis panel may open, then adds a
 * labelled pipeline, shows the analysis panel and fetches the document's experiment. Depending on
 * the configuration's type, it then adds either a pixel segmentation step or an import step
 * followed by an object classification step. PreparePipeline and SetRoiToCurrentFrame both read
 * the experiment field that Run sets, so they can only run after that assignment.
 */
using calnera.machinelearning.core;
using calnera.machinelearning.core.oc;
using System.Linq;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.classifier;
// using calnera.analysis.AnalysisCore;
using calnera.analysis.classifier.classifier;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysisui;
using calnera.analysisui.actions;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.browser;
using static calnera.BrowserUI;

namespace calnera.analysis.ui.classifier
{
    internal class OpenTrainingInPipeline : UIContributionInfo
    {
        /// <summary>
        /// Experiment of the current document, assigned in Run and then used to add operations and
        /// to read the pipeline's first item.
        /// </summary>
        private Experiment experiment;

        public OpenTrainingInPipeline()
        {
            id = "analysisImageFilterUi.OpenTrainingInPipeline";
            label = "Open current Training in Pipeline";
        }

        private void RunOC(ObjectClassificationConfiguration config)
        {
            // Add Operation
            var objectClassification =
                GetOperation("calnera.analysis.volume.ObjectClassification");

            ((ObjectClassificationOperation)objectClassification.Operation).Configuration = config;

            // Listed before the classification step because PreparePipeline adds operations in
            // array order.
            var importDocumentObjects = GetOperation("calnera.analysis.import.ImportDocumentObjects");

            PreparePipeline(new[] { importDocumentObjects, objectClassification });
        }

        private void RunML(MLPixelTrainerConfig config, calnera.browser.Document document)
        {
            var seg = GetOperation("calnera.analysis.segmentation.Scikit");

            // When the classifier uses 3D features or the feature zoom is not 1, the pipeline's
            // selection step is set to the matching region and scale before segmentation is added.
            if ((config.Classifier?.Uses3DFeatures ?? false) || config.FeatureZoom != 1)
            {
                SetRoiToCurrentFrame(config);
            }

            var segop = (ClassifierSegmentationOperation)seg.Operation;
            segop.ConfigName = config.Name;
            segop.Configuration = MLPixelOperationConfig.FromTrainerConfig(config, document);

            // Channels are chosen only after the operation is in the pipeline, because the
            // available channels are looked up from its first input port.
            PreparePipeline(new[] { seg });

            var availableChannels = StorageFactory.FindLatestChannels(segop.InputPorts[0]).ToArray();
            if (availableChannels.Length > 0)
            {
                // Each trained channel index picks the channel at that position, and an
                // out-of-range index falls back to the first channel; for example, indices 0 and 3
                // with two available channels give channels 0 and 0.
                segop.Channels = config
                    .ChannelInfos.Select(info => info.Index >= 0 && info.Index < availableChannels.Length ? availableChannels[info.Index] : availableChannels[0])
                    .Select(x => (InputId) (InputIdentifier) x)
                    .ToArray();
            }
            else
            {
                // No channels were found upstream, so the operation gets an empty channel list.
                segop.Channels = new InputId[0];
            }
        }
        
        public override void Run(ViewerContext context, object userData)
        {
            if (context == null || context.getDocument() == null)
                return;
            if (!AnalysisActions.CanOpenAnalysisPanelInViewer(context, true))
            {
                return;
            }
            var documentPipelines = DocumentPipelines.GetInstance(context.getDocument());
            CreateNewPipeline(documentPipelines, userData);
            calnera.BrowserUI.ViewerManager.ShowViewPanel(context, AnalysisViewPanelDescriptor.VIEWPANEL_ID);

            var experimentAdapter = PipelineService.GetExperimentAdapter(context.getDocument());
            if (experimentAdapter != null)
                experiment = experimentAdapter.Experiment;

            // User data of any other type still leaves the new empty pipeline and the shown panel
            // in place.
            if (userData is MLPixelTrainerConfig)
            {
                RunML( (MLPixelTrainerConfig) userData, context.getDocument() );
                return;
            }

            if (userData is ObjectClassificationConfiguration)
            {
                RunOC( (ObjectClassificationConfiguration) userData );
                return;
            }
        }

        private void CreateNewPipeline(DocumentPipelines pipelines, object userData)
        {
            string label = "";
            if (userData is MLPixelTrainerConfig)
            {
                label = "Machine Learning Segmentation";
            }
            else if (userData is ObjectClassificationConfiguration)
            {
                label = "Machine Learning Object Classification";
            }

            // Unrecognised user data adds the pipeline with an empty label.
            pipelines.AddNewPipeline(label, null, true);
        }

        private OperationAdapter GetOperation(string id)
        {
            return new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(id) );
        }

        private void PreparePipeline(OperationAdapter[] operationAdapters)
        {
            foreach (var operationAdapter in operationAdapters)
            {
                AnalysisCommands.AddOperation(experiment, operationAdapter);
            }
        }

        private void SetRoiToCurrentFrame( MLPixelTrainerConfig config )
        {
            // Treats the first pipeline item as a selection operation: 3D classifiers select a
            // volume, others a single slice, and the feature zoom becomes its scaling.
            var selectionOp = (SelectionOperation)experiment.Pipeline.Items[0].Operation;
            bool is3DClassification = config.Classifier?.Uses3DFeatures ?? false;
            selectionOp.SelectionHint = is3DClassification ? SelectionHint.Volume : SelectionHint.Slice;
            selectionOp.Scaling = config.FeatureZoom;
        }
    }
}
