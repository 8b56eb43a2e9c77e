/*
 * Lets the user drag a rectangle in the viewer and turns it into a region object. A press starts
 * the drag from a point aligned to the pixel center, and each move resizes a preview figure on the
 * feedback layer. The release maps the rectangle into the stack and runs a CreateRegionCommand on
 * that location's plane and time point. The preview belongs to whichever feedback layer is current
 * and is recreated whenever that layer changes.
 */
using calnera.objectstore;
using calnera.objectstore.commands;
using Drawing = System.Drawing;
using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore.features;

namespace calnera.objectstoreui.tools
{
    class DropObjectToolRegion : AbstractDropTool
    {
        private enum ToolMode
        {
            None = 0,
            Started,
            Finished,
            Edit
        }

        /// <summary>
        /// Only None and Started are used by the handlers below: a press moves None to Started, and
        /// a left release returns to None.
        /// </summary>
        private ToolMode m_mode = ToolMode.None;
        RectangleAnnotationFigure m_previewFigure = null;

        Drawing.Point m_mouseDownPos;

        public DropObjectToolRegion(DropObjectModel model) : base(model)
        {
        }

        /// <summary>
        /// Removes the preview from the old layer before dropping it, then adds a fresh, initially
        /// hidden preview to the new layer, so the figure never sits on two layers.
        /// </summary>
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
            if (m_mode == ToolMode.None)
            {
                // Only a single left click begins a drag; double clicks, other buttons and any
                // press while a drag is under way are ignored.
                if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks == 1)
                {
                    m_mode = ToolMode.Started;
                    m_mouseDownPos = Transformation.AlignToPixelCenter(e.Location);
                    if (m_previewFigure != null) m_previewFigure.Visible = true;
                }
            }
        }

        private RectangleAnnotationFigure CreatePreviewFigure()
        {
            var previewFigure = new RegionPreviewFigure();
            return (previewFigure);
        }


        protected override void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_mode == ToolMode.Started && m_previewFigure != null)
            {
                m_previewFigure.SetBounds(m_mouseDownPos, Transformation.AlignToPixelCenter(e.Location));
                m_feedbackLayer?.update();
            }
        }

        protected override void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Drawing.Point end = Transformation.AlignToPixelCenter(e.Location);
            // A release of another button, or a left release with no drag started, leaves the mode
            // and the preview unchanged.
            if (m_mode == ToolMode.Started && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                CreateRegion(m_mouseDownPos, end);
                m_mode = ToolMode.None;
                if (m_previewFigure != null)
                {
                    m_previewFigure.Visible = false;
                    m_feedbackLayer?.update();
                }
            }
        }

        private void CreateRegion(Drawing.Point p1, Drawing.Point p2)
        {
            var smv = m_viewerContext?.getStackViewModel();
            if (smv == null)
                return;

            // FromLTRB keeps the drag direction, so a drag from (50,40) back to (10,20) gives
            // width -40 and height -20 until RectUtil.Normalize runs.
            Drawing.Rectangle areaRect = Drawing.Rectangle.FromLTRB(p1.X, p1.Y, p2.X, p2.Y);
            RectUtil.Normalize(ref areaRect);
            ImageStackLocation pos = smv.TransformViewerRectangle(areaRect);

            // An invalid location ends the action without a command; the caller still hides the
            // preview afterwards.
            if (pos.IsInvalid)
            {
                return;
            }

            int plane = (int)pos.Plane;
            int timePoint = (int)pos.Tick;
            bool useAnalysis = smv.ObjectSettings.UseAnalysis;
            ScopeID scopeId = m_viewerContext.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(smv.getScope());

            var command = new CreateRegionCommand(m_viewerContext.getDocument(), pos.Bounds, plane, timePoint);
            command.SetScope(scopeId);
            command.FilterTags = getFilterTags();
            command.UseAnalysisStore = useAnalysis;

            // OnObjectCreated is reached only when the command executes successfully.
            if (Browser.ExecuteCommand(command))
                OnObjectCreated(command.CreatedObjectId, 20);
        }
    }
}
