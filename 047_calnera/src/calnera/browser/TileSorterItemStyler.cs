/*
 * Paints tile sorter gallery entries: the tile's adjusted image when it has one and otherwise the
 * item's image or default image, then an optional index label with a halo, then a border or a
 * selection frame. The background and selection hooks paint nothing, so a selected item is marked
 * by drawing its image through a color matrix whose alpha factor comes from Transparency, plus a
 * light frame. Clipping bounds are widened to include the area each TileItem was last painted in,
 * so a shifted adjusted image also repaints where it was before. Pens, brushes and fonts come from
 * initializePaintAttributes, and the Transparency setter rebuilds the blending attributes on every
 * change.
 */
#nullable disable warnings
#nullable enable annotations

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace calnera.browser
{

    /// <summary>
    /// Gallery item paint style class for drawing entries for stitching
    /// </summary>
    public class TileSorterItemStyler : gallery.AbstractGalleryItemStyler
    {

        private bool m_showIndex;
        private bool m_showBorder;
        private bool m_showSelection;

        private Pen m_borderPen;
        private Pen m_selectionPen;

        /// <summary>
        /// Identity color transform except for the alpha scale; it is rebuilt by setupColorMatrix.
        /// </summary>
        private ColorMatrix m_blendingColorMatrix;

        private ImageAttributes m_blendingImageAttr;

        private Brush m_indexBackgroundBrush;

        /// <summary>
        /// Opacity in percent for selected images; the default is 50.
        /// </summary>
        private int m_transparency;
        public TileSorterItemStyler()
        {
            // The flag is set only after every setter has succeeded. If any setter throws, the
            // finally block disposes the base before the exception propagates.
            bool disposeObjectOnException = false;
            try
            {
                this.BackgroundColor = Color.FromArgb(184, 192, 169); // 184, 192, 169
                this.ForegroundColor = Color.FromArgb(35, 35, 35); // 35, 35, 35
                this.ShowLabel = false;
                this.UseReflection = false;
                this.ShowIndex = true;
                this.ShowBorder = true;
                this.ShowSelection = true;
                // Setting Transparency already builds the blending attributes, so they exist
                // before initializePaintAttributes runs.
                this.Transparency = 50;
                disposeObjectOnException = true;
            }
            finally
            {
                if (!disposeObjectOnException)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Initializes all graphics pens, fonts, brushes and attributes used for painting.
        /// </summary>
        public override void initializePaintAttributes()
        {

            Color lightgray = Color.DarkGray;

            this.m_drawPen = new Pen(lightgray, 1);
            this.m_drawFont = SystemFonts.StatusFont;
            // Semi-transparent background brush with alpha 155.
            this.m_bgBrush = new SolidBrush(Color.FromArgb(155, 192, 200, 168));
            this.m_bgSelectedFocusBrush = new SolidBrush(Color.FromArgb(60, 60, 60));
            this.m_bgSelectedNoFocusBrush = new SolidBrush(Color.FromArgb(35, 35, 35));
            this.m_textBrush = new SolidBrush(Color.Black);
            this.m_imageSpacing = 0;
            // Label height is the font size truncated plus 5; for example, a size of 9.0 gives 14.
            this.m_labelHeight = (int)this.m_drawFont.Size + 5;
            this.m_stringFormat = new StringFormat();
            this.m_stringFormat.Alignment = StringAlignment.Center;
            this.m_stringFormat.LineAlignment = StringAlignment.Center;
            // Faint border pen with alpha 100, inset so the line stays inside the item bounds.
            this.m_borderPen = new Pen(Color.FromArgb(100, 180, 180, 180));
            this.m_borderPen.Alignment = PenAlignment.Inset;
            // Opaque pen 2 pixels wide, also inset, used for the selection frame.
            this.m_selectionPen = new Pen(Color.FromArgb((int)byte.MaxValue, 220, 220, 220));
            this.m_selectionPen.Alignment = PenAlignment.Inset;
            this.m_selectionPen.Width = 2f;
            this.m_indexBackgroundBrush = new SolidBrush(Color.FromArgb(80, (int)byte.MaxValue, (int)byte.MaxValue, (int)byte.MaxValue));
            // Rebuilds the blending attributes from the current Transparency.
            this.setupColorMatrix();
        }

        /// <summary>
        /// Intentionally paints nothing; paintItem still calls it before drawing the image.
        /// </summary>
        public override void paintBackground(
          Graphics graphics,
          Rectangle itemRect)
        {
        }

        /// <summary>
        /// Paints nothing; selection is shown by the blended image and the selection pen instead.
        /// </summary>
        public override void paintSelection(
          Graphics graphics,
          Rectangle itemRect,
          [MarshalAs(UnmanagedType.U1)] bool hasFocus)
        {
        }

        /// <summary>
        /// paint function for drawing TileItem gallery items
        /// </summary>
        /// <param name="item">Gallery item</param>
        /// <param name="isSelected">True/false depending on selection status</param>
        /// <param name="hasFocus">True/false depending on focus status</param>
        /// <param name="graphics">graphics object</param>
        /// <param name="itemBounds">the bounds of the item</param>
        public override void paintItem(
          gallery.GalleryItem item,
          [MarshalAs(UnmanagedType.U1)] bool isSelected,
          [MarshalAs(UnmanagedType.U1)] bool hasFocus,
          Graphics graphics,
          Rectangle itemBounds)
        {
            // Drawing is limited to the item's clipping bounds intersected with the current clip.
            // If the intersection is empty, nothing is drawn and the clip is left untouched.
            Rectangle itemClippingBounds = this.getItemClippingBounds(item, itemBounds);
            Region clip = graphics.Clip;
            Region region = new Region(itemClippingBounds);
            region.Intersect(clip);
            if (region.IsEmpty(graphics))
            {
                GC.KeepAlive(this);
            }
            else
            {
                // The narrowed clip is restored to the caller's clip at the end of this branch.
                graphics.Clip = region;
                this.paintBackground(graphics, itemBounds);
                if (isSelected)
                    this.paintSelection(graphics, itemBounds, hasFocus);
                if (item != null)
                {
                    Rectangle imageArea1 = this.getImageArea(itemBounds);
                    TileItem tileItem = item as TileItem;
                    // saving the area in an item variable for later use
                    if (tileItem != null)
                        tileItem.LastClippingBounds = itemClippingBounds;
                    // drawing either a default image or an adjusted image
                    // check for adjusted image
                    if (tileItem != null && tileItem.AdjustedImage != null)
                    {
                        // An adjusted image is scaled like the base image and centered on it, so
                        // it may extend past the image area.
                        Rectangle imageRect = this.calculateImageRect(tileItem, imageArea1);
                        this.paintImage(graphics, tileItem.AdjustedImage, imageRect, isSelected, hasFocus);
                    }
                    else
                    {
                        // standard behaviour - default image
                        if (item.Image != null)
                        {
                            Rectangle imageRect = this.calculateImageRect(item.Image.Size, imageArea1);
                            this.paintImage(graphics, item.Image, imageRect, isSelected, hasFocus);
                        }
                        else if (item.DefaultImage != null)
                        {
                            Rectangle imageRect = this.calculateImageRect(item.DefaultImage.Size, imageArea1);
                            this.paintImage(graphics, item.DefaultImage, imageRect, isSelected, hasFocus);
                        }
                    }

                    // label handling - we don't need that here
                    if (this.ShowLabel)
                    {
                        RectangleF layoutRectangle = (RectangleF)this.getLabelArea(itemBounds);
                        StringFormat drawFormat = this.m_stringFormat;
                        SolidBrush drawBrush = this.m_textBrush;
                        Font drawFont = this.m_drawFont;
                        graphics.DrawString(item.Label, drawFont, (Brush)drawBrush, layoutRectangle, drawFormat);
                    }
                    if (this.ShowIndex)
                    {
                        // A null string means no index is drawn.
                        string str = (string)null;
                        // determining if item is a tile - or a "regular" image
                        TileItem indexTileItem = item as TileItem;
                        if (indexTileItem != null)
                        {
                            TileSourceDescriptor tileSource = indexTileItem.TileSource;
                            if (tileSource != null)
                                str = tileSource.Label;
                            TileItemGroup itemGroup = (TileItemGroup)item.Reference.ItemGroup;
                            AdjustableTileSourceAdapter tileSource1 = itemGroup.TileSource as AdjustableTileSourceAdapter;
                            if (tileSource1 != null)
                            {
                                // The suffix shows the sign of the plane-shift correction for this
                                // tile in the group's frame: negative appends " <", positive
                                // appends " >", and zero leaves the label unchanged. For example,
                                // a label A3 with a correction of -1 becomes "A3 <".
                                if (tileSource1.planeShiftCorrectionForTile(itemGroup.Frame, (uint)item.Reference.Index) < 0)
                                {
                                    // string up
                                    str = string.Format("{0} <", (object)str);
                                }
                                else if (tileSource1.planeShiftCorrectionForTile(itemGroup.Frame, (uint)item.Reference.Index) > 0)
                                {
                                    // string down
                                    str = string.Format("{0} >", (object)str);
                                }
                            }
                        }
                        else
                        {
                            // one-based index number for display, e.g. "1","2" ... [item.Reference.Index + 1]
                            str = Convert.ToString(item.Reference.Index + 1);
                        }
                        if (str != null)
                        {
                            graphics.MeasureString(str, this.m_drawFont);
                            // doing it with a bit of a shadow
                            for (int index1 = -1; index1 <= 1; ++index1)
                            {
                                for (int index2 = -1; index2 <= 1; ++index2)
                                {
                                    float y = (float)(itemBounds.Y + index1 + 1);
                                    float x = (float)(itemBounds.X + index2 + 1);
                                    Font drawFont1 = this.m_drawFont;
                                    graphics.DrawString(str, drawFont1, Brushes.LightGray, x, y);
                                }
                            }
                            float y1 = (float)(itemBounds.Y + 1);
                            float x1 = (float)(itemBounds.X + 1);
                            Font drawFont = this.m_drawFont;
                            graphics.DrawString(str, drawFont, (Brush)this.m_textBrush, x1, y1);
                        }
                    }
                    // The border is drawn unless the item is selected while selection display is
                    // on; in that case the selection frame replaces it. An item therefore never
                    // gets both, and gets neither when it is unselected and ShowBorder is off.
                    if (this.ShowBorder && (!this.ShowSelection || !isSelected))
                        graphics.DrawRectangle(this.m_borderPen, itemBounds);
                    else if (this.ShowSelection && isSelected)
                        graphics.DrawRectangle(this.m_selectionPen, itemBounds);
                    GC.KeepAlive(this);
                }
                // The clip is restored here even when item is null.
                graphics.Clip = clip;
            }
        }

        public override Rectangle getItemClippingBounds(
          gallery.GalleryItem item,
          Rectangle itemBounds)
        {
            // implementation for a tile only concerns the region of the image area that should be displayed 
            // we have to make clear where the printing should be done:
            // this is important, as movable tile images can leave a part behind which has to be erased in the next step
            TileItem tileItem = item as TileItem;
            Rectangle rectangle1 = new Rectangle();
            Rectangle clippingBounds;
            if (tileItem != null && tileItem.AdjustedImage != null)
            {
                Rectangle imageArea = this.getImageArea(itemBounds);
                // The union with itemBounds keeps the index and the frame inside the clip when the
                // adjusted image is smaller than the item or offset from it.
                Rectangle rectangle2 = Rectangle.Union(this.calculateImageRect(tileItem, imageArea), itemBounds);
                rectangle1 = rectangle2;
            }
            else
            {
                // tile with default image
                rectangle1 = base.getItemClippingBounds(item, itemBounds);
            }
            // Adds the last painted area so the old position is repainted too. Plain items, and
            // tiles whose LastClippingBounds is still empty, use the new bounds alone.
            if (tileItem == null || tileItem.LastClippingBounds.IsEmpty)
                clippingBounds = rectangle1;
            else
                clippingBounds = Rectangle.Union(rectangle1, tileItem.LastClippingBounds);
            GC.KeepAlive(this);
            return clippingBounds;
        }

        public bool ShowIndex
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return this.m_showIndex;
            }
            [param: MarshalAs(UnmanagedType.U1)] set
            {
                this.m_showIndex = value;
            }
        }

        public bool ShowBorder
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return this.m_showBorder;
            }
            [param: MarshalAs(UnmanagedType.U1)] set
            {
                this.m_showBorder = value;
            }
        }

        public bool ShowSelection
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return this.m_showSelection;
            }
            [param: MarshalAs(UnmanagedType.U1)] set
            {
                this.m_showSelection = value;
            }
        }

        /// <summary>
        /// Each set rebuilds the color matrix, and the value is used as given. For example, 50
        /// halves the alpha of selected images, 100 leaves it unchanged, and 0 makes them fully
        /// transparent.
        /// </summary>
        public int Transparency
        {
            get
            {
                return this.m_transparency;
            }
            set
            {
                this.m_transparency = value;
                this.setupColorMatrix();
            }
        }

        protected override void paintImage(
          Graphics graphics,
          Image image,
          Rectangle imageArea,
          [MarshalAs(UnmanagedType.U1)] bool isSelected,
          [MarshalAs(UnmanagedType.U1)] bool hasFocus)
        {
            // Only selected images go through the blending attributes. Both branches stretch the
            // whole source image into imageArea, and hasFocus does not affect the result.
            if (isSelected)
            {
                ImageAttributes blendingImageAttr = this.m_blendingImageAttr;
                graphics.DrawImage(image, imageArea, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, blendingImageAttr);
            }
            else
                graphics.DrawImage(image, imageArea, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Places the adjusted image relative to where the base image would sit: it applies the
        /// base image's display scale to the adjusted size, then centers the result on the base
        /// rectangle. For example, a 200-wide base shown 100 wide gives a scale of 0.5. An adjusted
        /// size of 240 by 220 then becomes 120 by 110 at offset (50-60, 50-55) = (-10, -5).
        /// </summary>
        protected Rectangle calculateImageRect(TileItem tileItem, Rectangle imageArea)
        {
            Rectangle rectangle = this.calculateImageRect(tileItem.ImageSize, imageArea);
            if (tileItem.AdjustedImage == null)
            {
                GC.KeepAlive(this);
                return rectangle;
            }
            else
            {
                double scale = 1.0;
                // The scale stays 1.0 when the base image is shown at its own width.
                if (rectangle.Width != tileItem.ImageSize.Width)
                    scale = (double)rectangle.Width / (double)tileItem.ImageSize.Width;
                // Floor truncates, so the scaled size can be up to one pixel smaller than exact.
                int width = (int)Math.Floor((double)tileItem.AdjustedImageSize.Width * scale);
                int height = (int)Math.Floor((double)tileItem.AdjustedImageSize.Height * scale);
                int offsetX = rectangle.Width / 2 - width / 2;
                int offsetY = rectangle.Height / 2 - height / 2;
                int y = rectangle.Y + offsetY;
                Rectangle imageRect = new Rectangle(rectangle.X + offsetX, y, width, height);
                GC.KeepAlive(this);
                return imageRect;
            }
        }

        /// <summary>
        /// Starts from the base fitting. When the fitted image is narrower or shorter than the
        /// area, it keeps its size but moves to the area's top-left corner. For example, an image
        /// fitted to 100 by 60 in a 100 by 100 area is placed at the area's X and Y.
        /// </summary>
        protected override Rectangle calculateImageRect(Size imageSize, Rectangle imageArea)
        {

            Rectangle imageRect = base.calculateImageRect(imageSize, imageArea);
            // check for zoom out
            if (imageRect.Width < imageArea.Width || imageRect.Height < imageArea.Height)
            {
                Rectangle rectangle = new Rectangle(imageArea.X, imageArea.Y, imageRect.Width, imageRect.Height);
                imageRect = rectangle;
            }
            GC.KeepAlive(this);
            return imageRect;
        }

        /// <summary>
        /// Builds an identity matrix whose alpha entry is Transparency divided by 100; for example,
        /// 50 gives 0.5, so an opaque pixel draws at about half opacity. Each call creates new
        /// ImageAttributes carrying this matrix.
        /// </summary>
        protected void setupColorMatrix()
        {
            this.m_blendingColorMatrix = new ColorMatrix();
            this.m_blendingColorMatrix.Matrix00 = 1f;
            this.m_blendingColorMatrix.Matrix11 = 1f;
            this.m_blendingColorMatrix.Matrix22 = 1f;
            this.m_blendingColorMatrix.Matrix33 = (float)this.Transparency / 100f;
            this.m_blendingColorMatrix.Matrix44 = 1f;
            this.m_blendingImageAttr = new ImageAttributes();
            this.m_blendingImageAttr.SetColorMatrix(this.m_blendingColorMatrix, ColorMatrixFlag.Default);
            GC.KeepAlive(this);
        }

    }
}
