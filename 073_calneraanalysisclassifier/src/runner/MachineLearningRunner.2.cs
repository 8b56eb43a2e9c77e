/*
 * Classifies pixels of an image tile in three stages. Features are computed for the tile plus a
 * smoothing border, and an ONNX inference session turns them into a per-class probability map.
 * ThresholdRunner then either thresholds one class or picks the maximum response.
 * CalculateProbabilities and Classify both go through GetProbabilityBuffer, which sizes the read
 * region, fills a FeatureMultiBuffer channel by channel and calls PredictProbabilities. One
 * progress monitor is split into sub-monitors and checked for cancellation at each stage.
 */
using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.features;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.operation.scikit;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using Microsoft.ML.OnnxRuntime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.analysis.classifier.runner
{
    class MachineLearningRunner
    {
        /// <summary>
        /// Returns four times the larger of the class count and a floor of 3, or 6 when 3D features
        /// are used; for example, 2 classes in 2D give max(2, 3) * 4 = 12.
        /// </summary>
        public static int GetMaximumPixelSize(IMLPixelConfig configuration)
        {
            int maximumResponseRequirement = configuration.Classifier.Uses3DFeatures ? 6 : 3;
            int factor = Math.Max(configuration.Classifier.Classes.Length, maximumResponseRequirement);
            return factor * 4;
        }

        public static int GetRequiredMemoryPerPixel(IMLPixelConfig configuration)
        {
            // Sample count times channel count times 4, but never below 10; for example, 20
            // samples and 2 channels give 160.
            return Math.Max(10, configuration.Classifier.FeatureSet.SampleCount * configuration.Classifier.FeatureSet.ChannelCount * 4);
        }

        /// <summary>
        /// Returns false for a null configuration, a missing classifier or an untrained one, and
        /// true otherwise.
        /// </summary>
        public static bool CanRun(IMLPixelConfig configuration)
        {
            if (configuration == null)
            {
                return false;
            }

            if (configuration.Classifier == null)
            {
                return false;
            }

            if (!configuration.Classifier.IsTrained)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Predicts the probabilities for the region and thresholds class classToThreshold into
        /// result. If prediction was cancelled, result is left unwritten.
        /// </summary>
        public static void CalculateProbabilities(IMLPixelConfig configuration, int classToThreshold, ImageBuffer image, ImageBuffer result, Point offset, int maxDegreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
        {
            using (ImageBuffer probabilityMapBuffer = GetProbabilityBuffer(configuration, image, result, offset, maxDegreeOfParallelism, devices, monitor))
            {
                if(monitor.IsCanceled)
                {
                    return;
                }

                int border = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
                // The smoothing offset is where the tile starts inside the probability map. It
                // equals the full border unless the tile is near the left or top image edge, where
                // fewer pixels were read; for example, border 6 and offset.X 4 give 4. Z is 0
                // because no border is read in z.
                Point smoothingOffset = new Point { X = Math.Min(offset.X, border), Y = Math.Min(offset.Y, border), Z = 0 };

                ThresholdRunner.ThresholdProbabilityMap(probabilityMapBuffer, result, (float)configuration.SmoothingSigma, (float)configuration.SegmentationThreshold, smoothingOffset, classToThreshold, devices.IplDevice);
            }
        }
        
        public static void Classify(IMLPixelConfig configuration, ImageBuffer image, ImageBuffer result, Point offset, int degreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
        {
            using (ImageBuffer probabilities = GetProbabilityBuffer(configuration, image, result, offset, degreeOfParallelism, devices, monitor))
            {
                if(monitor.IsCanceled)
                {
                    return;
                }

                // The IsActive flags are taken in class order, matching the probability map's
                // channel order.
                List<bool> classActivation = configuration.Classifier.Classes.Select(c => c.IsActive).ToList();

                int border = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
                Point smoothingOffset = new Point { X = Math.Min(offset.X, border), Y = Math.Min(offset.Y, border), Z = 0 };

                ThresholdRunner.MaximumResponse(probabilities, result, (float)configuration.SmoothingSigma, (float)configuration.SegmentationThreshold, smoothingOffset, classActivation, devices.IplDevice);
            }
        }

        private static ImageBuffer GetProbabilityBuffer(IMLPixelConfig configuration, ImageBuffer image, ImageBuffer result, Point offset, int degreeOfParallelism, IMLComputationDevices devices, IProgressMonitor monitor)
        {
            // 22 units in total: one before features, 10 for features, 10 for prediction and one
            // at the end.
            monitor.BeginTask(22);

            // smoothing border
            int border = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);

            Point readOffset = new Point();
            Point rio = new Point();

            //read offset
            readOffset.X = Math.Max(offset.X - border, 0);
            // The read offset steps back by the border, clamped at 0, while z stays at the tile's
            // z. For example, border 6 and offset (50, 3) give a read offset of (44, 0); with
            // result width 100 and image width 200, the width becomes min(6 + 100 + 6, 156) = 112.
            readOffset.Y = Math.Max(offset.Y - border, 0);
            readOffset.Z = offset.Z;

            // read size
            int regionIoWidth = Math.Min(offset.X - readOffset.X + result.Width + border, image.Width - readOffset.X);
            // The width and height cover the leading border, the tile and one border on the far
            // side, and are clamped to the image.
            int regionIoHeight = Math.Min(offset.Y - readOffset.Y + result.Height + border, image.Height - readOffset.Y);

            // rio offset
            rio.X = offset.X - readOffset.X;
            rio.Y = offset.Y - readOffset.Y;
            rio.Z = 0;
            
            // The per-feature sample counts size the buffer, together with the read region, the
            // result's plane count and the image's channel count.
            List<int> sampleList = configuration.Classifier.FeatureSet.GetSampleList();

            using (FeatureMultiBuffer featureBuffer = new FeatureMultiBuffer(regionIoWidth, regionIoHeight, result.Planes,
                    sampleList,
                    image.Channels))
            {
                // The map is Float32 with one channel per class and the feature buffer's width,
                // height and depth, so pixel indices line up in PredictProbabilities. It is
                // returned to the caller, who disposes it, while the feature buffer is disposed
                // when this using block ends.
                ImageBuffer probabilityMap = ImageBuffer.CreateNative(PixelType.Float32, regionIoWidth, regionIoHeight, featureBuffer.Depth, configuration.Classifier.Classes.Length);
                probabilityMap.Allocate();

                lock(monitor)
                {
                    monitor.Worked();
                }
                // Features are computed from readOffset, so pixel (0, 0) of the feature buffer is
                // image pixel readOffset.
                GetFeatureBuffer(configuration, image, featureBuffer, readOffset, degreeOfParallelism, devices.IplDevice, new SubProgressMonitor(monitor, 10)); 

                if (monitor.IsCanceled)
                {
                    // On cancellation the allocated but unfilled map is returned; both callers
                    // check the monitor and return before using it.
                    return probabilityMap;
                }

                PredictProbabilityInput predictInput = new PredictProbabilityInput
                {
                    FeatureBuffer = featureBuffer,
                    DegreeOfParallelism = degreeOfParallelism,
                    ComputationDevices = devices
                };

                PredictProbabilities(probabilityMap, predictInput, new SubProgressMonitor(monitor, 10));

                lock (monitor)
                {
                    monitor.Worked();
                }

                return probabilityMap;
            }
        }

        
        /// <summary>
        /// Computes features separately for each image channel, pairing a single-channel image view
        /// with the matching channel view of the buffer. Each channel is one monitor unit, and
        /// cancellation is checked between channels.
        /// </summary>
        private static void GetFeatureBuffer(IMLPixelConfig configuration, ImageBuffer image, FeatureMultiBuffer features, Point offset, int maximalDegreeOfParallelism, ipl.Device iplDevice, IProgressMonitor monitor)
        {
            monitor.BeginTask(image.Channels);

            for (int channel = 0; channel < image.Channels; channel++)
            {
                if(monitor.IsCanceled)
                {
                    return;
                }
                ImageBuffer channelView = ImageBufferUtil.GetChannelView(image, channel, 1);

                FeatureSetComputation.ComputeFeaturesWithoutBorder(configuration.Classifier.FeatureSet, channelView, new FeatureMultiBufferChannelView(features, channel), offset, maximalDegreeOfParallelism, iplDevice, new SubProgressMonitor(monitor, 1));
            }
        }

        public static calnera.analysis.classifier.classifier.runner.FeatureCalculationBorder GetBorderSize(IMLPixelConfig configuration)
        {
            // The smoothing border is added in x and y only; z keeps the feature border.
            FeatureCalculationBorder border = FeatureSetComputation.GetFeatureBorder(configuration.Classifier.FeatureSet);
            int smoothingBorder = ThresholdRunner.GetSmoothingBorderSize((float)configuration.SmoothingSigma);
            border.X += smoothingBorder;
            border.Y += smoothingBorder;
            return border;
        }
 
        internal static unsafe void PredictProbabilities(ImageBuffer probabilityBuffer, PredictProbabilityInput input, IProgressMonitor monitor)
        {
            if (input?.ComputationDevices?.InferenceSession == null)
            {
                throw new ArgumentException("No Inference session provided.");
            }

            // -1 means one worker per processor, and any other value below 1 becomes 1.
            int degreeOfParallelism = input.DegreeOfParallelism == -1 ? Environment.ProcessorCount : Math.Max(input.DegreeOfParallelism, 1);
            var session = input.ComputationDevices.InferenceSession;

            // The model's "float_input" must exist, and its dimension 1, the features per pixel,
            // must equal the feature buffer's sample count.
            session.InputMetadata.TryGetValue("float_input", out var inputMetaData);
            if (inputMetaData == null) { throw new ArgumentException("Input metadata not found in ONNX model."); }
            int featureCount = inputMetaData.Dimensions[1];

            if (featureCount != input?.FeatureBuffer?.SampleCount)
            {
                throw new ArgumentException("Dimension of feature buffer does not match.");
            }

            // Pixels are split evenly over the workers, with each chunk clamped to between 1 and
            // 10000 pixels. For example, 120000 pixels on 8 workers give 15000, clamped to 10000,
            // so there are 12 chunks.
            int chunkSize = (int)Math.Max(1, Math.Min(10000, (input.FeatureBuffer.PixelCount / degreeOfParallelism)));
            long numberOfChunks = (int)Math.Ceiling((float)input.FeatureBuffer.PixelCount / chunkSize);
         
            monitor.BeginTask("Predicting probabilities", numberOfChunks);

            var parallelOptions = new ParallelOptions();
            parallelOptions.MaxDegreeOfParallelism = degreeOfParallelism;

            // Full-size input arrays are reused through this stack under the lock. Only arrays of
            // exactly chunkSize pixels are pushed back, so a popped array always has the right
            // length, while a shorter last chunk gets its own array.
            Stack<float[]> arrayStack = new Stack<float[]>();
            object criticalSection = new object();

            Parallel.For(0, numberOfChunks, parallelOptions, i =>
            {
                if(monitor.IsCanceled)
                {
                    return;
                }
                int batchChunkBegin = (int)i * chunkSize;

                int batchChunkEnd = (int)Math.Min((i + 1) * chunkSize, input.FeatureBuffer.PixelCount);
                int requestedChunkSize = batchChunkEnd - batchChunkBegin;

                float[] inferenceInput = null;

                if (requestedChunkSize == chunkSize)
                {
                    lock (criticalSection)
                    {
                        if (arrayStack.TryPop(out var stackedInput))
                        {
                            inferenceInput = stackedInput;
                        }
                        else
                        {
                            inferenceInput = new float[requestedChunkSize * featureCount];
                        }
                    }
                }
                else
                {
                    inferenceInput = new float[requestedChunkSize * featureCount];
                }

                input.FeatureBuffer.CopyFeatureBufferChunk(inferenceInput, batchChunkBegin, requestedChunkSize);

                var memory = new Memory<float>(inferenceInput);
                // The tensor is shaped [pixels, features] and bound to the first input name in the
                // metadata.
                var modelInput = NamedOnnxValue.CreateFromTensor(session.InputMetadata.Keys.First(), new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float>(memory, [requestedChunkSize, featureCount]));
                using var results = session.Run([modelInput]);

                IntPtr pOutput = probabilityBuffer.DataPtr;

                float* unsafeProbability = (float*)pOutput.ToPointer();

                // The model's second output is read as a sequence with one entry per pixel of the
                // chunk, each a map from class label to probability.
                var resultDictionary = results.ElementAt(1).Value as IEnumerable<NamedOnnxValue>;

                if(resultDictionary == null)
                {
                    throw new Exception("No result found.");
                }

                for(int j = batchChunkBegin; j < batchChunkEnd; j++) 
                { 
                    var resultDictionaryPixel = resultDictionary.ElementAt(j - batchChunkBegin).Value as Dictionary<long, float>;

                    if(resultDictionaryPixel?.Count != probabilityBuffer.Channels)
                    {
                        throw new Exception("Result dimensions do not match expected dimensions.");
                    }

                    for (int c = 0; c < probabilityBuffer.Channels; c++)
                    {
                        // Label c + 1 goes to channel c, so the labels must run from 1 to the
                        // class count.
                        if(!resultDictionaryPixel.TryGetValue(c + 1, out float featureProbability))
                        {
                            throw new Exception("Could not access result data.");
                        }
                        // The map is planar: pixel j of channel c is at j + c * PixelCount. For
                        // example, with 1000 pixels, pixel 5 of channel 2 is at 2005. Chunks cover
                        // disjoint pixel ranges, so parallel writes don't overlap.
                        unsafeProbability[j + (c * input.FeatureBuffer.PixelCount)] = featureProbability;
                    }

                    if (monitor.IsCanceled)
                    {
                        break;
                    }
                }

                // The lock also serializes the monitor update across workers.
                lock(criticalSection)
                {
                    if (requestedChunkSize == chunkSize)
                    {
                        arrayStack.Push(inferenceInput);
                    }
                    monitor.Worked();
                }
            });

            monitor.Done();
        }
    }
}
