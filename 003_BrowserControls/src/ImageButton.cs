using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Represents a button control whose content is an image.
    /// </summary>
    /// <remarks>For best results please use the
    /// <see cref="BrowserControls.ImageButton.CreateImageHot"/> and
    /// <see cref="BrowserControls.ImageButton.CreateImagePushed"/> methods to
    /// create the images for the Hot and Pushed states.</remarks>
    [ToolboxBitmap(typeof(Button))]
    [ToolboxItem(true), ToolboxItemFilter("BrowserControls")]
    [Description("Image Button.")]
    [DesignerCategory("Generic")]
    public class ImageButton : CalneraButtonBase
    {
        #region fields

        /// <summary>
        /// The primary set holds the images the properties assign. The active set is what gets
        /// painted, and subclasses can swap it.
        /// </summary>
        private ImageSet m_primaryImageSet;
        private ImageSet m_activeImageSet;
        #endregion

        #region constructor

        public ImageButton() : base()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer, true);

            this.m_primaryImageSet = new ImageSet();
            this.m_activeImageSet = this.m_primaryImageSet;
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// The attribute says true, but the auto-property starts false. Without an explicit
        /// setting, images are not disposed.
        /// </summary>
        [DefaultValue(true)]
        [Category("ImageButton")]
        [Description("If set to true, the ImageButton disposes all assigned images.")]
        public bool OwnsImages { get; set; }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImageNormal
        {
            get
            {
                return this.m_primaryImageSet.Normal;
            }
            set
            {
                // When OwnsImages is set, the old image is disposed on replace. Assigning the same
                // instance again keeps it undisposed.
                if (this.OwnsImages && m_primaryImageSet.Normal != null && m_primaryImageSet.Normal != value)
                {
                    m_primaryImageSet.Normal.Dispose();
                }

                m_primaryImageSet.Normal = value;
                this.Invalidate();
            }
        }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImageHot
        {
            get
            {
                return m_primaryImageSet.Hot;
            }
            set
            {
                if (this.OwnsImages && m_primaryImageSet.Hot != null && m_primaryImageSet.Hot != value)
                {
                    m_primaryImageSet.Hot.Dispose();
                }

                m_primaryImageSet.Hot = value;
                this.Invalidate();
            }
        }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImagePushed
        {
            get
            {
                return this.m_primaryImageSet.Pushed;
            }
            set
            {
                if (this.OwnsImages && m_primaryImageSet.Pushed != null && m_primaryImageSet.Pushed != value)
                {
                    m_primaryImageSet.Pushed.Dispose();
                }

                m_primaryImageSet.Pushed = value;
                this.Invalidate();
            }
        }

        [DefaultValue(null)]
        [Category("ImageButton")]
        public Image ImageDisabled
        {
            get
            {
                return this.m_primaryImageSet.Disabled;
            }
            set
            {
                if (this.OwnsImages && m_primaryImageSet.Disabled != null && m_primaryImageSet.Disabled != value)
                {
                    m_primaryImageSet.Disabled.Dispose();
                }

                m_primaryImageSet.Disabled = value;
                this.Invalidate();
            }
        }

        protected ImageSet ActiveImageSet
        {
            get
            {
                return m_activeImageSet;
            }
            set
            {
                // Null resets to the primary set, so the active set is never null.
                if (value == null)
                {
                    m_activeImageSet = m_primaryImageSet;
                }
                else
                {
                    m_activeImageSet = value;
                }
            }
        }

        protected ImageSet PrimaryImageSet
        {
            get
            {
                return m_primaryImageSet;
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Draws a filled, bordered rectangle behind the source at its own size and DPI. The caller
        /// owns and must dispose the returned bitmap.
        /// </summary>
        public static Bitmap CreateStateImage(Image source, Color background, Color border)
        {
            Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            using (Graphics g = Graphics.FromImage(result))
            {
                // The width and height are reduced by one so the one-pixel border stays inside the
                // bitmap. For a 16x16 source the rectangle is 0,0 to 15,15.
                Rectangle rect = new Rectangle(0, 0, source.Width - 1, source.Height - 1);

                using (Brush back = new SolidBrush(background))
                {
                    g.FillRectangle(back, rect);
                }

                using (Pen pen = new Pen(border))
                {
                    g.DrawRectangle(pen, rect);
                }

                g.DrawImageUnscaled(source, 0, 0);
            }

            return result;
        }

        public static Bitmap CreateImageHot(Image source)
        {
            return CreateStateImage(source, ProfessionalColors.ButtonSelectedHighlight, ProfessionalColors.ButtonSelectedHighlightBorder);
        }

        public static Bitmap CreateImagePushed(Image source)
        {
            return CreateStateImage(source, ProfessionalColors.ButtonPressedHighlight, ProfessionalColors.ButtonPressedHighlightBorder);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only the primary set is disposed. Images shared between sets, or assigned elsewhere,
            // are disposed too.
            if (this.OwnsImages && disposing)
            {
                if (this.m_primaryImageSet.Normal != null)
                {
                    this.m_primaryImageSet.Normal.Dispose();
                }

                if (this.m_primaryImageSet.Hot != null)
                {
                    this.m_primaryImageSet.Hot.Dispose();
                }

                if (this.m_primaryImageSet.Disabled != null)
                {
                    this.m_primaryImageSet.Disabled.Dispose();
                }

                if (this.m_primaryImageSet.Pushed != null)
                {
                    this.m_primaryImageSet.Pushed.Dispose();
                }
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // The size is the largest of all four state images plus padding, so the button does
            // not resize when its state changes. If none is set, it is padding only.
            Size result = this.getImageSize(m_activeImageSet.Normal);
            result = this.Union(result, this.getImageSize(this.m_activeImageSet.Hot));
            result = this.Union(result, this.getImageSize(this.m_activeImageSet.Pushed));
            result = this.Union(result, this.getImageSize(this.m_activeImageSet.Disabled));

            return Size.Add(result, this.Padding.Size);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            ImageSet imageSet = this.ActiveImageSet;

            Image image = null;
            switch (this.ButtonState)
            {
                case ButtonStates.Hot:
                    image = imageSet.Hot;
                    break;
                case ButtonStates.Pushed:
                    image = imageSet.Pushed;
                    break;
                case ButtonStates.Disabled:
                    image = imageSet.Disabled;
                    break;
                default:
                    image = imageSet.Normal;
                    break;
            }

            if (image == null)
            {
                image = imageSet.Normal;
            }

            if (image != null)
            {
                // Images are scaled by the DPI factor when drawn, but GetPreferredSize uses
                // unscaled sizes, so at high DPI the image can overflow.
                int imageWidth = ScreenInfo.ScaleValueByDpiScale(image.Width);
                int imageHeight = ScreenInfo.ScaleValueByDpiScale(image.Height);

                // Centred, so odd leftover space is split with the extra pixel on the right and
                // bottom.
                int imageX = (this.Width - imageWidth) / 2;
                int imageY = (this.Height - imageHeight) / 2;
                pevent.Graphics.DrawImage(image, imageX, imageY, imageWidth, imageHeight);
            }
        }

        private Size Union(Size one, Size two)
        {
            return new Size(Math.Max(one.Width, two.Width), Math.Max(one.Height, two.Height));
        }

        protected class ImageSet
        {
            public Image Normal;
            public Image Pushed;
            public Image Hot;
            public Image Disabled;
        }

        private Size getImageSize(Image image)
        {
            if (image != null)
            {
                return image.Size;
            }
            else
            {
                return Size.Empty;
            }
        }
        
        #endregion methods
    }
}
