/*
 * Draws a 17 by 17 pixel button whose background follows the state kept by CalneraButtonBase. With
 * visual styles it uses the themed push button element for the state, and otherwise ControlPaint
 * draws a classic button. Text and then Image are centred over the background, so the image paints
 * over any text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using BrowserControls.Properties;

namespace BrowserControls;

[ToolboxBitmap(typeof(Button))]
[ToolboxItem(true)]
[ToolboxItemFilter("BrowserControls")]
[Description("A Combobox Dropdown Button.")]
public class SmallButton : CalneraButtonBase
{
    /// <summary>
    /// Each instance starts with the shared plus image; assigning PlusImage, MiusImage or another
    /// image changes what OnPaint draws, and null draws none.
    /// </summary>
    public Image Image = PlusImage;
    public static Image PlusImage = Resources.plus;
    public static Image MiusImage = Resources.minus;

    public SmallButton()
    {
        // Constructor
        Width = 17;
        Height = 17;
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
        if (VisualStyleRenderer.IsSupported)
        {
            // Create a new renderer with the correct visual style parameters.
            VisualStyleRenderer renderer;
            // A new renderer is built on each paint for the themed element matching the current
            // state.
            switch (ButtonState)
            {
                case ButtonStates.Hot:
                    renderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Hot);
                    break;
                case ButtonStates.Pushed:
                    renderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Pressed);
                    break;
                case ButtonStates.Disabled:
                    renderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Disabled);
                    break;
                default:
                    renderer = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);
                    break;
            }
            // Render the background of the button.
            renderer.DrawBackground(pevent.Graphics, ClientRectangle);
        }
        else
        {
            // You can use extended ControlPaint Methods to render native control like they looked on windows forms.
            switch (ButtonState)
            {
                // Hot has no case here, so it falls to the default and draws the same as Normal.
                case ButtonStates.Pushed:
                    ControlPaint.DrawButton(pevent.Graphics, ClientRectangle, System.Windows.Forms.ButtonState.Pushed);
                    break;
                case ButtonStates.Disabled:
                    ControlPaint.DrawButton(pevent.Graphics, ClientRectangle, System.Windows.Forms.ButtonState.Inactive);
                    break;
                default:
                    ControlPaint.DrawButton(pevent.Graphics, ClientRectangle, System.Windows.Forms.ButtonState.Normal);
                    break;
            }
        }

        if (Text != null)
        {
            // Draw the text in the center.
            Size textSize = TextRenderer.MeasureText(Text, Font);
            // Halving the spare space with integer division centres the text; Math.Max clamps
            // negative space to 0, so text larger than the control starts at the top-left edge.
            Point textPosition = new()
            {
                X = (Math.Max(0, Width - textSize.Width)) / 2,
                Y = (Math.Max(0, Height - textSize.Height)) / 2
            };
            TextRenderer.DrawText(pevent.Graphics, Text, Font, textPosition, ForeColor);
        }

        if (Image != null)
        {
            // Draw the image in the center.
            Point imagePosition = new()
            {
                X = (Math.Max(0, Width - Image.Width)) / 2,
                Y = (Math.Max(0, Height - Image.Height)) / 2
            };
            // With the default 17 by 17 size and a 16 pixel image, the position is (17 - 16) / 2 =
            // 0, because integer division drops the half pixel.
            pevent.Graphics.DrawImage(Image, imagePosition);
        }
    }
}
