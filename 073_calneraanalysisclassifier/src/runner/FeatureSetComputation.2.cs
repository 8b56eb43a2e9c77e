/*
 * Computes every feature of a feature set for one image channel into the per-feature buffers of a
 * channel view, on an IPL device. The public entry checks that the view fits in the image at the
 * offset. It then copies the image once into an IPL image and computes the features in set order,
 * so feature i writes buffer i. GetFeatureBorder gives the margin the features need around a
 * region.
 */
using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.features;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.classifier.runner
{
    static class FeatureSetComputation
    {

        public static void ComputeFeaturesWithoutBorder(FeatureSet featureSet, ImageBuffer image, FeatureMultiBufferChannelView features, Point offset, int degreeOfParallelism, Device iplDevice, IProgressMonitor monitor)
        {
            // The view placed at the offset must lie inside the image; for example, a view 100
            // wide at offset.X 20 needs an image at least 120 wide.
            if(features.Width + offset.X > image.Width || features.Height + offset.Y > image.Height || features.Depth + offset.Z > image.Planes)
            {
                throw new Exception("Cannot compute features, buffer has wrong dimensions.");
            }

            ComputeFeaturesWithoutBorderIPL(featureSet, image, features, offset, iplDevice, monitor);

            // Done is called again here, after the inner method has already called it on the same
            // monitor.
            monitor.Done();
        }

        public static FeatureCalculationBorder GetFeatureBorder(FeatureSet featureset)
        {

            // x and y direction
            int xyBorder = featureset.MaxScaleInPixels;

            // Only sets containing 3D features get a z margin; 2D sets get 0 in z.
            int zBorder = featureset.Contains3DFeatures ? featureset.MaxScaleInPixelsZDirection : 0;
            return new FeatureCalculationBorder(xyBorder, xyBorder, zBorder);
        }

        private static void ComputeFeaturesWithoutBorderIPL(FeatureSet featureSet, ImageBuffer image, FeatureMultiBufferChannelView features, Point offset, Device iplDevice, IProgressMonitor monitor)
        {
            using (Image inputImage = new Image(iplDevice, IplUtil.PixelTypeConversion(image.PixelType), image.Width, image.Height, image.Planes, 1, false))
            {
                // The whole image is copied raw into one single-channel IPL image, which every
                // feature then reads.
                inputImage.WriteRaw(0, 0, 0, 0, image.Width, image.Height, image.Planes, image.DataPtr);

                monitor.BeginTask("Compute Features", featureSet.Count);
                
                List<ClassifierFeature> featureList = featureSet.ToList();

                for (int i = 0; i < featureSet.Count; i++)
                {
                    // Cancellation is checked between features, so a cancelled run leaves the
                    // later feature buffers unwritten.
                    if (monitor.IsCanceled)
                    {
                        break;
                    }

                    CalculateFeatureIPL(i,offset,featureList, inputImage, features, iplDevice);

                    monitor.Worked();
                }

                monitor.Done();
            }
        }

        private static void CalculateFeatureIPL(int feature, Point offset, List<ClassifierFeature> featureList, Image iplImage, FeatureMultiBufferChannelView features, Device iplDevice)
        {
            ImageBuffer buffer = features.GetFeatureBuffer(feature);

            // Feature i of the list fills buffer i of the view, so the buffer order must match the
            // feature set's enumeration order.
            featureList[feature].Compute(iplImage, buffer, iplDevice, offset);
        }
    }
}
