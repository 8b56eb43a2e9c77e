/*
 * Builds a deep-learning training set from annotated source images as a background job. Region
 * selection comes first, through SamplingRegionFitter. If too few regions are found, the run fails
 * with a message in Errors. Otherwise it creates two image scopes in the training document, one
 * for image data and one for labels, each with one plane per region. It then fills them through
 * TrainingSetSampler and saves the document. Cancellation is checked between the stages and
 * returns Canceled without saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace DeepLearningTrainer.data
{
    class SamplingJob : DocumentJob
    {
        /// <summary>
        /// Relative weights of the stages in the progress monitor, 3.25 units in total; region
        /// selection and the two sampling stages each run under a sub-monitor with their weight.
        /// </summary>
        private const double ClusterProgressAmount = 0.5;
        private const double ValidationProgressAmount = 0.25;
        private const double SampleImageDataProgressAmount = 1;
        private const double SampleObjectDataProgressAmount = 1.5;
        private const double TotalProgressAmount = ClusterProgressAmount + ValidationProgressAmount + SampleImageDataProgressAmount + SampleObjectDataProgressAmount;

        public SamplingJob(
            Document sourceDocument, 
            IImage5D[] sourceImagesets, 
            PixelSize averagePixelSize,
            int[] channels, 
            bool useAllPossiblePlanes, 
            string[] classTags, 
            Size regionSize,
            int batchSize,
            Document trainingDocument, 
            double coverageThreshold = 0.0, 
            bool useSimpleSampling = false)
            : base(sourceDocument)
        {
            if (sourceImagesets == null || sourceImagesets.Length == 0)
                throw new ArgumentNullException(nameof(sourceImagesets));

            if (channels == null || channels.Length == 0)
                throw new ArgumentException("No channels for image sampling specified.");

            if (classTags == null)
                throw new ArgumentNullException(nameof(classTags));

            if (classTags.Length < 2)
                throw new ArgumentException("At least a tag for background and foreground class must be specified.");

            // Fit keeps only regions whose coverage is strictly above this value.
            if(coverageThreshold < 0 || coverageThreshold > 1)
                 throw new ArgumentOutOfRangeException("Converage threshold must be in range 0 to 1.");

            if (trainingDocument == null)
                throw new ArgumentNullException(nameof(trainingDocument));

            Name = "Sampling Deep-Learning training data";
            // Under this rule's conflict test, two sampling jobs on the same source document
            // conflict with each other.
            Rule = new SamplingJobSchedulingRule(sourceDocument);
            m_sourceImages = sourceImagesets;
            m_channels = channels;
            m_useAllPossiblePlanes = useAllPossiblePlanes;
            m_classTags = classTags;
            m_regionSize = regionSize;
            m_coverageThreshold = coverageThreshold;
            m_useSimpleSampling = useSimpleSampling;
            TrainingDocument = trainingDocument;
            m_batchSize = batchSize;

            m_averagePixelSize = averagePixelSize;

            // Equals the number of tags, e.g. 3 for three tags. The same value is passed to the
            // label sampler and to the class pixel accumulator.
            m_ignoreLabel = classTags.Length;
        }

        /// <summary>
        /// A single shared object that identifies every SamplingJob through belongsTo.
        /// </summary>
        public static object Family { get; } = new object();

        public SamplingRegion[] Regions { get; private set; }

        public Document TrainingDocument { get; }

        public IImage5D TrainingImages { get; private set; }

        public IImage5D TrainingLabels { get; private set; }

        List<string> m_errors = new List<string>();
        private int m_ignoreLabel;
        private PixelSize m_averagePixelSize;
        private IImage5D[] m_sourceImages;
        private int[] m_channels;
        private bool m_useAllPossiblePlanes;
        private string[] m_classTags;
        private System.Drawing.Size m_regionSize;
        private double m_coverageThreshold;
        private bool m_useSimpleSampling;
        private int m_batchSize;

        /// <summary>
        /// Holds user-facing messages added when run returns Failed.
        /// </summary>
        public List<string> Errors => m_errors;

        public override bool belongsTo(object family)
        {
            return family == Family;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // Region selection gets its share of the progress through the SubProgressMonitor
            // wrapper below.
            monitor.BeginTask("Sampling DL training data-set", TotalProgressAmount);
            Regions = SamplingRegionFitter.Fit(
                    Document,
                    m_sourceImages,
                    m_useAllPossiblePlanes,
                    m_classTags,
                    m_regionSize,
                    m_coverageThreshold,
                    m_useSimpleSampling,
                    new SubProgressMonitor(monitor, ClusterProgressAmount));

            if (monitor.IsCanceled)
                return JobResult.Canceled;

            // Asks for a quarter more regions than one batch, truncated: batch size 8 gives 10,
            // and 10 gives 12.
            var requestedCount = (int)(m_batchSize * 1.25);
            if (Regions == null || Regions.Length < requestedCount)
            {
                string error = $"Insufficient object coverage: Create at least {requestedCount} dense clusters of objects at different regions of the image.\r\n"
                                + "Check the help (F1) for an example of good coverage.";
                m_errors.Add(error);
                return JobResult.Failed;
            }

            try
            { 
                var tdse = TrainingDocument.TryGetImageStack();

                // Scopes[0] is the image scope and Scopes[1] the label scope, matching the order
                // in GetStackDescription.
                var scopeDescription = GetStackDescription(Regions.Length);
                var imgScope = tdse.CreateScope(scopeDescription.Scopes[0]);
                var gtScope = tdse.CreateScope(scopeDescription.Scopes[1]);
                // Both images are passed to the samplers as targets; each has one plane per
                // region.
                TrainingImages = TrainingDocument.ImageContainer.GetImage(imgScope.Id);
                TrainingLabels = TrainingDocument.ImageContainer.GetImage(gtScope.Id);

                calnera.processing.data.Statistics statistics;
                TrainingSetSampler.SampleImages(Document, Regions, m_channels, TrainingImages, out statistics, 
                    new SubProgressMonitor(monitor, SampleImageDataProgressAmount));

                if (monitor.IsCanceled)
                    return JobResult.Canceled;

                // The accumulator gets the tag count and the ignore label, matching the values
                // given to SampleLabels.
                var classAccumulator = new ClassPixelCountAccumulator(m_classTags.Length, m_ignoreLabel);
                TrainingSetSampler.SampleLabels(Document, Regions, m_classTags, TrainingLabels, m_ignoreLabel, classAccumulator, 
                    new SubProgressMonitor(monitor, SampleObjectDataProgressAmount));

                if (monitor.IsCanceled)
                    return JobResult.Canceled;

                // Reached only after both sampling stages finished without cancellation, so a
                // canceled run leaves the training document unsaved.
                TrainingDocument.Save(null);
            }
            catch(OperationCanceledException)
            {
                // A cancellation thrown from inside the samplers is reported the same way as a
                // polled cancellation.
                return JobResult.Canceled;
            }
            catch(Exception )
            {
                throw;
            }

            return JobResult.Success;
        }

        private StackDescription GetStackDescription(int planeCount)
        {
            // The order of the two scopes matters: run reads the images from index 0 and the
            // labels from index 1.
            var scopeDescriptions = new List<ScopeDescription>();
            // Image scope: one channel per selected source channel, stored as 32-bit floats, with
            // region-sized planes.
            scopeDescriptions.Add(new ScopeDescription()
            {
                Bounds = new System.Drawing.Rectangle(0, 0, m_regionSize.Width, m_regionSize.Height),
                Channels = m_channels.Length,
                Frames = 1,
                Name = "Images",
                Id = "Images",
                PixelSize = m_averagePixelSize,
                PixelType = PixelType.Gray32Float,
                Planes = planeCount
            });
            // Label scope: a single channel of unsigned 32-bit values, with the same geometry and
            // plane count as the images.
            scopeDescriptions.Add(new ScopeDescription()
            {
                Bounds = new System.Drawing.Rectangle(0, 0, m_regionSize.Width, m_regionSize.Height),
                Channels = 1,
                Frames = 1,
                Name = "Labels",
                Id = "Labels",
                PixelSize = m_averagePixelSize,
                PixelType = PixelType.UnsignedInt32,
                Planes = planeCount
            });
            var stackDescription = new StackDescription() { Scopes = scopeDescriptions };
            return stackDescription;
        }
    }
}
