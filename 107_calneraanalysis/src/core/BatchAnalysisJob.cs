/*
 * Runs one batch item through an analysis pipeline and afterwards rolls back the analysis object
 * stores it touched. Run loads the pipeline from a file or an XML string when none was assigned,
 * and creates a default runner if needed. It then locks the item's document, lets the item adapt
 * the pipeline, configures every operation and reports their warnings and errors, runs the base
 * job and, if asked, saves the document. The finally block rolls back the object store of the
 * item's document and of every active document, and closes the pipeline only when this job loaded
 * it.
 */
namespace calnera.analysis.core
{
    using System;
    
    using ImageAbstraction;
    using Microsoft.Extensions.Logging;

    public class BatchAnalysisJob : AnalysisPipelineJob
    {
        public required IBatchAnalysisItem Item { get; init; }
        public bool SaveDocumentAfterSuccessfulRun { get; init; }
        public bool RevertOnCancel { get; init; }
        /// <summary>
        /// Individual pipeline errors
        /// are already logged by the runner.
        /// </summary>
        public bool SuppressSummaryErrors { get; init; }
        public string? PipelineId { get; set; }

        readonly IAnalysisSite m_site = AnalysisCore.Site;
        string? m_pipelineXML;
        string? m_pipelineFilename;

        public BatchAnalysisJob() 
        {
            Name = "Batch Analysis";
        }

        /// <summary>
        /// Clears the file name, so the XML string becomes the only pipeline source; the last of
        /// the two setters called wins.
        /// </summary>
        public void SetPipelineXML(string pipelineXML)
        {
            m_pipelineFilename = null;
            m_pipelineXML = pipelineXML;
        }

        /// <summary>
        /// Clears any XML string; EnsurePipelineIsLoaded prefers a non-empty file name anyway.
        /// </summary>
        public void SetPipelineFile(string pipelineFilename)
        {
            m_pipelineXML = null;
            m_pipelineFilename = pipelineFilename;
        }


        public override AnalysisJobResult Run(IProgressMonitor monitor)
        {
            // Captured before loading: a pipeline the caller did not supply is owned by this job
            // and closed in the finally block.
            bool shouldCloseOnExit = (Pipeline == null);

            CheckErrorHandler();

            // A missing item, or a pipeline that is empty or could not be loaded, counts as
            // success with nothing done.
            if (Item == null)
            {
                return AnalysisJobResult.Successful;
            }

            EnsurePipelineIsLoaded();

            if (Pipeline == null || Pipeline.Items.Count == 0)
            {
                return AnalysisJobResult.Successful;
            }

            // Default runner if the caller gave none: changes are saved, not reverted, and
            // cancellation reverts only when RevertOnCancel is set.
            if (Runner == null)
            {
                var runner = new PipelineRunner();
                runner.RevertChanges = false;
                runner.RevertChangesOnCancel = RevertOnCancel;
                runner.SaveChanges = true;
                Runner = runner;
            }

            IDocument? currentDocument = Item.GetCurrentDocument();

            // Fails without calling the error handler when the item's document cannot be found.
            if (currentDocument == null)
            {
                return AnalysisJobResult.Failed;
            }

            // The lock covers adaptation, configuration, the run and the rollback in the finally
            // block.
            using (IDisposable? documentLock = m_site.AcquireDocumentLock(currentDocument, "Multi Run Analysis"))
            {
                try
                {

                    monitor.Task = "Configure Pipeline";
                    // Any exception from AdaptPipeline, such as a missing selection operation or
                    // an unknown image set, is reported as one generic error with Abort.
                    try
                    {
                        Item.AdaptPipeline(Pipeline);
                    }
                    catch
                    {
                        this.ErrorHandler!.HandleError(new ErrorDescription("Pipeline Adaptation failed."
                            , ErrorSolution.Abort));
                        return AnalysisJobResult.Failed;
                    }

                    // The result is kept, and every operation's LastResult is still examined
                    // below, so each problem is reported individually.
                    bool pipelineConfigureResult = Pipeline.ConfigureAll();

                    bool operationError = false;
                    // Warnings are reported only for results that are otherwise OK; each error is
                    // reported with Continue and sets operationError.
                    for (int i = 0; i < Pipeline.Count; i++)
                    {
                        OperationAdapter operationAdapter = Pipeline[i];
                        OperationResult lastResult = operationAdapter.LastResult;

                        if (lastResult != null && lastResult.IsOk && lastResult.HasWarning)
                        {
                            ErrorHandler!.HandleWarning(operationAdapter.Name + ": " + lastResult.Message);
                        }

                        if (lastResult != null && lastResult.IsError)
                        {
                            ErrorDescription errors = new ErrorDescription(operationAdapter.Name, lastResult.Message, ErrorSolution.Continue);
                            errors.EventId = lastResult.EventId;
                            errors.Exception = lastResult.Exception;
                            operationError = true;
                            ErrorHandler!.HandleError(errors);
                        }
                    }


                    // The summary error is left out only when suppression is requested and an
                    // operation error was already reported; with suppression on but no operation
                    // error it is still sent, so the failure never goes unreported.
                    if (!pipelineConfigureResult)
                    {
                        if (!SuppressSummaryErrors || !operationError)
                        {
                            var errors = new ErrorDescription("Pipeline Configuration failed."
                                , Item.ItemDescription
                                , ErrorSolution.Continue);
                            ErrorHandler!.HandleError(errors);
                        }
                        return AnalysisJobResult.Failed;
                    }

                    var runResult = base.Run(monitor);

                    // Cancellation is returned as is, with no error reported.
                    if (runResult == AnalysisJobResult.Canceled)
                    {
                        return AnalysisJobResult.Canceled;
                    }

                    if (runResult != AnalysisJobResult.Successful)
                    {
                        if (!SuppressSummaryErrors)
                        {
                            var errors = new ErrorDescription("Executing Pipeline failed.", Item.ItemDescription, ErrorSolution.Continue);
                            errors.EventId = AnalysisEventIds.AnalysisCore_BatchAnalysisJobFailed;
                            ErrorHandler!.HandleError(errors);
                        }
                        return AnalysisJobResult.Failed;
                    }

                    // Saving happens only after a successful run.
                    if (SaveDocumentAfterSuccessfulRun)
                    {
                        m_site.SaveDocument(currentDocument);
                    }

                    return AnalysisJobResult.Successful;
                }
                finally
                {
                    // Runs on every return, including the early failure after adaptation; the
                    // item's document is added to the pipeline's own ActiveDocuments list so it is
                    // rolled back even if no operation touched it.
                    var activeDocuments = Pipeline.ActiveDocuments;

                    // might be null, if the pipeline did not start working at all
                    if (currentDocument != null && !activeDocuments.Contains(currentDocument))
                    {
                        activeDocuments.Add(currentDocument);
                    }

                    foreach (var document in activeDocuments)
                    {
                        // might be null, if the pipeline did not start working at all
                        if (document?.ImageContainer != null)
                        {
                            // Each rollback is wrapped in BeginObjectUpdate and EndObjectUpdate on
                            // the analysis object store; documents without an image container are
                            // skipped.
                            m_site.BeginObjectUpdate(document, useAnalysis: true);
                            m_site.GetObjectStoreFactory(document, useAnalysis: true).Rollback();
                            m_site.EndObjectUpdate(document, useAnalysis: true);
                        }
                    }

                    if (shouldCloseOnExit)
                    {
                        // Closed with a NullProgressMonitor so that closing reports no progress to
                        // the job's monitor.
                        Pipeline.Close(new NullProgressMonitor());
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when a pipeline is already set; if neither source is set, Pipeline stays
        /// null and Run returns success.
        /// </summary>
        void EnsurePipelineIsLoaded()
        {
            if (Pipeline == null)
            {
                if (!String.IsNullOrEmpty(m_pipelineFilename))
                {
                    Pipeline = LoadPipelineFile(m_pipelineFilename, PipelineId);
                }
                else if (m_pipelineXML != null)
                {
                    Pipeline = LoadPipelineXml(m_pipelineXML, PipelineId);
                }
            }
        } 
    }
}
