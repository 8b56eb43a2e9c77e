/*
 * Builds preview bitmaps of a pixel classifier for one tile of an image. UpdatePreviewStatus
 * (storage, frame, plane, channels) and SetMachineLearningConfig must both be called before any
 * Get method, because every Get method reads those fields. Each Get method grows the tile by the
 * thresholder border and clips it to MaxReadBounds. It then fills a per-class probability buffer
 * through GetProbabilities, which reads pixels per channel, computes features and predicts.
 * Finally it reduces that buffer to a thresholded class map, a per-pixel class map or an
 * uncertainty map and draws it. Cancellation at any checkpoint returns null or false.
 */
using System;
using System.Drawing;
// using AnalysisOperations.Classifier.ClassifierPreviewSegment;
using calnera.processing.settings;
// using AnalysisOperations.ClassifierCS.classifier.model;
using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.classifier.model._deprecated;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.analysis.classifier.model;

namespace calnera.analysis.classifier.classifier.model
{
    /// <summary>
    /// Holds the current preview context between calls, so one instance serves repeated tile
    /// requests until the context changes.
    /// </summary>
    internal class VigraFeatureBasedClassifierPreview
    {
        #region Constructor

        /// <summary>
        /// Starts with frame and plane 0, no channels and no storage, so the Get methods throw
        /// ScopeGoneException until UpdatePreviewStatus supplies a storage.
        /// </summary>
        public VigraFeatureBasedClassifierPreview()
        {
            m_frame = 0;
            m_plane = 0;
            m_channel = [];
            m_storage = null;
        }

        #endregion

        #region Public

        /// <summary>
        /// Stretches (or, with shrink, compresses) the axis with the larger pixel size so both axes
        /// share one unit. Example: pixelSizeX 2, pixelSizeY 1 gives scaleX 2 and scaleY 1, so X
        /// and Width double; with shrink it gives scaleX 1 and scaleY 0.5, so Y and Height halve.
        /// </summary>
        public static Rectangle ScaleRectToPixelSize(Rectangle rect, double pixelSizeX, double pixelSizeY, bool shrink)
        {
            // Exact double comparison: only identical sizes return the rectangle untouched.
            if (pixelSizeX!= pixelSizeY)
            {
                var scaleX = Math.Max(1, pixelSizeX / pixelSizeY);
                var scaleY = Math.Max(1, pixelSizeY / pixelSizeX);

                // Shrink overwrites both factors, so each is at most 1 instead of at least 1.
                if (shrink) {
                    scaleX = Math.Min(1, pixelSizeX / pixelSizeY);
                    scaleY = Math.Min(1, pixelSizeY / pixelSizeX);
                }

                // The int casts truncate toward zero, so odd sizes can lose a pixel when
                // shrinking.
                return new Rectangle((int) (rect.Location.X * scaleX),(int) (rect.Location.Y * scaleY), (int)(rect.Width * scaleX),(int)(rect.Height* scaleY)); 
            }
            else
            {
                return rect;
            }
        }

        /// <summary>
        /// Replaces the configuration used by all later Get calls; it supplies the classifier,
        /// feature set, classes and thresholder.
        /// </summary>
        public void SetMachineLearningConfig(VigraConfiguration config)
        {
            m_machineLearningConfig = config;
        }

        /// <summary>
        /// The length of channel drives the per-channel feature loops and the progress totals in
        /// both probability paths; an empty array computes no features.
        /// </summary>
        public void UpdatePreviewStatus(VoxelStorage storage, uint frame, uint plane, ChannelIdentifierWithComponent[] channel)
        {
            m_frame = frame;
            m_plane = plane;
            m_channel = channel;
            m_storage = storage;
        }

        /// <summary>
        /// Does nothing when there is no storage or it is already closed; the reference itself is
        /// kept.
        /// </summary>
        public void CloseStorage()
        {
            if (m_storage != null && !m_storage.IsClosed)
            {
                m_storage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        /// <summary>
        /// Splits 10 progress units: 8 for computing probabilities, 1 for thresholding and 1 for
        /// drawing. The result is the ClassToThreshold class drawn in its own color.
        /// </summary>
        public Bitmap GetProbabilityMap(PreviewDetails details, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {
            monitor.BeginTask(10);
            if (m_storage == null || m_storage.IsClosed)
                throw new ScopeGoneException("Image Scope gone");

            //read the data
            Rectangle restrictionRect = new();
            // The thresholder's border is context needed only around the tile for thresholding;
            // the classifier adds its own border later inside GetProbabilities.
            var borderSize = m_machineLearningConfig.Thresholder.GetBorderSize();
                
            // Example: tile (100,50,64,64) with border 3 gives (97,47,70,70); the intersection
            // then cuts off whatever lies outside MaxReadBounds, so at an image edge the tile is
            // not centred.
            restrictionRect.X = details.TileBounds.X - borderSize;
            restrictionRect.Y = details.TileBounds.Y - borderSize;
            restrictionRect.Width = details.TileBounds.Width + 2 * borderSize;
            restrictionRect.Height = details.TileBounds.Height + 2*borderSize;
            restrictionRect.Intersect(details.MaxReadBounds);

            // One plane and one layer per class; the probability buffer covers restrictionRect,
            // not just the tile.
            int classCount = m_machineLearningConfig.Classifier.Classes.Length;
            using ImageBuffer probabilityBuffer = ImageBuffer.CreateNative(PixelType.Real, restrictionRect.Size.Width, restrictionRect.Size.Height, 1, classCount);
            probabilityBuffer.Allocate();
            
            if (monitor.IsCanceled)
                return null;
            // restrictionRect is passed as probBounds, so the filled buffer matches
            // restrictionRect; false means a cancel, or closed storage in the unzoomed path.
            if (!GetProbabilities(restrictionRect, (uint) classCount, details, probabilityBuffer, computationDevices, new SubProgressMonitor(monitor, 8.0)))
                return null;

            // Only tile-sized: the border pixels of the probability buffer serve as context and
            // are not part of the output.
            using var thresholdBuffer = ImageBuffer.CreateNative(PixelType.Real, details.TileBounds.Size.Width, details.TileBounds.Size.Height,probabilityBuffer.Planes, 1);
            thresholdBuffer.Allocate();

            if (monitor.IsCanceled)
                return null;

            // Offset of the tile inside the probability buffer; with border 3 and no clipping this
            // is (3,3), and it drops to 0 on a side where MaxReadBounds clipped the border.
            calnera.processing.settings.Point tilePositionInProbabilityBuffer = new calnera.processing.settings.Point();
            tilePositionInProbabilityBuffer.X = details.TileBounds.X - restrictionRect.X;
            tilePositionInProbabilityBuffer.Y = details.TileBounds.Y - restrictionRect.Y;

            // Thresholds only the layer of details.ClassToThreshold into the tile-sized buffer.
            m_machineLearningConfig.Thresholder.ThresholdProbabilityMap(probabilityBuffer, thresholdBuffer, 
                tilePositionInProbabilityBuffer, details.ClassToThreshold, computationDevices.IplDevice, false);
            monitor.Worked();

            if (monitor.IsCanceled)
                return null;

            // The class color is stored as an ARGB int and converted back to a Color here.
            var image = DrawHelper.ProbabilityBufferToImage(thresholdBuffer, Color.FromArgb(m_machineLearningConfig.Classifier.Classes[details.ClassToThreshold].Color));
            monitor.Worked();

            if (monitor.IsCanceled)
                return null;

            monitor.Done();
            return image;
        }

        /// <summary>
        /// Like GetProbabilityMap, but keeps for each pixel the class with the strongest response
        /// and colors the whole tile by class. Here the storage check runs before BeginTask.
        /// </summary>
        public Bitmap GetPrediction(PreviewDetails details, IMLComputationDevices computationDevices, IProgressMonitor monitor) 
        {
            if (m_storage == null || m_storage.IsClosed)
                throw new ScopeGoneException("Image Scope gone");
            monitor.BeginTask("Compute Preview",10);
            //read the data
            Rectangle restrictionRect = new();
            var borderSize = m_machineLearningConfig.Thresholder.GetBorderSize();
            
            restrictionRect.X = details.TileBounds.X - borderSize;
            restrictionRect.Y = details.TileBounds.Y - borderSize;
            restrictionRect.Width = details.TileBounds.Width + 2 * borderSize;
            restrictionRect.Height = details.TileBounds.Height + 2 * borderSize;
            restrictionRect.Intersect(details.MaxReadBounds);

            int classCount = m_machineLearningConfig.Classifier.Classes.Length;
            using ImageBuffer probabilityBuffer = ImageBuffer.CreateNative(PixelType.Real, restrictionRect.Size.Width, restrictionRect.Size.Height, 1, classCount);
            probabilityBuffer.Allocate();

            if (!GetProbabilities(restrictionRect, (uint) classCount, details, probabilityBuffer, computationDevices, new SubProgressMonitor(monitor, 8.0)))
                return null;

            // UInt8, because MaximumResponse writes a class index per pixel instead of a
            // probability.
            using var thresholdBuffer = ImageBuffer.CreateNative(PixelType.UInt8, details.TileBounds.Size.Width, details.TileBounds.Size.Height,probabilityBuffer.Planes, 1);
            thresholdBuffer.Allocate();

            if (monitor.IsCanceled)
                return null;

            calnera.processing.settings.Point tilePositionInProbabilityBuffer = new calnera.processing.settings.Point();
            tilePositionInProbabilityBuffer.X = details.TileBounds.X - restrictionRect.X;
            tilePositionInProbabilityBuffer.Y = details.TileBounds.Y - restrictionRect.Y;

            // No class is chosen here; every class layer of the probability buffer competes per
            // pixel.
            m_machineLearningConfig.Thresholder.MaximumResponse(probabilityBuffer, thresholdBuffer,
                tilePositionInProbabilityBuffer, computationDevices.IplDevice);

            monitor.Worked();
            
            if (monitor.IsCanceled)
                return null;

            // The color table is indexed by class index, so it must have one entry per class in
            // the same order as Classes.
            var classColors = new int[m_machineLearningConfig.Classifier.Classes.Length];
            for (var index = 0; index < m_machineLearningConfig.Classifier.Classes.Length; index ++)
            {
                if (m_machineLearningConfig.Classifier.Classes[index].IsActive)
                    classColors[index] = m_machineLearningConfig.Classifier.Classes[index].Color;
                else
                {
                    // Inactive classes get alpha 0, so their pixels draw fully transparent instead
                    // of hiding what lies underneath.
                    classColors[index] = (Color.FromArgb(0, 0,0,0).ToArgb());
                }
            }

            if (monitor.IsCanceled)
                return null;

            // Each pixel's class index looks up its color in classColors.
            var image = DrawHelper.ClassBufferToBitmap(thresholdBuffer, classColors);
            monitor.Worked();
            
            if (monitor.IsCanceled)
                return null;

             monitor.Done();
            return image;
        }

        /// <summary>
        /// Same border and probability steps as GetProbabilityMap, but reduces all class layers to
        /// a single uncertainty value per tile pixel and draws it in red.
        /// </summary>
        public Bitmap GetUncertainty(PreviewDetails details, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {
            monitor.BeginTask(10);
            if (m_storage == null || m_storage.IsClosed)
                throw new ScopeGoneException("Image Scope gone");

            //read the data
            Rectangle restrictionRect = new();
            var borderSize = m_machineLearningConfig.Thresholder.GetBorderSize();
                
            restrictionRect.X = details.TileBounds.X - borderSize;
            restrictionRect.Y = details.TileBounds.Y - borderSize;
            restrictionRect.Width = details.TileBounds.Width + 2 * borderSize;
            restrictionRect.Height = details.TileBounds.Height + 2*borderSize;
            restrictionRect.Intersect(details.MaxReadBounds);

            int classCount = m_machineLearningConfig.Classifier.Classes.Length;
            using ImageBuffer probabilityBuffer = ImageBuffer.CreateNative(PixelType.Real, restrictionRect.Size.Width, restrictionRect.Size.Height, 1, classCount);
            probabilityBuffer.Allocate();
            
            if (!GetProbabilities(restrictionRect, (uint) classCount, details, probabilityBuffer, computationDevices, new SubProgressMonitor(monitor, 8.0)))
                return null;

            // One plane and one layer: uncertainty is a single value per pixel, whatever the class
            // count.
            using var uncertaintyBuffer = ImageBuffer.CreateNative(PixelType.Real, details.TileBounds.Size.Width, details.TileBounds.Size.Height,1, 1);
            uncertaintyBuffer.Allocate();

            if (monitor.IsCanceled)
                return null;

            calnera.processing.settings.Point tilePositionInProbabilityBuffer = new calnera.processing.settings.Point();
            tilePositionInProbabilityBuffer.X = details.TileBounds.X - restrictionRect.X;
            tilePositionInProbabilityBuffer.Y = details.TileBounds.Y - restrictionRect.Y;

            m_machineLearningConfig.Thresholder?.ComputeUncertainties(probabilityBuffer, uncertaintyBuffer, 
                tilePositionInProbabilityBuffer, computationDevices.IplDevice);
            monitor.Worked();

            if (monitor.IsCanceled)
                return null;

            var image = DrawHelper.ProbabilityBufferToImage(uncertaintyBuffer, Color.Red);
            monitor.Worked();

            if (monitor.IsCanceled)
                return null;

            monitor.Done();
            return image;
        }
        #endregion

        #region Private

                /// <summary>
        /// rescales given rectangle with a given zoom factor.
        /// Keeps the x/y-coordinates on their place.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        private Rectangle ZoomRect(Rectangle rect, double zoom,int offsetX, int offsetY)
        {
            // Coordinates scale relative to (offsetX, offsetY), so that point stays fixed.
            // Example: X 110, offset 100, zoom 0.5 gives X 105, and Width 64 becomes 32; the casts
            // truncate.
            Rectangle zoomedRect = rect;
            zoomedRect.X = offsetX + (int)((zoomedRect.X- offsetX) * zoom);
            zoomedRect.Y = offsetY + (int)((zoomedRect.Y- offsetY) * zoom);
            zoomedRect.Width = (int)(zoomedRect.Width * zoom);
            zoomedRect.Height = (int)(zoomedRect.Height * zoom);

            return zoomedRect;
        }

        //gets the probabilities
        //probBounds - bounds of the probability in original coordinates
        //classCount - number of classes
        //tileBounds in details are bounds of tile in virtual extend
        //the returned pBuffer has coordinates of probBounds
        private bool GetProbabilities(Rectangle probBounds, uint classcount, PreviewDetails details, ImageBuffer pBuffer, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {
            //We compute probabilities with our without feature zooming
            if ((details.ZoomedPreview && details.PreviewZoom <= details.FeatureZoom) || details.FeatureZoom == 1)
                //here we can compute the probabilities with features that have a smaller scale than the zoom
                //we are actually zoomed out and the maximum feature size is smaller than the zoom, that means the artefacts are not so bad.
                //The features would be zoomed anyway after the calculation and the zooming takes much time
                return GetProbabilitiesUnzoomed( probBounds, classcount, details, pBuffer, computationDevices, monitor);
            // here we do the zooming of the features in which case we are always zoomed in. no ZoomedPreview or Zoom factors are smaller then FeatureZooom.
            else
                return GetProbabilitiesWithFeatureZoom(probBounds, details, pBuffer, computationDevices, monitor);
        }

        /// <summary>
        /// Computes features on a copy of the image downsampled by FeatureZoom, predicts at that
        /// resolution, and scales the predictions back up into expandedpBuffer. Per channel it
        /// spends 1 unit on reading and 2 on features, plus 2 per channel on prediction, which adds
        /// up to channels × 5.
        /// </summary>
        private bool GetProbabilitiesWithFeatureZoom(Rectangle probBounds, PreviewDetails details, ImageBuffer expandedpBuffer, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {
            if (m_storage == null || m_storage.IsClosed)
                throw new ScopeGoneException("Image Scope gone");
            monitor.BeginTask(m_channel.Length * 5);

            Rectangle maxReadBounds = details.MaxReadBounds;
            Rectangle readBounds = new();
            var pixelSize = m_storage.GetPixelSize();
            // The border is in feature-resolution pixels; multiplying by zoomFactor turns it into
            // original pixels for the read bounds.
            var borderSize = m_machineLearningConfig.Classifier.GetBorderSize();

            //the readbounds are the tile position, grown by border size
            //however this is in original pixel coordinates but we will readout independently at the feature zoom resolution
            var zoomFactor = (int) (1 / details.FeatureZoom);
            // zoomFactor is the integer inverse of FeatureZoom, truncated: 0.5 gives 2 and 0.3
            // gives 3. Example: probBounds (100,100,70,70), border X 5, zoomFactor 2 gives read
            // bounds (90,90,90,90) before clipping.
            readBounds.X = probBounds.X - zoomFactor * borderSize.X;
            readBounds.Y = probBounds.Y - zoomFactor * borderSize.Y;
            readBounds.Width = probBounds.Width + 2 * zoomFactor * borderSize.X;
            readBounds.Height = probBounds.Height + 2 * zoomFactor * borderSize.Y;
            readBounds.Intersect(details.MaxReadBounds);

            // Fix too small readbounds for VIGRA.
            // Searching for filter size of the features to make bounds bigger.
            // if the filter sizes are even (it happens -.-) there will be one pixel more which is bad if you have max read bounds. 
            bool resizeNeeded = false;
            int minWidth = 0, minHeight = 0;
            // The filter needs at least 2 × border × zoomFactor + 1 pixels. Example: border 5 and
            // zoomFactor 2 need 21; a clipped width of 15 gives a deficit of 6.
            if (readBounds.Width < 2 * borderSize.X * zoomFactor + 1)
            {
                minWidth = 2 * borderSize.X * zoomFactor + 1 - readBounds.Width;
                resizeNeeded = true;
            }
            if (readBounds.Height < 2 * borderSize.Y * zoomFactor + 1)
            {
                minHeight = 2 * borderSize.Y * zoomFactor + 1 - readBounds.Height;
                resizeNeeded = true;
            }

            if (resizeNeeded)
            {
                // Grows by the deficit on both sides, so when MaxReadBounds clips one side the
                // other side can still supply the missing pixels after the new intersection.
                readBounds.X = readBounds.X - minWidth;
                readBounds.Y = readBounds.Y - minHeight;
                readBounds.Width = readBounds.Width + 2 * minWidth;
                readBounds.Height = readBounds.Height + 2 * minHeight;
                readBounds.Intersect(details.MaxReadBounds);

            }
            //coordinates in original buffer, needed to get zoomed buffer in
            //new coordinates (zoom relative to original position)
            //top and bottom might have more pixels because of bounds. Calculate
            //coordinates from probBounds and actual readbounds
            var borderLeft = probBounds.X - readBounds.X;
            // The context actually read around probBounds after clipping. For (90,90,90,90) around
            // (100,100,70,70) each side is 10; at the left image edge borderLeft can be 0.
            var borderTop = probBounds.Y - readBounds.Y;
            var borderRight = readBounds.Width - probBounds.Width - borderLeft;
            var borderBottom = readBounds.Height - probBounds.Height - borderTop;
      
            // For 3D features the read window starts border.Z × zoomFactor planes below the
            // current plane, never below 0.
            var plane = (int)m_plane;
            if (details.Use3DFeatures)
                plane = Math.Max((int)m_plane - borderSize.Z * zoomFactor, 0);

            if (m_storage == null)
                throw new ScopeGoneException("Image Scope gone");

            // Plane count is in feature resolution: the desired 2 × border.Z + 1, capped by the
            // remaining depth scaled by FeatureZoom. Example: Z 2, SizeZ 20, plane 8, zoom 0.5
            // gives min(5, 6) = 5.
            int planes = 1;
            if (details.Use3DFeatures)
            {
                var desiredPlaneCount = borderSize.Z * 2 + 1;
                planes = Math.Min(desiredPlaneCount, (int) ((m_storage.Extent.CroppedBounds.SizeZ - plane) * details.FeatureZoom));

                //if Feature Zoom is bigger than 1, we need extra planes for the border because that border is extra in the original units
                if (planes < borderSize.Z * 2 + 1 || plane < 0 || (plane + (borderSize.Z * 2 + 1) * zoomFactor >= m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1))
                {
                    //3D-mode: we switch to next layer (if the sizeZ is too small) and there we start reading because of the
                    //problem that the readBounds are broken when planes > sizeZ
                    var desiredPlaneCountInVirtualSize = (borderSize.Z * 2 + 1);
                    // The fallback recounts planes from the full depth and moves the start down so
                    // the window ends inside Z1 + SizeZ. Example: SizeZ 20, Z1 0, planes 5,
                    // zoomFactor 2, plane 12 gives 22 ≥ 20, so plane becomes 10.
                    planes = Math.Min(desiredPlaneCountInVirtualSize, (int)(m_storage.Extent.CroppedBounds.SizeZ * details.FeatureZoom));

                    if (plane < 0)
                        plane = 0;

                    //if Feature Zoom is bigger than 1, we need extra planes for the border because that border is extra in the original units
                    if (plane + planes * zoomFactor >= m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1)
                    {
                        plane = Math.Max(0, m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1 - (planes * zoomFactor));
                    }

                }
            }



            //get zoomed Coordinates rects in the original coordinates
            var readBoundsZoomed = ZoomRect(readBounds, details.FeatureZoom, maxReadBounds.X, maxReadBounds.Y);
            // Both rectangles are zoomed around the origin of MaxReadBounds, so the read window
            // keeps its position relative to the readable area in zoomed space.
            var maxReadBoundsZoomed = ZoomRect(maxReadBounds, details.FeatureZoom, maxReadBounds.X, maxReadBounds.Y);

            // The borders converted to zoomed pixels and clamped at 0; they crop the feature
            // output back to the probBounds area.
            int offsetX = Math.Max((int)(borderLeft * details.FeatureZoom),0);
            int offsetXEnd = Math.Max((int)(borderRight * details.FeatureZoom),0);
            int offsetY = Math.Max((int)(borderTop * details.FeatureZoom),0);
            int offsetYEnd = Math.Max((int)(borderBottom * details.FeatureZoom),0);

            using var zoomedPixelBuffer = ImageBuffer.CreateNative(m_storage.GetPixelType(),readBoundsZoomed.Width, readBoundsZoomed.Height,planes, 1);
            using var zoomedFeatureBuffer = ImageBuffer.CreateNative(PixelType.Real, readBoundsZoomed.Width, readBoundsZoomed.Height,1, m_machineLearningConfig.Classifier.FeatureSet.SampleCount);

            var sampleList = m_machineLearningConfig.Classifier.FeatureSet.GetSampleList();
            // The wrapper has the zoomed size minus the borders, which is the probBounds area at
            // feature resolution. It holds the features of every channel, each written through its
            // own channel view.
            using var vigraBufferWrapper = new FeatureMultiBufferVigraWrapper(zoomedFeatureBuffer.Width - offsetXEnd - offsetX, zoomedFeatureBuffer.Height - offsetYEnd - offsetY, 1, sampleList, m_channel.Length, m_machineLearningConfig.IlastikImport);
            zoomedPixelBuffer.Allocate();
            zoomedFeatureBuffer.Allocate();

            //=> calculate 3D Features with bigger zoomFactor and only middle slices => use 2D feature Algorithm at the end
            for (int c = 0; c < m_channel.Length; c++)
            {
                // The pixel buffer is shared by all channels and overwritten on each pass, so the
                // features must be computed before the next read.
                ReadVoxelStorage.Read3DZoom(m_storage, zoomedPixelBuffer, readBoundsZoomed, maxReadBoundsZoomed, (int) m_frame, plane, zoomFactor,m_channel[c]);

                monitor.Worked();
                if (monitor.IsCanceled)
                    return false;

                // A fresh feature set per channel copies the configured features with unchanged
                // scales, unlike the zoomed-out branch of GetProbabilitiesUnzoomed.
                FeatureSet fset = new FeatureSet(1);
                //scales are in pixel coordinates
                //the units are translated in native code
                for (var f = 0; f < m_machineLearningConfig.Classifier.FeatureSet.Count; f++)
                    fset.Add(m_machineLearningConfig.Classifier.FeatureSet[f].Descriptor.Identifier, m_machineLearningConfig.Classifier.FeatureSet[f].Scale, m_machineLearningConfig.Classifier.FeatureSet[f].Is3DFeature, m_machineLearningConfig.Classifier.FeatureSet[f].AllowIPLCalculations);

                fset.AllowedToUseNonVIGRACalculation = m_machineLearningConfig.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation;
                fset.SetOriginalPixelSize(pixelSize);

                calnera.processing.settings.Point pos = new();
                pos.X = offsetX;
                pos.Y = offsetY;
                // Location of the region of interest in the read buffer. Z is the current plane
                // within the window at feature resolution: m_plane 10, plane 6, zoom 0.5 gives 2.
                pos.Z = (int)((m_plane - plane) * details.FeatureZoom);

                VigraFeatureSetComputation.ComputeFeaturesWithoutBorder(fset, zoomedPixelBuffer, new VigraFeatureMultiBufferChannelView(vigraBufferWrapper, c), pos, -1, computationDevices.IplDevice, new SubProgressMonitor(monitor, 2.0));

                if (monitor.IsCanceled)
                    return false;
            }

            // The predictions stay at feature resolution until they are copied out.
            using var preDictBuffer = ImageBuffer.CreateNative(PixelType.Real, vigraBufferWrapper.Width, vigraBufferWrapper.Height, vigraBufferWrapper.Depth, m_machineLearningConfig.Classifier.Classes.Length);
            preDictBuffer.Allocate();

            var probabilityInput = new IlastikPredictProbabilityInput() { FeatureBuffer = vigraBufferWrapper, DegreeOfParallelism = -1,ComputationDevices = computationDevices};

            m_machineLearningConfig.Classifier.PredictProbabilities(preDictBuffer, probabilityInput, new SubProgressMonitor(monitor, m_channel.Length * 2));

            if (monitor.IsCanceled)
                return false;


            // Fills the caller's buffer, which covers probBounds at original resolution, from the
            // smaller prediction buffer by zooming in X and Y.
            ImageBufferUtil.CopyBufferZoomedXY(expandedpBuffer, preDictBuffer);

            monitor.Done();
            // Reports false when a cancel arrives during the final steps, so callers discard the
            // buffer.
            return !monitor.IsCanceled;
        }

        /// <summary>
        /// Reads at original resolution. When the preview is zoomed out at or below FeatureZoom, it
        /// rescales the feature scales to the preview zoom; otherwise it uses the configured scales
        /// as they are.
        /// </summary>
        private bool GetProbabilitiesUnzoomed(Rectangle probBounds, uint classcount, PreviewDetails details, ImageBuffer pBuffer, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {
            monitor.BeginTask(m_channel.Length * 5);

            if (m_storage == null)
                throw new ScopeGoneException("Image Scope gone");
            Rectangle readBounds = new();
            // A closed storage returns false here instead of throwing, so the Get methods then
            // return null.
            if (monitor.IsCanceled || m_storage.IsClosed)
                return false;
            
            // Here the border is used in original pixels with no zoom factor.
            var borderSize = m_machineLearningConfig.Classifier.GetBorderSize();

            //the readbounds are the tile position, grown by border size
            readBounds.X = probBounds.X - borderSize.X;
            readBounds.Y = probBounds.Y - borderSize.Y;
            readBounds.Width = probBounds.Width + 2 * borderSize.X;
            readBounds.Height = probBounds.Height + 2 * borderSize.Y;
            readBounds.Intersect(details.MaxReadBounds);

            // Fix too small readbounds for VIGRA.
            // Searching for filter size of the features to make bounds bigger.
            // if the filter sizes are even (it happens -.-) there will be one pixel more which is bad if you have max read bounds. 
            bool resizeNeeded = false;
            // Unlike the zoom path, this path enlarges the border itself. Example: border X 5
            // needs 11 pixels; a clipped width of 8 makes the border 5 + 3 = 8, and the bounds are
            // then rebuilt from probBounds.
            if (readBounds.Width < 2 * borderSize.X + 1)
            {
                borderSize.X = borderSize.X + (2 * borderSize.X + 1 - readBounds.Width);
                resizeNeeded = true;
            }
            if (readBounds.Height < 2 * borderSize.Y + 1)
            {
                borderSize.Y = borderSize.Y + (2 * borderSize.Y + 1 - readBounds.Height);
                resizeNeeded = true;
            }

            if (resizeNeeded)
            {
                readBounds.X = probBounds.X - borderSize.X;
                readBounds.Y = probBounds.Y - borderSize.Y;
                readBounds.Width = probBounds.Width + 2 * borderSize.X;
                readBounds.Height = probBounds.Height + 2 * borderSize.Y;
                readBounds.Intersect(details.MaxReadBounds);
            }

            // Same plane window as the zoom path, but unscaled: Z 1 with m_plane 0 starts at plane
            // 0 and reads up to 3 planes.
            var plane = (int)m_plane;
            if (details.Use3DFeatures)
                plane = Math.Max((int) m_plane - borderSize.Z, 0);

            int planes = 1;
            if (details.Use3DFeatures)
            {
                planes = Math.Min(borderSize.Z * 2 + 1, m_storage.Extent.CroppedBounds.SizeZ - plane);

                if (planes < borderSize.Z * 2 + 1 || plane < 0 || (plane + (borderSize.Z * 2 + 1) >= m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1))
                {
                    //3D-mode: we switch to next layer (if the sizeZ is too small) and there we start reading because of the
                    //problem that the readBounds are broken when planes > sizeZ
                    planes = Math.Min(borderSize.Z*2 + 1, m_storage.Extent.CroppedBounds.SizeZ);

                    if (plane < 0)
                        plane = 0;

                    // Keeps the window inside the stack. Example: SizeZ 10, Z1 0, planes 3, plane
                    // 8 gives 11 ≥ 10, so plane becomes 7.
                    if (plane + planes >= m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1)
                    {
                        plane = Math.Max(0, m_storage.Extent.CroppedBounds.SizeZ + m_storage.Extent.CroppedBounds.Z1 - planes);
                    }

                }
            }

            using var pixelBuffer = ImageBuffer.CreateNative(m_storage.GetPixelType(),readBounds.Size.Width, readBounds.Size.Height, planes, 1);
            using var featureBuffer = ImageBuffer.CreateNative(PixelType.Real,readBounds.Size.Width, readBounds.Size.Height, 1, m_machineLearningConfig.Classifier.FeatureSet.SampleCount);
            
            
            var sampleList = m_machineLearningConfig.Classifier.FeatureSet.GetSampleList();
            // Sized to probBounds: features are written without the border, matching the caller's
            // probability buffer.
            using var vigraBufferWrapper = new FeatureMultiBufferVigraWrapper(probBounds.Size.Width, probBounds.Size.Height, 1, sampleList, m_channel.Length, m_machineLearningConfig.IlastikImport);
            
            pixelBuffer.Allocate();
            featureBuffer.Allocate();

            if (m_storage == null)
                throw new ScopeGoneException("Image Scope gone");

            for (int c = 0; c < m_channel.Length; c++)
            {
                calnera.processing.settings.Point pos = new();
                // Offset of probBounds inside the read buffer, plus the index of the current plane
                // within the read window.
                pos.X = probBounds.X - readBounds.X;
                pos.Y = probBounds.Y - readBounds.Y;
                pos.Z = (int)(m_plane - plane);

                // The same condition GetProbabilities uses; a FeatureZoom of 1 without a zoomed
                // preview lands in the else branch.
                if (details.ZoomedPreview && details.PreviewZoom <= details.FeatureZoom)
                {
                    var pixelSize = m_storage.GetPixelSize();
                    // This overload also receives MaxReadBounds; the else branch reads without it.
                    ReadVoxelStorage.Read(m_storage, pixelBuffer, readBounds, details.MaxReadBounds, (int)m_frame, plane, m_channel[c]);

                    monitor.Worked();
                    if (monitor.IsCanceled)
                        return false;

                    FeatureSet fset = new FeatureSet(1);
                    // Scales shrink with the preview-to-feature zoom ratio, with a floor of 0.1.
                    // Example: scale 3.5, PreviewZoom 0.25, FeatureZoom 0.5 gives 1.75.
                    for (var f = 0; f < m_machineLearningConfig.Classifier.FeatureSet.Count; f++)
                        fset.Add(m_machineLearningConfig.Classifier.FeatureSet[f].Descriptor.Identifier, Math.Max(m_machineLearningConfig.Classifier.FeatureSet[f].Scale * (details.PreviewZoom / details.FeatureZoom) , 0.1), m_machineLearningConfig.Classifier.FeatureSet[f].Is3DFeature, m_machineLearningConfig.Classifier.FeatureSet[f].AllowIPLCalculations);

                    fset.AllowedToUseNonVIGRACalculation = m_machineLearningConfig.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation;
                    fset.SetOriginalPixelSize(pixelSize);


                    VigraFeatureSetComputation.ComputeFeaturesWithoutBorder(fset, pixelBuffer, new VigraFeatureMultiBufferChannelView(vigraBufferWrapper, c), pos, -1,computationDevices.IplDevice, new SubProgressMonitor(monitor, 2.0));
                }
                else
                {
                    ReadVoxelStorage.Read(m_storage, pixelBuffer, readBounds, (int)m_frame, plane, m_channel[c]);

                    monitor.Worked();
                    if (monitor.IsCanceled)
                        return false;
                
                    FeatureSet fset = new FeatureSet(1);
                    for (var f = 0; f < m_machineLearningConfig.Classifier.FeatureSet.Count; f++)
                        fset.Add(m_machineLearningConfig.Classifier.FeatureSet[f].Descriptor.Identifier, m_machineLearningConfig.Classifier.FeatureSet[f].Scale, m_machineLearningConfig.Classifier.FeatureSet[f].Is3DFeature, m_machineLearningConfig.Classifier.FeatureSet[f].AllowIPLCalculations);

                    fset.SetOriginalPixelSize(m_storage.GetPixelSize());
                    fset.AllowedToUseNonVIGRACalculation = m_machineLearningConfig.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation;

                    VigraFeatureSetComputation.ComputeFeaturesWithoutBorder(fset, pixelBuffer, new VigraFeatureMultiBufferChannelView(vigraBufferWrapper, c), pos, -1, computationDevices.IplDevice, new SubProgressMonitor(monitor, 2.0));
                }
                if (monitor.IsCanceled)
                    return false;
            }
            //calculate probabilities
            var probabilityInput = new IlastikPredictProbabilityInput() { FeatureBuffer = vigraBufferWrapper,DegreeOfParallelism = -1,ComputationDevices = computationDevices};
            // Predicts straight into the caller's buffer, which must already have probBounds size
            // and one layer per class.
            m_machineLearningConfig.Classifier.PredictProbabilities(pBuffer, probabilityInput, new SubProgressMonitor(monitor, m_channel.Length * 2));
            monitor.Done();
            return !monitor.IsCanceled;
        }
        #endregion

        #region Members
        /// <summary>
        /// Set by UpdatePreviewStatus; null or closed makes the Get methods throw
        /// ScopeGoneException.
        /// </summary>
        private VoxelStorage m_storage;
        /// <summary>
        /// Time point passed to every read.
        /// </summary>
        private uint m_frame;
        /// <summary>
        /// Current plane; 3D features read a window of planes around it.
        /// </summary>
        private uint m_plane;
        /// <summary>
        /// One feature pass per entry; its length sets the progress totals.
        /// </summary>
        private ChannelIdentifierWithComponent[] m_channel;
        /// <summary>
        /// Supplies classifier, feature set, classes and thresholder; must be set before any Get
        /// call.
        /// </summary>
        private VigraConfiguration m_machineLearningConfig;
        #endregion
    }
}
