/*
 * Draws the selected track over the transformation preview as a polyline through its points in
 * stored order. The point whose time equals the preview frame is marked with a circle. Every point
 * is offset by the shift that the correction applies at the preview frame, so the drawing follows
 * the corrected preview. Nothing is drawn without a preview range or with fewer than two points.
 */
using calnera.data.transformation.control.interaction;
using projection;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.data.transformation.geometry
{
	class DriftCorrectionTransformationFigure : DataTransformationConfigurationFigure
	{
		public TrackStackData Track;

		public TripletBool Corrections;

		public TripletInt Shift;

		private TripletInt determineShift()
		{
			// Without a shown projection, points are drawn unshifted.
			if (m_previewRange == null || !m_showProjection)
			{
				return new TripletInt(0, 0, 0);
			}

			return DriftCorrectionTransformation.determineShift(Track, m_previewRange.PreviewFrame, Corrections);
		}

		protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
		{
			base.paintFigure(graphics, clipRectangle);

			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			if (m_previewRange == null)
			{
				return;
			}

			if (Track == null || Track.StackCoordinates.Length < 2)
			{
				return;
			}

			// Must be set before transformToPoint runs, because every point adds it.
			Shift = determineShift();

			StackCoordinate currentCoord = Track.StackCoordinates[0];

			Point currentPoint = transformToPoint(currentCoord);

			Point? extraPoint = null;

			if (currentCoord.T == m_previewRange.PreviewFrame)
			{
				extraPoint = currentPoint;
			}

			for (int i = 1; i < Track.StackCoordinates.Length; i++)
			{
				StackCoordinate nextCoord = Track.StackCoordinates[i];

				Point nextPoint = transformToPoint(nextCoord);

				drawLine(graphics, clipRectangle, currentPoint, nextPoint);

				currentCoord = nextCoord;
				currentPoint = nextPoint;

				if (currentCoord.T == m_previewRange.PreviewFrame)
				{
					extraPoint = currentPoint;
				}
			}

			if (extraPoint.HasValue)
			{
				drawCircle(graphics, clipRectangle, new Rectangle(extraPoint.Value.X - 5, extraPoint.Value.Y - 5, 10, 10));
			}
		}

		private Point transformToPoint(StackCoordinate coord)
		{
			double x = 0, y = 0;

			// Picks the two coordinates visible in the current projection, each plus its shift
			// component; YZ, for example, uses Y horizontally and Z vertically.
			switch (m_previewRange.ProjectionAxis)
			{
				case ProjectionAxis.XY:
					{
						x = coord.X + Shift.X;
						y = coord.Y + Shift.Y;
						break;
					}
				case ProjectionAxis.XZ:
					{
						x = coord.X + Shift.X;
						y = coord.Z + Shift.Z;
						break;
					}
				case ProjectionAxis.YZ:
					{
						x = coord.Y + Shift.Y;
						y = coord.Z + Shift.Z;
						break;
					}
			}

			x = transformFromDataX(x);
			y = transformFromDataY(y);

			return new Point((int)x, (int)y);
		}
	}
}
