using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.SplitControl {
	/// <summary>
	/// A cell of a SplitControl that holds a sub view.
	/// </summary>
	public interface ISubViewContainer {
		int Id { get; }
		bool Selected { get; set; }
		Control.ControlCollection Controls { get; }
	}

	/// <summary>
	/// One selectable panel in the grid of a SplitControl. Id is its index at creation; a click or
	/// focus inside the panel selects it while focus tracking is on.
	/// </summary>
	[ToolboxItem(false)]
	public class SubPanel : Panel, ISubViewContainer {
		public delegate void SubPanelEventHandler(SubPanel sender);

		public event SubPanelEventHandler SubPanelSelectedEvent;
		public event SubPanelEventHandler SubPanelDeselectedEvent;

		public SubPanel(int id) {
			m_id = id;
			DoubleBuffered = true;
			Padding = new Padding(SelectionBorderWidth);
		}

		public int Id {
			get { return m_id; }
		}

		public int Row { get; set; }

		public int Column { get; set; }

		public bool UseFocusTracking { get; set; }

		public bool SelectionBorderVisible {
			get { return m_selectionBorderVisible; }
			set {
				if (m_selectionBorderVisible == value) return;
				m_selectionBorderVisible = value;
				Invalidate();
			}
		}

		public bool Selected {
			get { return m_selected; }
			set {
				if (m_selected == value) return;
				m_selected = value;
				Invalidate();
				if (m_selected) {
					if (SubPanelSelectedEvent != null) SubPanelSelectedEvent(this);
				}
				else {
					if (SubPanelDeselectedEvent != null) SubPanelDeselectedEvent(this);
				}
			}
		}

		protected override void OnControlAdded(ControlEventArgs e) {
			base.OnControlAdded(e);
			e.Control.MouseDown += HandleChildMouseDown;
		}

		protected override void OnControlRemoved(ControlEventArgs e) {
			e.Control.MouseDown -= HandleChildMouseDown;
			base.OnControlRemoved(e);
		}

		private void HandleChildMouseDown(object sender, MouseEventArgs e) {
			if (UseFocusTracking) Selected = true;
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			if (UseFocusTracking) Selected = true;
			base.OnMouseDown(e);
		}

		protected override void OnEnter(EventArgs e) {
			if (UseFocusTracking) Selected = true;
			base.OnEnter(e);
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (m_selected && m_selectionBorderVisible) {
				using (Pen pen = new Pen(SystemColors.Highlight, SelectionBorderWidth)) {
					Rectangle r = ClientRectangle;
					r.Inflate(-SelectionBorderWidth / 2 - 1, -SelectionBorderWidth / 2 - 1);
					e.Graphics.DrawRectangle(pen, r);
				}
			}
		}

		private const int SelectionBorderWidth = 2;
		private readonly int m_id;
		private bool m_selected;
		private bool m_selectionBorderVisible = true;
	}
}
