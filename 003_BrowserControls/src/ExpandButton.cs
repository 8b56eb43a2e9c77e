using BrowserControls.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Button that switches between an expand look and a collapse look. The icon is drawn at the
    /// left with the text beside it.
    /// </summary>
    public class ExpandButton : CalneraButtonBase
    {
        private string m_expandText;
        private string m_collapseText;
        private bool m_focused;
        private ExpandButtonState m_expandState;

        // Zeichenobjekte
        private ImageSet m_expandImages;
        private ImageSet m_collapseImages;
        private ImageSet m_activeImages;

        private int m_textSpacing = 4;
        private bool m_autoExpand = true;
        /// <summary>
        /// Fixed icon box, 19 by 21 pixels, used for layout and text offset whatever the real image
        /// size is.
        /// </summary>
        private readonly Size m_iconSize = new Size(19,21);

        private class ImageSet
        {
            public Image Normal;
            public Image Pushed;
            public Image Hot;
            public Image Disabled;
        }

        public ExpandButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer, true);

            this.m_expandImages = new ImageSet();

            this.m_expandImages.Normal = Resources.expand_normal;
            this.m_expandImages.Hot = Resources.expand_hot;
            this.m_expandImages.Pushed = Resources.expand_push;
            // No separate disabled art, so a disabled button shows the normal image.
            this.m_expandImages.Disabled = this.m_expandImages.Normal;

            this.m_collapseImages = new ImageSet();

            this.m_collapseImages.Normal = Resources.collapse_normal;
            this.m_collapseImages.Hot = Resources.collapse_hot;
            this.m_collapseImages.Pushed = Resources.collapse_push;
            this.m_collapseImages.Disabled = this.m_collapseImages.Normal;

            // Starts in the Expand state, and the active set must match the state.
            this.m_expandState = ExpandButtonState.Expand;
            this.m_activeImages = this.m_expandImages;
        }

        [DefaultValue(true)]
        public bool AutoExpand
        {
            get
            {
                return this.m_autoExpand;
            }
            set
            {
                this.m_autoExpand = value;
            }
        }

        [DefaultValue(4)]
        public int TextSpacing
        {
            get
            {
                return this.m_textSpacing;
            }
            set
            {
                if (this.m_textSpacing != value)
                {
                    this.m_textSpacing = value;
                    this.Invalidate();
                }
            }
        }

        [DefaultValue(ExpandButtonState.Expand)]
        public ExpandButtonState ExpandState
        {
            get
            {
                return this.m_expandState;
            }
            set
            {
                if (this.m_expandState != value)
                {
                    this.m_expandState = value;

                    if (this.m_expandState == ExpandButtonState.Expand)
                    {
                        // The active set is switched before Invalidate so the next paint uses the
                        // right images.
                        this.m_activeImages = this.m_expandImages;
                    }
                    else
                    {
                        this.m_activeImages = this.m_collapseImages;
                    }

                    this.Invalidate();

                    // Fires only on a real change. Setting the same value raises no event and
                    // leaves Text as it is.
                    this.OnExpandStateChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler ExpandStateChanged;

        protected virtual void OnExpandStateChanged(EventArgs e)
        {
            if (this.ExpandStateChanged != null)
            {
                // Handlers run before Text is updated, so during the event Text still shows the
                // old state's wording.
                this.ExpandStateChanged(this, e);
            }

            if (this.ExpandState == ExpandButtonState.Expand)
            {
                // An empty ExpandText or CollapseText leaves Text as it is, so the plain Text
                // property is used when none is set.
                if (!string.IsNullOrEmpty(this.ExpandText))
                {
                    this.Text = this.ExpandText;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.CollapseText))
                {
                    this.Text = this.CollapseText;
                }
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // With AutoExpand false a click changes nothing. The owner must set ExpandState
            // itself.
            if (this.m_autoExpand)
            {
                if (this.m_expandState == ExpandButtonState.Expand)
                {
                    this.ExpandState = ExpandButtonState.Collapse;
                }
                else
                {
                    this.ExpandState = ExpandButtonState.Expand;
                }
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public string ExpandText
        {
            get
            {
                return this.m_expandText;
            }
            set
            {
                // Text follows only when this text belongs to the current state.
                this.m_expandText = value;

                if (this.ExpandState == ExpandButtonState.Expand)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.Text = value;
                    }
                }
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        public string CollapseText
        {
            get
            {
                return this.m_collapseText;
            }
            set
            {
                this.m_collapseText = value;

                if (this.ExpandState == ExpandButtonState.Collapse)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.Text = value;
                    }
                }
            }
        }

        [Browsable(true)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size textSize = TextRenderer.MeasureText(this.Text, this.Font);

            // Example: padding 0, text 50 wide and spacing 4 give 50 + 4 + 19 = 73. The proposed
            // size is ignored.
            int width = this.Padding.Horizontal + textSize.Width + this.m_textSpacing + this.m_iconSize.Width;
            // Height is the taller of the text and the 21-pixel icon, plus the vertical padding.
            int height = Math.Max(textSize.Height, this.m_iconSize.Height) + this.Padding.Vertical;

            return new Size(width, height);
        }

        /// <summary>
        /// Reports focus from the flag set in the focus handlers, which drives the focus rectangle
        /// in OnPaint.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return this.m_focused;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            this.m_focused = true;
            this.Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.m_focused = false;
            this.Invalidate();
            base.OnLostFocus(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image image = null;
            switch (this.ButtonState)
            {
                case ButtonStates.Hot:
                    image = this.m_activeImages.Hot;
                    break;
                case ButtonStates.Pushed:
                    image = this.m_activeImages.Pushed;
                    break;
                case ButtonStates.Disabled:
                    image = this.m_activeImages.Disabled;
                    break;
                default:
                    image = this.m_activeImages.Normal;
                    break;
            }

            if (image is null)
            {
                // A missing state image falls back to Normal. If that is also null, only the text
                // is drawn.
                image = this.m_activeImages.Normal;
            }

            if (image != null) 
            {
                int imageX = this.Padding.Left;
                // The image is centred vertically at its own size, but the text still starts after
                // the fixed icon width.
                int imageY = (this.Height - image.Height) / 2;

                e.Graphics.DrawImage(image, imageX, imageY, image.Width, image.Height);
            }

            var textRect = base.ClientRectangle;
            int textShift = this.m_iconSize.Width + this.m_textSpacing;
            textRect.X += textShift;
            // Text starts icon width plus spacing in from the edge, not from Padding.Left, and is
            // cut with an ellipsis when it is too wide.
            textRect.Width -= textShift;

            TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, textRect, this.ForeColor, this.BackColor, flags);

            if (this.Focused)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, base.ClientRectangle);
            }
        }
    }
}
