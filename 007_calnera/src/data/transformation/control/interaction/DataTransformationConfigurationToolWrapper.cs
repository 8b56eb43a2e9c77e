/*
 * Keeps at most one active configuration tool attached to a canvas. It connects the tool's mouse
 * handlers, figure and axis-change event, and disconnects them again. Changing the canvas or the
 * transformation always unregisters the current tool before any new one is registered, so handlers
 * are never left on an old canvas. A transformation without a custom tool leaves no active tool.
 * Preview range and projection mode are stored, so a newly chosen tool receives them, and the
 * tool's axis-change requests are re-raised with the wrapper as sender.
 */
using System;
using System.Linq;
using calnera.browser;
using calnera.browser.drawing;
using projection;

namespace calnera.data.transformation.control.interaction
{
	internal class DataTransformationConfigurationToolWrapper
	{
		private Canvas m_canvas;
		private InfoFigure m_infoFigure;
		private DataTransformationPreviewRange m_previewRange;
		private bool m_showProjection;
		private DataTransformationDescriptorWrapper m_transformation;
		private DataTransformationConfigurationTool m_activeTool;

		public event EventHandler<ProjectionAxisEventArgs> OnProjectionModeChangeRequired;

		/// <summary>
		/// The tool is unregistered from the old canvas before the field changes; otherwise its
		/// handlers and figure would stay on the previous canvas.
		/// </summary>
		public void setCanvas( Canvas canvas, InfoFigure infoFigure )
		{
			unregisterTool();
			m_canvas = canvas;
			m_infoFigure = infoFigure;
			registerTool();
			update();
		}

		public void setPreviewRange( DataTransformationPreviewRange previewRange )
		{
			m_previewRange = previewRange;
			if( m_activeTool != null ) m_activeTool.setPreviewRange( previewRange );
		}

		public void setTransformationMode( bool showProjection )
		{
			m_showProjection = showProjection;
			if( m_activeTool != null ) m_activeTool.setTransformationMode( showProjection );
		}

		public void setTransformation( DataTransformationDescriptorWrapper transformation )
		{
			// For the same instance, only a refresh is done; the tool stays registered.
			if( m_transformation == transformation )
			{
				//transformation range might have changed - e.g. from outside
				update();
				return;
			}
			unregisterTool();
			if( transformation == null )
			{
				m_activeTool = null;
			}
			else
			{
				m_activeTool = null;
				if( transformation.hasCustomTool() )
				{
					// The preview range and mode are set before registerTool. There, getFigure
					// creates the figure, and the following setCanvas passes the canvas on to it.
					m_activeTool = transformation.getConfigurationTool();
					m_activeTool.setPreviewRange( m_previewRange );
					m_activeTool.setTransformationMode( m_showProjection );
					registerTool();
					update();
				}
			}
			m_transformation = transformation;
		}

		private void unregisterTool()
		{
			if( m_canvas != null && m_activeTool != null )
			{
				m_canvas.Cursor = DataTransformationConfigurationTool.DefaultCursor;
				m_canvas.MouseClick -= m_activeTool.onMouseClick;
				m_canvas.MouseDown -= m_activeTool.onMouseDown;
				m_canvas.MouseMove -= m_activeTool.onMouseMove;
				m_canvas.MouseUp -= m_activeTool.onMouseUp;
				m_canvas.FeedbackLayer.remove( m_activeTool.getFigure() );
                // Clearing the tool's canvas makes its update a no-op while it is detached.
                m_activeTool.setCanvas( null );
				m_activeTool.OnProjectionModeChangeRequired -= switchProjectionModeRequired;
			}
		}

		private void registerTool()
		{
			if( m_canvas != null && m_activeTool != null )
			{
				m_canvas.MouseClick += m_activeTool.onMouseClick;
				m_canvas.MouseDown += m_activeTool.onMouseDown;
				m_canvas.MouseMove += m_activeTool.onMouseMove;
				m_canvas.MouseUp += m_activeTool.onMouseUp;
                m_canvas.FeedbackLayer.add( m_activeTool.getFigure() );
				//bring ProgressFigure and InfoFigure to front
                ProgressFigure progressFigure = m_canvas.ProgressFigure;
				m_canvas.FeedbackLayer.remove( progressFigure );
				m_canvas.FeedbackLayer.add( progressFigure );
				m_canvas.FeedbackLayer.remove( m_infoFigure );
				m_canvas.FeedbackLayer.add( m_infoFigure );
				m_activeTool.setCanvas( m_canvas );
				// Requests from the tool are re-raised through switchProjectionModeRequired as
				// coming from the wrapper.
				m_activeTool.OnProjectionModeChangeRequired += switchProjectionModeRequired;
			}
		}

		public void update()
		{
			if( m_activeTool != null ) m_activeTool.update();
		}

		private void switchProjectionModeRequired( object sender, ProjectionAxisEventArgs e )
		{
			if( OnProjectionModeChangeRequired != null ) OnProjectionModeChangeRequired( this, e );
		}
	}
}
