/*
 * Keeps one preview bitmap that is painted into the figure's bounds with adjustable opacity and an
 * optional caption. Result tiles are written into that same bitmap over time. AddImageData takes a
 * tile computed for part of an original request region and maps that part into bitmap pixels using
 * zoom and pixelRatio. It then clears the target area and draws a nearest-neighbour enlarged copy
 * there. AddImageDataZoomed places a tile that is already at preview scale at a given pixel
 * offset. paintFigure draws whatever the bitmap holds at that moment.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calnera.browser.MachineLearningPalette.model.preview {
    class PreviewFigure : calnera.browser.drawing.Figure {
        // ############ VARIABLES ###########
        private Image m_image = null;
        private String m_text = null;
        /// <summary>
        /// Applied as an alpha multiplier through ColorMatrix.Matrix33 in paintFigure; 1.0 leaves
        /// the image's own alpha unchanged, and the value is not range-checked.
        /// </summary>
        private double m_opacity;
        public double Scale_X;
        public double Scale_Y;

        /// <summary>
        /// The image is kept by reference and both Add methods draw into it, so the caller's Image
        /// object is the one being filled.
        /// </summary>
        public PreviewFigure(System.Drawing.Image image, System.Drawing.Rectangle bounds)
            : base() {
            m_image = image;
            m_opacity = 1.0;
            setBounds(bounds);
            Scale_X = 1.0;
            Scale_Y = 1.0;
        }

        public double Opacity {
            get { return m_opacity; }
            set {
                m_opacity = value;
                // do a complete refresh when the opacity has changed
                this.Invalidate();
                update();
            }
        }

        /// <summary>
        /// Nearest-neighbour resize of a tile to its on-screen pixel size. The input itself is
        /// returned when it is not a Bitmap or when it or bounds is 1 pixel or less in either
        /// direction, so callers must compare references before disposing the result.
        /// </summary>
        protected Image UpscaleImage(Image image, double zoom, System.Drawing.Rectangle bounds, double pixelRatio, bool FeaturesIn3D, double featureZoom) {
            if(!(image is Bitmap) || (image.Width <= 1 || image.Height <= 1) || (bounds.Width <= 1 || bounds.Height <= 1)) {
                return image;
            }

            int ResultH = 1, ResultW = 1;

            // A ratio above 1 widens the result and a ratio below 1 heightens it by 1/pixelRatio;
            // e.g. bounds 100x50 with zoom 2 gives 300x100 at ratio 1.5 and 200x200 at ratio 0.5.
            if (pixelRatio > 1) {
                ResultH = (int)Math.Ceiling(bounds.Height * (zoom));
                ResultW = (int)Math.Ceiling(bounds.Width * (zoom) * pixelRatio);
            } else {
                ResultH = (int)Math.Ceiling(bounds.Height * (zoom) * (1 / pixelRatio));
                ResultW = (int)Math.Ceiling(bounds.Width * (zoom));
            }

            int[] pixels = new int[image.Height * image.Width];
            // Locking as 32bpp ARGB converts any source format so each pixel is one int, and rows
            // then have no padding, so a single Marshal.Copy of Width*Height ints reads the whole
            // image.
            BitmapData bData = ((Bitmap)image).LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(bData.Scan0, pixels, 0, pixels.Length);
            ((Bitmap)image).UnlockBits(bData);

            // A minimum of 2 keeps the (ResultW - 1) and (ResultH - 1) divisors below from being
            // zero.
            if(ResultH < 2) {
                ResultH = 2;
            }

            if (ResultW < 2) {
                ResultW = 2;
            }

            int[] resultData = new int[ResultW * ResultH];

            // Factors map a result index back to a coordinate in bounds units, so the last result
            // column lands on bounds.Width; with bounds.Width 100 and ResultW 201 the factor is
            // 0.5.
            double factorX = (bounds.Width - 0.0) / (ResultW - 1.0);
            double factorY = (bounds.Height - 0.0) / (ResultH - 1.0);

            int upperX = image.Width - 1;
            int upperY = image.Height - 1;

            for (int pX = 0; pX < ResultW; pX++) {
                for (int pY = 0; pY < ResultH; pY++) {
                    // The source is indexed in bounds units and then clamped to the image edges.
                    // For example pX 0 gives Round(-0.5) = 0, pX 3 at factor 0.5 gives 1, and pX
                    // 200 rounds 99.5 to even, giving 100, which the clamp limits to Width-1.
                    int ixX = (int)Math.Max(0, Math.Min(Math.Round((pX * factorX) - 0.5), upperX));
                    int ixY = (int)Math.Max(0, Math.Min(Math.Round((pY * factorY) - 0.5), upperY));
                    resultData[pX + (pY * ResultW)] = pixels[ixX + ixY * image.Width];
                }
            }

            // The new bitmap belongs to the caller, who must dispose it.
            Bitmap resultBitmap = new Bitmap(ResultW, ResultH, PixelFormat.Format32bppArgb);
            bData = resultBitmap.LockBits(new Rectangle(0, 0, ResultW, ResultH), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(resultData, 0, bData.Scan0, resultData.Length);
            resultBitmap.UnlockBits(bData);

            return resultBitmap;
        }

        public String Text {
            get { return m_text; }
            set {
                m_text = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Nothing is drawn, not even the caption, while no image is set. Nearest-neighbour
        /// interpolation keeps scaled pixels blocky, and the previous mode is restored so later
        /// drawing on the same Graphics is unaffected.
        /// </summary>
        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle) {
            Image image = m_image;

            if (image != null) {
                System.Drawing.Drawing2D.InterpolationMode currentIM = graphics.InterpolationMode;

                using (var imageAttributes = new ImageAttributes()) {
                    ColorMatrix cm = new ColorMatrix();
                    cm.Matrix33 = (float)m_opacity;
                    imageAttributes.SetColorMatrix(cm);
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.DrawImage(image, this.Bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
                }

                graphics.InterpolationMode = currentIM;

                String text = Text;
                if (!string.IsNullOrWhiteSpace(text)) {
                    TextFormatFlags flags = TextFormatFlags.Default; // don't use NoClipping because of the height
                    Size textSize = TextRenderer.MeasureText(graphics, text, System.Drawing.SystemFonts.DefaultFont, this.Size, flags);

                    System.Drawing.Rectangle rect = Bounds;
                    // Draw the rectangle with margins
                    System.Drawing.Rectangle outerRect = new System.Drawing.Rectangle(rect.X + 5, rect.Y + 5, textSize.Width + 10, textSize.Height + 10);
                    using (System.Drawing.Brush backBrush = new SolidBrush(Color.Black)) {
                        graphics.FillRectangle(backBrush, outerRect);
                    }

                    // Now draw the text inset by 5 pixel margin
                    System.Drawing.Rectangle innerRect = outerRect;
                    innerRect.Inflate(-5, -5);
                    TextRenderer.DrawText(graphics, text, System.Drawing.SystemFonts.DefaultFont, innerRect, Color.White, flags);
                }
            }
        }

        public Image GetImage() {
            return m_image;
        }

        /// <summary>
        /// The tile rectangle is first clipped to the request region. Its offset from the region
        /// origin is scaled like its size and shifted by ImageBounds. For example, ratio 1, zoom
        /// 0.5, region at (100,100), tile (140,120,40,20) and ImageBounds at (10,0) give newBounds
        /// (30,10,20,10).
        /// </summary>
        public void AddImageData(System.Drawing.Image image, double zoom, double pixelRatio, System.Drawing.Rectangle bounds, System.Drawing.Rectangle OrgRequestBounds, System.Drawing.Rectangle ImageBounds, bool FeaturesIn3D, double featureZoom) {
            bounds.Intersect(OrgRequestBounds);

            var newBounds = new System.Drawing.Rectangle();
            if (pixelRatio > 1) {
                newBounds.X = (int)Math.Floor((bounds.X - OrgRequestBounds.X) * zoom * pixelRatio) + ImageBounds.X;
                newBounds.Y = (int)Math.Floor((bounds.Y - OrgRequestBounds.Y) * zoom) + ImageBounds.Y;

                newBounds.Width = (int)(Math.Ceiling(bounds.Width * zoom * pixelRatio));
                newBounds.Height = (int)(Math.Ceiling(bounds.Height * zoom));
            } else {
                newBounds.X = (int)Math.Floor((bounds.X - OrgRequestBounds.X) * zoom) + ImageBounds.X;
                newBounds.Y = (int)Math.Floor((bounds.Y - OrgRequestBounds.Y) * zoom * (1 / pixelRatio)) + ImageBounds.Y;

                newBounds.Width = (int)(Math.Ceiling(bounds.Width * zoom));
                newBounds.Height = (int)(Math.Ceiling(bounds.Height * zoom * (1 / pixelRatio)));
            }

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(m_image)) {
                // The clip limits Clear to the target area, so transparent tile pixels replace old
                // content there instead of blending with it. ResetClip follows so DrawImage is not
                // clipped.
                g.SetClip(newBounds);
                g.Clear(Color.Transparent);
                g.ResetClip();

                Image upscaled = this.UpscaleImage(image, zoom, bounds, pixelRatio, FeaturesIn3D, featureZoom);
                try {
                    g.DrawImage(upscaled, newBounds.X, newBounds.Y);
                } finally {
                    // Only a bitmap created by UpscaleImage is disposed; the caller's image is
                    // left alone.
                    if (!ReferenceEquals(upscaled, image)) {
                        upscaled.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The image is drawn unscaled at pixel (x, y) of the preview bitmap, after its area has
        /// been cleared to transparent.
        /// </summary>
        public void AddImageDataZoomed(System.Drawing.Image image, int x, int y) {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(m_image)) {
                g.SetClip(new System.Drawing.Rectangle(x, y, image.Width, image.Height));
                g.Clear(Color.Transparent);
                g.ResetClip();
                g.DrawImage(image, x, y);
            }
        }
    }
}
