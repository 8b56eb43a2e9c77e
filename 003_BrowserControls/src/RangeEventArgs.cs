/*
 * Event data carrying two flags, one for the left border and one for the right.
 */
using System;

namespace BrowserControls;

public class RangeEventArgs : EventArgs
{
    public bool Right;
    public bool Left;

    public RangeEventArgs(bool leftBorder, bool rightBorder)
    {
        Left = leftBorder;
        Right = rightBorder;
    }
}
