/*
 * Runs the SAM image encoder as a background job and stores the resulting embedding tensor in a
 * caller-supplied SamEmbeddings container. It uses the shared SAM scheduling rule, so it conflicts
 * with predictor setup and cleanup jobs, and it can wait a fixed delay before encoding.
 * Cancellation is checked before and after encoding and also decides the result when encoding
 * throws.
 */
using System;
using System.Diagnostics;
using System.Threading;
using calnera.ImageAbstraction;
using Microsoft.ML.OnnxRuntime.Tensors;
using calnera.browser.jobs;

namespace calnera.deeplearning.sam
{
    public class EncoderJob : Job
    {
        /// <summary>
        /// Identity token matched by belongsTo, letting callers address all encoder jobs as one
        /// family.
        /// </summary>
        public static readonly object Family = new object();

        private SamPredictor m_predictor;
        private Tensor<byte> m_image;
        private int m_initialDelay;

        public EncoderJob(ISamPredictor predictor, Tensor<byte> image, SamEmbeddings embeddingsContainer, int initialMillisecondsDelay = 0)
        {
            if (predictor == null)
            {
                throw new ArgumentNullException(nameof(predictor));
            }
            if (embeddingsContainer == null)
            {
                throw new ArgumentNullException(nameof(embeddingsContainer));
            }

            m_predictor = predictor as SamPredictor;
            Rule = new SAMJobSchedulingRule();
            m_image = image;
            m_initialDelay = initialMillisecondsDelay;
            Embeddings = embeddingsContainer;
            Name = "Encoding image";
        }

        public SamEmbeddings Embeddings { get; internal set; }

        public int Plane => Embeddings.Plane;

        public override JobResult run(IProgressMonitor monitor)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                monitor.BeginTask(1);

                // The delay is a plain sleep on the job thread and does not watch the monitor;
                // cancellation is only seen after it ends.
                if (m_initialDelay > 0)
                {
                    Thread.Sleep(m_initialDelay);
                }

                if (monitor.IsCanceled) { return JobResult.Canceled; }

                Embeddings.Tensor = m_predictor.Encode(m_image, monitor.Token);

                if (monitor.IsCanceled) { return JobResult.Canceled; }
                if (Embeddings == null) { return JobResult.Error; }

                Trace.WriteLine($"Computing embeddings using model {m_predictor.UsesModel.ToString()} tooks: {stopwatch.ElapsedMilliseconds}ms");
                monitor.Worked();

                return JobResult.Finished;
            }
            catch (Exception)
            {
                if (monitor.IsCanceled) { return JobResult.Canceled; }
                return JobResult.Error;
            }
        }

        public override bool belongsTo(object family)
        {
            return family == Family;
        }
    }
}
