/*
 * Runs an import of one source file as a Job. The file is analyzed into an import problem, the
 * target is pointed at TargetFile in append or overwrite mode, and an output image locator gets a
 * scope 0 filled from the first analyzed entry. The source is then mapped into it sparsely or as
 * is, and the definition goes to a runner that does the writing.
 */
using System;
using Microsoft.Extensions.Logging;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.MediaHandler;
using importcore.intern;
using importexportcore.util;

namespace calnera.browser.importexport
{
    public class SingleFileImportJob : Job
    {
        public SingleFileImportJob()
        {
            Name = "Import operation";
        }

        public string SourceFile { get; set; }

        public string TargetFile { get; set; }

        public bool Append { get; set; }

        public bool SaveOnFinish { get; set; }

        public IErrorHandler ErrorHandler { get; set; }

        /// <summary>
        /// The logger is looked up on every access rather than stored.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger Logger
        {
            get { return Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(SingleFileImportJob)); }
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // The analyzer takes a list of files, so the single source is wrapped in a one-element
            // array.
            string[] files = new string[] { SourceFile };

            ImportProblem problem = new ImportProblem();
            ImportProblemAnalyzer analyzer = new ImportProblemAnalyzer(ImportExportCore.MediaHandlerRegistry);
            // Analysis gets a null monitor, so only the runner's work is reported through the
            // job's monitor.
            analyzer.Analyze(problem, files, new NullProgressMonitor());

            // No analyzed entries means the file was not understood: it is logged, ErrorHandler is
            // notified if set, and the job stops with FINISH_ERROR before the target is touched.
            if (problem.ImportInfoList.Count == 0)
            {
                string msg = String.Format("Unable to analyze import file '{0}'.", SourceFile);
                Logger.ErrorFormat(msg, new object[] {  });
                if (ErrorHandler != null)
                {
                    ErrorHandler.HandleError(new ErrorDescription(msg));
                }
                return JobResult.FINISH_ERROR;
            }

            problem.TargetFile.Filename = TargetFile;
            // Only Append or Overwrite are chosen here; this job never sets Update.
            problem.TargetFile.WriteMode = Append ? WriteModes.Append : WriteModes.Overwrite;

            ImportExportDefinition importExportDefinition = problem.ImportDefinition;
            // Scope 0 must be set before the scope lookup and the two import calls below, which
            // all read DefaultTargetScope.
            problem.TargetFile.DefaultTargetScope = 0;
            importExportDefinition.Root.Operators = problem.OperatorList;
            importExportDefinition.ErrorHandler = ErrorHandler;

            OutputImageLocator outputImageLocator = SingleFileImport.CreateOutputImageLocator(problem);
            importExportDefinition.Outputs.Add(outputImageLocator);

            // Only the first analyzed entry is imported; any further entries are ignored.
            ImportScopeInfo info = problem.ImportInfoList[0];

            IEDScope outputScope = outputImageLocator.GetScope(problem.TargetFile.DefaultTargetScope);
            // A missing scope 0 is created with index 0 and identifier "0"; an existing one is
            // reused and only has its attributes copied over from the entry.
            if (outputScope == null)
            {
                outputScope = new IEDScope(problem.ImportDefinition);
                outputScope.CopyAttributes(info);
                outputScope.IEDIndex = problem.TargetFile.DefaultTargetScope;
                outputScope.Identifier = problem.TargetFile.DefaultTargetScope.ToString();
                SingleFileImport.SetOutputScopeName(outputScope, info, new System.Collections.Generic.HashSet<string>());
                outputImageLocator.AllScopes.Add(outputScope);
            }
            else
            {
                outputScope.CopyAttributes(info);
            }

            System.Drawing.Point translation = problem.TargetFile.Translation;

            if (info.isSparseFile)
            {
                SingleFileImport.ImportSparseFile(info, outputImageLocator, problem.TargetFile.DefaultTargetScope, false, translation);
            }
            else
            {
                SingleFileImport.ImportFileAsIs(info, outputImageLocator, problem.TargetFile.DefaultTargetScope, translation);
            }

            ImportExportRunner runner = new ImportExportRunner(importExportDefinition);

            runner.SaveOnFinish = SaveOnFinish;
            runner.run(monitor);

            // Cancellation is checked only after the runner returns; a canceled run reports
            // FINISH_CANCELED instead of FINISH_OK.
            if (monitor.IsCanceled)
                return JobResult.FINISH_CANCELED;

            return JobResult.FINISH_OK;
        }
    }
}
