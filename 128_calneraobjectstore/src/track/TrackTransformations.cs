/*
 * Moves and scales a track object in place: each coordinate v becomes (v - source) * zoom + target
 * on its own axis, and T values are shifted by offsetT. The object overload first rewrites the
 * layout, whose sections receive newly built spots from the spot overload, then rewrites each
 * geometry's bounds and finally the object's own bounds.
 */
using System;
using System.Linq;
using calnera.objectstore.geometry;

namespace calnera.objectstore.track
{
    public class TrackTransformations
    {
        public static void Transform(TrackObject trackObject, double sourceX, double sourceY, double sourceZ, double targetX, double targetY,
            double targetZ, double zoomX, double zoomY, double zoomZ, int offsetT)
        {
            // An object without a layout returns here, so its geometries and bounds are left
            // untouched as well.
            TrackLayout layout = trackObject?.Layout;
            if (layout == null)
                return;

            TrackTransformations.Transform(layout, sourceX, sourceY, sourceZ, targetX, targetY,
            targetZ, zoomX, zoomY, zoomZ, offsetT);

            if (trackObject.Geometries != null)
            {
                foreach (Geometry geometry in trackObject.Geometries)
                {
                    // Lower bounds are floored and upper bounds ceiled so a fractional result
                    // widens the box instead of shrinking it; e.g. X1 = 10, X2 = 13, sourceX = 0,
                    // zoomX = 0.5, targetX = 0 gives 5 and 6.5, stored as 5 and 7.
                    geometry.Bounds.X1 = (int)Math.Floor((geometry.Bounds.X1 - sourceX) * zoomX + targetX);
                    geometry.Bounds.X2 = (int)Math.Ceiling((geometry.Bounds.X2 - sourceX) * zoomX + targetX);

                    geometry.Bounds.Y1 = (int)Math.Floor((geometry.Bounds.Y1 - sourceY) * zoomY + targetY);
                    geometry.Bounds.Y2 = (int)Math.Ceiling((geometry.Bounds.Y2 - sourceY) * zoomY + targetY);

                    geometry.Bounds.Z1 = (int)Math.Floor((geometry.Bounds.Z1 - sourceZ) * zoomZ + targetZ);
                    geometry.Bounds.Z2 = (int)Math.Ceiling((geometry.Bounds.Z2 - sourceZ) * zoomZ + targetZ);
                }

            }

            trackObject.Bounds.X1 = (int)Math.Floor((trackObject.Bounds.X1 - sourceX) * zoomX + targetX);
            trackObject.Bounds.X2 = (int)Math.Ceiling((trackObject.Bounds.X2 - sourceX) * zoomX + targetX);

            trackObject.Bounds.Y1 = (int)Math.Floor((trackObject.Bounds.Y1 - sourceY) * zoomY + targetY);
            trackObject.Bounds.Y2 = (int)Math.Ceiling((trackObject.Bounds.Y2 - sourceY) * zoomY + targetY);

            trackObject.Bounds.Z1 = (int)Math.Floor((trackObject.Bounds.Z1 - sourceZ) * zoomZ + targetZ);
            trackObject.Bounds.Z2 = (int)Math.Ceiling((trackObject.Bounds.Z2 - sourceZ) * zoomZ + targetZ);

            // T is only shifted; it is neither scaled nor mapped through a source and target.
            trackObject.Bounds.T1 += offsetT;
            trackObject.Bounds.T2 += offsetT;
        }

        public static void Transform(TrackLayout trackLayout, double sourceX, double sourceY, double sourceZ, double targetX, double targetY,
            double targetZ, double zoomX, double zoomY, double zoomZ, int offsetT)
        {
            if (trackLayout == null)
                return;

            foreach (var section in trackLayout.Sections)
            {
                // Each section's spots are replaced by new TrackSpot instances rather than edited
                // in place.
                section.SetSpots(section.Spots.Select((spot) =>
                {
                    return TrackTransformations.Transform(spot, sourceX, sourceY, sourceZ, targetX, targetY,
                    targetZ, zoomX, zoomY, zoomZ, offsetT);
                }).ToArray(), true);
            }

            // Runs once, after every section has received its new spots.
            trackLayout.Invalidate();
        }

        public static TrackSpot Transform(TrackSpot spot, double sourceX, double sourceY, double sourceZ, double targetX, double targetY,
            double targetZ, double zoomX, double zoomY, double zoomZ, int offsetT)
        {
            // Spot coordinates stay doubles, so spots are not rounded the way the integer bounds
            // are; besides the mapped values only Id is carried over.
            return new TrackSpot
            {
                X = (spot.X - sourceX) * zoomX + targetX,
                Y = (spot.Y - sourceY) * zoomY + targetY,
                Z = (spot.Z - sourceZ) * zoomZ + targetZ,
                T = spot.T + offsetT,

                Id = spot.Id
            };
        }
    }
}
