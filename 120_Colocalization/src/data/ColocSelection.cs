using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace Colocalization.data
{
    /// <summary>
    /// Represents the user-defined selection in the scattergram that masks bins when computing colocalization stats on a subset of the data.
    /// </summary>
    /// <remarks>
    /// For convenience, this class also maintains a 256x256 bool map of the selected bins for efficient repeated redraws.
    /// </remarks>
    class ColocSelection
    {
        // selection graphics are normalized to 1:1 pixel relationship with 8 bit (0...255) value range in the scattergram

        private Point[] m_points;
        /// <summary>
        /// Bounding box of m_points; Rectangle.Empty when there are no points.
        /// </summary>
        private Rectangle m_bounds;
        /// <summary>
        /// One bit per scattergram bin, row-major with the second channel as row: index = ch2 * 256
        /// + ch1.
        /// </summary>
        private BitArray m_mask; // 256*256

        public ColocSelection()
        {
            m_points = new Point[0];
            // The mask is allocated once and overwritten in place by UpdateMask, so Copy needs its
            // own BitArray.
            m_mask = new BitArray(256 * 256);
            m_bounds = Rectangle.Empty;
        }

        /// <summary>
        /// Creates a default selection (square in middle)
        /// </summary>
        public static ColocSelection CreateDefault()
        {
            ColocSelection selection = new ColocSelection();
            // FromLTRB is right-exclusive, so this gives X and Y 64 to 254 inside a 191 x 191
            // rectangle whose corner points reach 255.
            selection.Set(Rectangle.FromLTRB(64, 64, 255, 255));
            return selection;
        }

        /// <summary>
        /// Copies another selection
        /// </summary>
        private ColocSelection(ColocSelection other)
        {
            m_points = new Point[other.m_points.Length];
            other.m_points.CopyTo(m_points, 0);
            // Copies the mask so the two selections can change independently.
            m_mask = new BitArray(other.m_mask);
            m_bounds = other.m_bounds;
        }

        /// <summary>
        /// Copies another selection
        /// </summary>
        public ColocSelection Copy()
        {
            return new ColocSelection( this );
        }

        /// <summary>
        /// Sets the selection to be a rectangle.
        /// </summary>
        public void Set(Rectangle rectangle)
        {
            // Corners are ordered clockwise so FillPolygon gets a closed, non-crossing outline.
            m_points = new Point[ 4 ];
            m_points[ 0 ] = new Point( rectangle.Left, rectangle.Top );
            m_points[ 1 ] = new Point( rectangle.Right, rectangle.Top );
            m_points[ 2 ] = new Point( rectangle.Right, rectangle.Bottom );
            m_points[ 3 ] = new Point( rectangle.Left, rectangle.Bottom );
            m_bounds = rectangle;

            UpdateMask();
        }

        /// <summary>
        /// Sets a polygon.
        /// </summary>
        /// <remarks>
        /// Either pass 0 points, 1 point, an arbitrarily long polygon or a line segment (consisting of two points).
        /// </remarks>
        public void Set(Point[] points)
        {
            // A null array is treated like an empty one; both clear the selection.
            if (points == null || points.Length == 0)
            {
                m_points = new Point[ 0 ];
                m_bounds = Rectangle.Empty;
            }
            else
            {
                m_points = new Point[ points.Length ];
                // Copies the points so later changes to the caller's array do not reach the
                // selection.
                points.CopyTo( m_points, 0 );

                var left = m_points[ 0 ].X;
                var right = m_points[ 0 ].X;
                var top = m_points[ 0 ].Y;
                var bottom = m_points[ 0 ].Y;
                for (int i = 1; i < m_points.Length; ++i)
                {
                    var x = m_points[ i ].X;
                    var y = m_points[ i ].Y;
                    if (x < left)
                    {
                        left = x;
                    }
                    if (x > right)
                    {
                        right = x;
                    }
                    if (y < top)
                    {
                        top = y;
                    }
                    if (y > bottom)
                    {
                        bottom = y;
                    }
                }

                // With one point, or with all points on a line, the width or height is 0.
                m_bounds = Rectangle.FromLTRB( left, top, right, bottom ); // LTRB is right-exclusive
            }

            UpdateMask();
        }

        /// <summary>
        /// Observer, checks whether a selection is actually made.
        /// </summary>
        public bool IsEmpty
        {
            // Emptiness depends on the points only, not on whether any mask bit is set.
            get { return m_points.Length == 0; }
        }

        /// <summary>
        /// Observer, returns the current points of the polygon.
        /// </summary>
        /// <remarks>
        /// Either 0 points, 1 point, an arbitrarily long polygon or a line segment (2 points).
        /// </remarks>
        public Point[] GetPoints()
        {
            // Returns a copy so callers cannot change the points without the mask being rebuilt.
            var copy = new Point[ m_points.Length ];
            m_points.CopyTo( copy, 0 );
            return copy;
        }

        /// <summary>
        /// Observer, returns the bounding rectangle.
        /// </summary>
        public Rectangle Bounds
        {
            get { return m_bounds; }
        }

        /// <summary>
        /// Whether one bin of the 256 x 256 scattergram is within the selection or not
        /// </summary>
        /// <param name="ch1">bin coordinate X - first channel value</param>
        /// <param name="ch2">bin coordinate Y - second channel value</param>
        /// <returns>True if the specified bin is within the selection</returns>
        public bool Contains(int ch1, int ch2)
        {
            // Checked before the mask so an empty selection never matches a bin.
            if (IsEmpty)
            {
                return false;
            }

            // No range check: ch1 or ch2 outside 0..255 reads the wrong bin or throws.
            return m_mask[ ch2 * 256 + ch1 ];
        }

        private void UpdateMask() // recreates the bool[] array from the current points and bounds
        {
            // No points: every bin is cleared.
            if (m_points.Length == 0)
            {
                m_mask.SetAll( false );
                return;
            } else if (m_points.Length == 1)
            {
                // One point selects exactly that bin. Coordinates outside 0..255 throw here.
                m_mask.SetAll( false );
                Point point = m_points[ 0 ];
                m_mask[ point.Y * 256 + point.X ] = true;
                return;
            }

            // Draws the selection into an offscreen 256 x 256 bitmap, one pixel per bin, so GDI+
            // does the rasterisation of lines and polygons.
            using (var bitmap = new Bitmap( 256, 256, PixelFormat.Format32bppRgb ))
            {
                using (var g = Graphics.FromImage( bitmap ))
                {
                    // The mask test below compares against this fill colour, so the background
                    // must stay black.
                    g.FillRectangle( Brushes.Black, 0, 0, 256, 256 );

                    if (m_points.Length == 2)
                    {
                        // Two points are a line segment: only the pixels on the drawn line become
                        // selected.
                        g.DrawLine( Pens.White, m_points[ 0 ], m_points[ 1 ] );
                    }
                    else
                    {
                        g.FillPolygon( Brushes.White, m_points );
                        // FillPolygon alone leaves out pixels on the edge, so the outline is drawn
                        // as well.
                        g.DrawPolygon( Pens.White, m_points ); // same border as on screen
                    }
                }

                // Stride is 256 * 4 bytes for 32bpp at this width, so the rows are contiguous and
                // one flat copy reads all pixels in order.
                var data = bitmap.LockBits( new Rectangle( 0, 0, 256, 256 ), System.Drawing.Imaging.ImageLockMode.ReadOnly ,bitmap.PixelFormat  );
                var buffer = new int[ 256 * 256 ];
                System.Runtime.InteropServices.Marshal.Copy( data.Scan0, buffer, 0, buffer.Length );

                for (int i = 0; i < (256 * 256); ++i)
                {
                    // Any pixel that differs from the black fill counts as selected, including
                    // partly covered edge pixels.
                    m_mask[ i ] = (buffer[ i ] != unchecked( (int)0xFF000000 )); // convert to boolean mask: set = drawn = selected
                }

                { // always include first point so users can click at the same coordinate to close their selection
                    Point point = m_points[ 0 ];
                    // The first point is forced into the mask even if the rasteriser did not cover
                    // it.
                    m_mask[ point.Y * 256 + point.X ] = true;
                }

                // Unlocked only after the copy, while Scan0 is still valid.
                bitmap.UnlockBits( data );
            }
        }
    }

}
