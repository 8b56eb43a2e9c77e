using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// A ToolStripMenuItem that always gets gray text and has custom
    /// formatting.
    /// </summary>
    /// <remarks>
    /// Defaults to a light gray background and gray text.
    /// </remarks>
    public class ToolStripMenuCategory : ToolStripMenuItem
    {
        public ToolStripMenuCategory()
            : base()
        {
        }

        public ToolStripMenuCategory(string text)
            : base(text)
        {
        }
        /// <summary>
        /// Fixed colors for category headers; the getters below always return these values.
        /// </summary>
        private static readonly Color DefaultForeColor = Color.FromArgb(0x77, 0x77, 0x77);
        private static readonly Color DefaultBackColor = Color.FromArgb(0xEE, 0xEE, 0xEE);
        /// <summary>
        /// A bold version of the system menu font.
        /// </summary>
        private static readonly Font DefaultFont = new Font(SystemFonts.MenuFont, FontStyle.Bold);

        [DefaultValue(typeof(Color), "0xEEEEEE")]
        public override Color BackColor
        {
            get {
                return DefaultBackColor;
            }

            // Ignored; the getter always returns the fixed light gray.
            set {
                // No need for BackColor changing when the Renderer always ignores it.
            }
        }

        [DefaultValue(typeof(Color), "0x777777")]
        public override Color ForeColor
        {
            get {
                return DefaultForeColor;
            }

            set {
                // No need for ForeColor changing when the Renderer always ignores it.
            }
        }

        [DefaultValue(false)]
        public override bool Enabled
        {
            get {
                // Always disabled so that the text renders gray and the item cannot be clicked.
                return false;
            }

            set {
                // Enabled must stay false for gray text
            }
        }

        public override Font Font
        {
            get {
                // The fixed bold menu font; assignments are ignored.
                return DefaultFont;
            }

            set {
                // No need for Font changing when the Renderer always ignores it.
            }
        }

        //---------- PUBLIC METHODS ----------

        #region Public - Overrides
        public override Size GetPreferredSize(Size constrainingSize)
        {
            // The width comes from the base class; only the height is replaced.
            Size preferredSize = base.GetPreferredSize(constrainingSize);
            // Example: with a 15-pixel font the header is 19 pixels tall.
            preferredSize.Height = Font.Height + 4; // A bit of margin looks better.
            return preferredSize;
        }

        public override bool CanSelect
        {
            get {
                // Selectable only in the designer so that it can still be edited; at run time
                // keyboard navigation skips it.
                return DesignMode;
            }
        }
        #endregion // Public - Overrides

        //---------- PROTECTED METHODS ----------

        #region Protected - Overrides
        protected override void OnPaint(PaintEventArgs e)
        {
            // Requires an owner with a renderer; this throws if the item is painted without an
            // owning strip.
            ToolStripRenderer renderer = Owner.Renderer;
            Graphics graphics = e.Graphics;

            renderer.DrawMenuItemBackground(new ToolStripItemRenderEventArgs(graphics, this));

            // Padding looks better. Just draw this myself.
            Rectangle paddedContentRect = Rectangle.Inflate(ContentRectangle, -2, 0);
            // Deflating by 2 horizontally indents the text 2 pixels on each side, and text is
            // left-aligned.
            renderer.DrawItemText(new ToolStripItemTextRenderEventArgs(graphics, this, Text, paddedContentRect, ForeColor, Font, ContentAlignment.MiddleLeft));
        }
        #endregion // Protected - Overrides
    }
}
