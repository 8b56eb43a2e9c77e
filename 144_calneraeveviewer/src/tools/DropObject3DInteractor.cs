/*
 * Lets the user drop objects into the 3D view with the mouse, choosing by the Mode of the shared
 * DropObject3DModel: a marker, a sphere of fixed size, or a sphere whose radius is spanned
 * interactively. The mouse handlers keep a small state machine. Mouse-down records the button,
 * position and seed location. Mouse-move flags a drag and passes it to the base interactor.
 * Mouse-up either forwards that drag or performs the drop. In Dynamic mode the first click adds a
 * yellow preview sphere and enters span mode, mouse moves resize it, a second click turns it into
 * a segment object and Escape discards it; both sphere modes end in CreateSegmentObject, which
 * slices an ellipsoid into per-z polygons, runs a CreateSegmentCommand and selects the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SharpDX;
using calnera.eveviewer.geometry;
using calnera.objectstore.features;
using calnera.eve.Rendering;
using calnera.browser.commands;
using calnera.objectstore.filter;
using calnera.objectstore.geometry;
using calnera.objectstore.ScopeObjects;
using calnera.visionui;
using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.objectstore.images.scope.entities;
using calnera.objectstore.commands;
using calnera.eve.model;
using calnera.eveviewer.uiconnectors;
using calnera.eveviewer.uiconnectors.commands;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using calnera.eveviewer.tools;
using calnera.eveviewer.uiconnectors.formatting;
using ImageCore;

namespace calnera.eveviewer.tools
{
	class DropObject3DInteractor : ExtendedToolInteractor
	{
		/// <summary>
		/// Lower bound for the preview sphere; CalculateSphereScaling divides it by the length of
		/// the clipping-region size vector, so a zero radius still gives a visible sphere.
		/// </summary>
		const float MinSphereSize = 3f;
		/// <summary>
		/// Number of contour points per slice polygon, so the angle step is 360 / 50 = 7.2 degrees.
		/// </summary>
		const int SphereSegments = 50;

		/// <summary>
		/// True between the first and second left click of a Dynamic drop; while set, mouse-down is
		/// ignored and mouse-move resizes m_currentDynamicSphere.
		/// </summary>
		bool m_sphereSpanMode = false;
        Point m_mouseDownLocation;
        /// <summary>
        /// Picking result at the first Dynamic click; the smaller of its data and geometry
        /// distances fixes the depth of the sphere anchor for every later radius calculation.
        /// </summary>
        calnera.eve.PickingResult m_sphereStartPickingResult;
        /// <summary>
        /// Set once the pointer has moved more than 4 in x or y since mouse-down, so the release
        /// ends a view drag and drops nothing.
        /// </summary>
        bool m_clickMove;
        MouseButtons m_downedButton;

		EveGeometryObject m_currentDynamicSphere;
        /// <summary>
        /// Seed location found at the latest mouse-down outside span mode; CreateSphere returns
        /// null when it has no value.
        /// </summary>
        Nullable<PickingSample> m_sphereSeedLocation;

        public DropObject3DInteractor(EveViewerModel viewerModel, DropObject3DModel model, calnera.browser.Tool tool) : base(viewerModel, tool, InteractionProfile.Tool)
        {
            m_model = model;
        }

        DropObject3DModel m_model = null;
        public DropObject3DModel Model
        {
            get
            {
                return m_model;
            }
            set
            {
                m_model = value;
            }
        }

        /// <summary>
        /// Escape cancels a Dynamic drop in progress: the preview leaves the scene and the
        /// interactive operation begun on the first click is ended, so no object is created; the
        /// key is passed to the base in every case.
        /// </summary>
        public override void handleKeyDown(Keys key)
        {
            if (key == Keys.Escape)
            {
                if (m_sphereSpanMode)
                {
                    m_sphereSpanMode = false;
                    m_viewerModel.InternalModel.SceneGeometry.Remove(m_currentDynamicSphere.GeometricRepresentation, calnera.eve.UsageHint.Combine);
                    m_currentDynamicSphere = null;
                    m_viewerModel.InternalModel.EndInteractiveOperation();
                    m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents | calnera.eve.model.EveModelChanges.Surpressed);
                }
            }
            base.handleKeyDown(key);
        }

        public override void handleMouseDown(Point location, MouseButtons button)
        {
            // While spanning, the second click's mouse-down is swallowed, so m_mouseDownLocation
            // and the seed location keep pointing at the anchor that handleMouseMove measures
            // from.
            if (!m_sphereSpanMode)
            {
                m_downedButton = button;
                m_mouseDownLocation = location;
                m_clickMove = false;

                m_sphereSeedLocation = m_viewerModel.StackLocationProvider.FindSeedLocation(location);

                base.handleMouseDown(location, button);
            }
        }

        public override void handleMouseUp(Point location, MouseButtons button)
        {
            // A drag or a non-left button is not a drop: the base handles it and the drag flag is
            // cleared for the next click.
            if (m_clickMove || button != MouseButtons.Left)
            {
                base.handleMouseUp(location, button);
                m_clickMove = false;
                return;
            }

            // First click of a Dynamic drop. The sphere starts at radius 0, which
            // CalculateSphereScaling raises to the minimum size; if no seed location was found,
            // CreateSphere returns null, span mode is not entered and the next click starts over.
            if (m_model.Mode == DropMode.Dynamic && !m_sphereSpanMode)
            {
                m_sphereStartPickingResult = m_viewerModel.Controller.getPickingInfo(m_mouseDownLocation.X, m_mouseDownLocation.Y);
                m_currentDynamicSphere = CreateSphere(location, 0f, "Dynamic Sphere");
                if (m_currentDynamicSphere != null)
                {
                    m_sphereSpanMode = true;
                    m_viewerModel.InternalModel.SceneGeometry.Add(m_currentDynamicSphere.GeometricRepresentation, calnera.eve.UsageHint.Combine);
                    m_viewerModel.InternalModel.StartInteractiveOperation();
                }

                base.handleMouseUp(location, button);
                m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents | calnera.eve.model.EveModelChanges.Surpressed);
                return;
            }

            // Reached on the second Dynamic click (span mode set) or on any left click in Fixed or
            // Marker mode.
            base.handleMouseUp(location, button);
            // Drawing rule passed to UpdateObjectSettings after the drop: 30 for both sphere
            // modes, 10 for markers.
            byte drawingRuleId = 30;
            switch(m_model.Mode)
            {
            case DropMode.Dynamic:
                {
                    m_sphereSpanMode = false;
                    m_viewerModel.InternalModel.SceneGeometry.Remove(m_currentDynamicSphere.GeometricRepresentation, calnera.eve.UsageHint.Combine);
                    // The preview position is in clipping-region coordinates (seed location times
                    // region size) and is truncated to whole voxels; CreateSegmentObject adds the
                    // region offset. The scaling components are rounded up and used as the three
                    // radii, e.g. a scaling of (4.2, 4.2, 2.1) gives radii 5, 5 and 3.
                    int x = (int)m_currentDynamicSphere.GeometricRepresentation.Position.X;
                    int y = (int)m_currentDynamicSphere.GeometricRepresentation.Position.Y;
                    int z = (int)m_currentDynamicSphere.GeometricRepresentation.Position.Z;
                    Vector3 scaling = m_currentDynamicSphere.GeometricRepresentation.Scaling;
                    m_currentDynamicSphere = null;
                    CreateSegmentObject(x, y, z, (int)Math.Ceiling(scaling.X), (int)Math.Ceiling(scaling.Y), (int)Math.Ceiling(scaling.Z));
                    m_viewerModel.InternalModel.EndInteractiveOperation();
                }
                break;
            case DropMode.Fixed:
                CreateFixedSphere(location);
                break;
            case DropMode.Marker:
                drawingRuleId = 10;
                // Markers use a fresh seed location at the release point; without one nothing is
                // dropped and only the settings update and change event follow.
                Nullable<PickingSample> seedPos = m_viewerModel.StackLocationProvider.FindSeedLocation(location);
                if (seedPos.HasValue)
                {
                    long markerId = ObjectGeometryBuilder.DropMarker(m_viewerModel, seedPos.Value.Location, m_model.TagsToAdd);
                    // A result of -1 from DropMarker means no marker was created, so the selection
                    // is left unchanged.
                    if (markerId != -1)
                    {
                        m_viewerModel.getViewSelection().Set(markerId);
                    }
                }
                break;
            }
            ObjectSettingsHelper.UpdateObjectSettings(m_viewerModel, drawingRuleId);
            m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents | calnera.eve.model.EveModelChanges.Surpressed);
        }


        public override void handleMouseMove(Point newLoc)
        {
            // Largest axis distance from the mouse-down point, e.g. a move from (10,10) to (13,16)
            // gives 6 and counts as a drag.
            Point diff = new Point(m_mouseDownLocation.X - newLoc.X, m_mouseDownLocation.Y - newLoc.Y);
            int maxDiff = Math.Max(Math.Abs(diff.X), Math.Abs(diff.Y));
            if (m_sphereSpanMode)
            {
                var pickingResult = m_sphereStartPickingResult;

                // Both image-plane points are taken as vectors from the camera, so normalising
                // them below gives the two view rays.
                Vector3 imagePlaneIntersectionA = m_viewerModel.RenderCamera.CalculateImageplaneIntersection(m_mouseDownLocation, m_viewerModel.InternalModel.RenderSettings);
                Vector3 imagePlaneIntersectionB = m_viewerModel.RenderCamera.CalculateImageplaneIntersection(newLoc, m_viewerModel.InternalModel.RenderSettings);

                // Project both points on a plane at the sphere center parallel to the image plane.
                Vector3 imagePlaneNormal = Vector3.Normalize((Vector3)imagePlaneIntersectionA);
                Vector3 imagePlaneProjectPos = Vector3.Normalize((Vector3)imagePlaneIntersectionB);

                // The anchor lies along ray A at the nearer of the data and geometry hit distances
                // from the first click.
                float dataOrGeoDist = Math.Min(pickingResult.DataDistance, pickingResult.GeoDistance);
                Vector3 mouseDownPoint = imagePlaneIntersectionA + imagePlaneNormal * dataOrGeoDist;

                Vector3 projectionDir = new Vector3(0, 0, 1);

                // Intersects ray B with the plane through the anchor whose normal is the z axis:
                // the z difference divided by ray B's z component is the distance along ray B, and
                // the radius is the distance from that point to the anchor.
                float projectedDistance = Vector3.Dot(mouseDownPoint - imagePlaneIntersectionB, projectionDir) / Vector3.Dot(imagePlaneProjectPos, projectionDir);
                Vector3 projectedPoint = imagePlaneIntersectionB + imagePlaneProjectPos * projectedDistance;
                float radius = (mouseDownPoint - projectedPoint).Length();

                // Only the scaling changes; the position stays at the seed location, and marking
                // the combined geometry dirty lets the renderer pick up the new scale.
                m_currentDynamicSphere.GeometricRepresentation.Scaling = CalculateSphereScaling(radius);
                m_viewerModel.InternalModel.SceneGeometry.SetPropsDirty(calnera.eve.UsageHint.Combine);

                m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents);
            }
            else
            {
                // Jitter of up to 4 is ignored, so a slightly moving click still counts as a drop.
                if (m_downedButton != MouseButtons.None && maxDiff > 4)
                {
                    m_clickMove = true;
                    base.handleMouseMove(newLoc);
                }
            }
        }

        /// <summary>
        /// Drops a sphere of the model's FixedSphereSize centred on the seed location under the
        /// cursor; without a seed location nothing is created.
        /// </summary>
        private void CreateFixedSphere(Point location)
        {
            Nullable<PickingSample> optSeedPos = m_viewerModel.StackLocationProvider.FindSeedLocation(location);
            if (!optSeedPos.HasValue)
                return;

            // The normalised seed location times the first volume source's size gives a voxel
            // centre, e.g. 0.5 in a size of 512 gives 256.
            int centerX = (int)(optSeedPos.Value.Location.X * m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties.SizeX);
            int centerY = (int)(optSeedPos.Value.Location.Y * m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties.SizeY);
            int centerZ = (int)(optSeedPos.Value.Location.Z * m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties.SizeZ);

            double pixelSizeX = calnera.units.Length.Micrometers(m_viewerModel.getScope().PixelSize.X).Value;
            double pixelSizeY = calnera.units.Length.Micrometers(m_viewerModel.getScope().PixelSize.Y).Value;
            double pixelSizeZ = calnera.units.Length.Micrometers(m_viewerModel.getScope().PixelSize.Z).Value;

            // Each radius is half the diameter in pixels, rounded up: a size value of 10 with a
            // pixel size value of 0.4 gives ceil(12.5) = 13. Differing pixel sizes per axis make
            // the sphere an ellipsoid in voxels.
            int radiusX = (int)Math.Ceiling(m_model.FixedSphereSize.Value / pixelSizeX * 0.5);
            int radiusY = (int)Math.Ceiling(m_model.FixedSphereSize.Value / pixelSizeY * 0.5);
            int radiusZ = (int)Math.Ceiling(m_model.FixedSphereSize.Value / pixelSizeZ * 0.5);

            CreateSegmentObject(centerX, centerY, centerZ, radiusX, radiusY, radiusZ);
        }

        /// <summary>
        /// Builds the object as stacked polygons, one per z slice from z - radiusZ to z + radiusZ -
        /// 1, shifted by the clipping-region origin; a radiusZ of 3 gives six slices and a radiusZ
        /// of 0 gives none.
        /// </summary>
        private void CreateSegmentObject(int x, int y, int z, int sphereRadiusX, int sphereRadiusY, int sphereRadiusZ)
        {
            var geoSet = new List<calnera.objectstore.geometry.Geometry>();
            int oX = m_viewerModel.ClippingRegion.X;
            int oY = m_viewerModel.ClippingRegion.Y;
            int oZ = m_viewerModel.ClippingRegion.Z;

            // Ratio that squeezes each slice contour in y; radii X = 4 and Y = 2 give 0.5, so the
            // widest slice spans 4 in x and 2 in y around the centre.
            double sphereRadiusDiff = (double)sphereRadiusY / (double)sphereRadiusX;

            // Create segments
            for (int z2 = -sphereRadiusZ; z2 < sphereRadiusZ; z2++)
            {
                int curZ = z + z2 + oZ;

                var poly = new Polygon();
                poly.Contour = new List<Point2D>();

                double z2Abs = Math.Abs(z2);
                double z2RadiusZ = sphereRadiusZ;

                // Slice radius from the circle equation radiusX * sqrt(rz² - z2²) / rz; for rz = 3
                // and radiusX = 4 it is 0 at z2 = -3, about 2.98 at -2, about 3.77 at -1 and 4 at
                // 0.
                float segmentRadiusX = (float)(sphereRadiusX * Math.Sqrt(z2RadiusZ * z2RadiusZ - z2Abs * z2Abs) / z2RadiusZ);
                // Only the bottom slice, z2 = -radiusZ, reaches radius 0; it becomes a one-point
                // polygon at the centre.
                if (segmentRadiusX == 0)
                {
                    poly.Contour.Add(new Point2D(x + oX, y + oY));
                    geoSet.Add(new PolygonGeometry(poly, curZ));
                }
                else
                {
                    for (int i = 0; i < SphereSegments; i++)
                    {
                        // Points start at the top (sin 0 and cos 1 give a y offset of minus the
                        // radius) and proceed in 7.2 degree steps.
                        float angleX = (float)(i / (float)SphereSegments) * 360 * (float)(Math.PI / 180);
                        float xo = (float)Math.Sin(angleX) * segmentRadiusX;
                        float yo = (float)Math.Cos(angleX) * segmentRadiusX;
                        poly.Contour.Add(new Point2D(x + xo + oX, (y - yo * sphereRadiusDiff + oY)));
                    }
                    geoSet.Add(new PolygonGeometry(poly, curZ));
                }
            }

            // The same UseAnalysis flag picks both the object store that supplies the scope id and
            // the store the command writes to, so the two match.
            bool useAnalysis = m_viewerModel.ObjectSettings.UseAnalysis;
            calnera.objectstore.ScopeID scopeId = m_viewerModel.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(m_viewerModel.getScope());
            int tick = (int)m_viewerModel.getTick();

            CreateSegmentCommand createCommand = new CreateSegmentCommand(m_viewerModel.getDocument(), geoSet, tick);
            createCommand.FilterTags = ObjectGeometryBuilder.GetFilterTags(m_viewerModel, m_model.TagsToAdd);
            createCommand.SetScope(scopeId);
            createCommand.UseAnalysisStore = useAnalysis;

            // The new object becomes the view selection only when the command reports success.
            if (Browser.ExecuteCommand(createCommand))
            {
                m_viewerModel.getViewSelection().Set(createCommand.CreatedObjectId);
            }
        }

		/// <summary>
		/// Turns a radius into render scaling: the radius, raised to at least MinSphereSize over
		/// the length of the region size vector, is divided per axis by voxel scaling times volume
		/// dimension and multiplied by the region size. For a 100³ region that length is about
		/// 173.2, so radius 0 becomes about 0.0173.
		/// </summary>
		private Vector3 CalculateSphereScaling(float radius)
		{
			Vector3 volumeSize = new Vector3((float)m_viewerModel.ClippingRegion.SizeX, (float)m_viewerModel.ClippingRegion.SizeY, (float)m_viewerModel.ClippingRegion.SizeZ);
			SharpDX.Vector3 volumeDimension = m_viewerModel.InternalModel.RenderSettings.GetVolumeDimension();
			SharpDX.Vector3 voxelScaling = m_viewerModel.InternalModel.RenderSettings.GetVoxelScaling();

			float minimumSphereSize = Math.Max(MinSphereSize / volumeSize.Length(), radius); // minimum voxel diameter
			var sphereParamScaling = minimumSphereSize / (voxelScaling * volumeDimension);
			return sphereParamScaling * volumeSize;
		}

		/// <summary>
		/// Builds the preview from a unit sphere mesh of 18 by 9 segments, placed at the stored
		/// seed location times the region size and scaled by CalculateSphereScaling.
		/// </summary>
		private EveGeometryObject CreateSphere(Point location, float radius, string name)
		{
			if (!m_sphereSeedLocation.HasValue)
				return null;

            var instance = new calnera.eve.GeometryInstance(calnera.eve.GeometryProvider.ProvideSphere(1, 18, 9), calnera.eve.UsageHint.Combine);
            Vector3 volumeSize = new Vector3((float)m_viewerModel.ClippingRegion.SizeX, (float)m_viewerModel.ClippingRegion.SizeY, (float)m_viewerModel.ClippingRegion.SizeZ);

            instance.Visible = true;
            instance.SurfaceColor = new SharpDX.Color3(1f, 1f, 0f);
            instance.Position = m_sphereSeedLocation.Value.Location * volumeSize;
			instance.Scaling = CalculateSphereScaling(radius); ;
			var renderStyle = instance.RenderStyle;
			renderStyle.Opacity = 1;
			instance.RenderStyle = renderStyle;

            return new EveGeometryObject((int)m_viewerModel.getTick(), m_viewerModel.getScope().Id, instance);
		}

        /// <summary>
        /// Disengagement is forwarded to the base only in alt mode.
        /// </summary>
        public override void disengage(bool rerender)
        {
            if (IsInAltMode())
            {
                base.disengage(rerender);
            }
        }
	}
}
