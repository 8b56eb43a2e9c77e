using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BrowserControls
{
	/// <summary>
	/// This class provides a header for a granularity browser workbench 
	/// part.
	/// </summary>
	public class BrowserViewPartHeader : TextPanel
	{
		// Images and collections thereof for use in this class
        private static Bitmap[] s_images;
		/// <summary>
		/// Builds the button bitmaps once, and every header shares them. Because they are shared,
		/// both buttons are created with OwnsImages set to false.
		/// </summary>
		static BrowserViewPartHeader()
		{
		    // The array holds three triples of normal, hot and pushed: 0-2 for close, 3-5 for
		    // collapse, and 6-8 for the collapse button's toggled state. The constructor reads
		    // these indices, so the order must stay.
		    s_images = new Bitmap[9];

			// Create the image to use for the close button
            s_images[0] = BrowserControls.Properties.Resources.palette_close;
            // The hot and pushed variants are derived from the normal image, so index 0 must be
            // filled before these calls.
            s_images[1] = ImageButton.CreateImageHot(s_images[0]);
            s_images[2] = ImageButton.CreateImagePushed(s_images[0]);

			// Create the image to use for the collapse button
            s_images[3] = Properties.Resources.GlyphDown;
            s_images[4] = ImageButton.CreateImageHot(s_images[3]);
            s_images[5] = ImageButton.CreateImagePushed(s_images[3]);

			// Create the image to use for the collapse button toggle state
			s_images[6] = Properties.Resources.GlyphRight;
			s_images[7] = ImageButton.CreateImageHot(s_images[6]);
			s_images[8] = ImageButton.CreateImagePushed(s_images[6]);
		}

		/// <summary>
		/// Only the top edge is bordered by default, unlike BorderPanel, which borders all sides.
		/// </summary>
		private BorderPanelSides m_borderSides = BorderPanelSides.Top;
		private bool m_selected;

		/// <summary>
		/// Creates a new ViewPartHeader with the default title
		/// </summary>
		public BrowserViewPartHeader()
		{
			// This must run before the image assignments, because the buttons are created here and
			// are null until then.
			InitializeComponent();

            // Configure the image display in the child controls
            m_closeButton.ImageNormal = s_images[0];
            m_closeButton.ImageHot = s_images[1];
            m_closeButton.ImagePushed = s_images[2];

            m_collapseButton.ImageNormal = s_images[3];
            m_collapseButton.ImageHot = s_images[4];
            m_collapseButton.ImagePushed = s_images[5];

            // The second image set, indices 6-8, comes from the right-pointing glyph prepared for
            // the toggle state.
            m_collapseButton.ImageNormal2 = s_images[6];
            m_collapseButton.ImageHot2 = s_images[7];
            m_collapseButton.ImagePushed2 = s_images[8];

		}

		/// <summary>
		/// Indicates whether or not the close button is available.  This
		/// just makes the close button visible or not, so you can still
		/// react to mouse clicks in the region of the button if you need
		/// to.
		/// </summary>
		[DefaultValue(true),
			Category("ViewPartHeader"),
			Description("Determines whether the close button is visible")]
		public bool CloseButton
		{
			// Visible reads false whenever the header or a parent is hidden. So this can return
			// false even after being set to true.
			get { return m_closeButton.Visible; }
			set { m_closeButton.Visible = value; }
		}

		/// <summary>
		/// Indicates whether or not the collapse button is visible.
		/// just makes the collapse button visible or not, so you can still
		/// react to mouse clicks in the region of the button if you need
		/// to.  Note that the collapse button may also be invisible if the
		/// control is too small.
		/// </summary>
		[DefaultValue(true),
			Category("ViewPartHeader"),
			Description("Determines whether the collapse button is visible")]
		public bool CollapseButton
		{
			get { return m_collapseButton.Visible; }
			set { m_collapseButton.Visible = value; }
		}

		/// <summary>
		/// Appearance flag to indicate whether or not the header appears in
		/// the selected state.
		/// </summary>
		[DefaultValue(false),
			Category("ViewPartHeader"),
			Description("Indicates whether the header appears in the selected state")]
		public bool Selected
		{
			get{ return m_selected; }
			// There is no equality check here, so every assignment repaints, even with the same
			// value.
			set
			{
				// update the selected flag
				m_selected = value; 

				// and redraw
				Invalidate();
			}
		}

		/// <summary>
		/// Indicates whther or not the Header is collapsed.  Setting this
		/// property has the side effect of setting the collapsed state of
		/// the collapse button, that is
		/// <code>
		/// CollapseButton.ToggleState = Collapsed ? ToggleOn : ToggleOff;
		/// </code>
		/// </summary>
		[DefaultValue(false),
			Category("ViewPartHeader"),
			Description("Indicates wheter the Header is collapsed")]
		public bool Collapsed
		{
			// The collapsed state lives only in the button's ToggleState; the header keeps no
			// separate field.
			get{ return m_collapseButton.ToggleState == ToggleButtonState.Toggled; }
			set{ m_collapseButton.ToggleState = value ? ToggleButtonState.Toggled : ToggleButtonState.Normal; }
		}

		/// <summary>
		/// Indicates which sides of the control show borders. 
		/// </summary>
		[DefaultValue(BorderPanelSides.Top),
			Description("Indicates which sides of the BorderPanel show borders"),
			Category("Appearance")]
		public BorderPanelSides BorderSides
		{
			get{ return m_borderSides; }
			set
			{
				// Unlike BorderPanel, changing the sides here raises no event.
				if( m_borderSides != value )
				{
					// update the sides
					m_borderSides = value;

					// and redraw
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Fired when the close button has been clicked.
		/// </summary>
		public event EventHandler Closed;

		/// <summary>
		/// Fired when the CollapseButton's ToggleState has changed
		/// </summary>
		public event EventHandler CollapseChanged;

		/// <summary>
		/// Overridden to draw the background with the proper color
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// fill only the area that needs repainting
			Rectangle rect = e.ClipRectangle;
			// and fill the background graphic
			using( Brush b = new SolidBrush( m_selected ? Color.FromArgb(164,164,164) : Color.FromArgb(197,197,197) ) )
				e.Graphics.FillRectangle( b, rect );

			// The border is drawn after the gray fill (164 when selected, 197 otherwise), and its
			// color is always ControlDark. This header has no BorderColor setting. Edges use
			// Width-1 and Height-1 so the one-pixel lines stay inside the control.
			using( Pen pen = new Pen( SystemColors.ControlDark ) )
			{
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
			}
		}

		/// <summary>
		/// Raises the <see cref="Closed"/> event
		/// </summary>
		/// <param name="e">The related EventArgs</param>
		protected virtual void OnClosed( EventArgs e )
		{
			if( Closed != null ) Closed( this, e );
		}

		/// <summary>
		/// Raises the <see cref="CollapseChanged"/> event
		/// </summary>
		/// <param name="e">The related EventArgs</param>
		protected virtual void OnCollapseChanged( EventArgs e )
		{
			if( CollapseChanged != null ) CollapseChanged( this, e );
		}

		// Receives the Click event on the "Close" button
		private void handleCloseClicked(object sender, EventArgs e)
		{
			// This only notifies listeners; the header neither hides nor disposes itself.
			OnClosed( EventArgs.Empty );
		}

		// Receives the ToggleStateChanged event for the collapse button
		private void handleCollapseButtonToggled(object sender, EventArgs e)
		{
			// fire the collapse event handler
			OnCollapseChanged( EventArgs.Empty );
		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			// The base dispose also disposes the child buttons through the Controls collection.
			// This method does nothing with the shared static bitmaps.
			base.Dispose( disposing );
		}

		private ImageToggleButton m_collapseButton;
		/// <summary>
		/// The Left and Right anchors keep the buttons at the ends when the header widens. At the
		/// designer size of 97 by 20, the close button at x 79 covers x 79 to 95, leaving column 96
		/// as the one-pixel padding. Both buttons cover y 2 to 18 of the 20-pixel height.
		/// </summary>
		private ImageButton m_closeButton;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_collapseButton = new BrowserControls.ImageToggleButton();
            this.m_closeButton = new BrowserControls.ImageButton();
            this.SuspendLayout();
            // 
            // m_collapseButton
            // 
            this.m_collapseButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_collapseButton.BackColor = System.Drawing.Color.Transparent;
            this.m_collapseButton.Location = new System.Drawing.Point(1, 2);
            this.m_collapseButton.Margin = new System.Windows.Forms.Padding(1);
            this.m_collapseButton.MinimumSize = new System.Drawing.Size(17, 17);
            this.m_collapseButton.Name = "m_collapseButton";
            this.m_collapseButton.OwnsImages = false;
            this.m_collapseButton.Size = new System.Drawing.Size(17, 17);
            this.m_collapseButton.TabIndex = 0;
            this.m_collapseButton.ToggleStateChanged += new System.EventHandler(this.handleCollapseButtonToggled);
            // 
            // m_closeButton
            // 
            this.m_closeButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_closeButton.BackColor = System.Drawing.Color.Transparent;
            this.m_closeButton.Location = new System.Drawing.Point(79, 2);
            this.m_closeButton.Margin = new System.Windows.Forms.Padding(1);
            this.m_closeButton.MinimumSize = new System.Drawing.Size(17, 17);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.OwnsImages = false;
            this.m_closeButton.Size = new System.Drawing.Size(17, 17);
            this.m_closeButton.TabIndex = 2;
            this.m_closeButton.Click += new System.EventHandler(this.handleCloseClicked);
            // 
            // BrowserViewPartHeader
            // 
            this.Controls.Add(this.m_collapseButton);
            this.Controls.Add(this.m_closeButton);
            this.MinimumSize = new System.Drawing.Size(50, 20);
            this.Name = "BrowserViewPartHeader";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(97, 20);
            this.Text = "HeaderText";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
