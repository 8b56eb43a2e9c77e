/*
 * Draws the overlay for a view onto a GDI+ Graphics. PaintText builds a multi-line caption from
 * whichever OverlaySettings flags are set and places it in one of four corners. PaintObjects
 * renders styled object figures for one plane and frame. OverlaySettings is the shared set of
 * choices that PaintText reads. PaintText does nothing unless the graphics, settings and scope are
 * all present.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.figures;
using calnera.objectstore.styles;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using calnera.browser.labelprovider;

/// <summary>
/// Plain option holder. PaintText reads position as 1 top right, 2 bottom left and 3 bottom right,
/// and treats 0 or any other value as top left.
/// </summary>
public class OverlaySettings
{
    public bool useObjects = true;
    public bool usePlane = false;
    public bool useFrame = false;
    public bool useAbsoluteTime = false;
    public bool useRelativeTime = false;
    public bool useScope = false;
    public bool useChannel = false;
    public bool useMeasureBar = false;
    public int position = 0;
    public Color textColor = Color.White;
    public Font textFont = SystemFonts.DefaultFont;

    public bool Enabled
    {
        get
        {
            // True when at least one of the eight overlay flags is set; position, color and font
            // do not count.
            return this.useObjects | this.usePlane | this.useFrame | this.useAbsoluteTime | this.useRelativeTime | this.useScope | this.useMeasureBar | this.useChannel;
        }
    }
}

internal class OverlayPainter
{
    public static void PaintText(IImage5D scope, OverlaySettings settings, uint plane, uint frame, int channel, Graphics g, Rectangle clippingRectangle)
    {
        if (g != null && settings != null && scope != null)
        {
            // Keeps a 10 pixel margin on every side, e.g. an area of 0,0,800,600 becomes
            // 10,10,780,580 before the text is laid out.
            clippingRectangle.Inflate(-10, -10);

            StringBuilder builder = new StringBuilder();

            if (settings.useScope)
            {

                string imageName = ScopeLabelProvider.GetLabel(scope);
                builder.AppendFormat("Image Set: {0}\r\n", imageName);
            }


            if (settings.usePlane)
            {
                // Plane and frame arrive zero-based and are shown one-based, so plane 0 reads as
                // Plane: 1.
                builder.AppendFormat("Plane: {0}\r\n", plane + 1);
            }

            if (settings.useFrame)
            {
                builder.AppendFormat("Time Point: {0}\r\n", frame + 1);
            }

            // Both time lines use the label Time:, so enabling both prints two such lines,
            // relative first.
            if (settings.useRelativeTime)
            {
                var relativeTimestamp = TickLabelProvider.GetRelativeTimestamp(scope, (int)frame);
                builder.AppendFormat("Time: {0}\r\n", relativeTimestamp);
            }

            if (settings.useAbsoluteTime)
            {
                var timestamp = TickLabelProvider.GetTimestamp(scope, (int)frame);
                builder.AppendFormat("Time: {0}\r\n", timestamp);
            }

            if (settings.useChannel)
            {
                // A negative channel means no single channel is selected and is printed as all
                // channels.
                if (channel < 0)
                {
                    builder.AppendLine("Channels: all");
                }
                else
                {
                    builder.AppendFormat("Channel: {0}\r\n", channel);
                }
            }


            // NoClip lets lines that overflow the layout rectangle still be drawn instead of being
            // cut off.
            StringFormat format = new StringFormat(StringFormatFlags.NoClip);

            switch (settings.position)
            {
                // The default branch covers position 0 and any out-of-range value.
                default:
                    format.LineAlignment = StringAlignment.Near;
                    format.Alignment = StringAlignment.Near;
                    break;
                case 1:
                    format.LineAlignment = StringAlignment.Near;
                    format.Alignment = StringAlignment.Far;
                    break;
                case 2:
                    format.LineAlignment = StringAlignment.Far;
                    format.Alignment = StringAlignment.Near;
                    break;
                case 3:
                    format.LineAlignment = StringAlignment.Far;
                    format.Alignment = StringAlignment.Far;

                    // Raises the bottom edge by 35 pixels, so when a measure bar is enabled the
                    // bottom-right text ends 35 pixels higher.
                    if (settings.useMeasureBar) {
                        clippingRectangle.Height-=35;
                    }
            
                    break;
            }

            SolidBrush b = new SolidBrush(settings.textColor);
            RectangleF rect = (RectangleF)clippingRectangle;
            Font font = settings.textFont;
            g.DrawString(builder.ToString(), font, b, rect, format);
            b.Dispose();
        }
    }

    /// <summary>
    /// Builds a style engine over the document and scope and resolves every style key. It wraps the
    /// engine in a figure source that maps image coordinates to the view through the zoom and
    /// offset, then paints the figures inside region for the given plane and frame.
    /// </summary>
    public static void PaintObjects(
            calnera.browser.Document document,
            bool useAnalysis,
            IImage5D scope,
            int plane,
            int frame,
            Rectangle region,
            double zoomX,
            double zoomY,
            Point offset,
            Graphics graphics)
    {
        if (scope is null)
            return;

        IObjectStyleEngine styleEngine = ObjectStyleEngineFactory.Create();
        styleEngine.SetSource(document, scope, useAnalysis);
        styleEngine.StylePropertiesToResolve = ObjectStyleKeys.AllKeys;

        // The context comes from the engine and is disposed at the end of this block, before the
        // engine itself.
        using (var context = styleEngine.CreateContext())
        {

            var source = new ObjectFigureSource();
            source.SetSource(context, scope);
            // The zoom factors and view offset define how figure coordinates are placed on the
            // drawing surface.
            source.Transform = new calnera.objectstore.figures.Transform()
            {
                ZoomX = zoomX,
                ZoomY = zoomY,
                ViewX = offset.X,
                ViewY = offset.Y
            };

            // XYBounds limits painting to region; Z and T pick the plane and frame.
            ObjectFigureRequest request = new ObjectFigureRequest
            {
                XYBounds = region,
                Z = plane,
                T = frame
            };

            ObjectFigurePainter.Paint(source, request, graphics);
        }

        if (styleEngine != null)
        { ((System.IDisposable)styleEngine).Dispose(); }
    }
}
