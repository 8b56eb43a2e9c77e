/*
 * Exposes a document's analysis pipelines over gRPC: listing them, opening one, reading the active
 * one and importing one from a file. Each call first resolves the viewer context for the
 * referenced document. It then does the rest inside ServiceHelper.RunAsyncUI, running the
 * show-analysis-panel action before it works with the document's experiment adapter. A pipeline's
 * Name serves as its remote Id, and missing pipelines are reported as RpcException with NotFound.
 */
using calnera.analysis.ui;
using calnera.analysisui;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using calnera.vision.remote.v1;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using PipelineService = calnera.vision.remote.v1.PipelineService;

namespace calnera.vision.remote;

internal class PipelineServiceImpl : PipelineService.PipelineServiceBase
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(PipelineServiceImpl));
    
    public override async Task<GetPipelinesResponse> GetPipelines(DocumentReference document, ServerCallContext context)
    {
        var vc = await document.GetViewerContext();

        return await ServiceHelper.RunAsyncUI(() =>
        {
            // The Select is deferred, so the conversion runs only when AddRange enumerates it
            // below, after the panel action.
            var pipelineDescriptors = DocumentPipelines.GetDocumentPipelines(vc.getDocument()).Select(p => GetPipelineDescriptor(p));

            BrowserUI.ActionManager.runActionWithLogging("analysisui.showAnalysisPanel", vc, null, "bridge");

            var expAdapter = calnera.analysisui.PipelineService.GetExperimentAdapter(vc.getDocument());

            var availablePipelines = new GetPipelinesResponse();
            availablePipelines.Pipelines.AddRange(pipelineDescriptors);
            return availablePipelines;
        });
    }

    public override async Task<Empty> OpenPipeline(OpenPipelineRequest request, ServerCallContext context)
    {
        var vc = await request.TargetDocument.GetViewerContext();

        return await ServiceHelper.RunAsyncUI(() =>
        {
            var doc = vc.getDocument();
            // Pipelines are matched by Name against the requested Id; with duplicate names the
            // first one wins.
            var pipeline = DocumentPipelines.GetDocumentPipelines(doc).FirstOrDefault(p => p.Name == request.Pipeline.Id);
            if (pipeline is null)
            {
                Logger.Error("Cannot open pipeline. Specified pipeline not found!");
                throw new RpcException(new Status(StatusCode.NotFound, "Specified pipeline not found."));
            }

            BrowserUI.ActionManager.runActionWithLogging("analysisui.showAnalysisPanel", vc, null, "bridge");

            calnera.analysisui.PipelineService.GetExperimentAdapter(doc).OpenPipeline(pipeline);
            return new Empty();
        });
    }

    public override async Task<PipelineInfo> GetActivePipeline(DocumentReference document, ServerCallContext context)
    {
        var vc = await document.GetViewerContext();

        return await ServiceHelper.RunAsyncUI(() =>
        {
            BrowserUI.ActionManager.runActionWithLogging("analysisui.showAnalysisPanel", vc, null, "bridge");
            var expAdapter = calnera.analysisui.PipelineService.GetExperimentAdapter(vc.getDocument());
            // Covers both a missing experiment and an experiment without a pipeline descriptor.
            if (expAdapter.Experiment?.PipelineDescriptor is null)
                throw new RpcException(new Status(StatusCode.NotFound, "No active pipeline found."));

            return GetPipelineDescriptor(expAdapter.Experiment.PipelineDescriptor);
        });
    }
    
    public override async Task<PipelineInfo> ImportPipeline(ImportPipelineRequest request, ServerCallContext context)
    {
        var vc = await request.TargetDocument.GetViewerContext();

        return await ServiceHelper.RunAsyncUI(() =>
        {
            BrowserUI.ActionManager.runActionWithLogging("analysisui.showAnalysisPanel", vc, null, "bridge");
            var expAdapter = calnera.analysisui.PipelineService.GetExperimentAdapter(vc.getDocument());
            PipelineActions.ImportPipelineFile(expAdapter, request.FilePath);

            // The returned info describes whatever pipeline the experiment holds after the import.
            var pipelineDescriptor = expAdapter.Experiment.PipelineDescriptor;

            return GetPipelineDescriptor(pipelineDescriptor);
        });
    }
    
    /// <summary>
    /// Name fills both the reference Id and the display name, so OpenPipeline can find a listed
    /// pipeline again by the Id it got here. Null strings become empty because protobuf string
    /// fields reject null. The dates are converted to UTC and formatted with DateTime.ToString, so
    /// their text follows the current culture.
    /// </summary>
    private PipelineInfo GetPipelineDescriptor(PipelineDescriptor pipelineDescriptor)
    {
        return new PipelineInfo
        {
            Reference = new PipelineReference { Id = pipelineDescriptor.Name ?? string.Empty },
            Name = pipelineDescriptor.Name ?? string.Empty,
            Description = pipelineDescriptor.Description ?? string.Empty,
            Created = pipelineDescriptor.Created.ToUniversalTime().ToString(),
            Modified = pipelineDescriptor.Modified.ToUniversalTime().ToString()
        };
    }
}
