using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.core;
using static calnera.BrowserUI;
using static calnera.Browser;
using calnera.browser.drawing;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.ChokeLib.WPF;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.browser.MachineLearningPalette.model.preview
{
	/// <summary>
	/// Keeps one preview figure on the viewer's preview layer in step with the current view, plane,
	/// frame and document, and reports job progress for both the preview and training job families
	/// through ProgressFigure.
	/// </summary>
	internal class SegmentationPreview : IDisposable, IJobProgressProvider
	{
		#region Members
		private ViewerContext m_viewerContext;
		private StackViewModel m_stackViewModel;
		private Document m_document;
		private PCPanelController controller;
		/// <summary>
		/// Nesting counter: while it is above zero UpdatePreview does nothing. Begin and End calls
		/// must be paired, or previews stay suppressed for good.
		/// </summary>
		private int suppressPreview;
		private bool m_visible;
		/// <summary>
		/// Only this figure gets Opacity updates. It is cleared whenever the layer is emptied so
		/// that a removed figure is no longer changed.
		/// </summary>
		private PreviewFigure m_LastFigureForOpacityUpdate;
		private double m_opacity;
		private bool isEnabled;
		#endregion

		public PreviewProgressFigure ProgressFigure { get; set; }
		private Task runPreview;

		public const string PreviewText = "Extracting Segments";

		#region Creation
		public SegmentationPreview(PCPanelController controller)
		{
			this.controller = controller;
			m_opacity = 1.0d;

			ProgressFigure = new PreviewProgressFigure(new Rectangle(0, 0, 100, 100));
			ProgressFigure.ShowProgress = true;
			ProgressFigure.Text = String.Empty;
			ProgressFigure.Visible = false;

			// Registered for both families so that progress also shows during the training that
			// CreatePreview may start. Dispose must unregister both.
			JobManager.registerFamilyProgressProvider(this, this.controller.PCPanelPreviewJobFamily);
			JobManager.registerFamilyProgressProvider(this, this.controller.PCPanelTrainJobFamily);
		}

		public void Dispose()
		{
			JobManager.unregisterFamilyProgressProvider(this, this.controller.PCPanelPreviewJobFamily);
			JobManager.unregisterFamilyProgressProvider(this, this.controller.PCPanelTrainJobFamily);

			// Setting ViewerContext to null unhooks every viewer event before the layer is
			// cleared.
			ViewerContext = null;
			m_visible = false;

			RemovePreviewAndCancelJobs();
		}
		#endregion

		#region Public
		public bool IsEnabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;

					// Enabling only asks for an update. Disabling hides the preview, which also
					// cancels any running preview jobs.
					if (isEnabled)
					{
						UpdatePreview();
					}
					else
					{
						IsVisible = false;
					}
				}
			}
		}
		public bool IsVisible
		{
			get => m_visible;
			set
			{
				if (value != m_visible)
				{
					m_visible = value;

					// UpdatePreview sets IsVisible to true when the preview is first shown, so an
					// update re-enters here and then builds the preview once.
					if (value == true)
					{
						UpdatePreview();
					}
					else
					{
						RemovePreviewAndCancelJobs();
					}
				}
			}
		}

		public double Opacity
		{
			get => m_opacity;
			set
			{
				// An exact comparison is enough here, since this only skips redundant updates of
				// the current figure.
				if (m_opacity != value)
				{
					m_opacity = value;

					PreviewFigure fig = m_LastFigureForOpacityUpdate;

					if (fig != null)
					{
						fig.Opacity = value;
					}
				}
			}
		}

		public Layer PreviewLayer
		{
			get
			{
				if (m_viewerContext != null)
				{
					LayeredPane lp = calnera.BrowserUI.ViewerManager.getLayeredPane(m_viewerContext);
					if (lp != null)
					{
						return lp.getPreviewLayer();
					}
				}
				return null;
			}
		}

		public void BeginSuppressPreview()
		{
			Interlocked.Increment(ref suppressPreview);
		}

		public void EndSuppressPreview()
		{
			Interlocked.Decrement(ref suppressPreview);
		}

		/// <summary>
		/// Reads without Interlocked; a stale value only delays or skips a single update.
		/// </summary>
		public bool SuppressingPreview()
		{
			if (suppressPreview > 0)
			{
				return true;
			}
			return false;
		}

		public ViewerContext ViewerContext
		{
			get => m_viewerContext;
			set
			{
				// Clears the old viewer's layer while m_viewerContext still points to it. The
				// progress figure is kept so that progress stays visible during the switch.
				RemovePreviewAndCancelJobs(true);

				if (m_viewerContext != null)
				{
					m_viewerContext.PlaneChanged -= OnFramePlaneChanged;
					m_viewerContext.FrameChanged -= OnFramePlaneChanged;
					m_viewerContext.ViewPortChanged -= OnViewPortChanged;
					m_viewerContext.DocumentChanged -= OnDocumentChanged;
					m_viewerContext.ViewerInitialized -= OnViewerInitialized;
				}

				m_viewerContext = value;

				if (m_viewerContext != null)
				{
					m_viewerContext.PlaneChanged += OnFramePlaneChanged;
					m_viewerContext.FrameChanged += OnFramePlaneChanged;
					m_viewerContext.ViewPortChanged += OnViewPortChanged;
					m_viewerContext.DocumentChanged += OnDocumentChanged;
					m_viewerContext.ViewerInitialized += OnViewerInitialized;
				}

				// The document handlers follow the new viewer; a null context also unhooks the old
				// document.
				SetDocument(m_viewerContext?.getDocument());
				
				// Run directly because the new viewer may already be initialized and no
				// ViewerInitialized event would then arrive. This sets m_stackViewModel and
				// re-adds the progress figure.
				OnViewerInitialized(null, EventArgs.Empty);

				if (IsVisible)
				{
					UpdatePreview();
				}
			}
		}

		public void UpdatePreview(bool forceRetrain = false)
		{
			BrowserUI.RunUI(() =>
			{
				// Runs on the UI thread, so the checks and runPreview are not touched from several
				// threads at once.
				if (SuppressingPreview() || !IsEnabled || controller?.ViewModel == null)
				{
					return;
				}

				if (controller.ViewModel.SelectedPreviewMode.Mode != PreviewMode.Disabled)
				{
					// only train again if settings or classes have changed
					if (forceRetrain)
					{
						controller.InvalidateTraining();
					}

					// The first request only makes the preview visible; the IsVisible setter calls
					// UpdatePreview again and that call schedules the actual build.
					if (!IsVisible)
					{
						IsVisible = true;
					}
					else
					{
						// Small delay in case we are getting a lot of changed notifications in a row.
						// eg. when selecting a polygon with the generic brush, we don't want
						// to show a preview if we go back to the last tool.
						if (runPreview == null)
						{
							// While one delay is pending, further requests are merged into it.
							// CreatePreview resets runPreview to null, so the next request
							// schedules again. The continuation hands CreatePreview to the UI
							// thread through RunUI.
							runPreview = Task.Delay(10)
								.ContinueWith(t =>
								{
									BrowserUI.RunUI(() => CreatePreview());
								});
						}
					}
				}
				else
				{
					IsVisible = false;
				}
			});
		}

		// Should be called in UI thread
		private void CreatePreview()
		{
			runPreview = null;

			if ((m_viewerContext == null) || (controller == null))
			{
				return;
			}

			if (!m_visible)
			{
				return;
			}

			// Stops any older preview job before the layer is cleared, so it cannot draw into the
			// new state.
			JobManager.cancelFamily(controller.PCPanelPreviewJobFamily);

			Layer layer = PreviewLayer;
			if (layer == null)
			{
				return;
			}

			layer.removeAll();
			Interlocked.Exchange(ref m_LastFigureForOpacityUpdate, null);

			try
			{
				//
				// Determine region in frame for given bounds in view
				//
				Rectangle canvasBounds = m_stackViewModel.getViewBounds();
				ImageStackLocation location = m_stackViewModel.TransformViewerRectangle(new Rectangle(0, 0, canvasBounds.Width, canvasBounds.Height));

				//
				// Discard invalid images
				//
				if (location.IsInvalid)
				{
					return;
				}

				//
				// Prepare scaled preview image and scale it so that there are not
				// a lot of false interpolated features
				//
				Rectangle imageBounds = new Rectangle(location.Bounds.X - 10, location.Bounds.Y - 10, location.Bounds.Width + 20, location.Bounds.Height + 20);

				imageBounds.Intersect(m_stackViewModel.getScope().GetFrameRectangle((int)m_stackViewModel.getTick()));

				location.Bounds = imageBounds;

				Rectangle? canvasImageBounds = m_stackViewModel.TransformStackRectangle(location);
				if (canvasImageBounds == null)
				{
					return;
				}

				// From here on imageBounds holds the canvas rectangle of the clipped region, not
				// frame coordinates.
				imageBounds = new Rectangle((Point)canvasImageBounds.Value.Location, canvasImageBounds.Value.Size);

				//
				// Take all parameters required to create a preview
				//
				if (controller.ViewModel.SelectedChannels == null || m_stackViewModel.getScope() == null || m_stackViewModel.getDocument() == null)
				{
					return;
				}

				double featureZoom = controller.GetOrSetValidFeatureTemplateSelection().FeatureSet.FeatureZoom;

				//
				// Prepare full image coordinates
				//
				Rectangle previewBounds = m_stackViewModel.getViewBounds();
				Rectangle maxViewBounds = m_stackViewModel.getViewBoundsMax();

				double previewZoom = m_stackViewModel.getZoomFactor();

				// Too small, so the preview would look bad
				if ((previewZoom < 1.0) && (previewZoom > featureZoom))
				{
					previewBounds.Zoom(featureZoom / previewZoom);
					maxViewBounds.Zoom(featureZoom / previewZoom);

					previewZoom = featureZoom;
				}

				PreviewRequest request = new PreviewRequest()
				{
					Document = m_stackViewModel.getDocument(),
					Scope = m_stackViewModel.getScope(),
					Plane = (int)m_stackViewModel.getPlane(),
					Frame = (int)m_stackViewModel.getTick(),

					//
					// Take screen values for both the preview and machine learning itself...
					//
					Channels = controller.ViewModel.SelectedChannels.Select(var => controller.GetChannelIndex(var)).ToList(),

					//
					// ...the layer must be big enough to have about the same zoom factor as the main image.
					//
					// While we scale the zoomed image to the original preview resolution we must make sure
					// that the source images are not too small
					// Properties in screen coordinates...
					//
					Region = location.Bounds,
					ZoomedRegion = previewBounds,

					//
					// Pass max viewer bounds in screen coordinates to indicate that we are previewing images with too distorted zoom settings
					//
					MaxViewBounds = maxViewBounds,

					//
					// ...and the bounds of the final preview image
					//
					ImageBounds = imageBounds,

					//
					// Preview zoom so that we can zoom into the preview
					//
					PreviewZoom = previewZoom,

					//
					// Smoothing is used in probability and uncertainty preview
					//
					Smoothing = controller.ViewModel.Smoothing,

					//
					// Threshold is used in probability preview
					//
					Threshold = controller.ViewModel.Threshold,

					//
					// Preview might be distorted due to small zoom settings
					// It must be zoomed up to the original preview resolution
					// 
					ZoomedPreview = (previewZoom < 1.0),

					//
					// This is the zoom value between the current image and the preview which represents
					// 100% zoom in feature extraction
					//
					FeatureZoom = featureZoom,

					//
					// And this is the viewer zoom that is used for the zoom slider
					//
					ViewerZoom = m_stackViewModel.getZoomFactor()
				};

				// Uses the explicit preview class if one is set, otherwise the selected class,
				// otherwise 0. IndexOf can still return -1, and the bounds check below guards
				// against that.
				request.ProbabilityClassIndex = (controller.ViewModel.SelectedPreviewClass.ClassToPreview == null ? controller.ViewModel.SelectedClass : controller.ViewModel.SelectedPreviewClass.ClassToPreview) is { } x ?
				   controller.ViewModel.Classes.IndexOf(x) : 0;

				string text = string.Empty;
				AbstractPreviewOperation operation;
				switch (controller.ViewModel.SelectedPreviewMode.Mode)
				{
					case PreviewMode.Result:
						{
							operation = new MLObjectPreviewOperation();
						}
						break;
					case PreviewMode.Probability:
						{
							operation = new MLProbabilityPreviewOperation();

							if (request.ProbabilityClassIndex >= 0 && controller.ViewModel.Classes.Count > request.ProbabilityClassIndex)
							{
								text = "Probability map of " + controller.ViewModel.Classes[request.ProbabilityClassIndex].Name;
							}
						}
						break;

					case PreviewMode.Uncertainty:
						{
							operation = new MLUncertaintyPreviewOperation();
						}
						break;
					default:
						{
							return;
						}
				}

				//
				// Create preview image
				//
				double pixelFactorX = 1.0;
				double pixelFactorY = 1.0;
				PixelSize pixelSize = m_viewerContext.getStackViewModel().getScope().PixelSize;
				// The larger pixel side is divided by the smaller one, so one factor is 1 and the
				// other is at least 1. Example: pixel size X 0.2 and Y 0.4 give pixelFactorY 2.
				if (pixelSize.Y > pixelSize.X)
				{
					pixelFactorY = pixelSize.Y / pixelSize.X;
				}
				else
				{
					pixelFactorX = pixelSize.X / pixelSize.Y;
				}

				int width = (int)Math.Round(1.0 * request.ImageBounds.Width);
				int height = (int)Math.Round(1.0 * request.ImageBounds.Height);
				PreviewFigure figure = new PreviewFigure(new Bitmap(width, height), new Rectangle(0, 0, width, height))
				{
					Text = text,
					Scale_X = (width - 0.0) / (pixelFactorX * request.Region.Width - 1.0),
					Scale_Y = (height - 0.0) / (pixelFactorY * request.Region.Height - 1.0),
				};

				Interlocked.Exchange(ref m_LastFigureForOpacityUpdate, figure);
				figure.Opacity = m_opacity;

				ProgressFigure.ShowProgress = true;
				layer.add(ProgressFigure);

				// A missing, dirty or untrained classifier starts training first. ActionAfterTrain
				// then calls CreatePreview again to do the actual preview.
				if (controller.ViewModel.Classifier == null || controller.ViewModel.IsDirty || !controller.ViewModel.Classifier.IsTrained)
				{
					controller.ExecuteTraining.Invoke((classifier) => ActionAfterTrain(classifier), JobSchedulingFlags.None, true);
				}
				else
				{
					request.Classifier = controller.ViewModel.Classifier;

					JobManager.cancelFamily(controller.PCPanelPreviewJobFamily);

					controller.ClearLastError();

					if (controller.ViewModel.IsTrainedOrCanTrain)
					{
						CalculatePreview(operation, request, figure);
					}
				}
			}
			finally
			{
				// The finally block repaints the layer even when an early return left it empty or
				// holding only the progress figure.
				layer.update();
			}

			// After we have initiated the Training...
			if (m_stackViewModel != null)
			{
				m_stackViewModel.ActivePreview = ActivePreview.Segmentation;
			}
		}
		#endregion

		#region Private
		private void ActionAfterTrain(MLOnnxInMemoryClassifier classifier)
		{
			// needed, because this action can be scheduled by worker thread
			BrowserUI.RunUI(() =>
			{
				// null is given, if canceled or failed
				if (classifier == null)
				{
					// Setting the percentage to 100 ends the progress display after a failed or
					// cancelled training. The flag stays dirty so that the next update trains
					// again.
					ProgressFigure.PercentComplete = 100;
					ProgressFigure.update();

					// A null classifier means the training was cancelled or failed.
					controller.ViewModel.IsDirty = true;
					return;
				}

				controller.ViewModel.Classifier = classifier;
				controller.ViewModel.IsDirty = false;

				// Persist classifier
				controller.SaveCurrentStateWithoutTraining(MachineLearningPalette.Resources.ResourceStrings.ImageML_HistoryEntry_TrainingDoneAndSaved);

				// Restart preview generation without training
				CreatePreview();
			});
		}

		private void CalculatePreview(AbstractPreviewOperation operation, PreviewRequest request, PreviewFigure figure)
		{
			Layer layer = PreviewLayer;
			if (layer == null)
			{
				return;
			}

			//
			// Load preview on background thread
			//
			double viewerZoom = m_viewerContext.getStackViewModel().getZoomFactor();
			PixelSize pixelSize = m_viewerContext.getStackViewModel().getScope().PixelSize;
			double factor_XY = pixelSize.X / pixelSize.Y;

			// Framework should already have checked if request.Scope is null
			if (request.Scope == null)
			{
				return;
			}

			request.ScopeBounds = request.Scope.GetFrameRectangle(request.Frame);

			FeatureBasedClassifierPreview previewStatus = new FeatureBasedClassifierPreview();

			VoxelStorage storage = StorageFactory.CreateReadonlyVoxelStorage(request.Document, request.Scope);

			//
			// Check channel count
			//
			int channelCount = storage.Extent.Channels.Length;
			// Skips the preview when no channel is selected or a selected channel is not in the
			// storage. The storage is closed here because no job exists yet that would close it.
			if (!request.Channels.Any() || request.Channels.Max() >= channelCount)
			{
				storage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
				return;
			}

			var channels = request.Channels.Select(channel => storage.Extent.Channels[channel]).ToArray();

			previewStatus.UpdatePreviewStatus(storage, (uint)request.Frame, (uint)request.Plane, channels.Select(ch => new ChannelIdentifierWithComponent(ch)).ToArray());

			//
			// Take all parameters required to create a preview
			// and pass them to the operation
			//
			operation.Init(previewStatus, request);

			// Zoomed mode is only for views below 1.0, so CreatePreview's adjusted zoom clears the
			// flag again.
			if (request.PreviewZoom >= 1.0)
			{
				request.ZoomedPreview = false;
			}

			CreateSegmentationPreviewFiguresJob job = new CreateSegmentationPreviewFiguresJob(operation, request, layer, figure, ProgressFigure, viewerZoom, controller.PCPanelPreviewJobFamily, factor_XY);

			// OnPreviewCompleted closes the storage and unhooks this handler again.
			job.JobFinished += OnPreviewCompleted;
			JobManager.schedule(job);
		}

		private void SetDocument(Document document)
		{
			// Yes, we compare references...
			if (document != m_document)
			{
				if (m_document != null)
				{
					m_document.PixelSizeChanged -= OnPixelSizeChanged;
					m_document.ImageBoundsChanged -= OnImageBoundsChanged;
					m_document.RegionModified -= OnRegionModified;
					m_document.StructureChanged -= OnStructureChanged;
				}
				m_document = document;
				if (m_document != null)
				{
					m_document.ImageBoundsChanged += OnImageBoundsChanged;
					m_document.PixelSizeChanged += OnPixelSizeChanged;
					m_document.RegionModified += OnRegionModified;
					m_document.StructureChanged += OnStructureChanged;
				}
			}
		}

		private void OnRegionModified(object sender, RegionModifiedEventArgs e)
		{
			//
			// Inform viewer that it should resample the components
			//
			if (ReferenceEquals(m_viewerContext.getStackViewModel()?.getScope(), e.Image))
			{
				//
				// Create segment preview
				//
				//This creates a new feature analysis which is not optimal when changing stack, because at start
				//it does a small analysis. But for now that is okay.
				JobManager.cancelFamily(controller.PCPanelPreviewJobFamily);
				UpdatePreview();
			}
		}

		private void OnStructureChanged(object sender, EventArgs e)
		{
			if (controller.ViewModel.SelectedPreviewMode.Mode == PreviewMode.Disabled)
			{
				return;
			}

			UpdatePreview();
		}
		
		private void OnImageBoundsChanged(object sender, ImageBoundsEventArgs e)
		{
			UpdatePreview();
		}

		private void RemovePreviewAndCancelJobs(bool keepProgressFigure = false)
		{
			JobManager.cancelFamily(controller.PCPanelPreviewJobFamily);

			Layer layer = PreviewLayer;
			if (layer == null)
			{
				return;
			}

			Interlocked.Exchange(ref m_LastFigureForOpacityUpdate, null);
			layer.removeAll();

			// The progress figure stays on the layer while the viewer context is switched.
			if (keepProgressFigure)
			{
				layer.add(ProgressFigure);
			}
			layer.update();

			// Include case where m_stackViewModel is already disposed
			if (m_stackViewModel != null)
			{
				m_stackViewModel.ActivePreview = ActivePreview.None;
			}
		}

		private void OnPreviewCompleted(Job job)
		{
			BrowserUI.RunUI(() =>
			{
				CreateSegmentationPreviewFiguresJob calcJob = job as CreateSegmentationPreviewFiguresJob;
				calcJob.Operation.ClassifierPreview.CloseStorage();
				calcJob.JobFinished -= OnPreviewCompleted;

				ProgressFigure.update();

				Layer l = calcJob.PreviewLayer;
				if (l == null)
				{
					return;
				}

				// Only a job that both finished and completed keeps its figure. Any other ending
				// removes it along with the progress display.
				if (job.State == JobState.Done && job.Result == JobResult.Completed)
				{
					//
					// Finish rendering
					//
					l.update();
					l.Invalidate();
					return;
				}

				// make sure progress is removed on every kind of error
				ProgressFigure.PercentComplete = 100;
				l.remove(calcJob.PreviewFigure);
				l.update();

				// Clears the opacity target only if it is still this job's figure, so a newer
				// preview is left alone.
				Interlocked.CompareExchange(ref m_LastFigureForOpacityUpdate, null, calcJob.PreviewFigure);
			});
		}

		private void OnViewerInitialized(object sender, EventArgs e)
		{
			// In same cases we could get more than one notification
			// So remove progress figure at start
			if (ProgressFigure.Layer != null)
			{
				ProgressFigure.Layer.remove(ProgressFigure);
			}
			m_stackViewModel = m_viewerContext?.getStackViewModel();

			Layer layer = PreviewLayer;
			if (layer != null)
			{
				layer.add(ProgressFigure);
			}
		}

		private void OnPixelSizeChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}

		private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
		{
			SetDocument(args.NewDocument);
		}

		private void OnViewPortChanged(object sender, ViewPortChangedEventArgs args)
		{
			UpdatePreview();
		}

		private void OnFramePlaneChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}

		#endregion

		#region IJobProgressProvider

		void IJobProgressProvider.BeginProgress(JobProgressMonitor jobProgressMonitor)
		{
			Rectangle? bounds = m_stackViewModel?.getViewBounds();
			if (bounds != null)
			{
				// The progress figure is sized to the view bounds. If there is no stack view
				// model, progress is not tracked at all.
				ProgressFigure.SetSize(bounds.Value.Size);
				jobProgressMonitor.ProgressChanged += JobProgressMonitor_ProgressChanged;
			}
		}

		void IJobProgressProvider.EndProgress(JobProgressMonitor jobProgressMonitor)
		{
			ProgressFigure.Visible = false;
		}

		private void JobProgressMonitor_ProgressChanged(IProgressMonitor sender, ProgressChangedEventArgs e)
		{
			switch (e.Change)
			{
				case ProgressMonitorChanges.Task:
					ProgressFigure.Text = sender.Task;
					break;
				case ProgressMonitorChanges.Progress:
					ProgressFigure.PercentComplete = sender.Percentage;
					break;
			}
		}
		#endregion

	}
}
