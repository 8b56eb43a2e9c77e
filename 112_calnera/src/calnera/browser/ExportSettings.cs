/*
 * Holds the inputs of an export and the integer bounds of the image block to export, with helpers
 * that turn those inclusive bounds into sizes and rectangles.
 */
using System.Drawing;
using System.Drawing.Imaging;
// using calnera.ImageAbstraction.Bitmap; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;

namespace calnera.browser
{
    class ExportSettings
    {
        public ViewerContext viewerContext;
        public Document document;
        public bool writeBGRA;
        public int selectedRegion;
        public string Filename;
        public string Filetype;
        public OverlaySettings overlaySettings;
    }

    struct ExportRect
    {
        /// <summary>
        /// Doubles let a region be scaled without rounding.
        /// </summary>
        public double x, y, w, h;
        public ExportRect(Rectangle rect)
        {
            x = rect.X; y = rect.Y; w = rect.Width; h = rect.Height;
        }
        public ExportRect(int x, int y, int w, int h)
        {
            this.x = x; this.y = y; this.w = w; this.h = h;
        }

        /// <summary>
        /// Scales position and size per axis, e.g. 10,20,100,50 scaled by 2 and 0.5 gives
        /// 20,10,200,25.
        /// </summary>
        public void scale(double scaleX, double scaleY)
        {
            x *= scaleX;
            w *= scaleX;
            y *= scaleY;
            h *= scaleY;
        }
    }

    /// <summary>
    /// Bounds are inclusive at both ends, so each size is end minus start plus one.
    /// </summary>
    class ExportBounds
    {
        public int X1;
        public int X2;
        public int Y1;
        public int Y2;
        public int Z1;
        public int Z2;
        public int T1;
        public int T2;
        public IImage5D Scope;

        public ExportRect GetExportRect()
        {
            int x1 = X1, x2 = X2, y1 = Y1, y2 = Y2;
            // Width is X2 - X1 + 1 and height is Y2 - Y1 + 1, e.g. X1 = 10 and X2 = 19 give a
            // width of 10.
            return new ExportRect(x1, y1, x2 + (1 - x1), y2 + (1 - y1));
        }

        public Rectangle GetDrawingRect()
        {
            int x1 = X1, x2 = X2, y1 = Y1, y2 = Y2;
            return new Rectangle(x1, y1, x2 + (1 - x1), y2 + (1 - y1));
        }

        /// <summary>
        /// SizeZ and SizeT follow the same rule; equal bounds give 1.
        /// </summary>
        public int SizeX { get { return 1 - X1 + X2; } }
        public int SizeY { get { return 1 - Y1 + Y2; } }
        public int SizeZ { get { return 1 - Z1 + Z2; } }
        public int SizeT { get { return 1 - T1 + T2; } }
    }
}
