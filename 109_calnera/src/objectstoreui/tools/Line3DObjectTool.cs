/*
 * Collects a 3D polyline point by point across planes and turns it into a line object for a single
 * time point. Each left press adds a view point to the preview, and dragging replaces a trailing
 * rubber-band point. The release stores the press point in the model as stack coordinates on the
 * current plane, plus the drag end if the mouse moved far enough, and the preview is then rebuilt
 * from the model. CreateLine3D uses the frame and scope captured by rememberWorkingFrame. A change
 * of frame, scope or viewer type, or a closing document, offers to finish or discard pending
 * points, while a document change discards them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.figures;
using Drawing = System.Drawing;

namespace calnera.objectstoreui.tools
{
    class Line3DObjectTool : AbstractDropTool
    {
        private enum ToolMode
        {
            None = 0,
            MouseDown,
            Started,
            Finished
        }

        /// <summary>
        /// None and Started both accept a new press, and MouseDown lasts from press to release;
        /// Started means points exist and more may follow.
        /// </summary>
        private ToolMode m_mode = ToolMode.None;

        Drawing.Point m_mouseDownPos;

        /// <summary>
        /// Frame and scope the collected points belong to, recaptured after each layer or context
        /// change so that a later finish still uses them.
        /// </summary>
        private int m_workingFrame;
        private IImage5D? m_workingScope;

        PolylineAnnotationFigure m_previewFigure = null;
        /// <summary>
        /// Minimum drag in view pixels, along X or Y, for the release point to become a second
        /// model point.
        /// </summary>
        private const int dragMinDelta = 10;

        public Line3DObjectTool(DropObjectModel model) : base(model)
        {
        }

        /// <summary>
        /// Switching layers discards any unfinished points before the preview figure moves, then
        /// recaptures the frame and scope.
        /// </summary>
        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);

            ClearPreview();

            if (oldLayer != null && m_previewFigure != null)
            {
                oldLayer.remove(m_previewFigure);
                oldLayer.update();
            }
            m_previewFigure = null;
            m_mode = ToolMode.None;

            if (newLayer != null)
            {
                m_previewFigure = CreatePreviewFigure();
                newLayer.add(m_previewFigure);
            }

            rememberWorkingFrame();
        }

        void rememberWorkingFrame()
        {
            var smv = m_viewerContext?.getStackViewModel();
            m_workingFrame = (int)(smv?.getTick() ?? 0);
            m_workingScope = smv?.getScope();
        }

        protected override void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Presses are also accepted in Started, so each new click extends the same polyline.
            if (m_mode == ToolMode.None || m_mode == ToolMode.Started)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks == 1)
                {
                    m_mode = ToolMode.MouseDown;

                    m_mouseDownPos = Transformation.AlignToPixelCenter(e.Location);

                    addFigurePoint(m_mouseDownPos);

                    m_feedbackLayer?.update();
                }
            }
        }

        protected override void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_mode == ToolMode.MouseDown && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // After the first move, the last preview point is the previous drag position
                // rather than the press point, so it is dropped before the new one is added. The
                // press point itself stays because it equals m_mouseDownPos.
                if (m_previewFigure.Points.Length > 1)
                {
                    var lastPoint = m_previewFigure.Points[^1];
                    if (m_mouseDownPos.X != lastPoint.X || m_mouseDownPos.Y != lastPoint.Y)
                    {
                        m_previewFigure.Points = m_previewFigure.Points.Take(m_previewFigure.Points.Count() - 1).ToArray();
                    }
                }

                addFigurePoint(Transformation.AlignToPixelCenter(e.Location));

                m_feedbackLayer?.update();
            }
        }

        protected override void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_mode == ToolMode.MouseDown && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var smv = m_viewerContext?.getStackViewModel();
                if (smv == null)
                    return;

                // The press point is always stored. ToStack converts it from view to stack
                // coordinates, and Z is the plane shown now.
                var pos = Transformation.ToStack([m_mouseDownPos])[0];
                m_model.Points.Add(new Point3D(pos.X, pos.Y, (int)smv.getPlane()));

                // only add if the drag "end point" is different
                var end = Transformation.AlignToPixelCenter(e.Location);

                // Example: a press at (100,100) and a release at (105,108) differ by less than 10
                // on both axes, so only the press point is stored; a release at (112,100) adds a
                // second point.
                if (Math.Abs(m_mouseDownPos.X - end.X) >= dragMinDelta ||
                 Math.Abs(m_mouseDownPos.Y - end.Y) >= dragMinDelta)
                {
                    pos = Transformation.ToStack([end])[0];
                    m_model.Points.Add(new Point3D(pos.X, pos.Y, (int)smv.getPlane()));
                }

                // Rebuilds the preview from the model, replacing the raw drag points collected
                // during the move.
                updatePreviewFigure();
                m_feedbackLayer?.update();

                m_mode = ToolMode.Started;
            }
        }

        /// <summary>
        /// Appends the point to the preview and marks its index as forced-drawn. The Contains check
        /// prevents duplicate indices when a drag end is replaced at the same index.
        /// </summary>
        private void addFigurePoint(Drawing.Point p)
        {
            var pointList = m_previewFigure.Points.ToList();
            pointList.Add(p);
            m_previewFigure.Points = pointList.ToArray();

            // mark point forced to draw
            int pointIndex = pointList.Count - 1; // last added
            if (m_previewFigure.ForcedDrawPointIndices == null ||
                  !m_previewFigure.ForcedDrawPointIndices.Contains(pointIndex))
            {
                List<int> forcedPointIndices = [];
                if (m_previewFigure.ForcedDrawPointIndices != null)
                    forcedPointIndices.AddRange(m_previewFigure.ForcedDrawPointIndices);
                forcedPointIndices.Add(pointIndex);
                m_previewFigure.ForcedDrawPointIndices = forcedPointIndices.ToArray();
            }
        }

        /// <summary>
        /// updates the preview figure visual feedback according to the current model
        /// </summary>
        private void updatePreviewFigure()
        {
            if (m_previewFigure == null)
                return;

            // Plane 0 is assumed when there is no stack view model.
            int currentPlane = 0;
            StackViewModel? smv = m_viewerContext?.getStackViewModel();
            if (smv != null)
            {
                currentPlane = (int)smv.getPlane();
            }

            var points = new List<Drawing.Point>(m_model.Points.Count);
            List<int> indicesForced = new(m_model.Points.Count);
            // Zoom is passed to Transform.ToView as true when either axis is magnified above 1.
            bool zoom = smv != null && (smv.ZoomFactorX > 1.0 || smv.ZoomFactorY > 1.0);
            int index = 0;
            foreach (Point3D p in m_model.Points)
            {
                var p2 = Transform.ToView(new Drawing.Point(p.X, p.Y), Transformation, zoom);
                points.Add((Drawing.Point)p2);
                // Only points whose Z equals the current plane go into the forced list; points on
                // other planes are left out of it.
                if (p.Z == currentPlane) indicesForced.Add(index);
                index++;
            }
            m_previewFigure.Points = points.ToArray();
            m_previewFigure.ForcedDrawPointIndices = indicesForced.ToArray();
        }

        private PolylineAnnotationFigure CreatePreviewFigure()
        {
            // Also stores the figure in m_previewFigure before returning it; this preview is open
            // and unfilled, unlike the region previews.
            m_previewFigure = new PolylineAnnotationFigure(0)
            {
                ForegroundColor = ObjectToolsFigureStyle.Current.SelectionOutlineColor,
                ForcedPointColor = Drawing.Color.FromArgb(255, 253, 216, 56),
                LineWidth = 2.0f,
                Fill = false,
                Closed = false,
            };

            return m_previewFigure;
        }

        /// <summary>
        /// Discards the model points, refreshes the preview from the cleared model and returns to
        /// None without creating anything.
        /// </summary>
        private void ClearPreview()
        {
            m_model.Points = null;

            updatePreviewFigure();
            m_feedbackLayer?.update();
            m_mode = ToolMode.None;
        }

        /// <summary>
        /// Whatever prompt or cancel runs first, rememberWorkingFrame runs last, so a finish
        /// triggered here still uses the frame and scope from before the change.
        /// </summary>
        public override void OnViewerContextModified(ViewerContextChange change)
        {
            switch (change)
            {
                case ViewerContextChange.Document:
                    Cancel();
                    break;
                case ViewerContextChange.DocumentClosing:
                case ViewerContextChange.Frame:
                case ViewerContextChange.Scope:
                case ViewerContextChange.ViewerType:
                    if (m_model.Points.Count != 0)
                    {
                        ConfirmFinish();
                    }
                    break;
            }

            rememberWorkingFrame();
            updatePreviewFigure();
            m_feedbackLayer?.update();
        }

        internal void CreateLine3D()
        {
            StackViewModel? smv = m_viewerContext.getStackViewModel();
            if (smv == null)
                return;

            bool useAnalysis = smv.ObjectSettings.UseAnalysis;
            ScopeID scopeId = m_viewerContext.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(m_workingScope);

            // The points are copied because ClearPreview below resets the model.
            var points = new List<Point3D>(m_model.Points);
            var command = new CreateLine3DCommand(m_viewerContext.getDocument(), points, m_workingFrame);
            command.SetScope(scopeId);
            command.FilterTags = getFilterTags();
            command.UseAnalysisStore = useAnalysis;

            if (Browser.ExecuteCommand(command))
                OnObjectCreated(command.CreatedObjectId, 90);

            // The preview is cleared whether or not the command succeeded.
            ClearPreview();
        }

        internal void Cancel()
        {
            ClearPreview();
        }

        private void ConfirmFinish()
        {
            const string ButtonTextYes = "Finish";
            const string ButtonTextNo = "Discard";

            var messageBox = new BrowserControls.MessageBox
            {
                ButtonTextYes = ButtonTextYes,
                ButtonTextNo = ButtonTextNo,
                MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.YesNo,
                MainInstruction = $"Finish 3D Polyline first or discard set points?",
                Message =
                    "A 3D Polyline is valid for a single time point only.\n" +
                    "Do you want to keep and finish the 3D Polyline first or discard the set points so far?",
                Text = "Unfinished 3D Polyline",
                MessageIcon = System.Windows.Forms.MessageBoxIcon.Question
            };

            // Yes finishes the line with the stored points; every other result, including closing
            // the dialog, discards them.
            messageBox.ShowDialog();
            if (messageBox.DialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                CreateLine3D();
            }
            else
            {
                Cancel();
            }
        }
    }
}
