/*
 * Draws a computed filter preview as an overlay figure. On the first paint after a reset, it
 * renders the selected layer of each relevant channel into one ARGB bitmap, upscales it to the
 * figure bounds and caches it, then draws it at the current opacity. Over the image it outlines
 * the input region of interest. When details are enabled and the mouse is inside, it also shows a
 * box at the top right of the view with the layer's value range and the per-channel values under
 * the cursor. The range comes from m_minimum and m_maximum, which only ExtractImage fills, so the
 * text relies on the image having been built in the same or an earlier paint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.preview;
// using calnera.analysis.ui.supporting; (no such namespace; nothing of it is used here)
using calnera.browser.drawing;

namespace calnera.analysis.ui.preview
{
    internal class PreviewFigure : Figure
    {
        /// <summary>
        /// Size the extracted bitmap is stretched to before caching; the constructor also uses it
        /// as the figure's bounds.
        /// </summary>
        private Rectangle m_figureBounds;
        /// <summary>
        /// Area whose top right corner anchors the details text box.
        /// </summary>
        private Rectangle m_viewBounds;
        private string m_layerId = string.Empty;
        private Point m_mousePosition;
        private double m_opacity;
        private bool m_showDetails;
        /// <summary>
        /// Cached, already upscaled bitmap owned by this figure; null means the next paint must
        /// rebuild it.
        /// </summary>
        private Image m_image;
        /// <summary>
        /// Lowest and highest values the renderer reported across the channels drawn by the last
        /// ExtractImage; they stay at the infinities if no channel produced an image.
        /// </summary>
        private float m_minimum, m_maximum;

        public IPreviewContext? Context { get; set; }

        /// <summary>
        /// Rectangle outlined over the image; null draws no outline.
        /// </summary>
        public Rectangle? InputROIBounds { get; set; }

        public PreviewResult Data { get; private set; }

        public double Opacity
        {
            get => m_opacity;
            // Unlike the other setters, this one redraws even when the value is unchanged; it only
            // changes the alpha scale used at draw time, so the cached bitmap is kept.
            set
            {
                m_opacity = value;
                Invalidate();
                update();
            }
        }

        public string LayerID
        {
            get => m_layerId;
            // Changing the layer discards the cached bitmap because both the image and the value
            // range depend on the layer; an id that matches no layer falls back to the last
            // description.
            set
            {
                m_layerId = value;
                RefreshPreview();
            }
        }

        public string LayerDescription => Data?.LayerDescriptions.FirstOrDefault(layer => layer.Id == m_layerId)?.Description;

        public Point MousePosition
        {
            get => m_mousePosition;
            set
            {
                if (m_mousePosition != value)
                {
                    m_mousePosition = value;
                    Invalidate();
                    update();
                }
            }
        }

        public bool ShowDetails
        {
            get => m_showDetails;

            set
            {
                if (m_showDetails != value)
                {
                    m_showDetails = value;
                    Invalidate();
                    update();
                }
            }
        }

        public PreviewFigure(PreviewResult data, Rectangle figureBounds, Rectangle viewBounds)
        {
            ForegroundColor = Color.White;
            BackgroundColor = Color.FromArgb(196, Color.Black);
            Data = data;
            m_figureBounds = figureBounds;
            m_viewBounds = viewBounds;
            m_image = null;
            m_layerId = string.Empty;
            m_opacity = 1.0;
            setBounds(figureBounds);
        }

        public void RefreshPreview()
        {
            m_image?.Dispose();
            m_image = null;
            Invalidate();
            update();
        }

        /// <summary>
        /// Maps the current mouse position from figure coordinates to cropped data pixels by
        /// scaling with data size over figure size, then clamping to the last index; with Bounds at
        /// X 100, 400 wide, over 100 data columns, mouse X 300 gives 200 * 100 / 400 = 50 and mouse
        /// X 500 gives 100, clamped to 99.
        /// </summary>
        public Point TransformToPreviewData(Point point)
        {
            var x = Math.Min((m_mousePosition.X - Bounds.X) * Data.Extent.CroppedBounds.SizeX / Bounds.Width, Data.Extent.CroppedBounds.SizeX - 1);
            var y = Math.Min((m_mousePosition.Y - Bounds.Y) * Data.Extent.CroppedBounds.SizeY / Bounds.Height, Data.Extent.CroppedBounds.SizeY - 1);
            return new Point(x, y);
        }

        protected Image? ExtractImage()
        {
            if (Context == null)
            {
                return null;
            }

            if (!Data.Channels.Any() || Data.LayerDescriptions.Length == 0)
            {
                return null;
            }

            var autoRange = true;
            var renderIds = new List<InputId>();
            // Channel-filter results render their own channels with autoRange off; other preview
            // types render the channels the context currently shows, with autoRange on.
            if (Data.Type == PreviewType.ChannelFilter)
            {
                renderIds.AddRange(Data.Channels);
                autoRange = false;
            }
            else
            {
                renderIds.AddRange(Context.GetVisibleChannels());
                autoRange = true;
            }

            if (renderIds.Count == 0)
            {
                return null;
            }
            var layer = Data.LayerDescriptions.FirstOrDefault(desc => desc.Id.Equals(LayerID));
            if (layer == null)
            {
                layer = Data.LayerDescriptions.Last();
            }
            // Object layers produce no pixel image here, so nothing is drawn.
            if (layer.Type.IsObjectLayer())
            {
                return null;
            }

            // Four bytes per pixel to match Format32bppArgb; the buffer starts at zero, so pixels
            // with no channel data stay zero in every component, alpha included.
            var image = new byte[Data.Extent.CroppedBounds.SizeX * Data.Extent.CroppedBounds.SizeY * 4];
            m_minimum = float.PositiveInfinity;
            m_maximum = float.NegativeInfinity;
            foreach (var channelId in renderIds)
            {
                if (Data.TryGetData(channelId, layer.Id, out var layerData))
                {
                    var layerImage = PreviewImageRenderer.RenderLayerImage(Context, layerData, Data.Extent.PixelType, layer, channelId, autoRange, out float minimum, out float maximum);
                    if (layerImage != null)
                    {
                        // Per-byte maximum: bytes 64 and 144 at the same index give 144, so each
                        // colour and alpha component keeps its strongest channel.
                        CombineValues(image, layerImage);
                        m_minimum = Math.Min(m_minimum, minimum);
                        m_maximum = Math.Max(m_maximum, maximum);
                    }
                }
            }

            var bitmap = new Bitmap(Data.Extent.CroppedBounds.SizeX, Data.Extent.CroppedBounds.SizeY, PixelFormat.Format32bppArgb);
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, Data.Extent.CroppedBounds.SizeX, Data.Extent.CroppedBounds.SizeY), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            // One block copy, which relies on the locked stride being width * 4, as it is at 32
            // bits per pixel.
            System.Runtime.InteropServices.Marshal.Copy(image, 0, bitmapData.Scan0, image.Length);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        private void CombineValues(byte[] combinedValues, byte[] channelValues)
        {
            for (var i = 0; i < combinedValues.Length; i++)
            {
                combinedValues[i] = Math.Max(combinedValues[i], channelValues[i]);
            }
        }

        /// <summary>
        /// Nearest-neighbour enlargement that keeps each source pixel a solid block; it returns its
        /// argument unchanged when that is not a Bitmap, already covers the bounds in both
        /// directions, or the target is one pixel or less in a direction, and the caller uses that
        /// identity to decide what to dispose.
        /// </summary>
        protected Image? UpscaleImage(Image image, Rectangle bounds)
        {
            if (image is not Bitmap bitmap || (image.Width >= bounds.Width && image.Height >= bounds.Height) || bounds.Width <= 1 || bounds.Height <= 1)
            {
                return image;
            }
            var pixels = new int[image.Width * image.Height];
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(bitmapData);

            var resizedPixels = new int[bounds.Width * bounds.Height];
            // Ratios divide by target size minus one; with 100 source columns and 400 target
            // columns xRatio is 100 / 399 ≈ 0.2506, so column 0 maps to round(-0.5) and column 399
            // to round(99.5), both clamped into 0..99.
            var xRatio = ((double)image.Width - 0) / (bounds.Width - 1);
            var yRatio = ((double)image.Height - 0) / (bounds.Height - 1);

            for (var i = 0; i < bounds.Width; i++)
            {
                for (var j = 0; j < bounds.Height; j++)
                {
                    var sourceX = (int)Math.Max(0, Math.Min(image.Width - 1, Math.Round(i * xRatio - 0.5)));
                    var sourceY = (int)Math.Max(0, Math.Min(image.Height - 1, Math.Round(j * yRatio - 0.5)));
                    resizedPixels[i + j * bounds.Width] = pixels[sourceX + sourceY * image.Width];
                }
            }

            var resizedBitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            bitmapData = resizedBitmap.LockBits(new Rectangle(0, 0, bounds.Width, bounds.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(resizedPixels, 0, bitmapData.Scan0, resizedPixels.Length);
            resizedBitmap.UnlockBits(bitmapData);
            return resizedBitmap;
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            // Rebuilt only after a reset; later paints reuse the cached bitmap.
            if (m_image == null)
            {
                var extracted = ExtractImage();
                m_image = UpscaleImage(extracted, m_figureBounds);
                // UpscaleImage may hand back its argument, so the extracted bitmap is disposed
                // only when a new one replaced it.
                if (!ReferenceEquals(extracted, m_image))
                {
                    extracted?.Dispose();
                }
            }

            if (m_image != null)
            {
                var interpolationMode = graphics.InterpolationMode;
                using (var attributes = new ImageAttributes())
                {
                    var colorMatrix = new ColorMatrix();
                    // Matrix33 scales alpha, so opacity 0.5 halves every pixel's alpha while the
                    // identity rest keeps colours.
                    colorMatrix.Matrix33 = (float)m_opacity;
                    attributes.SetColorMatrix(colorMatrix);
                    // Nearest-neighbour keeps the blocks sharp when the cached image is stretched
                    // to Bounds; the caller's mode is restored afterwards.
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.DrawImage(m_image, Bounds, 0, 0, m_image.Width, m_image.Height, GraphicsUnit.Pixel, attributes);
                }
                graphics.InterpolationMode = interpolationMode;
            }

            if (InputROIBounds != null)
            {
                var backgroundBounds = InputROIBounds.Value;
                // DrawRectangle covers width + 1 by height + 1 pixels, so shrinking by one keeps
                // the outline inside the region.
                --backgroundBounds.Width;
                --backgroundBounds.Height;
                // Outlines 10000 pixels or more in either direction are skipped.
                if (backgroundBounds.Width < 10000 && backgroundBounds.Height < 10000)
                {
                    using (var brush = new SolidBrush(Color.Black))
                    using (var pen = new Pen(brush, 1.0f))
                    {
                        graphics.DrawRectangle(pen, backgroundBounds);
                    }
                    // The yellow 4-on, 4-off dash over the solid black line gives alternating
                    // yellow and black segments.
                    using (var brush = new SolidBrush(Color.Yellow))
                    using (var pen = new Pen(brush, 1.0f) { DashStyle = DashStyle.Custom, DashPattern = new float[] { 4, 4 } })
                    {
                        graphics.DrawRectangle(pen, backgroundBounds);
                    }
                }
            }

            if (m_image != null)
            {
                if (Bounds.Contains(MousePosition) && ShowDetails)
                {
                    var details = GetValues(Context, Data, TransformToPreviewData(MousePosition));
                    if (!string.IsNullOrWhiteSpace(details))
                    {
                        // draw info text
                        var textBackgroundBounds = m_viewBounds;

                        var flags = TextFormatFlags.Left;
                        var textSize = TextRenderer.MeasureText(graphics, details, SystemFonts.DefaultFont, Size, flags);

                        // The box ends 5 pixels left of the view's right edge and starts 5 below
                        // its top; the 5-pixel padding on each side is removed again by Inflate to
                        // get the text area.
                        var textBounds = new Rectangle(textBackgroundBounds.Right - textSize.Width - 15, textBackgroundBounds.Y + 5, textSize.Width + 10, textSize.Height + 10);
                        using (var brush = new SolidBrush(BackgroundColor))
                        {
                            graphics.FillRectangle(brush, textBounds);
                        }

                        textBounds.Inflate(-5, -5);
                        TextRenderer.DrawText(graphics, details, SystemFonts.DefaultFont, textBounds, ForegroundColor, flags);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the details text: a header naming the layer kind, with the range from the last
        /// ExtractImage for most kinds, then a "name: value" line for each channel that has data
        /// for the layer, read at positionInData in the first plane. Channel and layer selection
        /// repeat ExtractImage so the values match the drawn image.
        /// </summary>
        private string GetValues(IPreviewContext context, PreviewResult data, Point positionInData)
        {
            if (context == null)
            {
                return string.Empty;
            }

            if (!data.Channels.Any() || data.LayerDescriptions.Length == 0)
            {
                return string.Empty;
            }

            var renderIds = new List<InputId>();
            if (data.Type == PreviewType.ChannelFilter)
            {
                renderIds.AddRange(data.Channels);
            }
            else
            {
                renderIds.AddRange(context.GetVisibleChannels());
            }

            if (renderIds.Count == 0)
            {
                return string.Empty;
            }

            var layer = data.LayerDescriptions.FirstOrDefault(desc => desc.Id.Equals(LayerID));
            if (layer == null)
            {
                layer = data.LayerDescriptions.Last();
            }

            string result = string.Empty;
            // Layer types not listed get no header line, only the values section.
            switch (layer.Type)
            {
                case PreviewLayerType.Segments: result = "Binary Image\n"; break;
                case PreviewLayerType.Deconvolution: case PreviewLayerType.PSF: result = $"Distance image ({m_minimum:0.##} - {m_maximum:0.##})\n"; break;
                case PreviewLayerType.Z: case PreviewLayerType.MIP: result = $"Intensity image ({m_minimum:0.##} - {m_maximum:0.##})\n"; break;
                case PreviewLayerType.Thresholded: case PreviewLayerType.NewThresholded: result = $"Thresholded image ({m_minimum:0.##} - {m_maximum:0.##})\n"; break;
                case PreviewLayerType.LabelMarker:
                    result = $"Labeled image\n";
                    // A negative minimum is shown negated as the filtered-object count and a
                    // positive maximum as the object count; minimum -3 and maximum 12 print 3 and
                    // 12.
                    if (m_minimum < 0) result += $"# filtered objects: {-m_minimum}\n";
                    if (m_maximum > 0) result += $"# objects: {m_maximum}\n";
                    break;
            }
            result += "\nValues at mouse position:\n";

            if (data.Type == PreviewType.ChannelFilter)
            {
                foreach (var channelId in renderIds)
                {
                    if (data.TryGetData(channelId, layer.Id, out var layerData))
                    {
                        result += $"{context.GetChannelName(channelId)}: {layerData[positionInData.X, positionInData.Y, 0]:0.##}\n";
                    }
                }
            }
            else
            {
                foreach (var channelId in renderIds)
                {
                    if (data.TryGetData(channelId, layer.Id, out var layerData))
                    {
                        result += $"{context.GetChannelName(channelId)}: {layerData[positionInData.X, positionInData.Y, 0]:0.##}\n";
                    }
                }
            }
            // Trim drops the trailing newline of the last value line.
            return result.Trim();
        }
    }
}
