/*
 * Builds a SAM predictor as a background job and exposes it through Predictor once run finishes.
 * The job carries SAMJobSchedulingRule, whose isConflicting reports a conflict with every other
 * instance of that rule, so this job, the encoder job and the cleanup job all conflict with one
 * another. The model type and GPU choice are fixed at construction and passed unchanged to the
 * predictor.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using calnera.browser.jobs;

namespace calnera.deeplearning.sam
{
    class SAMJobSchedulingRule : ISchedulingRule
    {
        public bool isConflicting(ISchedulingRule rule)
        {
            return (rule is SAMJobSchedulingRule);
        }
    }

    public class CreatePredictorJob : Job
    {
        private SamModelType m_modelType;
        private SamGpuSupport m_gpuSupport;

        public CreatePredictorJob(SamModelType modelType, SamGpuSupport gpuSupport)
        {
            m_modelType = modelType;
            m_gpuSupport = gpuSupport;

            Name = "Setup SAM predictor";
            Rule = new SAMJobSchedulingRule();
        }

        public ISamPredictor Predictor { get; internal set; }

        /// <summary>
        /// Predictor is set before the cancellation check, so a canceled run still leaves the
        /// loaded predictor in place; only the exception paths below clear it.
        /// </summary>
        public override JobResult run(ImageAbstraction.IProgressMonitor monitor)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                monitor.BeginTask(1);

                Predictor = new SamPredictor(m_modelType, m_gpuSupport, monitor.Token);

                if (monitor.IsCanceled) { return JobResult.Canceled; }
                if (Predictor == null) { return JobResult.Error; }

                Trace.WriteLine($"Setup SAM predictor ({m_modelType}) tooks: {stopwatch.ElapsedMilliseconds}ms");
                monitor.Worked();

                return JobResult.Finished;
            }
            catch (FileNotFoundException ex)
            {
                LogManager.GetLogger(typeof(CreatePredictorJob)).Error($"Unable to load SAM model file '{ex.FileName}'", ex);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(CreatePredictorJob)).Error("Unable to create SAM predictor", ex);
            }

            Predictor = null;
            return JobResult.Error;
        }
    }
}
