/*
 * Defines a line graphic element that runs only horizontally or vertically from a start point (x1,
 * y1) over a positive length, with the end point derived from the orientation. Every setter for
 * the start, length, orientation and bounding box calls UpdateLinePosition. Once a bounding box
 * has been assigned, that call snaps the line back inside the box when either end leaves it.
 * Negative lengths passed to LineLength or Init become a positive length, and the start moves back
 * by that amount. Hit testing, handles, rendering, scaling, copying and XML storage all read the
 * same few fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics;
/// <summary>
/// Line with a fixed orientation - horizontal or vertical.
/// </summary>
[GraphicElement("FixedOrientationLineGraphics", ImageLayer.Overlay)]
[SimplyConnectedManifold(1)]
public class FixedOrientationLineGraphics : GraphicElement
{
    #region Private fields
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "FixedOrientationLineGraphics";

    /// <summary>
    /// The start point is stored as two values, and the end point is never stored but always
    /// computed by EndPoint.
    /// </summary>
    private double x1;
    private double y1;
    /// <summary>
    /// Kept positive by the LineLength setter and Init, which reject zero and flip negative values,
    /// and defaults to 1.
    /// </summary>
    private double lineLength = 1;
    private Orientation lineOrientation;

    /// <summary>
    /// Until BoundingBox is assigned this is the zero-size rect at the origin, so
    /// IntersectsRectCore and handle 1 use that rect.
    /// </summary>
    private Rect boundingBox = new Rect();
    /// <summary>
    /// Turns true on the first BoundingBox assignment that changes the value, and only then does
    /// UpdateLinePosition clamp the line.
    /// </summary>
    private bool isBoundingBoxSet = false;
    #endregion
    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public FixedOrientationLineGraphics()
        : base("FixedOrientationLineGraphics")
    {
    }
    #endregion
    #region Public properties
    /// <summary>
    /// X position of the starting point.
    /// </summary>
    public double X1
    {
        get
        {
            return x1;
        }
        set
        {
            // The equality guard also ends the chain of nested calls when UpdateLinePosition
            // assigns X1, Y1 and LineLength, each of which calls UpdateLinePosition again.
            if (x1 != value)
            {
                x1 = value;
                // Clamping runs before the notifications, so listeners see the position after it
                // has been fitted into the bounding box.
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("X1");
            }
        }
    }
    /// <summary>
    /// Y position of the starting point.
    /// </summary>
    public double Y1
    {
        get
        {
            return y1;
        }
        set
        {
            if (y1 != value)
            {
                y1 = value;
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("Y1");
            }
        }
    }
    /// <summary>
    /// Length of the line.
    /// </summary>
    public double LineLength
    {
        get
        {
            return lineLength;
        }
        set
        {
            if (lineLength != value)
            {
                if (value == 0)
                {
                    throw new ArgumentException("Length of this line must not be zero.", "value");
                }
                else if(value < 0)
                {
                    // A negative length keeps the same span with the start and end swapped: for a
                    // horizontal line with x1 = 10 and value = -4, lineLength becomes 4 and x1
                    // becomes 6, so the line covers 6 to 10.
                    lineLength = Math.Abs(value);
                    switch (lineOrientation)
                    {
                        case Orientation.Horizontal:
                            // Writes the field directly, so the X1 setter's clamping does not run
                            // here; the UpdateLinePosition call after the switch handles it.
                            x1 -= lineLength;
                            OnVisualPropertyChanged("X1");
                            break;
                        case Orientation.Vertical:
                            y1 -= lineLength;
                            OnVisualPropertyChanged("Y1");
                            break;
                    }
                }
                else
                {
                    lineLength = value;
                }
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("LineLength");
            }
        }
    }
    /// <summary>
    /// Orientation of the line - horizontal or vertical.
    /// </summary>
    public Orientation LineOrientation
    {
        get
        {
            return lineOrientation;
        }
        set
        {
            if (lineOrientation != value)
            {
                // The start and length are kept, so the end point swings about the start, for
                // example from (x1 + length, y1) to (x1, y1 + length).
                lineOrientation = value;
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("LineOrientation");
            }
        }
    }
    /// <summary>
    /// Value of the position bounding box.
    /// </summary>
    public Rect BoundingBox
    {
        get
        {
            return boundingBox;
        }
        set
        {
            if (boundingBox != value)
            {
                boundingBox = value;
                isBoundingBoxSet = true;
                UpdateLinePosition();
                OnPropertyChanged("Geometry");
                OnVisualPropertyChanged("BoundingBox");
            }
        }
    }
    public bool IsBoundingBoxSet
    {
        get { return isBoundingBoxSet; }
    }
    /// <summary>
    /// Builds a new two-point collection on each get, so changes made to the returned collection do
    /// not move the line.
    /// </summary>
    public ObservablePointCollection Points
    {
        get
        {
            ObservablePointCollection points = new ObservablePointCollection();
            points.Add(new Point(X1, Y1));
            points.Add(this.EndPoint);
            return points;
        }
    }

    private Point EndPoint
    {
        get { return lineOrientation == Orientation.Horizontal ? new Point(X1 + lineLength, Y1) : new Point(X1, Y1 + lineLength); }
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Initializing of this element.
    /// </summary>
    /// <param name="startPoint">Starting point of this line.</param>
    /// <param name="length">Length of this line.</param>
    /// <param name="orientation">Orientation of this line.</param>
    public void Init(Point startPoint, double length, Orientation orientation)
    {
        // The exception comes before any state change, so a rejected call leaves the element
        // untouched.
        if (length == 0)
        {
            throw new ArgumentException("Length of this line must not be zero.", "length");
        }
        // we need set LineOrientation first since setting LineLength use LineOrientation
        LineOrientation = orientation;
        if (length < 0)
        {
            // The length is written before X1 and Y1 so that the clamping their setters trigger
            // already works with the new length.
            lineLength = Math.Abs(length);
            switch (lineOrientation)
            {
                case Orientation.Horizontal:
                    // Same span rule as in LineLength: start (10, 5) with length -4 gives start
                    // (6, 5) and length 4.
                    X1 = startPoint.X - lineLength;
                    Y1 = startPoint.Y;
                    break;
                case Orientation.Vertical:
                    X1 = startPoint.X;
                    Y1 = startPoint.Y - lineLength;
                    break;
            }
        }
        else
        {
            lineLength = length;
            X1 = startPoint.X;
            Y1 = startPoint.Y;
        }
        UpdateLinePosition();
    }
    /// <summary>
    /// Scale the x and y offset of a rotated transform.
    /// </summary>
    /// <param name="scale">Scale factor.</param>
    public override void ScaleImageTransform(double scale)
    {
        base.ScaleImageTransform(scale);
        // The start point, the length and a set bounding box are scaled together, then clamping
        // runs once against the scaled box.
        x1 *= scale;
        y1 *= scale;
        lineLength *= scale;
        if (isBoundingBoxSet)
        {
            // Rect.Scale multiplies the position and the size of this struct field in place; with
            // scale 2, a start of (5, 5), length 10 and box (0, 0, 20, 20) become (10, 10), 20 and
            // (0, 0, 40, 40).
            boundingBox.Scale(scale, scale);
        }
        UpdateLinePosition();
        OnPropertyChanged("Geometry");
        OnVisualPropertyChanged("X1");
        OnVisualPropertyChanged("Y1");
        OnVisualPropertyChanged("LineLength");
        OnVisualPropertyChanged("BoundingBox");
    }
    #endregion
    #region Protected methods

    #region BaseClass implementation
    protected override bool IntersectsRectCore(RotatedRect rect)
    {
        // Hit testing uses the bounding box and not the drawn segment. FillContainsWithDetail
        // reports Empty only when the areas share nothing, so overlap or containment in either
        // direction counts as a hit.
        RectangleGeometry geometry = new RectangleGeometry(boundingBox);
        if (geometry != null)
        {
            RectangleGeometry rectGeom = rect.ToGeometry();
            IntersectionDetail detail = rectGeom.FillContainsWithDetail(geometry);
            if (detail != IntersectionDetail.Empty)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Initialize the element inside the view. This method must defined for each new element.
    /// </summary>
    protected override void InitCore(Point startPoint)
    {
        // Places a horizontal line of length 1 at the given point. If a bounding box is already
        // set, each assignment may move it into the box.
        X1 = startPoint.X;
        Y1 = startPoint.Y;
        LineOrientation = Orientation.Horizontal;
        LineLength = 1;
        UpdateLinePosition();
    }
    /// <summary>
    /// Return icon name.
    /// </summary>
    protected override string GetIconNameCore()
    {
        return "OverlayLine";
    }
    /// <summary>
    /// Copy specialized geometry from the specified element.
    /// </summary>
    /// <param name="sourceElement">The source element.</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
        FixedOrientationLineGraphics line = sourceElement as FixedOrientationLineGraphics;
        if (line != null)
        {
            // Fields are copied directly, bypassing the setters, so no clamping runs and no change
            // notifications are raised.
            this.x1 = line.X1;
            this.y1 = line.Y1;
            this.lineLength = line.LineLength;
            this.lineOrientation = line.LineOrientation;
            this.boundingBox = line.boundingBox;
            this.isBoundingBoxSet = line.isBoundingBoxSet;
        }
    }
    protected override System.Collections.Generic.IList<Point> GetPointsCore()
    {
        System.Collections.Generic.List<Point> points = new System.Collections.Generic.List<Point>();
        points.Add(new Point(X1, Y1));
        points.Add(this.EndPoint);
        return points;
    }
    protected override void AdjustHandleSizeCore(double scale)
    {
        // Despite the name, mindim holds the larger of the bounds' width and height.
        double mindim = (Bounds.Width < Bounds.Height ? Bounds.Height : Bounds.Width);
        mindim *= scale;
        // Above 20 the handle size is fixed at 5, and below that it is a quarter of the scaled
        // size with a floor of 1: a larger side of 40 at scale 0.25 gives 10, so HandleSize is
        // 2.5.
        HandleSize = mindim > 20.0 ? 5.0 : (mindim / 4.0 < 1.0 ? 1.0 : mindim / 4.0);
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // Each read falls back to the current value, so a missing attribute leaves that property
        // unchanged; the values go through the setters and may be clamped as they load.
        X1 = st.GetAttributeValue("X1", X1);
        Y1 = st.GetAttributeValue("Y1", Y1);
        LineLength = st.GetAttributeValue("LineLength", LineLength);
        string orientation = st.GetAttributeValue("LineOrientation", PropertyConverter.GetInvariantStringFromEnum(LineOrientation));
        LineOrientation = PropertyConverter.GetEnumFromString(orientation, LineOrientation);
        // The flag is read before the box, but the BoundingBox setter sets it to true whenever the
        // stored box differs from the current one.
        isBoundingBoxSet = st.GetAttributeValue("IsBoundingBoxSet", IsBoundingBoxSet);
        string boundingBoxSt = st.GetAttributeValue("BoundingBox", PropertyConverter.GetInvariantStringFromRect(BoundingBox));
        BoundingBox = PropertyConverter.GetRectFromString(boundingBoxSt, BoundingBox);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SetAttributeValue("X1", X1);
        st.SetAttributeValue("Y1", Y1);
        st.SetAttributeValue("LineLength", LineLength);
        st.SetAttributeValue("LineOrientation", PropertyConverter.GetInvariantStringFromEnum(LineOrientation));
        st.SetAttributeValue("IsBoundingBoxSet", IsBoundingBoxSet);
        st.SetAttributeValue("BoundingBox", PropertyConverter.GetInvariantStringFromRect(BoundingBox));
    }

    protected override HandleCollection GetHandlesCore()
    {
        HandleCollection hc = new HandleCollection();
        Geometry handleGeometry = new LineGeometry(new Point(X1, Y1), EndPoint);
        // The handle's hit area is the segment widened to twice HandleSize. The cursor is
        // perpendicular to the line, north-south for a horizontal line and west-east for a
        // vertical one.
        handleGeometry = handleGeometry.GetWidenedPathGeometry(new Pen(Brushes.Red, HandleSize * 2));
        if (lineOrientation == Orientation.Horizontal)
            hc.Add(new Handle(this, 0, handleGeometry, Cursors.SizeNS)); //SizeNS
        else
            hc.Add(new Handle(this, 0, handleGeometry, Cursors.SizeWE)); //SizeWE
        // background bounding box
        hc.Add(new Handle(this, 1, new RectangleGeometry(boundingBox), Cursors.Arrow));
        return hc;
    }

    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
        // Line
        drawingContext.DrawLine(GetLinePen(renderContext), new Point(X1, Y1), EndPoint);
    }

    protected override Pen GetBoundsPenCore(double scale)
    {
        return new Pen(Stroke, 1);
    }

    protected override Geometry GetGeometryCore()
    {
        LineGeometry geo = new LineGeometry();
        geo.StartPoint = new Point(X1, Y1);
        geo.EndPoint = this.EndPoint;
        return geo;
    }

    protected override GraphicElementText EnableAndReturnCustomTextCore(bool enable)
    {
        return null;
    }

    #endregion
    #region Private methods

    /// <summary>
    /// Update line position in the selected bounding box.
    /// </summary>
    private void UpdateLinePosition()
    {
        if (!isBoundingBoxSet)
        {
            return;
        }
        // Rect.Contains includes the edges. If either end is outside, the whole line is reset: for
        // box (0, 0, 100, 50), a horizontal line from (90, 10) with length 30 ends at 120, so it
        // becomes X1 = 0, Y1 = 25, and length 30 is kept because it fits the width of 100.
        if (!BoundingBox.Contains(new Point(X1, Y1)) || !BoundingBox.Contains(EndPoint))
        {
            switch (lineOrientation)
            {
                case Orientation.Horizontal:
                    X1 = BoundingBox.Left;
                    Y1 = (BoundingBox.Bottom + BoundingBox.Top) / 2;
                    // Length is only ever shortened to fit the box, never lengthened.
                    if (LineLength > boundingBox.Width)
                    {
                        LineLength = boundingBox.Width;
                    }
                    break;
                case Orientation.Vertical:
                    X1 = (boundingBox.Right + boundingBox.Left) / 2;
                    Y1 = boundingBox.Top;
                    if (LineLength > boundingBox.Height)
                    {
                        LineLength = boundingBox.Height;
                    }
                    break;
            }
        }
    }
    #endregion
    #endregion
}
