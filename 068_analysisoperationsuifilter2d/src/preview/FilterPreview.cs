/*
 * Builds a live filter preview for the primary input port of a filter operation, and keeps it in a
 * temporary two-plane document owned by the preview. FilterPreview creates and tears down that
 * document as the preview cache, clears it and copies channel display settings on full
 * invalidation, and paints it into a PreviewFigure. FilterPreviewJob reads the input channels and,
 * for each region, copies the unfiltered data into plane 1 and writes the filter output into plane
 * 0. The document, scope, operation and channel fields are shared between the UI and job sides,
 * and each change to them happens under SyncRoot. Changing the operation, the channels or the
 * output extent rebuilds the cache, while filter setting changes only invalidate it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using analysisoperations.filter2d;
using calnera.analysis.core;
using static calnera.Browser;
using calnera.browser;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Range = calnera.browser.filter.Range;

namespace analysis.operations.ui.filter2d.preview
{
    /// <summary>
    /// Provides the common functionality for display preview of filters.
    /// </summary>
    public class FilterPreview : Preview
    {
        #region Fields

        /// <summary>
        /// Last seen output extent bounds; Adapter_StateChanged compares against these so the cache
        /// is rebuilt only when the extent actually changes size or cropping.
        /// </summary>
        private Bounds4D oldCompleteBounds;
        private Bounds4D oldCroppedBounds;
        /// <summary>
        /// Chooses the inaccuracy warning shown above the preview; any value other than accurate
        /// adds a line of text.
        /// </summary>
        public PreviewState PreviewState;
        FilterOperation m_operation;
        Document m_previewDocument;
        IImage5D m_previewScope;
        FilterPreviewChannels m_channels;
        Double m_opacity;

        #endregion


        #region Constructor

        public FilterPreview()
        {
            m_operation = null;
            m_opacity = 1.0;
        }

        #endregion


        #region Public Members


        /// <summary>
        /// Derived from the current operation, so it becomes null as soon as the operation is set
        /// to null.
        /// </summary>
        public FilterAdapter FilterAdapter
        {
            get
            {
                return m_operation?.FilterAdapter;
            }
        }
        public FilterOperation FilterOperation
        {
            get
            {
                return m_operation;
            }
            set
            {
                // The old handlers must be detached before m_operation is replaced, because
                // FilterAdapter reads m_operation; detaching afterwards would remove them from the
                // new adapter instead.
                lock (SyncRoot)
                {
                    if (FilterAdapter != null)
                    {
                        FilterAdapter.FilterSettingsChanged -= HandleSettingsChanged;
                        m_operation.Adapter.StateChanged -= Adapter_StateChanged;
                    }
                    m_operation = value;
                    if (FilterAdapter != null)
                    {
                        FilterAdapter.FilterSettingsChanged += HandleSettingsChanged;
                        m_operation.Adapter.StateChanged += Adapter_StateChanged;
                    }
                }
                // Runs outside the lock, after the subscriptions are in place.
                Invalidate(true);
            }
        }

        /// <summary>
        /// Runs on each adapter state change, but a cache rebuild only happens when the complete or
        /// cropped bounds differ from the stored pair. The first event with a non-null extent
        /// always rebuilds, because the stored bounds start at their defaults.
        /// </summary>
        private void Adapter_StateChanged(object sender, EventArgs e)
        {
            Extent extent = FilterOperation?.GetPrimaryOutputPort()?.Extent;
            if (extent == null)
                return;
            if (oldCompleteBounds != extent.CompleteBounds || oldCroppedBounds != extent.CroppedBounds)
            {
                oldCompleteBounds = extent.CompleteBounds;
                oldCroppedBounds = extent.CroppedBounds;
                RecreateCache();
            }
        }

        public override Operation Operation
        {
            get
            {
                return FilterOperation;
            }
        }

        /// <summary>
        /// Returns null when there is no operation or no source channel. The job constructor turns
        /// any exception thrown here into a null input storage, and with that storage UpdateRegion
        /// does nothing.
        /// </summary>
        public VoxelStorage GetPreviewStorage()
        {
            if (m_operation == null)
                return null;

            ChannelIdentifier[] sourceChannels = m_channels.SourceChannels;
            if (sourceChannels == null || sourceChannels.Length == 0)
                return null;

            // The preview storage represents the operation input port, so the preview is calculated on the input channel data
            return StorageFactory.GetOrCreatePreviewVoxelStorage(m_operation.GetPrimaryInputPort(), sourceChannels);
        }

        public double Opacity
        {
            get
            {
                return m_opacity;
            }
            set
            {
                // Repaints only on a real change. No clamping is done here.
                if (m_opacity != value)
                {
                    m_opacity = value;
                    Repaint();
                }
            }
        }
        public FilterPreviewChannels Channels
        {
            get
            {
                return m_channels;
            }
            set
            {
                lock (SyncRoot)
                {
                    m_channels = value;
                }
                // A new channel set changes the channel count of the cache, so the whole cache is
                // rebuilt rather than just invalidated.
                RecreateCache();
            }
        }

        #endregion


        #region Preview Overrides

        protected override bool CanUpdatePreview
        {
            get
            {
                return FilterAdapter != null;
            }
        }

        /// <summary>
        /// The job receives the current document and scope at creation, so a cache rebuilt later is
        /// not seen by jobs that already exist.
        /// </summary>
        protected override PreviewJob CreatePreviewJob()
        {
            var job = new FilterPreviewJob(this);
            job.SetPreviewOutput(m_previewDocument, m_previewScope);
            return job;
        }

        protected override void OnCreatePreviewCache(Rectangle bounds, PixelType pixelType, PixelSize pixelSize)
        {
            lock (SyncRoot)
            {
                // The cache must be destroyed before it is created again; two documents alive at
                // once would leak the first.
                if (m_previewDocument != null || m_previewScope != null)
                    throw new InvalidOperationException("Preview cache is not disposed!");

                try
                {
                    // One channel per source channel plus one extra; for example, 3 source
                    // channels give a 4-channel preview scope. Without channels the scope has a
                    // single channel.
                    int numChannels = (m_channels == null ? 0 : m_channels.SourceChannels.Length) + 1;
                    var desc = new ScopeDescription("preview", numChannels, pixelType, 1, 2, bounds);

                    m_previewDocument = DocumentHandler.createTemporaryDocument(desc);
                    m_previewScope = m_previewDocument.ImageContainer.DefaultImage;
                    // Copy pixel size from preview storage
                    m_previewScope.TryGetScope().SetPixelSize(pixelSize);
                }
                catch (Exception ex)
                {
                    // A document that was already created is handed to a cleanup job rather than
                    // left half set up. The error is logged, not rethrown, so the cache stays
                    // empty and the figure shows the "Select a filter" text.
                    if (m_previewDocument != null)
                    {
                        JobManager.schedule(new PreviewCleanUpJob(this.Document, m_previewDocument), JobSchedulingFlags.triggeringEventIssuer);
                        m_previewDocument = null;
                    }
                    m_previewScope = null;
                    LogManager.GetLogger(GetType()).Error("Preview Failed", ex);
                }
            }
        }
        protected override void OnDestroyPreviewCache()
        {
            lock (SyncRoot)
            {
                if (m_previewDocument != null)
                {
                    // Disposal is deferred to a scheduled job tied to the owning Document, not
                    // done inline under the lock.
                    JobManager.schedule(new PreviewCleanUpJob(Document, m_previewDocument), JobSchedulingFlags.triggeringEventIssuer);
                    m_previewDocument = null;
                }
                m_previewScope = null;
            }
        }

        protected override void OnInvalidate(Boolean full)
        {
            // Partial invalidations and a missing cache leave the stored planes untouched.
            if (m_previewDocument == null || !full)
                return;

            try
            {
                lock (SyncRoot)
                {
                    // update the output preview channel
                    m_previewScope.TryGetScope().InsertPlanes(0, 0, 2, m_previewScope.Bounds.Bounds2D);
                    // Inserting two planes at the front and then removing the two that follow
                    // replaces both planes with fresh ones, so stale filter output and copied data
                    // are dropped.
                    m_previewScope.TryGetScope().RemovePlanes(0, 2, 2);

                    // This check follows the plane reset, so the planes are cleared even when no
                    // operation or channels are set.
                    if (m_operation == null || this.m_channels == null)
                        return;

                    // The preview storage represents the operation input port, so the preview is calculated on the input channel data
                    VoxelStorage previewStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(m_operation.GetPrimaryInputPort(), this.m_channels.SourceChannels);
                    try
                    {
                        int numChannels = this.m_channels.SourceChannels.Length;
                        for (int i = 0; i < numChannels; i++)
                        {
                            // Maps source channel i to its preview channel; indices at or beyond
                            // the scope's channel count are skipped rather than failing.
                            int previewIndex = this.m_channels.TargetChannelIndices[i];
                            if (previewIndex < m_previewScope.Bounds.SizeC)
                            {
                                ChannelSettings settngs = previewStorage.GetChannelSettings(this.m_channels.SourceChannels[i]);
                                m_previewScope.SetChannelSettings(previewIndex, settngs);
                            }
                        }
                    }
                    finally
                    {
                        // The storage opened for reading channel settings is always closed, even
                        // if copying a setting throws.
                        previewStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only, so a failed invalidation does not propagate to the
                // caller.
                LogManager.GetLogger(GetType()).Error("Invalidate Failed", ex);
            }
        }


        protected override void OnUpdateFigure(Rectangle figureBounds, Rectangle viewBounds, Rectangle scaledPreviewDataBounds, Rectangle scaledPreviewDataBoundsMax, PreviewFigure figure)
        {
            // With empty bounds the figure is left exactly as it was.
            if (figureBounds.IsEmpty || viewBounds.IsEmpty)
                return;

            figure.Text = "";
            figure.SetBounds(figureBounds, viewBounds);
            figure.Invalidate();

            IImage5D scope = m_previewScope;
            FilterAdapter adapter = this.FilterAdapter;

            if (scope == null || adapter == null)
            {
                figure.PreviewImage = null;
                figure.BackgroundImage = null;
                figure.Text = "Select a filter";
                return;
            }

            // A new filter is built only to validate the current parameters; the job builds and
            // validates its own instance.
            Filter filter = adapter.CreateFilter();
            StringBuilder message = new StringBuilder();
            if (!filter.validateParameters(message))
            {
                figure.PreviewImage = null;
                figure.BackgroundImage = null;
                figure.Text = "Filter is not configured properly!";
                return;
            }

            StringBuilder name = new StringBuilder();

            // if preview is not up to date (executed filters might not be all) we should display a message! 
            if (PreviewState != PreviewState.accurate)
            {
                if (PreviewState == PreviewState.notExecuted)
                    name.AppendLine("This preview may be inaccurate because not all image processing operations have been executed.\n");
                else
                    name.AppendLine("This preview may be inaccurate because a different image set is shown.\n");
            }

            name.AppendFormat("{0} Preview", adapter.Name);
            figure.Text = name.ToString();

            IPixelReaderRGB sourceReader = PixelAccessor.GetRGB(scope);

            // Get background
            Bitmap background = new Bitmap(scaledPreviewDataBounds.Width, scaledPreviewDataBounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            sourceReader.ReadBitmap(scaledPreviewDataBoundsMax, scaledPreviewDataBounds, background, 0, 1);

            figure.BackgroundImage = background;

            Bitmap layer = new Bitmap(scaledPreviewDataBounds.Width, scaledPreviewDataBounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // We get snapshots from preview...and used it : so if pixels are filtered, it's for the next time...
            lock (SyncRoot)
            {
                sourceReader.ReadBitmap(scaledPreviewDataBoundsMax, scaledPreviewDataBounds, layer, 0, 0, default(Interpolation), (float)m_opacity);
            }
            figure.PreviewImage = layer;
        }
        protected override void OnColorSettingsChanged(Object sender, ColorSettingsEventArgs args)
        {
            // Only color changes on this preview's own scope trigger a full invalidation.
            if (args.Image == Scope)
            {
                Invalidate(true);
            }
        }


        /// <summary>
        /// Filter setting changes keep the cache and only clear its contents through a full
        /// invalidation.
        /// </summary>
        protected virtual void HandleSettingsChanged(Object sender, EventArgs args)
        {
            Invalidate(true);
        }

        #endregion
    }
    /// <summary>
    /// Provides the the indices used in the preview for the selected source channels.
    /// </summary>
    public class FilterPreviewChannels
    {
        #region Public Members

        /// <summary>
        /// Parallel to TargetChannelIndices: entry i of that array is the preview channel that
        /// receives SourceChannels[i], so it must be at least as long as this array.
        /// </summary>
        public ChannelIdentifier[] SourceChannels;
        public Int32[] TargetChannelIndices;

        #endregion
    }
    /// <summary>
    /// Captures the channels, a filter instance and the input storage when it is built, so later
    /// changes to the FilterPreview do not affect a running job.
    /// </summary>
    internal class FilterPreviewJob : PreviewJob
    {
        #region Fields

        private VoxelStorage m_inputStorage;
        private FilterPreviewChannels m_channels;
        private Filter m_filter;
        private CopyImageDataFilter m_copyImageFilter;

        #endregion


        #region Construction

        public FilterPreviewJob(FilterPreview filterPreview)
            : base(filterPreview)
        {
            this.m_channels = filterPreview.Channels;
            this.m_copyImageFilter = new CopyImageDataFilter();

            m_filter = filterPreview.FilterAdapter?.CreateFilter();
            try
            {
                this.m_inputStorage = filterPreview.GetPreviewStorage();
            }
            catch
            {
                this.m_inputStorage = null;
            }
        }

        #endregion


        #region PreviewJob Members

        /// <summary>
        /// Releases the input storage opened in the constructor.
        /// </summary>
        public override void Free()
        {
            m_inputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            m_channels = null;
        }

        #endregion


        #region PreviewJob Overrides

        protected override void Start(IProgressMonitor monitor)
        {
            if (m_filter != null)
            {
                StringBuilder message = new StringBuilder();
                // An invalid filter is disposed and cleared, which makes every later UpdateRegion
                // call return at once.
                if (!m_filter.validateParameters(message))
                {
                    (m_filter as IDisposable)?.Dispose();
                    m_filter = null;
                    return;
                }
            }
            else
            {
                m_filter = null;
            }
        }
        protected override void UpdateRegion(Rectangle region, Int32 frame, Int32 plane, Boolean isBlank, IProgressMonitor monitor)
        {
            if (PreviewScope == null || monitor.IsCanceled || m_filter == null || m_inputStorage == null)
                return;

            // One work unit is declared per source channel.
            monitor.BeginTask(String.Empty, (double)this.m_channels.SourceChannels.Length);
            // updating preview parts
            Rectangle completeBounds = m_inputStorage.Extent.CroppedBounds.Bounds2D;
            // Limits work to the part of the region inside the input's cropped bounds; for
            // example, region (0,0,512,512) and cropped bounds at (100,100) sized 300×300 give
            // (100,100,300,300). Regions that do not overlap the cropped bounds produce no output.
            Rectangle previewRegion = Rectangle.Intersect(region, completeBounds);

            if (previewRegion.Width > 0 && previewRegion.Height > 0)
            {
                // NOTE: use existing preview buffer to not load additional images
                FilterRegion source = new FilterRegion(new VoxelStorageFilterRegionSource(m_inputStorage, this.m_channels.SourceChannels), plane, frame, previewRegion, new Range(0, this.m_channels.SourceChannels.Length - 1));
                // Source channels 0..n-1 of the input are written to the target channel indices in
                // the preview scope.
                FilterRegion target = new FilterRegion(PreviewDocument, PreviewScope, 0, 0, previewRegion, new Range(this.m_channels.TargetChannelIndices));
                target.Plane = 1; // temporary output buffer

                // Copy image data to prevent filter run if channel is not involved
                this.m_copyImageFilter.setSource(source);
                this.m_copyImageFilter.setOutput(target);
                this.m_copyImageFilter.run(new NullProgressMonitor());

                // Apply filter
                target.Plane = 0;
                m_filter.setSource(source);
                m_filter.setOutput(target);
                m_filter.run(monitor);
            }
            monitor.Done();
        }
        /// <summary>
        /// Disposes the filter built in the constructor; Free releases the input storage
        /// separately.
        /// </summary>
        protected override void End()
        {
            (this.m_filter as IDisposable)?.Dispose();
            this.m_filter = null;
        }

        #endregion
    }
}
