/*
 * Runs the live background-correction preview for a BackgroundSubtractionModel. Initialize
 * subscribes to the model's property changes, and Finish must be called to unsubscribe. While
 * active, each relevant change cancels the model's earlier preview jobs and schedules a new
 * BackgroundCorrectionPreviewJob. Progress and finish callbacks are moved onto the UI thread
 * through BrowserUI.RunAsync. m_previewJob marks the one job whose results are shown. Callbacks
 * from superseded jobs only close that job's storages, and its events are ignored.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Image; (no such namespace; nothing of it is used here)
using calnera.analysis.core;
using calnera.analysis.binaryImageToImage.operations;
// using calnera.analysis.binaryImageToImage.segmentation.components; (no such namespace; nothing of it is used here)
using calnera.browser.jobs;
// using calnera.Controls; (no such namespace; nothing of it is used here)

namespace calnera.analysis.imagefilter.ui.background
{
	internal class BackgroundSubtractionPreview
	{
		public event EventHandler PreviewStarted;
		public event EventHandler PreviewFailed;
		public event EventHandler PreviewFinished;

		/// <summary>
		/// Shared by every preview instance and used when scaling images into picture boxes.
		/// </summary>
		private static Interpolation m_interpolation = Interpolation.Bilinear;

		protected bool m_isActive;
		protected BackgroundSubtractionModel m_model;
		protected IPreviewFeedback m_previewFeedback;
		protected BackgroundCorrectionPreviewJob m_previewJob;
		/// <summary>
		/// Cleared whenever a change can alter the computed background, and set again once a
		/// preview job succeeds.
		/// </summary>
		protected bool m_backgroundUpToDate;

		internal void RaiseEvent(EventHandler handler)
		{
			if (handler != null) { handler(this, EventArgs.Empty); }
		}

		public void Initialize(BackgroundSubtractionModel model, IPreviewFeedback previewFeedback)
		{
			m_model = model;
			m_previewFeedback = previewFeedback;
			m_model.PropertyChanged += OnModelPropertyChanged;
		}

		public void Finish()
		{
			m_model.PropertyChanged -= OnModelPropertyChanged;
		}

		/// <summary>
		/// Only a change from inactive to active starts work. Deactivating just clears the flag,
		/// after which UpdatePreview returns at once.
		/// </summary>
		public void SetActivate(bool isActive)
		{
			if (m_isActive != isActive)
			{
				m_isActive = isActive;
				if (m_isActive)
				{
					OnActivated();
					UpdatePreview();
				}
			}
		}

		protected virtual void OnActivated() { }

		/// <summary>
		/// Fits the image into the picture box and keeps its aspect ratio. Example: a 400x300 box
		/// and a 1000x500 image give zoomX 0.4 and zoomY 0.6, so the height becomes round(500 *
		/// 0.4) = 200, for a 400x200 bitmap.
		/// </summary>
		public static void UpdateImage(PictureBox pictureBox, IImage5D image, int frame, int plane, int[] channels)
		{
			Rectangle previewRect = pictureBox.ClientRectangle;
			if (previewRect.IsEmpty)
				return;

			previewRect.Location = Point.Empty;
			Bitmap previewImage = null;

			Rectangle bounds2d = image.Bounds.Bounds2D;
			Image oldPreviewImage;
			if (bounds2d.Width != 0 || bounds2d.Height != 0)
			{
				double zoomX = (double)previewRect.Width / (double)bounds2d.Width;
				double zoomY = (double)previewRect.Height / (double)bounds2d.Height;
				if (zoomX > zoomY)
					previewRect.Width = (int)Math.Round(bounds2d.Width * zoomY);
				else
					previewRect.Height = (int)Math.Round(bounds2d.Height * zoomX);
				if (previewRect.IsEmpty)
					return;
				previewImage = new Bitmap(previewRect.Width, previewRect.Height);
				image
					.GetRGB()
					.ReadBitmap(previewRect, previewRect, previewImage, frame, plane, m_interpolation, channels);
			}

			// The new image is assigned before the old one is disposed, so the box never holds a
			// disposed bitmap.
			oldPreviewImage = pictureBox.Image;
			pictureBox.Image = previewImage;
			if (oldPreviewImage != null)
				oldPreviewImage.Dispose();
		}

		/// <summary>
		/// Images are detached from the boxes before they are disposed, so no control keeps a
		/// reference to a disposed image.
		/// </summary>
		protected void ClearPreview()
		{
			Image previewImage = m_previewFeedback.PreviewImage.Image;
			Image backgroundImage = m_previewFeedback.BackgroundImage.Image;
			m_previewFeedback.PreviewImage.Image = null;
			m_previewFeedback.BackgroundImage.Image = null;
			if (previewImage != null)
				previewImage.Dispose();
			if (backgroundImage != null)
				backgroundImage.Dispose();
			m_previewFeedback.ProgressLabel.Text = string.Empty;
			m_previewFeedback.ProgressBar.Value = 0;
			m_previewFeedback.ProgressBar.Visible = false;
			m_previewFeedback.StatusImage.Visible = false;
			m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.ProgressLabel, string.Empty);
			m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.StatusImage, string.Empty);
		}

		protected void UpdatePreview()
		{
			if (!m_isActive)
				return;

			// Cancelling first keeps an older job from still being the one whose results are
			// shown.
			Browser.JobManager.cancelFamily(m_model.PreviewJobFamily);
			// The preview needs a preview channel that is set to Correct and method settings;
			// otherwise it is cleared and no job is scheduled.
			if (m_model.PreviewChannel == null || m_model.PreviewChannel.Action != ChannelAction.Correct || m_model.MethodSettings == null)
			{
				ClearPreview();
				return;
			}

			// The background box's size controls the preview zoom, so a smaller box makes the job
			// cheaper.
			var previewRect = m_previewFeedback.BackgroundImage.ClientRectangle;
			var settings = m_model.CreatePreviewInput(previewRect);
			RaiseEvent(PreviewStarted);
			m_previewFeedback.ProgressLabel.Text = "Updating Preview...";
			m_previewFeedback.BackgroundLabel.Text = "Background";
			m_previewFeedback.ProgressBar.Value = 0;
			m_previewFeedback.ProgressBar.Visible = true;
			m_previewFeedback.StatusImage.Visible = false;
			m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.ProgressLabel, string.Empty);
			m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.StatusImage, string.Empty);
			ClearPreview();
			var job = new BackgroundCorrectionPreviewJob(m_model.PreviewJobFamily) { Settings = settings };
			job.SetInput(settings);
			job.ProgressChanged += handleProgressChanged;
			job.JobFinished += handlePreviewJobFinished;
			// Storing the job before scheduling it makes sure its callbacks are recognized as
			// current.
			m_previewJob = job;
			Browser.JobManager.schedule(m_previewJob);
		}

		/// <summary>
		/// True for SinglePlane and MeanOverFrames; in those modes a plane change leaves the
		/// background flag alone.
		/// </summary>
		protected bool AveragingPlanes()
		{
			switch (m_model.MethodSettings.BackgroundCorrectionAveragingMode)
			{
				case BackgroundCorrectionAveragingMode.SinglePlane:
				case BackgroundCorrectionAveragingMode.MeanOverFrames:
					return true;
				default:
					break;
			}
			return false;
		}

		/// <summary>
		/// True for SinglePlane and MeanOverPlanes; in those modes a frame change leaves the
		/// background flag alone.
		/// </summary>
		protected bool AveragingFrames()
		{
			switch (m_model.MethodSettings.BackgroundCorrectionAveragingMode)
			{
				case BackgroundCorrectionAveragingMode.SinglePlane:
				case BackgroundCorrectionAveragingMode.MeanOverPlanes:
					return true;
				default:
					break;
			}
			return false;
		}

		/// <summary>
		/// Method, action, channel and extraction changes always mark the background stale. Frame
		/// and plane changes do so only when the mode does not average over them. Subtraction
		/// changes rerun the preview but keep the flag.
		/// </summary>
		protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case BackgroundSubtractionModel.Prop_PreviewChannel:
				case BackgroundSubtractionModel.Prop_CompleteMethod:
				case BackgroundSubtractionModel.Prop_Action:
				case BackgroundSubtractionModel.Prop_ExtractionMethod:
				case BackgroundSubtractionModel.Prop_ExtractionSetting:
					m_backgroundUpToDate = false;
					UpdatePreview();
					break;
				case BackgroundSubtractionModel.Prop_PreviewFrame:
					if (!AveragingFrames())
						m_backgroundUpToDate = false;
					UpdatePreview();
					break;
				case BackgroundSubtractionModel.Prop_PreviewPlane:
					if (!AveragingPlanes())
						m_backgroundUpToDate = false;
					UpdatePreview();
					break;
				case BackgroundSubtractionModel.Prop_SubtractionMethod:
				case BackgroundSubtractionModel.Prop_SubtractionSetting:
					UpdatePreview();
					break;
			}
		}

		private void handleProgressChanged(object sender, ProgressEventArgs args)
		{
			// The work runs on the UI thread, and progress from any job other than the current one
			// is dropped.
			BrowserUI.RunAsync(() =>
			{
				var job = sender as Job;
				if (m_previewJob == job)
				{
					m_previewFeedback.ProgressLabel.Text = string.Format("Updating Preview... ({0}%)", args.Percentage);
					m_previewFeedback.ProgressBar.Value = args.Percentage;
					m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.ProgressLabel, string.Empty);
				}
			});
		}

		private void handlePreviewJobFinished(Job job)
		{
			BrowserUI.RunAsync(() =>
			{
				var previewJob = job as BackgroundCorrectionPreviewJob;
				// Every finished job closes its own storages, even a superseded one, because
				// CreatePreviewInput opened them for that job alone.
				if (previewJob != null && previewJob.Settings.Input != null)
					previewJob.Settings.Input.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
				if (previewJob != null && previewJob.Settings.ZoomedInput != null)
					previewJob.Settings.ZoomedInput.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());

				if (m_previewJob == job)
				{
					m_previewFeedback.ProgressBar.Visible = false;
					// On success the job's bitmaps go straight into the boxes, and ClearPreview
					// later disposes them.
					if (job.Result == JobResult.ResultOk)
					{
						var preparationJob = job as BackgroundCorrectionPreviewJob;
						m_previewFeedback.PreviewImage.Image = preparationJob.ResultPreview;
						m_previewFeedback.BackgroundImage.Image = preparationJob.BackgroundPreview;
						RaiseEvent(PreviewFinished);
						m_backgroundUpToDate = true;
						if (m_isActive)
						{
							string message = "Background";
							// For automatic constant-input correction the label lists the
							// thresholds used, for example "Background (Thresholds: 120, 340)".
							if (m_previewJob.Settings.MethodSettings.ConstantInput && (m_previewJob.Settings.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic))
							{
								message = message + " (Thresholds: " + string.Join(", ", preparationJob.ThresholdsUsed) + ")";
							}
							m_previewFeedback.BackgroundLabel.Text = message;
							m_previewFeedback.ProgressLabel.Text = string.Empty;
							m_previewFeedback.ProgressBar.Value = 100;
							m_previewFeedback.StatusImage.Visible = false;
						}
						m_previewJob = null;
					}
					else
					{
						// On error the label shows only the first line of LastError, and the
						// tooltips carry the full text.
						if (job.Result == JobResult.ResultError)
						{
							RaiseEvent(PreviewFailed);
							if (job == null || string.IsNullOrWhiteSpace(m_previewJob.LastError))
							{
								m_previewFeedback.ProgressLabel.Text = "Something went wrong...";
							}
							else 
							{
								m_previewFeedback.ProgressLabel.Text = m_previewJob.LastError.Split('\n')[0];
								m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.ProgressLabel, m_previewJob.LastError);
								m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.StatusImage, m_previewJob.LastError);
							}
							m_previewFeedback.StatusImage.Visible = true;
						}
						else
						{
							m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.ProgressLabel, string.Empty);
							m_previewFeedback.ToolTip.SetToolTip(m_previewFeedback.StatusImage, string.Empty);
						}
						// Resetting the reference makes any later callback from this job count as
						// stale.
						m_previewJob = null;
					}
				}
			});
		}
	}
}
