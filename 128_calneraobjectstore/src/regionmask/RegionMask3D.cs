/*
 * Builds and stores 3D voxel masks as a map from plane z to a 2D RegionMask. RegionMask3DBuilder
 * takes voxels plane by plane and stores a plane in the result when z changes.
 * RegionMask3DBuilderConcurrent keeps one 2D builder per plane and feeds it scanline items.
 * RegionMask3D extends the z-keyed list with X/Y bounds that grow as planes are stored and are
 * recomputed from scratch on revalidation. It also answers voxel count, containment, plane-wise
 * intersection and border queries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using calnera.objectstore.geometry;

namespace calnera.objectstore.regionmask
{
   public class RegionMask3DBuilder
   {
      private RegionMask3D m_mask3D = new RegionMask3D();
      private bool started;
      private RegionMaskBuilder m_currentBuilder;
      private int m_currentZ;

      /// <summary>
      /// Voxels must arrive grouped by plane: once z moves on, the previous plane is stored and any
      /// later Add for it throws. Example: adding at z=3, then z=4, then z=3 again throws, because
      /// plane 3 is now non-empty in the result.
      /// </summary>
      public void Add(int x, int y, int z)
      {
         if (!started)
         {
            started = true;
            m_currentBuilder = new RegionMaskBuilder();
            m_currentZ = z;
         }
         else 
         {
            // The plane being built isn't in m_mask3D yet, so this only fires for planes already
            // stored.
            if (!m_mask3D.GetRegionMask(z).IsEmpty)
            {
               throw new ArgumentOutOfRangeException(nameof(z), "The given plane has already been finished.");
            }
            if (m_currentZ != z)
            {
               FinishCurrentMask();
               m_currentBuilder = new RegionMaskBuilder();
               m_currentZ = z;
            }
         }

         m_currentBuilder.Add(x, y);
      }

      private void FinishCurrentMask()
      {
         if (!started || m_currentBuilder == null)
         {
            return;
         }

         m_mask3D.Set(m_currentBuilder.GetRegionMask(), m_currentZ);
         m_currentBuilder = null;
      }

      /// <summary>
      /// Stores the plane in progress and returns the internal mask object itself. Afterwards,
      /// adding to that plane throws, while Add for a new z starts a fresh builder that keeps
      /// extending the same returned object.
      /// </summary>
      public RegionMask3D GetRegionMask()
      {
         FinishCurrentMask();
         return m_mask3D;
      }

      /// <summary>
      /// Checks stored planes first, then the plane still being built, which is consulted only when
      /// z matches it.
      /// </summary>
      public bool Contains(int x, int y, int z)
      {
         if (!started)
         {
            return false;
         }

         if (m_mask3D.Contains(x, y, z))
         {
            return true;
         }

         if (m_currentBuilder == null)
         {
            return false;
         }

         if (m_currentZ != z)
         {
            return false;
         }

         return m_currentBuilder.Contains(x, y);
      }


   }

   public class RegionMask3DBuilderConcurrent
   {
      public RegionMask3DBuilderConcurrent(bool lineWise)
      {
         // lineWise selects which 2D builder type each plane gets.
         if (lineWise)
         {
            this.m_createBuilder = () => new RegionMaskBuilderConcurrent();
         }
         else
         {
            this.m_createBuilder = () => new RegionMaskBuilder();
         }
      }

      public RegionMask3D GetRegionMask3D()
      {
         // Each call builds a new RegionMask3D from the builders' current masks.
         RegionMask3D result = new RegionMask3D();
         foreach (var kv in m_dictionary)
         {
            result.Set(kv.Value.GetRegionMask(), kv.Key, false);
         }

         return result;
      }

      public void AddScanlineItem(int y, int z, ScanlineItem item)
      {
         // GetOrAdd yields one builder per plane. Under contention the factory may run more than
         // once, but only one builder is stored and returned to every caller.
         m_dictionary.GetOrAdd(z, i => this.m_createBuilder()).Add(y, item);
      }
      
      private Func<IRegionMaskBuilder> m_createBuilder;
      
      private System.Collections.Concurrent.ConcurrentDictionary<int, IRegionMaskBuilder> m_dictionary = new System.Collections.Concurrent.ConcurrentDictionary<int, IRegionMaskBuilder>();
   }

   [JsonConverter(typeof(RegionMaskJsonConverter))]
   [DebuggerDisplay("RM3D_{X1}_{Y1}_{Z1}")]
   public class RegionMask3D : ZList<RegionMask>
   {
      public int SizeX
      {
         get { return X2 - X1 + 1; }
      }
      
      public int SizeY
      {
         get { return Y2 - Y1 + 1; }
      }
      
      /// <summary>
      /// The bounds start inverted, so the first UpdateBounds replaces them with the mask's own
      /// bounds.
      /// </summary>
      public int X1 = int.MaxValue;
      public int X2 = int.MinValue;
      public int Y1 = int.MaxValue;
      public int Y2 = int.MinValue;

      public object Tag;

      public RegionMask3D()
      {
      }
      
      public RegionMask3D(int x, int y, int z)
      {
         X1 = X2 = x;
         Y1 = Y2 = y;
         Z1 = Z2 = z;
         Set(RegionMask.Point(x, y), z, true);
      }

      public RegionMask3D(int z, RegionMask mask)
      {
         Set(mask, z, true);
      }

      public RegionMask3D(List<Geometry> polylines)
      {
         foreach (var polyline in polylines)
         {
            // Each geometry is stored at the lowest z of its bounds.
            Set(polyline.GetRegionMask(), polyline.Bounds.Z1, false);
         }
      }

      public static RegionMask3D Full(GeometryBounds bounds)
      {
         var result = new RegionMask3D();
         var mask = new RectangleRegionMask(new Bounds2D()
         {
            X1 = bounds.X1,
            X2 = bounds.X2,
            Y1 = bounds.Y1,
            Y2 = bounds.Y2
         });
         // Every plane from Z1 to Z2 inclusive gets the same rectangle mask instance.
         for (int z = bounds.Z1; z <= bounds.Z2; z++)
         {
            result.Set(mask, z, false);
         }
         return result;
      }
      
      public List<Geometry> CreateGeometry()
      {
         List<Geometry> result = new List<Geometry>();
         // Yields one geometry per z from Z1 to Z2 inclusive, so planes without voxels get an
         // entry too.
         for (int z = Z1; z <= Z2; z++)
         {
            result.Add(new RegionMaskGeometry(GetRegionMask(z), z));
         }

         return result;
      }
      

      public long GetVoxelCount()
      {
         long result = 0;
         foreach (var regionMask in this.m_dictionary.Values)
         {
            result += regionMask.GetVoxelCount();
         }

         return result;
      }

      public bool Contains(Point3D point)
      {
         return GetRegionMask(point.Z).Contains(point.X, point.Y);
      }

      public bool Contains(int x, int y, int z)
      {
         return GetRegionMask(z).Contains(x, y);
      }
      
      /// <summary>
      /// A voxel counts as border when the voxel directly above or below is absent, or when its own
      /// plane reports it at the 2D border. Whether the voxel itself is contained is not checked.
      /// </summary>
      public bool IsAtBorder(int x, int y, int z)
      {
         if (!Contains(x, y, z - 1)) return true;
         if (!Contains(x, y, z + 1)) return true;
         if (GetRegionMask(z).IsAtBorder(x, y)) return true;

         return false;
      }
      
      /// <summary>
      /// Bounds with a non-positive size on any axis throw. Otherwise each plane in the Z range is
      /// tested against the XY box, and the first hit returns true.
      /// </summary>
      public bool Intersects(GeometryBounds bounds)
      {
         if (bounds.SizeX <= 0)
         { 
            throw new ArgumentOutOfRangeException(nameof(bounds), "SizeX cannot be negative or zero");
         }
         if (bounds.SizeY <= 0)
         {
            throw new ArgumentOutOfRangeException(nameof(bounds), "SizeY cannot be negative or zero");
         }
         if (bounds.SizeZ <= 0)
         { 
            throw new ArgumentOutOfRangeException(nameof(bounds), "SizeZ cannot be negative or zero");
         }
         
         if (IsEmpty)
         {
            return false;
         }

         var box = new Bounds2D(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2);
         
         for (int z = bounds.Z1; z <= bounds.Z2; z++)
         {
            if (GetRegionMask(z).Intersects(box))
            {
               return true;
            }
         }

         return false;
      }

      public override RegionMask EmptyObject()
      {
         return RegionMask.Empty;
      }

      public override bool IsObjectEmpty(RegionMask mask)
      {
         // A null mask counts as empty, just like one with a zero count.
         if (mask == null)
         {
            return true;
         }

         return mask.Count == 0;
      }

      protected override void UpdateBounds(RegionMask mask)
      {
         // Only X and Y grow here; Z1 and Z2 are not touched.
         X1 = Math.Min(X1, mask.Bounds.X1);
         X2 = Math.Max(X2, mask.Bounds.X2);
         Y1 = Math.Min(Y1, mask.Bounds.Y1);
         Y2 = Math.Max(Y2, mask.Bounds.Y2);
      }

      protected override void RevalidateBounds()
      {
         // Resets all six bounds and rebuilds them from every stored plane; with no planes they
         // stay inverted, so Z1 > Z2.
         X1 = int.MaxValue;
         X2 = int.MinValue;
         Y1 = int.MaxValue;
         Y2 = int.MinValue;
         Z1 = int.MaxValue;
         Z2 = int.MinValue;

         foreach (var kv in this.RegionMasks)
         {
            UpdateBounds(kv.Value);
            Z1 = Math.Min(Z1, kv.Key);
            Z2 = Math.Max(Z2, kv.Key);
         }
      }
   }
}
