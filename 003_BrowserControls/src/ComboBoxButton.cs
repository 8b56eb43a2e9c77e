/*
 * Draws a combo-box drop-down arrow as a standalone 17x17 control whose look follows a four-value
 * state driven by mouse and enabled changes. The ButtonState setter repaints only on change.
 * OnPaint uses the visual-style renderer when supported and falls back to ControlPaint's classic
 * drawing otherwise. Disabled is sticky: mouse handlers ignore input until the control is
 * re-enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BrowserControls
{
  [System.Drawing.ToolboxBitmap(typeof(Button))]
  [System.ComponentModel.ToolboxItem(true)]
  [ToolboxItemFilter("BrowserControls")]
  [Description("A Combobox Dropdown Button.")]
  public class ComboBoxButton : System.Windows.Forms.Control
  {
    protected enum ButtonStates
    {
      Normal = 0,
      Hot = 1,
      Pushed = 2,
      Disabled = 3,
    }

    private ComboBoxButton.ButtonStates m_buttonState;

    public ComboBoxButton()
    {
      Width = 17;
      Height = 17;
    }

    protected ComboBoxButton.ButtonStates ButtonState
    {
      get
      {
        return m_buttonState;
      }
      set
      {
        if (value != m_buttonState)
        {
          m_buttonState = value;
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Classic drawing has no hot look, so Hot falls to the default and draws Normal.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pevent)
    {
      if (VisualStyleRenderer.IsSupported)
      {
        VisualStyleRenderer renderer;
        switch(m_buttonState)
        {
          case ButtonStates.Hot:
            renderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Hot);
            break;
          case ButtonStates.Pushed:
            renderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Pressed);
            break;
          case ButtonStates.Disabled:
            renderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Disabled);
            break;
          default:
            renderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Normal);
            break;
        }
        renderer.DrawBackground(pevent.Graphics, ClientRectangle);
      }
      else
      {
        switch (m_buttonState)
        {
          case ButtonStates.Pushed:
            ControlPaint.DrawComboButton(pevent.Graphics, base.ClientRectangle, System.Windows.Forms.ButtonState.Pushed);
            break;
          case ButtonStates.Disabled:
            ControlPaint.DrawComboButton(pevent.Graphics, base.ClientRectangle, System.Windows.Forms.ButtonState.Inactive);
            break;
          default:
            ControlPaint.DrawComboButton(pevent.Graphics, base.ClientRectangle, System.Windows.Forms.ButtonState.Normal);
            break;
        }
      }
    }

    /// <summary>
    /// Re-enabling resets only from Disabled. The final Invalidate repaints even when the state did
    /// not change.
    /// </summary>
    protected override void OnEnabledChanged(EventArgs e)
    {
      base.OnEnabledChanged(e);
      if (!Enabled)
        ButtonState = ComboBoxButton.ButtonStates.Disabled;
      else if (Enabled && ButtonState == ComboBoxButton.ButtonStates.Disabled)
        ButtonState = ComboBoxButton.ButtonStates.Normal;
      Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      base.OnMouseEnter(e);
      if (ButtonState == ComboBoxButton.ButtonStates.Disabled)
        return;
      ButtonState = ButtonStates.Hot;
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      if (ButtonState == ComboBoxButton.ButtonStates.Disabled)
        return;
      ButtonState = ComboBoxButton.ButtonStates.Normal;
    }

    /// <summary>
    /// Only a left press pushes the button and takes focus.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (ButtonState == ComboBoxButton.ButtonStates.Disabled)
        return;
      if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
      {
        ButtonState = ButtonStates.Pushed;
        Focus();
      }
    }

    /// <summary>
    /// A release inside the bounds gives Hot, since the pointer is still over it. For example,
    /// pressing, dragging out and releasing at (-5, 3) gives Normal.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (ButtonState == ComboBoxButton.ButtonStates.Disabled)
        return;
      if (ClientRectangle.Contains(e.X, e.Y))
        ButtonState = ComboBoxButton.ButtonStates.Hot;
      else
        ButtonState = ComboBoxButton.ButtonStates.Normal;
    }
  }
}
