/*
 * Turns a stored surface mesh into segment objects. The mesh is transformed into voxel
 * coordinates, sliced at each integer z into cross-section edges, and each slice is rasterized row
 * by row into a RegionMask. The stacked slices are filled, split into connected components and
 * saved as one segment per component. Edge objects carry mutable stepping state, and GetScanline
 * removes finished edges from the shared list, so a slice's rows must be built once each, in
 * ascending y.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.commands;
using calnera.objectstore;

using SharpDX;

namespace calnera.objectstore.meshing.Mesh_Objecting
{
    public class MeshObjecter
    {
        #region main methods

        /// <summary>
        /// Returns the ids of the segments created. It returns an empty array when the object is
        /// missing, is not a SurfaceObject, has no image or mesh, or the monitor is canceled at a
        /// checkpoint.
        /// </summary>
        public static long[] Convert(calnera.browser.Document document, DocumentStorageType storage, long surfaceId, IProgressMonitor monitor)
        {
            // The 10 units split as 1 for the mesh read, 1 for deserializing, 3 for voxelizing, 2
            // for filling, 2 for components and 1 for segments.
            monitor.BeginTask("Converting surface", 10);
            StorageObject storageObject;
            SurfaceObject surface;
            RegionMask3D mask;

            // The store commands are disposed once the mask is built; component extraction and
            // segment creation below run after that.
            using (calnera.objectstore.IObjectStoreCommands commands = document.GetObjectStoreFactory(storage).CreateCommands())
            {
                storageObject = commands.GetObject(surfaceId);

                if (storageObject == null || monitor.IsCanceled)
                    return new long[0];

                storageObject.Tags = commands.GetTags(surfaceId).ToList();
                // read in the data needed for conversion:
                // - image
                IImage5D image = ScopeIDExtensions.GetImage(commands, document.ImageContainer, storageObject.ScopeID);

                if (image == null)
                    return new long[0];

                surface = storageObject as SurfaceObject;
                if (surface == null)
                    return new long[0];

                // read mesh as stored in the DB
                surface.Mesh = commands.GetSurfaceMesh(surfaceId);
                if (surface.Mesh == null || monitor.IsCanceled)
                    return new long[0];
                monitor.Worked();

                CachedGeometry geometry = MeshSerialization.DeserializeMesh(surface.Mesh, image, MeshSerialization.GetLegacySurfacePosition(image));
                if (monitor.IsCanceled)
                    return new long[0];
                monitor.Worked();

                // - convert geometry to mask
                mask = Convert(geometry, image, new SubProgressMonitor(monitor, 3));

                if (monitor.IsCanceled)
                    return new long[0];

                // Slices from GetScanline hold only pixels along the traced edges, not the area
                // they enclose; the mask then goes through FillInclusions before components are
                // taken.
                mask = RegionMaskOperations3D.FillInclusions(mask, true, monitor.Token);
                monitor.Worked(2);
            }

            RegionMask3D[] regionMasks = RegionMaskOperations3D.ExtractConnectedComponents(mask, true, monitor.Token);
            monitor.Worked(2);

            if (monitor.IsCanceled)
                return new long[0];

            // Takes the last of the 10 units.
            new SubProgressMonitor(monitor, 1).BeginTask(regionMasks.Length);

            List<long> createdIds = new List<long>();

            // Union drops duplicates, so a surface already tagged "converted" yields that name
            // once; with no tags the list is just "converted".
            string[] filterTags = surface.Tags == null
                                ? new string[] { "converted" }
                                : Enumerable.Union(surface.Tags.Select(tag => tag.Name), new string[] { "converted" }).ToArray();

            // create segment objects
            foreach (RegionMask3D regionMask in regionMasks)
            {
                // create segment
                CreateSegmentCommand createSegmentCommand = new CreateSegmentCommand(document);
                // Segments stay out of the history; the job's MeshObjectingCommand stands for
                // them, and its undo deletes the ids returned here.
                createSegmentCommand.PutIntoHistory = false;
                createSegmentCommand.Color = surface.Color;
                createSegmentCommand.FilterTags = filterTags;
                createSegmentCommand.Frame = surface.Bounds.T1;
                createSegmentCommand.Geometries = regionMask.RegionMasks.Select(entry => new RegionMaskGeometry(entry.Value, entry.Key)).ToList<Geometry>();
                createSegmentCommand.Name = surface.Name + " converted ";
                createSegmentCommand.SetScope(surface.ScopeID);

                // execute
                if (createSegmentCommand.canExecute() && createSegmentCommand.execute())
                    createdIds.Add(createSegmentCommand.CreatedObjectId);

            }

            // Components whose command cannot run or fails are skipped, so the result can be
            // shorter than regionMasks.
            return createdIds.ToArray();
        }

        #endregion

        #region conversion helpers: geometry -> mask

        private static RegionMask3D Convert(CachedGeometry geometry, IImage5D image, IProgressMonitor monitor)
        {
            PixelSize sizes = image.PixelSize;
            Vector3 pixels = new Vector3((float)sizes.X, (float)sizes.Y, (float)sizes.Z);
            Vector3 scale = pixels * geometry.Geometry.Scaling;
            Vector3 position = pixels * (geometry.Geometry.Position + geometry.Geometry.Translation);
            Matrix rz = Matrix.RotationZ(-geometry.Geometry.Rotation.Z);
            Matrix ry = Matrix.RotationY(geometry.Geometry.Rotation.Y);
            Matrix rx = Matrix.RotationX(-geometry.Geometry.Rotation.X);
            // SharpDX applies the factors left to right. A vertex is scaled into physical units
            // (pixel size times geometry scaling), rotated about X, Y and Z, and moved by the
            // pixel-scaled position. It is then divided by the pixel size to give voxel indices.
            // Without rotation the pixel factors cancel: vertex (2,3,4), Scaling 1 and
            // Position+Translation (5,0,0) give (7,3,4). With rotation they make it act in
            // physical space, so voxels of unequal size do not skew it.
            Matrix transformation = Matrix.Scaling(scale) * rx * ry * rz * Matrix.Translation(position) * Matrix.Scaling(1 / pixels);

            return Convert(geometry.Geometry.GeometryReference, transformation, monitor);
        }

        #endregion

        #region conversion helpers: geometry -> mask

        /// <summary>
        /// Rasterizes one slice per integer z from the lowest to the highest triangle. On
        /// cancellation the partly filled mask is returned, and the caller's IsCanceled check
        /// discards it.
        /// </summary>
        private static RegionMask3D Convert(calnera.eve.GeometricObject geometry, Matrix transformation, IProgressMonitor monitor)
        {
            Triangle[] triangles = Convert(geometry, transformation);

            // perform iterative scan conversion of triangle
            int minZ = triangles.Min(triangle => triangle.MinZ);
            int maxZ = triangles.Max(triangle => triangle.MaxZ);

            monitor.BeginTask("Converting geometry", maxZ - minZ + 1);
            RegionMask3D mask = new RegionMask3D();
            for (int z = minZ; z <= maxZ; z++)
            {
                if (monitor.IsCanceled)
                    return mask;

                mask.Set(Convert(triangles, z, monitor), z, false);
                monitor.Worked();
            }
            return mask;
        }

        /// <summary>
        /// Each vertex is transformed once and faces index into the shared array, so triangles
        /// sharing a corner get the same rounded point.
        /// </summary>
        private static Triangle[] Convert(calnera.eve.GeometricObject geometry, Matrix transformation)
        {
            // transform the points
            var vertices = geometry._Vertices.Select(vertex => Convert(vertex, transformation)).ToArray();

            // get triangles with transformed coordinates
            return geometry._Faces.Select(f => new Triangle(vertices[f.V0], vertices[f.V1], vertices[f.V2])).ToArray();
        }

        private static calnera.objectstore.geometry.Point3D Convert(calnera.eve.Rendering.Geometry.Vertex v, Matrix transformation)
        {
            // w = 1 lets the translation apply; Math.Round rounds halves to even, so 2.5 becomes 2
            // and 3.5 becomes 4.
            Vector4 position = Vector4.Transform(new Vector4(v.X, v.Y, v.Z, 1), transformation);
            return new calnera.objectstore.geometry.Point3D((int)Math.Round(position.X), (int)Math.Round(position.Y), (int)Math.Round(position.Z));
        }

        internal class Triangle
        {
            public Point3D P0, P1, P2;
            public int MinZ, MaxZ;

            public Triangle(Point3D p0, Point3D p1, Point3D p2)
            {
                P0 = p0;
                P1 = p1;
                P2 = p2;
                MinZ = Math.Min(Math.Min(P0.Z, P1.Z), P2.Z);
                MaxZ = Math.Max(Math.Max(P0.Z, P1.Z), P2.Z);
            }

            /// <summary>
            /// A triangle lying in one z plane yields its three sides. Otherwise the plane
            /// crossings of its sides are collected without duplicates and joined into one edge
            /// when exactly two remain. With P0.z = 0 and P1.z = P2.z = 2, slice 2 yields edge
            /// P1–P2, while slice 0 finds P0 twice and yields nothing.
            /// </summary>
            public IEnumerable<Edge> GetIntersections(int z)
            {
                if (MinZ == MaxZ)
                {
                    yield return new Edge(P0, P1);
                    yield return new Edge(P1, P2);
                    yield return new Edge(P2, P0);
                    yield break;
                }

                List<Point2D> intersections = new List<Point2D>();
                Point2D? intersection;

                // edge 0-1
                intersection = GetIntersection(P0, P1, z);
                if (intersection != null)
                    intersections.Add(intersection.Value);

                // edge 1-2
                intersection = GetIntersection(P1, P2, z);
                if (intersection != null && !intersections.Contains(intersection.Value))
                    intersections.Add(intersection.Value);

                // edge 2-0
                intersection = GetIntersection(P2, P0, z);
                if (intersection != null && !intersections.Contains(intersection.Value))
                    intersections.Add(intersection.Value);

                if (intersections.Count == 2)
                    yield return new Edge(intersections[0], intersections[1]);
            }

            /// <summary>
            /// Sides parallel to the plane give null; fz is the fraction along the side where z is
            /// met. For p0 (0,0,0), p1 (4,2,4) and z = 1: fz = 0.25, x = round(1) = 1, y =
            /// round(0.5) = 0.
            /// </summary>
            private Point2D? GetIntersection(Point3D p0, Point3D p1, int z)
            {
                if (p0.Z == p1.Z)
                    return null;

                double dz = (double)p1.Z - p0.Z;
                double fz = (double)(z - p0.Z) / dz;

                if (fz < 0 || fz > 1)
                    return null;

                int x = p0.X + (int)Math.Round(fz * (p1.X - p0.X));
                int y = p0.Y + (int)Math.Round(fz * (p1.Y - p0.Y));
                return new Point2D(x, y);
            }
        }

        #endregion

        #region conversion helpers: triangle -> scanline

        private static RegionMask Convert(Triangle[] triangles, int z, ICancelMonitor monitor)
        {
            // find intersection of z-plane with all triangles
            List<Edge> edges = new List<Edge>();
            foreach (Triangle triangle in triangles)
            {
                if (triangle.MaxZ >= z && z >= triangle.MinZ)
                    edges.AddRange(triangle.GetIntersections(z));
            }

            if (edges.Count == 0 || monitor.IsCanceled)
                return RegionMask.Empty;

            return Convert(edges, monitor);
        }

        private static RegionMask Convert(List<Edge> edges, ICancelMonitor monitor)
        {
            // Sorting by YMin is required because GetScanline stops at the first edge whose YMin
            // exceeds the current row.
            edges.Sort(EdgeYSorter.Instance);

            int x1 = int.MaxValue;
            int x2 = int.MinValue;
            int y1 = int.MaxValue;
            int y2 = int.MinValue;

            foreach (Edge edge in edges)
            {
                y1 = Math.Min(y1, edge.YMin);
                y2 = Math.Max(y2, edge.YMax);
            }

            // Row y is stored at index y - y1, with one entry per row from the lowest to the
            // highest edge y, empty rows included.
            Scanline[] scanlines = new Scanline[y2 - y1 + 1];
            int ym = 0;
            for (int y = y1; y <= y2; y++)
            {
                if (monitor.IsCanceled)
                    return RegionMask.Empty;

                Scanline scanline = GetScanline(edges, y);
                scanlines[ym] = scanline;

                if (!scanline.IsEmpty())
                {
                    x1 = Math.Min(x1, scanline.Items[0].X1);
                    x2 = Math.Max(x2, scanline.Items[scanline.Items.Length - 1].X2);
                }

                ym++;
            }

            return new RegionMask(new Bounds2D(x1, y1, x2, y2), scanlines);
        }

        /// <summary>
        /// Orders the active edges by leftmost x and turns each into the span it covers on this
        /// row, from X before Update to X after. Spans that overlap or touch merge: [2,4] and [5,7]
        /// become [2,7], while [2,4] and [6,7] stay apart.
        /// </summary>
        private static Scanline GetScanline(List<Edge> edges, int y)
        {
            int y2 = y + 1;
            List<Edge> current = new List<Edge>();
            foreach (Edge edge in edges)
            {
                // Edges are sorted by YMin and finished ones were removed on earlier rows, so this
                // prefix is exactly the active set.
                if (edge.YMin > y)
                    break;

                current.Add(edge);
            }

            current.Sort(EdgeXSorter.Instance);

            List<ScanlineItem> items = new List<ScanlineItem>();
            ScanlineItem? item = null;
            foreach (Edge edge in current)
            {
                int x0 = edge.X;
                edge.Update();
                int x1 = Math.Min(x0, edge.X);
                int x2 = Math.Max(x0, edge.X);

                if (item == null)
                    item = new ScanlineItem() { X1 = x1, X2 = x2 };
                else
                {
                    if (item.Value.X2 + 1 < x1)
                    {
                        items.Add(item.Value);
                        item = new ScanlineItem() { X1 = x1, X2 = x2 };
                    }
                    else
                        item = new ScanlineItem() { X1 = Math.Min(item.Value.X1, x1), X2 = Math.Max(item.Value.X2, x2) };
                }

                // An edge whose last row is y leaves the shared list, so later rows skip it.
                if (edge.YMax < y2)
                    edges.Remove(edge);
            }

            if (item != null)
                items.Add(item.Value);

            return new Scanline(items.ToArray());
        }

        /// <summary>
        /// Steps along a 2D line one row at a time with an integer error term: X is the x on the
        /// current row and NextX the x on the next. Sum grows by 2·DX per row, and NextX moves one
        /// pixel each time Sum exceeds DY. For (0,0)–(4,2), Init leaves X = 0 and NextX = 2; row 0
        /// spans [0,2] and row 1 spans [2,4].
        /// </summary>
        internal class Edge
        {
            public int DX, DY;
            public int YMin, YMax;
            public int X, NextX;
            public int Sign;
            public double Slope, Sum;

            public Edge(Point2D p1, Point2D p2)
            {
                Init(p1, p2);
            }

            public Edge(Point3D p1, Point3D p2)
            {
                Init(new Point2D(p1.X, p1.Y), new Point2D(p2.X, p2.Y));
            }

            private void Init(Point2D p1, Point2D p2)
            {
                DX = Math.Abs(p1.X - p2.X);
                DY = Math.Abs(p1.Y - p2.Y);

                // The endpoint with the smaller y is the start, and Sign points toward the other
                // end's x; equal x gives -1, harmless since DX is then 0.
                if (p1.Y < p2.Y)
                {
                    YMin = p1.Y;
                    YMax = p2.Y;
                    X = p1.X;
                    Sign = p1.X < p2.X ? 1 : -1;
                }
                else
                {
                    YMin = p2.Y;
                    YMax = p1.Y;
                    X = p2.X;
                    Sign = p2.X < p1.X ? 1 : -1;
                }

                if (DY > 0)
                    Slope = (double)(Sign * DX) / DY;
                else
                    Slope = Sign * DX;

                Sum = 0;
                NextX = X;
                Update();
            }

            public void Update()
            {
                X = NextX;
                // A horizontal edge covers its whole length on its single row, so NextX jumps by
                // DX at once.
                if (DY == 0)
                {
                    NextX += DX * Sign;
                    return;
                }

                if (DX == 0)
                    return;

                Sum += DX * 2;
                while (Sum > DY)
                {
                    NextX += Sign;
                    Sum -= DY * 2;
                }
            }
        }

        #endregion

        #region edge sorters

        internal class EdgeYSorter : IComparer<MeshObjecter.Edge>
        {
            public static MeshObjecter.EdgeYSorter Instance = new EdgeYSorter();
            #region IComparer<MeshObjecter.Edge> Members

            public int Compare(MeshObjecter.Edge edge1, MeshObjecter.Edge edge2)
            {
                return edge1.YMin.CompareTo(edge2.YMin);
            }

            #endregion
        }

        internal class EdgeXSorter : IComparer<MeshObjecter.Edge>
        {
            public static MeshObjecter.EdgeXSorter Instance = new EdgeXSorter();
            #region IComparer<MeshObjecter.Edge> Members

            public int Compare(MeshObjecter.Edge edge1, MeshObjecter.Edge edge2)
            {
                // Uses the leftmost x the edge touches on this row, so spans are visited left to
                // right for merging.
                int x1 = Math.Min(edge1.X, edge1.NextX);
                int x2 = Math.Min(edge2.X, edge2.NextX);
                return x1.CompareTo(x2);
            }

            #endregion
        }

        #endregion
    }
}
