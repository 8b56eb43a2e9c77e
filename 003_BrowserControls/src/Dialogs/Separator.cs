/*
 * Draws a label as a heading with an etched horizontal line across its width. Text "-" draws only
 * the line. OnPaintBackground paints the line at half the text height, starting after the text
 * when left-aligned and at 0 otherwise. OnPaint then draws the space-padded text with BackColor
 * behind it, covering the line where centered or right text sits.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class Separator : Label
{
    public static readonly Color SeparatorColor = Color.FromArgb(255, 0x00, 0x33, 0x99);
    public static Font SeparatorFont
    {
        get 
        {
            // Returns a new Font on each read, choosing the face by the OS major version.
            if (System.Environment.OSVersion.Version.Major >= 6)
                return new Font("Segoe UI", 11.25f, GraphicsUnit.Point);

            return new Font("MS Shell Dlg 2", 11.25f, GraphicsUnit.Point);
        }
    }

    public Separator()
    {
        Font = SeparatorFont;
        ForeColor = SeparatorColor;
    }

    protected override Padding DefaultMargin
    {
        get
        {
            var result = base.DefaultMargin;
            result.Top += 3;
            result.Left = 2;
            return result;
        }   
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        base.OnPaintBackground(e);

        var size = TextRenderer.MeasureText(e.Graphics, Text, Font);

        // "-" has no text, so the line starts at x 0.
        if (Text == "-")
            size.Width = 0;

        int lineStart = 0;
        int lineThickness;
        {
            var padding = Padding;
            // Despite the name, this is the line's y position, e.g. Padding.Top 0 and text height
            // 20 give a dark line at y 10 and a light line at y 11.
            lineThickness = padding.Top + size.Height / 2;
        }

        switch(TextAlign)
        {
            case ContentAlignment.TopLeft:
            case ContentAlignment.MiddleLeft:
            case ContentAlignment.BottomLeft:
                // Only left alignments start the line after the measured text. Centered and right
                // text rely on OnPaint drawing over the line.
                lineStart = size.Width;
                break;
        }
        
        e.Graphics.DrawLine(SystemPens.ControlDark, lineStart, lineThickness, Width, lineThickness);
        e.Graphics.DrawLine(SystemPens.ControlLightLight, lineStart, lineThickness + 1, Width, lineThickness + 1);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (Text == "-")
            return;

        var size = TextRenderer.MeasureText(e.Graphics, Text, Font);
        int xplus = Padding.Left;
        int yplus = Padding.Top;

        string text = Text;
        switch(TextAlign)
        {
        case ContentAlignment.TopLeft:
        case ContentAlignment.MiddleLeft:
        case ContentAlignment.BottomLeft:
            // The padding space leaves a gap between the text and the line. The width measured
            // earlier excludes these spaces.
            text += " ";
            break;
        case ContentAlignment.TopCenter:
        case ContentAlignment.MiddleCenter:
        case ContentAlignment.BottomCenter:
            text = " " + text + " ";
            // Centers using the unpadded width, e.g. Width 200 and text 60 gives x 70.
            xplus = (Width - size.Width) / 2;
            break;
        case ContentAlignment.TopRight:
        case ContentAlignment.MiddleRight:
        case ContentAlignment.BottomRight:
            text = " " + text;
            // Right alignment keeps Padding.Right clear, e.g. Width 200, text 60 and padding 0
            // gives x 140.
            xplus = Width - size.Width - Padding.Right;
            break;
        }

        TextRenderer.DrawText(e.Graphics, text, Font, new Point(xplus,yplus), ForeColor, BackColor);
    }
}
