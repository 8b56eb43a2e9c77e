/*
 * Attaches a tool to one viewer context at a time. It wires the context's mouse, key and
 * enter/leave events to the tool and keeps the feedback layer and a screen transform current.
 * SetViewerContext swaps the subscriptions and the layer, then tells subclasses in a fixed order.
 * Context change notifications arrive in three steps: a modifying hook, a transform refresh, then
 * a modified hook.
 */
using System;
using System.Windows.Forms;

using static calnera.BrowserUI;
using calnera.browser.drawing;
using calnera.ImageAbstraction;

namespace calnera.browser.MachineLearningPalette.tool
{
	internal abstract class AbstractMouseTool : IViewerContextListener
	{
		#region abstract methods
		protected abstract void OnMouseMove(object sender, MouseEventArgs e);

		protected abstract void OnMouseUp(object sender, MouseEventArgs e);

		protected abstract void OnMouseDown(object sender, MouseEventArgs e);
		#endregion abstract methods

		#region public methods
		/// <summary>
		/// Stops the adapter before swapping, so no notices arrive for a half-switched context;
		/// passing null detaches the tool. The transform is refreshed before the subclass hooks
		/// run, so they see the new zoom and offsets.
		/// </summary>
		public void SetViewerContext(ViewerContext viewerContext)
		{
			m_viewerContextAdapter.Stop();
			ViewerContext oldViewerContext = m_viewerContext;
			Layer oldFeedbackLayer = m_feedbackLayer;

			m_viewerContext = viewerContext;
			m_feedbackLayer = GetFeedbackLayer(viewerContext);

			if (m_viewerContext != null)
			{
				m_viewerContextAdapter.Start(m_viewerContext, this);
			}

			ShowBrush = false;
			UpdateTransform();

			OnViewerContextChanged(oldViewerContext, m_viewerContext);
			OnFeedbackLayerChanged(oldFeedbackLayer, m_feedbackLayer);
		}

		public TransformationHelper Transform { get { return m_transform; } }
		#endregion public methods

		#region protected methods
		/// <summary>
		/// Unsubscribes from the old context before subscribing to the new one. Each handler is
		/// attached once per context, and removal matches addition one to one.
		/// </summary>
		protected virtual void OnViewerContextChanged(ViewerContext oldViewerContext, ViewerContext newViewerContext)
		{
			if (oldViewerContext != null)
			{
				oldViewerContext.MouseMove -= OnMouseMove;
				oldViewerContext.MouseUp -= OnMouseUp;
				oldViewerContext.MouseDown -= OnMouseDown;
				oldViewerContext.KeyDown -= OnKeyDown;
				// OnKeyUp is wired to KeyUp here and below; both subscriptions mirror each other
				// so removal stays balanced.
				oldViewerContext.KeyUp -= OnKeyUp;
				oldViewerContext.MouseLeave -= OnMouseLeave;
				oldViewerContext.MouseEnter -= OnMouseEnter;
			}
			if (newViewerContext != null)
			{
				newViewerContext.MouseMove += OnMouseMove;
				newViewerContext.MouseUp += OnMouseUp;
				newViewerContext.MouseDown += OnMouseDown;
				newViewerContext.KeyDown += OnKeyDown;
				newViewerContext.KeyUp += OnKeyUp;
				newViewerContext.MouseLeave += OnMouseLeave;
				newViewerContext.MouseEnter += OnMouseEnter;
			}
		}

		protected virtual void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer) { }

		protected virtual void OnKeyDown(object sender, KeyEventArgs e) { }

		protected virtual void OnKeyUp(object sender, KeyEventArgs e) { }
		#endregion protected methods

		#region hover brush
		protected virtual void AdaptBrushVisibility(Layer layer) { }

		public bool ShowBrush { get; set; }

		/// <summary>
		/// Acts only on an actual change, so subclasses are told once per enter or leave.
		/// </summary>
		private void OnMouseEnter(object sender, EventArgs e)
		{
			if (!ShowBrush)
			{
				ShowBrush = true;
				AdaptBrushVisibility(m_feedbackLayer);
			}
		}

		private void OnMouseLeave(object sender, EventArgs e)
		{
			if (ShowBrush)
			{
				ShowBrush = false;
				AdaptBrushVisibility(m_feedbackLayer);
			}
		}
		#endregion hover brush

		#region IViewerContextListener
		/// <summary>
		/// Subclasses see the old transform in OnViewerContextModifying and the updated one in
		/// OnViewerContextModified. Masks can therefore be saved before the view changes and
		/// rebuilt after it.
		/// </summary>
		public virtual void ViewerContextModified(ViewerContext source, ViewerContextChange change)
		{
			OnViewerContextModifying(change);
			UpdateTransform();
			OnViewerContextModified(change);
		}
		#endregion IViewerContextListener

		#region change of viewer
		public virtual void OnViewerContextModifying(ViewerContextChange change)
		{ }

		public virtual void OnViewerContextModified(ViewerContextChange change)
		{ }
		#endregion change of viewer

		#region helper
		/// <summary>
		/// Returns null when there is no context or no layered pane.
		/// </summary>
		protected Layer GetFeedbackLayer(ViewerContext viewerContext)
		{
			if (viewerContext == null) { return null; }
			LayeredPane layeredPane = calnera.BrowserUI.ViewerManager.getLayeredPane(viewerContext);
			if (layeredPane == null) { return null; }
			return layeredPane.getFeedbackLayer();
		}

		protected ObjectLayer GetObjectLayer(ViewerContext viewerContext)
		{
			if (viewerContext == null) { return null; }
			LayeredPane layeredPane = calnera.BrowserUI.ViewerManager.getLayeredPane(viewerContext);
			if (layeredPane == null) { return null; }
			return layeredPane.getObjectLayer();
		}

		/// <summary>
		/// Leaves the transform unchanged when there is no view model or scope. The scope offset
		/// comes from the 2D location of the scope's bounds.
		/// </summary>
		protected virtual void UpdateTransform()
		{
			var viewModel = m_viewerContext?.getStackViewModel();
			if (viewModel == null) { return; }

			IImage5D scope = viewModel.getScope();
			if (scope == null) { return; }

			m_transform.ScopeOffset = scope.Bounds.Bounds2D.Location;

			m_transform.ZoomX = viewModel.ZoomFactorX;
			m_transform.ZoomY = viewModel.ZoomFactorY;

			m_transform.ViewOffset = viewModel.getViewOffset();
		}
		#endregion helper

		protected ViewerContext m_viewerContext;
		protected Layer m_feedbackLayer;
		private TransformationHelper m_transform = new TransformationHelper();
		private ViewerContextAdapter m_viewerContextAdapter = new ViewerContextAdapter();
	}
}
