/*
 * Turns a list of file paths into batch analysis items, one per image scope to analyse, and
 * records the files that cannot be used. The job walks the files in order on the monitor. For each
 * file it looks up the document, sets it aside if analysis already holds it, reads its scopes
 * under a document lock, and appends one item per scope to a shared result object. That result is
 * published only after every file has been processed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.ui;
using calnera.browser;
using calnera.analysis.core;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using calnera.ImageAbstraction;
using calnera.analysisui.multiRunPanel;

namespace calnera.analysisui.jobs
{
    /// <summary>
    /// Accumulator for one run. A file that analysis already holds appears in both NeedToClose and
    /// SkippedFiles.
    /// </summary>
    internal class GatherBatchAnalysisItemResult
    {
        public List<BatchAnalysisItem> Items { get; } = new List<BatchAnalysisItem>();
        public List<string> NeedToClose { get; } = new List<string>();
        public List<string> SkippedFiles { get; } = new List<string>();
        public bool HasMultiImageSetFiles { get; set; } = false;

    }

    internal class GatherBatchAnalysisItemJob : Job
    {
        public GatherBatchAnalysisItemJob() : base()
        {
            Name = Resources.Messages.GatherDocumentsForBatchAnalysis;
        }

        public string[] Files { get; set; }

        public bool DefaultScopeOnly { get; set; }

        public GatherBatchAnalysisItemResult AnalyseResult { get; private set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            // With no files the job returns OK and leaves AnalyseResult null, which is the same
            // state a canceled run leaves.
            if (Files == null || Files.Length == 0)
            {
                return JobResult.OK;
            }

            monitor.BeginTask(Files.Length);

            GatherBatchAnalysisItemResult result = new GatherBatchAnalysisItemResult();
            foreach (string file in Files)
            {
                // Cancellation is checked only between files, so the file in progress always
                // finishes first.
                if (monitor.IsCanceled)
                {
                    return JobResult.Cancel;
                }
                AddFileCore(monitor, result, file, null, DefaultScopeOnly);
                monitor.Worked();
            }

            AnalyseResult = result;

            return JobResult.OK;
        }



        /// <summary>
        /// Documents that pass this check are reported through NeedToClose and are not gathered.
        /// </summary>
        public static bool IsUsedByAnalysis(browser.Document document)
        {
            if (PipelineService.GetExperimentAdapter(document) != null)
                return true;

            MultiRunConfig multiRunConfig = MultiRunConfig.GetMultiRunConfig(document);

            if (multiRunConfig?.OpenInViewerContext != null)
                return true;

            return false;
        }

        private static void AddFileCore(IProgressMonitor monitor, GatherBatchAnalysisItemResult result, 
            string filename, IEnumerable<string> selectedScopes, bool defaultScopeOnly)
        {
            // A file with no document is only recorded as skipped; it gets no items and no close
            // request.
            Document document = Browser.DocumentHandler.getDocumentForFile(filename, false);
            if (document == null)
            {
                result.SkippedFiles.Add(filename);
                return;
            }

            string documentPath = document.getFilePath();

            string shortFilename = document.getFileName();
            monitor.Task = shortFilename;

            if (IsUsedByAnalysis(document))
            {
                result.NeedToClose.Add(filename);
                result.SkippedFiles.Add(filename);
                return;
            }

            ScopeDescriptor[] scopes;
            // Scopes are read while the document lock is held, and the finally block releases the
            // lock on every path, including failures.
            DocumentLock documentLock = new DocumentLock(document);

            IEnumerable<BatchAnalysisItem> itemsForScopes;
            try
            {
                documentLock.Acquire();
                var _id = document.ImageContainer.DefaultImage.Id;

                if (selectedScopes != null)
                {
                    scopes = 
                        selectedScopes
                        .Select(id => document.ImageContainer.GetImage(id))
                        .Where(scope => scope != null)
                        .Select(scope => 
                        new ScopeDescriptor()
                        {
                            ScopeId = scope.Id,
                            ScopeName = ScopeLabelProvider.GetLabel(scope)
                        })
                        .ToArray();
                } 
                else if (defaultScopeOnly)
                {
                    // With defaultScopeOnly set, only the default image becomes a scope. Otherwise
                    // every descriptor the label provider returns for the document is used.
                    IImage5D image = document.ImageContainer.DefaultImage;
                    if (image != null)
                    {
                        scopes = new ScopeDescriptor[1];
                        scopes[0] = new ScopeDescriptor();
                        scopes[0].ScopeId = image.Id;
                        scopes[0].ScopeName = ScopeLabelProvider.GetLabel(image);
                    } else
                    {
                        scopes = new ScopeDescriptor[0];
                    }
                }
                else
                {
                    scopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);
                }
                
            }
            catch
            {
                // Any exception while reading scopes marks the file as skipped and leaves it with
                // no scopes, so it adds no items.
                result.SkippedFiles.Add(filename);

                scopes = new ScopeDescriptor[0];
            }
            finally
            {
                documentLock.Release();
            }

            // Items are built after the lock is released, from the path and descriptors gathered
            // earlier. AddRange below enumerates this lazy Select immediately.
            itemsForScopes = scopes.Select(sd => new BatchAnalysisItem(documentPath, sd.ScopeId, sd.ScopeName));
            // The flag stays true once any file yields more than one scope. For example, files
            // with one and three scopes give four items and set the flag.
            result.HasMultiImageSetFiles |= scopes.Length > 1;
     
            result.Items.AddRange(itemsForScopes);
        }
    }
}
