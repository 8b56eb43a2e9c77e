/*
 * Turns object-store data into renderable geometry for the viewer, and creates markers from
 * positions in the stack. Track building reads a track's layout and fetches one style map for all
 * of its spots. It then converts each spot into an ROI-relative, color-normalized point, joins the
 * spots inside each section in time order, and finally joins sections along the layout's
 * connections. Static factories build template meshes and wrap templates in GeometryInstances,
 * positioned and scaled from inclusive voxel bounds. DropMarker maps a normalized stack position
 * to voxel coordinates and runs a create-marker command through Browser.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Calnera.CoreServices;
using calnera.eve;
using calnera.eve.Rendering.Geometry;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.styles;
using SharpDX;
using Point3D = calnera.objectstore.geometry.Point3D;
using TrackSection = calnera.eve.TrackSection;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.eveviewer.geometry.Objects.Geometry
{
    internal class ObjectGeometryBuilder
    {
        #region helper class: TrackSpot

        /// <summary>
        /// Holds a spot after conversion: its center is already shifted by the ROI origin and its
        /// color is already in the 0..1 range, ready for CreateTrackSection.
        /// </summary>
        private class TrackSpot
        {
            public long Id;
            public Vector3 Center;
            public Color3 Color;
            /// <summary>
            /// The spot's time point, copied from the store's T; sections are sorted by this value.
            /// </summary>
            public int T1;
        }

        #endregion

        #region CreateObject

        /// <summary>
        /// Collects tags in this order: the primary object settings' tags (when present), then
        /// Manual, then the caller's extras. Duplicates are not removed, so a tag that appears in
        /// both lists occurs twice.
        /// </summary>
        public static string[] GetFilterTags(EveViewerModel model, string[] tagsToAdd)
        {
            var tags = new List<string>();
            if (model.ObjectSettings.Primary?.Tags != null)
            {
                tags.AddRange(model.ObjectSettings.Primary.Tags);
            }

            tags.Add(KnownObjectTags.Manual); // "manual" is always added

            if (tagsToAdd != null && tagsToAdd.Length > 0)
            {
                tags.AddRange(tagsToAdd);
            }

            return tags.ToArray();
        }

        /// <summary>
        /// Converts a position given as fractions of the first volume source's size into voxel
        /// coordinates, then adds the clipping-region origin so the marker lands in full-dataset
        /// coordinates. For example, X = 0.25 with SizeX 512 gives 128, and a ClippingRegion.X of
        /// 100 makes it 228. The int casts truncate toward zero. Returns the new object id, or -1
        /// when the command fails.
        /// </summary>
        public static long DropMarker(EveViewerModel model, Vector3 posInStack, string[] tagsToAdd)
        {
            //Scope
            var x = (int)(posInStack.X * model.InternalModel.VolumeSources[0].VolumeProperties.SizeX);
            var y = (int)(posInStack.Y * model.InternalModel.VolumeSources[0].VolumeProperties.SizeY);
            var z = (int)(posInStack.Z * model.InternalModel.VolumeSources[0].VolumeProperties.SizeZ);
            var userShiftX = (int)model.ClippingRegion.X;
            var userShiftY = (int)model.ClippingRegion.Y;
            var userShiftZ = (int)model.ClippingRegion.Z;

            Point3D pos = new Point3D(x + userShiftX, y + userShiftY, z + userShiftZ);
            var useAnalysisStore = model.ObjectSettings.UseAnalysis;
            // The scope id is looked up in the store chosen by UseAnalysis; the same flag is set
            // on the command below, so the scope id and the created marker refer to the same
            // store.
            var scopeId = model.getDocument().GetObjectStoreFactory(useAnalysisStore).GetScopeID(model.getScope());
            //
            int t = (int)model.getTick();
            // The marker is created at the model's current tick, cast to int.
            var cmd = new CreateMarkerCommand(model.getDocument(), pos, t)
            {
                FilterTags = GetFilterTags(model, tagsToAdd)
            };
            cmd.SetScope(scopeId);
            cmd.UseAnalysisStore = useAnalysisStore;

            if (Browser.ExecuteCommand(cmd))
            {
                return cmd.CreatedObjectId;
            }

            return -1;
        }

        #endregion


        #region TrackObject

        /// <summary>
        /// Builds a Track3D whose sections are straight segments between consecutive spots. The ROI
        /// origin is subtracted from each spot, and the spot is then scaled by VoxelOverflowFactor.
        /// The token is passed only to the style lookup.
        /// </summary>
        internal static Track3D BuildTrackGeometry(ObjectLoadingProperties props,
            RuleContext? context, TrackObject track, CancellationToken token)
        {
            var track3D = new Track3D();
            Vector3 offset = new Vector3(props.ROI.X, props.ROI.Y, (float)props.ROI.Z);

            // When the track has no layout, a default layout is built from the track's children.
            var layout = track.Layout ?? TrackLayoutFactory.Default(track.Children); //safe guard for now
            var allSpotIds = layout.Sections
                .SelectMany(s => s.Spots)
                .Select(sp => sp.Id);

            // Styles are fetched once for every spot id in the layout, so the loop below only does
            // map lookups; without a rule context, an empty style map is used.
            var styles = context?.GetStyles(allSpotIds, token) ?? ObjectStyleMapExtensions.Empty();

            // Maps a section id to its time-sorted spots, so that connections can find the last
            // and first spots of sections that are already built.
            Dictionary<int, List<TrackSpot>> sections = new Dictionary<int, List<TrackSpot>>();

            // Lazily converts one section's spots, using the captured style map and ROI offset; a
            // null section or null spot list yields nothing.
            IEnumerable<TrackSpot> ToTrackSpots(calnera.objectstore.TrackSection trackSection)
            {
                if (trackSection?.Spots == null)
                    yield break;

                foreach (var spot in trackSection.Spots)
                {
                    var color = styles.GetColor(spot.Id);
                    yield return ToTrackSpot(spot, Color.FromArgb(color.ARGB), offset);
                }
            }

            foreach (var section in layout.Sections)
            {
                // Sorting by T makes the segments follow time; OrderBy is stable, so spots with
                // equal T keep their layout order.
                var trackList = ToTrackSpots(section).OrderBy(spot => spot.T1).ToList();

                if (trackList.Count > 0)
                {
                    // Only sections with at least one spot are registered, so a connection that
                    // touches an empty section is skipped later. Dictionary.Add throws if two
                    // sections share an id.
                    sections.Add(section.Id, trackList);
                    // A single-spot section gives no segment of its own, but connections can still
                    // reach it.
                    if (trackList.Count >= 2)
                    {
                        var seg1 = trackList[0];
                        // n spots give n-1 segments; for example, spots at T 0, 1 and 3 give
                        // segments 0→1 and 1→3.
                        for (int i = 1; i < trackList.Count; i++)
                        {
                            var seg2 = trackList[i];
                            var trackSection = CreateTrackSection(seg1, seg2, props.VoxelOverflowFactor);
                            track3D.AddTrackSection(trackSection);

                            seg1 = seg2;
                        }
                    }
                }
            }

            //now build cross Connections by connecting the last spot of the source section to the first spot of the target section
            foreach (var conn in layout.Connections)
            {
                // TryGetValue leaves the list null when the section id was never registered, which
                // the null check below relies on.
                sections.TryGetValue(conn.From.Id, out var trackFrom);
                sections.TryGetValue(conn.To.Id, out var trackTo);
                if (trackFrom != null && trackTo != null)
                {
                    // Joins the source section's latest spot to the target section's earliest
                    // spot, both by T.
                    var trackSection = CreateTrackSection(trackFrom.Last(), trackTo.First(), props.VoxelOverflowFactor);
                    track3D.AddTrackSection(trackSection);
                }
            }

            track3D.Name = "track_" + track.Id.ToString();
            // The track-level color is set to black; each TrackPoint carries its own spot color.
            track3D.Color = new Color3(0, 0, 0);
            track3D.Visible = true;

            return track3D;
        }

        /// <summary>
        /// Builds one straight segment between two spots. Each center is multiplied component-wise
        /// by customScale, then 0.5 is added to every axis. For example, center (10, 4, 2) with
        /// scale (1, 1, 2) becomes (10.5, 4.5, 4.5).
        /// </summary>
        private static TrackSection CreateTrackSection(TrackSpot seg1, TrackSpot seg2,
            Vector3 customScale)
        {
            var p1 = new TrackPoint(seg1.Id, seg1.Center * customScale + 0.5f, (Vector3)seg1.Color, seg1.T1);
            var p2 = new TrackPoint(seg2.Id, seg2.Center * customScale + 0.5f, (Vector3)seg2.Color, seg2.T1);

            var trackSection = new TrackSection(p1, p2);
            return trackSection;
        }

        /// <summary>
        /// Subtracts the ROI origin from the spot's coordinates and maps the color's 0..255
        /// channels to 0..1 (255 → 1.0); alpha is dropped.
        /// </summary>
        private static TrackSpot ToTrackSpot(calnera.objectstore.TrackSpot spot,
            Color color, Vector3 offset)
        {
            return new TrackSpot()
            {
                Id = spot.Id,
                Center = new Vector3((float)spot.X - offset.X, (float)spot.Y - offset.Y, (float)spot.Z - offset.Z),
                Color = (Color3)new Vector3((float)color.R / 255, (float)color.G / 255, (float)color.B / 255),
                T1 = spot.T
            };
        }
        #endregion

        #region Objects

        /// <summary>
        /// Wraps the shared point template at the given center with a 6-pixel line width and a
        /// backdrop; the caller chooses the UsageHint.
        /// </summary>
        public static GeometryInstance BuildObjectPoint(Vector3 centerPoint, GeometricObject point, UsageHint usageHint = UsageHint.Normal)
        {
            var marker = new GeometryInstance(point, usageHint)
            {
                SurfaceColor = new Color3(),
                Position = centerPoint,
                Visible = true,
                LineWidth = 6.0f,
                BackdropColor = new Color3(0),
                RenderBackdrop = true,
                SupportDrop = true
            };
            return marker;
        }

        public static GeometryInstance BuildObjectPointList(ObjectLoadingProperties props, List<Vector3> points, Vector3 centerPoint)
        {
            // The line strip connects the points in list order, and the instance is placed at
            // centerPoint.
            var boundaries = GeometryProvider.ProvideLinestrip(points);
            boundaries.GeometryType = calnera.eve.Rendering.Geometry.GeometryType.LineStrip;

            var boundariesInstance = new GeometryInstance(boundaries)
            {
                SurfaceColor = new Color3(),
                Position = centerPoint,
                Visible = true,
                LineWidth = 10.0f,
                BackdropColor = new Color3(0),
                RenderBackdrop = true,
                SupportDrop = true
            };
            return boundariesInstance;
        }

        /// <summary>
        /// Bounds are inclusive voxel indices, so each axis spans max - min + 1 voxels; half of
        /// that, added to min, gives the center. For example, X1 = 10 and X2 = 19 give a
        /// half-length of 5 and a center of 15.
        /// </summary>
        public static GeometryInstance BuildObjectSphere(ObjectBounds bounds, GeometricObject sphere)
        {
            float[] min = [bounds.X1, bounds.Y1, bounds.Z1];
            float[] max = [bounds.X2, bounds.Y2, bounds.Z2];
            // Calculate the "radius" along each axis like in FrontPlane. (after switching from borders to pixels, this radius becomes a diameter)
            var sx = (max[0] - min[0] + 1) / 2;
            var sy = (max[1] - min[1] + 1) / 2;
            var sz = (max[2] - min[2] + 1) / 2;
            var centerpoint = new Vector3(min[0] + sx, min[1] + sy, min[2] + sz);

            // Scaling stays at 1, so the instance keeps the template's size and only its position
            // depends on the bounds.
            var sphereInstance = new GeometryInstance(sphere, UsageHint.Dynamic)
            {
                SurfaceColor = new Color3(),
                Position = centerpoint,
                Scaling = new Vector3(1),
                Visible = true,
                SupportDrop = true
            };
            return sphereInstance;
        }

        /// <summary>
        /// Builds a flat two-triangle quad from four corners given in order around its edge. One
        /// normal, from the cross product of the first two edges, is used for all four vertices, so
        /// the lighting is correct only when the points lie in one plane.
        /// </summary>
        public static GeometryInstance ProvideQuad(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
            var normal = Vector3.Cross(p2 - p1, p3 - p1);
            normal.Normalize();

            var quad = new GeometricObject();
            quad.addVertex(new Vertex(p1.X, p1.Y, p1.Z));
            quad.addVertex(new Vertex(p2.X, p2.Y, p2.Z));
            quad.addVertex(new Vertex(p3.X, p3.Y, p3.Z));
            quad.addVertex(new Vertex(p4.X, p4.Y, p4.Z));
            quad.addNormal(new Normal(normal.X, normal.Y, normal.Z));
            quad.addNormal(new Normal(normal.X, normal.Y, normal.Z));
            quad.addNormal(new Normal(normal.X, normal.Y, normal.Z));
            quad.addNormal(new Normal(normal.X, normal.Y, normal.Z));
            // The triangles 0-1-2 and 2-3-0 share the diagonal from p1 to p3.
            quad.AddFace(new FaceLightweight(0, 1, 2));
            quad.AddFace(new FaceLightweight(2, 3, 0));

            GeometryInstance plane = new GeometryInstance(quad)
            {
                Visible = true,
                SurfaceColor = new Color3(1f, 1f, 1f),
                SupportDrop = false
            };

            return plane;
        }

        public static GeometricObject ProvidePoint()
        {
            return GeometryProvider.ProvidePoint(new Vector3(0.0f));
        }

        /// <summary>
        /// Builds a four-vertex, four-triangle solid with flat shading: each face references its
        /// own normal index.
        /// </summary>
        public static GeometricObject ProvideHexahedron()
        {
            GeometricObject hexahedron = new GeometricObject { GeometryType = calnera.eve.Rendering.Geometry.GeometryType.Filled_Triangle };

            hexahedron.addVertex(new Vertex(0.0f, 0.5f, 0.0f));
            hexahedron.addVertex(new Vertex(-0.5f, -0.25f, -0.375f));
            hexahedron.addVertex(new Vertex(0.5f, -0.25f, -0.375f));
            hexahedron.addVertex(new Vertex(0.0f, -0.25f, 0.375f));

            hexahedron.addNormal(new Normal(0.000000f, -0.447214f, 0.894427f));
            hexahedron.addNormal(new Normal(-0.801784f, -0.267261f, -0.534522f));
            hexahedron.addNormal(new Normal(0.801784f, -0.267261f, -0.534522f));
            hexahedron.addNormal(new Normal(0.000000f, -1.000000f, 0.000000f));

            hexahedron.AddFace(new Face(0, 1, 2, 0, 0, 0));
            hexahedron.AddFace(new Face(0, 2, 3, 1, 1, 1));
            hexahedron.AddFace(new Face(0, 3, 1, 2, 2, 2));
            hexahedron.AddFace(new Face(1, 3, 2, 3, 3, 3));

            return hexahedron;
        }

        /// <summary>
        /// Builds a unit cube centered at the origin from 8 shared corners; two triangles cover
        /// each side, and every pair uses one normal index.
        /// </summary>
        public static GeometricObject ProvideCube()
        {
            var geometryCube = new GeometricObject { GeometryType = calnera.eve.Rendering.Geometry.GeometryType.Filled_Triangle };

            var center1 = new Vector3(-0.5f, -0.5f, -0.5f);
            var center2 = new Vector3(0.5f);
            // Corners 0-3 lie on the y = -0.5 side and corners 4-7 on the y = +0.5 side, both in
            // the same order around the square.
            geometryCube.addVertex(new Vertex(center1.X, center1.Y, center1.Z));
            geometryCube.addVertex(new Vertex(center2.X, center1.Y, center1.Z));
            geometryCube.addVertex(new Vertex(center2.X, center1.Y, center2.Z));
            geometryCube.addVertex(new Vertex(center1.X, center1.Y, center2.Z));
            geometryCube.addVertex(new Vertex(center1.X, center2.Y, center1.Z));
            geometryCube.addVertex(new Vertex(center2.X, center2.Y, center1.Z));
            geometryCube.addVertex(new Vertex(center2.X, center2.Y, center2.Z));
            geometryCube.addVertex(new Vertex(center1.X, center2.Y, center2.Z));

            geometryCube.addNormal(new Normal(0, 1, 0));
            geometryCube.addNormal(new Normal(0, -1, 0));
            geometryCube.addNormal(new Normal(1, 0, 0));
            geometryCube.addNormal(new Normal(-1, 0, 0));
            geometryCube.addNormal(new Normal(0, 0, 1));
            geometryCube.addNormal(new Normal(0, 0, -1));

            geometryCube.AddFace(new Face(0, 1, 2, 0, 0, 0));
            geometryCube.AddFace(new Face(2, 3, 0, 0, 0, 0));
            geometryCube.AddFace(new Face(4, 6, 5, 1, 1, 1));
            geometryCube.AddFace(new Face(6, 4, 7, 1, 1, 1));
            geometryCube.AddFace(new Face(3, 0, 4, 3, 3, 3));
            geometryCube.AddFace(new Face(4, 7, 3, 3, 3, 3));
            geometryCube.AddFace(new Face(2, 6, 5, 2, 2, 2));
            geometryCube.AddFace(new Face(5, 1, 2, 2, 2, 2));
            geometryCube.AddFace(new Face(0, 1, 5, 4, 4, 4));
            geometryCube.AddFace(new Face(5, 4, 0, 4, 4, 4));
            geometryCube.AddFace(new Face(3, 7, 6, 5, 5, 5));
            geometryCube.AddFace(new Face(6, 2, 3, 5, 5, 5));

            return geometryCube;
        }

        /// <summary>
        /// Lists 24 points that form 12 edges, one per consecutive pair: the first 8 points trace
        /// the y = min square, the next 8 the y = max square, and the last 8 the vertical edges
        /// that join them.
        /// </summary>
        public static GeometricObject ProvideUnitBox()
        {
            var LineBoxCoords = new List<Vector3>();
            float[] min = [-0.5f, -0.5f, -0.5f];
            float[] max = [0.5f, 0.5f, 0.5f];
            LineBoxCoords.Add(new Vector3(min[0], min[1], min[2]));
            LineBoxCoords.Add(new Vector3(max[0], min[1], min[2])); //v2
            LineBoxCoords.Add(new Vector3(max[0], min[1], min[2])); //v2
            LineBoxCoords.Add(new Vector3(max[0], min[1], max[2])); //v6
            LineBoxCoords.Add(new Vector3(max[0], min[1], max[2])); //v6
            LineBoxCoords.Add(new Vector3(min[0], min[1], max[2])); //v4
            LineBoxCoords.Add(new Vector3(min[0], min[1], max[2])); //v4
            LineBoxCoords.Add(new Vector3(min[0], min[1], min[2])); //v0
            LineBoxCoords.Add(new Vector3(min[0], max[1], min[2]));
            LineBoxCoords.Add(new Vector3(max[0], max[1], min[2])); //v3
            LineBoxCoords.Add(new Vector3(max[0], max[1], min[2])); //v3
            LineBoxCoords.Add(new Vector3(max[0], max[1], max[2])); //v7
            LineBoxCoords.Add(new Vector3(max[0], max[1], max[2])); //v7
            LineBoxCoords.Add(new Vector3(min[0], max[1], max[2])); //v5
            LineBoxCoords.Add(new Vector3(min[0], max[1], max[2])); //v5
            LineBoxCoords.Add(new Vector3(min[0], max[1], min[2])); //v1
            LineBoxCoords.Add(new Vector3(min[0], min[1], min[2])); //v0
            LineBoxCoords.Add(new Vector3(min[0], max[1], min[2])); //v1
            LineBoxCoords.Add(new Vector3(max[0], min[1], min[2])); //v2
            LineBoxCoords.Add(new Vector3(max[0], max[1], min[2])); //v3
            LineBoxCoords.Add(new Vector3(max[0], min[1], max[2])); //v6
            LineBoxCoords.Add(new Vector3(max[0], max[1], max[2])); //v7
            LineBoxCoords.Add(new Vector3(min[0], min[1], max[2])); //v4
            LineBoxCoords.Add(new Vector3(min[0], max[1], max[2])); //v5

            var boxGeom = GeometryProvider.ProvideLineSet(LineBoxCoords);
            return boxGeom;
        }

        /// <summary>
        /// Scales the unit box to the inclusive bounds. For example, X1 = 10 and X2 = 19 give a
        /// size of 10 and a center of 15, so the box edges sit at 10 and 20, on the outer voxel
        /// borders.
        /// </summary>
        public static GeometryInstance BuildObjectBoundingBox(ObjectBounds bounds, GeometricObject unitBox)
        {
            var box = new GeometryInstance(unitBox, UsageHint.Dynamic)
            {
                SurfaceColor = new Color3(),
                Visible = true
            };
            var boxMax = new Vector3((float)bounds.X2, (float)bounds.Y2, (float)bounds.Z2);
            var boxMin = new Vector3((float)bounds.X1, (float)bounds.Y1, (float)bounds.Z1);
            var boxSize = boxMax - boxMin + new Vector3(1, 1, 1); // +1 because we need the lengths (add + 1 pixel per axis)
            var centerpoint = boxMin + boxSize / 2.0f; //and adjust to have the center where it should (e.g. when displaying a fragment of a bigger set)
            box.Position = centerpoint;
            box.Scaling = boxSize;
            box.SupportDrop = false;
            return box;
        }

        #endregion
    }

    /// <summary>
    /// Converter to use for the expiry between System.Drawing.Rectangle and  calnera.objectstore.geometry.Bounds2D.
    /// <remarks>
    /// Note that the y2 and x2 value has to be transformed,
    /// as System.Drawing.Rectangle interprets them as width and height
    /// while calnera.objectstore.geometry.Bounds2D really wants the max values.
    /// </remarks>
    /// </summary>
    internal static class RectangleExtensions
    {
        /// <summary>
        /// Converter from System.Drawing.Rectangle to calnera.objectstore.geometry.Bounds2D.
        /// <remarks>
        /// Note that the y2 and x2 value has to be transformed,
        /// as System.Drawing.Rectangle interprets them as width and height
        /// while calnera.objectstore.geometry.Bounds2D really wants the max values.
        /// </remarks>
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        public static Bounds2D ToBounds2D(this Rectangle rectangle)
        {
            // For example, X = 5 and Width = 10 give X2 = 14; a zero width gives X2 = X - 1.
            return new Bounds2D()
            {
                X1 = rectangle.X,
                Y1 = rectangle.Y,
                X2 = rectangle.X + rectangle.Width - 1,
                Y2 = rectangle.Y + rectangle.Height - 1
            };
        }
    }
}
