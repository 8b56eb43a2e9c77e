using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BrowserControls
{
	/// <summary>
	/// Represents a rectanglular windows form element with a border on some or all of its sides.
	/// </summary>
	[ToolboxBitmap(typeof(Panel))]
	[Description("A panel with a customizable border")]
	public class BorderPanel : UserControl
	{
		/// <summary>
		/// All four sides are bordered by default, which matches the DefaultValue attribute on
		/// BorderSides.
		/// </summary>
		private BorderPanelSides m_borderSides		= BorderPanelSides.All;
		private Color m_borderColor					= SystemColors.ControlDark;

		public BorderPanel()
		{
			// Borders sit on the last pixel row and column, so a resize must repaint the whole
			// control. Otherwise the old edge lines would stay inside the new bounds.
			ResizeRedraw = true;
		}

		/// <summary>
		/// Indicates which sides of the control show borders. 
		/// </summary>
		[DefaultValue(BorderPanelSides.All)]
		[Description("Indicates which sides of the BorderPanel show borders")]
		[Category("Appearance")]
		public BorderPanelSides BorderSides
		{
			get{ return m_borderSides; }
			set
			{
				// Assigning the current value raises no BorderSidesChanged and causes no repaint.
				if( m_borderSides != value )
				{
					// update the sides
					m_borderSides = value;

					// fire our event
					OnBorderSidesChanged(EventArgs.Empty);
					// and redraw
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns the current border color.
		/// </summary>
		[DefaultValue(typeof(Color),"ControlDark")]
		[Description("The border color")]
		[Category("Appearance")]
		public Color BorderColor
		{
			get{ return m_borderColor; }
			set
			{
				// Same rule as BorderSides: an unchanged color neither raises the event nor
				// repaints.
				if( m_borderColor != value )
				{
					// update the colors
					m_borderColor = value;

					// fire teh event
					OnBorderColorChanged(EventArgs.Empty);
					// and repaint
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Event raised when the value of the <see cref="BorderSides"/> property is changed.
        /// </summary>
        [Category("Property Changed"),
        Description("Event raised when the value of the BorderSides property is changed.")]
        public event EventHandler BorderSidesChanged;
        
		/// <summary>
		///  Event raised when the value of the BorderColor property is changed.
		/// </summary>
		[Category("Property Changed"),
		Description("Event raised when the value of the BorderColor property is changed.")]
		public event EventHandler BorderColorChanged;
        
        /// <summary>
        /// Raises the <see cref="BorderSidesChanged"/> event.
        /// </summary>
        /// <param name="e">The provider <see cref="EventArgs"/>.</param>
        protected virtual void OnBorderSidesChanged(EventArgs e) 
        { 
            // Raised only when a handler is attached.
            if( BorderSidesChanged != null ) BorderSidesChanged(this, e); 
        }

		/// <summary>
		/// Raises the <see cref="BorderColorChanged"/> event.
		/// </summary>
		/// <param name="e">The provider <see cref="EventArgs"/>.</param>
		protected virtual void OnBorderColorChanged(EventArgs e)
		{ 
			if( BorderColorChanged != null ) BorderColorChanged(this, e); 
		}

		/// <summary>
		/// Indicates the default padding value for a BorderPanel.
		/// </summary>
		protected override Padding DefaultPadding
		{
			// returning the old padding avoids the need to scootch objects
			// in the panel over by a pixel
			get { return new Padding(1); }
		}

		/// <summary>
		/// Draws the border.
		/// </summary>
		/// <param name="e">The PaintEventArgs.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The base fill runs first so the border lines are painted over it rather than erased
			// by it. Edges end at Width-1 and Height-1 because a one-pixel line at Width would
			// fall outside the control. A 100 by 40 panel draws its right edge at x 99 and its
			// bottom at y 39.
			base.OnPaintBackground (e);

			// return now if there's no borders
			if( m_borderSides == BorderPanelSides.None )
				return;

			// create a pen
			Pen pen = new Pen(m_borderColor);

			// we're going to make this clip to the control's bounds, which in this
			// case is the same as its display rectangle
			if( m_borderSides == BorderPanelSides.All )
				// all yappy happy to draw a rectangle
				e.Graphics.DrawRectangle( pen, 0, 0, Width-1, Height-1 );
			else
			{
				// LEFT SIDE
				if( (m_borderSides & BorderPanelSides.Left) == BorderPanelSides.Left )
					// draw a line at the left edge
					e.Graphics.DrawLine( pen, 0, 0, 0, Height-1 );
				// TOP SIDE
				if( (m_borderSides & BorderPanelSides.Top) == BorderPanelSides.Top )
					// draw a line
					e.Graphics.DrawLine( pen, 0, 0, Width-1, 0 );
				// RIGHT SIDE
				if( (m_borderSides & BorderPanelSides.Right) == BorderPanelSides.Right )
					// draw a line at the right edge
					e.Graphics.DrawLine( pen, Width-1, 0, Width-1, Height-1 );
				// BOTTOM SIDE
				if( (m_borderSides & BorderPanelSides.Bottom) == BorderPanelSides.Bottom )
					// draw a line
					e.Graphics.DrawLine( pen, 0, Height-1, Width-1, Height-1 );
			}

			// dispose of the pen
			pen.Dispose();
		}
	}
}
