using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace calnera.shareui.controls
{
    using SysPoint = System.Windows.Point;

    /// <summary>
    /// WPF editor of a display curve (gamma, spline or opacity curve) over a colour range. The
    /// geometry, hit testing and editing rules are in CurveEditorModel; this element holds the
    /// values, renders through the model and turns mouse gestures into model edits. A drag of a
    /// point, a range marker, the range or the curve is one edit between EditStarted and
    /// EditCompleted.
    /// </summary>
    public class CurveEditor : FrameworkElement
    {
        public static readonly DependencyProperty CurveModeProperty = DependencyProperty.Register(
            nameof(CurveMode), typeof(CurveEditorModes), typeof(CurveEditor),
            new FrameworkPropertyMetadata(CurveEditorModes.Splines, OnCurveModeChanged));

        public static readonly DependencyProperty CurvePointsProperty = DependencyProperty.Register(
            nameof(CurvePoints), typeof(SysPoint[]), typeof(CurveEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGeometryChanged));

        public static readonly DependencyProperty GammaProperty = DependencyProperty.Register(
            nameof(Gamma), typeof(double), typeof(CurveEditor),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGeometryChanged));

        public static readonly DependencyProperty CurveRangeProperty = DependencyProperty.Register(
            nameof(CurveRange), typeof(CurveRange), typeof(CurveEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGeometryChanged));

        public static readonly DependencyProperty CanEditEndpointsProperty = DependencyProperty.Register(
            nameof(CanEditEndpoints), typeof(bool), typeof(CurveEditor), new PropertyMetadata(true));

        public static readonly DependencyProperty RoundIntensitiesProperty = DependencyProperty.Register(
            nameof(RoundIntensities), typeof(bool), typeof(CurveEditor), new PropertyMetadata(false));

        public static readonly DependencyProperty LineStrokeProperty = DependencyProperty.Register(
            nameof(LineStroke), typeof(Pen), typeof(CurveEditor),
            new FrameworkPropertyMetadata(new Pen(Brushes.Black, 1), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CurveFillProperty = DependencyProperty.Register(
            nameof(CurveFill), typeof(Brush), typeof(CurveEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PointFillProperty = DependencyProperty.Register(
            nameof(PointFill), typeof(Brush), typeof(CurveEditor),
            new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PointStrokeProperty = DependencyProperty.Register(
            nameof(PointStroke), typeof(Pen), typeof(CurveEditor),
            new FrameworkPropertyMetadata(new Pen(Brushes.Black, 1), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly RoutedEvent EditStartedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditStarted), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CurveEditor));

        public static readonly RoutedEvent EditCompletedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditCompleted), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CurveEditor));

        private readonly CurveEditorModel m_model;
        private CurveEditorToolModes m_toolMode = CurveEditorToolModes.None;
        private SysPoint m_dragStart;
        private double m_dragStartValue;

        public CurveEditor()
        {
            m_model = new CurveEditorModel(this);
            Focusable = true;
            ClipToBounds = true;
        }

        public CurveEditorModes CurveMode
        {
            get => (CurveEditorModes)GetValue(CurveModeProperty);
            set => SetValue(CurveModeProperty, value);
        }

        /// <summary>
        /// Curve points in model space (0..1 in both directions); null shows the identity line.
        /// </summary>
        public SysPoint[] CurvePoints
        {
            get => (SysPoint[])GetValue(CurvePointsProperty);
            set => SetValue(CurvePointsProperty, value);
        }

        public double Gamma
        {
            get => (double)GetValue(GammaProperty);
            set => SetValue(GammaProperty, value);
        }

        public CurveRange CurveRange
        {
            get => (CurveRange)GetValue(CurveRangeProperty);
            set => SetValue(CurveRangeProperty, value);
        }

        public bool CanEditEndpoints
        {
            get => (bool)GetValue(CanEditEndpointsProperty);
            set => SetValue(CanEditEndpointsProperty, value);
        }

        public bool RoundIntensities
        {
            get => (bool)GetValue(RoundIntensitiesProperty);
            set => SetValue(RoundIntensitiesProperty, value);
        }

        public Pen LineStroke
        {
            get => (Pen)GetValue(LineStrokeProperty);
            set => SetValue(LineStrokeProperty, value);
        }

        public Brush CurveFill
        {
            get => (Brush)GetValue(CurveFillProperty);
            set => SetValue(CurveFillProperty, value);
        }

        public Brush PointFill
        {
            get => (Brush)GetValue(PointFillProperty);
            set => SetValue(PointFillProperty, value);
        }

        public Pen PointStroke
        {
            get => (Pen)GetValue(PointStrokeProperty);
            set => SetValue(PointStrokeProperty, value);
        }

        public event RoutedEventHandler EditStarted
        {
            add => AddHandler(EditStartedEvent, value);
            remove => RemoveHandler(EditStartedEvent, value);
        }

        public event RoutedEventHandler EditCompleted
        {
            add => AddHandler(EditCompletedEvent, value);
            remove => RemoveHandler(EditCompletedEvent, value);
        }

        private static void OnCurveModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (CurveEditor)d;
            editor.m_model.OnCurveModeChanged();
            editor.InvalidateVisual();
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (CurveEditor)d;
            editor.m_model.InvalidateGeometry();
            editor.InvalidateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            m_model.OnRenderSizeChanged(sizeInfo.NewSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background makes the whole area hit-testable for the mouse.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            m_model.OnRender(drawingContext);
        }

        /// <summary>
        /// A press on a point selects it for dragging (a double click removes it), on a range
        /// marker or between the markers moves the range, on the path adds a point there and
        /// elsewhere inside the curve area adds a point at the pointer. With Ctrl held a press
        /// between the markers moves the whole curve instead.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();

            var position = e.GetPosition(this);
            var hit = m_model.GetHitTest(position);
            var action = GetAction(hit, position, e.ClickCount);

            switch (action)
            {
                case CurveEditorToolActions.RemovePoint:
                    RemovePoint(hit.PointIndex);
                    e.Handled = true;
                    return;
                case CurveEditorToolActions.SelectPoint:
                    m_model.SelectedIndex = hit.PointIndex;
                    StartDrag(CurveEditorToolModes.MovePoint, position, 0);
                    break;
                case CurveEditorToolActions.AddPointOnPath:
                    // The model selects the added point, so the drag moves it on.
                    StartDrag(CurveEditorToolModes.MovePoint, position, 0);
                    m_model.AddPointOnPath(position.X);
                    break;
                case CurveEditorToolActions.AddPoint:
                    StartDrag(CurveEditorToolModes.MovePoint, position, 0);
                    m_model.AddPoint(position);
                    break;
                case CurveEditorToolActions.MoveRangeMin:
                    StartDrag(CurveEditorToolModes.MoveRangeMin, position, 0);
                    break;
                case CurveEditorToolActions.MoveRangeMax:
                    StartDrag(CurveEditorToolModes.MoveRangeMax, position, 0);
                    break;
                case CurveEditorToolActions.MoveRange:
                    StartDrag(CurveEditorToolModes.MoveRange, position, (CurveRange ?? CurveRange.Default).RangeMin);
                    break;
                case CurveEditorToolActions.MoveCurve:
                    StartDrag(CurveEditorToolModes.MoveCurve, position, CurvePoints[0].X);
                    break;
            }

            InvalidateVisual();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var position = e.GetPosition(this);

            switch (m_toolMode)
            {
                case CurveEditorToolModes.MovePoint:
                    m_model.MoveSelectedPoint(position);
                    break;
                case CurveEditorToolModes.MoveRangeMin:
                    m_model.MoveMinColorRange(position.X);
                    break;
                case CurveEditorToolModes.MoveRangeMax:
                    m_model.MoveMaxColorRange(position.X);
                    break;
                case CurveEditorToolModes.MoveRange:
                    m_model.MoveColorRange(position.X - m_dragStart.X, m_dragStartValue);
                    break;
                case CurveEditorToolModes.MoveCurve:
                    m_model.MoveCurve(position.X - m_dragStart.X, m_dragStartValue);
                    break;
                default:
                    var hit = m_model.GetHitTest(position);
                    if (hit.Point == null && hit.NearPath && CurveMode != CurveEditorModes.Gamma && m_model.CanAddPoint())
                        m_model.ShowPreviewPointOnPath(position.X);
                    else
                        m_model.HidePreview();
                    Cursor = (hit.RangeMin || hit.RangeMax) ? Cursors.SizeWE : (hit.Point != null ? Cursors.Hand : null);
                    return;
            }

            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            EndDrag();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            EndDrag();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_toolMode == CurveEditorToolModes.None)
                m_model.HidePreview();
        }

        private CurveEditorToolActions GetAction(CurveEditorHitTestResult hit, SysPoint position, int clickCount)
        {
            if (hit.Point != null)
                return clickCount > 1 && CanRemovePoint(hit.PointIndex) ? CurveEditorToolActions.RemovePoint : CurveEditorToolActions.SelectPoint;
            if (hit.RangeMin)
                return CurveEditorToolActions.MoveRangeMin;
            if (hit.RangeMax)
                return CurveEditorToolActions.MoveRangeMax;
            if (CurveMode != CurveEditorModes.Gamma && m_model.CanAddPoint())
            {
                if (hit.NearPath)
                    return CurveEditorToolActions.AddPointOnPath;
            }
            if (hit.BetweenMinMax)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control && CurvePoints is { Length: > 0 })
                    return CurveEditorToolActions.MoveCurve;
                return CurveEditorToolActions.MoveRange;
            }
            if (CurveMode != CurveEditorModes.Gamma && m_model.CanAddPoint() && m_model.InnerRect.Contains(position))
                return CurveEditorToolActions.AddPoint;
            return CurveEditorToolActions.None;
        }

        /// <summary>
        /// The first and last point stay while the end points are fixed and may not be edited.
        /// </summary>
        private bool CanRemovePoint(int index)
        {
            var points = CurvePoints;
            if (points is null || index < 0 || index >= points.Length || CurveMode == CurveEditorModes.Gamma)
                return false;
            bool endPoint = index == 0 || index == points.Length - 1;
            return !(endPoint && (m_model.FixedEndPoints || !CanEditEndpoints));
        }

        private void RemovePoint(int index)
        {
            RaiseEvent(new RoutedEventArgs(EditStartedEvent, this));
            var points = new System.Collections.Generic.List<SysPoint>(CurvePoints);
            points.RemoveAt(index);
            m_model.SelectedIndex = -1;
            CurvePoints = points.ToArray();
            RaiseEvent(new RoutedEventArgs(EditCompletedEvent, this));
        }

        private void StartDrag(CurveEditorToolModes mode, SysPoint position, double startValue)
        {
            m_toolMode = mode;
            m_dragStart = position;
            m_dragStartValue = startValue;
            m_model.HidePreview();
            RaiseEvent(new RoutedEventArgs(EditStartedEvent, this));
            CaptureMouse();
        }

        private void EndDrag()
        {
            if (m_toolMode == CurveEditorToolModes.None)
                return;
            m_toolMode = CurveEditorToolModes.None;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            RaiseEvent(new RoutedEventArgs(EditCompletedEvent, this));
            InvalidateVisual();
        }
    }
}
