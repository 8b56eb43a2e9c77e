/*
 * Drives an interactive measurement on a viewer and computes the measured values. A press starts a
 * figure at the click point. Moving or releasing updates the end, and the subclass decides when a
 * point-by-point measure is done. The start and current end are also kept as image-data
 * coordinates, so the figure can be re-placed when the 3D position changes. The static helpers map
 * a figure's viewer points back to image coordinates, compute a length, polygon area or volume in
 * micrometre units, and write the formatted value into the figure text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.preview;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point2D = calnera.objectstore.geometry.Point2D;
using calnera.objectstore.regionmask;
using calnera.analysis.ui.drawing;
using calnera.analysis.ui.figures;
using calnera.analysis.ui.utils;
// using calnera.analysis.ui.wpf.utils; (no such namespace; nothing of it is used here)
using calnera.units;


namespace calnera.analysis.ui.wpf.tools {

    public abstract class MeasureAnalysisToolBase<ToolAdapterType> : AnalysisToolBase<ToolAdapterType> where ToolAdapterType : ToolModelBase {

        /// <summary>
        /// Image-space coordinates of the start (index 0, set in InitMeasure) and of the latest end
        /// (index 1, set in UpdateMeasure). An entry is null until it is set, or when its viewer
        /// location maps to no image data.
        /// </summary>
        private ImageDataCoordinates? [] m_measureCoordinates = new ImageDataCoordinates?[2];
        /// <summary>
        /// Viewer location of the most recent accepted press; HandleMouseMove measures drag
        /// distance from it.
        /// </summary>
        protected Point m_mouseDownPosition;

        /// <summary>
        /// Asked on each release in Point mode; returning true ends the measure through
        /// FinishMeasure.
        /// </summary>
        protected abstract bool PointModeFinished();
        protected abstract void FinishMeasure(MouseEventArgs e);
        protected abstract void CleanupFigure();

        /// <summary>
        /// Null whenever Figure is not a MeasureFigure; the move and release handlers do nothing in
        /// that case.
        /// </summary>
        protected MeasureFigure MeasureFigure { get { return Figure as MeasureFigure; } }
        protected Point[] FigurePoints { get { return MeasureFigure.Points; } }
        protected Point FirstPoint { get { return MeasureFigure.FirstPoint; } }
        protected Point LastPoint { get { return MeasureFigure.LastPoint; } }

        /// <summary>
        /// Only the left button starts, drags or ends a measure, unless a subclass widens this.
        /// </summary>
        protected virtual bool IsButtonAllowed(MouseButtons button) {
            return button == MouseButtons.Left;
        }

        /// <summary>
        /// Re-projects the stored image coordinates to viewer locations after the 3D position
        /// changes. Ends with no coordinate or no viewer location are dropped, so the figure can
        /// end up with zero, one or two points.
        /// </summary>
        protected override void ViewerContext_OnPosition3DChanged(object sender, EventArgs e) {
            if (MeasureFigure != null) {
                MeasureFigure.Points = m_measureCoordinates
                    .Select(c => c.HasValue ? m_viewerAdapter.GetViewerLocation(c.Value) : null)
                    .Where(p => p.HasValue)
                    .Select(p => p.Value)
                    .ToArray();
            }
        }

        /// <summary>
        /// A press is ignored until the tool model, feedback layer and view model all exist and the
        /// button is allowed.
        /// </summary>
        protected override void HandleMouseDown(object sender, MouseEventArgs e)
        {
            if(ToolModel == null)
            {
                return;
            }
            if(FeedbackLayer == null)
            {
                return;
            }
            if(ViewModel == null)
            {
                return;
            }
            if(!IsButtonAllowed(e.Button))
            {
                return;
            }
            // Only Init mode starts a new measure; in Point or Drag mode a press just becomes the
            // new reference for drag detection.
            if(m_mode == ToolMode.Init)
            {
                InitMeasure(e);
            }
            m_mouseDownPosition = e.Location;
        }

        protected override void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if(MeasureFigure == null)
            {
                return;
            }
            // Switches to Drag once the pointer moves more than MinDragDistance from the press
            // with an allowed button held. Example: a press at (10,10) and a move to (20,10) give
            // distance 10, which is a drag if MinDragDistance is below 10.
            if(m_mode != ToolMode.Drag && IsButtonAllowed(e.Button) && DrawingUtils.Distance(m_mouseDownPosition, e.Location) > MinDragDistance)
            {
                m_mode = ToolMode.Drag;
            }
            // In Init mode without a drag, the figure stays on its two equal start points.
            if(m_mode != ToolMode.Init)
            {
                UpdateMeasure(e, true);
            }
        }

        protected override void HandleMouseUp(object sender, MouseEventArgs e)
        {
            if(MeasureFigure == null)
            {
                return;
            }
            if(!IsButtonAllowed(e.Button))
            {
                return;
            }
            // The end coordinate is refreshed before the mode decision, so FinishMeasure sees the
            // release location.
            UpdateMeasure(e, false);
            switch(m_mode)
            {
                // A drag always ends the measure at release.
                case ToolMode.Drag:
                    FinishMeasure(e);
                    return;
                case ToolMode.Point:
                    if(PointModeFinished())
                    {
                        FinishMeasure(e);
                    }
                    break;
                // The first release without a drag switches to Point mode, so later clicks are
                // handled point by point.
                case ToolMode.Init:
                    m_mode = ToolMode.Point;
                    break;
            }
        }

        /// <summary>
        /// The handle size reuses MinDragDistance, matching the drag threshold.
        /// </summary>
        protected override Figure CreateFigure() {
            return new MeasureFigure
            {
                ForegroundColor = DefaultOutlineColor,
                BackgroundColor = DefaultFillColor,
                LineWidth = 2.0f,
                HandleSize = new HandleSize(MinDragDistance)
            };
        }

        /// <summary>
        /// Stores the start coordinate and puts both figure points on the click, so the line starts
        /// with zero length, then redraws the feedback layer.
        /// </summary>
        protected virtual void InitMeasure(MouseEventArgs e)
        {
            m_measureCoordinates[0] = m_viewerAdapter.GetImageDataLocation(e.X, e.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation);
            MeasureFigure.Points = new Point[] { e.Location, e.Location };
            MeasureFigure.Visible = true;
            FeedbackLayer.update();
        }

        /// <summary>
        /// Records the end coordinate, text position and viewer bounds; the figure points
        /// themselves are left to subclasses and the static helpers.
        /// </summary>
        protected virtual void UpdateMeasure(MouseEventArgs e, bool inMotion)
        {
            m_measureCoordinates[1] = m_viewerAdapter.GetImageDataLocation(e.X, e.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation);
            MeasureFigure.TextPosition = e.Location;
            MeasureFigure.ViewBounds = m_viewerContext.getViewerBounds();
            FeedbackLayer.update();
        }

        public static void AddPointToFigure(MeasureFigure figure, Point point) {
            // Appends by assigning a new array one element longer.
            figure.Points = figure.Points.Concat(new Point[] { point }).ToArray();
        }

        public static void ReplaceLastPointOfFigure(MeasureFigure figure, Point point) {
            // Keeps the first PointCount - 1 points and appends the new one; with two points the
            // result is {first, point}.
            figure.Points = figure.Points.Take(figure.PointCount - 1).Concat(new Point[] { point }).ToArray();
        }

        /// <summary>
        /// Clamps the line length to [minimum, maximum] by scaling the end point along the line
        /// from the start. It then labels the line either in pixels or as a micrometre length.
        /// </summary>
        public static void UpdateLineMeasureFigure(MeasureFigure figure, IPreviewAdapter viewerAdapter, double minimum = 0.0, double maximum = double.PositiveInfinity, double pixelSize = 1.0, bool showAsVoxels = false) {
            if (figure == null || viewerAdapter == null) {
                return;
            }

            double currentLength = CalculateLengthInMicroMeters(figure, viewerAdapter);
            // A length of zero also results when either end maps to no image data, and the figure
            // is then hidden.
            if (currentLength <= 0) {
                figure.Visible = false;
                return;
            }
            
            figure.Visible = true;

            // Example: currentLength 50 and maximum 20 give newLength 20 and ratio 0.4, so start
            // (0,0) and end (100,0) become end (40,0); the int casts truncate toward zero.
            double newLength = Math.Max(minimum, Math.Min(maximum, currentLength));
            if (newLength != currentLength) {
                Point start = figure.FirstPoint;
                Point end = figure.LastPoint;

                double dx = end.X - start.X;
                double dy = end.Y - start.Y;
                double ratio = newLength / currentLength;
                Point newEnd = new Point(start.X + (int)(dx * ratio), start.Y + (int)(dy * ratio));
                ReplaceLastPointOfFigure(figure, newEnd);
            }

            if (newLength > 0.0) {
                if (showAsVoxels) {
                    // Rounded up to a whole count: 10.2 µm with pixelSize 2 gives Ceiling(5.1) = 6
                    // px.
                    int voxelLength = (int)Math.Ceiling(newLength / pixelSize);
                    figure.Text = $"{voxelLength} px";
                } else {
                    UnitValue unitValue = Length.Micrometers(newLength).AsUnitValue();
                    figure.Text = unitValue.GetFormatedStringValue("0.##");
                }
            } else {
                figure.Text = string.Empty;
            }
        }

        public static double CalculateLengthInMicroMeters(MeasureFigure figure, IPreviewAdapter viewerAdapter) {
            return CalculateLengthInMicroMeters(viewerAdapter.GetImageDataLocation(figure.FirstPoint.X, figure.FirstPoint.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation),
                                                viewerAdapter.GetImageDataLocation(figure.LastPoint.X, figure.LastPoint.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation));
        }

        /// <summary>
        /// Euclidean distance in physical units, scaling each axis difference by the start image's
        /// pixel size. Example: differences (3,4,0) at pixel size 1 give 5. Returns 0 when either
        /// end is missing.
        /// </summary>
        public static double CalculateLengthInMicroMeters(ImageDataCoordinates? start, ImageDataCoordinates? end) {
            if (!start.HasValue || !end.HasValue) {
                return 0.0;
            }

            PixelSize pixelSize = start.Value.Image.PixelSize;

            double dx = Math.Abs(end.Value.X - start.Value.X) * pixelSize.X;
            double dy = Math.Abs(end.Value.Y - start.Value.Y) * pixelSize.Y;
            double dz = Math.Abs(end.Value.Z - start.Value.Z) * pixelSize.Z;

            return Math.Sqrt(dx * dx + dy * dy + dz * dz); ;
        }

        /// <summary>
        /// The text is empty for a non-positive area, which includes fewer than three resolved
        /// points.
        /// </summary>
        public static void UpdateAreaMeasureFigure(MeasureFigure figure, IPreviewAdapter viewerAdapter) {
            if (figure == null || viewerAdapter == null) {
                return;
            }
            double area = CalculateAreaInSquareMicroMeters(figure, viewerAdapter);
            if (area > 0.0) {
                UnitValue unitValue = Area.SquareMicroMeters(area).AsUnitValue();
                figure.Text = unitValue.GetFormatedStringValue("0.###");
            } else {
                figure.Text = string.Empty;
            }
        }

        public static double CalculateAreaInSquareMicroMeters(MeasureFigure figure, IPreviewAdapter viewerAdapter) {
            // Points with no image data are dropped, so the polygon can have fewer vertices than
            // the figure.
            return CalculateAreaInSquareMicroMeters(viewerAdapter, figure.Points
                .Select(p => viewerAdapter.GetImageDataLocation(p.X, p.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation))
                .Where(p => p.HasValue)
                .Select(p => p.Value)
                .ToArray());
        }

        /// <summary>
        /// Area of a polygon given in image coordinates. The count must be at least three, so a
        /// triangle is measured. In 3D the points are projected onto the polygon's own plane before
        /// rasterizing.
        /// </summary>
        public static double CalculateAreaInSquareMicroMeters(IPreviewAdapter viewerAdapter, IList<ImageDataCoordinates> positions) {
            if (positions.Count < 3) {
                return 0.0;
            }
            // In 2D the polygon is the X/Y of each position, and Z is ignored.
            List<Point2D> points = null;
            if (viewerAdapter.Is2D) {
                points = positions.Select(p => new Point2D(p.X, p.Y)).ToList();
            } else {
                // Repeated neighbouring positions are removed first, so no edge has zero length
                // when its direction is taken.
                positions = Trim(positions);
                if (positions.Count < 3) {
                    return 0.0;
                }
                // The normal is summed from the cross products of successive edge directions. The
                // walk starts with the closing edge from the second-last to the last point, so
                // every corner of the closed polygon contributes once.
                Vector3D normal = Vector3D.Zero;
                Vector3D previous = ToVector(positions[positions.Count - 1]);
                Vector3D direction = (previous - ToVector(positions[positions.Count - 2])).UnitVector;
                foreach (Vector3D current in positions.Select(ToVector)) {
                    Vector3D nextDirection = (current - previous).UnitVector;
                    normal += Vector3D.CrossProduct(direction, nextDirection);
                    previous = current;
                    direction = nextDirection;
                }

                // Collinear points sum to a zero normal, and Forward is used instead.
                if (normal.IsZero) {
                    normal = Vector3D.Forward;
                } else {
                    normal = normal.UnitVector;
                }

                Vector3D xAxis = Vector3D.Right;
                // The in-plane axis is crossed with Up unless the normal is nearly parallel to Up
                // (|dot| >= 0.9). In that case Right is used, so the cross product never nears
                // zero.
                if (Math.Abs(Vector3D.ScalarProduct(Vector3D.Up, normal)) < 0.9) {
                    xAxis = Vector3D.CrossProduct(Vector3D.Up, normal);
                } else {
                    xAxis = Vector3D.CrossProduct(Vector3D.Right, normal);
                }

                Vector3D yAxis = Vector3D.CrossProduct(normal, xAxis);
                // Each position is projected onto the two in-plane axes and rounded to integers
                // before rasterizing.
                points = positions.Select(ToVector).Select(p => new Point2D((int)Math.Round(Vector3D.ScalarProduct(xAxis, p)), (int)Math.Round(Vector3D.ScalarProduct(yAxis, p)))).ToList();
            }
            if (points == null || points.Count < 3) {
                return 0.0;
            }
            Polygon polygon = calnera.objectstore.geometry.PolygonValidator.CreatePolygon(points, null);
            // Area is the voxel count of the rasterized polygon times the X·Y pixel size; for
            // example, 100 voxels at 0.5 µm pixels give 25 µm².
            double voxelCount = new PolygonRegionMaskBuilder().GetRegionMask(polygon).GetVoxelCount();
            PixelSize pixelSize = positions[0].Image.PixelSize;
            return (Math.Abs(voxelCount) * pixelSize.X * pixelSize.Y);
        }

        /// <summary>
        /// Drops each position equal to the one before it, and the first is compared with the last,
        /// so a closing repeat is dropped too. Example: A,B,B,C starts with previous C, adds A and
        /// B, skips the second B and adds C, giving A,B,C.
        /// </summary>
        private static IList<ImageDataCoordinates> Trim(IList<ImageDataCoordinates> positions) {
            List<ImageDataCoordinates> result = new List<ImageDataCoordinates>();
            ImageDataCoordinates previous = positions[positions.Count - 1];
            foreach (ImageDataCoordinates current in positions) {
                if (previous.X != current.X || previous.Y != current.Y || previous.Z != current.Z) {
                    result.Add(current);
                    previous = current;
                }
            }
            return result;
        }

        private static Vector3D ToVector(ImageDataCoordinates p) {
            return new Vector3D(p.X, p.Y, p.Z);
        }

        public static void UpdateVolumeMeasureFigure(MeasureFigure figure, IPreviewAdapter viewerAdapter) {
            if (figure == null || viewerAdapter == null) {
                return;
            }

            // The text is empty when either end has no image data or the figure has fewer than two
            // points.
            double volume = CalculateVolumeInCubicMicroMeters(figure, viewerAdapter);
            if (volume > 0.0) {
                UnitValue unitValue = Volume.CubicMicroMeters(volume).AsUnitValue();
                figure.Text = unitValue.GetFormatedStringValue("0.####");
            }
            else {
                figure.Text = string.Empty;
            }
        }

        public static double CalculateVolumeInCubicMicroMeters(MeasureFigure figure, IPreviewAdapter viewerAdapter) {
            // The first and last figure points serve as opposite ends of the measured extent.
            if (figure.Points.Length < 2) {
                return 0;
            }

            return CalculateVolumeInCubicMicroMeters(
                viewerAdapter,
                viewerAdapter.GetImageDataLocation(figure.FirstPoint.X, figure.FirstPoint.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation),
                viewerAdapter.GetImageDataLocation(figure.LastPoint.X, figure.LastPoint.Y, ImageDataLocationStrategy.getCoordinatesFromViewerLocation));
        }

        public static double CalculateVolumeInCubicMicroMeters(IPreviewAdapter viewerAdapter, ImageDataCoordinates? start, ImageDataCoordinates? end) {
            if (!start.HasValue || !end.HasValue) {
                return 0.0;
            }

            PixelSize pixelSize = start.Value.Image.PixelSize;

            // In 2D this is an ellipsoid volume π·a·b·c/6, with the X and Y extents as diameters
            // and the smaller of the two as the third; extents 4 and 2 give π·4·2·2/6 ≈ 16.76.
            if (viewerAdapter.Is2D) {
                double dx = Math.Abs(end.Value.X - start.Value.X) * pixelSize.X;
                double dy = Math.Abs(end.Value.Y - start.Value.Y) * pixelSize.Y;
                double dz = Math.Min(dx, dy);
                return Math.PI * dx * dy * dz / 6.0;
            }
            else {
                double dx = Math.Abs(end.Value.X - start.Value.X) * pixelSize.X;
                double dy = Math.Abs(end.Value.Y - start.Value.Y) * pixelSize.Y;
                double dz = Math.Abs(end.Value.Z - start.Value.Z) * pixelSize.Z;
                // In 3D the end-to-end distance is the diameter of a sphere, giving π·d³/6.
                double one = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                return Math.PI * one * one * one / 6.0;
            }
        }
    }

}
