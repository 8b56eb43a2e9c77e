/*
 * Provides the base for mouse-driven configuration tools and an event argument that carries a
 * requested projection axis. A tool stores the properties, canvas, preview range and projection
 * mode, and creates its figure lazily in getFigure, handing it the state stored so far. After
 * that, each setter forwards to the figure. update sets the figure's vertical offset and
 * invalidates the canvas area for repainting. Subclasses supply the figure and override the mouse
 * handlers; the events let owners react to complex updates and axis-change requests.
 */
using System;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.drawing;
using projection;

namespace calnera.data.transformation.control.interaction
{
	public class ProjectionAxisEventArgs : EventArgs
	{
		public ProjectionAxis Axis;

		public ProjectionAxisEventArgs( ProjectionAxis axis )
		{
			Axis = axis;
		}
	}

	public abstract class DataTransformationConfigurationTool
	{
		public static int HandleSize = 10;
		public static Cursor DefaultCursor = Cursors.Default;

		protected Property[] m_properties;
		protected Canvas m_canvas;
		protected DataTransformationPreviewRange m_previewRange;
		protected bool m_showProjection;
		protected DataTransformationConfigurationFigure m_figure;

		public event EventHandler OnComplexUpdateStarted;
		public event EventHandler OnComplexUpdateFinished;
		public event EventHandler<ProjectionAxisEventArgs> OnProjectionModeChangeRequired;

		public void informComplexUpdateStart()
		{
			if( OnComplexUpdateStarted != null ) OnComplexUpdateStarted( this, EventArgs.Empty );
		}

		public void informComplexUpdateFinish()
		{
			if( OnComplexUpdateFinished != null ) OnComplexUpdateFinished( this, EventArgs.Empty );
		}

		public void requestProjectionAxisChange( ProjectionAxis axis )
		{
			if( OnProjectionModeChangeRequired != null ) OnProjectionModeChangeRequired( this, new ProjectionAxisEventArgs( axis ) );
		}

		public virtual void setProperties( Property[] properties )
		{
			m_properties = properties;
		}

		public void setCanvas( Canvas canvas ) 
		{ 
			m_canvas = canvas;
			if( m_figure != null ) m_figure.setCanvas( m_canvas );
		}

		public void setPreviewRange( DataTransformationPreviewRange previewRange )
		{
			m_previewRange = previewRange;
			if( m_figure != null ) m_figure.setPreviewRange( m_previewRange );
		}

		public void setTransformationMode( bool showProjection ) 
		{ 
			m_showProjection = showProjection;
			if( m_figure != null )
			{
				m_figure.setTransformationMode( showProjection );
				// The figure is repainted only once it exists; before that, getFigure passes the
				// mode when it creates the figure.
				update();
			}
		}

		/// <summary>
		/// Does nothing until the figure has been created and a canvas is set. The offset is set
		/// before invalidation, so the repaint uses it.
		/// </summary>
		public virtual void update()
		{
			if( m_figure != null && m_canvas != null )
			{
				updateFigureOffset();
				m_figure.Invalidate( m_canvas.Bounds );
			}
		}

		/// <summary>
		/// Created at most once. Later setCanvas, setPreviewRange and setTransformationMode calls
		/// reach the figure through their forwarding.
		/// </summary>
		public DataTransformationConfigurationFigure getFigure()
		{
			if( m_figure == null )
			{
				m_figure = createFigure();
				m_figure.setCanvas( m_canvas );
				m_figure.setPreviewRange( m_previewRange );
				m_figure.setTransformationMode( m_showProjection );
			}
			return m_figure;
		}

		protected virtual void updateFigureOffset()
		{
			if( m_figure == null ) return;
			if( m_previewRange == null ) return;
			if( m_previewRange.OriginalRange == null ) return;
			// When showing a projection not along Z, the vertical data origin starts at the first
			// plane. For example, a range whose first plane is 5 gives OffsetY 4, and a first
			// plane of 1 gives 0.
			if( m_showProjection && m_previewRange.ProjectionAxis != ProjectionAxis.axisZ )
			{
				m_figure.OffsetY = m_previewRange.OriginalRange.Planes.First - 1;
			}
			else
			{
				m_figure.OffsetY = 0;
			}
		}

		public virtual void onMouseDown( object sender, MouseEventArgs args ) { }
		public virtual void onMouseMove( object sender, MouseEventArgs args ) { }
		public virtual void onMouseUp( object sender, MouseEventArgs args ) { }
		public virtual void onMouseClick( object sender, MouseEventArgs args ) { }

		protected ValueType getValue<ValueType>( int propertyIndex )
		{
			// Converting through dynamic applies runtime implicit conversions, so a stored int can
			// be read as double, which a plain unboxing cast would reject.
			dynamic value = m_properties[propertyIndex].Value;
			return value;
		}

		protected void setValue<ValueType>( int propertyIndex, ValueType value )
		{
			m_properties[propertyIndex].Value = value;
		}

		protected abstract DataTransformationConfigurationFigure createFigure();
	}
}
