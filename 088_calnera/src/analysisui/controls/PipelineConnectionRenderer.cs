/*
 * Draws the connections between pipeline operations as colored, lane-routed lines beside the
 * operation controls and measures the margin those lanes need. MeasureLayout sizes the padding
 * from the layout's highest lane number. PaintConnections then draws a rail down the first-to-last
 * parts and, for each connection, a four-point path from the source's bottom to the target's top.
 * PaintArrow marks both ends of each path. In a two-sided layout, even lane numbers route on the
 * right and odd ones on the left, and the padding and lane offsets follow the same split.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
// using calnera.analysis.ui.DragAndDrop; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.Base; (no such namespace; nothing of it is used here)
using calnera.analysis.ui;
using calnera.analysis.core;

namespace calnera.analysisui.controls
{
	static internal class PipelineConnectionRenderer
	{
		const int DefaultDY = 8;
		const int PaddingX = 1;
		const int ArrowWidth = 10;
		const int ArrowWidth2 = 5;
		const float penWidth = 2f;

		/// <summary>
		/// Connection colors are picked by target index modulo the array length, so connections
		/// into the same operation share a color.
		/// </summary>
		static Color[] Colors = new Color[] { Color.FromArgb(232, 163, 78), Color.FromArgb(236, 112, 20), Color.FromArgb(232, 222, 109)};

		/// <summary>
		/// A negative MaxLine, or a null layout, means there are no lanes and gives zero padding.
		/// Single-sided with MaxLine 3 gives a right padding of 10+1+5*3+2+1 = 29. Two-sided with
		/// MaxLine 5 uses lane 5/2 = 2, so both sides get 10+1+10+2+1 = 24.
		/// </summary>
		public static Padding MeasureLayout(PipelineConnectionLayout layout)
		{
			int penWidthPixels = (int)penWidth;
			
            Padding pad = new Padding(0);
            if (layout != null && layout.MaxLine >= 0)
            {
                if (layout.SingleSide)
                {
                    int line = layout.MaxLine;
                    pad.Right = ArrowWidth + PaddingX + ArrowWidth2 * line + penWidthPixels + PaddingX;
                }
                else
                {
                    int line = layout.MaxLine / 2;
                    pad.Right = ArrowWidth + PaddingX + ArrowWidth2 * line + penWidthPixels + PaddingX;
                    pad.Left = ArrowWidth + PaddingX + ArrowWidth2 * line + penWidthPixels + PaddingX;
                }
            }

            return pad;
		}

		/// <summary>
		/// Returns without drawing when the pipeline, the layout or its connection list is null, or
		/// when the pipeline is empty. Connections whose parts are not found are skipped.
		/// </summary>
		public static void PaintConnections(Graphics graphics, Rectangle clipRectangle, Point offset, PipelineControl pipelineControl, PipelineConnectionLayout layout)
		{
			
			Pipeline pipeline = pipelineControl.Pipeline;
			if (pipeline == null || layout == null || layout.Connections == null || pipeline.Count == 0)
				return;

            IOperationViewPart firstPart = pipelineControl.FindPipelinePart(pipeline[0]);
            IOperationViewPart lastPart = pipelineControl.FindPipelinePart(pipeline[pipeline.Count - 1]);

            if (firstPart != null && lastPart != null)
            {
                Rectangle firstRect = firstPart.ViewPartControl.Bounds;
                Rectangle lastRect = lastPart.ViewPartControl.Bounds;
                firstRect.Offset(-offset.X, -offset.Y);
                lastRect.Offset(-offset.X, -offset.Y);

                // The rail runs from the top-right of the first part to the bottom-right of the
                // last part. A matching rail on the left edge is drawn only for two-sided layouts.
                graphics.DrawLine(SystemPens.ControlDark, firstRect.Right, firstRect.Top, lastRect.Right, lastRect.Bottom);
                if (!layout.SingleSide)
                    graphics.DrawLine(SystemPens.ControlDark, firstRect.Left - 1, firstRect.Top, lastRect.Left - 1, lastRect.Bottom);
            }
			
			foreach (PipelineConnection pipelineConnection in layout.Connections)
			{
				// FromIdx and ToIdx are positions in the pipeline, so they must lie within 0 to
				// Count-1.
				OperationAdapter adapterFrom = pipeline[pipelineConnection.FromIdx];
				OperationAdapter adapterTo = pipeline[pipelineConnection.ToIdx];

                IOperationViewPart partFrom = pipelineControl.FindPipelinePart(adapterFrom);
                IOperationViewPart partTo = pipelineControl.FindPipelinePart(adapterTo);

                if (partFrom != null && partTo != null)
                {
                    Rectangle rectangleFrom = partFrom.ViewPartControl.Bounds;
                    Rectangle rectangleTo = partTo.ViewPartControl.Bounds;
                    rectangleFrom.Offset(-offset.X, -offset.Y);
                    rectangleTo.Offset(-offset.X, -offset.Y);

                    Color color = Colors[pipelineConnection.ToIdx % Colors.Length];

                    Point[] points;

                    int dy = DefaultDY;
                    // The vertical inset is capped at 8 and shrinks for short parts. With a height
                    // of 20 it becomes (20-8)/2 = 6, and with a height of 10 it becomes 1.
                    dy = Math.Min(dy, (rectangleFrom.Height - DefaultDY) / 2);
                    int dy2 = DefaultDY;
                    dy2 = Math.Min(dy2, (rectangleTo.Height - DefaultDY) / 2);

                    // In single-sided layouts every lane goes on the right. Otherwise only even
                    // lane numbers do.
                    if (pipelineConnection.Line % 2 == 0 || layout.SingleSide)
                    {
                        // Two-sided lane 4 maps to right lane 2, so dLeft = 10 + 5*2 = 20 pixels
                        // beyond the right edge.
                        int x = layout.SingleSide ? pipelineConnection.Line : pipelineConnection.Line / 2;
                        int dLeft = ArrowWidth + ArrowWidth2 * x;
                        // The path leaves the source at its bottom minus the inset, goes out to
                        // the lane, runs along the lane to the target's top plus its inset, and
                        // comes back in. The +1 keeps it just outside the control's edge.
                        points = new Point[] { new Point(rectangleFrom.Right + 1, rectangleFrom.Bottom - dy), new Point(rectangleFrom.Right + 1 + dLeft, rectangleFrom.Bottom - dy), new Point(rectangleTo.Right + 1 + dLeft, rectangleTo.Top + dy2), new Point(rectangleTo.Right + 1, rectangleTo.Top + dy2) };
                        using (Pen pen = new Pen(color, penWidth))
                            graphics.DrawLines(pen, points);

                        //--- Paint arrows ---
                        PaintArrow(graphics, points[0].X, points[0].Y, false, true, color, pipelineConnection.FromOutputType);
                        PaintArrow(graphics, points[3].X, points[3].Y, false, false, color, PortType.Normal);
                    }
                    else
                    {
                        // Odd lanes map to left lanes, so lane 3 gives x = 1 and dLeft = 15.
                        int x = (pipelineConnection.Line - 1) / 2;
                        int dLeft = ArrowWidth + ArrowWidth2 * x;
                        points = new Point[] { new Point(rectangleFrom.Left - 1, rectangleFrom.Bottom - dy), new Point(rectangleFrom.Left - 1 - dLeft, rectangleFrom.Bottom - dy), new Point(rectangleTo.Left - 1 - dLeft, rectangleTo.Top + dy2), new Point(rectangleTo.Left - 1, rectangleTo.Top + dy2) };
                        using (Pen pen = new Pen(color, penWidth))
                            graphics.DrawLines(pen, points);

                        //--- Paint arrows ---
                        PaintArrow(graphics, points[0].X, points[0].Y, true, true, color, pipelineConnection.FromOutputType);
                        PaintArrow(graphics, points[3].X, points[3].Y, true, false, color, PortType.Normal);
                    }
                }
			}
		}

		/// <summary>
		/// Any port type other than Normal and Invert draws nothing.
		/// </summary>
		public static void PaintArrow(Graphics graphics, int x, int y, bool left, bool start, Color color, PortType type)
		{
            switch (type)
            {
                case PortType.Normal:
                    using (SolidBrush solidBrush = new SolidBrush(color))
                    {
                        int dx = left ? -4 : 4;
                        int dy = 4;
                        int yOff = 1;
                        Point[] points;
                        if (start)
                            points = new Point[] { new Point(x + dx, y), new Point(x, y + dy), new Point(x, y - dy - yOff), new Point(x + dx, y - yOff) };
                        else
                            points = new Point[] { new Point(x, y), new Point(x + dx, y + dy), new Point(x + dx, y - dy - yOff), new Point(x, y - yOff) };
                        graphics.FillPolygon(solidBrush, points);
                    }
                    break;
                case PortType.Invert:
                    using (SolidBrush brush1 = new SolidBrush(Color.White))
                    {
                        using (SolidBrush brush2 = new SolidBrush(color))
                        {
                            // Invert draws a 7x7 filled circle to the right of x, centered near y,
                            // with a 2x2 white dot near its middle.
                            graphics.FillEllipse(brush2, x - 1, y - 4, 7, 7);
                            graphics.FillRectangle(brush1, x + 2, y - 1, 2, 2);
                        }
                    }
                    break;
            }
		}
	}
}
