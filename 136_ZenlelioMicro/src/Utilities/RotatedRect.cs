using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Utilities
{
   /// <summary>
   /// Immutable geometry: a rectangle turned by Angle degrees around Center; corners and bounding
   /// box are computed on first use and then cached.
   /// </summary>
   public class RotatedRect
   {
      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="RotatedRect"/> class.
      /// </summary>
      /// <param name="r">The unrotated rectangle.</param>
      /// <param name="center">The center of the rotation.</param>
      /// <param name="angle">The angle.</param>
      public RotatedRect(Rect r, Point center, double angle)
         : this(r, center.X, center.Y, angle)
      { }

      /// <summary>
      /// Initializes a new instance of the <see cref="RotatedRect"/> class.
      /// </summary>
      /// <param name="r">The unrotated rectangle.</param>
      public RotatedRect(Rect r)
         : this(r, 0)
      { }

      /// <summary>
      /// Initializes a new instance of the <see cref="RotatedRect"/> class.
      /// </summary>
      /// <param name="r">The unrotated rectangle.</param>
      /// <param name="angle">The angle.</param>
      public RotatedRect(Rect r, double angle)
         : this(r, r.Center().X, r.Center().Y, angle)
      { }

      /// <summary>
      /// Initializes a new instance of the <see cref="RotatedRect"/> class.
      /// </summary>
      /// <param name="r">The unrotated rectangle.</param>
      /// <param name="centerX">The X coordinate of the center of the rotation.</param>
      /// <param name="centerY">The Y coordinate of the center of the rotation</param>
      /// <param name="angle">The angle.</param>
      public RotatedRect(Rect r, double centerX, double centerY, double angle)
      {
         this.UnrotatedRect = r;
         this.Center = new Point(centerX, centerY);
         this.Angle = angle;
      }

      /// <summary>
      /// This constructor creates a <see cref="RotatedRect"/> from it's reference rect and a new center point. At the center of the new <see cref="RotatedRect"/>
      /// lies the first corner of the reference <see cref="RotatedRect"/>
      /// </summary>
      /// <param name="referenceRect">Reference <see cref="RotatedRect"/></param>
      /// <param name="centerx">New center x</param>
      /// <param name="centery">New center y</param>
      public RotatedRect(RotatedRect referenceRect, double centerx, double centery)
      {
         // Rebuilds the rect around a new center so that its rotated first corner lands exactly on
         // the reference's rotated first corner, with the same size and angle.
         this.Angle = referenceRect.Angle;
         this.Center = new Point(centerx, centery);
         Point pNew = referenceRect.RotatedQuadPoints[0];
         // Undoing the rotation around the new center gives the unrotated top-left that rotates
         // back onto pNew.
         Point pOriginalTopLeft = GraphicsHelper.RotatePointAngleInDegree(pNew, centerx, centery, -this.Angle);
         this.UnrotatedRect = new Rect(pOriginalTopLeft, referenceRect.UnrotatedRect.Size);
      }
      #endregion Constructors

      /// <summary>
      /// Gets the UnrotatedRect instnace as supplied to the constructor.
      /// </summary>
      /// <value>The Unrotated Rectangle.</value>
      public Rect UnrotatedRect { get; }

      /// <summary>
      /// Gets the angle.
      /// </summary>
      /// <value>The angle.</value>
      public double Angle { get; }

      /// <summary>
      /// Cached on first read; safe only because every input is get-only and set once in a
      /// constructor.
      /// </summary>
      private Rect? boundingBox;
      /// <summary>
      /// Gets the axis aligned bounding box of the rotated rect.
      /// </summary>
      /// <value>The bounding box.</value>
      public Rect BoundingBox
      {
         get
         {
            if (!boundingBox.HasValue)
            {
               // The axis-aligned box of a rotated rect is spanned by the extremes of its four
               // corners, e.g. a 2x2 square at 45 degrees gives a box about 2.83 wide.
               Point[] corners = RotatedQuadPoints;
               double xmin = corners.Min(point =>
               {
                  return point.X;
               });
               double ymin = corners.Min(point =>
               {
                  return point.Y;
               });
               double xmax = corners.Max(point =>
               {
                  return point.X;
               });
               double ymax = corners.Max(point =>
               {
                  return point.Y;
               });

               boundingBox = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
            }

            return boundingBox.Value;
         }
      }

      /// <summary>
      /// Gets the center.
      /// </summary>
      /// <value>The center.</value>
      public Point Center { get; }


      /// <summary>
      /// Cached corner array; the same array instance is returned to every caller, so writing into
      /// it would corrupt BoundingBox and IntersectsWith.
      /// </summary>
      private Point[]? p;
      /// <summary>
      /// Gets the RotatedQuad as an array of four <see cref="Point"/>s
      /// </summary>
      /// <value>The rotated quad.</value>
      public Point[] RotatedQuadPoints
      {
         get
         {
            if (p == null)
            {
               // Corner order is clockwise from top-left; the delegating constructor and the
               // separation test rely on index 0 being the top-left corner.
               var quad = new[] { UnrotatedRect.TopLeft, UnrotatedRect.TopRight, UnrotatedRect.BottomRight, UnrotatedRect.BottomLeft };
               // A zero angle skips rotation so corners stay exact instead of picking up rounding
               // noise from sine and cosine.
               p = DoubleUtility.IsZero(Angle)
                  ? quad
                  : quad.Select(pt => GraphicsHelper.RotatePointAngleInDegree(pt, Center.X, Center.Y, Angle)).ToArray();
            }
            return p;
         }
      }

      /// <summary>
      /// Creates a rotated <see cref="RectangleGeometry"/>.
      /// </summary>
      /// <returns></returns>
      public RectangleGeometry ToGeometry()
      {
         // A null transform leaves the geometry unrotated, matching the zero-angle shortcut used
         // for the corners.
         RotateTransform rotation = DoubleUtility.IsZero(this.Angle) ?
                                      null :
                                      new RotateTransform(this.Angle, this.Center.X, this.Center.Y);
         return new RectangleGeometry(this.UnrotatedRect) { Transform = rotation };
      }

      /// <summary>
      /// The four edges of the aligned rect and the four edges of this rect are tried as
      /// separating axes.
      /// </summary>
      public bool IntersectsWith(Rect alignedRect)
      {
         // Using Separating Axis Theorem (SAT).

         // Build the axis aligned rect as a rotated rect (with angle 0.0) and unroll the points:
         var rPoints = new[] { alignedRect.TopLeft, alignedRect.TopRight, alignedRect.BottomRight, alignedRect.BottomLeft };

         // For every edge of the aligned rect find which side of the edge all points of the rotated
         // rect are on.  If all points are on the other side than the aligned rect itself, the rect's do not
         // intersect, because this edge is an axis that can be used to separate the rect's.
         for (int i = 0; i < 4; i++)
         {
            // The corner two steps on lies off the edge line and marks the inside of the aligned
            // rect.
            if (this.DoAxisSeparationTest(rPoints[i], rPoints[(i + 1) % 4], rPoints[(i + 2) % 4]))
               return false;
         }

         // Edges of this rect can separate too, with the aligned rect's corners tested against them.
         Point[] qPoints = this.RotatedQuadPoints;
         for (int i = 0; i < 4; i++)
         {
            if (IsSeparatedByEdge(qPoints[i], qPoints[(i + 1) % 4], qPoints[(i + 2) % 4], rPoints))
               return false;
         }

         // No axis found that separets the rect's. IntersectsWith return true!
         return true;
      }

      private static bool IsSeparatedByEdge(Point x1, Point x2, Point refPoint, Point[] points)
      {
         Vector edge = x2 - x1;
         Vector normal = new Vector(-edge.Y, edge.X);
         bool refSide = normal.X * (refPoint.X - x1.X) + normal.Y * (refPoint.Y - x1.Y) >= 0;
         foreach (Point pt in points)
         {
            bool side = normal.X * (pt.X - x1.X) + normal.Y * (pt.Y - x1.Y) >= 0;
            if (side == refSide)
               return false;
         }
         return true;
      }

      private bool DoAxisSeparationTest(Point x1, Point x2, Point refPoint)
      {
         // Calculate the common factor of the edges going form x1 to x2.
         Vector edge = x2 - x1;
         // Perpendicular of the edge; the sign of its dot product with a point's offset from x1
         // tells which side of the edge line the point lies on.
         Vector normal = new Vector(-edge.Y, edge.X);

         // Find out if points of our rotated Rect are on the same side of the line x1 to x2 as refSide.
         bool refSide = normal.X * (refPoint.X - x1.X) + normal.Y * (refPoint.Y - x1.Y) >= 0;
         foreach (Point p in this.RotatedQuadPoints)
         {
            // Points exactly on the edge count as the inside side, so rects that only touch are
            // not separated by this edge.
            bool pSide = normal.X * (p.X - x1.X) + normal.Y * (p.Y - x1.Y) >= 0;
            // On the same side as the reference point? .. then this edge does not separate the rect's.
            if (pSide == refSide)
               return false;
         }
         // All points are on the other side...this edge separates the rect's.
         return true;
      }
   }
}
