/*
 * Adapts objects being imported to a target scope and coordinate frame. Apply first sets the
 * target scope, then handles tags in one of two modes chosen by the constructor. Legacy mode drops
 * or filters the source tags; the other mode keeps only tags named in a lookup and swaps them for
 * mapped target tags. After the base transform, spatial data is mapped per axis with (value −
 * Source) × Zoom + Target, and time is shifted by OffsetT. Type-specific handlers rewrite segment,
 * 3D line, marker, trace and track data; when none of them applies, only the bounding box is
 * mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.trace;
using calnera.objectstore.track;

namespace calnera.analysisoperations.import
{
    class ImportObjectTransform : DefaultObjectTransform
    {
        /// <summary>
        /// Compared against StorageObject.NumericTypeId to choose a type-specific handler in Scale.
        /// </summary>
        const int MarkerTypeId = 10;
        const int SegmentTypeId = 30;
        const int TrackTypeId = 40;
        const int TraceTypeId = 50;
        const int Line3DTypeId = 90;

        ScopeID m_objectScope;

        bool m_useLegacy;

        bool m_copyTags;
        ISet<string> m_tagsToRemove;

        /// <summary>
        /// Keyed by source tag name; each value is one ObjectTag instance shared by every imported
        /// object that carries that name.
        /// </summary>
        IDictionary<string, ObjectTag> m_tagsToLoad;

        public int SourceX;
        public int SourceY;
        public int SourceZ;

        public int TargetX;
        public int TargetY;
        public int TargetZ;

        public int OffsetT;

        /// <summary>
        /// Used only to detect a non-identity mapping: with Zoom 1 the offset is Source − Target,
        /// which is zero exactly when source and target coincide.
        /// </summary>
        public int OffsetX => (int)(SourceX * ZoomX - TargetX);
        public int OffsetY => (int)(SourceY * ZoomY - TargetY);
        public int OffsetZ => (int)(SourceZ * ZoomZ - TargetZ);

        /// <summary>
        /// The public Zoom, Source, Target and OffsetT fields are read each time Apply runs, so
        /// they must be set before objects pass through.
        /// </summary>
        public double ZoomX;
        public double ZoomY;
        public double ZoomZ;

        public ImportObjectTransform(ObjectSourceOperation operation, ScopeID targetScopeId, bool copyTags, ISet<string> tagsToRemove) : base(operation)
        {
            m_objectScope = targetScopeId;
            m_copyTags = copyTags;
            m_tagsToRemove = tagsToRemove;
            // With copyTags false, all source tags are discarded; otherwise tags named in
            // tagsToRemove are filtered out.
            m_useLegacy = true;
        }

        public ImportObjectTransform(ObjectSourceOperation operation, ScopeID targetScopeId, IDictionary<string, string> tagsToLoad) : base(operation)
        {
            m_objectScope = targetScopeId;
            // Each mapped tag gets the target scope and keeps the default Id of a new ObjectTag.
            m_tagsToLoad = tagsToLoad.ToDictionary(entry => entry.Key, entry => new ObjectTag { Name = entry.Value, ScopeID = targetScopeId });
            m_useLegacy = false;
        }

        public override void Apply(StorageObject storageObject, ObjectTagIdentifier objectTag)
        {
            // Scope is set even when the object has no tags.
            storageObject.ScopeID = m_objectScope;

            if (storageObject.Tags != null)
            {
                if (m_useLegacy)
                {
                    if (!m_copyTags)
                    {
                        storageObject.Tags = new List<ObjectTag>();
                    }
                    else if (m_tagsToRemove.Count > 0)
                    {
                        storageObject.Tags = storageObject.Tags.Where(tag => !m_tagsToRemove.Contains(tag.Name)).ToList();
                    }
                    foreach (var tag in storageObject.Tags)
                    {
                        // Every kept tag, whether copied as is or filtered, has its Id zeroed and
                        // is moved to the target scope.
                        tag.Id = 0;
                        tag.ScopeID = m_objectScope;
                    }
                }
                else
                {
                    // Tags whose names are missing from the lookup are dropped; a null Tags list
                    // is left null.
                    storageObject.Tags = storageObject.Tags.Where(tag => m_tagsToLoad.ContainsKey(tag.Name)).Select(tag => m_tagsToLoad[tag.Name]).ToList();
                }
            }

            base.Apply(storageObject, objectTag);

            Scale(storageObject);
        }

        void Scale(StorageObject storageObject)
        {
            // With Zoom 1 and a zero offset on every axis, nothing moves in space.
            bool scaleXYZ = (ZoomX != 1.0 || ZoomY != 1.0 || ZoomZ != 1.0) || (OffsetX != 0 || OffsetY != 0 || OffsetZ != 0);
            bool scaleT = OffsetT != 0;

            if (!scaleXYZ && !scaleT)
            {
                return;
            }

            // A handler that returns true has already rewritten the geometry and bounds, so the
            // generic bounds mapping below is skipped; a false return (no usable geometry) falls
            // back to that mapping.
            switch (storageObject.NumericTypeId)
            {
                case SegmentTypeId:
                    if (scaleXYZ && ScaleGeometries(storageObject as SegmentObject))
                    {
                        scaleXYZ = false;
                    }
                    break;
                case Line3DTypeId:
                    if (scaleXYZ && ScaleLine3D(storageObject))
                    {
                        scaleXYZ = false;
                    }
                    break;
                case MarkerTypeId:
                    if (scaleXYZ && ScaleMarker(storageObject))
                    {
                        scaleXYZ = false;
                    }
                    break;
                // Traces still get the time shift on their bounds below.
                case TraceTypeId:
                    if (scaleXYZ)
                    {
                        ScaleTraceLayout(storageObject as TraceObject);
                        scaleXYZ = false;
                    }
                    break;
                // The track transform receives -OffsetT and covers time as well, so both flags are
                // cleared.
                case TrackTypeId:
                    TransformTrackLayout(storageObject as TrackObject);
                    scaleXYZ = false;
                    scaleT = false;
                    break;
            }

            if (scaleXYZ)
            {
                // Lower edges are floored and upper edges ceiled so the mapped box encloses the
                // scaled extent: X1 5 and X2 7 with Zoom 0.5 and Source and Target 0 become 2.5→2
                // and 3.5→4.
                storageObject.Bounds.X1 = (int)Math.Floor((storageObject.Bounds.X1 - SourceX) * ZoomX + TargetX);
                storageObject.Bounds.X2 = (int)Math.Ceiling((storageObject.Bounds.X2 - SourceX) * ZoomX + TargetX);

                storageObject.Bounds.Y1 = (int)Math.Floor((storageObject.Bounds.Y1 - SourceY) * ZoomY + TargetY);
                storageObject.Bounds.Y2 = (int)Math.Ceiling((storageObject.Bounds.Y2 - SourceY) * ZoomY + TargetY);

                storageObject.Bounds.Z1 = (int)Math.Floor((storageObject.Bounds.Z1 - SourceZ) * ZoomZ + TargetZ);
                storageObject.Bounds.Z2 = (int)Math.Ceiling((storageObject.Bounds.Z2 - SourceZ) * ZoomZ + TargetZ);
            }

            if (scaleT)
            {
                // Time is only shifted, never scaled.
                storageObject.Bounds.T1 -= OffsetT;
                storageObject.Bounds.T2 -= OffsetT;
            }
        }

        bool ScaleGeometries(SegmentObject storageObject)
        {
            if (storageObject.Geometries == null || storageObject.Geometries.Count == 0)
            {
                return false;
            }

            var regionMask = storageObject.GetRegionMask();
            // The zoomed mask replaces the geometry as one region-mask slice per z from Z1 to Z2
            // inclusive, and Mesh is cleared together with the old geometry.
            regionMask = RegionMaskOperations3D.Zoom(regionMask, SourceX, SourceY, SourceZ, TargetX, TargetY, TargetZ, ZoomX, ZoomY, ZoomZ);

            storageObject.Geometries.Clear();

            for (int z = regionMask.Z1; z <= regionMask.Z2; z++)
            {
                storageObject.Geometries.Add(new RegionMaskGeometry(regionMask.GetRegionMask(z), z));
            }
            storageObject.UpdateBounds();
            storageObject.Mesh = null;

            return true;
        }

        bool ScaleLine3D(StorageObject storageObject)
        {
            if (storageObject.Geometries == null || storageObject.Geometries.Count == 0)
            {
                return false;
            }

            var geometries = new List<Geometry>();

            // The foreach casts each geometry to Line3DGeometry, so any other geometry type here
            // throws InvalidCastException.
            foreach (Line3DGeometry line in storageObject.Geometries)
            {
                geometries.Add(ScaleLine(line));
            }
            storageObject.Geometries = geometries;
            storageObject.UpdateBounds();

            return true;
        }

        Line3DGeometry ScaleLine(Line3DGeometry line)
        {
            var newPoints = new List<Point3D>();
            foreach (var point in line.Line)
            {
                // Each point is mapped and rounded with Math.Round's default to-even rule: X 3,
                // Source 0, Zoom 1.5 and Target 10 give 14.5, which rounds to 14.
                newPoints.Add(new Point3D(
                    (int)Math.Round((point.X - SourceX) * ZoomX + TargetX),
                    (int)Math.Round((point.Y - SourceY) * ZoomY + TargetY),
                    (int)Math.Round((point.Z - SourceZ) * ZoomZ + TargetZ)));
            }
            return new Line3DGeometry(newPoints);
        }

        bool ScaleMarker(StorageObject storageObject)
        {
            if (storageObject.Geometries == null || storageObject.Geometries.OfType<PointFGeometry>().Count() == 0)
            {
                return false;
            }

            // Only the first point geometry is moved.
            var point = storageObject.Geometries.OfType<PointFGeometry>().First();

            // The absolute position is the bounds origin plus the point's fractional Location; it
            // is then mapped like any other coordinate.
            double newLocationX = storageObject.Bounds.X1 + (float)point.Location.X;
            double newLocationY = storageObject.Bounds.Y1 + (float)point.Location.Y;
            double newLocationZ = storageObject.Bounds.Z1 + (float)point.Location.Z;

            newLocationX = (newLocationX - SourceX) * ZoomX + TargetX;
            newLocationY = (newLocationY - SourceY) * ZoomY + TargetY;
            newLocationZ = (newLocationZ - SourceZ) * ZoomZ + TargetZ;

            Point3D intLocation = default;
            calnera.objectstore.geometry.Point3DF floatLocation = default;
            // SplitMarkerLocation fills an integer and a float location. The integer one becomes
            // collapsed bounds (min equals max) for both the object and the point, and the float
            // one becomes the point's new Location.
            PointFGeometry.SplitMarkerLocation(newLocationX, newLocationY, newLocationZ, ref intLocation, ref floatLocation);

            storageObject.Bounds.X1 = storageObject.Bounds.X2 = intLocation.X;
            storageObject.Bounds.Y1 = storageObject.Bounds.Y2 = intLocation.Y;
            storageObject.Bounds.Z1 = storageObject.Bounds.Z2 = intLocation.Z;

            point.Bounds.X1 = point.Bounds.X2 = intLocation.X;
            point.Bounds.Y1 = point.Bounds.Y2 = intLocation.Y;
            point.Bounds.Z1 = point.Bounds.Z2 = intLocation.Z;

            point.Location = floatLocation;

            return true;
        }

        void ScaleTraceLayout(TraceObject traceObject)
        {
            TraceTransformations.Transform(traceObject,
                SourceX, SourceY, SourceZ, 
                TargetX, TargetY, TargetZ, 
                ZoomX, ZoomY, ZoomZ);
        }

        void TransformTrackLayout(TrackObject trackObject)
        {
            TrackTransformations.Transform(trackObject,
                SourceX, SourceY, SourceZ,
                TargetX, TargetY, TargetZ,
                ZoomX, ZoomY, ZoomZ, -OffsetT);
        }
    }
}
