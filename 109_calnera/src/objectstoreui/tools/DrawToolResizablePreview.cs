using System;
using calnera.browser.drawing;
using calnera.objectstore.figures;

namespace calnera.objectstoreui.tools
{
	internal abstract class DrawToolResizablePreview<T> : DrawToolSelect where T : calnera.browser.drawing.ObjectFigure, IRegionMaskProvider
	{
        private System.Drawing.Point m_mouseDownPos;

        private enum ToolMode { None, Started, Finished, Edit }
        private ToolMode m_mode = ToolMode.None;

        private T m_previewFigure;
        private ObjectMouseCursor m_editMode;

        protected abstract void SetPoint(System.Drawing.Point previousPoint, System.Drawing.Point newPoint);
        protected abstract T CreatePreviewFigure();

        public DrawToolResizablePreview(DrawToolModel model) : base(model)
        { }

        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);

            if (oldLayer != null && m_previewFigure != null)
            {
                oldLayer.remove(m_previewFigure);
                oldLayer.update();
            }

            m_previewFigure = null;
        }

        protected override void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (m_mode == ToolMode.None) SelectModeEnabled = ShiftKeyPressed;
            base.OnKeyDown(sender, e);
        }

        protected override void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (m_mode == ToolMode.None) SelectModeEnabled = ShiftKeyPressed;
            base.OnKeyUp(sender, e);
        }

        protected override void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SelectModeEnabled = ShiftKeyPressed;
            if (SelectModeEnabled)
            {
                base.OnMouseDown(sender, e);
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (e.Clicks == 1)
                {
                    if (m_mode == ToolMode.Finished)
                    {
                        var figure = FindFigure(e.Location);
                        if (figure != null && figure.Type != FigureType.BufferImage) // do not edit image templates !
                        {
                            EditFigure = figure;
                            base.OnMouseDown(sender, e);
                            return;
                        }
                        else
                        {
                            if (m_editMode == ObjectMouseCursor.Outside || m_previewFigure == null) // no edit mode
                            {
                                SubmitPreviewFigure();
                                m_mode = ToolMode.None;
                            }
                            else // start edit mode
                            {
                                m_mode = ToolMode.Edit;
                                m_mouseDownPos = e.Location;
                            }
                        }
                    }

                    if (m_mode == ToolMode.None)
                    {
                        m_mode = ToolMode.Started;
                        m_mouseDownPos = e.Location;

                        RemovePlaneFigures(FigureType.Proposal); // remove proposal before starting new drawing

                        SetPreviewFigure(CreatePreviewFigure());
                    }
                }
            }
        }

        protected override void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_previewFigure == null)
            {
                SelectModeEnabled = ShiftKeyPressed;
                if (SelectModeEnabled)
                    base.OnMouseMove(sender, e);
            }
            else if (m_mode == ToolMode.Started)
            {
                SetPoint(m_mouseDownPos, e.Location);
                m_feedbackLayer.update();
            }
            else if (m_mode == ToolMode.Edit && e.Button == System.Windows.Forms.MouseButtons.Left)  // we are still in edit mode (mouse button down) 
            {
                // determine the resizing amount in image coordinates
                int dx = e.Location.X - m_mouseDownPos.X;
                int dy = e.Location.Y - m_mouseDownPos.Y;
                m_mouseDownPos = e.Location;

                if (m_editMode == ObjectMouseCursor.Inside)
                {
                    m_previewFigure.translate(dx, dy); // move the figure
                }
                else
                {
                    System.Drawing.Rectangle r = ResizeRect(m_previewFigure.ObjectBounds, m_editMode, dx, dy);
                    m_previewFigure.Resize(r);
                }
                m_feedbackLayer.update();
            }
            else if (m_mode == ToolMode.Finished && e.Button == System.Windows.Forms.MouseButtons.None)
            {
                // determine moving  mode
                m_editMode = m_previewFigure.getMouseCursor(e.Location);
                switch (m_editMode)
                {
                    case ObjectMouseCursor.Inside: SetToolCursor(System.Windows.Forms.Cursors.SizeAll); break;
                    case ObjectMouseCursor.LowerLeft: case ObjectMouseCursor.UpperRight: SetToolCursor(System.Windows.Forms.Cursors.SizeNESW); break;
                    case ObjectMouseCursor.Bottom: case ObjectMouseCursor.Top: SetToolCursor(System.Windows.Forms.Cursors.SizeNS); break;
                    case ObjectMouseCursor.LowerRight: case ObjectMouseCursor.UpperLeft: SetToolCursor(System.Windows.Forms.Cursors.SizeNWSE); break;
                    case ObjectMouseCursor.Left: case ObjectMouseCursor.Right: SetToolCursor(System.Windows.Forms.Cursors.SizeWE); break;
                    default: SetDefaultToolCursor(); break;
                }
            }
        }

        protected override void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (SelectModeEnabled || e.Button == System.Windows.Forms.MouseButtons.Right) // right click triggers context menu
            {
                base.OnMouseUp(sender, e);
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (m_mode == ToolMode.Started)
                {
                    m_mode = ToolMode.Finished;
                    PreviewFigureFinished();
                }
                else if (m_mode == ToolMode.Edit) // > edit mode
                {
                    // changes are already applied during mouse move, so just go back to finished state
                    m_mode = ToolMode.Finished;

                    SetDefaultToolCursor();
                }
            }
        }

        protected override void TranslateEditFigure(int deltaX, int deltaY)
        {
            if (m_previewFigure != null)
            {
                m_previewFigure.translate(deltaX, deltaY);
                m_feedbackLayer.update();
            }
            else
            {
                base.TranslateEditFigure(deltaX, deltaY);
            }
        }

        private System.Drawing.Rectangle ResizeRect(System.Drawing.Rectangle rect, ObjectMouseCursor mode, int dx, int dy)
        {
            switch (mode)
            {
                case ObjectMouseCursor.Bottom: return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom + dy);
                case ObjectMouseCursor.LowerLeft: return System.Drawing.Rectangle.FromLTRB(rect.Left + dx, rect.Top, rect.Right, rect.Bottom + dy);
                case ObjectMouseCursor.LowerRight: return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right + dx, rect.Bottom + dy);
                case ObjectMouseCursor.Left: return System.Drawing.Rectangle.FromLTRB(rect.Left + dx, rect.Top, rect.Right, rect.Bottom);
                case ObjectMouseCursor.Right: return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right + dx, rect.Bottom);
                case ObjectMouseCursor.Top: return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top + dy, rect.Right, rect.Bottom);
                case ObjectMouseCursor.UpperLeft: return System.Drawing.Rectangle.FromLTRB(rect.Left + dx, rect.Top + dy, rect.Right, rect.Bottom);
                case ObjectMouseCursor.UpperRight: return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top + dy, rect.Right + dx, rect.Bottom);
            }
            return rect;
        }

        protected void SetPreviewFigure(T previewFigure)
        {
            RemovePreviewFigure();
            m_previewFigure = previewFigure;

            m_previewFigure.Visible = true;
            m_previewFigure.EditMode = ObjectEditMode.All;
            m_previewFigure.Selected = false;

            if (m_feedbackLayer != null)
            {
                m_feedbackLayer.add(m_previewFigure);
            }

            EditFigure = null; // no shape selected, yet
        }

        protected void RemovePreviewFigure()
        {
            if (m_previewFigure == null)
                return;

            if (m_feedbackLayer != null)
            {
                m_feedbackLayer.remove(m_previewFigure);
                m_feedbackLayer.update();
            }
            m_previewFigure = null;

            if (m_mode == ToolMode.Edit)
            {
                m_mode = ToolMode.Finished;
                SetDefaultToolCursor();
            }
        }

        protected void SubmitPreviewFigure()
        {
            if (m_previewFigure == null)
                return;

            EditFigure = null;

			AddToEditFigure(ConsiderContactHandling(m_previewFigure.GetRegionMask(Transformation)));

            // first thing before the real figure is set is to clear all wrongly drawn fluo-calculated shapes
            SimplifyPlaneFigures(m_previewFigure.Bounds);
            RemovePlaneFigures(FigureType.Calculated);
        }

        protected virtual void PreviewFigureFinished()
        {
            if (m_previewFigure != null)
            {
                // remove empty figures
                if (m_previewFigure.Size.IsEmpty)
                {
                    RemovePreviewFigure();
                }
                else
                {
                    m_previewFigure.Selected = true;

                    m_feedbackLayer?.update();
                }
            }
        }

        internal override bool IsShapeSelected()
        {
            if (m_previewFigure != null) return true;
            return base.IsShapeSelected();
        }

        internal override void DeleteSelectedFigure()
        {
            if (m_previewFigure != null)
            {
                RemovePreviewFigure();
            }
            else
            {
                base.DeleteSelectedFigure();
            }
        }

        internal override void ClearPlane(int plane)
        {
            if (plane == m_model.WorkingPlane)
            {
                RemovePreviewFigure();
            }
            base.ClearPlane(plane);
        }

        protected override void UpdatePlaneFigures(int plane)
        {
            m_editMode = ObjectMouseCursor.Outside;
            SetDefaultToolCursor();
            SubmitPreviewFigure();
            RemovePreviewFigure();

            base.UpdatePlaneFigures(plane);
        }

		public override void EditFinished()
		{
			base.EditFinished();
			RemovePreviewFigure();
			m_mode = ToolMode.None;
			SetDefaultToolCursor();
		}
	}
}
