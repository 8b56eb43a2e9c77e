/*
 * Slider that paints optional captions at the left and right edges of its own area after the base
 * slider draws. The constructor removes padding and margin and fixes a 150 by 35 size; setting
 * either caption repaints the control. Slider returns the control itself.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BrowserControls;

namespace calnera.eveviewer.preferences;

internal class SliderLabelControl : SliderControl
{
    private string m_textLeft = string.Empty;
    private string m_textRight = string.Empty;

    public SliderLabelControl()
    {
        // Tweak control style to have no gaps
        Font = SystemFonts.DefaultFont;
        Padding = new Padding(0);
        Location = new Point(0, 0);
        Margin = new Padding(0);
        
        ShowCurrentValueToolTip = true;
        ShowValueLabels = ValueLabelStyle.None;
        Size = new Size(150, 35);
        Alignment = TrackAlignment.Centered;
    }
    
    protected override Size DefaultMinimumSize
    {
        get { return new Size(150, 35); }
    }

    protected override Size DefaultSize
    {
        get { return new Size(150, 35); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        // Area inside the padding; with the constructor's zero padding this is the whole control.
        Rectangle r = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
        if (!string.IsNullOrEmpty(m_textLeft))
        {
            TextFormatFlags flags = TextFormatFlags.Default;
            // Default flags place the left caption at the top left of the area.
            TextRenderer.DrawText(e.Graphics, m_textLeft, Font, r, ForeColor, BackColor, flags);
        }
        if (!string.IsNullOrEmpty(m_textRight))
        {
            // The right caption shares the same area but is aligned to the right edge.
            TextFormatFlags flags = TextFormatFlags.Right;
            TextRenderer.DrawText(e.Graphics, m_textRight, Font, r, ForeColor, BackColor, flags);
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SliderControl Slider
    {
        // Returns the control itself; hidden from the designer so it is not serialised.
        get { return this; }
    }

    public string LabelRightText
    {
        get
        {
            return m_textRight;
        }
        set
        {
            m_textRight = value;
            // Invalidate triggers a repaint so the new caption shows at once.
            Invalidate();
        }
    }
    
    public string LabelLeftText
    {
        get
        {
            return m_textLeft;
        }
        set
        {
            m_textLeft = value;
            Invalidate();
        }
    }
}
