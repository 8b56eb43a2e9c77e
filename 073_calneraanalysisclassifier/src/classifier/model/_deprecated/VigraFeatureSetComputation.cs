/*
 * Computes the classifier's features for one region of an image into preallocated feature buffers.
 * The ordinary entry checks that the region fits the image, then picks one of two paths. The
 * device path uploads the image once and lets each feature compute straight into its buffer; the
 * CPU path runs the features in parallel. The ilastik-import entry first converts every channel to
 * float and stores results per feature and channel. In the CPU paths each feature is computed on a
 * stack covering the full image width and height; for 3D features the stack reaches extra planes
 * above and below the region, and only the region's window is copied out. A cancel through the
 * monitor ends the run early without an error.
 */
using analysisoperations.classifier;
using calnera.analysis.classifier.classifier.model._deprecated;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.operation;
// using calnera.analysis.classifier.util;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Info;
using calnera.ipl;
using calnera.processing.settings;
// using calnera.processing.settings.computation;
using System;
using System.Collections.Generic;
using System.Linq;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace calnera.analysis.classifier.classifier.model._deprecated
{
    static class VigraFeatureSetComputation
    {
        public static void ComputeFeaturesWithoutBorder(FeatureSet featureSet, ImageBuffer image, VigraFeatureMultiBufferChannelView features, Point offset, int degreeOfParallelism, Device iplDevice, IProgressMonitor monitor)
        {
            // The region is offset plus the feature buffer's size, and any side past the image
            // edge throws before work starts. Example: width 106 at X = 400 in a 500-wide image
            // fails, since 506 > 500.
            if (features.Width + offset.X > image.Width || features.Height + offset.Y > image.Height || features.Depth + offset.Z > image.Planes)
            {
                throw new Exception("Cannot compute features, buffer has wrong dimensions.");
            }

            // The device path is used unless the feature set forbids non-VIGRA calculation or the
            // preference selects VIGRA.
            if (featureSet.AllowedToUseNonVIGRACalculation && MachineLearningPreferencens.PreferenceCudaComputation != MLComputationMethod.VIGRA)
            {
                ComputeFeaturesWithoutBorderIPL(featureSet, image, features, offset, iplDevice, monitor);
            }
            else
            {
                ComputeFeaturesWithoutBorder(featureSet, image, features, offset, degreeOfParallelism, monitor);
            }

            monitor.Done();
        }

        private static void ComputeFeaturesWithoutBorder(FeatureSet featureSet, ImageBuffer image, VigraFeatureMultiBufferChannelView features, Point offset, int degreeOfParallelism, IProgressMonitor monitor)
        {
            var is3 = false;
            for (int i = 0; i < featureSet.Count; i++)
            {
                if (featureSet[i].Is3DFeature) { is3 = true; };
            }
            if (is3)
            {
                var normalizedPixelOffset = featureSet.MaxScaleInPixels;
            }

            // The monitor's token makes Parallel.For stop starting new features after a cancel;
            // the resulting OperationCanceledException is caught and ignored below.
            var options = new System.Threading.Tasks.ParallelOptions()
            {
                MaxDegreeOfParallelism = degreeOfParallelism,
                CancellationToken = monitor.Token
            };

            monitor.BeginTask("Compute Features", featureSet.Count);

                try
                {
                    // Each iteration computes one feature into that feature's buffer, and progress
                    // updates are locked on the monitor.
                    System.Threading.Tasks.Parallel.For(0, featureSet.Count, options, (int index) =>
                {
                    CalculateFeature(index, offset, featureSet.ToList(), image, features);
                        lock (monitor)
                            {
                                monitor.Worked();
                            }
                });
                }
                catch (OperationCanceledException)
                {
                    return;
                }
        }

        private static void ComputeFeaturesWithoutBorderIPL(FeatureSet featureSet, ImageBuffer image, VigraFeatureMultiBufferChannelView features, Point offset, Device iplDevice, IProgressMonitor monitor)
        {
            // The whole image, all planes included, is written to the device once and shared by
            // every feature.
            using (var iplImage = new Image(iplDevice, IplUtil.PixelTypeConversion(image.PixelType), image.Width, image.Height, image.Planes))
            {
                iplImage.WriteRaw(0, 0, 0, 0, image.Width, image.Height, image.Planes, image.DataPtr);

                monitor.BeginTask("Compute Features", featureSet.Count);

                // Features run one after another here; a cancel stops the loop before the next
                // feature.
                for (int index = 0; index < featureSet.Count; index++)
                {
                    if (monitor.IsCanceled)
                    {
                        break;
                    }

                    CalculateFeatureIPL(index, offset, featureSet.ToList(), iplImage, features, iplDevice);
                    monitor.Worked();
                }

                monitor.Done();
            }
        }

        public static void ComputeFeaturesWithoutBorderIlastikImport(FeatureSet featureSet, ImageBuffer image, FeatureMultiBufferVigraWrapper features, Point offset, int degreeOfParallelism, IProgressMonitor monitor)
        {
            // Full-size float copy of every channel, filled before the parallel loop so that all
            // features read the same converted data.
            using (ImageBuffer floatImageBuffer = ImageBuffer.CreateNative(PixelType.Float32, image.Width, image.Height, planes: image.Planes, channels: image.Channels))
            {
                floatImageBuffer.Allocate();

                for (int c = 0; c < image.Channels; c++)
                {
                    var channelView = ImageBufferUtil.GetChannelView(floatImageBuffer, c, 1);
                    ImageBufferUtil.GetChannelAndConvertToFloat(image, channelView, c);
                }

                var is3 = false;
                for (int i = 0; i < featureSet.Count; i++)
                {
                    if (featureSet[i].Is3DFeature) { is3 = true; };
                }
                if (is3)
                {
                    var normalizedPixelOffset = featureSet.MaxScaleInPixels;
                }

                var planes = image.Planes;

                monitor.BeginTask("Compute Features", featureSet.Count);

                var options = new System.Threading.Tasks.ParallelOptions()
                {
                    MaxDegreeOfParallelism = degreeOfParallelism,
                    CancellationToken = monitor.Token
                };

                try
                {
                    // One iteration per feature, each handling all channels of that feature.
                    System.Threading.Tasks.Parallel.For(0, featureSet.Count, options, (int index) =>
                    {
                        CalculateIlastikFeature(index, offset, featureSet.ToList(), image, features, floatImageBuffer);
                        lock (monitor)
                        {
                            monitor.Worked();
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private static void CalculateIlastikFeature(int feature, Point offset, List<ClassifierFeature> featureList, ImageBuffer image, FeatureMultiBufferVigraWrapper features, ImageBuffer channelBuffer)
        {
            var sampleOffset = 0;
            for (int i = 0; i < feature; i++)
            {
                if (featureList[i].Is3DFeature)
                {
                    sampleOffset += featureList[i].Descriptor.SampleCount3D;
                }
                else
                {
                    sampleOffset += featureList[i].Descriptor.SampleCount2D;
                }
            }

            var pixelOffset = 0;

            // Only 3D features use neighbouring planes; their scale in pixels is the number of
            // extra planes wanted on each side.
            if (featureList[feature].Is3DFeature)
            {
                pixelOffset = featureList[feature].ScaleInPixels;
            }

            // Number of samples one feature produces for one input channel, which sets the channel
            // count of the scratch buffer.
            var sampleCount = 0;

            if (featureList[feature].Is3DFeature)
            {
                sampleCount = featureList[feature].Descriptor.SampleCount3D;
            }
            else
            {
                sampleCount = featureList[feature].Descriptor.SampleCount2D;
            }

            // zBottomOutside is how many planes the padded range would run past the last image
            // plane. The stack start is shifted up by that amount and clamped at plane 0. Example:
            // 10 planes, offset.Z = 8, depth 2, scale 2 give zBottomOutside = 2 and stackOffset =
            // 4, so the stack covers planes 4 to 9.
            var zBottomOutside = Math.Max(0, -(image.Planes - (offset.Z + features.Depth + pixelOffset)));
            var stackOffset = Math.Max(offset.Z - pixelOffset - zBottomOutside, 0);

            // Scratch buffer covering the whole image in X and Y and at most the image's plane
            // count in Z.
            using (ImageBuffer featureBuffer = ImageBuffer.CreateNative(PixelType.Float32, image.Width, image.Height, planes: Math.Min(features.Depth + 2 * pixelOffset, image.Planes), channels: sampleCount))
            {
                featureBuffer.Allocate();

                // Plane within the stack where the region starts. In the example above it is 2 + 2
                // = 4, which is image plane 8. At the top of the image (offset.Z = 0) it is capped
                // to 0.
                var topOutside = pixelOffset + zBottomOutside;
                if (offset.Z < topOutside)
                {
                    topOutside = offset.Z;
                }

                var centerOffset = new Point()
                {
                    X = offset.X,
                    Y = offset.Y,
                    Z = topOutside
                };

                // The scratch buffer is reused across channels: each channel computes into it, and
                // its window is copied to that channel's slot before the next channel overwrites
                // it.
                for (int c = 0; c < image.Channels; c++)
                {
                    var channelView = ImageBufferUtil.GetStackSubView(ImageBufferUtil.GetChannelView(channelBuffer, c, 1), stackOffset, (Math.Min(features.Depth + 2 * pixelOffset, image.Planes)));

                    featureList[feature].Compute(channelView, featureBuffer);

                    var featureSampleBuffer = features.GetIlastikFeatureBuffer(feature, c);

                    ImageBufferUtil.CopySubBuffer(featureBuffer, featureSampleBuffer, centerOffset);
                }
            }
        }

        /// <summary>
        /// Applies the same plane arithmetic as the ilastik variant to the image as passed and
        /// writes into the feature's own buffer.
        /// </summary>
        private static void CalculateFeature(int feature, Point offset, List<ClassifierFeature> featureList, ImageBuffer image, VigraFeatureMultiBufferChannelView features)
        {
            var sampleOffset = 0;
            for (int i = 0; i < feature; i++)
            {
                sampleOffset += featureList[i].SampleCount;
            }

            var pixelOffset = 0;
            if (featureList[feature].Is3DFeature)
            {
                pixelOffset = featureList[feature].ScaleInPixels;
            }
            var sampleCount = featureList[feature].SampleCount;

            var zBottomOutside = Math.Max(0, -(image.Planes - (offset.Z + features.Depth + pixelOffset)));
            var stackOffset = Math.Max(offset.Z - pixelOffset - zBottomOutside, 0);
            var imageStackView = ImageBufferUtil.GetStackSubView(image, stackOffset, Math.Min(features.Depth + 2 * pixelOffset, image.Planes));

            using (ImageBuffer featureBuffer = ImageBuffer.CreateNative(PixelType.Float32, image.Width, image.Height, planes: Math.Min(features.Depth + 2 * pixelOffset, image.Planes), channels: sampleCount))
            {
                featureBuffer.Allocate();

                featureList[feature].Compute(imageStackView, featureBuffer);

                var topOutside = pixelOffset + zBottomOutside;
                if (offset.Z < topOutside)
                {
                    topOutside = offset.Z;
                }
                var centerOffset = new Point()
                {
                    X = offset.X,
                    Y = offset.Y,
                    Z = topOutside
                };

                var featureBufferFull = features.GetFeatureBuffer(feature);

                // Copies the window that starts at offset.X, offset.Y and the region's first plane
                // in the stack into the feature's buffer.
                ImageBufferUtil.CopySubBuffer(featureBuffer, featureBufferFull, centerOffset);
            }
        }

        /// <summary>
        /// On the device path the feature writes straight into its full buffer and uses offset to
        /// pick the region from the device image.
        /// </summary>
        private static void CalculateFeatureIPL(int feature, Point offset, List<ClassifierFeature> featureList, Image iplImage, VigraFeatureMultiBufferChannelView features, Device iplDevice)
        {
            ImageBuffer featureBufferFull = features.GetFeatureBuffer(feature);
            featureList[feature].Compute(iplImage, featureBufferFull, iplDevice, offset);
        }
    }
}
