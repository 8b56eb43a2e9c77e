/*
 * Draws a black insertion marker, 200 by 6 pixels unless resized: a horizontal bar inset from
 * every edge, with paired vertical lines at each end acting as end caps.
 */
using System.Windows.Forms;
using System.Drawing;

namespace calnera.analysisui.controls
{
	[System.ComponentModel.DesignerCategory("Generic")]
	internal class PipelineControlInsertMark : Control
	{
		public PipelineControlInsertMark()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
			Size = new Size(200, 6);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The bar leaves a one-pixel column at each side and a two-pixel band at the top and
			// bottom. The end lines then fill part of those margins.
			e.Graphics.FillRectangle(Brushes.Black, new Rectangle(1, 2, Width - 2, Height - 4));
			e.Graphics.DrawLine(Pens.Black, 1, 0, 1, Height);
			e.Graphics.DrawLine(Pens.Black, 2, 1, 2, Height - 2);
			e.Graphics.DrawLine(Pens.Black, Width - 2, 0, Width - 2, Height);
			e.Graphics.DrawLine(Pens.Black, Width - 3, 1, Width - 3, Height - 2);
		}
	}
}
