using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BrowserControls.SegmentedControl
{
	/// <summary>
	/// Represents a single segment in a SegmentedControl
	/// </summary>
    public class Segment
    {
		#region Private members

		// Properties
		private SegmentedControl m_owner;
		private string m_label = String.Empty;
		private string m_tooltip;
		private Image m_image;
		private bool m_imageLeftAligned = true;
		private bool m_enabled = true;
		private bool m_selected;
		/// <summary>
		/// The default 32 x 20 bounds match the Width and Height default values.
		/// </summary>
		private Rectangle m_bounds = new Rectangle(0, 0, 32, 20);

		// Computed
		private Rectangle m_imageBounds;
		private Rectangle m_textBounds;

		#endregion

		#region Constructors
        public Segment()
        {
            // A new segment starts as Single.
            Position = SegmentPosition.Single;
        }

        #endregion

		#region Public properties

        internal SegmentPosition Position
        {
            get;
            set;
        }

		internal SegmentBorderStyle BorderStyle
		{
			// Without an owner the segment reports the Normal border style.
			get
			{
				if (m_owner != null)
				{
					return m_owner.BorderStyle;
				}
				else
				{
					return SegmentBorderStyle.Normal;
				}
			}
		}

		/// <summary>
		/// Gets or sets the owner of the segment
		/// </summary>
        public SegmentedControl Owner
        {
			get 
			{
				return m_owner; 
			}
			internal set
			{
				// The segment is removed from the old owner's list before the new owner is stored.
				if (m_owner != value)
				{
					if (m_owner != null)
						m_owner.Segments.Remove(this);

					m_owner = value;
				}
			}
		}

		/// <summary>
		/// Gets or Sets the segment title
		/// </summary>
		[DefaultValue("")]
        public string Label
        {
			get 
			{
				return m_label; 
			}
			set
			{
				m_label = value;
				OnLabelChanged();
			}
		}

		/// <summary>
		/// Gets or sets the image to show within the segment
		/// </summary>
        [DefaultValue(null)]
        public Image Image
        {
			get 
			{
				return m_image; 
			}
			set 
			{
				m_image = value;
				OnImageChanged();
			}
		}

		/// <summary>
		/// Gets or sets the which side of the segment the image is to<br/>
		/// be aligned when both and image and text are supplied
		/// </summary>
		[DefaultValue(true)]
		public bool IsImageLeftAligned
		{
			get 
			{
				return m_imageLeftAligned; 
			}
			set 
			{
				m_imageLeftAligned = value;
				OnImageAlignmentChanged();
			}
		}

		/// <summary>
		/// Gets or sets the tooltip to display when the mouse is moused over the segment
		/// </summary>
		[DefaultValue(null)]
		public string ToolTip
		{
			get 
			{
				return m_tooltip; 
			}
			set 
			{
				m_tooltip = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the segment
		/// </summary>
		[DefaultValue(32)]
		public int Width
		{
			get
			{
				return m_bounds.Width;
			}
			set
			{
				m_bounds.Width = value;
				OnWidthChanged();
			}
		}

		/// <summary>
		/// Gets the height of the segment
		/// </summary>
		[DefaultValue(20)]
		public int Height
		{
			get 
			{
				return m_bounds.Height;
			}
		}

        /// <summary>
		/// Gets the index of the segment in the owner SegmentedControl
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Index
        {
            get;
            internal set;
        }

        /// <summary>
		/// Gets the Location of the segment in its parent's coordinate system
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point Location 
		{
			get 
			{
				return m_bounds.Location;
			}
		}

		/// <summary>
		/// Gets the Size of the segment
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size Size
		{
			get 
			{
				return m_bounds.Size;
			}
		}

		/// <summary>
		/// Gets the Drawing.Rectangle that represents the segments bounds
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Rectangle Bounds 
		{
			get 
			{
				return m_bounds;
			}
		}

		/// <summary>
		/// Gets or sets whether or not the segment is enabled
		/// </summary>
		[DefaultValue(true)]
		public bool Enabled
		{
			get 
			{
				return m_enabled;
			}
			set 
			{
				m_enabled = value;
				OnEnabledChanged();
			}
		}

		/// <summary>
		/// Gets or sets whether or not the segment is selected
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Selected
		{
			get 
			{
				return m_selected;
			}
			set 
			{
                // Assigning the current value does nothing, so the owner hears only real selection
                // changes.
                if (m_selected == value)
					return;

				m_selected = value;
				OnSelectedChanged();
			}
		}

		#endregion

		#region Misc

		/// <summary>
		/// Gets or sets custom data for the control
		/// </summary>
		[Category("Data")]
		[Description("Used-defined data associated with the segment.")]
		[DefaultValue(null)]
		public object Tag { get; set; }

		#endregion
		#region Event raising methods

		/// <summary>
		/// Called after the Label property has been changed
		/// </summary>
		protected virtual void OnLabelChanged()
		{
			// Label, width, image and alignment changes go to the owner as segment changes.
			if (m_owner != null)
				m_owner.OnSegmentChanged(this);
		}

		/// <summary>
		/// Called after the Width property has been changed
		/// </summary>
		protected virtual void OnWidthChanged()
		{
			if (m_owner != null)
				m_owner.OnSegmentChanged(this);
		}

		/// <summary>
		/// Called after the Image property has been changed
		/// </summary>
		protected virtual void OnImageChanged()
		{
			if (m_owner != null)
				m_owner.OnSegmentChanged(this);
		}

		/// <summary>
		/// Called after the IsImageLeftAligned property has been changed
		/// </summary>
		protected virtual void OnImageAlignmentChanged()
		{
			if (m_owner != null)
				m_owner.OnSegmentChanged(this);
		}

		/// <summary>
		/// Called after the Enabled property has been changed
		/// </summary>
		protected virtual void OnEnabledChanged()
		{
			// Enabled does not change the layout, so a repaint is enough here.
			if (m_owner != null)
				m_owner.Invalidate();
		}

		/// <summary>
		/// Called after the Selected property has been changed
		/// </summary>
		protected virtual void OnSelectedChanged()
		{
			if (m_owner != null)
				m_owner.OnSegmentSelectedChanged(this);
		}

        #endregion

        /// <summary>
        /// Every bounds change recomputes the text and image rectangles; the layout reads the
        /// owner's font and spacing, so an owner must be set.
        /// </summary>
        internal void SetBounds(Rectangle bounds)
        {
            m_bounds = bounds;
            DoLayout();
        }

		// Painting
		#region Painting

		/// <summary>
		/// Paints the segment with the specified PaintEventArgs and segment state
		/// </summary>
		/// <param name="e">A Forms.PaintEventArgs that contains the event data.</param>
		/// <param name="state">A SegmentState which specifies the state of the segment being painted</param>
		internal void DoPaint(PaintEventArgs e, SegmentState state)
		{
			// Assumes an owner is set; painting reads the owner's Enabled, ForeColor and Font.
			SegmentControlRenderer.Instance.RenderBackground(e.Graphics, this, state);

			// The segment is drawn disabled if either the owning control or the segment itself is
			// disabled.
			bool isEnabled = m_owner.Enabled && m_enabled;
			if (m_image != null)
			{
				Image img = m_image;
				// The disabled look is a new image made on every paint; only that copy is disposed
				// below, never the segment's own image.
				if (!isEnabled)
					img = ToolStripRenderer.CreateDisabledImage(img);
				e.Graphics.DrawImage(img, m_imageBounds);
				if (!isEnabled)
					img.Dispose();
			}

			if (!string.IsNullOrEmpty(m_label))
			{
				Color fore = isEnabled ? m_owner.ForeColor : SystemColors.GrayText;
			
				TextRenderer.DrawText(e.Graphics, m_label, m_owner.Font, m_textBounds, fore);
			}
		}


		/// <summary>
		/// Calculates the layout for the segment.
		/// </summary>
		private void DoLayout()
		{
			// Calculate text bounds
			m_textBounds.Size = String.IsNullOrEmpty(m_label) ? Size.Empty : TextRenderer.MeasureText(m_label, m_owner.Font);
			// For a 20 px segment and 14 px text: (19 - 14) / 2 = 2, one pixel higher than (20 -
			// 14) / 2 = 3.
			m_textBounds.Y = m_bounds.Y + ((m_bounds.Height - 1) - m_textBounds.Height) / 2;	//-1 bug fix for vertically centering text

			// Calculate image bounds
			Size iSize = Size.Empty;
			if (m_image != null)
			{
				iSize = m_image.Size;
			}

			m_imageBounds.Size = iSize;

			// scale image to fit within bounds of segment if necessary
			if (m_imageBounds.Height + m_owner.ImageMargins.Vertical > m_bounds.Height)
			{
				int height = m_bounds.Height - m_owner.ImageMargins.Vertical;
				float ratio = (float)height / (float)m_imageBounds.Height;
				int width = (int)(m_imageBounds.Width * ratio);
                m_imageBounds.Size = new Size(width, height);
			}
            // scale image to fit within bounds of segment, problem with width
			if (m_imageBounds.Width + m_owner.ImageMargins.Horizontal > m_bounds.Width)
			{
				int width = m_bounds.Width - m_owner.ImageMargins.Horizontal;
				float ratio = (float)width / (float)m_imageBounds.Width;
				int height = (int)(m_imageBounds.Height * ratio);
                m_imageBounds.Size = new Size(width, height);
			}

			// The image is always centered vertically, whatever its horizontal placement.
			m_imageBounds.Y = m_bounds.Y + (m_bounds.Height - m_imageBounds.Height) / 2;

            if (m_image != null && String.IsNullOrEmpty(m_label))
            {
                // Center image if no label exists
                m_imageBounds.X = m_bounds.X + (m_bounds.Width - m_imageBounds.Width) / 2;

                // this isn't used
                m_textBounds.X = m_bounds.X;
            }
			else if	(m_image != null && (String.IsNullOrEmpty(m_label) == false)) 
			{
				// Left aligned puts the image BorderSpacing from the left edge with the text
				// LabelSpacing after it; otherwise the text starts at the left and the image sits
				// BorderSpacing from the right edge.
				if (m_imageLeftAligned == true)
				{
					m_imageBounds.X = m_bounds.X + m_owner.BorderSpacing;
					m_textBounds.X = m_imageBounds.Right + m_owner.LabelSpacing;
				}
				else
				{
					m_textBounds.X = m_bounds.X + m_owner.BorderSpacing;
					m_imageBounds.X = m_bounds.Right - m_owner.BorderSpacing - m_imageBounds.Width;
				}

			}
			else
			{
				// Label only, or neither: the text is centered, and the image X does not matter
				// because there is no image.
				m_imageBounds.X = m_bounds.X;
				m_textBounds.X = m_bounds.X + (m_bounds.Width - m_textBounds.Width) / 2;
			}
        }

		#endregion
	}
}
