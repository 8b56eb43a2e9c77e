using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Colocalization.data;
using Colocalization.Properties;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;

namespace Colocalization.wpf;

/// <summary>
/// Base class for interpreting user input to edit scattergram visualization. 
/// </summary>
internal abstract class EditToolBase
{
    #region Cursors

    // note that the key/mouse input processing is handled exclusively here, so
    // these do not need to be defined statically, they could be created in the
    // constructor; however, static initialization is marginally faster; keep it 
    // that way unless the amount of static memory turns out to be problematic, 
    // it's never unloaded anyway 

    public static Cursor CursorMove = new(new MemoryStream(Resources.cursor_move));

    public static Cursor CursorAdd = new(new MemoryStream(Resources.cursor_add));

    public static Cursor CursorRemove = new(new MemoryStream(Resources.cursor_remove));

    public static Cursor CursorSeletect = new(new MemoryStream(Resources.cursor_select));

    #endregion // Cursors

    #region Properties

    /// <summary>
    /// Gets or sets a reference to the <see cref="ScattergramEditor"/> instance.
    /// </summary>
    public ScattergramEditor Parent { get; set; }

    /// <summary>
    /// Gets or sets the location and size of the underlying 256x256 <see cref="Scattergram"/>.
    /// </summary>
    public Rect ScatterRect;

    #endregion // Properties

    #region Constants

    /// <summary>
    /// Sentinel for coordinates outside the 256x256 grid; callers compare against it or place it at
    /// control position -1,-1.
    /// </summary>
    protected static Point OutOfBounds = new(-1, -1);

    public const int AnchorPointRadius = 3;

    #endregion // Constants

    #region Virtual Methods

    /// <summary>
    /// Called to activte an edit tool. Use to initialize or normalize the edit state.
    /// </summary>
    public abstract void Activate();

    /// <summary>
    /// Called when the mouse moves acros the control.
    /// </summary>
    /// <param name="e">Event parameters</param>
    public abstract void OnMouseMove(MouseEventArgs e);

    /// <summary>
    /// Called when the left mouse button is pressed.
    /// </summary>
    /// <param name="e">Event parameters</param>
    public abstract void OnMouseLeftButtonDown(MouseEventArgs e);

    /// <summary>
    /// Called when the left mouse button is released.
    /// </summary>
    /// <param name="e">Event parameters</param>
    public abstract void OnMouseLeftButtonUp(MouseEventArgs e);

    /// <summary>
    /// Called when a key is pressed.
    /// </summary>
    /// <param name="e">Event parameters</param>
    public virtual void OnKeyDown(KeyEventArgs e) {}

    /// <summary>
    /// Called when a key is released.
    /// </summary>
    /// <param name="e">Event parameters</param>
    public virtual void OnKeyUp(KeyEventArgs e) {}

    #endregion // Virtual Methods

    #region Helper Methods

    public static Point[] GetControlPoints(Point[] points, Rect scatterRect)
    {
        // NOTE:
        // We take a rational approach here instead of using rounding for mapping
        // input coordinates to pixel locations. Otherwise, programmatic value 
        // changes (using keyboard or external controls) would result in non-fluent 
        // transitions from pixel to pixel, thus creating visual jitter.

        double scaleX = scatterRect.Width / 256d;
        double scaleY = scatterRect.Height / 256d;
        double offsetX = scatterRect.X;
        double offsetY = scatterRect.Y;

        Point[] translated = new Point[points.Length];

        for (int i = 0; i < points.Length; ++i)
        {
            Point p = points[i];

            // Points outside 0..255 are not clamped but replaced with the sentinel, so they never
            // land at a drawable position.
            if (p.X < 0 || p.X > 255 || p.Y < 0 || p.Y > 255)
            {
                translated[i] = OutOfBounds;
                continue;
            }

            // This flip runs on the local copy only; the caller's array keeps grid orientation.
            p.Y = 255 - p.Y; // 0 (zero) level must be at lower left corner

            double x = p.X * scaleX + offsetX;
            double y = p.Y * scaleY + offsetY;
            translated[i] = new Point((int) Math.Round(x), (int) Math.Round(y));
        }

        return translated;    
    }

    public Point GetScattergramPos(MouseEventArgs e)
    {
        return GetScattergramPos(e.GetPosition(Parent));
    }

    protected Point GetControlPos(Point scattergramLocation)
    {
        return GetControlPoints([ scattergramLocation ], ScatterRect)[0];
    }

    /// <summary>
    /// Inverse of GetControlPoints: control coordinates to grid coordinates, with the Y axis
    /// flipped back.
    /// </summary>
    protected Point GetScattergramPos(System.Windows.Point controlLocation)
    {
        // Rect.Contains includes the right and bottom edges, so an edge position reaches the
        // scaling below.
        if (!ScatterRect.Contains(controlLocation))
            return OutOfBounds;

        // scale to 256x256
        double cx = ScatterRect.Width;
        double cy = ScatterRect.Height;
        double x = controlLocation.X - ScatterRect.X;
        double y = controlLocation.Y - ScatterRect.Y;
        // Example: with a 256 px rect, control x 100.4 gives 100.4 and rounds to 100; on the far
        // edge x reaches 256.
        x = x * 256d / cx;
        y = y * 256d / cy;

        // flip y (0 level at lower left corner)
        Point p = new((int) Math.Round(x), (int) Math.Round(y));
        // Rounding can make Y 256 at the top edge, which becomes -1 here; callers get a value just
        // outside 0..255.
        p.Y = 255 - p.Y;

        return p;
    }

    protected System.Windows.Point ClipToScattergram(MouseEventArgs e)
    {
        System.Windows.Point p = e.GetPosition(Parent);

        // Pulls positions dragged outside the plot back onto its edge, so a drag keeps editing
        // instead of jumping to the sentinel.
        if (p.X < ScatterRect.Left) p.X = ScatterRect.Left;
        if (p.Y < ScatterRect.Top) p.Y = ScatterRect.Top;
        if (p.X >= ScatterRect.Right) p.X = ScatterRect.Right - 1;
        if (p.Y >= ScatterRect.Bottom) p.Y = ScatterRect.Bottom - 1;

        // This second clamp is in control units; it matches grid units only because the editor
        // places ScatterRect at 0,0 with size 256.
        p.X = Math.Clamp(p.X, 0d, 255d);
        p.Y = Math.Clamp(p.Y, 0d, 255d);

        return p;
    }

    /// <summary>
    /// Tests whether a mouse position is over any of the anchor points 
    /// of the currently selected shape. If so, returns the index of the
    /// anchor point in the underlying array of scattergram points, see
    /// <see cref="ColocSelection.Points"/> for more info.
    /// </summary>
    /// <param name="e">Event parameters, the <see cref="MouseEventArgs.GetPosition"/>
    /// method will be used to obtain the mouse position</param>
    /// <returns>The index of the anchor point, or <c>-1</c> if the 
    /// mouse was not up any</returns>
    protected int FindAnchorPoint(MouseEventArgs e)
    {
        return FindAnchorPoint(e.GetPosition(Parent));
    }

    protected int FindAnchorPoint(System.Windows.Point mousePos)
    {
        // Hit testing is in control space: anchors are mapped forward, not the mouse mapped back,
        // so the radius stays in screen pixels.
        Point[] anchorPoints = Parent.Selection.GetPoints();
        anchorPoints = GetControlPoints(anchorPoints, ScatterRect);

        for (int index = 0; index < anchorPoints.Length; ++index)
        {
            Point anchorPoint = anchorPoints[index];

            // A square hit box of side 2 * AnchorPointRadius + 1; the lowest matching index wins
            // where anchors overlap.
            if (mousePos.X >= anchorPoint.X - AnchorPointRadius &&
                mousePos.X <= anchorPoint.X + AnchorPointRadius &&
                mousePos.Y >= anchorPoint.Y - AnchorPointRadius &&
                mousePos.Y <= anchorPoint.Y + AnchorPointRadius)
            {
                return index;
            }
        }

        return -1;
    }

    #endregion // Helper Methods
}

/// <summary>
/// Edit tool that interprets user input in terms of threshold adjustment.
/// </summary>
internal class ThresholdEditTool : EditToolBase
{
    public override void Activate()
    {
        ColocSelection selection = Parent.Selection;

        // Threshold mode always pins the selection's far corner at 255,255; an empty selection
        // starts from 64,64.
        if (selection.IsEmpty)
        {
            selection.Set(Rectangle.FromLTRB(64, 64, 255, 255));
        }
        else
        {
            Rectangle bounds = selection.Bounds;
            // Keeps the existing lower corner and stretches the selection to the maximum of both
            // channels.
            selection.Set(Rectangle.FromLTRB(bounds.Left, bounds.Top, 255, 255));
        }
        
        Parent.ApplySelection(selection, false);
    }

    private bool m_isEditing;

    public override void OnMouseMove(MouseEventArgs e)
    {
        if (!m_isEditing)
        {
            Parent.Cursor = Cursors.Cross; // handle visible cursor
            return;
        }

        Update(e, true);
    }

    public override void OnMouseLeftButtonDown(MouseEventArgs e)
    {
        // Editing starts only if capture succeeds, so release and move events keep arriving while
        // the drag leaves the control.
        if (Parent.CaptureMouse())
        {
            e.Handled = true;
            m_isEditing = true;
            Update(e, true);
        }
    }

    public override void OnMouseLeftButtonUp(MouseEventArgs e)
    {
        if (m_isEditing)
        {
            e.Handled = true;
            Parent.ReleaseMouseCapture();
            m_isEditing = false;
            // The last update with preview false marks the end of the drag for ApplySelection
            // listeners.
            Update(e, false);
        }
    }

    private void Update(MouseEventArgs e, bool preview)
    {
        Point p = GetScattergramPos(ClipToScattergram(e));

        ColocSelection selection = Parent.Selection;
        // The dragged point sets the lower bound of both channels; the upper bound stays at 255.
        selection.Set(Rectangle.FromLTRB(p.X, p.Y, 255, 255));
        Parent.ApplySelection(selection, preview);
    }
}

/// <summary>
/// Edit tool that interprets user input in terms of rectangular region drawing and editing.
/// </summary>
internal class RectangleEditTool : EditToolBase
{
    public override void Activate()
    {
        ColocSelection selection = Parent.Selection;

        if (selection.IsEmpty)
        {
            selection.Set(Rectangle.FromLTRB(64, 64, 255, 255));
        }
        else
        {
            // Reset to the bounding box so a polygon left by another tool becomes a four-point
            // rectangle.
            selection.Set(selection.Bounds);
        }

        Parent.ApplySelection(selection, false);
    }
        
    private Point m_mouseDownPos;
    private int m_anchorPointIndex;
    private bool m_isEditing;

    public override void OnMouseMove(MouseEventArgs e)
    {
        if (!m_isEditing)
        {
            // check whether the mouse is over an anchor point and change cursor if so
            
            if (FindAnchorPoint(e) != -1)
                Parent.Cursor = CursorMove;
            else
                Parent.Cursor = Cursors.Cross; // gives display priority to system cursor
            
            return;
        }
        
        Update(e, true);
    }
        
    public override void OnMouseLeftButtonDown(MouseEventArgs e)
    {
        if (Parent.CaptureMouse())
        {
            e.Handled = true;
                
            m_isEditing = true;
            // Remembered as the fixed corner of a new rectangle when the press is not on an
            // anchor.
            m_mouseDownPos = GetScattergramPos(ClipToScattergram(e));
            // -1 means draw a new rectangle from the press point; otherwise drag that corner.
            m_anchorPointIndex = FindAnchorPoint(e);
            
            Update(e, true);
        }
    }
        
    public override void OnMouseLeftButtonUp(MouseEventArgs e)
    {
        if (m_isEditing)
        {
            e.Handled = true;
            
            Parent.ReleaseMouseCapture();
            // Final update before resetting the index, so the release is applied in the same mode
            // as the drag.
            Update(e, false);
            m_isEditing = false;
            m_anchorPointIndex = -1;
        }
    }

    private void Update(MouseEventArgs e, bool preview)
    {
        Point p = GetScattergramPos(ClipToScattergram(e));
        ColocSelection selection = Parent.Selection;

        // Editing or drawing?

        if (m_anchorPointIndex == -1)
        {
            // compute co-ordinates

            int left = Math.Min(m_mouseDownPos.X, p.X);
            int right = Math.Max(m_mouseDownPos.X, p.X);
            int top = Math.Min(m_mouseDownPos.Y, p.Y);
            int bottom = Math.Max(m_mouseDownPos.Y, p.Y);

            // define selection

            selection.Set(Rectangle.FromLTRB(left, top, right, bottom));
        }
        else
        {
            Point[] points = selection.GetPoints();

            // move y values with anchor point
            
            if (m_anchorPointIndex == 0 || m_anchorPointIndex == 1)
            {
                points[0].Y = p.Y;
                points[1].Y = p.Y;
            }
            else // 2, 3, see anchor points
            {
                points[2].Y = p.Y;
                points[3].Y = p.Y;
            }
            
            // move x values with anchor point
            
            if (m_anchorPointIndex == 1 || m_anchorPointIndex == 2)
            {
                points[1].X = p.X;
                points[2].X = p.X;
            }
            else // 0, 3, see anchor points
            {
                points[0].X = p.X;
                points[3].X = p.X;
            }
            
            selection.Set(points);
        }
            
        Parent.ApplySelection(selection, preview);
    }
}

/// <summary>
/// Edit tool that interprets user input in terms of polygon drawing and editing.
/// </summary>
internal class PolygonEditTool : EditToolBase
{
    public override void Activate()
    {
        ColocSelection selection = Parent.Selection;

        // The default polygon is created only when the selection is empty; an existing shape,
        // rectangle included, is kept as is.
        if (selection.IsEmpty)
        {
            // create a polygon with 45 degree slopes down then 135 degree slope 
            
            selection.Set(new Point[]
            {
                new(128, 224),
                new(224, 128),
                new(83, 58),
                new(58, 83)
            });

            Parent.ApplySelection(selection, false);
        }
    }

    private int m_anchorPointIndex;
    private bool m_isEditing;

    public override void OnMouseMove(MouseEventArgs e)
    {
        if (m_isEditing)
        {
            Update(e, true);
        }
        else
        {
            UpdateCursor(e);
        }
    }

    public override void OnMouseLeftButtonDown(MouseEventArgs e)
    {
        int mouseOverAnchorPointIndex = FindAnchorPoint(e);
        
        // norification / test CTRL press 
        bool isControlPressed = Keyboard.Modifiers == ModifierKeys.Control;
        bool isInsideScatterRect = ScatterRect.Contains(e.GetPosition(Parent));

        if (mouseOverAnchorPointIndex == -1 && isControlPressed && isInsideScatterRect)
        {
            // CTRL+Click: Add new anchor point (when not clicking OnAnchorPoint) at position

            Point newPoint = GetScattergramPos(ClipToScattergram(e));
            ColocSelection newSelection = Parent.Selection;

            // get current anchor points

            Point[] selectionPoints = newSelection.GetPoints();
            // With fewer than three points there are no usable edges, so new points are appended.
            if (selectionPoints is null || selectionPoints.Length == 0)
            {
                // no selection
                selectionPoints = [ newPoint ];
            }
            else if (selectionPoints.Length < 3)
            {
                // only 1 or 2 points
                Array.Resize(ref selectionPoints, selectionPoints.Length + 1);
                selectionPoints[^1] = newPoint;
            }
            else
            {
                // find closest line segment and add point

                int closestLineIndex = FindClosestLine(selectionPoints, newPoint);

                // FindClosestLine returns the edge's second endpoint index; inserting the point
                // there puts it between the edge's endpoints.
                if (closestLineIndex >= 0)
                {
                    Point[] pointsOld = selectionPoints;
                    selectionPoints = new Point[pointsOld.Length + 1];

                    // Index 0 means the closing edge from the last point to the first, so the new
                    // point goes at the front.
                    if (closestLineIndex > 0) // copy everything before if the line was not right after the first point
                        Array.Copy(pointsOld, 0, selectionPoints, 0, closestLineIndex);

                    // Always true because the index is below the old length; the tail shifts one
                    // place to the right.
                    if (closestLineIndex < pointsOld.Length) // copy everything after if the line was not the last
                        Array.Copy(pointsOld, closestLineIndex, selectionPoints, closestLineIndex + 1, pointsOld.Length - closestLineIndex);

                    selectionPoints[closestLineIndex] = newPoint; // and insert new point
                }
            }

            newSelection.Set(selectionPoints);
            Parent.ApplySelection(newSelection, false);
            UpdateCursor(e);
            e.Handled = true;
        }
        else if (mouseOverAnchorPointIndex != -1 && isControlPressed)
        {
            // CTRL+Click: Delete anchor point at mouse position
            
            ColocSelection newSelection = Parent.Selection;
            Point[] selectionPoints = newSelection.GetPoints();
            // Deleting works on any vertex count, down to one point left.
            Point[] newSelectionPoints = new Point[selectionPoints.Length - 1];

            // add all points before the anchor point to be removed 

            if (mouseOverAnchorPointIndex > 0)
                Array.Copy(selectionPoints, 0, newSelectionPoints, 0, mouseOverAnchorPointIndex);

            // add all points after the anchor point to be removed 

            if (mouseOverAnchorPointIndex < selectionPoints.Length - 1)
                Array.Copy(selectionPoints, mouseOverAnchorPointIndex + 1, newSelectionPoints, mouseOverAnchorPointIndex, selectionPoints.Length - mouseOverAnchorPointIndex - 1);

            newSelection.Set(newSelectionPoints);
            Parent.ApplySelection(newSelection, false);
            UpdateCursor(e);
            e.Handled = true;
        }
        else if (mouseOverAnchorPointIndex != -1 && Parent.CaptureMouse())
        {
            // start editing

            m_anchorPointIndex = mouseOverAnchorPointIndex;
            m_isEditing = true;
            Update(e, true);
            e.Handled = true;
        }
    }
    
    public override void OnMouseLeftButtonUp(MouseEventArgs e)
    {
        if (m_isEditing)
        {
            e.Handled = true;
            Parent.ReleaseMouseCapture();
            Update(e, false);
            m_isEditing = false;
            m_anchorPointIndex = -1;
        }
    }

    /// <summary>
    /// The cursor depends on Ctrl, so pressing or releasing a key must refresh it without a mouse
    /// move.
    /// </summary>
    public override void OnKeyDown(KeyEventArgs e)
    {
        System.Windows.Point p = Mouse.GetPosition(Parent);
        UpdateCursor(p);
    }

    public override void OnKeyUp(KeyEventArgs e)
    {
        System.Windows.Point p = Mouse.GetPosition(Parent);
        UpdateCursor(p);
    }

    private void UpdateCursor(MouseEventArgs e)
    {
        UpdateCursor(e.GetPosition(Parent));
    }

    private void UpdateCursor(System.Windows.Point mousePos)
    {
        int mouseOverAnchorPointIndex = FindAnchorPoint(mousePos);
        bool isControlPressed = Keyboard.Modifiers == ModifierKeys.Control;

        if (mouseOverAnchorPointIndex != -1)
        {
            if (isControlPressed)
                Parent.Cursor = CursorRemove; // delete point
            else
                Parent.Cursor = CursorMove; // move point
        }
        else
        {
            if (isControlPressed)
                Parent.Cursor = CursorAdd; // new point
            else
                Parent.Cursor = Cursors.Arrow; // default
        }
    }

    /// <summary>
    /// Finds the polygon line segment that is closest to the specified point.
    /// </summary>
    /// <param name="points">The points.</param>
    /// <param name="p">The p.</param>
    /// <returns>Returns the index of the second end point of the line segment.
    /// <para>For 
    /// example, specfiy <paramref name="points"/> as <c>{ 6, 2, 5 }</c> and <paramref name="p"/> 
    /// at <c>{ 3, 4 }</c>, the function would return <c>1</c> because the line from 
    /// <c>points[0]</c> to <c>points[1]</c> is closest to <paramref name="p"/>.</para>
    /// </returns>
    private int FindClosestLine(Point[] points, Point p)
    {
        if (points is null || points.Length == 0) return -1;

        // find the line (point from points[i] to points[i+1]) that is closest to the 
        // new anchor point by testing all line segments 

        double minDistance = double.MaxValue;
        int closestLineIndex = -1;
            
        for (int i = 0; i < points.Length; ++i)
        {
            // Wraps to index 0 so the closing edge from the last to the first point is tested too.
            int j = (i + 1) % points.Length;
            double d = GetDistance(points[i], points[j], p);

            // Strict less-than keeps the first edge on ties.
            if (d < minDistance)
            {
                minDistance = d;
                closestLineIndex = j; // consider the 2nd end point of the line segment
            }
        }

        return closestLineIndex;
    }

    /// <summary>
    /// Gets the distance of the point p to line segment formed by the points <paramref name="a" /> and
    /// <paramref name="b" />.
    /// </summary>
    /// <param name="a">The first end point of the line segment.</param>
    /// <param name="b">The second end point of the line segment.</param>
    /// <param name="p">The point in question.</param>
    private double GetDistance(Point a, Point b, Point p)
    {
        // special case, a and b are the same point
        
        if (a == b)
        {
            // direct distance in this case
            
            double dx1 = a.X - p.X;
            double dy1 = a.Y - p.Y;
            return Math.Sqrt(dx1 * dx1 + dy1 * dy1);
        }

        Point b_minus_a = new(p.X - a.X, p.Y - a.Y);
        Point c_minus_d = new(b.X - a.X, b.Y - a.Y);

        double dotProduct = b_minus_a.X * c_minus_d.X + b_minus_a.Y * c_minus_d.Y;
        double lenSquared_c_minus_d = c_minus_d.X * c_minus_d.X + c_minus_d.Y * c_minus_d.Y;
        double t = dotProduct / lenSquared_c_minus_d;
            
        // clamp at ends
        
        if (t < 0.001) t = 0.001;
        if (t > 0.999) t = 0.999;
            
        double px = a.X + t * c_minus_d.X;
        double py = a.Y + t * c_minus_d.Y; // get proj
            
        double dx2 = px - p.X;
        double dy2 = py - p.Y;

        return Math.Sqrt(dx2 * dx2 + dy2 * dy2);
    }

    private void Update(MouseEventArgs e, bool preview)
    {
        Point p = GetScattergramPos(ClipToScattergram(e));
        ColocSelection selection = Parent.Selection;
        System.Drawing.Point[] points = selection.GetPoints();
        // The grabbed point moves freely; self-intersecting polygons are not prevented.
        points[m_anchorPointIndex] = p; // update anchor point position
        selection.Set(points);
        Parent.ApplySelection(selection, preview);
    }
}
