/*
 * Renders preview bitmaps of the computed features for one plane of a voxel storage. It reads a
 * zoomed block of image data around the requested plane: a single plane for 2D features, or a slab
 * of neighbouring planes when 3D features are used. It then computes the whole feature set into a
 * one-plane multi-buffer. Each feature buffer's middle plane is copied into a float image and
 * drawn clipped to the bounds. A feature whose pixel extent exceeds the storage's cropped size
 * yields a null entry, so list positions still follow feature indices. Any exception yields an
 * empty list, and the native buffers are disposed on every path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.classifier.features;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.classifier.runner;
using calnera.browser;
using calnera.processing.settings;

namespace calnera.analysis.classifier
{
    public static class ClassifierFeaturePreview
    {
        /// <summary>
        /// The result holds samplesPerFeature.Count times (featureSet.Count /
        /// samplesPerFeature.Count) entries, each a bitmap or null.
        /// </summary>
        public static List<Bitmap> ProvideFeaturePreview(VoxelStorage voxelStorage, Rectangle bounds, Rectangle boundsMax, ChannelIdentifierWithComponent channel, int plane, int tick, double featureZoom, FeatureSet featureSet, List<int> samplesPerFeature, List<double> originalFeatureSizes, FeatureMode use3DFeatures, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {

            int planeZoomed = plane;
            int offsetInZ = 0;

            // Truncates the inverse zoom: 0.5 gives 2, 0.3 gives 3 and 0.6 gives 1.
            int zoomDivider = (int)(1/featureZoom);

            if (use3DFeatures == FeatureMode.THREED)
            {
                // Lowest plane of the 3D window, clamped at zero; with plane 10, MaxScaleInPixels
                // 3 and divider 2 it is 10 - 6 = 4.
                planeZoomed = Math.Max(plane - (int)Math.Ceiling((double)featureSet.MaxScaleInPixels) * zoomDivider, 0);
                // How far the window would run past the top plane Z2; the read start moves down by
                // this amount, e.g. plane 10 and Z2 12 give 10 + 6 - 12 = 4.
                offsetInZ = Math.Max(plane + (int)Math.Ceiling((double)featureSet.MaxScaleInPixels) * zoomDivider - voxelStorage.Extent.CroppedBounds.Z2, 0);
                // Capping the shift at planeZoomed keeps the read start planeZoomed - offsetInZ
                // from going below zero.
                if(offsetInZ > planeZoomed)
                {
                    offsetInZ = planeZoomed;
                }
            }

            int depth = 1;
            if (use3DFeatures == FeatureMode.THREED)
            {
                // The window is 2 * MaxScaleInPixels + 1 planes, e.g. 7 for a scale of 3. The
                // second term is the stack size plus how far the window would reach below plane
                // zero.
                depth = Math.Min((2 * featureSet.MaxScaleInPixels + 1), voxelStorage.Extent.CroppedBounds.SizeZ - Math.Min((plane - (int)Math.Ceiling((double)featureSet.MaxScaleInPixels)), 0));
            }


            List<Bitmap> result = new();

            int offsetInTarget = 0;
            if (use3DFeatures == FeatureMode.THREED)
            {
                // Index of the requested plane inside the read slab: normally its centre, the
                // plane itself near the bottom, and shifted up near the top. With scale 3, Z2 20
                // and plane 19 it is 3 + (19 - 20 + 3) = 5.
                offsetInTarget = featureSet.MaxScaleInPixels;
                if(plane < featureSet.MaxScaleInPixels)
                {
                    offsetInTarget = plane;
                }
                if (plane > voxelStorage.Extent.CroppedBounds.Z2 - featureSet.MaxScaleInPixels)
                {
                    offsetInTarget = featureSet.MaxScaleInPixels + (plane - voxelStorage.Extent.CroppedBounds.Z2 + featureSet.MaxScaleInPixels);
                }
            }


            ImageBuffer targetBufferZ = null;
            FeatureMultiBuffer feature = null;

            try
            {
                targetBufferZ = ImageBuffer.CreateNative(voxelStorage.GetPixelType(),
                    bounds.Width, bounds.Height, depth);
                targetBufferZ.Allocate();

                // Read input for preview

                ReadVoxelStorage.Read3DZoom(voxelStorage, targetBufferZ, bounds, boundsMax, tick, planeZoomed - offsetInZ, zoomDivider, channel);

                // Compute Featureset
                feature = new FeatureMultiBuffer(targetBufferZ.Width, targetBufferZ.Height, 1, featureSet.GetSampleList(), 1);

                // The Z point tells the computation which slab plane to produce, so the one-plane
                // multi-buffer receives the features of the requested plane.
                FeatureSetComputation.ComputeFeaturesWithoutBorder(featureSet, targetBufferZ, new FeatureMultiBufferChannelView(feature, 0), new calnera.processing.settings.Point { Z = offsetInTarget }, -1, computationDevices.IplDevice, new SubProgressMonitor(monitor, 100));

                // display features
                int repeating = featureSet.Count / samplesPerFeature.Count;

                // Feature index is i * repeating + k; with 12 features and 4 sample entries,
                // repeating is 3 and i = 2, k = 1 reads feature 7.
                for (int i = 0; i < samplesPerFeature.Count; ++i)
                {
                    for (int k = 0; k < repeating; ++k)
                    {

                        using ImageBuffer featureCasted = ImageBuffer.CreateNative(PixelType.Float32,
                                    feature.Width, feature.Height, 1, samplesPerFeature[i]);
                        featureCasted.Allocate();

                        // handle casting
                        ImageBuffer casted = feature.GetFeatureBuffer(i * repeating + k);

                        // Takes the middle plane; with the depth-1 buffer created above this is
                        // plane 0.
                        ImageBufferUtil.CopySubBuffer(casted, featureCasted, new calnera.processing.settings.Point { Z = feature.Depth / 2 });


                        // Full pixel extent of the feature at this zoom: if the call returns 3,
                        // the extent is 3 * 2 + 1 = 7. Note that the size is picked by the inner
                        // index k.
                        var sizeInScales = ClassifierFeature.ScaleToMaxPixel(originalFeatureSizes[k] / featureZoom) * 2 + 1;

                        // skip invalid features
                        // 3D and 3D-FallBack:
                        // * skip if depth is smaller than feature depth
                        // always:
                        // * skip if X or Y is too small

                        Bounds4D usableBounds = voxelStorage.Extent.CroppedBounds;
                        
                        // Rectangle is a value type, so only the local copy is clipped to the
                        // requested bounds; repeating it on later iterations changes nothing
                        // further.
                        boundsMax.Intersect(bounds);

                        if (   ((use3DFeatures == FeatureMode.THREED || use3DFeatures == FeatureMode.FALLBACK) && usableBounds.SizeZ < sizeInScales)
                            || (usableBounds.SizeX < sizeInScales || usableBounds.SizeY < sizeInScales))
                        {
                            // The null keeps this slot so callers can still match bitmaps to
                            // feature indices.
                            result.Add(null);
                        }
                        else
                        {
                            result.Add(DrawHelper.CreateImageFromFeatureBuffer(featureCasted, boundsMax));
                        }
                    }
                }
            }
            catch
            {
                // No partial result is returned: a failure in any feature discards all bitmaps
                // made so far.
                return new();
            }
            finally
            {
                // The per-feature float images are released by their using declarations; only the
                // shared buffers are freed here.
                feature?.Dispose();
                targetBufferZ?.Dispose();
            }

            return result;
        }
    }
}
