using calnera.analysis.design;
using calnera.analysis.impl;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public class AnalysisPipelineFileJob : AnalysisPipelineJob
    {
        public AnalysisPipelineFileJob()
        {
            this.Name = "Analysis Pipeline";
            this.SaveDocument = false;
        }

        /// <summary>
        /// Gets the path to the pipeline file. 
        /// This may be an XML file that contains the pipeline definition or a protected document that contains the pipeline definition in its description.
        /// </summary>
        public required string PipelineFile { get; set; }

        /// <summary>
        /// Gets the path to the document to be processed by the pipeline. 
        /// Only used when ReconfigureSelection is set; otherwise the path specified by the pipeline’s selection operation is used.
        /// </summary>
        public string? DocumentFile { get; set; }

        /// <summary>
        /// Gets whether implicit and explicit selection operations should be updated with the specified file before running the pipeline.
        /// Implicit selection operations need to know the current document setup.
        /// Explicit selection operations are reconfigured using the specified file.
        /// Requires DocumentFile to be set.
        /// </summary>
        public bool ReconfigureSelection { get; set; }

        /// <summary>
        /// Gets whether to save changes made to the document.
        /// </summary>
        public bool SaveDocument { get; set; }

        /// <summary>
        /// Gets whether to open the the document as read-only.
        /// </summary>
        public bool OpenDocumentReadOnly { get; set; }

        /// <summary>
        /// Loads the pipeline, opens the document it selects or the given one, runs the pipeline
        /// under a document lock, and saves only on success when saving is allowed.
        /// </summary>
        public override AnalysisJobResult Run(IProgressMonitor monitor)
        {
            this.Pipeline = LoadPipelineFile(PipelineFile);
            if (this.Pipeline == null)
            {
                return AnalysisJobResult.Failed;
            }

            if (this.Runner == null)
            {
                Runner = new PipelineRunner();
            }

            // Changes are not reverted, so the work is kept for the save below.
            Runner.SaveChanges = this.SaveDocument;
            Runner.RevertChanges = false;

            // The first item must be the selection operation; throws if the pipeline has no items.
            var selection = this.Pipeline.Items[0].Operation as SelectionOperation;
            IDocument document;
            if (selection == null)
            {
                this.CheckErrorHandler();
                var desc = new ErrorDescription("Pipeline has no selection operation!", new ErrorSolution[] { ErrorSolution.Abort });
                this.ErrorHandler!.HandleError(desc);
                return AnalysisJobResult.Failed;
            }

            if (ReconfigureSelection)
            {
                if (this.DocumentFile == null)
                {
                    this.CheckErrorHandler();
                    var desc = new ErrorDescription("Document file must be specified when reconfiguring selection operation!", new ErrorSolution[] { ErrorSolution.Abort });
                    this.ErrorHandler!.HandleError(desc);
                    return AnalysisJobResult.Failed;
                }

                // OpenDocument may return null; the image Id is then null, and the settings still
                // take the given path.
                document = OpenDocument(DocumentFile);
                var image = document?.ImageContainer.DefaultImage;
                var settings = new SelectionOperationSettings()
                {
                    Channels = selection.Channels,
                    Scaling = selection.Scaling,
                    FilePath = DocumentFile,
                    ImageSetId = image?.Id
                };
                // Scope is taken from the image after the settings have been built.
                settings.UpdateFromScope(image);

                selection.Settings = settings;
            }
            else
            {
                document = OpenDocument(selection.FilePath);
            }

            using (AnalysisCore.Site.AcquireDocumentLock(document, this.Name))
            {
                var result = base.Run(monitor);
                // Saving needs a successful run, a writable document and SaveDocument set.
                if (result == AnalysisJobResult.Successful && !OpenDocumentReadOnly && SaveDocument)
                {
                    AnalysisCore.Site.SaveDocument(document);
                }
                return result;
            }
        }

        private IDocument OpenDocument(string path) => AnalysisCore.Site.TryOpenDocument(path, this.OpenDocumentReadOnly);
    }
}
