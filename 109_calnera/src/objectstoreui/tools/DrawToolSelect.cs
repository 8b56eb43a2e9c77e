/*
 * Draw tool in select mode that lets the user pick an edit figure by clicking, drag a figure with
 * the left button, or nudge the edit figure with the arrow keys. Mouse-down records the start
 * point and the figure under it. Mouse-move turns that into a move once the pointer has travelled
 * more than one zoom step, and re-anchors the start point after each step. Mouse-up either picks a
 * figure or an object to edit, or, after a move, simplifies the plane figures and fires the
 * plane-figure-updated trigger. With select mode off, all mouse input except the right-click
 * context menu is ignored.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using calnera.browser.drawing;

using calnera.objectstore;
using calnera.objectstore.geometry;


namespace calnera.objectstoreui.tools
{
	internal class DrawToolSelect : AbstractDrawTool
	{
		public DrawToolSelect(DrawToolModel model) : base(model)
		{
		}

		protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
		{
			base.OnFeedbackLayerChanged(oldLayer, newLayer);
		}

		public bool SelectModeEnabled
		{
			get { return m_selectModeEnabled; }
			set
			{
				if (value != m_selectModeEnabled)
				{
					m_selectModeEnabled = value;
					OnSelectModeChanged(m_selectModeEnabled);
				}
			}
		}
		protected virtual void OnSelectModeChanged(bool selectModeEnabled)
		{
			UpdateToolCursor();
		}
		protected override void UpdateToolCursor()
		{
			// The move cursor shows only once a mouse position has been recorded and a figure lies
			// under it; m_lastMousePos stays empty until the first mouse move.
			if (SelectModeEnabled && (m_lastMousePos.IsEmpty == false) && FindFigure(m_lastMousePos) != null)
			{
				SetToolCursor(Cursors.SizeAll);
				return;
			}

			base.UpdateToolCursor();
		}
		protected override void OnMouseDown(object? sender, MouseEventArgs e)
		{
			if (!m_selectModeEnabled) return;

			if (e.Button == MouseButtons.Left && e.Clicks == 1)
			{
				m_mouseDownPos = e.Location;
				m_moveFigure = FindFigure(e.Location);
			}
		}

		protected override void OnMouseMove(object? sender, MouseEventArgs e)
		{
			m_lastMousePos = e.Location;

			if (!m_selectModeEnabled) return;

			// With a function active and no button held, only the cursor changes, to show whether
			// a figure is under the pointer.
			if ((m_model.Function != FunctionStyle.None) && (e.Button == MouseButtons.None))
			{
				if (FindFigure(e.Location) != null)
				{
					SetToolCursor(Cursors.SizeAll);
				}
				else
				{
					SetDefaultToolCursor();
				}
			}
			else
			{
				if ((m_moveFigure != null) && e.Button == MouseButtons.Left)
				{
					m_mode = ToolMode.Move;

					int deltaX = e.Location.X - m_mouseDownPos.X;
					int deltaY = e.Location.Y - m_mouseDownPos.Y;
					// Example: at ZoomX 4, a 5-pixel drag moves the figure by 5 and resets the
					// start point, while a 3-pixel drag is held back until it grows past 4.
					if ((Math.Abs(deltaX) > Transformation?.ZoomX) || (Math.Abs(deltaY) > Transformation.ZoomY))
					{
						m_mouseDownPos = e.Location;

						m_moveFigure.Type = FigureType.Normal;

						// An unselected dragged figure is made the edit figure first, so the
						// translation that follows applies to it.
						if (!m_moveFigure.Selected) EditFigure = m_moveFigure;
						TranslateEditFigure(deltaX, deltaY);
					}
				}
			}
		}
		protected override void OnMouseUp(object? sender, MouseEventArgs e)
		{
			// Right-click opens the context menu even when select mode is off.
			if (e.Button == MouseButtons.Right && e.Clicks == 1)
			{
				FireActionTrigger_ContextMenu(e.Location);
				return;
			}

			if (!m_selectModeEnabled) return;

			if ((e.Button != MouseButtons.Left) || (e.Clicks > 1)) return;

			// With no move in progress, a click picks the figure under the cursor. If there is
			// none, and either no function is active or the model is not dirty, the object under
			// the cursor is opened for editing.
			if ((EditFigure == null) || (m_mode == ToolMode.None))
			{
				if (e.Button == MouseButtons.Left)
				{
					EditFigure = FindFigure(e.Location);

					if (EditFigure != null)
					{
						m_feedbackLayer?.update();
					}
					else if ((m_model.Function == FunctionStyle.None) || (!m_model.IsDirty))
					{
						ObjectFigure? objectFigure = FindObjectFigure(e.Location);
						if (objectFigure != null)
						{
							StartEditObject(objectFigure.ObjectId);
						}
					}
				}
			}

			if (m_mode == ToolMode.Move)
			{
				if (m_moveFigure != null)
				{
					// The layer is redrawn only when simplification reports a change, but the
					// updated trigger fires either way.
					if (SimplifyPlaneFigures(m_moveFigure.Bounds))
					{
						m_feedbackLayer?.update();
					}

					FireActionTrigger_PlaneFigureUpdated();
				}
			}

			// The mode and the dragged figure are reset on every qualifying release, so the next
			// press starts a fresh gesture.
			m_mode = ToolMode.None;
			m_moveFigure = null;
		}
		protected override void OnKeyDown(object? sender, KeyEventArgs e)
		{
			int deltaX = 0;
			int deltaY = 0;

			switch (e.KeyCode)
			{
				case Keys.Left: deltaX = -1; break;
				case Keys.Right: deltaX = 1; break;
				case Keys.Up: deltaY = -1; break;
				case Keys.Down: deltaY = 1; break;
			}

			if ((deltaX != 0) || (deltaY != 0))
			{
				if (ShiftKeyPressed)
				{
					deltaX *= 10;
					deltaY *= 10;
				}

				// Example: Shift+Right at ZoomX 2.5 gives 10 * 2.5 = 25; at zoom 1 or below the
				// step stays at 10.
				if (Transformation?.ZoomX > 1)
				{
					deltaX = (int)(deltaX * Transformation.ZoomX);
				}
				if (Transformation?.ZoomY > 1)
				{
					deltaY = (int)(deltaY * Transformation.ZoomY);
				}

				TranslateEditFigure(deltaX, deltaY);
			}

			base.OnKeyDown(sender, e);
		}

		private enum ToolMode
		{
			None,
			Move,
		}

		private Point m_lastMousePos;
		private Point m_mouseDownPos;
		private ToolMode m_mode = ToolMode.None;
		private DrawToolFigure? m_moveFigure = null;

		private bool m_selectModeEnabled = true;
	}
}
