/*
 * Zooms the hosted picker to fit once the panel loads and again from a click handler, both through
 * one ZoomToFit method. PanningScrollViewer adds middle-button drag panning. A press records the
 * pointer position and scroll offsets and captures the mouse, each move scrolls to those offsets
 * minus the drag distance, and a release or lost capture ends the pan and clears the cursor.
 */
using Vision.Wpf.Controls;
using System;
using System.Windows;

namespace WellPicker.Controls
{
    /// <summary>
    /// Represents the well picker panel.
    /// </summary>
    public partial class WellPickerPanel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WellPickerPanel"/> class.
        /// </summary>
        public WellPickerPanel()
        {
            InitializeComponent();
            Loaded += WellPickerControl_Loaded;
        }

        void WellPickerControl_Loaded(
            object sender,
            EventArgs e)
        {
            ZoomToFit();
        }

        void ZoomToFit()
        {
            WellPicker.ZoomToFit();
        }

        void ZoomToFit_Click(
            object sender,
            RoutedEventArgs e)
        {
            ZoomToFit();
        }
    }

	class PanningScrollViewer : System.Windows.Controls.ScrollViewer
	{
		bool m_isPanning;
		System.Windows.Point m_mouseDownPos;
		/// <summary>
		/// Offsets at the press; each move computes its target from this fixed origin rather than
		/// adding up small steps.
		/// </summary>
		System.Windows.Point m_scroolbarOffset;

		public PanningScrollViewer() :
			base()
		{
			m_isPanning = false;
			m_mouseDownPos = new System.Windows.Point();
		}

		protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs args)
		{
			if (args.MiddleButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				m_isPanning = true;
				m_mouseDownPos = args.GetPosition(this);
				m_scroolbarOffset = new System.Windows.Point(this.HorizontalOffset, this.VerticalOffset);
				this.Cursor = System.Windows.Input.Cursors.ScrollAll;
				// Capture keeps move and up events arriving while the pointer is dragged outside
				// the viewer.
				this.CaptureMouse();
				args.Handled = true;
			}

			// Only middle-button presses are consumed here; other presses fall through to normal
			// ScrollViewer handling.
			if (!args.Handled)
				base.OnPreviewMouseDown(args);
		}

		protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs args)
		{
			if (m_isPanning)
			{
				m_isPanning = false;
				this.Cursor = null;
				args.Handled = true;
			}

			if (this.IsMouseCaptured)
			{
				this.ReleaseMouseCapture();
				args.Handled = true;
			}

			if (!args.Handled)
				base.OnPreviewMouseUp(args);
		}

		protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs args)
		{
			if (m_isPanning && this.IsMouseCaptured)
			{
				System.Windows.Vector diff = args.GetPosition(this) - m_mouseDownPos;
				// Example: offsets (100,50), press at (200,200), pointer now at (230,190) gives
				// diff (30,-10) and scrolls to (70,60), so the content follows the pointer.
				System.Windows.Point scrollValue = m_scroolbarOffset - diff;

				this.ScrollToHorizontalOffset(scrollValue.X);
				this.ScrollToVerticalOffset(scrollValue.Y);
				args.Handled = true;
			}

			if (!args.Handled)
				base.OnPreviewMouseMove(args);
		}

		protected override void OnLostMouseCapture(System.Windows.Input.MouseEventArgs args)
		{
			// Capture can be lost without a mouse up, so the pan state is cleared here as well.
			if (m_isPanning)
			{
				m_isPanning = false;
				this.Cursor = null;
			}
			
			base.OnLostMouseCapture(args);
		}
	}
}
