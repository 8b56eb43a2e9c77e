/*
 * Lets the user edit the point curves held by a PointModel on a canvas: hovering, adding,
 * removing, dragging and shifting points sideways. Mouse and key handlers drive one mode field
 * through two groups of values. The hover modes (None, Drag, Add, Remove, Shift) are recomputed by
 * UpdatePointMode while no gesture is running. The press modes (Selecting, Dragging, Adding,
 * Removing, Shifting) are entered on a left mouse-down and promoted once the base class reports
 * that the pointer left the drag threshold. HitTest stores the hit curve and index in fields that
 * later drag, remove and select steps read, so the press must be handled before the matching move
 * and up. Mouse-up applies or finishes the edit, resets the mode, releases canvas focus and raises
 * ModelModified. Every cursor choice goes through UpdateCursor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BrowserControls;
using Microsoft.Extensions.Logging;
using TeltaTec.Resources;
using System.Windows.Forms;
using Cursors = System.Windows.Forms.Cursors;

namespace calnera.curvecontrol
{
    public class PointTool : ToolBase
    {
        #region Types

        /// <summary>
        /// Values without -ing are hover states that only pick the cursor; the -ing values, and
        /// Shift after a press on empty space, mean a left-button gesture is under way and decide
        /// what mouse-move and mouse-up do.
        /// </summary>
        protected enum PointMode
        {
            None,
            Drag,
            Add,
            Remove,
            Adding,
            Removing,
            Dragging,
            /// <summary>
            /// Left press on a point that has not yet moved past the drag threshold.
            /// </summary>
            Selecting,
            /// <summary>
            /// Hover over empty space with shifting enabled, or a press there that is still inside
            /// the drag threshold.
            /// </summary>
            Shift,
            Shifting
        }

        #endregion

        #region Member Fields

        private PointMode m_pointMode;
        /// <summary>
        /// Sorted copy of the shifted curve's points, taken when Shifting starts; each move offsets
        /// from this copy, so the result depends only on the total mouse travel since mouse-down.
        /// </summary>
        private PointF[] m_curveBeforeShift;
        /// <summary>
        /// Curve and index used by drag, remove and selection; set by HitTest on a hit and by
        /// AddPoint, and m_curve is cleared at mouse-up.
        /// </summary>
        private int m_pointIndex;
        private PointCurve m_curve;
        /// <summary>
        /// Native position of the pressed point at mouse-down, the anchor for a Ctrl-constrained
        /// drag.
        /// </summary>
        private PointF m_nativeStartPos;
        private PointModel m_model;

        #endregion

        #region Properties

        /// <summary>
        /// Cursor shown in Shift and Shifting modes; defaults to the four-way SizeAll cursor.
        /// </summary>
        public Cursor ShiftCursor { get; set; } = Cursors.SizeAll;

        #endregion

        #region Construction

        /// <summary>
        /// Creates an instance of PointTool
        /// </summary>
        public PointTool(PointModel model) 
        {
            this.m_pointMode = PointMode.None;
            this.m_model = model;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Must be true both to enter Shift mode and for ShiftCurve to move anything.
        /// </summary>
        public bool EnableShifting
        { get; set; }

        /// <summary>
        /// When true, hovering near a curve shows a ghost point where a click adds a point, and the
        /// default cursor replaces the tool cursor while one is shown.
        /// </summary>
        public bool EnableGhostPoints
        { get; set; }

        /// <summary>
        /// Enables the delete popup that appears after a click on an interior point.
        /// </summary>
        public bool EnableDeleteButton
        { get; set; }

        /// <summary>
        /// Rounds dragged positions to whole native units; added points are not rounded.
        /// </summary>
        public bool Round
        { get; set; }

        #endregion

        #region Mouse Events

        /// <summary>
        /// Handles starting a point drag or adding a point
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        public override void handleMouseDown(object s, CursorMouseEvent e)
        {
            try
            {
                // Must run first: the base records m_mouseDownPos and the drag threshold rectangle
                // that later moves and ShiftCurve measure against.
                base.handleMouseDown(s, e);

                // Any other button leaves the mode at None, so a right-click starts no gesture.
                m_pointMode = PointMode.None;
                if (e.Button == MouseButtons.Left)
                {
                    // Besides the result, a hit stores the curve and index in m_curve and
                    // m_pointIndex.
                    bool hitTest = this.HitTest(e.Location);
                    // Equality means Ctrl alone; Ctrl combined with Shift or Alt counts as no Ctrl
                    // here.
                    bool hasControlKey = (Control.ModifierKeys == Keys.Control);
                    // GetFocus is only requested when a point was hit; if the canvas refuses
                    // focus, the mode stays None.
                    if (hitTest && this.GetFocus())
                    {
                        m_pointMode = hasControlKey && m_model.CanRemovePointAt(m_curve, m_pointIndex)
                            ? PointMode.Removing
                            : PointMode.Selecting;

                        // Ctrl-click leaves the selection unchanged, so removing a point does not
                        // select it first.
                        if (!hasControlKey)
                        {
                            this.m_model.SetSelection(m_curve, m_pointIndex);
                        }

                        m_nativeStartPos = m_curve.Points[m_pointIndex];
                    }
                    if (!hitTest && m_model != null)
                    {
                        // A visible ghost point turns a plain click into an add, just as
                        // Ctrl-click on empty space does.
                        if (hasControlKey || m_model.GhostPoint.HasValue)
                        {
                            if (m_model.CanAddPoints && this.GetFocus())
                            {
                                m_pointMode = PointMode.Adding;
                            }
                        }
                        else
                        {
                            // A plain click on empty space deselects and may arm shifting; Shift
                            // only becomes Shifting once the pointer passes the drag threshold.
                            m_model.ClearSelection();
                            if (EnableShifting && this.GetFocus())
                            {
                                m_pointMode = PointMode.Shift;
                            }
                        }
                    }
                }
                this.UpdateCursor(e.Location, e);
            }
            catch (Exception ex)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PointTool)), "Error in mouse down event handler.", ex);
                m_canvas.PrintError("Error");
            }
        }

        /// <summary>
        /// Returns the first non-null, non-empty curve in model order, or null when there is none;
        /// it is virtual so a subclass can choose another curve, and ShiftCurveBy uses the same
        /// choice.
        /// </summary>
        protected virtual PointCurve GetCurveToShift()
        {
            if (this.m_model != null)
            {
                foreach (PointCurve curve in this.m_model.Curves)
                {
                    if (curve != null && curve.Count > 0)
                    {
                        return curve;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Handles changes to the point's location based the state of the mouse
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        public override void handleMouseMove(object s, CursorMouseEvent e)
        {
            try
            {
                // The base sets m_isDrag once the button is held and the pointer has left the drag
                // threshold rectangle.
                base.handleMouseMove(s, e);

                // check if drag mode needs to be initiated
                if (m_isDrag)
                {
                    if (m_pointMode == PointMode.Selecting)
                    {
                        m_pointMode = PointMode.Dragging;
                    }
                    else if (m_pointMode == PointMode.Shift || (m_pointMode == PointMode.Adding && m_model.GhostPoint != null))
                    {
                        // A drag that starts on a ghost point shifts the curve instead of adding a
                        // point; without focus, or with no non-empty curve, the mode stays as it
                        // was.
                        if (this.HasFocus)
                        {
                            var curve = this.GetCurveToShift();
                            if (curve != null)
                            {
                                // The ghost point is cleared so it is no longer drawn, and
                                // UpdateCursor no longer falls back to the default cursor.
                                m_model.GhostPoint = null;
                                m_pointMode = PointMode.Shifting;
                                // The snapshot is taken once, at the start of the shift.
                                m_curveBeforeShift = curve.GetSortedPoints();
                            }
                        }
                    }
                }

                switch (m_pointMode)
                {
                    // Still within the drag threshold: nothing moves and the cursor is left as it
                    // is.
                    case PointMode.Selecting:
                        return;

                    case PointMode.Dragging:
                        this.DragPoint(e);
                        this.UpdateCursor(e.Location, e);
                        break;

                    case PointMode.Shifting:
                        this.ShiftCurve(e);
                        this.UpdateCursor(e.Location, e);
                        break;

                    // Nothing changes until mouse-up; only the cursor follows the pointer.
                    case PointMode.Adding:
                    case PointMode.Removing:
                        this.UpdateCursor(e.Location, e);
                        break;

                    // Reached while hovering, and also by a None or Shift press that has not
                    // crossed the drag threshold; UpdatePointMode below re-derives those modes.
                    default:
                        PointF? ghostPoint = null;

                        if (this.EnableGhostPoints)
                        {
                            // Ghost points appear only with no button and no modifier held, when
                            // the model accepts new points and the pointer is not over an existing
                            // point.
                            if (e.Button == MouseButtons.None
                                && m_model.CanAddPoints
                                && (Control.ModifierKeys == Keys.None)
                                && !this.HitTest(e.Location))
                            {
                                // create a potential point, at the nearest native location in the
                                // nearest curve
                                ghostPoint = GetGhostPoint(e.Location, 12);
                            }
                        }
                        // Refreshing only on a change avoids repainting the canvas on every mouse
                        // move.
                        if (ghostPoint != this.m_model.GhostPoint)
                        {
                            this.m_model.GhostPoint = ghostPoint;
                            this.Canvas.Refresh();
                        }
                        this.UpdatePointMode(e, e.Location);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PointTool)), "Error while moving mouse.", ex);
                m_canvas.PrintError("Error");
            }
        }

        private void ShiftCurve(CursorMouseEvent e)
        {
            // Horizontal travel in view pixels since mouse-down; vertical movement is ignored.
            int shift = e.X - m_mouseDownPos.X;
            if (!this.EnableShifting || this.m_model == null || shift == 0)
            {
                return;
            }

            Viewport viewport = this.m_model.Base.Viewport;
            // Pixels become native units by the width ratio; for example, a viewport 100 units
            // wide drawn 500 pixels wide turns a 50-pixel move into 10 units.
            float nativeShift = shift * viewport.Size.Width / viewport.ViewSize.Width;
            this.ShiftCurveBy(nativeShift, m_curveBeforeShift);
            this.m_canvas.Invalidate();
        }

        protected virtual void ShiftCurveBy(float shift, PointF[] originalPoints)
        {
            var curve = this.GetCurveToShift();
            // The clamp keeps the snapshot's extreme points inside the viewport's native range;
            // the snapshot is sorted, so its last point has the largest X and its first point the
            // smallest.
            if (shift > 0)
            {
                var delta = m_model.Base.Viewport.Size.Right - originalPoints.Last().X;
                // For example, with Right at 100 and last X at 90, a shift of 15 becomes 10; if
                // the last point already lies past Right, delta is negative and the curve does not
                // move.
                shift = delta < 0f ? 0f : Math.Min(shift, delta);
            }
            else
            {
                var delta = originalPoints.First().X - m_model.Base.Viewport.Size.Left;
                // For example, with Left at 0 and first X at 5, a shift of -8 becomes -5.
                shift = delta < 0f ? 0f : Math.Max(shift, -delta);
            }

            for (int i = 0; i < curve.Count; i += 1)
            {
                // Each point is rebuilt from the snapshot entry at the same index, with only X
                // offset.
                curve[i] = new PointF(originalPoints[i].X + shift, originalPoints[i].Y);
            }
        }

        /// <summary>
        /// Squared Euclidean distance; callers only compare distances, so the square root is never
        /// needed.
        /// </summary>
        private static float CalcSquareDistance(PointF p1, PointF p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }

        private PointF? GetGhostPoint(Point mousePos, int epsilon)
        {
            Viewport viewport = this.m_model.Base.Viewport;
            // Flips Y so it counts up from the bottom of the view, using the view height rounded
            // to whole pixels.
            PointF mousePoint = new PointF(mousePos.X, (int)(viewport.ViewSize.Height + 0.5f) - mousePos.Y);
            PointF nativePos = viewport.ViewToNative(mousePoint);
            int xStart = mousePos.X - epsilon;
            // The end is exclusive, so with epsilon 12 the scan covers 25 columns, from x-12 to
            // x+12.
            int xEnd = mousePos.X + epsilon + 1;

            PointCurve curve = null;
            // The starting best distance is the native distance to a point epsilon pixels to the
            // right and up; only curve samples nearer than that diagonal become candidates.
            PointF nativePneighbor = viewport.ViewToNative(new PointF((mousePoint.X + epsilon), (mousePoint.Y + epsilon)));
            float squareDistToNative = CalcSquareDistance(nativePos, nativePneighbor);

            foreach (PointCurve c in this.m_model.Curves)
            {
                for (int xpos = xStart; xpos < xEnd; xpos++)
                {
                    // Native X of this view column; only X of the converted point is used.
                    float xnat = viewport.ViewToNative(new PointF(xpos, viewport.ViewSize.Top)).X;
                    float ynat;
                    // Columns where the model gives no curve value are skipped.
                    if (!m_model.GetCurveValue(c, xnat, out ynat))
                    {
                        continue;
                    }
                    // Distance is measured in native units, and the nearest sample across all
                    // curves wins.
                    float squareDist = CalcSquareDistance(nativePos, new PointF(xnat, ynat));
                    if (squareDist < squareDistToNative)
                    {
                        nativePneighbor = new PointF(xnat, ynat);
                        curve = c;
                        squareDistToNative = squareDist;
                    }
                }
            }
            if (curve == null)
            {
                return null;
            }

            // The candidate is rejected if it lies more than epsilon view pixels from the pointer,
            // e.g. more than 12 pixels (144 squared).
            if (CalcSquareDistance(mousePoint, viewport.NativeToView(nativePneighbor)) > (epsilon * epsilon))
            {
                return null;
            }

            PointF neighbor = viewport.NativeToView(nativePneighbor);
            for (int i = 0; i < curve.Count; i++)
            {
                // No ghost point is offered next to an existing point of the same curve; with a
                // PointExtent of 8 by 8, any point within 8 view pixels suppresses it.
                if (CalcSquareDistance(viewport.NativeToView(curve[i]), neighbor) < (m_model.PointExtent.Horizontal * m_model.PointExtent.Vertical))
                {
                    return null;
                }
            }

            // Returned in native coordinates, ready for AddPoint.
            return nativePneighbor;
        }

        /// <summary>
        /// Handles stopping a point drag or removing a point
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        public override void handleMouseUp(object s, CursorMouseEvent e)
        {
            try
            {
                base.handleMouseUp(s, e);
                bool modelChanged = false;

                switch (this.m_pointMode)
                {
                    case PointMode.Adding:
                        // A ghost point is added at its exact native position; otherwise the mouse
                        // position is converted, which adds nothing when it lies outside the view.
                        if (m_model.GhostPoint.HasValue)
                            AddPoint(m_model.GhostPoint.Value);
                        else
                            AddPoint(e);
                        modelChanged = true;
                        break;

                    case PointMode.Removing:
                        // Removes the point hit at mouse-down, which CanRemovePointAt approved
                        // then.
                        m_model.RemovePointAt(m_curve, m_pointIndex);
                        modelChanged = true;
                        break;

                    case PointMode.Dragging:
                    // The curve was already changed during the moves; only the notification
                    // remains.
                    case PointMode.Shifting:
                        modelChanged = true;
                        break;

                    case PointMode.Selecting:
                        // A click on a point without a drag.
                        ShowPointPopup(e);
                        break;
                }

                // The reset happens for every mode, even when nothing above ran, so the next press
                // starts from None with no curve.
                this.ClearFocus();
                this.m_pointMode = PointMode.None;
                this.m_curve = null;
                this.UpdateCursor(e.Location, e);

                // ModelModified is raised only after the tool state has been reset.
                if (modelChanged)
                {
                    FireModelModified();
                }
            }
            catch (Exception ex)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PointTool)), "Error in mouse up event handler.", ex);
                m_canvas.PrintError("Error");
            }
        }

        public override void handleMouseLeave(object sender, EventArgs e)
        {
            base.handleMouseLeave(sender, e);
            // Drops any ghost point once the pointer leaves; the canvas is not refreshed here.
            m_model.GhostPoint = null;
        }

        private void ShowPointPopup(CursorMouseEvent e)
        {
            // No popup without the option, a model and a selected point.
            if (!this.EnableDeleteButton || this.m_model == null || this.m_model.SelectedCurve == null || this.m_model.SelectedPointIndex == -1)
            {
                return;
            }

            // Point indices ordered by X; for example, X values 5, 1, 9 give indices 1, 0, 2, so
            // only index 0 is an interior point.
            var points = this.m_model.SelectedCurve.Points.Select((p, i) => new { Point = p, Index = i }).OrderBy(x => x.Point.X).Select(x => x.Index);
            // The first and last points by X get no delete button.
            if (this.m_model.SelectedPointIndex == points.FirstOrDefault() || this.m_model.SelectedPointIndex == points.LastOrDefault())
            {
                return;
            }

            FadingPopup popup = null;
            // The handler removes whatever is selected when the button is pressed and raises
            // ModelModified; popup is captured by the lambda and assigned below, before the popup
            // is shown.
            ToolStripButton button = new ToolStripButton(null, Images16.Remove, (sender, args) =>
            {
                popup.Close();
                this.m_model.RemovePointAt(this.m_model.SelectedCurve, this.m_model.SelectedPointIndex);
                this.FireModelModified();
            });
            button.ToolTipText = "Deletes the selected point.";

            var strip = new PlainColorToolStrip()
            {
                GripStyle = ToolStripGripStyle.Hidden,
                Dock = DockStyle.None,
            };
            strip.Items.Add(button);
            // Sized to hold exactly one button plus the strip padding.
            strip.Size = new Size(button.Width + strip.Padding.Horizontal, button.Height + strip.Padding.Vertical);

            popup = new FadingPopup(strip)
            {
                AutoSize = true,
                MaxMouseDistance = 50,
                InitialOpacity = 0.92f
            };
            popup.DialogKey += (sender, args) =>
            {
                // Delete pressed while the popup has the keyboard closes it instead of deleting
                // through the button.
                if (args.KeyData == Keys.Delete) popup.Close();
            };

            Point location = m_canvas.PointToScreen(e.Location);
            // Places the popup to the right of the point and above it, clear of the point's drawn
            // extent.
            location.Offset(10 + this.m_model.PointExtent.Right, -(strip.Height + this.m_model.PointExtent.Top));
            popup.Show(location);
        }

        public override void handleKeyUp(object s, CursorKeyEvent e)
        {
            base.handleKeyUp(s, e);
            // Delete removes the selected point whenever the model allows it, regardless of any
            // mouse gesture.
            if (e.KeyCode == System.Windows.Forms.Keys.Delete && this.m_model.CanRemovePointAt(this.m_model.SelectedCurve, this.m_model.SelectedPointIndex))
            {
                this.m_model.RemovePointAt(this.m_model.SelectedCurve, this.m_model.SelectedPointIndex);
                this.FireModelModified();
            }

            Point mousePos;
            // Cursor and mode are updated only while the pointer is inside the canvas client area.
            if (this.getMousePosition(out mousePos))
            {
                // During a gesture only the cursor is refreshed; otherwise the hover mode is
                // recomputed, so releasing Ctrl switches from Add or Remove back to Drag, Shift or
                // None without moving the mouse.
                switch (m_pointMode)
                {
                    case PointMode.Adding:
                    case PointMode.Removing:
                    case PointMode.Dragging:
                    case PointMode.Selecting:
                    case PointMode.Shifting:
                        this.UpdateCursor(mousePos, e);
                        break;

                    default:
                        UpdatePointMode(e, mousePos);
                        break;
                }
            }
        }

        public override void handleKeyDown(object s, CursorKeyEvent e)
        {
            base.handleKeyDown(s, e);

            Point mousePos;
            if (this.getMousePosition(out mousePos))
            {
                // Same split as in handleKeyUp, so pressing Ctrl can switch the hover mode to
                // Remove or Add at once.
                switch (m_pointMode)
                {
                    case PointMode.Adding:
                    case PointMode.Removing:
                    case PointMode.Dragging:
                    case PointMode.Selecting:
                    case PointMode.Shifting:
                        this.UpdateCursor(mousePos, e);
                        break;

                    default:
                        UpdatePointMode(e, mousePos);
                        break;
                }
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// Raised after each completed edit: add, remove, drag, shift, and deletion by the Delete
        /// key or the popup button.
        /// </summary>
        public event EventHandler ModelModified;

        #endregion
        #region Private Stuff

        /// <summary>
        /// Asks the model for a point under the pointer in view coordinates and, only on a hit,
        /// records where it is.
        /// </summary>
        private bool HitTest(Point mousePos)
        {
            // Obtain the viewport of the first base in this model
            Viewport viewport = this.m_model.Base.Viewport;

            PointCurve curve;
            int pointIndex;
            if (this.m_model.GetPointAt(mousePos, viewport, out curve, out pointIndex))
            {
                this.m_curve = curve;
                this.m_pointIndex = pointIndex;
                return true;
            }
            return false;
        }

        private void DragPoint(MouseEventArgs e)
        {
            // Convert viemouse position into native position
            Viewport viewport = this.m_model.Base.Viewport;
            // The move is refused while the pointer is on the rounded view column of another point
            // of the curve, so the dragged point never lands on a column already taken.
            for (int i = 0; i < m_curve.Count; i++)
            {
                if (i != m_pointIndex && Point.Round(viewport.NativeToView(m_curve[i])).X == e.X)
                {
                    return;
                }
            }
            PointF newNativePos = viewport.ViewToNative(e.Location);

            // Ctrl locks the dominant axis of the drag, and the other coordinate keeps its
            // mouse-down value.
            if (Control.ModifierKeys == Keys.Control)
            {
                int dx = Math.Abs(e.X - m_mouseDownPos.X);
                // If horizontal movement wins, Y is set to the pre-flip form of the start Y, so
                // the flip below restores it; with Top 0 and Bottom 100, start Y 30 is stored as
                // 70 and flipped back to 30.
                int dy = Math.Abs(e.Y - m_mouseDownPos.Y);

                // drag only y- oder x-values

                if (dx > dy)
                    newNativePos.Y = viewport.Size.Bottom - (m_nativeStartPos.Y - viewport.Size.Top);
                else
                    newNativePos.X = m_nativeStartPos.X;
            }
                                      
            // flip y coordinate and offset by the height of the rect
            newNativePos.Y = viewport.Size.Bottom - (newNativePos.Y - viewport.Size.Top);

            // clip values to valid region
            newNativePos.X = Math.Max(newNativePos.X, viewport.Size.Left);
            newNativePos.X = Math.Min(newNativePos.X, viewport.Size.Right);
            newNativePos.Y = Math.Max(newNativePos.Y, viewport.Size.Top);
            newNativePos.Y = Math.Min(newNativePos.Y, viewport.Size.Bottom);
            if (this.Round)
            {
                // Point.Round snaps the position to whole native units.
                newNativePos = Point.Round(newNativePos);
            }

            // change point in array
            m_curve[m_pointIndex] = newNativePos;

            // If the curve stored the point at another index (the read-back differs), the loop
            // finds it by exact match and moves the index and selection there, so the rest of the
            // drag follows the same point.
            if (m_curve[m_pointIndex] != newNativePos)
            {
                for (int i = 0; i < m_curve.Count; i += 1)
                {
                    if (m_curve[i] == newNativePos)
                    {
                        this.m_pointIndex = i;
                        this.m_model.SetSelection(m_curve, this.m_pointIndex);
                        break;
                    }
                }
            }

            // redraw the curve control
           m_canvas.Invalidate();
        }

        private void AddPoint(MouseEventArgs e)
        {
            // Only add new point if mouse is in view size rect
            // Convert viemouse position into native position
            Viewport viewport = this.m_model.Base.Viewport;

            // Positions outside the view rectangle, measured from the origin, add nothing.
            if (!new RectangleF(new PointF(), viewport.ViewSize.Size).Contains(e.X, e.Y))
            {
                return;
            }

            PointF newNativePos = viewport.ViewToNative(e.Location);

            // flip y coordinate and offset by the height of the rect
            newNativePos.Y = viewport.Size.Bottom - (newNativePos.Y - viewport.Size.Top);

            // clip values to valid region
            newNativePos.X = Math.Max(newNativePos.X, viewport.Size.Left);
            newNativePos.X = Math.Min(newNativePos.X, viewport.Size.Right);
            newNativePos.Y = Math.Max(newNativePos.Y, viewport.Size.Top);
            newNativePos.Y = Math.Min(newNativePos.Y, viewport.Size.Bottom);

            // Same flip and clamp as DragPoint, but without rounding.
            this.AddPoint(newNativePos);
        }

        private void AddPoint(PointF nativePoint)
        {
            var curves = this.m_model.Curves;
            // Scans from the end, so the last active and visible curve receives the point.
            for (int i = curves.Count; i > 0; i -= 1)
            {
                var c = curves[i - 1];
                if (c.Active && c.Visible)
                {
                    this.m_curve = c;
                    break;
                }
            }
            // If no curve qualifies and m_curve was already null, nothing is added.
            if (this.m_curve == null)
            {
                return;
            }
            m_model.AddPoint(this.m_curve, nativePoint);
            // The new point is found again with a zero tolerance, that is, by exact match, and
            // selected.
            m_model.SetSelection(m_curve, m_curve.IndexOf(nativePoint, new SizeF()));
        }

        private void UpdatePointMode(ICursorEvent e, Point mousePos)
        {
            bool hitTest = this.HitTest(mousePos);
            bool hasControlKey = (Control.ModifierKeys == Keys.Control);

            // Hover priority: a point under the pointer first, then Ctrl over empty space, then
            // shifting, otherwise None.
            if (hitTest)
            {
                // Ctrl over a removable point offers removal; otherwise the point can be dragged.
                m_pointMode = hasControlKey && m_model.CanRemovePointAt(m_curve, m_pointIndex)
                    ? PointMode.Remove
                    : PointMode.Drag;
            }
            else if (hasControlKey && m_model.CanAddPoints)
            {
                m_pointMode = PointMode.Add;
            }
            else if (this.EnableShifting)
            {
                this.m_pointMode = PointMode.Shift;
            }
            else
            {
                m_pointMode = PointMode.None;
            }
            this.UpdateCursor(mousePos, e);
        }

        protected virtual void UpdateCursor(Point mousePos, ICursorEvent e)
        {
            if (e == null || e.Cursor != null)
            {
                // The cursor has already been set by someone else -> don't change it.
                return;
            }

            // Obtain the viewport of the first base in this model
            Viewport viewport = this.m_model.Base.Viewport;

            // The mouse position is offset by the view rectangle's origin and flipped to a
            // bottom-up Y so it can be tested against that rectangle.
            Rectangle viewRect = Rectangle.Truncate(viewport.ViewSize);
            mousePos.X += viewRect.X;
            mousePos.Y = viewRect.Bottom - (mousePos.Y - viewRect.Top); // flip y coordinate and add offset by the height of the rect

            // The test rectangle extends the view by the point extent on each side, so points on
            // the edge still show the tool cursor.
            RectangleF rect = new RectangleF{ X = viewRect.X - m_model.PointExtent.Left
                        , Y = viewRect.Y - m_model.PointExtent.Top
                        , Width = viewRect.Width + m_model.PointExtent.Horizontal
                        , Height = viewRect.Height + m_model.PointExtent.Vertical
                      };

            // Outside that area, or while a ghost point is shown, the default cursor is set.
            if (!rect.Contains(mousePos.X, mousePos.Y) || (EnableGhostPoints && m_model.GhostPoint.HasValue))
            {
                e.Cursor = Cursors.Default;
                return;
            }

            // In None no case matches and e.Cursor stays null.
            switch (m_pointMode)
            {
                case PointMode.Drag:
                case PointMode.Dragging:
                    e.Cursor = Cursors.Hand;
                    break;

                case PointMode.Add:
                case PointMode.Adding:
                    e.Cursor = ToolCursors.AddPoint;
                    break;

                case PointMode.Remove:
                case PointMode.Removing:
                    e.Cursor = ToolCursors.RemovePoint;
                    break;

                case PointMode.Shift:
                case PointMode.Shifting:
                    e.Cursor = ShiftCursor;
                    break;
            }
        }

        protected void FireModelModified()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list.
            EventHandler handler = this.ModelModified;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Read-only access to the current mode for subclasses.
        /// </summary>
        protected PointMode Mode
        {
            get
            {
                return this.m_pointMode;
            }
        }

        #endregion
    }
}
