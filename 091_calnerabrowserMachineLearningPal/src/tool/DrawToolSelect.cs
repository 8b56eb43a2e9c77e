/*
 * Lets the user move region-mask figures by dragging them with the left mouse button, or nudge the
 * edit figure with the arrow keys. A single left click records the start point and the figure
 * under it. Later moves with the button held translate that figure in steps and reset the start
 * point. Hovering switches the cursor to SizeAll over a figure. SelectModeEnabled gates mouse
 * handling, and toggling it refreshes the cursor from the last recorded mouse position.
 */
using calnera.browser.drawing;
using System;
using System.Drawing;
using System.Windows.Forms;
using Cursors = System.Windows.Forms.Cursors;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace calnera.browser.MachineLearningPalette.tool
{
    internal class DrawToolSelect : AbstractDrawTool
    {
        private Point m_lastMousePos;
        private Point m_mouseDownPos;
        private DrawToolFigure m_moveFigure;
        private bool m_selectModeEnabled = true;

        public DrawToolSelect(DrawToolModel model) : base(model) { }

        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);
        }

        protected virtual bool SelectModeEnabled
        {
            get => m_selectModeEnabled;
            set
            {
                if (value != m_selectModeEnabled)
                {
                    m_selectModeEnabled = value;
                    OnSelectModeChanged(m_selectModeEnabled);
                }
            }
        }

        private enum ToolMode
        {
            None,
            Move
        }

        protected virtual void OnSelectModeChanged(bool selectModeEnabled)
        {
            // Uses the position stored by OnMouseMove, so the cursor can be updated without a new
            // mouse event.
            if (selectModeEnabled && !m_lastMousePos.IsEmpty && FindFigure(m_lastMousePos) != null)
                SetToolCursor(Cursors.SizeAll);
            else
                SetDefaultToolCursor();
        }

        protected override void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!m_selectModeEnabled)
                return;

            // Double clicks and other buttons leave the previous m_moveFigure in place. The field
            // is null when no figure is under the cursor.
            if ((e.Button == System.Windows.Forms.MouseButtons.Left) && (e.Clicks == 1))
            {
                m_mouseDownPos = e.Location;
                m_moveFigure = FindFigure(e.Location);
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            // The position is recorded before the enable check, so OnSelectModeChanged has the
            // latest position even while select mode is off.
            m_lastMousePos = e.Location;

            if (!m_selectModeEnabled)
                return;

            // Hover cursor feedback runs only while no button is held and the model's Function is
            // not the default.
            if ((m_model.Function != default) && (e.Button == System.Windows.Forms.MouseButtons.None))
            {
                if (FindFigure(e.Location) != null)
                    SetToolCursor(Cursors.SizeAll);
                else
                    SetDefaultToolCursor();
            }

            if ((m_moveFigure != null) && (e.Button == System.Windows.Forms.MouseButtons.Left))
            {
                var dx = e.Location.X - m_mouseDownPos.X;
                var dy = e.Location.Y - m_mouseDownPos.Y;
                // The drag must exceed the zoom factor on either axis, which is more than one
                // stack pixel measured in view pixels. At ZoomX 4, a 3-pixel drag waits and a
                // 5-pixel drag moves. Resetting m_mouseDownPos makes each later delta relative to
                // the last step.
                if ((Math.Abs(dx) > Transform?.ZoomX) || (Math.Abs(dy) > Transform.ZoomY))
                {
                    m_mouseDownPos = e.Location;
                    m_moveFigure.translate(dx, dy);
                    // A moved figure becomes Normal, and an unselected one becomes the edit
                    // figure. The plane and the model are both marked dirty before the feedback
                    // layer updates.
                    m_moveFigure.Type = FigureType.Normal;
                    if (!m_moveFigure.Selected)
                        EditFigure = m_moveFigure;
                    m_planeDirty = true;
                    m_model.IsDirty = true;
                    m_feedbackLayer.update();
                }
            }
        }

        /// <summary>
        /// m_moveFigure stays set here, but OnMouseMove moves it only while the left button is
        /// down, and the next single click replaces it.
        /// </summary>
        protected override void OnMouseUp(object sender, MouseEventArgs e) { }

        protected override void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            var dx = 0;
            var dy = 0;

            switch (e.KeyCode)
            {
                case Keys.Right: dx = 1; break;
                case Keys.Left: dx = -1; break;
                case Keys.Up: dy = -1; break;
                case Keys.Down: dy = 1; break;
            }

            // Each arrow press moves one pixel, or ten with Shift. The step is then scaled by the
            // zoom on any axis zoomed above 1, so with ZoomX 3 and Shift, Right passes dx 30 to
            // TranslateEditFigure.
            if ((dx != 0) || (dy != 0))
            {
                if (ShiftKeyPressed)
                {
                    dx *= 10; 
                    dy *= 10;
                }

                if (Transform?.ZoomX > 1)
                    dx = (int)(dx * Transform.ZoomX);

                if (Transform?.ZoomY > 1)
                    dy = (int)(dy * Transform.ZoomY);

                TranslateEditFigure(dx, dy);
            }

            base.OnKeyDown(sender, e);
        }
    }
}
