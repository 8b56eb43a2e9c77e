/*
 * Computes a classifier segmentation preview tile by tile and draws the results into a preview
 * figure on a layer. First, Init binds an AbstractPreviewOperation subclass to a feature-based
 * preview and gives that preview a config built from the request.
 * CreateSegmentationPreviewFiguresJob then opens computation devices for the classifier's
 * inference file and splits the request region into tiles sized for the feature set and device. It
 * asks the operation for one image per tile and places each image into the figure, either in
 * zoomed-view coordinates or relative to the scope bounds. ClassifierPreviewSchedulingRule makes
 * every job that carries it conflict with every other such job, so these jobs run one after
 * another.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.operation.scikit;
using static calnera.Browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.browser.drawing;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.ImageAbstraction;
using calnera.ipl;
using System.Collections.Generic;
using System.Linq;

using static calnera.analysis.classifier.operation.scikit.ClassifierOperationsHelper;
using System.Drawing;
using Image = System.Drawing.Image;
using System;
using System.Runtime.InteropServices;

namespace calnera.browser.MachineLearningPalette.model.preview
{
    /// <summary>
    /// Base for a preview operation; Init must supply the feature-based preview and its
    /// machine-learning config, and subclasses produce one image per tile request.
    /// </summary>
    abstract class AbstractPreviewOperation
    {
        protected FeatureBasedClassifierPreview m_featureBasedPreview;

        /// <summary>
        /// Called once per tile by the job; a null result makes the job stop with JobResult.Error,
        /// and cancellation is checked right after each call.
        /// </summary>
        public abstract Image GetPreview(PreviewRequest request, IMLComputationDevices computationDevices, IProgressMonitor monitor);

        public FeatureBasedClassifierPreview ClassifierPreview
        {
            get { return m_featureBasedPreview; }
        }

        /// <summary>
        /// Replaces the held preview and hands it a freshly built config, so settings from an
        /// earlier request do not carry over.
        /// </summary>
        public void Init(FeatureBasedClassifierPreview preview, PreviewRequest request)
        {
            m_featureBasedPreview = preview;

            MLPixelTrainerConfig config = new MLPixelTrainerConfig();
            // The cast throws when the classifier is some other type; a null classifier passes
            // through as null.
            config.Classifier = (MLOnnxBaseClassifier)request.Classifier;
            // Each channel index becomes an MLChannelInfo with an empty name, keeping the
            // request's channel order.
            config.ChannelInfos = request.Channels.Select(index => new MLChannelInfo(index, string.Empty)).ToArray();
            config.SmoothingSigma = (float)request.Smoothing;
            config.SegmentationThreshold = (float)request.Threshold;

            m_featureBasedPreview.SetMachineLearningConfig(config);
        }
    }

    class CreateSegmentationPreviewFiguresJob : Job
    {
        private readonly AbstractPreviewOperation m_operation;
        private readonly PreviewRequest m_originalRequest;
        private readonly PreviewFigure m_previewFigure;
        private readonly PreviewProgressFigure m_progressFigure;
        private readonly Layer m_previewLayer;
        private readonly double m_previewFigureZoom;
        private readonly double m_pixelRatio;
        private readonly object m_family;

        public CreateSegmentationPreviewFiguresJob(
            AbstractPreviewOperation operation,
            PreviewRequest orgRequest,
            Layer previewLayer,
            PreviewFigure figure,
            PreviewProgressFigure progressFigure,
            double zoom,
            object family,
            double pixelRatio)
        {
            Name = "Segmentation Preview";

            m_operation = operation;
            m_originalRequest = orgRequest;
            m_progressFigure = progressFigure;

            // Shares one rule type with the cleanup job, so preview computation and preview
            // cleanup never overlap.
            Rule = new ClassifierPreviewSchedulingRule();

            m_previewLayer = previewLayer;
            m_previewFigure = figure;

            m_previewFigureZoom = zoom;

            m_family = family;

            m_pixelRatio = pixelRatio;

            // The document lock is taken when the job is built, not when it starts running.
            AcquireDocumentLock(orgRequest.Document);
        }

        public PreviewFigure PreviewFigure
        { 
            get => m_previewFigure;
        }

        public Layer PreviewLayer
        {
            get => m_previewLayer;
        }

        public AbstractPreviewOperation Operation
        {
            get => m_operation;
        }

        /// <summary>
        /// Builds the tile list, computes and draws each tile, and refreshes the layer after every
        /// tile so the preview fills in progressively; it returns Canceled, Error or OK.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            if (monitor.IsCanceled)
            {
                return JobResult.Canceled;
            }

            // The task has 101 units: 1 is spent at once and 100 are shared evenly across tiles,
            // e.g. 4 tiles get 25 units each.
            monitor.BeginTask(ResourceStrings.ImageML_Task_ComputePreview, 101);
            monitor.Worked(1);

            m_progressFigure.Visible = true;
            m_progressFigure.Invalidate();

            // The devices are disposed when the using block ends, on every return path inside it.
            using(var computationDevices = new MLComputationDevices(m_originalRequest.Classifier?.InferenceFile))
            {
                // Without an IPL device nothing can be computed, so the progress figure is hidden
                // and the job fails.
                if (computationDevices.IplDevice == null)
                {
                    m_progressFigure.Visible = false;
                    return JobResult.Error;
                }

                // All tiles are planned before anything is drawn; an empty region yields no tiles,
                // so the loop never runs and 100d / count is never evaluated with zero.
                List<PreviewRequest> requests = RequestToTileList(m_originalRequest, computationDevices, monitor);
                if (monitor.IsCanceled)
                {
                    return JobResult.Canceled;
                }

                int count = requests.Count;
                int counter = 0;

                // The figure is on the layer before the first tile; inside the loop it is taken
                // off while its image data changes and put back afterwards.
                m_previewLayer.add(m_previewFigure);

                foreach (var request in requests)
                {
                    Image result = m_operation.GetPreview(request, computationDevices, new SubProgressMonitor(monitor, 100d / count));

                    if (monitor.IsCanceled)
                    {
                        return JobResult.Canceled;
                    }

                    if (result == null)
                    {
                        return JobResult.Error;
                    }

                    m_previewLayer.remove(m_previewFigure);

                    // The zoomed branch applies only when the preview was computed below full
                    // resolution (PreviewZoom < 1).
                    if (m_originalRequest.ZoomedPreview && m_originalRequest.PreviewZoom < 1)
                    {
                        if (m_originalRequest.PreviewZoom != m_originalRequest.ViewerZoom)
                        {
                            // Scales the preview-resolution tile to viewer resolution, e.g.
                            // ViewerZoom 0.5 and PreviewZoom 0.25 give 2, so a tile 100 px right
                            // of the zoomed region's origin is drawn at 200 px and at double size.
                            double displayZoom = m_originalRequest.ViewerZoom / m_originalRequest.PreviewZoom;

                            Image upscaled = UpscaleImage(result, displayZoom);
                            m_previewFigure.AddImageDataZoomed(
                                upscaled,
                                (int)((request.Region.X - m_originalRequest.ZoomedRegion.X) * displayZoom), 
                                (int)((request.Region.Y - m_originalRequest.ZoomedRegion.Y) * displayZoom));
                            // UpscaleImage can return its input unchanged, so only a newly created
                            // bitmap is disposed here.
                            if (!ReferenceEquals(upscaled, result))
                            {
                                upscaled.Dispose();
                            }
                        }
                        else
                        {
                            // When the two zooms match, the tile's offset from the zoomed region
                            // is used unscaled.
                            m_previewFigure.AddImageDataZoomed(
                                result,
                                request.Region.X - m_originalRequest.ZoomedRegion.X, 
                                request.Region.Y - m_originalRequest.ZoomedRegion.Y);
                        }
                    }
                    else
                    {
                        // Both the tile and the whole requested region are made relative to the
                        // scope bounds, e.g. scope at (1000, 500) and tile at (1200, 600) give
                        // (200, 100).
                        var channelArea = new Rectangle(request.Region.Location, request.Region.Size);
                        channelArea.X -= m_originalRequest.ScopeBounds.X;
                        channelArea.Y -= m_originalRequest.ScopeBounds.Y;

                        var originalArea = new Rectangle(m_originalRequest.Region.Location, m_originalRequest.Region.Size);
                        originalArea.X -= m_originalRequest.ScopeBounds.X;
                        originalArea.Y -= m_originalRequest.ScopeBounds.Y;

                        m_previewFigure.AddImageData(
                            result,
                            m_previewFigureZoom,
                            m_pixelRatio,
                            channelArea,
                            originalArea,
                            m_originalRequest.ImageBounds,
                            ((MLOnnxBaseClassifier)m_originalRequest.Classifier).Uses3DFeatures,
                            m_originalRequest.FeatureZoom);
                    }

                    m_previewLayer.add(m_previewFigure);

                    //keep progress figure always on top
                    m_previewLayer.remove(m_progressFigure);
                    m_previewLayer.add(m_progressFigure);

                    // Refreshing per tile makes each finished tile visible before the next one is
                    // computed.
                    m_previewLayer.update();

                    counter++;
                }

                // For zoomed previews the figure and the progress figure are put on the layer once
                // more and the layer is refreshed after the last tile.
                if (m_originalRequest.ZoomedPreview)
                {
                    m_previewLayer.add(m_previewFigure);

                    //keep progress figure always on top
                    m_previewLayer.remove(m_progressFigure);
                    m_previewLayer.add(m_progressFigure);

                    m_previewLayer.update();
                }

                return JobResult.OK;
            }
        }

        /// <summary>
        /// Nearest-neighbour upscaling of a 32-bit ARGB bitmap; non-bitmaps and images 1 px wide or
        /// high are returned as is, and the result is ceil(size × zoom), at least 2 × 2, e.g. 3 × 2
        /// at zoom 2.5 becomes 8 × 5.
        /// </summary>
        protected Image UpscaleImage(Image image, double zoom)
        {
            Bitmap bitmap = image as Bitmap;
            if (bitmap == null || image.Width <= 1 || image.Height <= 1)
            {
                return image;
            }

            int newHeight = (int)Math.Ceiling(image.Height * zoom);
            int newWidth = (int)Math.Ceiling(image.Width * zoom);

            int[] pixel = new int[image.Height * image.Width];

            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // The source pixels land in a flat int array indexed x + y × Width, one ARGB value per
            // pixel.
            Marshal.Copy(bmpData.Scan0, pixel, 0, pixel.Length);
            bitmap.UnlockBits(bmpData);

            if (newHeight < 2)
            {
                newHeight = 2;
            }

            if (newWidth < 2)
            {
                newWidth = 2;
            }

            int[] newPixel = new int[newWidth * newHeight];

            int width = image.Width;
            int height = image.Height;

            double scale = 1 / zoom;

            for (int x = 0; x < newWidth; x++)
            {
                for (int y = 0; y < newHeight; y++)
                {
                    // Maps each target pixel back to a source pixel via round(x / zoom − 0.5),
                    // clamped below at 0; with zoom 2, x = 3 gives 1 and x = 4 gives round(1.5) =
                    // 2, because Math.Round rounds halves to even.
                    int sourceX = (int)Math.Max(0, Math.Min(Math.Round((x * scale) - 0.5), width));
                    int sourceY = (int)Math.Max(0, Math.Min(Math.Round((y * scale) - 0.5), height));
                    newPixel[x + (y * newWidth)] = pixel[sourceX + (sourceY * image.Width)];
                }
            }

            Bitmap result = new Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bmpData = result.LockBits(new Rectangle(0, 0, newWidth, newHeight), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Marshal.Copy(newPixel, 0, bmpData.Scan0, newPixel.Length);

            result.UnlockBits(bmpData);
            return result;
        }

        /// <summary>
        /// Splits the region (the zoomed region for zoomed previews) into tiles column by column,
        /// trimming the last row and column, e.g. width 1000 with tile size 512 gives tiles 512 and
        /// 488 wide.
        /// </summary>
        private List<PreviewRequest> RequestToTileList(PreviewRequest request, IMLComputationDevices computationDevices, IProgressMonitor monitor)
        {
            Rectangle region = request.Region;
            if (request.ZoomedPreview)
            {
                region = request.ZoomedRegion;
            }

            List<PreviewRequest> requests = new List<PreviewRequest>();

            // The tile size depends on the feature set's largest Z scale and sample count, the
            // feature zoom, the channel count and the IPL device, including whether it uses the
            // GPU.
            int tileSize = GetTileSize(
                ((MLOnnxBaseClassifier)request.Classifier).FeatureSet.MaxScaleInPixelsZDirection,
                request.FeatureZoom,
                request.Channels.Count,
                ((MLOnnxBaseClassifier)request.Classifier).FeatureSet.SampleCount,
                computationDevices.IplDevice,
                computationDevices.IsIplUsingGPU);

            // The scope rectangle for the request's frame is computed once and shared by every
            // tile as its ScopeBounds.
            Rectangle readScopeBounds = request.Scope.GetFrameRectangle(request.Frame);

            for (int i = 0; i < region.Width; i += tileSize)
            {
                for (int j = 0; j < region.Height; j += tileSize)
                {
                    // tile actual size
                    Rectangle newTile = new Rectangle(
                        region.X + i,
                        region.Y + j,
                        Math.Min(tileSize, region.Width - i),
                        Math.Min(tileSize, region.Height - j));

                    // Each tile works on its own copy of the request; zoom state and channels are
                    // set explicitly on every copy, and only the region changes per tile.
                    var tileRequest = request.CreateCopy();
                    tileRequest.ZoomedPreview = request.ZoomedPreview;
                    tileRequest.PreviewZoom = request.PreviewZoom;

                    tileRequest.Region = newTile;
                    tileRequest.ScopeBounds = readScopeBounds;
                    tileRequest.Channels = request.Channels;
                    requests.Add(tileRequest);
                }
            }

            return requests;
        }

        /// <summary>
        /// Family membership is reference equality with the object passed to the constructor.
        /// </summary>
        public override bool belongsTo(object family)
        {
            return m_family == family;
        }
    }

    /// <summary>
    /// Conflicts with any other instance of this class, including itself, and with no other rule
    /// type.
    /// </summary>
    class ClassifierPreviewSchedulingRule : ISchedulingRule
    {
        public ClassifierPreviewSchedulingRule()
        { }

        public bool isConflicting(ISchedulingRule rule)
        {
            if(rule is ClassifierPreviewSchedulingRule)
            {
                return true;
            }
            return false;
        }
    }
}
