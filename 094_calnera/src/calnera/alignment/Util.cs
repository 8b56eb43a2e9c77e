/*
 * Debug display helpers built on Windows Forms and GDI+. ShowBitmap opens a form and returns at
 * once. ShowBitmapDialog opens a modal form and blocks until it is closed. ShowBuffers converts
 * two image buffers to bitmaps, draws them scaled into one 800x600 image with colored outlines and
 * position labels, and shows that image modally. Difference returns the component-wise difference
 * of two points as a Size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft;
using Microsoft.Win32;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    /// <summary>
    /// Description of Util.
    /// </summary>
    internal partial class Util
    {
        public static void ShowBitmap(string title, Bitmap bitmap)
        {
            // The form is not disposed here and stays open after the method returns.
            var form = new Form();
            form.BackgroundImageLayout = ImageLayout.Stretch;
            form.BackgroundImage = bitmap;
            // Sizing the client area to the bitmap shows the stretched background at a 1:1 scale.
            form.ClientSize = bitmap.Size;
            form.Text = title;
            form.Show();
        }

        /// <summary>
        /// Show a Form as Dialog
        /// 
        /// Solange der Benutzer den Dialog nicht schließen bleibt er geöffnet.
        /// Danach wird die Methode beendet.
        /// 
        /// </summary>
        /// <param name="title">Titel des Fensters</param>
        /// <param name="bitmap">Anzuzeigendes Bitmap</param>
        public static void ShowBitmapDialog(string title, Bitmap bitmap)
        {
            var form = new Form();
            form.BackgroundImageLayout = ImageLayout.Stretch;
            form.BackgroundImage = bitmap;
            form.ClientSize = bitmap.Size;
            form.Text = title;
            form.ShowDialog();
        }

        public static void ShowBuffers(ImageBuffer tileBuffer, ImageBuffer neighborBuffer, Rectangle tilePosition, Rectangle neighborPosition)
        {
            // Positions are treated as lying in a fixed 1600x1200 space that is scaled down to an
            // 800x600 view.
            Rectangle originalSize = new Rectangle(0, 0, 1600, 1200);
            Size showSize = new Size(800, 600);

            // calculate zoom to fit onto window
            float zoomX, zoomY, zoom;
            zoomX = showSize.Width / (float)originalSize.Width;
            zoomY = showSize.Height / (float)originalSize.Height;
            // Taking the smaller factor keeps the aspect ratio. Here both factors are 0.5, so a
            // tile at (400,300,640,480) is drawn at (200,150,320,240).
            zoom = Math.Min(zoomX, zoomY);
            // calculated rectangles
            RectangleF rectTile = new RectangleF();
            rectTile.X = tilePosition.X * zoom;
            rectTile.Y = tilePosition.Y * zoom;
            rectTile.Width = tilePosition.Width * zoom;
            rectTile.Height = tilePosition.Height * zoom;
            RectangleF rectNeighbor = new RectangleF();
            rectNeighbor.X = neighborPosition.X * zoom;
            rectNeighbor.Y = neighborPosition.Y * zoom;
            rectNeighbor.Width = neighborPosition.Width * zoom;
            rectNeighbor.Height = neighborPosition.Height * zoom;

            // create new bitmap and draw tile buffers
            Bitmap targetImage = new Bitmap(showSize.Width, showSize.Height);
            using (Graphics gfx = Graphics.FromImage(targetImage))
            {
                gfx.FillRectangle(Brushes.White, 0, 0, targetImage.Width, targetImage.Height);

                // prepare to draw on white background
                ColorMatrix matrix = new ColorMatrix();
                // The diagonal entries are set to 1, so color and alpha pass through unchanged.
                matrix.Matrix00 =
                    matrix.Matrix11 =
                    matrix.Matrix22 =
                    matrix.Matrix33 =
                    matrix.Matrix44 = 1f;
                ImageAttributes imageAttributes = new ImageAttributes();
                imageAttributes.SetColorMatrix(matrix);

                // tile buffer
                Bitmap tileBitmap = ConvertDataBufferToBitmap(tileBuffer);
                Rectangle tileRectangle = Rectangle.Round(rectTile);
                // The whole source bitmap is scaled into the zoomed destination rectangle.
                gfx.DrawImage(tileBitmap,
                    tileRectangle,
                    0, 0, tileBitmap.Width, tileBitmap.Height,
                    GraphicsUnit.Pixel,
                    imageAttributes);

                // neighbor buffer
                Bitmap neighborBitmap = ConvertDataBufferToBitmap(neighborBuffer);
                Rectangle neighborRectangle = Rectangle.Round(rectNeighbor);
                // The neighbor is drawn after the tile, so it covers the tile wherever the two
                // overlap.
                gfx.DrawImage(neighborBitmap,
                    neighborRectangle,
                    0, 0, neighborBitmap.Width, neighborBitmap.Height,
                    GraphicsUnit.Pixel,
                    imageAttributes);

                // outline buffers
                Rectangle r1 = Rectangle.Round(rectTile);
                // Red marks the tile and blue marks the neighbor; the labels that follow show the
                // unscaled coordinates at each scaled corner.
                gfx.DrawRectangle(Pens.Red, r1);
                Rectangle r2 = Rectangle.Round(rectNeighbor);
                gfx.DrawRectangle(Pens.Blue, r2);

                gfx.DrawString(
                    string.Format("tile\nx:{0},y:{1}\nw:{2},h:{3}", tilePosition.X, tilePosition.Y, tilePosition.Width, tilePosition.Height),
                    SystemFonts.DefaultFont,
                    Brushes.Red,
                    rectTile.X, rectTile.Y
                );

                gfx.DrawString(
                    string.Format("neighbor\nx:{0},y:{1}\nw:{2},h:{3}", neighborPosition.X, neighborPosition.Y, neighborPosition.Width, neighborPosition.Height),
                    SystemFonts.DefaultFont,
                    Brushes.Blue,
                    rectNeighbor.X, rectNeighbor.Y
                );
            }

            // Blocks until the user closes the window.
            ShowBitmapDialog("Alignment algorithm", targetImage);
        }

        public static Size Difference(Point p1, Point p2)
        {
            int dy = p1.Y - p2.Y;
            // Example: (10,5) minus (3,8) gives a Size of (7,-3).
            var size = new Size(p1.X - p2.X, dy);
            return size;
        }
    };
}
