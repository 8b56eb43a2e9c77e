/*
 * A self-painted button that opens a popup listing operations and adds the chosen one to the
 * current experiment's pipeline. It follows the adapter's current experiment and moves its
 * subscriptions to pipeline and runner events whenever that experiment changes. Each of those
 * events recomputes whether the button is enabled. A click that comes right after the popup has
 * closed is dropped, so pressing the button to dismiss the popup does not open it again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ResourcesUI = calnera.analysisui.Properties.Resources;

namespace calnera.analysisui.controls
{
	/// <summary>
	/// Represents a button used to show a list of available operations for the current pipeline at a specific position.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Generic")]
	internal class PipelineAddOperationPanel : global::BrowserControls.CalneraButtonBase
	{
		private readonly analysis.ui.IExperimentAdapter m_experimentAdapter;
		/// <summary>
		/// Set on mouse down while the popup has just closed; the next click consumes it, and
		/// leaving the button clears it.
		/// </summary>
		private bool m_addOperationButtonIgnoreClick;
		private Image m_image;

		/// <summary>
		/// The experiment whose pipeline and runner events are currently subscribed; comparing it
		/// with the adapter's experiment shows whether the experiment really changed.
		/// </summary>
		private analysis.ui.Experiment m_experiment;

		public PipelineAddOperationPanel(analysis.ui.IExperimentAdapter experimentAdapter)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer, true);
			Margin = Padding.Empty;
			Padding = Padding.Empty;

			m_experimentAdapter = experimentAdapter;
			
			m_image = ResourcesUI.add_16;
			Text = "Add operation...";
			Font = SystemFonts.MenuFont;

			experimentAdapter.ExperimentChanged += OnExperimentChanged;
			// The experiment field is still null at this point, so this first call leaves the
			// button disabled.
			UpdateButtonState();
		}
		/// <summary>
		/// Return preferred button size.
		/// </summary>
		/// <returns>Size object</returns>
		public override Size GetPreferredSize(Size proposedSize)
		{
			return new Size(100, 30);
		}
		/// <summary>
		/// Trigger showing of 'add operation' popup panel.
		/// </summary>
		public void ShowAddOperation()
		{
			// This goes through OnClick, so a pending ignore flag also suppresses this call.
			OnClick(EventArgs.Empty);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// The mouse down that closes the popup comes before the click, so it is recorded here
			// and OnClick can drop that click.
			if (wpf.ShowPopupAction.RecentlyClosed)
			{
				m_addOperationButtonIgnoreClick = true;
			}
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_addOperationButtonIgnoreClick = false;
		}
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			if (m_addOperationButtonIgnoreClick)
			{
				m_addOperationButtonIgnoreClick = false;
				return;
			}

			// The popup is positioned from the adapter's control bounds, not from this button's
			// bounds.
			Control parent = m_experimentAdapter as Control;

			Rectangle buttonBounds = parent.Bounds;
			// The popup's left edge sits one pixel inside the parent's right edge, in screen
			// coordinates and aligned to its top; for example, a parent 300 wide at screen x 50
			// gives x 349.
			buttonBounds.Location = parent.PointToScreen(new Point(buttonBounds.Width - 1, 0));
			// The popup is at least 200 pixels tall, even when the parent is shorter.
			buttonBounds.Height = Math.Max(200, buttonBounds.Height);

			var lastExecucatedCategory = m_experimentAdapter.GetLastExecutedCategory();
			var pipelineSingleInstanceOpIds = m_experimentAdapter.GetPipelineSingleInstanceOpIds();

			// show the popup
			wpf.ShowPopupAction.Run(buttonBounds, descr =>
			{
				// add operation to pipeline from menu
				var experiment = m_experimentAdapter.Experiment;
				// The experiment is read again when the selection is made, and the selection is
				// ignored if there is no experiment or no descriptor.
				if (experiment == null) return;
				if (descr == null) return;

				Vision.ProductUsage.ProductUsage.LogEvent("analysisPanel_operation_add", descr.Identifier, "analysis_ui");

				// The wait cursor is shown only while the add call runs.
				parent.Cursor = Cursors.WaitCursor;
				commands.AnalysisCommands.AddOperation(experiment, descr);
				parent.Cursor = Cursors.Default;

			}, lastExecucatedCategory, pipelineSingleInstanceOpIds);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Color foregroundColor, backgroundColor;
			Image image = m_image;
			bool disposeImage = false;
			switch (ButtonState)
			{
				case global::BrowserControls.CalneraButtonBase.ButtonStates.Hot:
					foregroundColor = SystemColors.ControlText;
					backgroundColor = ProfessionalColors.ButtonSelectedHighlight;
					break;
				case global::BrowserControls.CalneraButtonBase.ButtonStates.Pushed:
					foregroundColor = SystemColors.ControlText;
					backgroundColor = ProfessionalColors.ButtonPressedHighlight;
					break;
				case global::BrowserControls.CalneraButtonBase.ButtonStates.Disabled:
					foregroundColor = SystemColors.GrayText;
					backgroundColor = SystemColors.Control;
					// The disabled image is a new bitmap made on every paint, so it is disposed at
					// the end, while the shared resource image is kept.
					image = ToolStripRenderer.CreateDisabledImage(image);
					disposeImage = true;
					break;
				default:
					foregroundColor = SystemColors.ControlText;
					backgroundColor = SystemColors.Control;
					break;
			}

			// fill background
			using (SolidBrush backgroundBrush = new SolidBrush(backgroundColor))
			{
				e.Graphics.FillRectangle(backgroundBrush, ClientRectangle);
			}

			int imagePaddingX = 4;

			// center image and text
			Rectangle imageBounds = new Rectangle(Point.Empty, image.Size);
			Rectangle textBounds = ClientRectangle;

			// The text gets the width left after the image and padding on both sides, and the
			// measured text width is clamped to it.
			int maxTextWidth = Width - (imageBounds.Width + 2 * imagePaddingX);
			int measuredTextWidth = TextRenderer.MeasureText(e.Graphics, Text, Font).Width;
			textBounds.Width = Math.Min(maxTextWidth, measuredTextWidth);

			// The image and text are centered as one block; for example, Width 100, image 16 and
			// text 60 give image X 12, and the text starts at 28.
			imageBounds.X = (Width - (textBounds.Width + imageBounds.Width)) / 2;
			imageBounds.Y = (Height - imageBounds.Height) / 2;

			textBounds.X = imageBounds.Right;

			// draw
			TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, foregroundColor);
			e.Graphics.DrawImage(image, imageBounds);

			// dispose generated image
			if (disposeImage)
			{
				image.Dispose();
			}
		}
		private void OnExperimentChanged(object sender, EventArgs e)
		{
			// Repeated notifications for the same experiment return early, so handlers are never
			// attached twice.
			if (m_experiment == m_experimentAdapter.Experiment)
			{
				return;
			}

			if (m_experiment != null)
			{
				m_experiment.Pipeline.Changed -= OnPipelineChanged;
				m_experiment.Pipeline.ActiveOperationChanged -= OnActiveOperationChanged;
				m_experiment.PipelineRunner.RunAsyncStarted -= OnRunAsyncStarted;
				m_experiment.PipelineRunner.RunAsyncCompleted -= OnRunAsyncCompleted;
			}

			m_experiment = m_experimentAdapter.Experiment;

			if (m_experiment != null)
			{
				m_experiment.Pipeline.Changed += OnPipelineChanged;
				m_experiment.Pipeline.ActiveOperationChanged += OnActiveOperationChanged;
				m_experiment.PipelineRunner.RunAsyncStarted += OnRunAsyncStarted;
				m_experiment.PipelineRunner.RunAsyncCompleted += OnRunAsyncCompleted;
			}

			UpdateButtonState();
		}
		private void UpdateButtonState()
		{
			BrowserUI.RunUI(() =>
			{
				// The button is disabled with no experiment or source document, or while the
				// runner is busy. Otherwise it is enabled only if no category has been executed or
				// the last executed category comes before the store operations.
				if (m_experiment == null || m_experiment.SourceDocument == null)
				{
					Enabled = false;
					return;
				}

				Enabled = true;

				if (m_experiment.PipelineRunner.IsBusy)
				{
					Enabled = false;
					return;
				}

				var lastExecucatedCategory = m_experimentAdapter.GetLastExecutedCategory();
				Enabled = lastExecucatedCategory == null || lastExecucatedCategory.OrderedIndex < analysis.core.OperationCategory.StoreOperations.OrderedIndex;
			});
		}
		private void OnActiveOperationChanged(object sender, EventArgs args)
		{
			UpdateButtonState();
		}

		private void OnRunAsyncStarted(object sender, jobs.RunAsyncEventArgs args)
		{
			UpdateButtonState();
		}

		private void OnRunAsyncCompleted(object sender, jobs.RunAsyncEventArgs args)
		{
			UpdateButtonState();
		}

		private void OnPipelineChanged(object sender, System.ComponentModel.ListChangedEventArgs args)
		{
			UpdateButtonState();
		}
	}
}
