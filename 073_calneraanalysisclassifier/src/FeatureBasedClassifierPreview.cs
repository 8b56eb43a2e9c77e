/*
 * Builds preview bitmaps for one image tile from a pixel classifier: a thresholded probability map
 * for one class, a colour-coded class prediction, or an uncertainty map. The caller first sets the
 * storage, frame, plane and channels through UpdatePreviewStatus and the classifier through
 * SetMachineLearningConfig; each Get method then reads pixels around the tile, computes features
 * per channel, predicts class probabilities and smooths or reduces them into a bitmap.
 * Probabilities come from one of two paths, chosen by the preview and feature zoom: one computes
 * features at full resolution, the other on a downscaled read that is scaled back up afterwards.
 * All three Get methods throw ScopeGoneException when the storage is missing or closed, and return
 * null when the progress monitor reports cancellation.
 */
#nullable enable

using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.runner;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
// using calnera.analysis.featurebasedclassifier.preview;
using calnera.analysis.classifier.classifier.runner;
using calnera.processing.settings;
using calnera.analysis.classifier.features;
using Point = calnera.processing.settings.Point;

namespace calnera.analysis.classifier;

/// <summary>
/// Holds the image position and classifier state shared by every preview call; it owns only the
/// temporary buffers it creates inside each call and disposes them in finally blocks.
/// </summary>
public class FeatureBasedClassifierPreview
{
    /// <summary>
    /// Null until UpdatePreviewStatus runs; every Get method checks it for null or closed before
    /// reading.
    /// </summary>
    private VoxelStorage? m_storage;
    private uint m_frame;
    private uint m_plane;
    /// <summary>
    /// One entry per input channel; features for entry i go into channel view i of the feature
    /// buffer, and the array length also sizes the progress budgets.
    /// </summary>
    private ChannelIdentifierWithComponent[] m_channel;
    /// <summary>
    /// Not set by the constructor, so SetMachineLearningConfig must be called before any Get
    /// method, because those dereference it without a check.
    /// </summary>
    private IMLPixelConfig m_machineLearningConfig;

    public  FeatureBasedClassifierPreview()
    {
        m_frame = 0;
        m_plane = 0;
        m_channel = [];
        m_storage = null;
    }

    /// <summary>
    /// Stretches (or, with shrink, compresses) one axis so that non-square pixels map to square
    /// ones. For X size 2 and Y size 1: without shrink the factors are X 2, Y 1; with shrink they
    /// are X 1, Y 0.5. Equal sizes return the rectangle unchanged.
    /// </summary>
    public static Rectangle ScaleRectToPixelSize(Rectangle rect, double pixelSizeX, double pixelSizeY, bool shrink)
    {
        if (pixelSizeX != pixelSizeY)
        {
            double resultX = Math.Max(1.0, pixelSizeX / pixelSizeY);
            double resultY = Math.Max(1.0, pixelSizeY / pixelSizeX);
            if (shrink == true)
            {
                resultX = Math.Min(1.0, pixelSizeX / pixelSizeY);
                resultY = Math.Min(1.0, pixelSizeY / pixelSizeX);
            }
            // Each coordinate is truncated by the int cast, so odd sizes lose a fraction, e.g.
            // width 5 at factor 0.5 becomes 2.
            return new Rectangle((int)(rect.Location.X * resultX), (int)(rect.Location.Y * resultY), (int)(rect.Width * resultX), (int)(rect.Height * resultY));
        }
        return rect;
    }

    public void SetMachineLearningConfig(IMLPixelConfig config)
    {
        m_machineLearningConfig = config;
    }

    /// <summary>
    /// Frame and plane pick the time point and z-slice that the feature reads centre on; the plane
    /// also becomes the z position inside the read stack.
    /// </summary>
    public void UpdatePreviewStatus(VoxelStorage storage, uint frame, uint plane, ChannelIdentifierWithComponent[] channel)
    {
        m_frame = frame;
        m_plane = plane;
        m_channel = channel;
        m_storage = storage;
    }

    /// <summary>
    /// The reference is kept after closing, so later Get calls see IsClosed and throw
    /// ScopeGoneException instead of reading.
    /// </summary>
    public void CloseStorage()
    {
        if (m_storage != null && !m_storage.IsClosed)
        {
            m_storage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
        }
    }

    /// <summary>
    /// Renders the smoothed probability of the single class details.ClassToThreshold for the tile,
    /// tinted with that class's colour.
    /// </summary>
    public System.Drawing.Bitmap? GetProbabilityMap(PreviewDetails details, IMLComputationDevices computationDevices, IProgressMonitor monitor)
    {
        // The ten progress units are split as eight for the probability computation and one each
        // for thresholding and drawing.
        monitor.BeginTask(10);
        if (m_storage == null || m_storage.IsClosed)
            throw new ScopeGoneException("Image Scope gone");
        Rectangle expandedProbBounds = new Rectangle();
        // Smoothing needs pixels beyond the tile, so probabilities are computed for the tile grown
        // by the smoothing border on every side and then clipped to MaxReadBounds; at an image
        // edge the growth is therefore one-sided.
        int border = ThresholdRunner.GetSmoothingBorderSize((float)m_machineLearningConfig.SmoothingSigma);
        expandedProbBounds.X = details.TileBounds.X - border;
        expandedProbBounds.Y = details.TileBounds.Y - border;
        expandedProbBounds.Width = details.TileBounds.Width + 2 * border;
        expandedProbBounds.Height = details.TileBounds.Height + 2 * border;
        expandedProbBounds.Intersect(details.MaxReadBounds);
        uint classcount = (uint)m_machineLearningConfig.Classifier.Classes.Length;
        // One float value per class for every pixel of the clipped, expanded rectangle.
        ImageBuffer expandedpBuffer = ImageBuffer.CreateNative(PixelType.Float, expandedProbBounds.Size.Width, expandedProbBounds.Size.Height, 1, (int)classcount);
        try
        {
            expandedpBuffer.Allocate();
            if (monitor.IsCanceled)
                return null;
            if (this.GetProbabilities(expandedProbBounds, classcount, details, expandedpBuffer, computationDevices, new SubProgressMonitor(monitor, 8)) == false)
                return null;
            ImageBuffer probBuffer = ImageBuffer.CreateNative(PixelType.Float, details.TileBounds.Size.Width, details.TileBounds.Size.Height, expandedpBuffer.Planes, 1);
            try
            {
                probBuffer.Allocate();
                if (monitor.IsCanceled)
                    return null;
                // Offset of the tile inside the expanded buffer; for a border of 6, a tile at X
                // 100 gives 6, while a tile at X 0 clipped by MaxReadBounds at X 0 gives 0.
                Point smoothOffset = new Point();
                smoothOffset.X = details.TileBounds.X - expandedProbBounds.X;
                smoothOffset.Y = details.TileBounds.Y - expandedProbBounds.Y;
                // Smooths with SmoothingSigma and cuts to the tile size, writing only the class
                // chosen by ClassToThreshold into the single-component output.
                ThresholdRunner.ThresholdProbabilityMap(expandedpBuffer, probBuffer, (float)m_machineLearningConfig.SmoothingSigma, (float)m_machineLearningConfig.SegmentationThreshold, smoothOffset, details.ClassToThreshold, computationDevices.IplDevice);
                monitor.Worked();
                if (monitor.IsCanceled)
                    return null;
                // ClassToThreshold indexes the classes array directly, so it must be a valid class
                // position.
                System.Drawing.Bitmap result = DrawHelper.ProbabilityBufferToImage(probBuffer, System.Drawing.Color.FromArgb(m_machineLearningConfig.Classifier.Classes[details.ClassToThreshold].Color));
                monitor.Worked();
                if (monitor.IsCanceled)
                    return null;
                monitor.Done();
                return result;
            }
            finally
            {
                probBuffer?.Dispose();
            }
        }
        finally
        {
            expandedpBuffer?.Dispose();
        }
    }

    /// <summary>
    /// Renders the per-pixel winning class for the tile; unlike the other two Get methods, it
    /// checks the storage before starting the progress task.
    /// </summary>
    public System.Drawing.Bitmap? GetPrediction(PreviewDetails details, IMLComputationDevices computationDevices, IProgressMonitor monitor)
    {
        if (m_storage == null || m_storage.IsClosed)
            throw new ScopeGoneException("Image Scope gone");
        monitor.BeginTask("Compute Preview", 10);
        Rectangle expandedProbBounds = new Rectangle();
        int border = ThresholdRunner.GetSmoothingBorderSize((float)m_machineLearningConfig.SmoothingSigma);
        expandedProbBounds.X = details.TileBounds.X - border;
        expandedProbBounds.Y = details.TileBounds.Y - border;
        expandedProbBounds.Width = details.TileBounds.Width + 2 * border;
        expandedProbBounds.Height = details.TileBounds.Height + 2 * border;
        expandedProbBounds.Intersect(details.MaxReadBounds);
        uint classcount = (uint)m_machineLearningConfig.Classifier.Classes.Length;
        ImageBuffer expandedpBuffer = ImageBuffer.CreateNative(PixelType.Float, expandedProbBounds.Size.Width, expandedProbBounds.Size.Height, 1, (int)classcount);
        try
        {
            expandedpBuffer.Allocate();
            if (this.GetProbabilities(expandedProbBounds, classcount, details, expandedpBuffer, computationDevices, new SubProgressMonitor(monitor, 8)) == false)
                return null;
            // Byte output sized to the tile, filled by MaximumResponse from the smoothed expanded
            // probabilities and then coloured through the table built below.
            ImageBuffer maxBuffer = ImageBuffer.CreateNative(PixelType.UInt8, details.TileBounds.Size.Width, details.TileBounds.Size.Height, expandedpBuffer.Planes, 1);
            try
            {
                maxBuffer.Allocate();
                if (monitor.IsCanceled)
                    return null;
                Point smoothOffset = new Point();
                smoothOffset.X = details.TileBounds.X - expandedProbBounds.X;
                smoothOffset.Y = details.TileBounds.Y - expandedProbBounds.Y;
                ThresholdRunner.MaximumResponse(expandedpBuffer, maxBuffer, (float)m_machineLearningConfig.SmoothingSigma, (float)m_machineLearningConfig.SegmentationThreshold, smoothOffset, computationDevices.IplDevice);
                monitor.Worked();
                if (monitor.IsCanceled)
                    return null;
                // Colour table indexed by class position; inactive classes get fully transparent
                // black, so their pixels vanish from the overlay.
                int[] color = new int[m_machineLearningConfig.Classifier.Classes.Length];
                for (int i = 0; i < m_machineLearningConfig.Classifier.Classes.Length; i++)
                {
                    if (m_machineLearningConfig.Classifier.Classes[i].IsActive)
                        color[i] = m_machineLearningConfig.Classifier.Classes[i].Color;
                    else
                        color[i] = System.Drawing.Color.FromArgb(0, 0, 0, 0).ToArgb();
                }
                if (monitor.IsCanceled)
                    return null;
                System.Drawing.Bitmap resultingpreview = DrawHelper.ClassBufferToBitmap(maxBuffer, color);
                monitor.Worked();
                if (monitor.IsCanceled)
                    return null;
                monitor.Done();
                return resultingpreview;
            }
            finally
            {
                maxBuffer?.Dispose();
            }
        }
        finally
        {
            expandedpBuffer?.Dispose();
        }
    }

    /// <summary>
    /// Renders a per-pixel uncertainty value computed from the smoothed class probabilities, drawn
    /// in red.
    /// </summary>
    public System.Drawing.Bitmap? GetUncertainty(PreviewDetails details, IMLComputationDevices computationDevices, IProgressMonitor monitor)
    {
        monitor.BeginTask(10);
        if (m_storage == null || m_storage.IsClosed)
            throw new ScopeGoneException("Image Scope gone");
        Rectangle expandedProbBounds = new Rectangle();
        int border = ThresholdRunner.GetSmoothingBorderSize((float)m_machineLearningConfig.SmoothingSigma);
        expandedProbBounds.X = details.TileBounds.X - border;
        expandedProbBounds.Y = details.TileBounds.Y - border;
        expandedProbBounds.Width = details.TileBounds.Width + 2 * border;
        expandedProbBounds.Height = details.TileBounds.Height + 2 * border;
        expandedProbBounds.Intersect(details.MaxReadBounds);
        uint classcount = (uint)m_machineLearningConfig.Classifier.Classes.Length;
        ImageBuffer expandedpBuffer = ImageBuffer.CreateNative(PixelType.Float, expandedProbBounds.Size.Width, expandedProbBounds.Size.Height, 1, (int)classcount);
        try
        {
            expandedpBuffer.Allocate();
            if (this.GetProbabilities(expandedProbBounds, classcount, details, expandedpBuffer, computationDevices, new SubProgressMonitor(monitor, 8)) == false)
                return null;
            // Single plane and single component, since uncertainty is one value per tile pixel,
            // regardless of class count.
            ImageBuffer uncertaintyBuffer = ImageBuffer.CreateNative(PixelType.Float, details.TileBounds.Size.Width, details.TileBounds.Size.Height, 1, 1);
            try
            {
                uncertaintyBuffer.Allocate();
                if (monitor.IsCanceled)
                    return null;
                Point smoothOffset = new Point();
                smoothOffset.X = details.TileBounds.X - expandedProbBounds.X;
                smoothOffset.Y = details.TileBounds.Y - expandedProbBounds.Y;
                ThresholdRunner.ComputeUncertainties(expandedpBuffer, uncertaintyBuffer, (float)m_machineLearningConfig.SmoothingSigma, smoothOffset, computationDevices.IplDevice);
                monitor.Worked();
                if (monitor.IsCanceled)
                    return null;
                System.Drawing.Bitmap uncertaintyBitmap = DrawHelper.ProbabilityBufferToImage(uncertaintyBuffer, System.Drawing.Color.Red);
                monitor.Worked();
                if (monitor.IsCanceled)
                    return null;
                monitor.Done();
                return uncertaintyBitmap;
            }
            finally
            {
                uncertaintyBuffer?.Dispose();
            }
        }
        finally
        {
            expandedpBuffer?.Dispose();
        }

    }

    /// <summary>
    /// Scales a rectangle about the origin (offsetX, offsetY). With offset 100, zoom 0.5 and X 110,
    /// width 40, the result is X 105, width 20; values are truncated by the int casts.
    /// </summary>
    private Rectangle ZoomRect(Rectangle rect, double zoom, int offsetX, int offsetY)
    {
        Rectangle result = rect;
        result.X = offsetX + (int)((result.X - offsetX) * zoom);
        result.Y = offsetY + (int)((result.Y - offsetY) * zoom);
        result.Width = (int)(result.Width * zoom);
        result.Height = (int)(result.Height * zoom);
        return result;
    }

    /// <summary>
    /// Uses full-resolution features when the zoomed preview is no coarser than the feature zoom or
    /// the feature zoom is 1.0; otherwise features are computed on a downscaled read. Both paths
    /// fill pBuffer over probBounds and return false on cancellation.
    /// </summary>
    private bool GetProbabilities(Rectangle probBounds, uint classcount, PreviewDetails details, ImageBuffer pBuffer, IMLComputationDevices computationDevices, IProgressMonitor monitor)
    {
        if ((details.ZoomedPreview && (details.PreviewZoom <= details.FeatureZoom)) || details.FeatureZoom == 1.0)
            return GetProbabilitiesUnzoomed(probBounds, classcount, details, pBuffer, computationDevices, monitor);
        else
            return GetProbabilitiesWithFeatureZoom(probBounds, details, pBuffer, computationDevices, monitor);
    }

    /// <summary>
    /// Computes features on a read downscaled by FeatureZoom, predicts at that resolution, then
    /// copies the result zoomed into expandedpBuffer.
    /// </summary>
    private bool GetProbabilitiesWithFeatureZoom(Rectangle probBounds, PreviewDetails details, ImageBuffer expandedpBuffer, IMLComputationDevices computationDevices, IProgressMonitor monitor)
    {
        if (m_storage == null || m_storage.IsClosed)
            throw new ScopeGoneException("Image Scope gone");
        // Five units per channel: one for the read and two for features inside the loop, plus two
        // per channel for the prediction.
        monitor.BeginTask(m_channel.Length * 5);
        Rectangle bounds = details.MaxReadBounds;
        Rectangle border = new Rectangle();
        PixelSize originalpixelSize = m_storage.GetPixelSize();
        FeatureCalculationBorder featureBorder = FeatureSetComputation.GetFeatureBorder(m_machineLearningConfig.Classifier.FeatureSet);
        // Integer reduction step; FeatureZoom 0.5 gives 2, so a feature border of 4 becomes 8
        // full-resolution pixels on each side. A FeatureZoom that does not divide 1 evenly is
        // truncated, e.g. 0.3 gives 3.
        int featureZoomFactor = (int)(1 / details.FeatureZoom);
        border.X = probBounds.X - featureZoomFactor * featureBorder.X;
        border.Y = probBounds.Y - featureZoomFactor * featureBorder.Y;
        border.Width = probBounds.Width + 2 * featureZoomFactor * featureBorder.X;
        border.Height = probBounds.Height + 2 * featureZoomFactor * featureBorder.Y;
        //expand to minimal size minimum size of the window: border*2+1
        border.Intersect(details.MaxReadBounds);
        // If clipping left the window narrower than twice the scaled border plus one, it is grown
        // by the shortfall on both sides and clipped again; the comments below give the reason.
        bool expandedtopwindow = false;
        int expandWidth = 0, expandHeight = 0;
        //check if border is same as window, the window has to expand for the operations to work (it has to be at least size of window after expansion otherwise undefined behaviour of division)
        if (border.Width < (2 * featureBorder.X * featureZoomFactor + 1))
        {
            expandWidth = (2 * featureBorder.X * featureZoomFactor + 1) - border.Width;
            expandedtopwindow = true;
        }
        if (border.Height < (2 * featureBorder.Y * featureZoomFactor + 1))
        {
            expandHeight = (2 * featureBorder.Y * featureZoomFactor + 1) - border.Height;
            expandedtopwindow = true;
        }
        if (expandedtopwindow == true)
        {
            border.X = border.X - expandWidth;
            border.Y = border.Y - expandHeight;
            border.Width = border.Width + 2 * expandWidth;
            border.Height = border.Height + 2 * expandHeight;
            border.Intersect(details.MaxReadBounds);
        }
        // Offset of the probability rectangle
        int offsetLeft = probBounds.X - border.X; // Pixel distance of the probability rectangle from the borders
        int offsetTop = probBounds.Y - border.Y;
        // Right and bottom margins are whatever remains after the probability rectangle and the
        // left or top margin; after clipping, each margin can be smaller than the scaled feature
        // border.
        int offsetRight = border.Width - probBounds.Width - offsetLeft;
        int offsetBottom = border.Height - probBounds.Height - offsetTop;
        int zSlice = (int)m_plane;
        // For 3D features the z read starts the scaled feature border below the current plane,
        // floored at 0.
        if (details.Use3DFeatures)
            zSlice = Math.Max((int)m_plane - featureBorder.Z * featureZoomFactor, 0);
        if (m_storage == null)
            throw new ScopeGoneException("Image Scope gone");

        int zCount = 1;
        if (details.Use3DFeatures)
        {
            // If the full 2Z+1 slice window does not fit after zooming, it is recomputed against
            // the whole cropped depth, and zSlice is shifted down so the window ends inside SizeZ
            // + Z1, never below 0.
            if ((zCount = Math.Min(featureBorder.Z * 2 + 1, (int)((m_storage.Extent.CroppedBounds.SizeZ - zSlice) * details.FeatureZoom))) < featureBorder.Z * 2 + 1 || zSlice < 0 ||
                zSlice + (featureBorder.Z * 2 + 1) * featureZoomFactor >= (m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1))
            {
                zCount = Math.Min(featureBorder.Z * 2 + 1, (int)(m_storage.Extent.CroppedBounds.SizeZ * details.FeatureZoom));
                if (zSlice < 0)
                    zSlice = 0;
                if (zSlice + zCount * featureZoomFactor >= m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1)
                {
                    zSlice = Math.Max(0, m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1 - zCount * featureZoomFactor);
                }
            }
        }

        // Both the read window and the full readable area are expressed in zoomed coordinates
        // relative to the MaxReadBounds origin, which is the form Read3DZoom takes.
        Rectangle boundsEx = ZoomRect(border, details.FeatureZoom, bounds.X, bounds.Y);
        Rectangle zoombounds = ZoomRect(bounds, details.FeatureZoom, bounds.X, bounds.Y);
        // Margins converted to zoomed pixels; they are cut from the feature output, so the feature
        // buffer covers only the zoomed probability rectangle.
        int left = Math.Max((int)(offsetLeft * details.FeatureZoom), 0);     // Size that is "lost" due to reduction in calculation
        int right = Math.Max((int)(offsetRight * details.FeatureZoom), 0);
        int top = Math.Max((int)(offsetTop * details.FeatureZoom), 0);
        int bottom = Math.Max((int)(offsetBottom * details.FeatureZoom), 0);
        // Raw pixel stack in the storage's component type, zCount planes deep, refilled for each
        // channel.
        ImageBuffer zpBuffer2 = ImageBuffer.CreateNative(m_storage.GetPixelType().Info().ComponentType, boundsEx.Width, boundsEx.Height, zCount, 1);
        try
        {
            ImageBuffer zpBuffer = ImageBuffer.CreateNative(PixelType.Float, boundsEx.Width, boundsEx.Height, 1, m_machineLearningConfig.Classifier.FeatureSet.SampleCount);
            try
            {
                System.Collections.Generic.List<int> sampleList = m_machineLearningConfig.Classifier.FeatureSet.GetSampleList();
                // Its width and height are the zoomed read size minus the lost margins; the
                // prediction later takes exactly these dimensions.
                FeatureMultiBuffer featureBuffer = new FeatureMultiBuffer(zpBuffer.Width - right - left, zpBuffer.Height - bottom - top, 1, sampleList, m_channel.Length);
                try
                {
                    zpBuffer2.Allocate();
                    zpBuffer.Allocate();
                    for (int i = 0; i < m_channel.Length; i++)
                    {
                        // Reads channel i for the current frame at the zoom step, starting at
                        // zSlice.
                        ReadVoxelStorage.Read3DZoom(m_storage, zpBuffer2, boundsEx, zoombounds, (int)m_frame, zSlice, featureZoomFactor, m_channel[i]);
                        monitor.Worked();
                        if (monitor.IsCanceled)
                            return false;

                        // Rebuilds the classifier's feature list with unchanged scales, adding the
                        // original pixel size, for computing features on this read.
                        FeatureSet zfeatureSet = new FeatureSet(1);
                        for (int j = 0; j < m_machineLearningConfig.Classifier.FeatureSet.Count; j++)
                        {
                            zfeatureSet.Add(m_machineLearningConfig.Classifier.FeatureSet[j].Descriptor.Identifier, m_machineLearningConfig.Classifier.FeatureSet[j].Scale, m_machineLearningConfig.Classifier.FeatureSet[j].Is3DFeature, m_machineLearningConfig.Classifier.FeatureSet[j].AllowIPLCalculations);
                        }
                        zfeatureSet.AllowedToUseNonVIGRACalculation = m_machineLearningConfig.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation;
                        zfeatureSet.SetOriginalPixelSize(originalpixelSize);

                        Point zoomDestination = new Point();
                        zoomDestination.X = left;
                        zoomDestination.Y = top;
                        // Current plane's position inside the read stack, scaled to the zoomed
                        // depth; with plane 10, zSlice 6 and FeatureZoom 0.5 it is 2.
                        zoomDestination.Z = (int)(((long)m_plane - zSlice) * details.FeatureZoom);

                        FeatureSetComputation.ComputeFeaturesWithoutBorder(zfeatureSet, zpBuffer2, new FeatureMultiBufferChannelView(featureBuffer, i), zoomDestination, -1, computationDevices.IplDevice, new SubProgressMonitor(monitor, 2));
                        if (monitor.IsCanceled)
                        {
                            return false;
                        }
                    }

                    // Probabilities at feature resolution, one component per class; they are
                    // enlarged into expandedpBuffer afterwards.
                    ImageBuffer prob = ImageBuffer.CreateNative(PixelType.Float, featureBuffer.Width, featureBuffer.Height, featureBuffer.Depth, m_machineLearningConfig.Classifier.Classes.Length);
                    try
                    {
                        prob.Allocate();

                        PredictProbabilityInput input = new PredictProbabilityInput
                        {
                            FeatureBuffer = featureBuffer,
                            DegreeOfParallelism = -1,
                            ComputationDevices = computationDevices
                        };
                        MachineLearningRunner.PredictProbabilities(prob, input, new SubProgressMonitor(monitor, m_channel.Length * 2));
                        if (monitor.IsCanceled)
                        {
                            return false;
                        }


                        // Scales the zoomed probabilities in X and Y into the caller's expanded
                        // buffer, which has the full-resolution probability rectangle size.
                        calnera.analysis.classifier.operation.ImageBufferUtil.CopyBufferZoomedXY(expandedpBuffer, prob);
                        monitor.Done();

                        return !monitor.IsCanceled;
                    }

                    finally
                    {
                        prob?.Dispose();
                    }

                }
                finally
                {
                    featureBuffer?.Dispose();
                }
            }
            finally
            {
                zpBuffer?.Dispose();
            }
        }
        finally
        {
            zpBuffer2?.Dispose();
        }
    }

    /// <summary>
    /// Computes features at native pixel spacing over probBounds plus the feature border and
    /// predicts straight into pBuffer.
    /// </summary>
    private bool GetProbabilitiesUnzoomed(Rectangle probBounds, uint classcount, PreviewDetails details, ImageBuffer pBuffer, IMLComputationDevices computationDevices, IProgressMonitor monitor)
    {
        // Same five-units-per-channel budget as the zoomed path.
        monitor.BeginTask(m_channel.Length * 5);
        if (m_storage == null)
            throw new ScopeGoneException("Image Scope gone");

        Rectangle border = new Rectangle();
        if (monitor.IsCanceled || m_storage.IsClosed)
            return false;

        // Unlike the zoomed path, a too-small window is handled by enlarging featureBorder itself,
        // so the later z-window logic also uses the enlarged Z.
        FeatureCalculationBorder featureBorder = FeatureSetComputation.GetFeatureBorder(m_machineLearningConfig.Classifier.FeatureSet);
        border.X = probBounds.X - featureBorder.X;
        border.Y = probBounds.Y - featureBorder.Y;
        border.Width = probBounds.Width + 2 * featureBorder.X;
        border.Height = probBounds.Height + 2 * featureBorder.Y;
        //expand to minimal size minimum size of the window: border*2+1
        border.Intersect(details.MaxReadBounds);
        // Example: feature border X 3 and clipped width 5 need at least 7, so featureBorder.X
        // becomes 5 and the border is rebuilt as probBounds width plus 10, then clipped again.
        bool expandedtopwindow = false;
        //check if border is same as window, the window has to expand for the operations to work (it has to be at least size of window after expansion otherwise undefined behaviour of division)
        if (border.Width < (2 * featureBorder.X + 1))
        {
            featureBorder.X = featureBorder.X + ((2 * featureBorder.X + 1) - border.Width);
            expandedtopwindow = true;
        }
        if (border.Height < (2 * featureBorder.Y + 1))
        {
            featureBorder.Y = featureBorder.Y + ((2 * featureBorder.Y + 1) - border.Height);
            expandedtopwindow = true;
        }


        if (expandedtopwindow == true)
        {
            border.X = probBounds.X - featureBorder.X;
            border.Y = probBounds.Y - featureBorder.Y;
            border.Width = probBounds.Width + 2 * featureBorder.X;
            border.Height = probBounds.Height + 2 * featureBorder.Y;
            border.Intersect(details.MaxReadBounds);
        }
        // 3D window start and depth follow the same fitting rules as the zoomed path, without the
        // zoom factor.
        int zSlice = (int)m_plane;
        if (details.Use3DFeatures)
            zSlice = Math.Max((int)m_plane - featureBorder.Z, 0);
        int zCount = 1;
        if (details.Use3DFeatures)
        {
            if ((zCount = Math.Min(featureBorder.Z * 2 + 1, (int)(m_storage.Extent.CroppedBounds.SizeZ - zSlice))) < featureBorder.Z * 2 + 1 || zSlice < 0 ||
                zSlice + (featureBorder.Z * 2 + 1) >= (m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1))
            {
                zCount = Math.Min(featureBorder.Z * 2 + 1, (int)m_storage.Extent.CroppedBounds.SizeZ);
                if (zSlice < 0)
                    zSlice = 0;
                if (zSlice + zCount >= m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1)
                {
                    zSlice = Math.Max(0, m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1 - zCount);
                }
            }
        }

        PixelType componentType = m_storage.GetPixelType().Info().ComponentType;
        ImageBuffer zpBuffer = ImageBuffer.CreateNative(componentType, border.Size.Width, border.Size.Height, zCount, 1);
        try
        {
            ImageBuffer shiftedP = ImageBuffer.CreateNative(PixelType.Float, border.Size.Width, border.Size.Height, 1, m_machineLearningConfig.Classifier.FeatureSet.SampleCount);
            try
            {
                System.Collections.Generic.List<int> sampleList = m_machineLearningConfig.Classifier.FeatureSet.GetSampleList();
                // Sized exactly to probBounds, because computationOffset makes the feature
                // computation skip the border pixels.
                FeatureMultiBuffer featureBuffer = new FeatureMultiBuffer(probBounds.Size.Width, probBounds.Size.Height, 1, sampleList, m_channel.Length);
                try
                {
                    zpBuffer.Allocate();
                    shiftedP.Allocate();
                    if (m_storage == null)
                        throw new ScopeGoneException("Image Scope gone");
                    int channelCount = m_machineLearningConfig.Classifier.FeatureCount;
                    for (int i = 0; i < m_channel.Length; i++)
                    {
                        // Position of probBounds inside the read window, and of the current plane
                        // inside the z stack.
                        Point computationOffset = new Point();
                        computationOffset.X = probBounds.X - border.X;
                        computationOffset.Y = probBounds.Y - border.Y;
                        computationOffset.Z = (int)((long)m_plane - zSlice);

                        // Preview is zoomed out no further than FeatureZoom: this read passes
                        // MaxReadBounds, and feature scales are adjusted to the preview zoom.
                        if (details.ZoomedPreview && (details.PreviewZoom <= details.FeatureZoom))
                        {

                            PixelSize originalpixelSize = m_storage.GetPixelSize();
                            ReadVoxelStorage.Read(m_storage, zpBuffer, border, details.MaxReadBounds, (int)m_frame, zSlice, m_channel[i]);
                            monitor.Worked();
                            if (monitor.IsCanceled)
                                return false;

                            FeatureSet zfeatureSet = new FeatureSet(1);
                            for (int j = 0; j < m_machineLearningConfig.Classifier.FeatureSet.Count; j++)
                            {
                                // Scales are multiplied by PreviewZoom / FeatureZoom with a floor
                                // of 0.1; for 0.25 / 0.5, scale 2.0 becomes 1.0, and scale 0.1
                                // would drop to 0.05 and is held at 0.1.
                                zfeatureSet.Add(m_machineLearningConfig.Classifier.FeatureSet[j].Descriptor.Identifier, Math.Max(m_machineLearningConfig.Classifier.FeatureSet[j].Scale * (details.PreviewZoom / details.FeatureZoom), 0.1),
                                    m_machineLearningConfig.Classifier.FeatureSet[j].Is3DFeature, m_machineLearningConfig.Classifier.FeatureSet[j].AllowIPLCalculations);
                            }
                            zfeatureSet.AllowedToUseNonVIGRACalculation = m_machineLearningConfig.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation;
                            zfeatureSet.SetOriginalPixelSize(originalpixelSize);

                            calnera.analysis.classifier.runner.FeatureSetComputation.ComputeFeaturesWithoutBorder(zfeatureSet, zpBuffer, new FeatureMultiBufferChannelView(featureBuffer, i), computationOffset, -1, computationDevices.IplDevice, new SubProgressMonitor(monitor, 2));

                        }
                        else
                        {
                            // Plain read of the border window for this channel, with the
                            // classifier's scales unchanged.
                            ReadVoxelStorage.Read(m_storage, zpBuffer, border, (int)m_frame, zSlice, m_channel[i]);
                            monitor.Worked();
                            if (monitor.IsCanceled)
                                return false;

                            FeatureSet zfeatureSet = new FeatureSet(1);
                            for (int j = 0; j < m_machineLearningConfig.Classifier.FeatureSet.Count; j++)
                            {
                                zfeatureSet.Add(m_machineLearningConfig.Classifier.FeatureSet[j].Descriptor.Identifier, m_machineLearningConfig.Classifier.FeatureSet[j].Scale, m_machineLearningConfig.Classifier.FeatureSet[j].Is3DFeature, m_machineLearningConfig.Classifier.FeatureSet[j].AllowIPLCalculations);
                            }
                            zfeatureSet.SetOriginalPixelSize(m_storage.GetPixelSize());

                            calnera.analysis.classifier.runner.FeatureSetComputation.ComputeFeaturesWithoutBorder(zfeatureSet, zpBuffer, new FeatureMultiBufferChannelView(featureBuffer, i), computationOffset, -1, computationDevices.IplDevice, new SubProgressMonitor(monitor, 2));
                        }
                        if (monitor.IsCanceled)
                        {
                            return false;
                        }
                    }

                    // Predicts directly into the caller's buffer, which must match probBounds in
                    // width and height.
                    MachineLearningRunner.PredictProbabilities(pBuffer, new PredictProbabilityInput { FeatureBuffer = featureBuffer, DegreeOfParallelism = -1, ComputationDevices = computationDevices }, new SubProgressMonitor(monitor, m_channel.Length * 2));

                    monitor.Done();

                    return !monitor.IsCanceled;
                }
                finally
                {
                    featureBuffer?.Dispose();
                }
            }
            finally
            {
                shiftedP?.Dispose();
            }
        }
        finally
        {
            zpBuffer?.Dispose();
        }
    }

}

/// <summary>
/// Thrown by the preview methods when the voxel storage has not been set or has already been
/// closed.
/// </summary>
public class ScopeGoneException : Exception
{
    public ScopeGoneException()
    { }

    public ScopeGoneException(string message) : base(message)
    { }

    public ScopeGoneException(string message, Exception inner)
        : base(message, inner)
    { }
}
