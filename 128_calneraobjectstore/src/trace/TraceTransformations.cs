/*
 * Applies the axis-wise mapping p' = (p - source) * zoom + target to trace geometry and to integer
 * bounding boxes. The object overload moves the layout's points first, then every geometry box,
 * then the object's own box. The layout overload replaces node positions and all supporting
 * points, then invalidates the layout. Nothing changes when the object, its layout or its trace is
 * null.
 */
using System.Linq;
using System;
using calnera.objectstore.geometry;

namespace calnera.objectstore.trace
{
    public class TraceTransformations
    {
        public static void Transform(TraceObject traceObject, double sourceX, double sourceY, double sourceZ, double targetX, double targetY, double targetZ, double zoomX, double zoomY, double zoomZ)
        {
            if(traceObject?.Layout?.Trace == null)
            {
                return;
            }
            Transform(traceObject.Layout, sourceX, sourceY, sourceZ, targetX, targetY, targetZ, zoomX, zoomY, zoomZ);

            if(traceObject.Geometries != null)
            {
                foreach ( var geometry in traceObject.Geometries )
                {
                    // Lower corners are floored and upper corners ceiled, so the integer box still
                    // covers the scaled extent. Example: X1 10 and X2 11 with sourceX 0, zoomX 1.5
                    // and targetX 2 give 17 and 18.5, stored as 17 and 19.
                    geometry.Bounds.X1 = (int)Math.Floor((geometry.Bounds.X1 - sourceX) * zoomX + targetX);
                    geometry.Bounds.X2 = (int)Math.Ceiling((geometry.Bounds.X2 - sourceX) * zoomX + targetX);
                    geometry.Bounds.Y1 = (int)Math.Floor((geometry.Bounds.Y1 - sourceY) * zoomY + targetY);
                    geometry.Bounds.Y2 = (int)Math.Ceiling((geometry.Bounds.Y2 - sourceY) * zoomY + targetY);
                    geometry.Bounds.Z1 = (int)Math.Floor((geometry.Bounds.Z1 - sourceZ) * zoomZ + targetZ);
                    geometry.Bounds.Z2 = (int)Math.Ceiling((geometry.Bounds.Z2 - sourceZ) * zoomZ + targetZ);
                }
            }

            // The object's own box uses the same floor and ceiling rounding as its geometries.
            traceObject.Bounds.X1 = (int)Math.Floor((traceObject.Bounds.X1 - sourceX) * zoomX + targetX);
            traceObject.Bounds.X2 = (int)Math.Ceiling((traceObject.Bounds.X2 - sourceX) * zoomX + targetX);
            traceObject.Bounds.Y1 = (int)Math.Floor((traceObject.Bounds.Y1 - sourceY) * zoomY + targetY);
            traceObject.Bounds.Y2 = (int)Math.Ceiling((traceObject.Bounds.Y2 - sourceY) * zoomY + targetY);
            traceObject.Bounds.Z1 = (int)Math.Floor((traceObject.Bounds.Z1 - sourceZ) * zoomZ + targetZ);
            traceObject.Bounds.Z2 = (int)Math.Ceiling((traceObject.Bounds.Z2 - sourceZ) * zoomZ + targetZ);
        }

        public static void Transform(TraceLayout traceLayout, double sourceX, double sourceY, double sourceZ, double targetX, double targetY, double targetZ, double zoomX, double zoomY, double zoomZ)
        {
            Trace trace = traceLayout?.Trace;
            if(trace == null)
            {
                return;
            }

            foreach ( var component in trace.Components )
            {
                foreach ( var node in component.Nodes )
                {
                    // Nodes receive new TracePoint instances rather than mutated ones, so any
                    // reference to an old point keeps the old coordinates.
                    node.Position = Transform(node.Position, sourceX, sourceY, sourceZ, targetX, targetY, targetZ, zoomX, zoomY, zoomZ);
                }

                foreach ( var edge in component.Edges )
                {
                    edge.SupportingPoints = edge.SupportingPoints.Select(point => Transform(point, sourceX, sourceY, sourceZ, targetX, targetY, targetZ, zoomX, zoomY, zoomZ)).ToArray();
                }
            }

            // Component connections are stored outside the components, so their supporting points
            // need this separate pass.
            foreach ( var componentConnection in trace.ComponentConnections )
            {
                componentConnection.SupportingPoints = componentConnection.SupportingPoints.Select(point => Transform(point, sourceX, sourceY, sourceZ, targetX, targetY, targetZ, zoomX, zoomY, zoomZ)).ToArray();
            }

            // Runs once, after every point of the trace has been replaced.
            traceLayout.Invalidate();
        }

        public static TracePoint Transform(TracePoint point, double sourceX, double sourceY, double sourceZ, double targetX, double targetY, double targetZ, double zoomX, double zoomY, double zoomZ)
        {
            // The radius is scaled by zoomX alone, for example radius 2 with zoomX 0.5 becomes 1,
            // whatever zoomY and zoomZ are.
            return new TracePoint((point.X - sourceX) * zoomX + targetX, (point.Y - sourceY) * zoomY + targetY, (point.Z - sourceZ) * zoomZ + targetZ, point.Radius * zoomX);
        }
    }
}
