/*
 * Builds 3D region masks for traces, which are made of components (nodes and edges) plus
 * connections between components. Each edge segment is sampled at points, and one ellipsoid per
 * sample is unioned into the mask. A TracePoint maps into voxel space per axis as coordinate times
 * zoom plus offset. Its radius is taken in X units and rescaled to Y and Z by pixel-size ratios.
 * Bounded overloads skip segments and points whose padded box misses the given bounds, and
 * Intersects applies the same box test without building a mask. Node positions add to the mask
 * only when the edges and connections produced nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.regionmask
{
    public class TraceRegionMaskBuilder
    {
        /// <summary>
        /// Each axis maps as trace coordinate times zoom plus offset, in the point overloads and in
        /// InBounds.
        /// </summary>
        private double m_zoomX;
        private double m_zoomY;
        private double m_zoomZ;
        private double m_offsetX;
        private double m_offsetY;
        private double m_offsetZ;

        /// <summary>
        /// PixelSize needs at least three entries: X, Y and Z. A radius r becomes r·zoomX in X and
        /// r·PixelSizeX/PixelSizeY·zoomY in Y. With r 4, pixel sizes 1, 1 and 2, and unit zoom, the
        /// ellipsoid radii are 4, 4 and 2.
        /// </summary>
        public double[] PixelSize { get; }
        private double PixelSizeX => PixelSize[0];
        private double PixelSizeY => PixelSize[1];
        private double PixelSizeZ => PixelSize[2];

        public TraceRegionMaskBuilder(double[] pixelSize,
            double offsetX = 0.0, double offsetY = 0.0, double offsetZ = 0.0,
            double zoomX = 1.0, double zoomY = 1.0, double zoomZ = 1.0)
        {
            PixelSize = pixelSize;
            m_offsetX = offsetX;
            m_offsetY = offsetY;
            m_offsetZ = offsetZ;

            m_zoomX = zoomX;
            m_zoomY = zoomY;
            m_zoomZ = zoomZ;
        }

        public RegionMask3D GetRegionMask(Trace trace)
        {
            RegionMask3D regionMask = new RegionMask3D();

            foreach (TraceEdge edge in trace.Components.SelectMany(comp => comp.Edges))
            {
                regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(edge));
            }
            foreach (TraceComponentConnection componentConnection in trace.ComponentConnections)
            {
                regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(componentConnection));
            }

            // Node spheres are unioned only when the edges and connections gave an empty mask, so
            // a trace made only of lone nodes still appears.
            if (regionMask.IsEmpty)
            {
                foreach (TraceNode traceNode in trace.Components.SelectMany(comp => comp.Nodes))
                {
                    regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(traceNode));
                }
            }

            return regionMask;
        }

        public RegionMask3D GetRegionMask(TraceComponent component)
        {
            RegionMask3D regionMask = new RegionMask3D();
            foreach(TraceEdge edge in component.Edges)
            {
                regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(edge));
            }
            // Same as the trace overload but for one component, which has no connections to add.
            if(regionMask.IsEmpty)
            {
                foreach(TraceNode node in component.Nodes)
                {
                    regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(node));
                }
            }
            return regionMask;
        }

        public RegionMask3D GetRegionMask(Trace trace, geometry.GeometryBounds bounds)
        {
            RegionMask3D regionMask = new RegionMask3D();

            foreach (TraceEdge edge in trace.Components.SelectMany(comp => comp.Edges))
            {
                // A segment that passes the box test contributes all its samples through the
                // unbounded point overload, including samples that lie outside bounds.
                regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(edge, bounds));
            }
            foreach (TraceComponentConnection componentConnection in trace.ComponentConnections)
            {
                regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(componentConnection, bounds));
            }

            // The bounded point overload has no single-voxel fallback, so here nodes too small to
            // cover a pixel center leave the mask empty.
            if (regionMask.IsEmpty)
            {
                foreach (TraceNode traceNode in trace.Components.SelectMany(comp => comp.Nodes))
                {
                    regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(traceNode, bounds));
                }
            }

            return regionMask;
        }

        public RegionMask3D GetRegionMask(TraceNode node)
        {
            return GetRegionMask(node.Position);
        }

        public RegionMask3D GetRegionMask(TraceNode node, geometry.GeometryBounds bounds)
        {
            return GetRegionMask(node.Position, bounds);
        }

        public RegionMask3D GetRegionMask(TraceEdge edge, bool includeStart = true, bool includeEnd = true)
        {
            RegionMask3D regionMask = new RegionMask3D();
            // The edge is walked as start node, then supporting points, then end node, and each
            // consecutive pair is sampled by GetPoints. The include flags apply to every segment.
            // With both false the supporting points are never sampled; with both true each inner
            // point is sampled twice.
            IEnumerable<TracePoint> nextPoints = edge.SupportingPoints.Concat(new[] { edge.EndNode.Position });
            TracePoint lastPoint = edge.StartNode.Position;
            foreach (TracePoint point in nextPoints)
            {
                IEnumerable<TracePoint> pointsInBetween = GetPoints(lastPoint, point, includeStart, includeEnd);
                foreach (TracePoint pointInBetween in pointsInBetween)
                {
                    regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(pointInBetween));
                }
                lastPoint = point;
            }
            return regionMask;
        }

        public RegionMask3D GetRegionMask(TraceEdge edge, geometry.GeometryBounds bounds, bool includeStart = true, bool includeEnd = true)
        {
            RegionMask3D regionMask = new RegionMask3D();
            IEnumerable<TracePoint> nextPoints = edge.SupportingPoints.Concat(new[] { edge.EndNode.Position });
            TracePoint lastPoint = edge.StartNode.Position;
            foreach (TracePoint point in nextPoints)
            {
                if (InBounds(lastPoint, point, bounds))
                {
                    IEnumerable<TracePoint> pointsInBetween = GetPoints(lastPoint, point, includeStart, includeEnd);
                    foreach (TracePoint pointInBetween in pointsInBetween)
                    {
                        regionMask = RegionMaskOperations3D.Union(regionMask, GetRegionMask(pointInBetween));
                    }
                }
                lastPoint = point;
            }
            return regionMask;
        }

        private bool InBounds(TracePoint p1, TracePoint p2, geometry.GeometryBounds bounds)
        {
            // The box pads the segment by the larger endpoint radius. rx is scaled by zoomX, and
            // ry and rz are derived from rx by the pixel-size ratio and their own zoom. Touching
            // counts as overlap. With radii 2 and 3 at unit zoom and pixel size, x from 0 to 10
            // gives a box from -3 to 13.
            double rx = Math.Max(p1.Radius, p2.Radius) * m_zoomX;
            double ry = rx * PixelSizeX / PixelSizeY * m_zoomY;
            double rz = rx * PixelSizeX / PixelSizeZ * m_zoomZ;

            double bx1 = Math.Min(p1.X, p2.X) * m_zoomX - rx + m_offsetX;
            double bx2 = Math.Max(p1.X, p2.X) * m_zoomX + rx + m_offsetX;
            double by1 = Math.Min(p1.Y, p2.Y) * m_zoomY - ry + m_offsetY;
            double by2 = Math.Max(p1.Y, p2.Y) * m_zoomY + ry + m_offsetY;
            double bz1 = Math.Min(p1.Z, p2.Z) * m_zoomZ - rz + m_offsetZ;
            double bz2 = Math.Max(p1.Z, p2.Z) * m_zoomZ + rz + m_offsetZ;

            if (bx2 < bounds.X1 || bounds.X2 < bx1 ||
                by2 < bounds.Y1 || bounds.Y2 < by1 ||
                bz2 < bounds.Z1 || bounds.Z2 < bz1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public RegionMask3D GetRegionMask(TracePoint point)
        {
            double rx = point.Radius * m_zoomX;
            double ry = point.Radius * PixelSizeX / PixelSizeY * m_zoomY;
            double rz = point.Radius * PixelSizeX / PixelSizeZ * m_zoomZ;
            RegionMask3D regionMask = RegionMaskCreator.CreateEllipsoid(point.X * m_zoomX + m_offsetX, point.Y * m_zoomY + m_offsetY, point.Z * m_zoomZ + m_offsetZ,
                                                                        rx, ry, rz);
            // A sphere too small to cover any pixel centre still yields one voxel. That voxel is
            // placed with the same offsets as the ellipsoid.
            if (regionMask.IsEmpty)
            {
                // Math.Round rounds halves to even, so a center at 2.5 lands on voxel 2 and a
                // center at 3.5 lands on voxel 4.
                regionMask = new RegionMask3D((int)Math.Round(point.X * m_zoomX + m_offsetX),
                                              (int)Math.Round(point.Y * m_zoomY + m_offsetY),
                                              (int)Math.Round(point.Z * m_zoomZ + m_offsetZ));
            }
            return regionMask;
        }

        public RegionMask3D GetRegionMask(TracePoint point, geometry.GeometryBounds bounds)
        {
            double rx = point.Radius * m_zoomX;
            double ry = point.Radius * PixelSizeX / PixelSizeY * m_zoomY;
            double rz = point.Radius * PixelSizeX / PixelSizeZ * m_zoomZ;
            double x = point.X * m_zoomX + m_offsetX;
            double y = point.Y * m_zoomY + m_offsetY;
            double z = point.Z * m_zoomZ + m_offsetZ;
            // Unlike the unbounded overload, a miss returns an empty mask, and a tiny sphere
            // inside bounds is not widened to one voxel.
            if (x + rx < bounds.X1 || bounds.X2 < x - rx ||
                y + ry < bounds.Y1 || bounds.Y2 < y - ry ||
                z + rz < bounds.Z1 || bounds.Z2 < z - rz)
            {
                return new RegionMask3D();
            }
            return RegionMaskCreator.CreateEllipsoid(x, y, z, rx, ry, rz);
        }

        /// <summary>
        /// Uses the same X and Y mapping and radii, but builds an ellipse that ignores Z.
        /// </summary>
        public RegionMask GetRegionMask2D(TracePoint point)
        {
            double rx = point.Radius * m_zoomX;
            double ry = point.Radius * PixelSizeX / PixelSizeY * m_zoomY;
            return RegionMaskCreator.CreateEllipse(point.X * m_zoomX + m_offsetX, point.Y * m_zoomY + m_offsetY,
                                                   rx, ry);
        }

        public static IEnumerable<TracePoint> GetPoints(TracePoint p1, TracePoint p2, bool includeStart = true, bool includeEnd = true)
        {
            double x1 = p1.X;
            double y1 = p1.Y;
            double z1 = p1.Z;
            double r1 = p1.Radius;
            double x2 = p2.X;
            double y2 = p2.Y;
            double z2 = p2.Z;
            double dx = Math.Abs(x2 - x1);
            double dy = Math.Abs(y2 - y1);
            double dz = Math.Abs(z2 - z1);
            double dr = p2.Radius - r1;

            int sx = x2 > x1 ? 1 : -1;
            int sy = y2 > y1 ? 1 : -1;
            int sz = z2 > z1 ? 1 : -1;

            int steps;
            // The axis with the largest change sets the sample count, rounded up, so when the
            // points differ no step along any axis exceeds one unit.
            if(dx >= dy && dx >= dz)
            {
                steps = (int)Math.Ceiling(dx);
            }
            else if(dy >= dx && dy >= dz)
            {
                steps = (int)Math.Ceiling(dy);
            }
            else
            {
                steps = (int)Math.Ceiling(dz);
            }

            // Unless the setting equals "4.5", one extra step is taken, which also keeps steps
            // nonzero for coincident points.
            if (calnera.objectstore.BehaviorSettings.TraceRegionMaskBuilder_GetPoints != "4.5")
                steps++; 

            // Position and radius advance linearly. From (0,0,0) to (3,1,0), dx 3 gives 3 steps,
            // or 4 with the extra one. Then x moves 0.75 and y moves 0.25 per step, and the
            // interior samples are (0.75,0.25), (1.5,0.5) and (2.25,0.75).
            double xStep = sx * dx / steps;
            double yStep = sy * dy / steps;
            double zStep = sz * dz / steps;
            double radiusStep = dr / steps;

            if(includeStart)
            {
                yield return p1;
            }
            // Yields steps − 1 interior samples between the ends. Coincident points yield none in
            // either mode, because the loop never starts.
            for (int i = 1; i < steps; i++)
            {
                x1 += xStep;
                y1 += yStep;
                z1 += zStep;
                r1 += radiusStep;
                yield return new TracePoint(x1, y1, z1, r1);
            }
            if (includeEnd)
            {
                yield return p2;
            }
        }


        public bool Intersects(Trace trace, geometry.GeometryBounds bounds)
        {
            foreach (TraceEdge edge in trace.Components.SelectMany(comp => comp.Edges))
            {
                if (Intersects(edge, bounds))
                {
                    return true;
                }
            }
            foreach (TraceComponentConnection componentConnection in trace.ComponentConnections)
            {
                if (Intersects(componentConnection, bounds))
                {
                    return true;
                }
            }

            // Nodes are checked even when edges exist, each as a box padded by the node's own
            // radius.
            foreach (TraceNode traceNode in trace.Components.SelectMany(comp => comp.Nodes))
            {
                if (InBounds(traceNode.Position, traceNode.Position, bounds))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Intersects(TraceEdge edge, geometry.GeometryBounds bounds)
        {
            IEnumerable<TracePoint> nextPoints = edge.SupportingPoints.Concat(new[] { edge.EndNode.Position });
            TracePoint lastPoint = edge.StartNode.Position;
            foreach (TracePoint point in nextPoints)
            {
                // Stops at the first overlapping segment. Because this tests padded boxes, it can
                // return true for a segment whose voxels all fall outside bounds.
                if (InBounds(lastPoint, point, bounds))
                {
                    return true;
                }
                lastPoint = point;
            }
            return false;
        }
    }
}
