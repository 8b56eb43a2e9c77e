/*
 * Lets the user drop objects with a left press: the drop happens on mouse-down, and a Dynamic
 * sphere is spanned by dragging and committed on release. Mouse-down picks the point under the
 * cursor, takes the nearer of the data and geometry hits and, outside VolumeMip rendering, swaps
 * in the seed location if one is found. It then drops a marker or fixed sphere at once, or starts
 * a preview sphere. While the button is held, mouse moves resize the preview instead of reaching
 * the base interactor. Mouse-up or Escape ends span mode; only mouse-up creates the segment
 * object, built as a stack of per-z slice polygons sent in one CreateSegmentCommand.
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
	class DropObject3dInteractorLegacy : ExtendedToolInteractor
	{
		/// <summary>
		/// Minimum preview size: CreateSphere starts the drag at this value over the length of the
		/// region size vector, and mouse-move never sizes the sphere below that.
		/// </summary>
		const float MinSphereSize = 3f;
		const int SphereSegments = 50;

		/// <summary>
		/// Set from a Dynamic mouse-down until the left button is released or Escape is pressed;
		/// while set, mouse-move resizes the preview.
		/// </summary>
		bool m_sphereSpanMode = false;
        Point m_mouseDownLocation;
        /// <summary>
        /// Picking result at the Dynamic mouse-down; its nearer hit distance places the anchor that
        /// every radius in handleMouseMove is measured from.
        /// </summary>
        calnera.eve.PickingResult m_mousedownPickingResult;

		EveGeometryObject m_currentDynamicSphere;

        public DropObject3dInteractorLegacy(EveViewerModel viewerModel, DropObject3DModel model, calnera.browser.Tool tool) : base(viewerModel, tool, InteractionProfile.Tool)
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
        /// The cursor is refreshed after the base handles each key release.
        /// </summary>
        public override void handleKeyUp(Keys key)
        {
            base.handleKeyUp(key);
            UpdateCursor(true);
        }

        /// <summary>
        /// Escape during a drag discards the preview and closes the interactive operation, so the
        /// following mouse-up finds span mode cleared and creates nothing.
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
			// The base sees every press first; a drop follows only a left press outside alt mode.
			base.handleMouseDown(location, button);
			if (button != MouseButtons.Left || IsInAltMode())
				return;

            calnera.eve.PickingResult pickingResult = m_viewerModel.Controller.getPickingInfo(location.X, location.Y);
            // Nothing is dropped when the pick hits neither data nor geometry.
            if (!pickingResult.IsDataDropValid &&
                !pickingResult.IsGeoDropValid)
            {
                return;
            }
            // The closer of the two hits gives the drop position in normalised stack coordinates.
            SharpDX.Vector3 posInStack = pickingResult.DataDistance < pickingResult.GeoDistance ? pickingResult.DataPosInStack : pickingResult.GeoPosInStack;
            // Outside VolumeMip rendering a found seed location overrides the picked position; if
            // none is found, the picked position is kept.
            if (m_viewerModel.InternalModel.RenderSettings.RenderMode != calnera.eve.RenderMode.VolumeMip)
            {
                Nullable<PickingSample> seedPos = m_viewerModel.StackLocationProvider.FindSeedLocation(location);
                if (seedPos.HasValue)
                    posInStack = seedPos.Value.Location;
            }

            // Drawing rule for UpdateObjectSettings: 30 for sphere modes, 10 for markers. It is
            // applied on this press, before a Dynamic sphere is committed.
            byte drawingRuleId = 30;
            switch(m_model.Mode)
            {
            case DropMode.Fixed:
                CreateFixedSphere(posInStack);
                break;
            case DropMode.Marker:
                drawingRuleId = 10;
                long markerId = ObjectGeometryBuilder.DropMarker(m_viewerModel, posInStack, m_model.TagsToAdd);
                if (markerId != -1)
                {
                    m_viewerModel.getViewSelection().Set(markerId);
                }
                break;
            // Starts the drag: picking is repeated at the press location to fix the resize anchor,
            // and the preview, created at the minimum size, is added to the scene.
            case DropMode.Dynamic:
				m_viewerModel.InternalModel.StartInteractiveOperation();
                m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents);
                m_mouseDownLocation = location;
                m_mousedownPickingResult = m_viewerModel.Controller.getPickingInfo(m_mouseDownLocation.X, m_mouseDownLocation.Y);
				m_sphereSpanMode = true;
                m_currentDynamicSphere = CreateSphere(posInStack, MinSphereSize, "Dynamic Sphere");
                m_viewerModel.InternalModel.SceneGeometry.Add(m_currentDynamicSphere.GeometricRepresentation, calnera.eve.UsageHint.Combine);
                m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.Surpressed);
                break;
            }
            ObjectSettingsHelper.UpdateObjectSettings(m_viewerModel, drawingRuleId);
		}

        public override void handleMouseUp(Point location, MouseButtons button)
        {
            base.handleMouseUp(location, button);
            // Only a left release can end a drag.
            if (button != MouseButtons.Left)
                return;

            if (m_sphereSpanMode)
            {
                m_sphereSpanMode = false;
                m_viewerModel.InternalModel.SceneGeometry.Remove(m_currentDynamicSphere.GeometricRepresentation, calnera.eve.UsageHint.Combine);

                // The position is in clipping-region coordinates and is truncated; the scaling
                // components are rounded up and become the three radii for CreateSegmentObject,
                // which adds the region origin.
                int x = (int)m_currentDynamicSphere.GeometricRepresentation.Position.X;
                int y = (int)m_currentDynamicSphere.GeometricRepresentation.Position.Y;
                int z = (int)m_currentDynamicSphere.GeometricRepresentation.Position.Z;
                Vector3 scaling = m_currentDynamicSphere.GeometricRepresentation.Scaling;
                CreateSegmentObject(x, y, z, (int)Math.Ceiling(scaling.X), (int)Math.Ceiling(scaling.Y), (int)Math.Ceiling(scaling.Z));

                m_currentDynamicSphere = null;
                m_viewerModel.InternalModel.EndInteractiveOperation();
                m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents);
            }
        }

        public override void handleMouseMove(Point newLoc)
        {
            // During a drag the base never sees mouse moves, so the view stays still while the
            // sphere is sized.
            if (!m_sphereSpanMode)
            {
                base.handleMouseMove(newLoc);
            }
            if (m_sphereSpanMode)
            {
                var pickingResult = m_mousedownPickingResult;

                // Each image-plane point, taken as a vector from the camera, gives a view ray once
                // normalised.
                SharpDX.Vector3 imagePlaneIntersectionA = m_viewerModel.InternalModel.RenderSettings.Camera.CalculateImageplaneIntersection(m_mouseDownLocation, m_viewerModel.InternalModel.RenderSettings);
                SharpDX.Vector3 imagePlaneIntersectionB = m_viewerModel.InternalModel.RenderSettings.Camera.CalculateImageplaneIntersection(newLoc, m_viewerModel.InternalModel.RenderSettings);

                // Project both points on a plane at the sphere center parallel to the image plane.

                SharpDX.Vector3 imagePlaneNormal = SharpDX.Vector3.Normalize((SharpDX.Vector3)imagePlaneIntersectionA);
                SharpDX.Vector3 imagePlaneProjectPos = SharpDX.Vector3.Normalize((SharpDX.Vector3)imagePlaneIntersectionB);

                // The anchor is placed along ray A at the nearer hit distance recorded at
                // mouse-down.
                float dataOrGeoDist = Math.Min(pickingResult.DataDistance, pickingResult.GeoDistance);
                Vector3 mouseDownPoint = imagePlaneIntersectionA + imagePlaneNormal * dataOrGeoDist;

                Vector3 projectionDir = new Vector3(0, 0, 1);

                // Distance along ray B to the plane through the anchor with normal z: the z
                // difference over ray B's z component.
                float projectedDistance = Vector3.Dot(mouseDownPoint - imagePlaneIntersectionB, projectionDir) / Vector3.Dot(imagePlaneProjectPos, projectionDir);
                Vector3 projectedPoint = imagePlaneIntersectionB + imagePlaneProjectPos * projectedDistance;

                Vector3 volumeSize = new Vector3((float)m_viewerModel.ClippingRegion.SizeX, (float)m_viewerModel.ClippingRegion.SizeY, (float)m_viewerModel.ClippingRegion.SizeZ);

                // The radius is the anchor-to-projection distance, raised to at least
                // MinSphereSize over the length of the region size vector; for a 200 by 200 by 100
                // region that length is 300, giving a floor of 0.01.
                float minimumSphereSize = Math.Max(MinSphereSize / volumeSize.Length(), (mouseDownPoint - projectedPoint).Length());

                SharpDX.Vector3 volumeDimension = m_viewerModel.InternalModel.RenderSettings.GetVolumeDimension();
                SharpDX.Vector3 voxelScaling = m_viewerModel.InternalModel.RenderSettings.GetVoxelScaling();
                // Divided per axis by voxel scaling times volume dimension, then multiplied by the
                // region size, so a non-cubic volume gets different scaling per axis.
                var sphereParamScaling = minimumSphereSize / (voxelScaling * volumeDimension);

                m_currentDynamicSphere.GeometricRepresentation.Scaling = sphereParamScaling * volumeSize;
                m_viewerModel.InternalModel.SceneGeometry.SetPropsDirty(calnera.eve.UsageHint.Combine);

                m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.GeometryContents);
            }
        }

        /// <summary>
        /// Builds a sphere of FixedSphereSize at posInStack, a normalised stack position that is
        /// multiplied by the first volume source's size to give the voxel centre.
        /// </summary>
        private void CreateFixedSphere(Vector3 posInStack)
        {
            calnera.eve.model.VolumeProperties volProps = m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties;
            int centerX = (int)(posInStack.X * volProps.SizeX);
            int centerY = (int)(posInStack.Y * volProps.SizeY);
            int centerZ = (int)(posInStack.Z * volProps.SizeZ);

            double pixelSizeX = calnera.units.Length.Micrometers(m_viewerModel.getScope().PixelSize.X).Value;
            double pixelSizeY = calnera.units.Length.Micrometers(m_viewerModel.getScope().PixelSize.Y).Value;
            double pixelSizeZ = calnera.units.Length.Micrometers(m_viewerModel.getScope().PixelSize.Z).Value;

            // Check fixed pixel size
           if (m_model.FixedSphereSize < m_model.MinDiameter ||
               m_model.FixedSphereSize > m_model.MaxDiameter)
               return;

            // A size below MinDiameter or above MaxDiameter has already returned with nothing
            // created. Each radius is half the diameter in pixels, rounded up: a size value of 8
            // with a pixel size value of 0.5 gives 8.
            int radiusX = (int)Math.Ceiling(m_model.FixedSphereSize.Value / pixelSizeX * 0.5);
            int radiusY = (int)Math.Ceiling(m_model.FixedSphereSize.Value / pixelSizeY * 0.5);
            int radiusZ = (int)Math.Ceiling(m_model.FixedSphereSize.Value / pixelSizeZ * 0.5);

            CreateSegmentObject(centerX, centerY, centerZ, radiusX, radiusY, radiusZ);
        }

        /// <summary>
        /// Stacks one polygon per z slice, from z - radiusZ to z + radiusZ - 1 and shifted by the
        /// clipping-region origin, into a single CreateSegmentCommand; a radiusZ of 2 gives four
        /// slices.
        /// </summary>
        private void CreateSegmentObject(int x, int y, int z, int sphereRadiusX, int sphereRadiusY, int sphereRadiusZ)
        {
            var geoSet = new List<calnera.objectstore.geometry.Geometry>();
            int oX = m_viewerModel.ClippingRegion.X;
            int oY = m_viewerModel.ClippingRegion.Y;
            int oZ = m_viewerModel.ClippingRegion.Z;

            // Scales each contour in y by radiusY / radiusX, e.g. radii 6 and 3 give 0.5.
            double sphereRadiusDiff = (double)sphereRadiusY / (double)sphereRadiusX;

            // Create segments
            for (int z2 = -sphereRadiusZ; z2 < sphereRadiusZ; z2++)
            {
                int curZ = z + z2 + oZ;
                var poly = new Polygon();
                poly.Contour = new List<Point2D>();

                double z2Abs = (Math.Abs(z2));
                double z2RadiusZ = sphereRadiusZ;

                // Slice radius follows radiusX * sqrt(rz² - z2²) / rz; with rz = 2 and radiusX = 6
                // the four slices get 0, about 5.2, 6 and about 5.2.
                float segmentRadiusX = (float)(sphereRadiusX * Math.Sqrt(z2RadiusZ * z2RadiusZ - z2Abs * z2Abs) / z2RadiusZ);
                // Zero only at z2 = -radiusZ, where the slice collapses to a single centre point.
                if (segmentRadiusX == 0)
                {
                    poly.Contour.Add(new Point2D(x + oX, y + oY));
                    geoSet.Add(new PolygonGeometry(poly, curZ));
                }
                else
                {
                    for (int i = 0; i < SphereSegments; i++)
                    {
                        // Fifty points in 7.2 degree steps, starting at the top of the slice.
                        float angleX = (float)(i / (float)SphereSegments) * 360 * (float)(Math.PI / 180);
                        float xo = (float)Math.Sin(angleX) * segmentRadiusX;
                        float yo = (float)Math.Cos(angleX) * segmentRadiusX;
                        poly.Contour.Add(new Point2D(x + xo + oX, (y - yo * sphereRadiusDiff + oY)));
                    }
                    geoSet.Add(new PolygonGeometry(poly, curZ));
                }
            }

            // UseAnalysis selects both the store that supplies the scope id and the store the
            // command writes to.
            bool useAnalysis = m_viewerModel.ObjectSettings.UseAnalysis;
            calnera.objectstore.ScopeID scopeId = m_viewerModel.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(m_viewerModel.getScope());
            int tick = (int)m_viewerModel.getTick();

            CreateSegmentCommand createCommand = new CreateSegmentCommand(m_viewerModel.getDocument(), geoSet, tick);
            createCommand.FilterTags = ObjectGeometryBuilder.GetFilterTags(m_viewerModel, m_model.TagsToAdd);
            createCommand.SetScope(scopeId);
            createCommand.UseAnalysisStore = useAnalysis;

            // On success the created object becomes the view selection.
            if (Browser.ExecuteCommand(createCommand))
            {
                m_viewerModel.getViewSelection().Set(createCommand.CreatedObjectId);
            }
        }

		/// <summary>
		/// Preview sphere: a unit mesh of 18 by 9 segments set to the Edge geometry type, placed at
		/// the stack position times the region size.
		/// </summary>
		private EveGeometryObject CreateSphere(SharpDX.Vector3 positionInStack, float radius, string name)
		{
            var instance = new calnera.eve.GeometryInstance(calnera.eve.GeometryProvider.ProvideSphere(1, 18, 9), calnera.eve.UsageHint.Combine);
            instance.GeometryReference.GeometryType = calnera.eve.Rendering.Geometry.GeometryType.Edge;

            Vector3 volumeSize = new Vector3((float)m_viewerModel.ClippingRegion.SizeX, (float)m_viewerModel.ClippingRegion.SizeY, (float)m_viewerModel.ClippingRegion.SizeZ);
            // The larger of MinSphereSize and radius is divided by the length of the region size
            // vector; when called with MinSphereSize this gives 3 over that length.
            float minimumSphereSize = Math.Max(MinSphereSize, radius) / volumeSize.Length();
            // Clamped sphere
            SharpDX.Vector3 volumeDimension = m_viewerModel.InternalModel.RenderSettings.GetVolumeDimension();
            SharpDX.Vector3 voxelScaling = m_viewerModel.InternalModel.RenderSettings.GetVoxelScaling();
            var sphereParamScaling = minimumSphereSize / (voxelScaling * volumeDimension);

            instance.Visible = true;
            instance.SurfaceColor = new SharpDX.Color3(1f, 1f, 0f);
            instance.Position = positionInStack * volumeSize;
            instance.Scaling = sphereParamScaling * volumeSize;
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
