/*
 * Draws the scattergram selection shape, its anchor squares and two threshold lines in a fixed 256
 * by 256 space, and turns mouse and key input into selection edits. Input is forwarded to one edit
 * tool chosen by EditMode. The tool reads Selection, changes it and calls ApplySelection, which
 * sets IsEditing and Selection and repaints. A new tool is created and activated on each EditMode
 * change, so drag state held in the old tool is discarded. When IsEnabled is false the control is
 * covered in grey and nothing else is drawn.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Colocalization.data;
using Colocalization.palette;
using Colocalization.Properties;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;

namespace Colocalization.wpf;

/// <summary>
/// A custom, interactive control to visualize a <see cref="Scattergram"/> and provide selection editing functionality.
/// </summary>
internal class ScattergramEditor : FrameworkElement
{
    #region Properties

    /// <summary>
    /// Changing the mode swaps the edit tool through OnEditModeChanged. AffectsRender repaints the
    /// control because whether anchor squares are drawn depends on the mode.
    /// </summary>
    public static readonly DependencyProperty EditModeProperty =
        DependencyProperty.Register(
            nameof(EditMode),
            typeof(ScattergramEditModes),
            typeof(ScattergramEditor),
            new FrameworkPropertyMetadata(
                ScattergramEditModes.Threshold,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnEditModeChanged));

    /// <summary>
    /// ApplySelection sets this to true during a preview drag and to false when an edit is
    /// committed.
    /// </summary>
    public static readonly DependencyProperty IsEditingProperty =
        DependencyProperty.Register(nameof(IsEditing), typeof(bool), typeof(ScattergramEditor), new PropertyMetadata(false));
    
    public static readonly DependencyProperty SelectionProperty =
        DependencyProperty.Register(
            nameof(Selection),
            typeof(ColocSelection),
            typeof(ScattergramEditor),
            new FrameworkPropertyMetadata(
                new ColocSelection(),
                FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Threshold values are in scattergram units. OnRender draws a vertical line at x = ThresholdX
    /// and a horizontal one at y = 255 - ThresholdY, so the defaults of 20 give lines at 20 and
    /// 235.
    /// </summary>
    public static readonly DependencyProperty ThresholdXProperty =
        DependencyProperty.Register(
            nameof(ThresholdX),
            typeof(int),
            typeof(ScattergramEditor),
            new FrameworkPropertyMetadata(
                20,
                FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ThresholdYProperty =
        DependencyProperty.Register(
            nameof(ThresholdY),
            typeof(int),
            typeof(ScattergramEditor),
            new FrameworkPropertyMetadata(
                20,
                FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// The callback repaints on enable changes, since OnRender draws either the grey cover or the
    /// full content depending on IsEnabled.
    /// </summary>
    static ScattergramEditor()
    {
        // override of default IsEnabled
        IsEnabledProperty.OverrideMetadata(
            typeof(ScattergramEditor),
            new UIPropertyMetadata(OnIsEnabledChanged));
    }

    public ScattergramEditor()
    {
        // A reference-type default in metadata is one object shared by every instance, so each
        // editor gets its own selection here, and SetCurrentValue keeps any binding on the
        // property. This must come before UpdateEditTool, whose Activate reads and modifies
        // Selection.
        SetCurrentValue(SelectionProperty, new ColocSelection());
        // EditMode still has its default, Threshold, at this point, so a threshold tool is active
        // until the mode changes.
        UpdateEditTool(EditMode);
    }
    
    #endregion // Properties

    private EditToolBase? m_editTool;

    public ScattergramEditModes EditMode
    {
        get => (ScattergramEditModes) GetValue(EditModeProperty);
        set => SetValue(EditModeProperty, value);
    }

    public bool IsEditing
    {
        get => (bool) GetValue(IsEditingProperty);
        set => SetValue(IsEditingProperty, value);
    }

    public ColocSelection Selection
    {
        get => (ColocSelection) GetValue(SelectionProperty);

        set => SetValue(SelectionProperty, value);
    }

    public int ThresholdX
    {
        get => (int) GetValue(ThresholdXProperty);

        set => SetValue(ThresholdXProperty, value);
    }

    public int ThresholdY
    {
        get => (int) GetValue(ThresholdYProperty);

        set => SetValue(ThresholdYProperty, value);
    }

    internal void ApplySelection(ColocSelection selection, bool preview)
    {
        IsEditing = preview;
        // The same instance may be set back, which WPF treats as no change, so the control is
        // repainted explicitly.
        Selection = selection;
        InvalidateVisual();
    }
    
    #region Mouse/Key Processing
    
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        this.Focus();
        m_editTool.OnMouseLeftButtonDown(e);
    }
    
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        m_editTool.OnMouseLeftButtonUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        m_editTool.OnMouseMove(e);
    }
    
    protected override void OnKeyDown(KeyEventArgs e)
    {
        m_editTool.OnKeyDown(e);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        m_editTool.OnKeyUp(e);
    }

    #endregion // Mouse/Key Processing

    #region Rendering
    
    protected override void OnRender(DrawingContext drawingContext)
    {
        Brush badgeBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 220));
        // The transparent fill still covers the whole area, so the control receives mouse input
        // even where nothing else is drawn. When the control is disabled, the light grey fill
        // hides the scattergram beneath.
        Brush overlayBrush = IsEnabled ? Brushes.Transparent : badgeBrush; // black out the visualization
        drawingContext.DrawRectangle(overlayBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));

        // hide rest, if not enabled
        
        if (!IsEnabled)
            return;

        // shots for selection and threshold       
        
        System.Windows.Point[] points = Selection.GetPoints()
            .Select(p => new System.Windows.Point(p.X, 255 - p.Y))
            .ToArray();

        // handle drawing translation, we use 0.5 translations to get correct pixel mapping
        
        drawingContext.PushTransform(new TranslateTransform(0.5, 0.5));

        // draw user-defined scattergram selection shape

        Brush fillBrush = new SolidColorBrush(Colors.LimeGreen) { Opacity = 0.25 };
        Pen drawingPen = new(Brushes.LimeGreen, 1.0);

        // The figure is closed, so the last point joins back to the first; a rectangle selection
        // of four points gives four edges.
        if (points.Length > 0)
        {
            PathFigure selectionFigure = new PathFigure();
            selectionFigure.StartPoint = points[0];
            selectionFigure.IsClosed = true;

            var lines = new PolyLineSegment(points.Skip(1), true);
            selectionFigure.Segments.Add(lines);
            PathGeometry geometry = new();
            geometry.Figures.Add(selectionFigure);

            drawingContext.DrawGeometry(fillBrush, drawingPen, geometry);

            // draw anchor points
            
            if (EditMode == ScattergramEditModes.Polygon || EditMode == ScattergramEditModes.Rectangle)
            {
                // Each square is 2 * AnchorPointRadius wide around its point, matching the hit box
                // the edit tools test against. Threshold mode draws no squares.
                foreach (var p in points)
                {
                    drawingContext.DrawRectangle(null, drawingPen, new Rect(p.X - EditToolBase.AnchorPointRadius, p.Y - EditToolBase.AnchorPointRadius, 2 * EditToolBase.AnchorPointRadius, 2 * EditToolBase.AnchorPointRadius));
                }
            }
        }
        
        // draw threshold line

        Pen gridPen = new (Brushes.Gray, 1.0);

        int x = ThresholdX;
        int y = ThresholdY;
        // The lines span 0 to 255 in raw units. This relies on ScatterRect being fixed at 256 by
        // 256, so control and scattergram coordinates coincide apart from the y flip.
        drawingContext.DrawLine(gridPen, new System.Windows.Point(x, 0), new System.Windows.Point(x, 255));
        drawingContext.DrawLine(gridPen, new System.Windows.Point(0, 255 - y), new System.Windows.Point(255, 255 - y));
    }

    #endregion // Rendering

    #region Dependency Properties - Notification Targets
    
    private static void OnEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ScattergramEditor) d).OnEditModeChanged(e);
    }

    private void OnEditModeChanged(DependencyPropertyChangedEventArgs e)
    {
        UpdateEditTool((ScattergramEditModes) e.NewValue);
    }

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ScattergramEditor) d).InvalidateVisual();
    }

    private void UpdateEditTool(ScattergramEditModes editMode)
    {
        switch (editMode)
        {
            case ScattergramEditModes.Threshold:
                m_editTool = new ThresholdEditTool();
                break;
                
            case ScattergramEditModes.Rectangle:
                m_editTool = new RectangleEditTool();
                break;
                
            case ScattergramEditModes.Polygon:
                m_editTool = new PolygonEditTool();
                break;
                
            default:
                // An unrecognized mode keeps the current tool and skips activation.
                return; 
        }
            
        m_editTool.Parent = this;
        // With this fixed rectangle the tools' mapping reduces to a y flip: scattergram point (64,
        // 64) maps to control point (64, 191).
        m_editTool.ScatterRect = new Rect(0, 0, 256, 256);
        // Activate normalizes the shared Selection for the new tool and applies it. For example,
        // threshold mode extends the current bounds to 255 on both axes, while the polygon tool
        // changes only an empty selection.
        m_editTool.Activate();
    }
    
    #endregion // Dependency Properties - Notification Targets
}
