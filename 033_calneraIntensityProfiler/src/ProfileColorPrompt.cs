/*
 * Lets the user pick one color per profile in a modal dialog. ShowDialog builds a scrollable
 * column of rows. Each row pairs a profile name with a color button prefilled from the shared
 * profileColors list, and the form and buttons are kept in static fields. OK runs AcceptColors,
 * which rewrites profileColors from the buttons in row order and closes with OK. Callers set
 * profileColors before ShowDialog and read it after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.IntensityProfiler;

public static class ProfileColorPrompt
{
    public static Form m_form;
    public static List<Color> profileColors;
    /// <summary>
    /// Holds one button per profile name in the same order, so AcceptColors writes color i back to
    /// index i.
    /// </summary>
    public static List<ToolStripColorButton> m_cButtons;

    public static DialogResult ShowDialog(List<string> profileNames)
    {
        Form prompt = new Form();
        prompt.Text = "Color Scheme";
        m_cButtons = new List<ToolStripColorButton>();

        // Label width starts at 200, grows to the widest measured name and is capped at 1000;
        // names measuring 150 and 320 give 320.
        int maximumLabelWidth = 200;
        ToolStripLabel measureLabel = new ToolStripLabel();
        foreach (string text in profileNames)
        {
            Size size = TextRenderer.MeasureText(text, measureLabel.Font);
            if (size.Width > maximumLabelWidth)
                maximumLabelWidth = size.Width;
        }
        if (maximumLabelWidth > 1000)
            maximumLabelWidth = 1000;

        Panel panel = new Panel();
        int y = 20;

        for (int i = 0; i < profileNames.Count; i++)
        {
            string name = profileNames[i];

            ToolStripLabel colorLabel = new ToolStripLabel
            {
                Text = name,
                Width = maximumLabelWidth
            };

            ToolStripColorButton colorButton = new ToolStripColorButton();
            BrowserToolStrip toolStrip = new BrowserToolStrip
            {
                Left = 400,
                Width = maximumLabelWidth + colorButton.Width + 20,
                BackColor = SystemColors.Control,
                LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow,
                GripStyle = ToolStripGripStyle.Hidden,
                RightToLeft = RightToLeft.Yes
            };
            colorLabel.Dock = DockStyle.Fill;
            colorLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;

            // Rows without a stored color keep the button's default color.
            if (profileColors != null && profileColors.Count > i)
            {
                colorButton.ActiveColor = profileColors[i];
            }

            m_cButtons.Add(colorButton);
            toolStrip.Items.AddRange(new ToolStripItem[] { colorButton, colorLabel });
            if (i == 0)
            {
                panel.Width = toolStrip.Width + 20;
            }
            panel.Controls.Add(toolStrip);
            y += toolStrip.Height;
        }
        panel.Padding = new Padding(10, 10, 10, 0);
        panel.AutoScroll = true;
        panel.Dock = DockStyle.Fill;

        prompt.Width = Math.Max(panel.Width, 300);
        // Height of the title bar and top border, so that the computed height applies to the
        // client area.
        int offset = prompt.RectangleToScreen(prompt.ClientRectangle).Top - prompt.Top;
        // The row area is capped at 500 pixels, beyond which the panel scrolls, and 50 is added
        // for the buttons; twelve 25-pixel rows give y = 320 and a height of 370 plus the offset.
        prompt.Height = Math.Min(y, 500) + 50 + offset;

        DialogButtonPanel buttons = new DialogButtonPanel { Dock = DockStyle.Bottom };
        Button confirmation = new Button() { Text = "OK", Width = 80, Anchor = AnchorStyles.Right };
        Button cancellation = new Button() { Text = "Cancel", Width = 80, Anchor = AnchorStyles.Right };
        // Only OK goes through AcceptColors; Cancel and closing the window leave profileColors
        // unchanged.
        confirmation.Click += AcceptColors;
        cancellation.Click += (sender, e) =>
        {
            prompt.DialogResult = DialogResult.Cancel;
            prompt.Close();
        };
        prompt.AcceptButton = confirmation;
        prompt.CancelButton = cancellation;

        prompt.Controls.Add(panel);
        prompt.Controls.Add(buttons);
        buttons.Controls.Add(confirmation);
        buttons.Controls.Add(cancellation);

        prompt.FormBorderStyle = FormBorderStyle.FixedDialog;
        prompt.MinimizeBox = false;
        prompt.MaximizeBox = false;
        prompt.StartPosition = FormStartPosition.CenterParent;

        m_form = prompt;

        return prompt.ShowDialog();
    }

    private static void AcceptColors(object sender, EventArgs e)
    {
        // The list is refilled in place, so callers holding the same reference see the new colors.
        profileColors.Clear();

        foreach (ToolStripColorButton colorButton in m_cButtons)
        {
            profileColors.Add(colorButton.ActiveColor);
        }

        if (m_form != null)
        {
            m_form.DialogResult = DialogResult.OK;
            m_form.Close();
        }
    }
}
