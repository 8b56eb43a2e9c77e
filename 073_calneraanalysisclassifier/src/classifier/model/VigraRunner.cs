/*
 * Runs a trained classifier over one tile of an image. Each calculation first widens the tile in X
 * and Y by the smoothing border, clamped at the image edges. It then computes features for that
 * wider region and predicts per-class probabilities into a buffer with one channel per class. That
 * buffer goes to the thresholder, which writes only the tile into the result, using the tile's
 * position inside the region. CalculateProbabilities thresholds one chosen class, while Classify
 * picks the strongest active class; both own and dispose their buffers and report 22 progress
 * units.
 */
using analysisoperations.classifier;

// using analysisoperations.classifier.vigra;

using calnera.analysis.classifier.classifier.model._deprecated;
using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.operation.scikit;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Info;
using calnera.ipl;
using calnera.processing.settings;

using System;
using System.Linq;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace calnera.analysis.classifier.classifier.model
{
    class VigraRunner
    {
        #region feature computation

        /// <summary>
        /// With an ilastik import, every channel is computed in one call. Otherwise each image
        /// channel is viewed alone and written into its matching channel view of the feature
        /// wrapper, at one progress unit per channel. A cancel before a channel returns early and
        /// leaves the later channels unfilled.
        /// </summary>
        private static void GetFeatureBuffer(VigraConfiguration configuration, ImageBuffer image, FeatureMultiBufferVigraWrapper features, Point offset, int maximalDegreeOfParallelism, Device iplDevice, IProgressMonitor monitor)
        {
            if (configuration.IlastikImport)
            {
                VigraFeatureSetComputation.ComputeFeaturesWithoutBorderIlastikImport(configuration.Classifier.FeatureSet, image, features, offset, maximalDegreeOfParallelism, monitor);
            }
            else
            {
                for (int i = 0; i < image.Channels; i++)
                {
                    if (monitor.IsCanceled)
                    {
                        return;
                    }

                    monitor.BeginTask(image.Channels);

                    var imageChannelView = ImageBufferUtil.GetChannelView(image, i, 1);
                    VigraFeatureSetComputation.ComputeFeaturesWithoutBorder(configuration.Classifier.FeatureSet, imageChannelView, new VigraFeatureMultiBufferChannelView(features, i), offset, maximalDegreeOfParallelism, iplDevice, new SubProgressMonitor(monitor, 1));
                }
            }
        }

        #endregion

        #region border handling and memory estimation

        /// <summary>
        /// Adds the smoothing border to the classifier's feature border on both X and Y. Example: a
        /// feature border of 5 and a sigma of 1.2 (smoothing border ceil(3.6) = 4) give 9 in each
        /// direction.
        /// </summary>
        public static FeatureCalculationBorder GetBorderSize(VigraConfiguration configuration)
        {
            var featureBorder = configuration.Classifier.GetBorderSize();
            var smoothingBorder = configuration.Thresholder.GetBorderSize();

            featureBorder.X += smoothingBorder;
            featureBorder.Y += smoothingBorder;

            return featureBorder;
        }

        /// <summary>
        /// Byte size of the larger of the class count and a fixed count (6 with 3D features, 3
        /// without). Five classes in 2D give max(5, 3) * 4 = 20.
        /// </summary>
        public static int GetMaximumPixelSize(VigraConfiguration configuration)
        {
            var featureCount = configuration.Classifier.Uses3DFeatures ? 6 : 3;
            return Math.Max(configuration.Classifier.Classes.Length, featureCount) * sizeof(float);
        }

        public static int GetRequiredMemoryPerPixel(VigraConfiguration configuration)
        {
            // Feature bytes per pixel, never less than 10. Example: 10 samples over 3 channels
            // give 10 * 3 * 4 = 120.
            return Math.Max(10, configuration.Classifier.FeatureSet.SampleCount * configuration.Classifier.FeatureSet.ChannelCount * sizeof(float));
        }

        /// <summary>
        /// True only for a configuration that has a trained classifier and a thresholder. The
        /// calculations below use both of them without null checks.
        /// </summary>
        public static bool CanRun(VigraConfiguration configuration)
        {
            if (configuration == null)
            {
                return false;
            }

            if (configuration.Classifier == null || !configuration.Classifier.IsTrained)
            {
                return false;
            }

            if (configuration.Thresholder == null)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region calculation

        public static void CalculateProbabilities(VigraConfiguration configuration, int classToThreshold, ImageBuffer image, ImageBuffer result, Point offset, int maxDegreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
        {
            // The 22 units are spent as 1 after allocation, 10 for features, 10 for prediction and
            // 1 after thresholding.
            monitor.BeginTask(22);

            FeatureMultiBufferVigraWrapper features = null;
            ImageBuffer probabilityBuffer = null;

            try
            {
                var featureCount = configuration.Classifier.FeatureCount;

                var featureOffset = new Point();
                var resultOffset = new Point();

                // Only the smoothing border is added here, on every side of the tile, and clamped to
                // the image edge.
                var borderSize = configuration.Thresholder.GetBorderSize();
                // Example: a tile at X = 2, width 100, border 4, image width 500 gives
                // featureOffset.X = max(-2, 0) = 0 and featureWidth = min(2 - 0 + 100 + 4, 500) =
                // 106. The tile then sits 2 pixels into the region with 4 pixels to its right. Z
                // is not widened.
                featureOffset.X = Math.Max(offset.X - borderSize, 0);
                featureOffset.Y = Math.Max(offset.Y - borderSize, 0);
                featureOffset.Z = offset.Z;
                var featureWidth = Math.Min(offset.X - featureOffset.X + result.Width + borderSize, image.Width - featureOffset.X);
                var featureHeight = Math.Min(offset.Y - featureOffset.Y + result.Height + borderSize, image.Height - featureOffset.Y);

                // Position of the tile inside the feature region; the thresholder uses it to cut
                // the tile back out.
                resultOffset.X = offset.X - featureOffset.X;
                resultOffset.Y = offset.Y - featureOffset.Y;
                resultOffset.Z = 0;

                var sampleList = configuration.Classifier.FeatureSet.GetSampleList();

                features = new FeatureMultiBufferVigraWrapper(featureWidth, featureHeight, result.Planes, sampleList, image.Channels, configuration.IlastikImport);
                // One float channel per class, with the same size and depth as the feature region.
                probabilityBuffer = ImageBuffer.CreateNative(PixelType.Float32, featureWidth, featureHeight, features.Depth, configuration.Classifier.Classes.Length);
                probabilityBuffer.Allocate();

                // Progress updates are locked on the monitor so that concurrent callers sharing it
                // update it one at a time.
                lock (monitor)
                {
                    monitor.Worked();
                }

                GetFeatureBuffer(configuration, image, features, featureOffset, maxDegreeOfParallelism, devices.IplDevice, new SubProgressMonitor(monitor, 10));
                var ilasticInput = new IlastikPredictProbabilityInput() { FeatureBuffer = features, DegreeOfParallelism = maxDegreeOfParallelism, ComputationDevices = devices };
                // Prediction reads the feature buffer filled just above, so it must follow
                // GetFeatureBuffer.
                configuration.Classifier.PredictProbabilities(probabilityBuffer, ilasticInput, new SubProgressMonitor(monitor, 10));

                // On cancel the result is left unwritten; the finally block still frees both
                // buffers.
                if (monitor.IsCanceled)
                {
                    return;
                }

                // Thresholds only classToThreshold and writes the tile window of the smoothed map
                // into result.
                configuration.Thresholder.ThresholdProbabilityMap(probabilityBuffer, result, resultOffset, classToThreshold, devices.IplDevice, configuration.Classifier != null);

                lock (monitor)
                {
                    monitor.Worked();
                }
            }
            finally
            {
                // The null checks cover an exception thrown before either buffer was created.
                probabilityBuffer?.Dispose();
                features?.Dispose();
            }
        }

        /// <summary>
        /// Uses the same region and buffer handling as CalculateProbabilities, but labels each
        /// pixel with the strongest class instead of thresholding one class.
        /// </summary>
        public static void Classify(VigraConfiguration configuration, ImageBuffer image, ImageBuffer result, Point offset, int degreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
        {
            monitor.BeginTask(22);

            FeatureMultiBufferVigraWrapper features = null;
            ImageBuffer probabilityBuffer = null;

            var featureOffset = new Point();
            var resultOffset = new Point();

            // The region is computed before the try, so nothing needs disposing if this part
            // throws.
            var borderSize = configuration.Thresholder.GetBorderSize();
            featureOffset.X = Math.Max(offset.X - borderSize, 0);
            featureOffset.Y = Math.Max(offset.Y - borderSize, 0);
            featureOffset.Z = offset.Z;
            var featureWidth = Math.Min(offset.X - featureOffset.X + result.Width + borderSize, image.Width - featureOffset.X);
            var featureHeight = Math.Min(offset.Y - featureOffset.Y + result.Height + borderSize, image.Height - featureOffset.Y);

            resultOffset.X = offset.X - featureOffset.X;
            resultOffset.Y = offset.Y - featureOffset.Y;
            resultOffset.Z = 0;

            try
            {
                var sampleList = configuration.Classifier.FeatureSet.GetSampleList();

                features = new FeatureMultiBufferVigraWrapper(featureWidth, featureHeight, result.Planes, sampleList, image.Channels, configuration.IlastikImport);
                probabilityBuffer = ImageBuffer.CreateNative(PixelType.Float32, featureWidth, featureHeight, features.Depth, configuration.Classifier.Classes.Length);
                probabilityBuffer.Allocate();

                lock (monitor)
                {
                    monitor.Worked();
                }

                GetFeatureBuffer(configuration, image, features, featureOffset, degreeOfParallelism, devices.IplDevice, new SubProgressMonitor(monitor, 10));

                var ilasticInput = new IlastikPredictProbabilityInput() { FeatureBuffer = features, DegreeOfParallelism = degreeOfParallelism, ComputationDevices = devices };
                configuration.Classifier.PredictProbabilities(probabilityBuffer, ilasticInput, new SubProgressMonitor(monitor, 10));

                if (monitor.IsCanceled)
                {
                    return;
                }

                // One flag per class, in class order, so inactive classes can be left out of the
                // maximum.
                var classActivation = configuration.Classifier.Classes.Select(c => c.IsActive).ToList();
                configuration.Thresholder.MaximumResponse(probabilityBuffer, result, resultOffset, classActivation, devices.IplDevice, configuration.Classifier != null);

                lock (monitor)
                {
                    monitor.Worked();
                }
            }
            finally
            {
                probabilityBuffer?.Dispose();
                features?.Dispose();
            }
        }

        #endregion
    }
}
