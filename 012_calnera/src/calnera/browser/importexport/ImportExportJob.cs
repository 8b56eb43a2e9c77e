/*
 * Background job that runs an already built ImportExportDefinition. If there is exactly one output
 * and its document is open, the job first executes an import command on that document. After a run
 * that was not canceled, it logs product usage with the time span, the first input's file
 * extension and the first input's media handler id. This logging happens only if the first
 * output's document is open. Jobs of this type carry a scheduling rule that conflicts only with
 * rules of its own type.
 */
using System;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.importexport;
using calnera.objectstore;

namespace calnera.browser.importexport
{
    public class ImportExportJob : Job
    {
        public ImportExportJob(ImportExportDefinition definition)
        {
            m_definition = definition;
            Name = "Import operation";
            Rule = new ImportJobRule();
        }

        public ImportExportDefinition Definition
        {
            get { return m_definition; }
        }

        public bool SaveOnFinish { get; set; }

        public AcquisitionFinishedFlags Flags { get; set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            // The start time is taken before InitCommand, so the logged span covers the command as
            // well as the runner.
            var startTime = DateTime.Now;
            var executor = new importcore.intern.ImportExportRunner(m_definition);
            InitCommand(m_definition);

            //.. perform setup job
            executor.SaveOnFinish = SaveOnFinish;
            executor.Flags = Flags;
            executor.run(monitor);

            var endTime = DateTime.Now;
            if (!monitor.IsCanceled)
            {
                var outDescription = Definition.Outputs.FirstOrDefault();
                Document? doc = null;
                if (Browser.DocumentHandler.isDocumentOpen(outDescription.ResourcePath))
                    doc = Browser.DocumentHandler.getDocumentForFile(outDescription.ResourcePath, false);
                
                var extension = System.IO.Path.GetExtension
                    (Definition.Inputs
                .FirstOrDefault()?
                .ResourcePath);
                // Path.GetExtension keeps the leading dot: "scan.tif" gives ".tif", which becomes
                // "tif". A missing first input gives null, and a path without an extension gives
                // an empty string.
                if (!string.IsNullOrEmpty(extension))
                    extension = extension.Replace(".",string.Empty);

                var reader = Definition.Inputs.FirstOrDefault()?.MediaHandlerId;

                if (doc != null)
                    Vision.ProductUsage.ProductUsage.LogFileOpen(doc, startTime, endTime, extension, reader);
            }
            return monitor.IsCanceled ? JobResult.CANCELED : JobResult.DONE;
        }

        private void InitCommand(ImportExportDefinition definition)
        {
            // With zero or several outputs, no command is created.
            if (definition.Outputs.Count != 1)
                return;
            var fileName = definition.Outputs[0].ResourcePath;

            if (!Browser.DocumentHandler.isDocumentOpen(fileName))
                return;
            
            var importCommand = new importcore.intern.ImportCommand(Browser.DocumentHandler.getDocumentForFile(fileName, false), this, definition);
            Browser.ExecuteCommand(importCommand);
        }

        private class ImportJobRule : ISchedulingRule
        {
            public bool isConflicting(ISchedulingRule rule)
            {
                // Any two rules of this type conflict, whatever definitions their jobs carry.
                return rule is ImportJobRule;
            }
        }

        private readonly ImportExportDefinition m_definition;
    }
}
