/*
 * Keeps a tiled preview of an operation's result over a viewer. The primary input's 2D extent is
 * split into subregions whose states (Blank, Dirty, Updated) are lowered by invalidation and
 * raised by background PreviewJobs that share the same state array. Setting ViewerContext
 * subscribes to viewer events, attaches the preview and progress figures to the viewer's layers
 * and builds the cache. Viewport, frame, plane, scope and document changes cancel this preview's
 * jobs and schedule a new one. Jobs call SubregionUpdated, which repaints by having the subclass
 * fill the figure. The instance itself is SyncRoot and guards the state array and cache.
 */
using System;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Drawing;
using calnera.analysis.ui.preview;
using static calnera.Browser;
using static calnera.BrowserUI;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using calnera.analysis.core;
// using Vision.Wpf.Controls.Primitives; (no such namespace; nothing of it is used here)

namespace analysis.operations.ui.filter2d.preview;

public abstract class Preview
{
	private ViewerContext m_viewerContext;
	private PreviewFigure m_previewFigure;
	private PreviewProgressFigure m_previewProgressFigure;
	/// <summary>
	/// One state per subregion in row-major order (index x + y * m_subRegionCountX), null while no
	/// cache exists; the same array is handed to each scheduled job, which writes Updated into it.
	/// </summary>
	private SubRegionState[] m_subRegionState;
	private int m_subRegionCountX;
	private int m_subRegionCountY;
	/// <summary>
	/// Tile edge size, fixed at 512x512 by the constructor.
	/// </summary>
	private Size m_subRegionSize;

	private calnera.browser.drawing.Layer m_feedbackLayer;
	private calnera.browser.drawing.Layer m_previewLayer;

	private bool m_isEnabled;

	public abstract Operation Operation { get; }
	public object SyncRoot { get { return this; } }

	public Preview()
	{
		m_previewFigure = new PreviewFigure();
		m_previewProgressFigure = new PreviewProgressFigure();
		m_subRegionSize = new Size(512, 512);

		// Runs the setter with null, which cancels this preview's jobs and finds nothing to
		// detach; m_isEnabled is only set afterwards.
		ViewerContext = null;
		m_isEnabled = true;
	}

	public bool IsEnabled
	{
		get
		{
			// A preview counts as enabled only while a viewer context is attached, whatever the
			// stored flag says.
			return m_viewerContext != null && m_isEnabled;
		}
		set
		{
			lock (SyncRoot)
			{
				m_isEnabled = value;
			}
			// Invalidate is called outside the lock; it takes SyncRoot itself, cancels and
			// reschedules.
			Invalidate(true);
		}
	}

	public ViewerContext ViewerContext
	{
		get
		{
			return m_viewerContext;
		}
		set
		{
			// Jobs of this preview's family are cancelled before the old cache is torn down.
			CancelUpdateJob();
			lock (SyncRoot)
			{
				DestroyPreviewCache();

				// The figures come off the old viewer's layers before switching, so they are not
				// left drawn there.
				if (m_feedbackLayer != null)
				{
					m_feedbackLayer.remove(m_previewProgressFigure);
					m_feedbackLayer.update();
					m_feedbackLayer = null;
				}
				if (m_previewLayer != null)
				{
					m_previewLayer.remove(m_previewFigure);
					m_previewLayer.update();
					m_previewLayer = null;
				}

				// Handlers leave the old context so its events stop reaching this preview; frame
				// and plane changes share one handler.
				if (m_viewerContext != null)
				{
					m_viewerContext.ViewPortChanged -= OnViewPortChanged;
					m_viewerContext.PlaneChanged -= OnFramePlaneChanged;
					m_viewerContext.FrameChanged -= OnFramePlaneChanged;
					m_viewerContext.ScopeChanged -= OnScopeChanged;
					m_viewerContext.DocumentChanged -= OnDocumentChanged;
					m_viewerContext.ViewerTypeChanged -= OnViewerInitialized;
				}
				m_viewerContext = value;
				if (m_viewerContext != null)
				{
					m_viewerContext.ViewPortChanged += OnViewPortChanged;
					m_viewerContext.PlaneChanged += OnFramePlaneChanged;
					m_viewerContext.FrameChanged += OnFramePlaneChanged;
					m_viewerContext.ScopeChanged += OnScopeChanged;
					m_viewerContext.DocumentChanged += OnDocumentChanged;
					m_viewerContext.ViewerTypeChanged += OnViewerInitialized;

					// Called directly so the figures are attached now instead of waiting for a
					// ViewerTypeChanged event.
					OnViewerInitialized(m_viewerContext, EventArgs.Empty);
					// The cache is built after m_viewerContext is assigned, because
					// CreatePreviewCache reads the document from it.
					CreatePreviewCache();

					var bounds = m_viewerContext.getViewerBounds();
					m_previewProgressFigure.SetBounds(new Rectangle(0, 0, bounds.Width, bounds.Height));
				}
			}
			// A full invalidation sets every subregion to Blank and schedules a new job when a
			// context is present.
			Invalidate(true);
		}
	}

	public Document Document
	{
		get
		{
			if (m_viewerContext == null)
				return null;
			return m_viewerContext.getDocument();
		}
	}

	public IImage5D Scope
	{
		get
		{
			if (m_viewerContext == null)
				return null;
			return m_viewerContext.getStackViewModel().getScope();
		}
	}

	public int Frame
	{
		get
		{
			if (m_viewerContext != null)
				return (int)m_viewerContext.getStackViewModel().getTick();
			return 0;
		}
	}

	public int Plane
	{
		get
		{
			if (m_viewerContext != null)
				return (int)m_viewerContext.getStackViewModel().getPlane();
			return 0;
		}
	}

	public Size SubRegionSize
	{
		get
		{
			return m_subRegionSize;
		}
	}

	public void Invalidate()
	{
		Invalidate(false);
	}

	/// <summary>
	/// Only ever lowers states, using the enum order Blank &lt; Dirty &lt; Updated: on a partial
	/// call Updated becomes Dirty and Blank stays Blank, while a full call makes every tile Blank.
	/// </summary>
	public void Invalidate(bool full)
	{
		CancelUpdateJob();

		// Without a context there is no state array to reset and nothing is scheduled.
		if (m_viewerContext == null)
			return;

		SubRegionState state = full ? SubRegionState.Blank : SubRegionState.Dirty;
		lock (SyncRoot)
		{
			for (int i = 0; i < m_subRegionState.Length; ++i)
			{
				if (m_subRegionState[i] > state)
					m_subRegionState[i] = state;
			}
		}

		OnInvalidate(full);
		ScheduleUpdateJob();
	}

	/// <summary>
	/// Reschedules without touching subregion states, so the new job recomputes only tiles in the
	/// visible region that are not yet Updated.
	/// </summary>
	public void Update()
	{
		CancelUpdateJob();
		ScheduleUpdateJob();
	}

	/// <summary>
	/// Both the request's preview bounds and the input's full cropped bounds are scaled by desired
	/// resolution over preview size, e.g. 512 desired pixels over 1024 preview pixels gives 0.5,
	/// before the subclass places the image in the figure.
	/// </summary>
	public void Repaint()
	{
		if (IsEnabled && Operation != null && m_viewerContext != null && Operation.GetPrimaryInputPort().Extent != null)
		{
			Rectangle viewerBounds = m_viewerContext.getViewerBounds();
			Rectangle clientBounds = new Rectangle(0, 0, viewerBounds.Width, viewerBounds.Height);

			calnera.analysis.preview.PreviewRequest request = default;
			calnera.analysis.ui.preview.Preview.ExtractRequest(Operation, m_viewerContext, 1, out request);

			Rectangle scaledPreviewDataBounds = request.PreviewBounds.Bounds2D;
			Rectangle scaledPreviewDataBoundsMax = Operation.GetPrimaryInputPort().Extent.CroppedBounds.Bounds2D;

			double zoomX = (double)request.DesiredResolution.SizeX / request.PreviewBounds.SizeX;
			double zoomY = (double)request.DesiredResolution.SizeY / request.PreviewBounds.SizeY;
			RectUtil.Zoom(ref scaledPreviewDataBounds, zoomX, zoomY);
			RectUtil.Zoom(ref scaledPreviewDataBoundsMax, zoomX, zoomY);
			OnUpdateFigure(request.DesiredResolution.Bounds2D, clientBounds, scaledPreviewDataBounds, scaledPreviewDataBoundsMax, m_previewFigure);
		}
		else
		{
			// Cleared when disabled or lacking an operation, context or input extent, so no stale
			// image is drawn.
			m_previewFigure.PreviewImage = null;
		}

		m_previewFigure.update();
	}

	/// <summary>
	/// Rebuilds the tile grid and the subclass cache, as scope changes need, then fully
	/// invalidates.
	/// </summary>
	public void RecreateCache()
	{
		CancelUpdateJob();

		lock (SyncRoot)
		{
			DestroyPreviewCache();

			if (m_viewerContext != null)
				CreatePreviewCache();
		}

		Invalidate(true);
	}

	/// <summary>
	/// Subclass hooks: the job that computes tiles, cache creation for the input bounds and pixel
	/// format, teardown, notice of invalidation, and filling the figure on repaint.
	/// </summary>
	protected abstract PreviewJob CreatePreviewJob();
	protected abstract void OnCreatePreviewCache(Rectangle bounds, PixelType pixelType, PixelSize pixelSize);
	protected abstract void OnDestroyPreviewCache();
	protected abstract void OnInvalidate(bool full);
	protected abstract void OnUpdateFigure(Rectangle figureBounds, Rectangle viewBounds, Rectangle scaledPreviewDataBounds, Rectangle scaledPreviewDataBoundsMax, PreviewFigure figure);

	protected virtual bool CanUpdatePreview
	{
		get { return true; }
	}

	protected virtual void OnColorSettingsChanged(object sender, ColorSettingsEventArgs args)
	{
	}

	/// <summary>
	/// Also subscribed to ViewerTypeChanged; it adds the preview figure to the pane's preview layer
	/// and the progress figure to its feedback layer, and attaches nothing when the pane is null.
	/// </summary>
	protected virtual void OnViewerInitialized(object sender, EventArgs args)
	{
		if (m_viewerContext != null)
		{
			LayeredPane lp = calnera.BrowserUI.ViewerManager.getLayeredPane(m_viewerContext);
			if (lp != null)
			{
				m_feedbackLayer = lp.getFeedbackLayer();
				m_previewLayer = lp.getPreviewLayer();
				m_previewLayer.add(m_previewFigure);
				m_feedbackLayer.add(m_previewProgressFigure);

				m_previewLayer.update();
				m_feedbackLayer.update();
			}
		}
	}

	/// <summary>
	/// Called by PreviewJob after each finished tile, and once when no tile needed work.
	/// </summary>
	internal void SubregionUpdated()
	{
		Repaint();
	}

	/// <summary>
	/// Returns early when disabled or lacking an operation or context; otherwise builds a job for
	/// the current visible bounds, frame and plane, registers the progress figure for its progress,
	/// shows that figure and schedules the job.
	/// </summary>
	private void ScheduleUpdateJob()
	{
		if (!IsEnabled)
			return;

		PreviewJob job = null;
		lock (SyncRoot)
		{
			if (Operation == null || m_viewerContext == null)
				return;

			calnera.analysis.preview.PreviewRequest request = default;
			calnera.analysis.ui.preview.Preview.ExtractRequest(Operation, m_viewerContext, 1, out request);

			job = CreatePreviewJob();
			// The array is shared by reference, so Updated marks set by this job carry over to the
			// next one.
			job.SetSubRegions(m_subRegionState, m_subRegionCountX, m_subRegionCountY, m_subRegionSize);
			job.SetUpdateRegions(request.PreviewBounds.Bounds2D, request.PreviewBounds.T1, request.PreviewBounds.Z1);
			// Hides the progress figure once the job finishes.
			job.JobFinished += HandleJobFinished;
		}

		UIProgressProvider progressProvider = new UIProgressProvider();
		progressProvider.setProgressControl(m_previewProgressFigure);
		progressProvider.setTaskControl(m_previewProgressFigure);
		JobManager.registerProgressProvider(progressProvider, job);
		m_previewProgressFigure.Visible = true;
		m_previewProgressFigure.update();

		JobManager.schedule(job);
	}

    /// <summary>
    /// Cancels every job whose belongsTo matches this instance, which PreviewJob does for its own
    /// preview, and drops the displayed image.
    /// </summary>
    private void CancelUpdateJob()
	{
		JobManager.cancelFamily(this);
		lock (SyncRoot)
		{
			m_previewFigure.PreviewImage = null;
		}
	}

	/// <summary>
	/// A bounds change resizes the progress figure to the viewer; any viewport change reschedules
	/// without invalidating tiles.
	/// </summary>
	private void OnViewPortChanged(object sender, ViewPortChangedEventArgs e)
	{
		if (e.Contains(ViewPortChange.Bounds) && m_viewerContext != null)
		{
			var bounds = m_viewerContext.getViewerBounds();
			m_previewProgressFigure.SetBounds(new Rectangle(0, 0, bounds.Width, bounds.Height));
		}
		Update();
	}

	/// <summary>
	/// A new frame or plane makes all tile data stale, so every tile becomes Blank.
	/// </summary>
	private void OnFramePlaneChanged(object sender, FramePlaneEventArgs e)
	{
		Invalidate(true);
	}

	private void OnScopeChanged(object sender, ScopeEventArgs e)
	{
		RecreateCache();
	}

	/// <summary>
	/// Moves the color-settings subscription from the old document to the new one, then fully
	/// invalidates; CreatePreviewCache also calls it with a null old document.
	/// </summary>
	private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
	{
        if(args.OldDocument != null)
        {
            args.OldDocument.ColorSettingsChanged -= OnColorSettingsChanged;
        }
        if(args.NewDocument != null)
        {
            args.NewDocument.ColorSettingsChanged += OnColorSettingsChanged;
        }
			Invalidate(true);
		}

	private void HandleJobFinished(Job job)
	{
		m_previewProgressFigure.Hide();
	}

	/// <summary>
	/// The grid size is the ceiling of extent over tile size: a 1300x600 extent gives (1299/512)+1
	/// = 3 columns and (599/512)+1 = 2 rows, six states starting as Blank, the default value. Empty
	/// bounds give (0-1)/512 = 0 and so a 1x1 grid.
	/// </summary>
	private void CreatePreviewCache()
	{
		Rectangle bounds = Rectangle.Empty;
		// -1 marks that the extent gave no pixel type, and it is replaced by UInt8 below.
		PixelType pixelType = (PixelType)(-1);
		PixelSize pixelSize = PixelSize.Default;
		var extent = Operation.GetPrimaryInputPort().Extent;
		if(extent != null)
		{
			bounds = extent.CroppedBounds.Bounds2D;
			pixelType = extent.PixelType;
			pixelSize = extent.PixelSize;
		}

		if (pixelType == (PixelType)(-1))
			pixelType = PixelType.UInt8;
		lock (SyncRoot)
		{
			m_subRegionCountX = (bounds.Width - 1) / m_subRegionSize.Width + 1;
			m_subRegionCountY = (bounds.Height - 1) / m_subRegionSize.Height + 1;

			m_subRegionState = new SubRegionState[m_subRegionCountX * m_subRegionCountY];

			OnCreatePreviewCache(bounds, pixelType, pixelSize);

			if (m_viewerContext != null)
			{
				// Subscribes to the current document's color settings as if that document had just
				// been set, which also triggers a full invalidation.
				OnDocumentChanged(m_viewerContext.getViewModel(), new DocumentChangedEventArgs(null, m_viewerContext.getDocument()));
			}
		}
	}

	/// <summary>
	/// Unsubscribes from the current document's color settings, then lets the subclass release its
	/// cache and clears the state array; with no array it returns before the hook and the repaint.
	/// </summary>
	private void DestroyPreviewCache()
	{
		lock (SyncRoot)
		{
			if (m_viewerContext != null)
			{
				var oldDocument = m_viewerContext.getDocument();
				if (oldDocument != null)
					oldDocument.ColorSettingsChanged -= OnColorSettingsChanged;
			}

			if (m_subRegionState == null)
				return;

			OnDestroyPreviewCache();

			m_subRegionState = null;
		}

		// Repaints after teardown so the figure matches the removed cache.
		Repaint();
	}
}
