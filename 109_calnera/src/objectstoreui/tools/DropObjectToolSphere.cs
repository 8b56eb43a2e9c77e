/*
 * Lets the user drag a box in one plane and builds a sphere-like object from it as a stack of
 * elliptic masks across neighboring planes. The drag follows the same press, move and release flow
 * as the region tool, with an ellipse preview. On release the box is mapped into the image stack
 * and SphereBuilder supplies per-plane bounds. One RegionMaskGeometry for each plane inside the
 * stack then goes into a CreateSegmentCommand at the current time point.
 */
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using Drawing = System.Drawing;
using calnera.browser;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using System.Collections.Generic;
using calnera.objectstore.features;
using calnera.objectstore.figures;

namespace calnera.objectstoreui.tools
{
    class DropObjectToolSphere : AbstractDropTool
    {
        private enum SphereToolMode
        {
            None = 0,
            MouseDown
        }

        /// <summary>
        /// MouseDown is set by a single left click and cleared by a left release; there are no
        /// other transitions.
        /// </summary>
        private SphereToolMode m_mode = SphereToolMode.None;

        EllipsePreviewFigure m_previewFigure = null;

        Drawing.Point m_mouseDownPos;

        public DropObjectToolSphere(DropObjectModel model) : base(model)
        {
        }

        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);

            if (oldLayer != null && m_previewFigure != null)
            {
                oldLayer.remove(m_previewFigure);
                oldLayer.update();
            }
            m_previewFigure = null;

            if (newLayer != null)
            {
                m_previewFigure = CreatePreviewFigure();
                newLayer.add(m_previewFigure);
            }
        }

        protected override void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_mode == SphereToolMode.None)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks == 1)
                {
                    m_mode = SphereToolMode.MouseDown;
                    m_mouseDownPos = Transformation.AlignToPixelCenter(e.Location);
                    if (m_previewFigure != null) m_previewFigure.Visible = true;
                }
            }
        }

        /// <summary>
        /// The preview copies the current selection colors when it is created, so a later change to
        /// ObjectToolsFigureStyle.Current shows only after the feedback layer changes.
        /// </summary>
        private EllipsePreviewFigure CreatePreviewFigure()
        {
            var previewFigure = new EllipsePreviewFigure
            {
                ForegroundColor = ObjectToolsFigureStyle.Current.SelectionOutlineColor,
                BackgroundColor = ObjectToolsFigureStyle.Current.SelectionFillColor,
                LineWidth = 2f,
            };

            return previewFigure;
        }


        protected override void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_mode == SphereToolMode.MouseDown && m_previewFigure != null)
            {
                m_previewFigure.SetBounds(m_mouseDownPos, Transformation.AlignToPixelCenter(e.Location));
                m_feedbackLayer?.update();
            }
        }

        protected override void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Drawing.Point end = Transformation.AlignToPixelCenter(e.Location);
            if (m_mode == SphereToolMode.MouseDown && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                CreateSphere(m_mouseDownPos, end);
                m_mode = SphereToolMode.None;
                if (m_previewFigure != null)
                {
                    m_previewFigure.Visible = false;
                    m_feedbackLayer?.update();
                }
            }
        }

        private void CreateSphere(Drawing.Point p1, Drawing.Point p2)
        {
            var smv = m_viewerContext?.getStackViewModel();
            if (smv == null)
                return;

            Drawing.Rectangle areaRect = Drawing.Rectangle.FromLTRB(p1.X, p1.Y, p2.X, p2.Y);
            RectUtil.Normalize(ref areaRect);
            ImageStackLocation pos = smv.TransformViewerRectangle(areaRect);

            // A box that is flat in either direction produces no object at all.
            if (pos.IsInvalid || pos.Bounds.Width == 0 || pos.Bounds.Height == 0)
            {
                return;
            }

            var img = pos.Image;
            PixelSize pixelSize = img.PixelSize;

            int timePoint = (int)pos.Tick;
            int plane = (int)pos.Plane;
            // Highest valid plane index for this time point; any plane outside 0..maxPlaneIndex
            // gets no mask.
            int maxPlaneIndex = pos.Image.GetSizeZ(timePoint) - 1;

            var sphereBuilder = new SphereBuilder(pos.Bounds, plane, pixelSize);
            // The loop walks outward from the clicked plane one offset at a time, up to RadiusZ
            // planes on each side.
            int maxPlane = sphereBuilder.RadiusZ;
            List<Geometry> geometryList = [];
            // Example with plane 2, five planes (maxPlaneIndex 4) and RadiusZ 3. Offset 0 adds
            // plane 2, offset 1 adds 1 and 3, and offset 2 adds 0 and 4. Offset 3 gives -1 and 5,
            // both outside, so the loop breaks.
            for (int planeOffset = 0; planeOffset <= maxPlane; planeOffset++)
            {
                var planeIndex1 = plane - planeOffset;
                var planeIndex2 = plane + planeOffset;

                // The loop stops only when both sides are out of range; while one side is still
                // inside, that side keeps receiving masks.
                if (planeIndex1 < 0 && planeIndex2 > maxPlaneIndex)
                    break;

                var planeBounds = sphereBuilder.GetPlaneBounds(planeIndex1);
                // needed also be used for the second bounds, because the first one might have been outside the background bounds
                var mask = EllipseRegionMaskBuilder.GetRegionMask(planeBounds, 0.0);

                if (planeOffset == 0)
                {
                    // zero offset => same for both the same plane
                    var geometry = new RegionMaskGeometry(mask, plane);
                    geometryList.Add(geometry);
                }
                else
                {
                    // Each side is added only while it lies within 0..maxPlaneIndex, so near the
                    // edges of the stack the sphere is cut off on one side.
                    if (planeIndex1 >= 0)
                    {
                        var geometry = new RegionMaskGeometry(mask, planeIndex1);
                        geometryList.Add(geometry);
                    }
                    if (planeIndex2 <= maxPlaneIndex)
                    {
                        var geometry = new RegionMaskGeometry(mask, planeIndex2);
                        geometryList.Add(geometry);
                    }
                }
            }
            bool useAnalysis = smv.ObjectSettings.UseAnalysis;
            // The scope comes from the image at the drop location, unlike the region tool, which
            // asks the viewer for its scope.
            ScopeID scopeId = m_viewerContext.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(img);

            var command = new CreateSegmentCommand(m_viewerContext.getDocument(), geometryList, timePoint);
            command.SetScope(scopeId);
            command.FilterTags = getFilterTags();
            command.Name = "Sphere";
            command.UseAnalysisStore = useAnalysis;

            // The created object is announced only after the command executes successfully.
            if (Browser.ExecuteCommand(command))
                OnObjectCreated(command.CreatedObjectId, 30);
        }
    }
}
