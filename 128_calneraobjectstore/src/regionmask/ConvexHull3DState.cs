/*
 * Holds the per-slice hull points, triangle records and sweep bookkeeping that the 3D hull
 * builder's steps share. Each hull point carries its slice (ZIndex), its position along that
 * slice's contour (Index) and the last run stamp it received. ConvexSubset keeps, for each contour
 * side and slice, the points that may still lie on the hull surface, so later checks test only
 * those points. TriangleContainer keeps the finished triangles instead. Both receive triangles
 * through AddTriangle while a sweep runs.
 */
using System.Collections.Generic;
using System.Numerics;
using calnera.objectstore.math;

namespace calnera.objectstore.regionmask
{
   internal class Point3DWithIndex
   {
      public double X => this.Point.X;
      public double Y => this.Point.Y;
      public double Z => this.Point.Z;
      public Point3D Point;
      public int ZIndex;
      public int Index;
      /// <summary>
      /// Stamp of the last side run that placed this point on a sweep. It starts at 0, which lets
      /// every point qualify in the first step.
      /// </summary>
      public int Run;

      public override string ToString()
      {
         return $"{this.ZIndex}-{this.Index}: {X}, {Y}, {Z}";
      }

   }

   /// <summary>
   /// Triangle record used to test side-crossing triangles against new ones; MinZ and MaxZ allow a
   /// quick Z-range rejection before the edge tests.
   /// </summary>
   internal class Triangle3DWithIndex
   {
      public Point3DWithIndex[] Points;
      public double MinZ;
      public double MaxZ;
      public bool BorderTriangle;

      public Triangle3DWithIndex(params Point3DWithIndex[] points)
      {
         this.Points = points;
         MinZ = MaxZ = points[0].Z;
         for (int i = 1; i < points.Length; i++)
         {
            // A value below MinZ can't also exceed MaxZ, so the else-if never skips an update.
            if (points[i].Z < MinZ)
            {
               MinZ = points[i].Z;
            }
            else if (points[i].Z > MaxZ)
            {
               MaxZ = points[i].Z;
            }
         }

         // True only when the three vertices come from three different slices; such triangles are
         // matched by vertex when a neighbouring side proposes the same triangle.
         BorderTriangle = points[0].ZIndex != points[1].ZIndex && points[1].ZIndex != points[2].ZIndex &&
                          points[2].ZIndex != points[0].ZIndex;
      }
   }

   internal class ConvexHull3DState
   {
      public ConvexSubset Subset;
      public List<Point3DWithIndex>[] ConvexHulls;
      /// <summary>
      /// Five arrays indexed by slice: [0] is the contour start, [1] to [3] are side boundaries and
      /// [4] is the closing copy of the start. Side s spans indices Extremas[s]..Extremas[s+1]
      /// inclusive.
      /// </summary>
      public int[][] Extremas;
      public ConvexityAxis[] Axes;
      public int LastMinimumRun;
      public int CurrentMinimumRun;
      public int Run;
      
      public int Z1, Z2;
      public int Side;
      public ConvexityAxis NormalDirection;
      public List<Point3DWithIndex> Sweep;
      
      public ITriangleContainer Triangles;
      /// <summary>
      /// One list per boundary k, holding triangles that touch Extremas[k], which sides k-1 and k
      /// share; the lists are reset at the start of each block.
      /// </summary>
      public List<Triangle3DWithIndex>[] SideCrossingTriangles;
   }

   internal class ConvexSubset : ITriangleContainer
   {
      public HashSet<Point3DWithIndex>[][] Points; // for each of the 4 sides a set for each slice they contribute points

      public ConvexSubset(List<Point3DWithIndex>[] convexHulls, int[][] convexHullExtremas)
      {
         this.Points = new HashSet<Point3DWithIndex>[4][];
         for (int side = 0; side < 4; side++)
         {
            this.Points[side] = new HashSet<Point3DWithIndex>[convexHulls.Length];
            for (int z = 0; z < convexHulls.Length; z++)
            {
               this.Points[side][z] = new HashSet<Point3DWithIndex>();
               // The ranges are inclusive, so each boundary point lands in the sets of both sides
               // it separates.
               for (int p = convexHullExtremas[side][z];
                    p <= convexHullExtremas[side + 1][z];
                    p++)
               {
                  var point = convexHulls[z][p];
                  this.Points[side][z].Add(point);
               }
            }
         }
      }

      public ConvexSubset(int sizeZ)
      {
         this.Points = new HashSet<Point3DWithIndex>[4][];
         for (int side = 0; side < 4; side++)
         {
            this.Points[side] = new HashSet<Point3DWithIndex>[sizeZ];
            for (int z = 0; z < sizeZ; z++)
            {
               this.Points[side][z] = new HashSet<Point3DWithIndex>();
            }
         }
      }

      public int Count { get; set; }

      public void AddTriangle(ConvexHull3DState state, Point3DWithIndex p1, Point3DWithIndex p2, Point3DWithIndex p3)
      {
         this.AddPoint(state, p1);
         this.AddPoint(state, p2);
         this.AddPoint(state, p3);
         Count++;
      }

      private void AddPoint(ConvexHull3DState state, Point3DWithIndex point)
      {
         // The point goes into the current side's set. If it is that side's end boundary, it also
         // goes into the next side's set; if it is the start boundary, into the previous side's
         // set ((Side+3)%4 is Side-1 modulo 4).
         this.Points[state.Side][point.ZIndex].Add(point);

         // the two "counter"-sides, where the jump indexes are
         if (RegionMask3DToConvexHullBuilder.IsExtrema(state, point, true))
         {
            this.Points[(state.Side + 1) % 4][point.ZIndex].Add(point);
         }
         else if (RegionMask3DToConvexHullBuilder.IsExtrema(state, point, false))
         {
            this.Points[(state.Side + 3) % 4][point.ZIndex].Add(point);
         }
      }
   }

   internal class TriangleContainer : ITriangleContainer
   {
      public List<Triangle3D> Triangles { get; init; } = new List<Triangle3D>();

      public int Count => this.Triangles.Count;

      public void AddTriangle(ConvexHull3DState a, Point3DWithIndex p1, Point3DWithIndex p2, Point3DWithIndex p3)
      {
         this.Triangles.Add(new Triangle3D(p1.Point, p2.Point, p3.Point));
      }
   }
}
