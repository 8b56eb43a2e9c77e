namespace calnera.browser.drawing
{
    /// <summary>
    /// Where the mouse is over a figure, which tells the edit a drag does: move it (inside),
    /// resize it from an edge or a corner, or nothing (outside). The callers name the same places
    /// in several ways; each name below is one of the ten places.
    /// </summary>
    public enum ObjectMouseCursor
    {
        OMC_OUTSIDE = 0,
        OMC_INSIDE,
        OMC_LEFT_RIGHT,
        OMC_RIGHT,
        OMC_TOP_DOWN,
        OMC_DOWN,
        OMC_TOP_LEFT,
        OMC_TOP_RIGHT,
        OMC_BOTTOM_LEFT,
        OMC_RIGHT_BOTTOM,

        Outside = OMC_OUTSIDE,
        Default = OMC_OUTSIDE,
        DEFAULT = OMC_OUTSIDE,
        NONE = OMC_OUTSIDE,
        Inside = OMC_INSIDE,
        Move = OMC_INSIDE,
        MOVEAREA = OMC_INSIDE,
        RESIZE_MOVE = OMC_INSIDE,
        Left = OMC_LEFT_RIGHT,
        LEFTSIDEARROW = OMC_LEFT_RIGHT,
        RESIZE_LEFT = OMC_LEFT_RIGHT,
        Right = OMC_RIGHT,
        RIGHTSIDEARROW = OMC_RIGHT,
        RESIZE_RIGHT = OMC_RIGHT,
        Top = OMC_TOP_DOWN,
        TOPSIDEARROW = OMC_TOP_DOWN,
        RESIZE_TOP = OMC_TOP_DOWN,
        Bottom = OMC_DOWN,
        BOTTOMSIDEARROW = OMC_DOWN,
        RESIZE_BOTTOM = OMC_DOWN,
        UpperLeft = OMC_TOP_LEFT,
        RESIZEFROMTOPLEFT = OMC_TOP_LEFT,
        RESIZE_TOP_LEFT = OMC_TOP_LEFT,
        UpperRight = OMC_TOP_RIGHT,
        RESIZEFROMTOPRIGHT = OMC_TOP_RIGHT,
        RESIZE_TOP_RIGHT = OMC_TOP_RIGHT,
        LowerLeft = OMC_BOTTOM_LEFT,
        RESIZEFROMBOTTOMLEFT = OMC_BOTTOM_LEFT,
        RESIZE_BOTTOM_LEFT = OMC_BOTTOM_LEFT,
        LowerRight = OMC_RIGHT_BOTTOM,
        RESIZEFROMBOTTOMRIGHT = OMC_RIGHT_BOTTOM,
        RESIZE_BOTTOM_RIGHT = OMC_RIGHT_BOTTOM,
    }
}
