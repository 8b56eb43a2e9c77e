using calnera.browser.drawing;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace projection;

/// <summary>
/// Implements the selection annotation figure and the mouse interaction logic and set the precondition of the selection area for the projection
/// </summary>
internal class CanvasInteractor
{
    /// <summary>
    /// Create means a drag is in progress; Selection is never assigned in this class, so the
    /// MouseDown branch for it only runs if the mode is set elsewhere.
    /// </summary>
    private enum ToolMode { None, Create, Selection }
        
    public CanvasInteractor()
    {
        // The figure is created once and reused across canvases; only its membership in a canvas
        // feedback layer changes.
        m_selectionFigure = new calnera.browser.drawing.RectangleAnnotationFigure(0L);
            
        m_selectionFigure.ForegroundColor = System.Drawing.Color.FromArgb(255, 51,153,255);
        m_selectionFigure.BackgroundColor = System.Drawing.Color.FromArgb(0x48, 0, 0x63, 0xC6);

        m_selectionFigure.Fill = true;
        // Hidden until a drag passes the drag threshold or Selection is assigned, so a fresh
        // interactor shows nothing.
        m_selectionFigure.Visible = false;

        m_mode = ToolMode.None;
    }

    /// <summary>
    /// Canvas
    /// </summary>
    public Canvas Canvas
    {
        get
        {
            return m_canvas;
        }
        set
        {
            // Unhook from the previous canvas first so its mouse events stop driving this figure
            // and the figure is not left in two feedback layers.
            if (m_canvas != null)
            {
                m_canvas.MouseDown -= handleMouseDown;
                m_canvas.MouseMove -= handleMouseMove;
                m_canvas.MouseUp -= handleMouseUp;

                var f = m_selectionFigure as RectangleAnnotationFigure;
                m_canvas.FeedbackLayer.remove(f);
            }

            m_canvas = value;

            // Assigning null only detaches; the figure stays hidden or visible as it was but is in
            // no layer.
            if (value != null)
            {
                m_canvas.MouseDown += handleMouseDown;
                m_canvas.MouseMove += handleMouseMove;
                m_canvas.MouseUp += handleMouseUp;

                var f = m_selectionFigure as RectangleAnnotationFigure;
                m_canvas.FeedbackLayer.add(f);
            }

            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// SelectionChanged
    /// </summary>
    public event EventHandler SelectionChanged;

    /// <summary>
    /// Selection
    /// </summary>
    public System.Drawing.Rectangle Selection
    {
        get
        {
            var ret = m_selectionFigure.RectangleRegion;
            GC.KeepAlive(this);
            return ret;
        }
        set
        {
            // Setting Selection does not clip to the canvas bounds and does not raise
            // SelectionChanged; only a finished drag does.
            m_selectionFigure.RectangleRegion = value;

            m_selectionFigure.Visible = true;
            m_selectionFigure.update();

            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Hides the selection figure and sets its rectangle to Empty.
    /// </summary>
    public void Clear()
    {
        m_selectionFigure.Visible = false;

        // Clear also raises no SelectionChanged, so listeners must be told by the caller.
        m_selectionFigure.RectangleRegion = Rectangle.Empty;
        m_selectionFigure.update();

        GC.KeepAlive(this);
    }

    /// <summary>
    /// This method is called from the MouseDown event handler of the Canvas. It implements the initial behaviour to create a selection rectangle. 
    /// (see: StartCreate()). If Selection Mode is active, it starts the mode to create a new selection rectanlge if the current location is not part of existing selection.
    /// </summary>
    private void handleMouseDown(object sender, MouseEventArgs e)
    {
        switch (m_mode)
        {
            case ToolMode.None:
                {
                    var location = e.Location;
                    // With no drag active, any press starts a new selection, replacing the
                    // previous one once the mouse moves far enough.
                    StartCreate(location);
                    break;
                }
            case ToolMode.Selection:
                {
                    var location = e.Location;
                    var cursor = m_selectionFigure.getMouseCursor(location);
                    if (cursor == calnera.browser.drawing.ObjectMouseCursor.OMC_OUTSIDE)
                    {
                        var l = e.Location;
                        StartCreate(l);
                    }
                    break;
                }
        }

        GC.KeepAlive(this);
    }

    /// <summary>
    /// This method is called from the MouseMove event of the Canvas. It checks if the create mode is active (see: m_mode) and updates the Selection rectangle.
    /// </summary>
    private void handleMouseMove(object sender, MouseEventArgs e)
    {
        if (m_mode == ToolMode.Create)
        {
            var location = e.Location;
            UpdateSelectionRectangel(location);
        }

        GC.KeepAlive(this);
    }

    /// <summary>
    /// This method is called from the MouseUp event of the Canvas. It checks if the mouse has beend moved and the SelectionChanged event with an empty event args if moved.
    /// it will also reset the mode and m_mouseMoved
    /// </summary>
    private void handleMouseUp(object sender, MouseEventArgs e)
    {
        if (m_mode == ToolMode.Create)
        {
            var location = e.Location;
            UpdateSelectionRectangel(location);

            // A click without enough movement keeps the previous rectangle and fires no event;
            // both paths return to None.
            if (m_mouseMoved)
            {
                var args = EventArgs.Empty;

                // EventArgs carries nothing; listeners read the Selection property for the new
                // rectangle.
                if (SelectionChanged != null)
                    SelectionChanged(this, args);

                m_mode = ToolMode.None;
            }
            else
            {
                m_mode = ToolMode.None;
            }
        }
    }

    /// <summary>
    /// This method starts the create mode. The preconditions for the selection area are that the canvas has a scaled bounds for its canvas
    /// (see: m_canvas.ScaledBounds). The private member m_mouseDown value is set to the passed location, it is the reference point of the 
    /// selection rectangle. m_mouseMoved will be reset likewise. The mode will be change to toool mode crate.
    /// </summary>
    /// <param name="location"></param>
    private void StartCreate(Point location)
    {
        var scaledBounds = m_canvas.ScaledBounds;
        // With no image area there is nothing to select, so the mode stays unchanged and later
        // moves are ignored.
        if (scaledBounds.IsEmpty)
        {
            GC.KeepAlive(this);
            return;
        }

        m_mouseDown = location;
        // Reset so the threshold check in UpdateSelectionRectangel starts fresh for each drag.
        m_mouseMoved = false;

        m_mode = ToolMode.Create;
    }

    private void UpdateSelectionRectangel(Point p2)
    {
        // Normalise so the rectangle is valid whichever direction the user drags; e.g. down at
        // (50,40), now at (20,60) gives x=20, y=40, width=30, height=20.
        var x = Math.Min(m_mouseDown.X, p2.X);
        var y = Math.Min(m_mouseDown.Y, p2.Y);
        var width = Math.Abs(p2.X - m_mouseDown.X);
        var height = Math.Abs(p2.Y - m_mouseDown.Y);

        var p = System.Windows.Forms.SystemInformation.DragSize;
        // Width and height are doubled because the drag size box is centred on the press point;
        // with a 4x4 drag size, 3 pixels in either axis counts as moved.
        var moved = width * 2 > p.Width || height * 2 > p.Height;
        // Sticky: once the threshold is passed, moving back near the start point still updates the
        // rectangle.
        m_mouseMoved |= moved;

        if (m_mouseMoved)
        {
            var selectionRect = m_canvas.ScaledBounds;
            var selection = new System.Drawing.Rectangle(x, y, width, height);
            // Clipped to the scaled image bounds; a drag entirely outside yields Rectangle.Empty.
            selection = Rectangle.Intersect(selection, selectionRect);

            m_selectionFigure.RectangleRegion = selection;

            m_selectionFigure.Visible = true;
            m_selectionFigure.update();
        }


        GC.KeepAlive(this);
    }

    /// <summary>
    /// Maps the figure's hit-test result to a resize or move cursor; edge and corner codes share
    /// cursors by axis.
    /// </summary>
    private void UpdateCursor(Point location)
    {
        var cursor = m_selectionFigure.getMouseCursor(location);

        switch (cursor)
        {
            case calnera.browser.drawing.ObjectMouseCursor.OMC_OUTSIDE:
                m_canvas.Cursor = Cursors.Default;
                break;
            case calnera.browser.drawing.ObjectMouseCursor.OMC_INSIDE:
                m_canvas.Cursor = Cursors.SizeAll;
                break;
            case calnera.browser.drawing.ObjectMouseCursor.OMC_LEFT_RIGHT:
            case calnera.browser.drawing.ObjectMouseCursor.OMC_RIGHT:
                m_canvas.Cursor = Cursors.SizeWE;
                break;
            case calnera.browser.drawing.ObjectMouseCursor.OMC_TOP_DOWN:
            case calnera.browser.drawing.ObjectMouseCursor.OMC_DOWN:
                m_canvas.Cursor = Cursors.SizeNS;
                break;
            case calnera.browser.drawing.ObjectMouseCursor.OMC_TOP_LEFT:
            case calnera.browser.drawing.ObjectMouseCursor.OMC_RIGHT_BOTTOM:
                m_canvas.Cursor = Cursors.SizeNWSE;
                break;
            case calnera.browser.drawing.ObjectMouseCursor.OMC_BOTTOM_LEFT:
            case calnera.browser.drawing.ObjectMouseCursor.OMC_TOP_RIGHT:
                m_canvas.Cursor = Cursors.SizeNESW;
                break;
            default:
                m_canvas.Cursor = Cursors.Default;
                break;
        }

        GC.KeepAlive(this);
    }

    private Canvas m_canvas;
    private ToolMode m_mode;
    private RectangleAnnotationFigure m_selectionFigure;
    private System.Drawing.Point m_mouseDown;
    private bool m_mouseMoved;
}
