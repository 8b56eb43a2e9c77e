/*
 * Tracks a button's visual state (Normal, Hot, Pushed, Disabled) from the enabled flag and mouse
 * events, so subclasses can paint it. Every change goes through the ButtonState setter, which
 * invalidates the control and so makes a derived OnPaint redraw. Mouse handlers never leave
 * Disabled; only re-enabling restores Normal.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls;

public class CalneraButtonBase : Control
{
    protected enum ButtonStates
    {
        Normal,
        Hot,
        Pushed,
        Disabled
    }
    private ButtonStates m_buttonState;

    public CalneraButtonBase()
    {
        // Lets the control take focus, which OnMouseDown requests on a left press.
        SetStyle(ControlStyles.Selectable, true);
    }

    protected ButtonStates ButtonState
    {
        get => m_buttonState;
        set
        {
            // Skipping equal values avoids a repaint on mouse events that leave the state
            // unchanged.
            if (value != m_buttonState)
            {
                m_buttonState = value;
                Invalidate();
            }
        }
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        if (!Enabled)
        {
            ButtonState = ButtonStates.Disabled;
        }
        else if (Enabled && ButtonState == ButtonStates.Disabled)
        {
            ButtonState = ButtonStates.Normal;
        }
        base.OnEnabledChanged(e);
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        if (ButtonState != ButtonStates.Disabled)
        {
            ButtonState = ButtonStates.Hot;
        }
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        if (ButtonState != ButtonStates.Disabled)
        {
            ButtonState = ButtonStates.Normal;
        }
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (ButtonState != ButtonStates.Disabled && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
        {
            ButtonState = ButtonStates.Pushed;
            Focus();
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (ButtonState != ButtonStates.Disabled)
        {
            // Releasing inside the bounds means the pointer is still over the button, so it
            // returns to Hot; releasing outside, for example after dragging off, falls back to
            // Normal.
            if (ClientRectangle.Contains(e.X, e.Y))
            {
                ButtonState = ButtonStates.Hot;
            }
            else
            {
                ButtonState = ButtonStates.Normal;
            }
        }
        base.OnMouseUp(e);
    }
}
