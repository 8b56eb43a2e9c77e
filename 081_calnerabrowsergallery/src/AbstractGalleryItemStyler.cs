/*
 * Paints one gallery item into given bounds: background, optional selection fill, the item's image
 * (or its default image) scaled to fit and centered, and an optional label along the bottom. Pens,
 * brushes, font and spacing come from initializePaintAttributes, which the constructor calls and
 * subclasses override to restyle. The layout helpers getImageArea, getLabelArea and
 * calculateImageRect all read that spacing and label height. paintItem fixes the order: clip,
 * background, selection, image, label. With reflection on, each image is drawn from a copy that
 * adds a flipped, faded strip below it, and the label lies over that strip instead of shrinking
 * the image area.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace calnera.browser.gallery
{
    /// <summary>
    /// This class implements the main drawing and layouting
    /// methods for an item.
    /// </summary>
    public abstract class AbstractGalleryItemStyler : GalleryItemStyler, IDisposable
    {
        #region Data
        /// <summary>
        /// Drawing resources shared by all paint helpers, all assigned in
        /// initializePaintAttributes; Dispose releases the pen, the brushes and the string format.
        /// </summary>
        protected Pen m_drawPen;
        protected Font m_drawFont;
        protected SolidBrush m_bgBrush;
        protected SolidBrush m_bgSelectedFocusBrush;
        protected SolidBrush m_bgSelectedNoFocusBrush;
        protected SolidBrush m_textBrush;
        /// <summary>
        /// Label height is in pixels; image spacing is the inset applied on every side of the image
        /// area.
        /// </summary>
        protected int m_labelHeight;
        protected int m_imageSpacing;
        protected StringFormat m_stringFormat;
        
        /// <summary>
        /// Style flags; their setters below raise the style-changed event.
        /// </summary>
        private bool m_useReflection;
        private bool m_useRoundedSelectionRectangle;
        private bool m_showLabel;
        #endregion

        // A styler starts with the pens, brushes and font of its style (the most derived one's).
        protected AbstractGalleryItemStyler()
        {
            initializePaintAttributes();
        }

        #region IDisposable Members
        /// <summary>
        /// Each object is null-checked, so an override of initializePaintAttributes that leaves a
        /// field unset can still be disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                if (m_bgSelectedFocusBrush != null)
                    m_bgSelectedFocusBrush.Dispose();
                if (m_bgSelectedNoFocusBrush != null)
                    m_bgSelectedNoFocusBrush.Dispose();
                if (m_drawPen != null)
                    m_drawPen.Dispose();
                if (m_stringFormat != null)
                    m_stringFormat.Dispose();
                if (m_textBrush != null)
                    m_textBrush.Dispose();
                if (m_bgBrush != null)
                    m_bgBrush.Dispose();
            }
        }

        public void Dispose()
        {
            // Cleanup
            Dispose(true);

            // Tell .Net not to call the finalizer
            GC.SuppressFinalize(this);
        }
        #endregion

        #region GalleryStyler implementation
        /// <summary>
        /// Overrides must assign every field painting reads; paintImage reads m_bgBrush.Color with
        /// no null check.
        /// </summary>
        public virtual void initializePaintAttributes()
        {
            // setup paint atributes
            m_drawPen = new Pen(Color.DarkGray, 1);
            m_drawFont = SystemFonts.StatusFont;
            m_bgBrush = new SolidBrush(SystemColors.Control);
            m_bgSelectedFocusBrush = new SolidBrush(SystemColors.ControlDark);
            m_bgSelectedNoFocusBrush = new SolidBrush(SystemColors.GrayText);
            m_textBrush = new SolidBrush(Color.Black);
            m_imageSpacing = 2;
            // Font size plus 5, truncated: an 8.25 size font gives a 13 pixel label.
            m_labelHeight = (int)(m_drawFont.Size + 5);

            // initialize this
            m_stringFormat = new StringFormat();
            // Near horizontally, centered vertically inside the label rectangle.
            m_stringFormat.Alignment = StringAlignment.Near;
            m_stringFormat.LineAlignment = StringAlignment.Center;
        }

        public override void paintItem(GalleryItem item, bool isSelected, bool hasFocus, Graphics graphics, Rectangle itemBounds)
        {            
            // set the clip region to the exact item bounds
            Region clippingRegion = new Region(getItemClippingBounds(item, itemBounds));
            Region oldRegion = graphics.Clip;
            clippingRegion.Intersect(oldRegion);

            // Don't perform any operations if our region is empty.
            if(clippingRegion.IsEmpty(graphics))
                return;

            // apply the new clip region
            graphics.Clip = clippingRegion;

            // paint background
            paintBackground(graphics, itemBounds);

            // paint selection
            if(isSelected)
                paintSelection(graphics, itemBounds, hasFocus);

            // paint cell content if we have a valid item
            if(item != null)
            {
                // draw actual item
                if(item.Image != null)
                {
                    // The item's own image wins; DefaultImage is only the fallback when Image is
                    // null, and both use the same area and scaling.
                    Rectangle itemImageArea = getImageArea(itemBounds);
                    paintImage(graphics, item.Image, itemImageArea, isSelected, hasFocus);
                }
                else if(item.DefaultImage != null)
                {
                    Rectangle itemImageArea = getImageArea(itemBounds);
                    paintImage(graphics, item.DefaultImage, itemImageArea, isSelected, hasFocus);
                }
                if(m_showLabel)
                {
                    // The label uses the shared format, brush and font, laid over the bottom strip
                    // of the item.
                    RectangleF labelArea = getLabelArea(itemBounds);
                    StringFormat format = m_stringFormat;
                    SolidBrush textBrush = m_textBrush;
                    Font font = m_drawFont;
	                graphics.DrawString(item.Label, font, textBrush, labelArea, format);
                }
                // and set the clip region back ...
                graphics.Clip = oldRegion;
            }
        }

        public override Rectangle getItemImageBounds(GalleryItem item, Rectangle itemBounds)
        {
            // A null item or image yields the whole item bounds, and DefaultImage is not
            // considered here. Otherwise the item's ImageSize, not the image object's Size, goes
            // through the same layout as painting.
            if (item == null || item.Image == null)
                return itemBounds;

            Rectangle imageArea = getImageArea(itemBounds);
            Size size = item.ImageSize;
            return calculateImageRect(size, imageArea);
        }        
       
        /// <summary>
        /// Every assignment fires the style-changed event, even when the value does not change.
        /// </summary>
        public bool UseReflection
        {
            set 
            {
                m_useReflection = value;
                fireItemStyleChangedEvent();
            }
            get { return m_useReflection; }
        }

        public bool UseRoundedSelectionRectangle
        {
            set
            {
                m_useRoundedSelectionRectangle = value;
                fireItemStyleChangedEvent();
            }
            get { return m_useRoundedSelectionRectangle; }
        }

        public override bool ShowLabel
        {
            set 
            { 
                m_showLabel = value;
                fireItemStyleChangedEvent();
            }
            get { return m_showLabel; }
        }

       
        #endregion

        #region Protected helper methods
        protected virtual Rectangle getLabelArea(Rectangle itemRect)
        {
            int labelHeight = m_labelHeight;

            int pad = m_labelHeight;
            // The label sits flush with the bottom edge: Y 0, Height 100 and label height 13 give
            // y 86, covering rows 86 to 98.
            int y = ((itemRect.Y - pad) + itemRect.Height) - 1;
            Rectangle rectangle = new Rectangle(itemRect.X, y, itemRect.Width, labelHeight);
	        return rectangle;
        }

        protected virtual Rectangle getImageArea(Rectangle itemRect)
        {
            int height = 0;
            // Room for the label is reserved only without reflection; with reflection the label is
            // drawn over the reflected strip.
            if (!m_useReflection && m_showLabel)
            {
                height = m_labelHeight;
            }

            // Bounds (0,0,100,120), spacing 2 and label 13 give an image area of (2,2,96,103).
            int pad = m_imageSpacing * 2;
            int imageHeight = itemRect.Height - pad - height;
            int padWidth = m_imageSpacing * 2;
            int imageWidth = itemRect.Width - padWidth;
            int topSpacing = m_imageSpacing;
            int imageTop = itemRect.Y + topSpacing;
            int leftSpacing = m_imageSpacing;
            Rectangle rectangle = new Rectangle(itemRect.X + leftSpacing, imageTop, imageWidth, imageHeight);
	        return rectangle;
        }

        protected virtual Rectangle calculateImageRect(Size imageSize, Rectangle imageArea)
        {
            if (imageSize.IsEmpty)
                return imageArea;

            // calculate resize factor, which should be the same for both width and height
            // to keep image proportions
            double widthResizeFactor = imageArea.Width / (double)imageSize.Width;
            double heightResizeFactor = imageArea.Height / (double)imageSize.Height;
            double resizeFactor = Math.Min(widthResizeFactor, heightResizeFactor);

            // Ceiling can make the result one pixel wider or taller than the area.
            int imageWidth = (int)Math.Ceiling(imageSize.Width * resizeFactor);
            int imageHeight = (int)Math.Ceiling(imageSize.Height * resizeFactor);

            // calculate image position
            int imageX = imageArea.Width / 2 - imageWidth / 2;
            int imageY = imageArea.Height / 2 - imageHeight / 2;

            // move by area offset
            int imageTop = imageArea.Y + imageY;
            Rectangle rectangle = new Rectangle(imageArea.X + imageX, imageTop, imageWidth, imageHeight);
	        return rectangle;					
        }            

        protected virtual void paintBackground(Graphics graphics, Rectangle itemRect)
        {
            SolidBrush solidBrush = m_bgBrush;
            if (solidBrush != null)
                graphics.FillRectangle(solidBrush, itemRect);
        }

        protected virtual void paintSelection(Graphics graphics, Rectangle itemRect, bool hasFocus)
        {
            if (m_useRoundedSelectionRectangle)
            {
                // Antialiasing is left switched on for the Graphics after this call.
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                if (hasFocus)
                {
                    if (m_bgSelectedFocusBrush != null)
                    {
                        // Corner size grows with width but never drops below 4: width 150 gives 5,
                        // width 90 gives 3, raised to 4.
                        int width = itemRect.Width / 30;
                        global::Module1.FillRoundedRectangle(graphics, m_bgSelectedFocusBrush , itemRect, Math.Max(4,width));
                    }
                }
                else
                {
                    if (m_bgSelectedNoFocusBrush != null)
                    {
                        int width = itemRect.Width / 30;
                        global::Module1.FillRoundedRectangle(graphics, m_bgSelectedNoFocusBrush , itemRect, Math.Max(4,width));
                    }
                }
            }
            else
            {
                if (hasFocus)
                {
                    SolidBrush solidBrush = m_bgSelectedFocusBrush;
                    if (solidBrush != null)
                        graphics.FillRectangle(solidBrush, itemRect);
                }
                else
                {
                    SolidBrush solidBrush = m_bgSelectedNoFocusBrush;
                    if (solidBrush != null)
                        graphics.FillRectangle(solidBrush, itemRect);
                }
            }
        }

        protected virtual void paintImage(Graphics graphics, Image image, Rectangle imageArea, bool isSelected, bool hasFocus)
        {
            // The reflection fades into the color actually under the image: plain background, or
            // the focused or unfocused selection color.
            Color bg = m_bgBrush.Color;
            if(isSelected)
            {
                SolidBrush solidBrush = m_bgSelectedFocusBrush;
                if (solidBrush != null)
                    bg = hasFocus ? solidBrush.Color : m_bgSelectedNoFocusBrush.Color;
            }
            Image img = null;
            try
            {
                if (m_useReflection)
                    img = this.createReflection(image, image.Height / 5, bg);
                else
                    img = image;

                Size imageActualSize = img.Size;
                Rectangle imageRect = calculateImageRect(imageActualSize, imageArea);
                graphics.DrawImage(img, imageRect);
            }
            finally
            {
                // Only a reflection copy made here is disposed; the caller's image is left alone.
                if(img != image && img != null)
                    img.Dispose();
            }
        }

        protected virtual Image createReflection(Image img, int size, Color toBG)
        {
            int newheigth = img.Height + size;
            // The result is the original plus the reflection strip below it, in premultiplied
            // 64-bit ARGB.
            Bitmap paintTarget = new Bitmap(img.Width, newheigth, PixelFormat.Format64bppPArgb);

            Graphics g = Graphics.FromImage(paintTarget);
            Bitmap source = img as Bitmap;

            g.DrawImage(source, 0, 0, img.Width, img.Height);

            // The flipped copy is drawn starting at the original's bottom edge; the bitmap height
            // cuts it to the top size rows.
            Bitmap templateImg = new Bitmap(img);
            templateImg.RotateFlip(RotateFlipType.RotateNoneFlipY);
            g.DrawImage(templateImg, 0, img.Height);
            templateImg.Dispose();
            Rectangle rect = new Rectangle(0, img.Height, img.Width, size);
            Color blendCol = Color.Transparent;

            // The gradient spans the whole bitmap height, so the strip gets only its tail: for 100
            // plus 20 rows, filling starts about five sixths of the way toward toBG.
            Rectangle gradRect = new Rectangle(0, 0, img.Width + 10, newheigth);
            Brush grad = new LinearGradientBrush(gradRect, blendCol, toBG, LinearGradientMode.Vertical);

            // The original's resolution is copied onto the result.
            paintTarget.SetResolution(img.HorizontalResolution, img.VerticalResolution);

            g.FillRectangle(grad, rect);
            if (g != null)
                g.Dispose();
            return paintTarget;
        }
        #endregion
    }

}
