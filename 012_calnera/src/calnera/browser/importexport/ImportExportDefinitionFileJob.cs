/*
 * Background job that loads an import/export definition from an XML file and executes it with
 * ImportExportRunner. Loading happens inside run, so errors from reading the file surface from run
 * and not from the constructor.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.browser.importexport;

namespace calnera.browser.importexport
{
    public class ImportExportDefinitionFileJob : Job
    {
        public ImportExportDefinitionFileJob(string importExportDefinitionFile)
        {
            m_filename = importExportDefinitionFile;
            Name = "Import operation";
        }

        /// <summary>
        /// This error handler is attached to the loaded definition; with the other constructor it
        /// stays null.
        /// </summary>
        public ImportExportDefinitionFileJob(string importExportDefinitionFile, IErrorHandler errorHandler)
        {
            m_filename = importExportDefinitionFile;
            m_errorHandler = errorHandler;
            Name = "Import operation";
        }

        public string File
        {
            get { return m_filename; }
        }

        public IErrorHandler  ErrorHandler => m_errorHandler;

        public bool SaveOnFinish { get; set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            //.. load definition from xml
            monitor.Task = "Loading import definition file";
            var reader = new importcore.xml.ImportExportDefinitionReader();
            var definition = new ImportExportDefinition();
            reader.Load(definition, m_filename);
            definition.ErrorHandler = m_errorHandler;

            //.. perform setup job
            monitor.Task = "Executing import definition";
            var executor = new importcore.intern.ImportExportRunner(definition);
            // SaveOnFinish must be set before run, because it is copied to the runner only at this
            // point.
            executor.SaveOnFinish = SaveOnFinish;
            executor.run(monitor);

            // The result reflects only cancellation: it is DONE whenever run returns and the
            // monitor is not canceled.
            return monitor.IsCanceled ? JobResult.CANCELED : JobResult.DONE;
        }

        private readonly string m_filename;
        private readonly IErrorHandler  m_errorHandler;
    }
}
