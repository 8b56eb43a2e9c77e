using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.SegmentedControl
{
	public delegate void SelectionChangedEventHandler(SegmentedControl sender, SelectionChangedEventArgs args);

	/// <summary>Where a segment sits in the row; the renderer rounds the outer ends.</summary>
	public enum SegmentPosition
	{
		Single,
		First,
		Middle,
		Last
	}

	/// <summary>State a segment is painted in.</summary>
	public enum SegmentState
	{
		Normal,
		Hot,
		Pressed,
		Selected
	}

	/// <summary>Frame drawn around the segments.</summary>
	public enum SegmentBorderStyle
	{
		Normal,
		Rounded,
		None
	}

	/// <summary>
	/// A row of segments of which at most one is selected (SelectedIndex -1: none). A click on an
	/// enabled segment selects it; every change of the selection raises SelectionChanged.
	/// </summary>
	[DefaultEvent("SelectionChanged")]
	[DefaultProperty("Segments")]
	public class SegmentedControl : Control
	{
		private readonly SegmentList m_segments;
		private int m_selectedIndex = -1;
		private bool m_centered;
		private SegmentBorderStyle m_borderStyle = SegmentBorderStyle.Normal;
		private Padding m_imageMargins = new Padding(2);
		private int m_borderSpacing = 4;
		private int m_labelSpacing = 2;
		private Segment m_hotSegment;
		private Segment m_pressedSegment;
		private readonly ToolTip m_toolTip = new ToolTip();
		private bool m_changingSelection;

		public SegmentedControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
			m_segments = new SegmentList(this);
		}

		public event SelectionChangedEventHandler SelectionChanged;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public SegmentList Segments
		{
			get { return m_segments; }
		}

		[Browsable(false)]
		public int SegmentCount
		{
			get { return m_segments.Count; }
		}

		[DefaultValue(-1)]
		public int SelectedIndex
		{
			get { return m_selectedIndex; }
			set
			{
				if (value < -1 || value >= m_segments.Count)
					throw new ArgumentOutOfRangeException("value");
				if (value == -1)
				{
					if (m_selectedIndex >= 0)
						m_segments[m_selectedIndex].Selected = false;
				}
				else
				{
					m_segments[value].Selected = true;
				}
			}
		}

		[Browsable(false)]
		public Segment SelectedSegment
		{
			get { return m_selectedIndex < 0 ? null : m_segments[m_selectedIndex]; }
		}

		/// <summary>Centers the row of segments in the control.</summary>
		[DefaultValue(false)]
		public bool Centered
		{
			get { return m_centered; }
			set { m_centered = value; PerformSegmentLayout(); }
		}

		[DefaultValue(SegmentBorderStyle.Normal)]
		public new SegmentBorderStyle BorderStyle
		{
			get { return m_borderStyle; }
			set { m_borderStyle = value; Invalidate(); }
		}

		/// <summary>Space around a segment's image; a larger image is scaled down to fit.</summary>
		public Padding ImageMargins
		{
			get { return m_imageMargins; }
			set { m_imageMargins = value; PerformSegmentLayout(); }
		}

		/// <summary>Distance of image or text from the segment's edge.</summary>
		[DefaultValue(4)]
		public int BorderSpacing
		{
			get { return m_borderSpacing; }
			set { m_borderSpacing = value; PerformSegmentLayout(); }
		}

		/// <summary>Distance between a segment's image and its text.</summary>
		[DefaultValue(2)]
		public int LabelSpacing
		{
			get { return m_labelSpacing; }
			set { m_labelSpacing = value; PerformSegmentLayout(); }
		}

		protected override Size DefaultSize
		{
			get { return new Size(96, 20); }
		}

		/// <summary>Returns the segment under the point (client coordinates), or null.</summary>
		public Segment FindSegmentAt(Point location)
		{
			foreach (Segment segment in m_segments)
			{
				if (segment.Bounds.Contains(location))
					return segment;
			}
			return null;
		}

		protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		internal void OnSegmentAdded(Segment segment)
		{
			segment.Owner = this;
			PerformSegmentLayout();
			if (segment.Selected)
				OnSegmentSelectedChanged(segment);
		}

		internal void OnSegmentRemoved(Segment segment)
		{
			int oldSelection = m_selectedIndex;
			if (segment == m_hotSegment) m_hotSegment = null;
			if (segment == m_pressedSegment) m_pressedSegment = null;
			if (segment.Owner == this && !m_segments.Contains(segment)) segment.Owner = null;
			PerformSegmentLayout();
			m_selectedIndex = m_segments.IndexOf(SelectedFromSegments());
			if (oldSelection != m_selectedIndex && segment.Selected)
				OnSelectionChanged(new SelectionChangedEventArgs(this, -1, m_selectedIndex));
		}

		internal void OnSegmentChanged(Segment segment)
		{
			PerformSegmentLayout();
		}

		/// <summary>
		/// Keeps a single selection: a newly selected segment deselects the others; the event is
		/// raised once per change with the old and the new index.
		/// </summary>
		internal void OnSegmentSelectedChanged(Segment segment)
		{
			if (m_changingSelection)
				return;
			int oldSelection = m_selectedIndex;
			int index = m_segments.IndexOf(segment);
			if (index < 0)
				return;

			m_changingSelection = true;
			try
			{
				if (segment.Selected)
				{
					foreach (Segment other in m_segments)
					{
						if (other != segment)
							other.Selected = false;
					}
					m_selectedIndex = index;
				}
				else if (index == m_selectedIndex)
				{
					m_selectedIndex = -1;
				}
			}
			finally
			{
				m_changingSelection = false;
			}

			Invalidate();
			if (oldSelection != m_selectedIndex)
				OnSelectionChanged(new SelectionChangedEventArgs(this, oldSelection, m_selectedIndex));
		}

		private Segment SelectedFromSegments()
		{
			foreach (Segment segment in m_segments)
			{
				if (segment.Selected)
					return segment;
			}
			return null;
		}

		/// <summary>Places the segments side by side over the full height.</summary>
		protected void PerformSegmentLayout()
		{
			int total = 0;
			foreach (Segment segment in m_segments)
				total += segment.Width;

			int x = m_centered ? Math.Max(0, (ClientSize.Width - total) / 2) : 0;
			int count = m_segments.Count;
			for (int i = 0; i < count; ++i)
			{
				Segment segment = m_segments[i];
				segment.Index = i;
				if (count == 1) segment.Position = SegmentPosition.Single;
				else if (i == 0) segment.Position = SegmentPosition.First;
				else if (i == count - 1) segment.Position = SegmentPosition.Last;
				else segment.Position = SegmentPosition.Middle;
				segment.SetBounds(new Rectangle(x, 0, segment.Width, ClientSize.Height));
				x += segment.Width;
			}
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			PerformSegmentLayout();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			PerformSegmentLayout();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (Segment segment in m_segments)
			{
				SegmentState state = SegmentState.Normal;
				if (segment.Selected)
					state = SegmentState.Selected;
				else if (segment == m_pressedSegment && segment.Enabled && Enabled)
					state = SegmentState.Pressed;
				else if (segment == m_hotSegment && segment.Enabled && Enabled)
					state = SegmentState.Hot;
				segment.DoPaint(e, state);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Segment hot = FindSegmentAt(e.Location);
			if (hot != m_hotSegment)
			{
				m_hotSegment = hot;
				m_toolTip.SetToolTip(this, hot == null ? null : hot.ToolTip);
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_hotSegment = null;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
			{
				m_pressedSegment = FindSegmentAt(e.Location);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Segment pressed = m_pressedSegment;
			m_pressedSegment = null;
			if (e.Button == MouseButtons.Left && pressed != null && pressed.Enabled && pressed == FindSegmentAt(e.Location))
				pressed.Selected = true;
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_toolTip.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Paints the background and frame of a segment for its state, position and the owner's
	/// border style.
	/// </summary>
	internal class SegmentControlRenderer
	{
		public static readonly SegmentControlRenderer Instance = new SegmentControlRenderer();

		private const int Radius = 3;

		public void RenderBackground(Graphics g, Segment segment, SegmentState state)
		{
			Rectangle bounds = segment.Bounds;
			bounds.Width -= 1;
			bounds.Height -= 1;
			if (bounds.Width <= 0 || bounds.Height <= 0)
				return;

			Color fill;
			switch (state)
			{
				case SegmentState.Selected: fill = SystemColors.ControlDark; break;
				case SegmentState.Pressed: fill = SystemColors.ControlDark; break;
				case SegmentState.Hot: fill = SystemColors.ControlLight; break;
				default: fill = SystemColors.Control; break;
			}

			bool rounded = segment.BorderStyle == SegmentBorderStyle.Rounded;
			using (var path = CreatePath(bounds, rounded ? segment.Position : SegmentPosition.Middle))
			{
				using (var brush = new SolidBrush(fill))
					g.FillPath(brush, path);
				if (segment.BorderStyle != SegmentBorderStyle.None)
				{
					using (var pen = new Pen(SystemColors.ControlDarkDark))
						g.DrawPath(pen, path);
				}
			}
		}

		private static System.Drawing.Drawing2D.GraphicsPath CreatePath(Rectangle r, SegmentPosition position)
		{
			var path = new System.Drawing.Drawing2D.GraphicsPath();
			bool roundLeft = position == SegmentPosition.First || position == SegmentPosition.Single;
			bool roundRight = position == SegmentPosition.Last || position == SegmentPosition.Single;
			int d = Radius * 2;
			if (roundLeft)
				path.AddArc(r.Left, r.Top, d, d, 180, 90);
			else
				path.AddLine(r.Left, r.Top, r.Left, r.Top);
			if (roundRight)
			{
				path.AddArc(r.Right - d, r.Top, d, d, 270, 90);
				path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
			}
			else
			{
				path.AddLine(r.Right, r.Top, r.Right, r.Bottom);
			}
			if (roundLeft)
				path.AddArc(r.Left, r.Bottom - d, d, d, 90, 90);
			else
				path.AddLine(r.Left, r.Bottom, r.Left, r.Bottom);
			path.CloseFigure();
			return path;
		}
	}
}
