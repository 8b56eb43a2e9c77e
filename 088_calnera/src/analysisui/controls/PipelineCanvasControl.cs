/*
 * Paints the strip of a pipeline view that holds the connection lines. Each paint fills the
 * invalidated area with the system control color. When the owning PipelineControl has an open
 * pipeline, it gets a connection layout from that owner and passes the drawing to
 * PipelineConnectionRenderer.
 */
using System.Windows.Forms;
using System.Drawing;
using calnera.analysis.core;
// using calnera.analysis.ui.Base; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.Tools; (no such namespace; nothing of it is used here)
using calnera.analysis.ui;
using Timer = System.Windows.Forms.Timer;


namespace calnera.analysisui.controls
{
	internal class PipelineCanvasControl : Control
	{
		#region construction

		private readonly PipelineControl m_parent;

		public PipelineCanvasControl(PipelineControl parent)
		{
            m_parent = parent;
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
			Padding = new Padding(0);
			Margin = new Padding(0);
		}

		#endregion

		/// <summary>
		/// Left empty because OnPaint fills the clip rectangle itself, so a separate background
		/// erase is not needed.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.FillRectangle(SystemBrushes.Control, e.ClipRectangle);

            if (m_parent.Pipeline == null || m_parent.Pipeline.IsClosed)
                return;

            PipelineConnectionLayout layout = m_parent.GetConnectionLayout();
            // The renderer subtracts this control's Location from each part's Bounds, which moves
            // those bounds into this control's own coordinates.
            PipelineConnectionRenderer.PaintConnections(e.Graphics, DisplayRectangle, Location, m_parent, layout);
		}
    }
}
