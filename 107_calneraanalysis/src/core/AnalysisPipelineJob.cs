/*
 * Runs the pipeline held in Pipeline through a PipelineRunner, and lets derived jobs first build
 * that pipeline from an XML file or an XML string. CheckErrorHandler fills ErrorHandler from the
 * site's handler or, if that is null too, a NullErrorHandler. Run and both loaders call it before
 * they need a handler, so the handler is resolved on first use and then reused.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using calnera.ImageAbstraction;

using AS = calnera.analysis.AnalysisCore;

namespace calnera.analysis.core
{
    public class AnalysisPipelineJob : AnalysisJob
    {
        public AnalysisPipelineJob()
        {
            this.Name = "Analysis Pipeline";
        }

        public Pipeline? Pipeline { get; set; }

        public PipelineRunner? Runner { get; set; }

        public IErrorHandler? ErrorHandler { get; set; }

        public override AnalysisJobResult Run(IProgressMonitor monitor)
        {
            Pipeline? pipeline = this.Pipeline;
            if (pipeline == null)
            {
                return AnalysisJobResult.Failed;
            }

            // A new runner is created when none is set, but it is not stored back on Runner.
            PipelineRunner runner = this.Runner ?? new PipelineRunner();
            // A handler already set on the runner is kept; only a missing one is filled from this
            // job.
            if (runner.ErrorHandler == null)
            {
                this.CheckErrorHandler();
                runner.ErrorHandler = ErrorHandler;
            }

            return runner.RunPipeline(pipeline, monitor);
        }

        [MemberNotNull(nameof(ErrorHandler))]
        protected void CheckErrorHandler()
        {
            if (ErrorHandler == null)
            {
                ErrorHandler = AS.Site.ErrorHandler;
            }

            if (ErrorHandler == null)
            {
                ErrorHandler = new NullErrorHandler();
            }
        }

        protected Pipeline? LoadPipelineFile(string file, string? pipelineId = null)
        {
            CheckErrorHandler();
            var pipeline = new Pipeline(ErrorHandler);
            var xml = new PipelineXml();
            xml.LoadFile(pipeline, file, ErrorHandler);
            // An id read from the XML wins; otherwise the given id is used, else the file name
            // without extension, e.g. "cells.xml" gives "cells".
            pipeline.Id ??= pipelineId ?? Path.GetFileNameWithoutExtension(file);
            return pipeline;
        }

        protected Pipeline? LoadPipelineXml(string xml, string pipelineId)
        {
            CheckErrorHandler();
            var pipeline = new Pipeline(ErrorHandler);
            var xmlLoader = new PipelineXml();
            xmlLoader.LoadXml(pipeline, xml, ErrorHandler);
            pipeline.Id ??= pipelineId;
            return pipeline;
        }
    }
}
