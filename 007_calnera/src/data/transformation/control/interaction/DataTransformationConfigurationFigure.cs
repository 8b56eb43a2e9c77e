/*
 * Maps positions between the canvas image and data coordinates for an overlay figure, and draws
 * shadowed text, rectangles, lines and circles for configuration tools. Each paint, paintFigure
 * reads the canvas bounds, the scaled image bounds and the preview range's data bounds, and picks
 * the preview scaling for the two data axes shown by the current projection axis. The bounds
 * setters recompute the cached scale factors, so the transform helpers use the bounds from the
 * latest paint. OffsetY, set from outside, shifts the vertical data origin. Every draw helper
 * strokes a wider grey shadow first and the foreground on top.
 */
using System;
using System.Linq;
using calnera.objectstore;
using calnera.browser;
using calnera.browser.drawing;
using projection;
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.objectstore.math;

namespace calnera.data.transformation.control.interaction
{
	public abstract class DataTransformationConfigurationFigure : Figure
	{
		/// <summary>
		/// Added to the data top in both Y transforms, so it moves the vertical data origin without
		/// changing the scale.
		/// </summary>
		public int OffsetY { set { m_offsetY = value; } }

		public virtual void setPreviewRange( DataTransformationPreviewRange previewRange ) { m_previewRange = previewRange; }
		public virtual void setTransformationMode( bool showProjection ) { m_showProjection = showProjection; }
		public virtual void setCanvas( Canvas canvas ) { m_canvas = canvas; }

		public Rectangle CanvasBounds
		{
			get{ return m_canvasBounds; }
			protected set{ m_canvasBounds = value; }
		}

		public Rectangle CanvasImageBounds
		{
			get { return m_canvasImageBounds; }
			// Setting the image bounds recomputes m_scaleX and m_scaleY; writing the field
			// directly would leave the cached scale unchanged.
			protected set { m_canvasImageBounds = value; updateScaling(); }
		}

		public Rectangle DataBounds
		{
			get { return m_dataBounds; }
			set { m_dataBounds = value; updateScaling(); }
		}

		/// <summary>
		/// Gives data units per image pixel. For example, a data width of 200 over an image width
		/// of 400 gives scaleX 0.5. If either width or height is zero or negative, that factor
		/// stays 1.0, so no division by zero occurs.
		/// </summary>
		internal static void determineScaling( Rectangle dataBounds, Rectangle imageBounds, out double scaleX, out double scaleY )
		{
			scaleX = 1.0;
			scaleY = 1.0;
			if( dataBounds.Width > 0 && imageBounds.Width > 0 ) { scaleX = (double)dataBounds.Width / (double)imageBounds.Width; }
			if( dataBounds.Height > 0 && imageBounds.Height > 0 ) { scaleY = (double)dataBounds.Height / (double)imageBounds.Height; }
		}

		private void updateScaling()
		{
			determineScaling( m_dataBounds, m_canvasImageBounds, out m_scaleX, out m_scaleY );
		}

		internal double PreviewScaleX { get { return m_previewScaleX; } set { m_previewScaleX = value; } }
		internal double PreviewScaleY { get { return m_previewScaleY; } set { m_previewScaleY = value; } }

		/// <summary>
		/// Subtracts the image left, scales to data units, adds the data left, then divides by the
		/// preview scaling. With image left 50, scaleX 0.5, data left 10 and PreviewScaleX 2, x =
		/// 150 gives ((150 - 50) * 0.5 + 10) / 2 = 30.
		/// </summary>
		protected double transformToDataX( double x )
		{
			return ( ( x - m_canvasImageBounds.Left ) * m_scaleX + m_dataBounds.Left ) / PreviewScaleX;
		}

		/// <summary>
		/// Exact inverse of transformToDataX: 30 gives (30 * 2 - 10) / 0.5 + 50 = 150.
		/// </summary>
		protected double transformFromDataX( double x )
		{
			return ( x * PreviewScaleX - m_dataBounds.Left ) / m_scaleX + m_canvasImageBounds.Left;
		}

		protected double transformToDataY( double y )
		{
			return ( ( y - m_canvasImageBounds.Top ) * m_scaleY + ( m_dataBounds.Top + m_offsetY ) ) / PreviewScaleY;
		}

		protected double transformFromDataY( double y )
		{
			return ( y * PreviewScaleY - ( m_dataBounds.Top + m_offsetY ) ) / m_scaleY + m_canvasImageBounds.Top;
		}

		/// <summary>
		/// Each edge is converted and rounded separately, and width and height come from the
		/// rounded edges, so the right and bottom of the result are exactly the rounded transformed
		/// edges.
		/// </summary>
		protected Rectangle transformToData( Rectangle rect )
		{
			int left   = (int)Math.Round( transformToDataX( rect.Left ) );
			int right  = (int)Math.Round( transformToDataX( rect.Right ) );
			int top    = (int)Math.Round( transformToDataY( rect.Top ) );
			int bottom = (int)Math.Round( transformToDataY( rect.Bottom ) );
			return new Rectangle( left, top, right - left, bottom - top );
		}

		protected Rectangle transformFromData( Rectangle rect )
		{
			int left   = (int)Math.Round( transformFromDataX( rect.Left ) );
			int right  = (int)Math.Round( transformFromDataX( rect.Right ) );
			int top    = (int)Math.Round( transformFromDataY( rect.Top ) );
			int bottom = (int)Math.Round( transformFromDataY( rect.Bottom ) );
			return new Rectangle( left, top, right - left, bottom - top );
		}

		/// <summary>
		/// Static form of transformFromDataX/Y for callers without a figure. It computes the scale
		/// from the passed bounds instead of the cached fields.
		/// </summary>
		internal static Point2D tranformFromData( Point2D point, Rectangle dataBounds, Rectangle imageBounds, int offsetY, double previewScaleX, double previewScaleY )
		{
			double scaleX, scaleY;
			determineScaling( dataBounds, imageBounds, out scaleX, out scaleY );
			return new Point2D( ( point.X * previewScaleX - dataBounds.Left ) / scaleX + imageBounds.Left,
			                    ( point.Y * previewScaleY - ( dataBounds.Top + offsetY ) ) / scaleY + imageBounds.Top );
		}

		protected Rectangle m_canvasBounds = new Rectangle( 0, 0, 1, 1 );
		protected Rectangle m_canvasImageBounds = new Rectangle( 0, 0, 1, 1 );
		protected Rectangle m_dataBounds = new Rectangle( 0, 0, 1, 1 );
		protected Double m_previewScaleX = 1.0, m_previewScaleY = 1.0;

		protected DataTransformationPreviewRange m_previewRange;
		protected bool m_showProjection;
		protected Canvas m_canvas;
		/// <summary>
		/// Recomputed only by the CanvasImageBounds and DataBounds setters.
		/// </summary>
		protected double m_scaleX, m_scaleY;
		protected int m_offsetY;

		/// <summary>
		/// When the canvas or preview range is missing, nothing is refreshed and the previous
		/// bounds and scales remain. Projecting along Z shows data X and Y. Projecting along Y
		/// shows X and Z. Any other axis shows Y and Z. The preview scalings for the shown axes are
		/// chosen to match.
		/// </summary>
		protected override void paintFigure( Graphics graphics, Rectangle clipRectangle )
		{
			if( m_canvas != null && m_previewRange != null )
			{
				CanvasBounds = m_canvas.Bounds;
				CanvasImageBounds = m_canvas.ScaledBounds;
				DataBounds = m_previewRange.getBounds( m_previewRange.ProjectionAxis );
				switch( m_previewRange.ProjectionAxis )
				{
					case ProjectionAxis.axisZ:
					case ProjectionAxis.axisY: PreviewScaleX = m_previewRange.PerformedPreviewScaling.X; break;
					default: PreviewScaleX = m_previewRange.PerformedPreviewScaling.Y; break;
				}
				if( m_previewRange.ProjectionAxis == ProjectionAxis.axisZ )
				{
					PreviewScaleY = m_previewRange.PerformedPreviewScaling.Y;
				}
				else
				{
					PreviewScaleY = m_previewRange.PerformedPreviewScaling.Z;
				}
			}
		}

		/// <summary>
		/// Keeps a label 5 pixels inside the canvas. With canvas X from 0 to 100 and a label 30
		/// wide, x is limited to 5..65, so 90 becomes 65. The Min is applied last, so for a label
		/// wider than the canvas the right and bottom limits win.
		/// </summary>
		protected Point correctPosition( int x, int y, SizeF stringSize )
		{
			x = Math.Max( x, m_canvasBounds.X + 5 );
			y = Math.Max( y, m_canvasBounds.Y + 5 );
			x = Math.Min( x, (int)( m_canvasBounds.Right - stringSize.Width - 5 ) );
			y = Math.Min( y, (int)( m_canvasBounds.Bottom - stringSize.Height - 5 ) );
			return new Point( x, y );
		}

		protected void drawText( Graphics graphics, Rectangle clipRectangle, PositionedString text )
		{
			drawText( graphics, clipRectangle, text.Position, text.Text );
		}

		protected void drawText( Graphics graphics, Rectangle clipRectangle, Point point, string text )
		{
			// The text is drawn nine times in the shadow colour at one-pixel offsets, which forms
			// an outline; the foreground text is then drawn on top.
			using( Brush shadow = createShadowBrush() )
			for( int i = -1; i <= 1; ++i )
			{
				for( int j = -1; j <= 1; ++j )
				{
					graphics.DrawString( text, SystemFonts.DefaultFont, shadow, point.X + j, point.Y + i );
				}
			}
			using( Brush foreground = new SolidBrush( ForegroundColor ) )
			graphics.DrawString( text, SystemFonts.DefaultFont, foreground, point );
		}

		public static int HandleSize = 6;
		protected float m_lineWidth = 1;
		protected float m_shadowLineWidth = 2;
		protected Color m_shadow = Color.FromArgb( 255, 100, 100, 100 );
		protected DashStyle m_lineStyle;
		protected DashStyle m_backgroundLineStyle = DashStyle.Dash;

		protected void drawRect( Graphics graphics, Rectangle clipRectangle, Rectangle rect )
		{
			// The shadow pen (width 2) is drawn before the foreground pen (width 1), so a grey rim
			// shows on both sides of the line.
			using( Pen shadow = createShadowPen() )
			drawRect( graphics, clipRectangle, rect, shadow );
			using( Pen foreground = createPen() )
			drawRect( graphics, clipRectangle, rect, foreground );
		}

		protected void drawRect( Graphics graphics, Rectangle clipRectangle, Rectangle rect, Pen pen )
		{
			// Nothing is drawn when the rectangle lies outside the clip rectangle; a zero width or
			// height rectangle is drawn as a line instead, since it would have no area.
			Rectangle intersection = Rectangle.Intersect( clipRectangle, rect );
			if( intersection.IsEmpty ) return;
			if( rect.Width == 0 || rect.Height == 0 )
			{
				graphics.DrawLine( pen, rect.Left, rect.Top, rect.Right, rect.Bottom );
				return;
			}
			graphics.DrawRectangle( pen, rect );
		}

		/// <summary>
		/// Adds four HandleSize squares inside the corners of rect, each drawn with a shadow and a
		/// foreground.
		/// </summary>
		protected void drawRectWithHandles( Graphics graphics, Rectangle clipRectangle, Rectangle rect )
		{
			drawRect( graphics, clipRectangle, rect );
			drawRect( graphics, clipRectangle, new Rectangle( rect.Left, rect.Top, HandleSize, HandleSize ) );
			drawRect( graphics, clipRectangle, new Rectangle( rect.Right - HandleSize, rect.Top, HandleSize, HandleSize ) );
			drawRect( graphics, clipRectangle, new Rectangle( rect.Right - HandleSize, rect.Bottom - HandleSize, HandleSize, HandleSize ) );
			drawRect( graphics, clipRectangle, new Rectangle( rect.Left, rect.Bottom - HandleSize, HandleSize, HandleSize ) );
		}

		protected void drawLine( Graphics graphics, Rectangle clipRectangle, Point startPoint, Point endPoint )
		{
			using( Pen shadow = createShadowPen() )
			graphics.DrawLine( shadow, startPoint, endPoint );
			using( Pen foreground = createPen() )
			graphics.DrawLine( foreground, startPoint, endPoint );
		}

		protected void drawCircle( Graphics graphics, Rectangle clipRectangle, Rectangle boundingRectangle )
		{
			using( Pen shadow = createShadowPen() )
			graphics.DrawEllipse( shadow, boundingRectangle );
			using( Pen foreground = createPen() )
			graphics.DrawEllipse( foreground, boundingRectangle );
		}

		protected Pen createPen()
		{
			return createPen( ForegroundColor );
		}

		protected Pen createPen( Color color )
		{
			// m_lineStyle has no initialiser, so it stays DashStyle.Solid unless a subclass sets
			// it.
			return new Pen( color, m_lineWidth ) { DashStyle = m_lineStyle };
		}

		protected Pen createBackgroundPen()
		{
			return createBackgroundPen( ForegroundColor );
		}

		protected Pen createBackgroundPen( Color color )
		{
			return new Pen( color, m_lineWidth ) { DashStyle = m_backgroundLineStyle };
		}

		protected Brush createBrush()
		{
			return new SolidBrush( BackgroundColor );
		}

		protected Pen createShadowPen()
		{
			Pen pen = new Pen( m_shadow, m_shadowLineWidth );
			// Round caps make the wider shadow also round off past the ends of the foreground line
			// and its dashes.
			pen.SetLineCap( LineCap.Round, LineCap.Round, System.Drawing.Drawing2D.DashCap.Round );
			return pen;
		}

		protected Pen createBackgroundShadowPen()
		{
			Pen pen = new Pen( m_shadow, m_shadowLineWidth );
			pen.SetLineCap( LineCap.Round, LineCap.Round, System.Drawing.Drawing2D.DashCap.Round );
			pen.DashStyle = m_backgroundLineStyle;
			return pen;
		}

		protected Brush createShadowBrush()
		{
			return new SolidBrush( m_shadow );
		}
	}
}
