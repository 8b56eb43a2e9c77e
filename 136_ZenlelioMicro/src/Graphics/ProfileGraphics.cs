using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represent a profile graphic element
    /// </summary>
    [GraphicElement("ProfileGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayLine")]
    [SimplyConnectedManifold(1)]
    public class ProfileGraphics : PolylineGraphics, IHasChannels, IRenderViewportDependent
    {
        #region Constants
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "ProfileGraphics";
        private const double EllipseRadius = 4.0; //used for drawing the indicator ellispe on the profile when zooming
        #endregion

        #region Fields
        private LineGraphics baseline; //The direction line describing the profile section
        private double minHeight = 20; //The minimal height of the profile
        private double profileHeight = 20; //The profile height
        private double maxHeight = 20; //_maxHeight is set when drawing the graph to a value that allows to see every profile value
        private bool showProfile = true; //default

        private double[][] selectedProfiles; //The selected profiles date for the current image
        private double[][] profiles; //The profiles data for the current image
        private Point[] samplePoints; //The coordinates of the different sample points where there is a profile value
        private List<System.Windows.Media.Brush> profileBrushes; //The brushes use to paint the profile lines
        private static readonly object SelectedProfileLockObject = new object();

        private double currentScale = 1.0; //defines the current zoom for calculating distances between points acccording to the current zoom level
        //required for the indicator dimensions
        private int pixelDistance = 1;

        private double currentProfileMeasurePosition;//defines the position of the current measurements to display on the profile

        private bool showIndicator = true; //by default, it's true

        Point indicationArrowPosition;//defines the position of indication arrow of marker
        private double profileStrokeThickness = 1.0;

        private Brush fixedProfileBrush;
        private bool overrideProfileBrushes = false;
        private Rect lastRotatedRenderViewport = Rect.Empty;
        private Dictionary<int, Rect> viewModelHashToRenderViewportDict = new Dictionary<int, Rect>();
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the baseline of the profile
        /// </summary>
        /// <value>
        /// The base line.
        /// </value>
        public LineGraphics Baseline
        {
            get
            {
                if (baseline == null)
                {
                    baseline = new LineGraphics();
                    baseline.VisibleHandles.Add(3);
                    baseline.VisibleHandles.Add(4);
                    baseline.LineEndStyle = LineEndingsStyle.OpenArrow;
                }
                return baseline;
            }
            set
            {
                if (baseline != value)
                {
                    baseline = value;
                    OnVisualPropertyChanged("BaseLine");
                }
            }
        }

        /// <summary>
        /// Gets or sets the min height of the profile
        /// </summary>
        public double MinHeight
        {
            get
            {
                return minHeight;
            }
            set
            {
                minHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the max height of the profile
        /// </summary>
        public double MaxHeight
        {
            get
            {
                return maxHeight;
            }
            set
            {
                // Setting MaxHeight also moves ProfileHeight, which raises the resize and visual
                // notifications; setting ProfileHeight alone leaves MaxHeight unchanged.
                if (maxHeight != value)
                {
                    maxHeight = value;
                    ProfileHeight = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current profile height (in pixels).
        /// </summary>
        /// <value>
        /// The height of the profile.
        /// </value>
        public double ProfileHeight
        {
            get
            {
                return profileHeight;
            }
            set
            {
                if (profileHeight != value)
                {
                    profileHeight = value;
                    NotifyPropertyChanged(GraphicEditFlags.ResizeOnly.ToString());
                    OnVisualPropertyChanged("ProfileHeight");
                }

            }
        }

        /// <summary>
        /// Gets or sets the profile stroke thickness
        /// </summary>
        /// <value>
        /// The profile stroke thickness.
        /// </value>
        public double ProfileStrokeThickness
        {
            get { return profileStrokeThickness; }
            set
            {
                if (profileStrokeThickness != value)
                {
                    profileStrokeThickness = value;
                    OnVisualPropertyChanged("ProfileStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether render the profile or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show profile]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowProfile
        {
            get
            {
                return showProfile;
            }
            set
            {
                if (showProfile != value)
                {
                    showProfile = value;
                    OnVisualPropertyChanged("ShowProfile");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show the indicator arrow in profile or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show indicator]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowIndicator
        {
            get
            {
                return showIndicator;
            }
            set
            {
                if (showIndicator != value)
                {
                    showIndicator = value;
                    OnVisualPropertyChanged("ShowIndicator");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current profile measure position. (Ratio of th elegth of the line, between 0 and 1) .
        /// </summary>
        /// <value>
        /// The position of the current profile measure.
        /// </value>
        public double CurrentProfileMeasurePosition
        {
            get
            {
                return currentProfileMeasurePosition;
            }
            set
            {
                if (currentProfileMeasurePosition != value)
                {
                    currentProfileMeasurePosition = value;
                    SetIndicationArrowPosition();
                    OnVisualPropertyChanged("CurrentProfileMeasurePosition");
                }
            }
        }

        /// <summary>
        /// Gets or sets the indication arrow position.
        /// </summary>
        /// <value>
        /// The indication arrow position.
        /// </value>
        public Point IndicationArrowPosition
        {
            get
            {
                return indicationArrowPosition;
            }
            set
            {
                if (indicationArrowPosition != value)
                {
                    indicationArrowPosition = value;
                    OnVisualPropertyChanged("IndicationArrowPosition");
                }
            }
        }

        /// <summary>
        /// Gets the geometry of the indication arrow.
        /// </summary>
        /// <returns>The geometry of the ndication arrow</returns>
        public System.Windows.Media.Geometry GetIndicationArrowGeometry()
        {
            SetIndicationArrowPosition();
            Point rotationCenter = indicationArrowPosition;
            // The angle points from the end back toward the start, so the open arrow at the
            // indicator is oriented along the line.
            var angle = Math.Atan2(Baseline.Y1 - Baseline.Y2, Baseline.X1 - Baseline.X2);
            // Stroke thicknesses of 1 or below are raised to 2 so the arrow is still visible.
            var thickness = StrokeThickness > 1 ? StrokeThickness : 2;
            return CreateLineEndingGeometry(indicationArrowPosition, thickness, angle, LineEndingsStyle.OpenArrow, ref rotationCenter, currentScale);
        }

        /// <summary>
        /// Gets or sets the profiles.
        /// </summary>
        /// <value>
        /// The profiles.
        /// </value>
        public double[][] Profiles
        {
            get 
            {
                return profiles;
            }
            set 
            {  
                profiles = value;
            }
        }

        /// <summary>
        /// Defines the minimal number of pixels between two sampled profile values. 
        /// Increases with the zoom
        /// </summary>
        /// <value>
        /// The distance between two sampled profile values.
        /// </value>
        public int PixelDistance
        {
            get
            {
                return pixelDistance;
            }
            set
            {
                if (pixelDistance != value)
                {
                   pixelDistance = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the profile values are valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [profile value are valid]; otherwise, <c>false</c>.
        /// </value>
        public bool IsProfileValid
        {
            get; set; 
        }

        /// <summary>
        /// Gets or sets the sample points.
        /// </summary>
        /// <value>
        /// The sample points.
        /// </value>
        public Point[] SamplePoints
        {
            get
            {
                return samplePoints;
            }
            set
            {
                samplePoints = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected profiles.
        /// </summary>
        /// <value>
        /// The selected profiles.
        /// </value>
        public double[][] SelectedProfiles
        {
            get
            {
                return selectedProfiles;
            }
            set
            {
                selectedProfiles = value;
            }
        }

        /// <summary>
        /// Gets or sets the profile brushes.
        /// </summary>
        /// <value>
        /// The profile brushes.
        /// </value>
        public List<Brush> ProfileBrushes
        {
            get
            {
                return profileBrushes;
            }
            set
            {
                profileBrushes = value;
            }
        }

        public Brush FixedProfileBrush
        { 
            get => fixedProfileBrush; 
            set => fixedProfileBrush = value; 
        }
        public bool OverrideProfileBrushes 
        { 
            get => overrideProfileBrushes; 
            set => overrideProfileBrushes = value; 
        }

        public Point StartPoint
        {
            get
            {
                // The coordinates are snapped to pixel centres (floor + 0.5), which matches
                // profile values being sampled from first pixel centre to last pixel centre.
                Point startPoint = new Point(Math.Floor(Baseline.X1) + 0.5, Math.Floor(Baseline.Y1) + 0.5);
                if (NeedsRotateTransform) //because X1, Y1 in the baseline are not the actual coordinates when the line is drawn in the viewer. The rotation puts them in the right place
                {
                    var rotateTransform = GetRotateTransform(false);
                    // With rotation, the raw coordinates are transformed first and only then
                    // snapped, so the snapping happens in viewer space.
                    startPoint = rotateTransform.Transform(new Point(Baseline.X1, Baseline.Y1));
                    startPoint.X = Math.Floor(startPoint.X) + 0.5;
                    startPoint.Y = Math.Floor(startPoint.Y) + 0.5;
                }

                return startPoint;
            }
        }

        public Point EndPoint
        {
            get
            {
                Point endPoint = new Point(Math.Floor(Baseline.X2) + 0.5, Math.Floor(Baseline.Y2) + 0.5);
                if (NeedsRotateTransform) //because X2, Y2 in the baseline are not the actual coordinates when the line is drawn in the viewer. The rotation puts them in the right place
                {
                    var rotateTransform = GetRotateTransform(false);
                    endPoint = rotateTransform.Transform(new Point(Baseline.X2, Baseline.Y2));
                    endPoint.X = Math.Floor(endPoint.X) + 0.5;
                    endPoint.Y = Math.Floor(endPoint.Y) + 0.5;
                }

                return endPoint;
            }
        }

        public bool SetRenderViewport(object ownerViewModel, Rect renderViewport)
        {
            bool modified = false;
            if (ownerViewModel == null)
            {
                // Without an owner view model a single shared viewport is tracked; the result
                // reports whether it changed, so callers re-render only on change.
                modified = !lastRotatedRenderViewport.Equals(renderViewport);
                lastRotatedRenderViewport = renderViewport;
            }
            else
            {
                // Viewports are keyed by the owner's hash code, so owners that share a hash share
                // one entry; ForgetOwnerViewModel must be called with the same object to remove
                // it.
                var ownerViewModelHash = ownerViewModel.GetHashCode();
                if (viewModelHashToRenderViewportDict.ContainsKey(ownerViewModelHash))
                {
                    modified = !viewModelHashToRenderViewportDict[ownerViewModelHash].Equals(renderViewport);
                    viewModelHashToRenderViewportDict[ownerViewModelHash] = renderViewport;
                }
                else
                {
                    // we were not tracking this key, thus it's now a modification
                    modified = true;
                    viewModelHashToRenderViewportDict.Add(ownerViewModelHash, renderViewport);
                }
            }
            if (modified)
            {
                SetModified();
            }
            return modified;
        }

        public void ForgetOwnerViewModel(object ownerViewModel)
        {
            if(ownerViewModel == null)
            {
                return;
            }
            var ownerViewModelHash = ownerViewModel.GetHashCode();
            // Removing an owner that is not tracked does nothing.
            viewModelHashToRenderViewportDict.Remove(ownerViewModelHash);
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileGraphics"/> class.
        /// </summary>
        public ProfileGraphics()
            : base("ProfileGraphics")
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines|
                GraphicElementMetadata.GraphicElementFeatures.HasLineBegin|
                GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
                GraphicElementMetadata.GraphicElementFeatures.HasMeasure));
            // Both heights start at three times the minimum, i.e. 60 with the default minimum of
            // 20.
            profileHeight = minHeight * 3;
            maxHeight = minHeight * 3; // max = min at creation
            IsMeasurementVisible = true; // profile graphics don't support text, measurement is visible
            LineEndStyle = LineEndingsStyle.OpenArrow;

            PropertyChanged += OnProfileGraphicsPropertyChanged;
        }

        public void SetLine(double newX1, double newY1, double newX2, double newY2)
        {
            // set the line to be rectangle-aligned
            // ProfileGraphics profile are referenced/defined by a center point, orientation and height
            // profile values are first pixel center to last pixel center
            // The baseline is therefore positioned so that the middle of the profile is in the middle of the pixel quad

            double x = (newX1 + newX2) / 2;
            double y = (newY1 + newY2) / 2;

            //Points are setup so that rotating them by 0 degree will match start and end of the profile
            Point start = new Point(newX1, newY2);
            Point end = new Point(newX2, newY1);

            double angle = GetAngleBetweenPoints(start, end);

            Baseline.SetLine(start.X, start.Y, end.X, end.Y);
            // The line is rotated about its midpoint, so the centre of the profile stays at the
            // centre of the given points.
            Transform transform = new RotateTransform(angle, x, y);
            Transform(transform);
            // Rotation records the same angle that was applied to the points, so the viewer can
            // draw with it later.
            Rotation = angle;
        }

        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            Baseline.ScaleImageTransform(scale);
            // The height scales together with the image so the box keeps its size relative to the
            // image.
            MaxHeight *= scale;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage geometryStorage = st.GetElement("Geometry");
            if (geometryStorage != null)
            {
                geometryStorage.LoadElementData("BaseLine", Baseline);
                // The stored height is loaded through MaxHeight so that both heights are restored;
                // the current height is the default when the value is absent.
                MaxHeight = geometryStorage.GetElementValue("ProfileHeight", ProfileHeight);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage geometryStorage = st.OpenElement("Geometry");
            geometryStorage.SaveElementData("BaseLine", Baseline);
            geometryStorage.SetElementValue("ProfileHeight", ProfileHeight);
        }

        protected override double GetBoundsCenterXCore()
        {
            return Baseline.CenterX;
        }

        protected override double GetBoundsCenterYCore()
        {
            return Baseline.CenterY;
        }

        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            Point newStart = transform.Transform(new Point(Baseline.X1, Baseline.Y1));
            Point newEnd = transform.Transform(new Point(Baseline.X2, Baseline.Y2));
            Baseline.X1 = newStart.X;
            Baseline.Y1 = newStart.Y;
            Baseline.X2 = newEnd.X;
            Baseline.Y2 = newEnd.Y;

            // the profile height follows the vertical scaling
            var scaleTransform = transform as ScaleTransform;
            if (scaleTransform != null)
            {
                // Only a pure ScaleTransform changes the height; the height follows its Y factor.
                // Rotations and composite transforms keep it unchanged.
                MaxHeight *= scaleTransform.ScaleY;
            }
            SetModified();
        }

        protected override Pen GetBoundsPenCore(double scale)
        {
            double thickness = 1.0;
            if (StrokeZoomWithImage)
            {
                // A zero or unset stroke thickness with zoom-dependent strokes falls back to a
                // hairline divided by the scale, so it stays one hairline on screen.
                if (!(StrokeThickness > 0))
                {
                    thickness = HairlineThickness / scale;
                }
            }
            else if (StrokeThickness > 0)
            {
                thickness = 1.0 / scale;
            }
            else
            {
                thickness = HairlineThickness / scale;
            }

            var solidStroke = Stroke as SolidColorBrush;
            Color boundsColor = solidStroke == null ? Colors.White : solidStroke.Color;
            var pen = new Pen(CreateDashedBrush(boundsColor, thickness), thickness);
            pen.LineJoin = PenLineJoin.Round;
            pen.Freeze();
            return pen;
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The scale is cached here so that the indicator geometry built from handle code
            // between renders uses the last zoom.
            currentScale = renderContext.Scale;

            // The baseline is drawn with this element's rotation added to the viewer rotation, and
            // the change is undone right after so the shared render context is left as it was for
            // the steps below.
            renderContext.ViewerRotation += Rotation;
            Baseline.Render(drawingContext, renderContext);
            renderContext.ViewerRotation -= Rotation;

            if (ShowProfile && selectedProfiles != null && HandleVisibility == Visibility.Visible)
            {
                // Fewer than 3 sample points is treated as nothing to draw; DrawProfiles applies
                // the same rule.
                if (samplePoints == null || samplePoints.Length < 3)
                {
                    return;
                }

                // the profile never gets smaller than the minimal height on screen
                double minimalHeight = minHeight / currentScale;
                // profileHeight is overwritten here on every render, so a value set through
                // ProfileHeight lasts only until the next draw if it is below the effective
                // maximum.
                profileHeight = maxHeight > minimalHeight ? maxHeight : minimalHeight;

                double profileRenderStrokeThickness = profileStrokeThickness / currentScale;
                DrawProfilesBounds(drawingContext, profileRenderStrokeThickness);
                DrawProfiles(drawingContext, profileRenderStrokeThickness, renderContext, Rotation, GetRotateTransform(false).Inverse);

                if (ShowIndicator)
                {
                    drawingContext.DrawGeometry(Stroke, GetLinePen(renderContext), GetIndicationArrowGeometry());
                }
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = GetHandles();
            if (handles == null)
            {
                return;
            }

            Brush handleBrush = SharedResources.HandleBrush;
            Pen handlePen = GetHandlePen(renderContext);
            foreach (Handle handle in handles)
            {
                int handleId = (int)handle.OwnerContext;
                bool isVisibleBaselineHandle = handle.Owner == Baseline && Baseline.VisibleHandles.Contains(handleId);
                // Of this element's own handles only the height handle (1) and the rotation handle
                // (3) are drawn; negative ids, used for text handles, are always drawn.
                bool isOwnVisibleHandle = handle.Owner == this && (handleId == 1 || handleId == 3);
                if (isVisibleBaselineHandle || isOwnVisibleHandle || handleId < 0)
                {
                    handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            int textIndex = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, textIndex);
                textIndex++;
            }

            // indicator handle
            System.Windows.Media.Geometry indicatorGeometry = GetIndicationArrowGeometry();
            // The indicator handle uses the arrow geometry, so it can be grabbed at the arrow
            // position.
            handles.Add(new Handle(this, 2, indicatorGeometry, Cursors.Cross));

            // baseline handles
            foreach (Handle baselineHandle in Baseline.GetHandles())
            {
                // Baseline handles are re-parented so that edits made through them are routed via
                // this element.
                baselineHandle.OwnerParent = this;
                handles.Add(baselineHandle);
            }

            // profile height handle
            handles.Add(new Handle(this, 1, new EllipseGeometry(GetDragPoint(), HandleSize, HandleSize), Cursors.SizeAll));

            // move handle
            System.Windows.Media.Geometry moveGeometry = GetGeometry();
            if (moveGeometry != null)
            {
                handles.Add(new Handle(this, 0, moveGeometry, MoveCursor));
            }

            if (IsRotationEnable)
            {
                handles.Add(GetRotationHandle(3));
            }

            return handles;
        }

        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            if (Baseline != null)
            {
                Baseline.UpdateHandles(renderContext);
            }
            base.UpdateHandlesCore(renderContext);
        }

        protected override void InitCore(Point startPoint)
        {
            Baseline.X1 = startPoint.X;
            Baseline.Y1 = startPoint.Y;
            Baseline.X2 = startPoint.X;
            Baseline.Y2 = startPoint.Y;
            indicationArrowPosition = startPoint;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayProfile";
        }

        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            System.Windows.Media.Geometry renderGeometry = GetGeometry();
            if (renderGeometry == null)
            {
                return false;
            }

            RectangleGeometry rectGeometry = rect.ToGeometry();
            // The geometry is built from unrotated baseline coordinates, so it is rotated into
            // viewer space before it is compared with the selection rectangle.
            if (NeedsRotateTransform)
            {
                renderGeometry = GeometryHelper.GetTransformedGeometry(renderGeometry, GetRotateTransform(false));
            }

            // one corner of the rectangle lies inside the profile area
            if (rect.RotatedQuadPoints.Any(p => renderGeometry.FillContains(p)))
            {
                return true;
            }

            // Reports any overlap between the selection rectangle and the profile area; only Empty
            // counts as a miss.
            IntersectionDetail detail = rectGeometry.FillContainsWithDetail(renderGeometry);
            return detail != IntersectionDetail.Empty;
        }

        protected override System.Windows.Media.Geometry GetGeometryCore()
        {
            var geometry = new StreamGeometry();
            using (var geometryContext = geometry.Open())
            {
                Point start = new Point(Baseline.X1, Baseline.Y1);
                Point end = new Point(Baseline.X2, Baseline.Y2);
                Point parallelStart;
                Point parallelEnd;
                GetParallelLine(out parallelStart, out parallelEnd);

                geometryContext.BeginFigure(start, true, true);
                // Outline order is start, end, parallel end, parallel start, closed back to start;
                // the shape is filled for hit testing.
                var outline = new List<Point> { start, end, parallelEnd, parallelStart };
                geometryContext.PolyLineTo(outline, true, true);
            }
            geometry.Freeze();
            return geometry;
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            var sourceProfile = sourceElement as ProfileGraphics;
            if (sourceProfile == null)
            {
                return;
            }

            Baseline.CopyGeometryFrom(sourceProfile.Baseline);
            ProfileHeight = sourceProfile.ProfileHeight;
            MinHeight = sourceProfile.MinHeight;
            MaxHeight = sourceProfile.MaxHeight;
            currentProfileMeasurePosition = sourceProfile.CurrentProfileMeasurePosition;

            if (sourceProfile.samplePoints != null && sourceProfile.samplePoints.Length != 0)
            {
                // Clone is shallow, so the copied jagged profile arrays share their inner rows
                // with the source.
                SamplePoints = sourceProfile.samplePoints.Clone() as Point[];
            }

            lock (SelectedProfileLockObject)
            {
                if (sourceProfile.selectedProfiles != null && sourceProfile.selectedProfiles.Length != 0)
                {
                    SelectedProfiles = sourceProfile.selectedProfiles.Clone() as double[][];
                }
            }

            if (sourceProfile.profiles != null && sourceProfile.profiles.Length != 0)
            {
                Profiles = sourceProfile.profiles.Clone() as double[][];
            }

            if (sourceProfile.ProfileBrushes != null)
            {
                ProfileBrushes = new List<Brush>(sourceProfile.ProfileBrushes);
            }
        }

        protected override IList<Point> GetRenderPoints()
        {
            // More than two points means a custom polyline that is returned as is; otherwise only
            // the snapped start and end are used.
            if (Points.Count > 2)
            {
                return Points;
            }

            return new List<Point> { StartPoint, EndPoint };
        }

        private static double GetAngleBetweenPoints(Point start, Point end)
        {
            // The Y difference is start minus end because screen Y grows downward; this gives a
            // counter-clockwise angle in degrees, e.g. from (0,0) to (1,-1) it is 45.
            return Math.Atan2(start.Y - end.Y, end.X - start.X) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Calculates the point where the line for profile dragging is
        /// </summary>
        /// <returns></returns>
        private Point GetDragPoint()
        {
            Point dragPoint;

            // A zero-length line has no direction, so the drag point is placed straight above the
            // start by the profile height.
            if (Baseline.X1 == Baseline.X2 && Baseline.Y1 == Baseline.Y2)
            {
                dragPoint = new Point(Baseline.X1, Baseline.Y1 - ProfileHeight);
            }
            else
            {
                System.Windows.Vector lineStart = new System.Windows.Vector(Baseline.X2 - Baseline.X1, Baseline.Y2 - Baseline.Y1);
                System.Windows.Vector xAxis = new System.Windows.Vector(1.0, 0);
                double angle = System.Windows.Vector.AngleBetween(xAxis, lineStart);
                // Subtracting 90 degrees turns the line direction into its normal, so the drag
                // point lies ProfileHeight away from the line centre, perpendicular to the line.
                angle = (angle - 90) * Math.PI / 180;

                Point lineCenter = new Point((Baseline.X1 + Baseline.X2) / 2, (Baseline.Y1 + Baseline.Y2) / 2);
                dragPoint = new Point(lineCenter.X + ProfileHeight * Math.Cos(angle), lineCenter.Y + ProfileHeight * Math.Sin(angle));
            }

            return dragPoint;
        }

        /// <summary>
        /// Calculates the points of the parallel line to the profile line
        /// </summary>
        /// <param name="startPoint">The profile line start point.</param>
        /// <param name="endPoint">The profile line end point.</param>
        private void GetParallelLine(out Point startPoint, out Point endPoint)
        {
            Point dragPoint = GetDragPoint();

            Point s = new Point(Baseline.X1, Baseline.Y1);
            Point e = new Point(Baseline.X2, Baseline.Y2);

            startPoint = new Point();
            endPoint = new Point();

            // The far edge of the profile box is the baseline shifted toward the drag point by
            // ProfileHeight.
            GeometryHelper.ParallelLineDistance(s,e,dragPoint, ProfileHeight, out startPoint, out endPoint);
        }

        /// <summary>
        /// Gets the maximum profile value.
        /// </summary>
        /// <returns>The maximum value.</returns>
        private double GetMaxProfileValue()
        {
            // Starting at 0 means negative values never become the maximum, so the scale is always
            // based on a value of at least zero.
            double maxValue = 0;

            for(int valueCounter = 0; valueCounter < selectedProfiles.Length; valueCounter++)
            {
                for (int auxPoint = 0; auxPoint < selectedProfiles[valueCounter].Length; auxPoint++)
                {
                    maxValue = maxValue > selectedProfiles[valueCounter][auxPoint] ? maxValue : selectedProfiles[valueCounter][auxPoint];                    
                }
            }

            // An all-zero or empty selection would give a divisor of 0 in the height factor, so
            // 255 is used as the full-scale value instead.
            if (maxValue == 0)
            {
                maxValue = 255;
            }

            return maxValue;
        }

        private void SetIndicationArrowPosition()
        {
            //updates the indication arrow position depending on the current measurement position which is a ratio of the profile line
            System.Windows.Vector direction = new System.Windows.Vector(Baseline.X2 - Baseline.X1, Baseline.Y2 - Baseline.Y1);
            // A position of 0 is the start, 1 is the end and 0.5 the midpoint; values outside 0..1
            // lie on the extension of the line.
            indicationArrowPosition = Point.Add(new Point(Baseline.X1, Baseline.Y1), System.Windows.Vector.Multiply(currentProfileMeasurePosition, direction));
        }

        /// <summary>
        /// Draws the bounds of the profiles.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="profileRenderStrokeThickness">The stroke thickness to use for drawing.</param>
        private void DrawProfilesBounds(DrawingContext drawingContext, double profileRenderStrokeThickness)
        {
            Point dragPoint = GetDragPoint();
            Point start = new Point(Baseline.X1, Baseline.Y1);
            Point end = new Point(Baseline.X2, Baseline.Y2);

            Point point1, point2;
            GeometryHelper.ParallelLineDistance(start, end, dragPoint, ProfileHeight, out point1, out point2);

            var pen = new Pen(Stroke, profileRenderStrokeThickness);
            pen.Freeze();
            drawingContext.DrawLine(pen, start, point1);
            drawingContext.DrawLine(pen, point1, point2);
            drawingContext.DrawLine(pen, point2, end);
        }

        private Rect GetRenderViewport(RenderContext renderContext)
        {
            Rect renderViewport;
            object ownerViewModel = renderContext?.OwnerViewModel;
            if (ownerViewModel == null)
            {
                renderViewport = lastRotatedRenderViewport;
            }
            else
            {
                int ownerViewModelHash = ownerViewModel.GetHashCode();
                if(!viewModelHashToRenderViewportDict.ContainsKey(ownerViewModelHash))
                {
                    // An owner that was never registered gets an empty viewport and no stored
                    // entry is created.
                    renderViewport = Rect.Empty;
                }
                else
                {
                    renderViewport = viewModelHashToRenderViewportDict[ownerViewModelHash];
                }
            }
            return renderViewport;
        }

        /// <summary>
        /// Draws each selected profile as a flat line on the baseline.
        /// </summary>
        /// <param name="drawingContext">The drawing context</param>
        /// <param name="profileRenderStrokeThickness">The stroke thickness to use for drawing.</param>
        /// <param name="scale">The current zoom.</param>
        private void DrawFlatProfile(DrawingContext drawingContext, double profileRenderStrokeThickness, double scale)
        {
            // The position is clamped here so the flat-line indicator stays on the baseline even
            // when the ratio is out of range.
            double position = currentProfileMeasurePosition;
            if (position < 0)
            {
                position = 0;
            }
            else if (position > 1)
            {
                position = 1;
            }

            for (int profileIndex = 0; profileIndex < selectedProfiles.Length; profileIndex++)
            {
                // Profiles with one value or none have no segment to draw and are skipped; the
                // brush index still matches the profile index.
                if (selectedProfiles[profileIndex].Length <= 1)
                {
                    continue;
                }

                var brush = OverrideProfileBrushes && (FixedProfileBrush != null) ? FixedProfileBrush : profileBrushes[profileIndex];
                var pen = new Pen(brush, profileRenderStrokeThickness);
                pen.Freeze();
                // The flat line is drawn horizontally at the start's Y, not along the actual end
                // point.
                drawingContext.DrawLine(pen, new Point(Baseline.X1, Baseline.Y1), new Point(Baseline.X2, Baseline.Y1));

                if (ShowIndicator)
                {
                    double indicatorX = position * (Baseline.X2 - Baseline.X1) + Baseline.X1;
                    drawingContext.DrawEllipse(brush, pen, new Point(indicatorX, Baseline.Y1), EllipseRadius / scale, EllipseRadius / scale);
                }
            }
        }

        /// <summary>
        /// Draws the profiles.
        /// </summary>
        /// <param name="drawingContext">The drawing context</param>
        /// <param name="profileRenderStrokeThickness">The stroke thickness to use for drawing.</param>
        /// <param name="renderContext">The rendering context.</param>
        /// <param name="rotation">The rotation of the profile line from the X axis]</param>
        /// <param name="inverseTransfoMatrix">Transformation from original image base to this graphics model</param>
        public void DrawProfiles(DrawingContext drawingContext, double profileRenderStrokeThickness, RenderContext renderContext, double rotation, GeneralTransform inverseTransfoMatrix)
        {
            // The same static lock guards selectedProfiles in the copy and channel-update paths,
            // so the arrays are not swapped while they are being drawn. The lock is shared by all
            // instances.
            lock (SelectedProfileLockObject)
            {
                if (samplePoints == null || samplePoints.Length < 3
                    || selectedProfiles == null || selectedProfiles.Length <= 0
                    || Baseline.GetLength() == 0)
                {
                    return;
                }

                Point start = new Point(Baseline.X1, Baseline.Y1);
                Point end = new Point(Baseline.X2, Baseline.Y2);

                Rect renderViewport = GetRenderViewport(renderContext);
                Tuple<double, double> visibleRange = ProfileGraphicsHelper.GetVisibleRange(renderViewport, start, end, profileHeight, rotation);
                // A null range means the profile box is not within the viewport, so only a flat
                // line and the indicator are drawn instead of the curves.
                if (visibleRange == null)
                {
                    DrawFlatProfile(drawingContext, profileRenderStrokeThickness, renderContext.Scale);
                    return;
                }
                var minX = visibleRange.Item1;
                var maxX = visibleRange.Item2;

                // Get the number of points to pass over to draw the profile line.  
                // The max value here means we'll draw every point from the profile.
                int step = (int)Math.Floor((double)samplePoints.Length / (Baseline.GetLength() * renderContext.Scale));
                // When zoomed in far enough that there are fewer samples than pixels, the division
                // gives 0, and a step of 0 would make binning meaningless, so it is raised to 1.
                if (step < 1)
                {
                    step = 1;
                }

                Point[] binnedXCoordinates = ProfileGraphicsHelper.GetBinnedXCoordinates(samplePoints, step, inverseTransfoMatrix, start, end);

                // One extra bin is kept before the first visible one so the polyline still enters
                // the viewport from outside instead of starting at its edge.
                int firstPositionIndex = Math.Max(0, ProfileGraphicsHelper.FindPositionIndex(binnedXCoordinates, minX) - 1);
                // Two extra bins are kept after the last visible one so the curve reaches past the
                // right edge of the viewport; the index is clamped to the array end.
                int lastPositionIndex = Math.Min(binnedXCoordinates.Length - 1, ProfileGraphicsHelper.FindPositionIndex(binnedXCoordinates, maxX) + 2);

                var profileMaxValue = GetMaxProfileValue();
                // Scales values so the largest selected value reaches exactly the profile height,
                // e.g. a height of 60 with a maximum of 240 gives 0.25 per unit.
                double heightMultiplierFactor = ProfileHeight / profileMaxValue;

                for (int firstCounter = 0; firstCounter < selectedProfiles.Length; firstCounter++)
                {
                    if (selectedProfiles[firstCounter].Length <= 1)
                    {
                        continue;
                    }

                    //select the brush and create a pen
                    var brush = OverrideProfileBrushes && (FixedProfileBrush != null) ? FixedProfileBrush : profileBrushes[firstCounter];
                    var pen = new Pen(brush, profileRenderStrokeThickness);
                    pen.Freeze();
                    List<Point> renderProfile = ProfileGraphicsHelper.GetRenderProfile(selectedProfiles[firstCounter], binnedXCoordinates, step, firstPositionIndex, lastPositionIndex, start, end, heightMultiplierFactor);

                    if (renderProfile.Count > 1)
                    {
                        // draw profile
                        var profileGeometry = new StreamGeometry();
                        using (var geometryContext = profileGeometry.Open())
                        {
                            geometryContext.BeginFigure(renderProfile[0], false, false);
                            geometryContext.PolyLineTo(renderProfile, true, false);
                        }
                        profileGeometry.Freeze();
                        drawingContext.DrawGeometry(null, pen, profileGeometry);

                        // draw the current measure circle indicator
                        if (ShowIndicator)
                        {
                            // Maps the 0..1 measure position to the nearest sample index by
                            // rounding: with 101 values and position 0.25, 0.25*100+0.5 = 25.5,
                            // giving index 25.
                            int arrayPosition = (int)(currentProfileMeasurePosition * (selectedProfiles[firstCounter].Length - 1) + 0.5);

                            if (step > 1)
                            {
                                // With binning, the sample index is divided by the step to land on
                                // the binned coordinate that holds it, e.g. index 25 with step 4
                                // becomes bin 6.
                                arrayPosition = (int)Math.Floor((double)arrayPosition / (double)step);
                            }

                            // The rounded index can reach the last sample while the binned array
                            // is shorter, so it is clamped to the last bin to stay in range.
                            arrayPosition = arrayPosition >= binnedXCoordinates.Length ? binnedXCoordinates.Length - 1 : arrayPosition;
                            arrayPosition = arrayPosition < 0 ? 0 : arrayPosition;
                            if (arrayPosition < firstPositionIndex || arrayPosition > lastPositionIndex)
                            {
                                //the indicator is not in the current bounds
                                drawingContext.DrawEllipse(brush, pen, new Point(binnedXCoordinates[arrayPosition].X, Baseline.Y1), (EllipseRadius / renderContext.Scale), (EllipseRadius / renderContext.Scale));
                            }
                            else
                            {
                                //the ellispe that we're drawing are in the current bounds. We need to change the array position to the one considering the 2 points we added above.
                                arrayPosition -= firstPositionIndex;
                                if (firstPositionIndex > 0)
                                {//this "if" is there in case we don't add the first profile point
                                    arrayPosition++;
                                }
                                // Clamped again because the rendered list can hold fewer points
                                // than the visible bin range suggests.
                                arrayPosition = arrayPosition >= renderProfile.Count ? renderProfile.Count - 1 : arrayPosition;
                                double posX = renderProfile[arrayPosition].X;
                                double posY = renderProfile[arrayPosition].Y;

                                drawingContext.DrawEllipse(brush, pen, new Point(posX, posY), (EllipseRadius / renderContext.Scale), (EllipseRadius / renderContext.Scale));
                            }
                        }
                    }
                }
            }
        }
        #region IHasChannels Interface
        void IHasChannels.OnChannelsPropertyChanged(ChannelSettingCollection channels)
        {
            // Profiles are re-selected only when there is one profile array per channel; otherwise
            // the change is ignored.
            if (profiles != null && profiles.Length == channels.Count)
            {//the size of the profile data corresponds to the current number of channels
                UpdateProfileWithChannelsChange(channels);
                SetModified();
            }
        }
        #endregion

        public void UpdateProfileWithChannelsChange(ChannelSettingCollection channels)
        {
            lock (SelectedProfileLockObject)
            {
                //we need to update the profile according to the number of proifle we have (should be a number less or equal to the channel number)
                //This can happen when switching from a composite image to a non indexable image, for example
                //We need to get the selected profiles but the number is not sure, since the selected channels will change depending on the image type
                if (profiles != null && channels != null)
                {
                    List<int> selectedProfileIndex = new List<int>();
                    for (int c = 0; c < channels.Count; c++)
                    {
                        var channel = channels[c];
                        if (channel.IsSelected)
                        {
                            // Selected channels without a matching profile array are skipped, so
                            // the selection can hold fewer entries than the selected channels.
                            if (c >= profiles.Length)
                            {
                                // this could happen if profiles were created before channel info was available
                                // We could see this when importing image/annotation
                                continue;
                            }
                            selectedProfileIndex.Add(c);
                        }
                    }

                    // With no usable selection, the previous selected profiles and brushes are
                    // kept as they were.
                    if (selectedProfileIndex.Count > 0)
                    {
                        //Select the brushes
                        profileBrushes = new List<Brush>();

                        //Copy the selected profiles in the array
                        selectedProfiles = new double[selectedProfileIndex.Count][];
                        for (int currentProfileIndex = 0; currentProfileIndex < selectedProfileIndex.Count; currentProfileIndex++)
                        {
                            var profileIndex = selectedProfileIndex[currentProfileIndex];
                            var profileLength = profiles[profileIndex].Length;

                            // Get the color and make it opaque (alpha = 255, same R, G and B) if the current color is transparent.
                            var originalBrush = channels[profileIndex].Brush;
                            var originalColor = originalBrush.Color;
                            // A fully transparent channel colour would make its curve invisible,
                            // so the same RGB with full alpha is used instead.
                            if (originalColor.A == 0)
                            {
                                Color pertinentColor = new Color();
                                pertinentColor.A = 255;
                                pertinentColor.B = originalBrush.Color.B;
                                pertinentColor.G = originalBrush.Color.G;
                                pertinentColor.R = originalBrush.Color.R;
                                var correctedBrush = new SolidColorBrush(pertinentColor);
                                correctedBrush.Freeze();
                                profileBrushes.Add(correctedBrush);
                            }
                            else
                            {
                                profileBrushes.Add(originalBrush);
                            }

                            selectedProfiles[currentProfileIndex] = new double[profileLength];
                            // The selected profiles are copies, so later changes to Profiles do
                            // not show up until the next channel update.
                            Array.Copy(profiles[profileIndex], selectedProfiles[currentProfileIndex], profileLength);
                        }
                    }
                }
            }
        }

        private void OnProfileGraphicsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property changes on this element are mirrored onto the baseline so both render with
            // the same settings.
            ResyncProperty(e.PropertyName, Baseline);
        }
    }
}
