/*
 * Dark film strip style: its override replaces all the base defaults, since the base constructor
 * calls it. It uses dark gray fills, gray text, 4 pixel spacing and centered labels.
 */
using System.Drawing;

namespace calnera.browser.gallery
{
    public class FilmStripGalleryItemStyler : AbstractGalleryItemStyler
    {
        public override void initializePaintAttributes()
        {
            // setup paint atributes
            BackgroundColor = Color.FromArgb(45, 45, 45);
            ForegroundColor = Color.FromArgb(35, 35, 35);
            m_drawPen = new Pen(Color.DarkGray, 1);
            m_drawFont = SystemFonts.StatusFont;
            m_bgBrush = new SolidBrush(Color.FromArgb(20, 20, 20));
            m_bgSelectedFocusBrush = new SolidBrush(Color.FromArgb(60, 60, 60));
            m_bgSelectedNoFocusBrush = new SolidBrush(Color.FromArgb(35, 35, 35));
            m_textBrush = new SolidBrush(Color.Gray);
            m_imageSpacing = 4;
            m_labelHeight = (int)(m_drawFont.Size + 5);

            // initialize this
            m_stringFormat = new StringFormat();
            m_stringFormat.Alignment = StringAlignment.Center;
            m_stringFormat.LineAlignment = StringAlignment.Center;
        }
    }
}
