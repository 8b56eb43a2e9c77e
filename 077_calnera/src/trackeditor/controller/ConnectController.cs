/*
 * Turns mouse, keyboard and paint events on the track editor canvas into navigation and editing of
 * tracks, sections and spots. A mouse-down records the position under the cursor and picks a tool
 * mode. Mouse moves then update the hover position, the cursor and the drag overlay. A mouse-up
 * runs the first edit whose Can… check passes and resets the mode. Arrow keys, Enter and Delete
 * act on key-up through MoveHorizontal, MoveVertical and SelectClosest, which build a new position
 * from the model's current frame and selected track before it is activated and scrolled into view.
 * The Do… and Set… methods have empty virtual bodies here, so what an edit actually changes
 * depends on an override.
 */
using calnera.browser.util;
using calnera.objecttrackeditor.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

#nullable disable

namespace calnera.trackeditor.controller
{
    [System.ComponentModel.DesignerCategory("Generic")]
    public class ConnectController : TrackEditorController
    {
        #region Enums

        /// <summary>
        /// State of the current left-button press: set in handleMouseDown and put back to Default
        /// on every mouse-up, whatever the button.
        /// </summary>
        private enum ToolMode
        {
            Default,
            /// <summary>
            /// The press started on a spot inside the track area; moving draws a line to the hover
            /// position, and releasing may split, connect or move.
            /// </summary>
            DragConnection,
            /// <summary>
            /// The press started on the vertical splitter; moves rewrite Properties.VerticalSplit,
            /// and handlePaint draws no overlay.
            /// </summary>
            DragSplit,
            /// <summary>
            /// The press started on the track header border; moves rewrite Properties.HeaderWidth,
            /// and handlePaint draws no overlay.
            /// </summary>
            DragHeader,
        }

        /// <summary>
        /// Sets how strict CanConnect is about existing branches at the earlier end and merges at
        /// the later end.
        /// </summary>
        public enum TrackEditMode
        {
            /// <summary>
            /// Rejects a connection if the earlier end already continues or branches, or the later
            /// end is already reached from before.
            /// </summary>
            Linear,
            /// <summary>
            /// Allows the earlier end at most one existing continuation or branch, so one source
            /// can fan out; the later end still must have no merge.
            /// </summary>
            Lineage,
            /// <summary>
            /// Accepts any pair that passes CanSplitAndConnect.
            /// </summary>
            Free
        }

        #endregion Enums

        #region Fields

        /// <summary>
        /// Position under the last mouse-down of any button; handleMouseClick measures drag
        /// distance from it, and it is set back to null on mouse-up.
        /// </summary>
        private TrackEditorPosition m_mouseDownPosition;
        /// <summary>
        /// Latest hover position; it persists across presses and stays null until the first mouse
        /// move.
        /// </summary>
        private TrackEditorPosition m_mouseMovePosition;
        private ToolMode m_mode;
        /// <summary>
        /// These cursor instances are created in the constructor and chosen in handleMouseMove from
        /// the check that currently passes.
        /// </summary>
        private Cursor m_cursorConnect;
        private Cursor m_cursorSplitAndConnect;
        private Cursor m_cursorDefault;
        private Cursor m_cursorPoint;
        private Cursor m_cursorMove;
        private Cursor m_cursorSplit;
        private Cursor m_cursorInvalid;

        #endregion Fields

        #region Constructors

        public ConnectController()
        {
            // Chooses which canvas events this controller takes part in; the Paint flag is what
            // lets handlePaint draw the drag overlay and hover ring.
            CanvasEvents = CanvasEvent.MouseDown | CanvasEvent.MouseDownUp | CanvasEvent.MouseMove | CanvasEvent.MouseClick | CanvasEvent.MouseDoubleClick | CanvasEvent.MouseEnter | CanvasEvent.MouseLeave | CanvasEvent.Paint;

            m_cursorDefault = CursorFactory.LoadCursor(Resources.cursorDefault);
            m_cursorConnect = CursorFactory.LoadCursor(Resources.cursorConnect);
            m_cursorMove = CursorFactory.LoadCursor(Resources.cursorMove);
            m_cursorPoint = CursorFactory.LoadCursor(Resources.cursorDefault);
            m_cursorSplit = CursorFactory.LoadCursor(Resources.cursorSplit);
            m_cursorSplitAndConnect = CursorFactory.LoadCursor(Resources.cursorSplitAndConnect);
            m_cursorInvalid = CursorFactory.LoadCursor(Resources.cursorInvalid);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Read only by CanConnect; starts as Lineage.
        /// </summary>
        public TrackEditMode EditMode { get; set; } = TrackEditMode.Lineage;

        #endregion Properties

        #region Methods

        /// <summary>
        /// When disposing is true, releases the cursor instances listed and nulls their fields
        /// before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_cursorDefault.Dispose();
                m_cursorDefault = null;

                m_cursorPoint.Dispose();
                m_cursorPoint = null;

                m_cursorConnect.Dispose();
                m_cursorConnect = null;

                m_cursorSplit.Dispose();
                m_cursorSplit = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Steps one frame left or right from the model's CurrentFrame, not from position.Frame.
        /// Without nextSpot (plain arrow) it returns a position holding only the new frame. With
        /// nextSpot (Shift) it also resolves the track, section and spot at that frame, preferring
        /// the row of the current section. A null result means there is nowhere to go, and
        /// handleKeyUp then does nothing.
        /// </summary>
        protected TrackEditorPosition MoveHorizontal(TrackEditorPosition position, bool right, bool nextSpot)
        {
            if (nextSpot)
            {
                // A Shift step needs a track to stay on; with no active track there is nothing to
                // step along.
                if (position?.Track == null)
                {
                    return null;
                }
            }

            TrackEditorPosition newPosition = new TrackEditorPosition();
            // Clamped to the range 0 to FrameCount-1; for example, with FrameCount 50 and
            // CurrentFrame 0, a left step gives Max(0, -1) = 0.
            newPosition.Frame = Math.Max(0, Math.Min(Editor.Model.FrameCount - 1, Editor.Model.CurrentFrame + (right ? 1 : -1)));

            // At the first or last frame the clamp leaves the frame unchanged, so a plain step
            // fails. A Shift step fails too, unless the active position had no spot, in which case
            // the section at the current frame is still resolved.
            if (newPosition.Frame == Editor.Model.CurrentFrame)
            {
                if (!nextSpot || position?.Spot != null)
                {
                    return null;
                }
            }

            if (!nextSpot)
            {
                return newPosition;
            }

            // A single selected track other than the active one wins and the search starts from
            // row 0; otherwise the step stays on the active track and aims for the row of its
            // current section.
            Track newTrack = Editor.Model.GetSingleSelectedTrack();
            Section oldSection = null;

            if (newTrack == null || newTrack == position?.Track)
            {
                newTrack = position?.Track;
                oldSection = position?.Section;
            }

            if (newTrack != null)
            {
                int row = oldSection != null ? oldSection.Row : 0;
                newPosition.Track = newTrack;
                // Picks the section whose extended range covers the frame and whose row is nearest
                // the old row. On a tie the earlier section in Sections wins, since OrderBy is
                // stable; for example, with old row 1 and rows 0 and 2, row 0 wins. ClosestSection
                // can cover the frame only in its extended sense, and Section and Spot are then
                // left null.
                newPosition.ClosestSection = newPosition.Track.Sections.Where(sec => sec.ExtendedContainsFrame(newPosition.Frame)).OrderBy(sec => Math.Abs(sec.Row - row)).FirstOrDefault();
                if (newPosition.ClosestSection != null && newPosition.ClosestSection.ContainsFrame(newPosition.Frame))
                {
                    newPosition.Section = newPosition.ClosestSection;
                    newPosition.Spot = newPosition.Section.Spots.FirstOrDefault(spot => spot.Frame == newPosition.Frame);
                }
                // With no section at the new frame, a Shift step yields null so the active spot
                // stays where it is.
                if (nextSpot && newPosition.ClosestSection == null)
                {
                    return null;
                }
                if (newPosition.ClosestSection == null)
                {
                    newPosition.Track = null;
                }
            }

            return newPosition;
        }

        /// <summary>
        /// Moves to the adjacent track at the model's current frame. With nextSpot (Shift) it first
        /// looks for the next section row above or below inside the same track, and only then
        /// enters the neighbouring track. Without nextSpot it returns just the track, with no
        /// section. It returns null when there are no tracks or nothing changes.
        /// </summary>
        protected TrackEditorPosition MoveVertical(TrackEditorPosition position, bool up, bool nextSpot)
        {
            if (Editor.Model.TrackCount == 0)
            {
                return null;
            }

            TrackEditorPosition newPosition = new TrackEditorPosition();
            newPosition.Frame = Editor.Model.CurrentFrame;

            // Same track choice as MoveHorizontal, except that the row preference comes from
            // ClosestSection, so a position lying between spots still counts.
            Track newTrack = Editor.Model.GetSingleSelectedTrack();
            Section oldSection = null;

            if (newTrack == null || newTrack == position?.Track)
            {
                newTrack = position?.Track;
                oldSection = position?.ClosestSection;
            }

            // -1 means there is no track to move from; the steps below then jump to the last track
            // going up or the first track going down.
            int index = newTrack == null ? -1 : Editor.Model.IndexOfTrack(newTrack);

            if (nextSpot && newTrack != null)
            {
                // With no old section the row is 0, so going up finds no row below 0 and goes
                // straight to the neighbouring track.
                int row = oldSection != null ? oldSection.Row : 0;
                newPosition.Track = newTrack;
                if (up)
                {
                    // Up takes the largest row under the current one, which is the nearest section
                    // above; for example, from row 3 with rows {0, 1, 5}, up picks 1 and down
                    // picks 5.
                    newPosition.ClosestSection =
                        newPosition.Track.Sections.Where(sec => sec.ExtendedContainsFrame(newPosition.Frame) && sec.Row < row).OrderBy(sec => -sec.Row).FirstOrDefault();
                }
                else
                {
                    newPosition.ClosestSection =
                        newPosition.Track.Sections.Where(sec => sec.ExtendedContainsFrame(newPosition.Frame) && sec.Row > row).OrderBy(sec => sec.Row).FirstOrDefault();
                }
                if (newPosition.ClosestSection != null && newPosition.ClosestSection.ContainsFrame(newPosition.Frame))
                {
                    newPosition.Section = newPosition.ClosestSection;
                    newPosition.Spot = newPosition.Section.Spots.FirstOrDefault(spot => spot.Frame == newPosition.Frame);
                }
                // A different section found inside the same track ends the search before any track
                // change.
                if (newPosition.ClosestSection != null && newPosition.ClosestSection != oldSection)
                {
                    return newPosition;
                }

                if (index < 0)
                {
                    newPosition.Track = Editor.Model.GetTrack(up ? Editor.Model.TrackCount - 1 : 0);
                }
                else
                {
                    // Clamped to valid indices; for example, with TrackCount 4, going down from
                    // index 3 stays at 3, and the check below then returns null if the same
                    // section is found again.
                    index = Math.Max(0, Math.Min(Editor.Model.TrackCount - 1, index + (up ? -1 : 1)));
                    newPosition.Track = Editor.Model.GetTrack(index);
                }

                if (newPosition.Track == null)
                {
                    return null;
                }

                // Going up enters the new track from its bottom, because RowCount lies past the
                // last row and the nearest row is the lowest one; going down enters from row 0.
                row = up ? newPosition.Track.RowCount : 0;
                newPosition.ClosestSection = newPosition.Track.Sections.Where(sec => sec.ExtendedContainsFrame(newPosition.Frame)).OrderBy(sec => Math.Abs(sec.Row - row)).FirstOrDefault();
                if (newPosition.ClosestSection != null && newPosition.ClosestSection.ContainsFrame(newPosition.Frame))
                {
                    newPosition.Section = newPosition.ClosestSection;
                    newPosition.Spot = newPosition.Section.Spots.FirstOrDefault(spot => spot.Frame == newPosition.Frame);
                }
                // The same section on the same track means the clamp kept the move at the edge, so
                // there is nothing to move to.
                if (newPosition.ClosestSection == oldSection && newPosition.Track == newTrack)
                {
                    return null;
                }

                return newPosition;
            }
            else
            {
                // A plain Up or Down selects only the adjacent track; with ClosestSection null,
                // handleKeyUp activates the track rather than a spot.
                if (index < 0)
                {
                    newPosition.Track = Editor.Model.GetTrack(up ? Editor.Model.TrackCount - 1 : 0);
                }
                else
                {
                    index = Math.Max(0, Math.Min(Editor.Model.TrackCount - 1, index + (up ? -1 : 1)));
                    newPosition.Track = Editor.Model.GetTrack(index);
                }

                if (newPosition.Track == null)
                {
                    return null;
                }
            }

            return newPosition;
        }

        /// <summary>
        /// Used for Enter and to check Delete: resolves the section and spot at the current frame
        /// on the single selected track, or else on the position's track. It returns null when
        /// there is no model, no track, no section covering the frame, or when the active position
        /// is already at this frame on the selected track.
        /// </summary>
        protected TrackEditorPosition SelectClosest(TrackEditorPosition position)
        {
            if (Editor?.Model == null)
            {
                return null;
            }

            TrackEditorPosition newPosition = new TrackEditorPosition();
            newPosition.Frame = Editor.Model.CurrentFrame;

            newPosition.Track = Editor.Model.GetSingleSelectedTrack();
            if (newPosition.Track == null)
            {
                newPosition.Track = position?.Track;
            }
            else if (newPosition.Track == position?.Track)
            {
                // position is non-null here, because its track equalled a non-null selected track.
                if (newPosition.Frame == position.Frame)
                {
                    return null;
                }

                newPosition.Track = position?.Track;
            }

            if (newPosition.Track == null || newPosition.Track.Sections == null)
            {
                return null;
            }

            // Unlike the Move methods, this takes the first covering section in Sections order,
            // with no row preference.
            newPosition.ClosestSection = newPosition.Track.Sections.FirstOrDefault(sec => sec.ExtendedContainsFrame(newPosition.Frame));

            if (newPosition.ClosestSection == null || newPosition.ClosestSection.Spots == null)
            {
                return null;
            }

            if (newPosition.ClosestSection.ContainsFrame(newPosition.Frame))
            {
                newPosition.Section = newPosition.ClosestSection;
                newPosition.Spot = newPosition.Section.Spots.FirstOrDefault(spot => spot.Frame == newPosition.Frame);
            }

            return newPosition;
        }

        /// <summary>
        /// Marks each key that handleKeyUp acts on as handled on key-down, so the control does not
        /// also give it its default handling; the work itself happens on key-up.
        /// </summary>
        public override void handleKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Right:
                case Keys.Left:
                case Keys.Up:
                case Keys.Down:
                case Keys.Enter:
                case Keys.Delete:
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Computes a target position from the pressed key, then activates it and scrolls it into
        /// view. Shift is read from Control.ModifierKeys at key-up time and chooses spot-by-spot
        /// stepping.
        /// </summary>
        public override void handleKeyUp(object sender, KeyEventArgs e)
        {
            TrackEditorPosition newPosition = null;

            switch (e.KeyCode)
            {
                case Keys.Right:
                    {
                        newPosition = MoveHorizontal(Editor.Model.ActiveSpot, true, ((Keys)Control.ModifierKeys).HasFlag(Keys.Shift));
                        break;
                    }
                case Keys.Left:
                    {
                        newPosition = MoveHorizontal(Editor.Model.ActiveSpot, false, ((Keys)Control.ModifierKeys).HasFlag(Keys.Shift));
                        break;
                    }
                case Keys.Up:
                    {
                        newPosition = MoveVertical(Editor.Model.ActiveSpot, true, ((Keys)Control.ModifierKeys).HasFlag(Keys.Shift));
                        break;
                    }
                case Keys.Down:
                    {
                        newPosition = MoveVertical(Editor.Model.ActiveSpot, false, ((Keys)Control.ModifierKeys).HasFlag(Keys.Shift));
                        break;
                    }
                case Keys.Enter:
                    {
                        newPosition = SelectClosest(Editor.Model.ActiveSpot);
                        break;
                    }
                case Keys.Delete:
                    {
                        // Removes the active spot only when the current frame resolves to no spot
                        // or to that same spot. If the frame now points to a different spot,
                        // Delete does nothing. newPosition stays null, so the method returns right
                        // after.
                        if (Editor.Model.ActiveSpot?.Spot != null)
                        {
                            Spot newSpot = SelectClosest(Editor.Model.ActiveSpot)?.Spot;
                            if (newSpot == null || newSpot == Editor.Model.ActiveSpot.Spot)
                            {
                                DoRemove(Editor.Model.ActiveSpot);
                            }
                        }
                        e.Handled = true;
                        break;
                    }
            }

            if (newPosition == null)
            {
                return;
            }

            // Three outcomes: with a section, activate the spot and scroll its row band into view;
            // with only a track, activate the track; with neither, just move the current frame.
            if (newPosition.ClosestSection != null)
            {
                SetActiveSpot(newPosition, false);

                // Vertical band in track units; for example, at track index 2 with RowCount 4 and
                // Row 1, top is 2.25 and bottom is 2.5, and the view scrolls if that band is not
                // inside FirstTrack to LastTrack.
                float topDisplay = 0;
                float bottomDisplay = 1;
                if (newPosition.ClosestSection != null && newPosition.Track.RowCount > 0)
                {
                    topDisplay = (float)newPosition.ClosestSection.Row / newPosition.Track.RowCount;
                    bottomDisplay = (float)(newPosition.ClosestSection.Row + 1) / newPosition.Track.RowCount;
                }
                int track = Editor.Model.IndexOfTrack(newPosition.Track);
                float top = track + topDisplay;
                float bottom = track + bottomDisplay;
                if (top < Editor.Properties.FirstTrack || Editor.Properties.LastTrack < bottom)
                {
                    float first = top;
                    // When the band lies below the visible range, the first track is computed so
                    // the band's bottom becomes visible; when it lies above, its top becomes the
                    // first visible track.
                    if (top > Editor.Properties.FirstTrack)
                    {
                        first = Editor.Properties.CalculateFirstTrack(bottom);
                    }
                    Editor.ScrollTrackToTop(first);
                    Editor.Properties.PerformLayout(Editor);
                    Editor.Canvas.Invalidate();
                }
            }
            else if (newPosition.Track != null)
            {
                // A whole track occupies index to index+1 in the same track units as above.
                SetActiveTrack(newPosition);

                int track = Editor.Model.IndexOfTrack(newPosition.Track);
                int bottom = track + 1;
                if (track < Editor.Properties.FirstTrack || Editor.Properties.LastTrack < bottom)
                {
                    float first = track;
                    if (track > Editor.Properties.FirstTrack)
                    {
                        first = Editor.Properties.CalculateFirstTrack(bottom);
                    }
                    Editor.ScrollTrackToTop(first);
                    Editor.Properties.PerformLayout(Editor);
                    Editor.Canvas.Invalidate();
                }
            }
            else
            {
                SetActiveFrame(newPosition.Frame);
            }

            // Reached only when a target was found.
            e.Handled = true;
        }

        /// <summary>
        /// Draws the drag overlay and the hover ring on top of the canvas. Nothing is drawn during
        /// splitter or header drags. The smoothing mode is saved and restored so later painting is
        /// unaffected by the anti-aliasing switched on here.
        /// </summary>
        protected override void handlePaint(object sender, PaintEventArgs e)
        {
            if (m_mode == ToolMode.DragSplit || m_mode == ToolMode.DragHeader)
            {
                return;
            }

            SmoothingMode smoothingMode = e.Graphics.SmoothingMode;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // The checks run in the same order as in handleMouseUp, so the overlay shows the edit
            // a release would try: split, then split-and-connect with Alt, connect, move.
            if (m_mode == ToolMode.DragConnection)
            {
                if (CanSplit())
                {
                    // A split is shown by drawing the link in the removing colour, with the target
                    // spot ringed in remove style.
                    using (Pen pen = new Pen(Editor.Properties.SpotRemoving))
                    {
                        e.Graphics.DrawLine(pen, m_mouseDownPosition.SpotCenter, m_mouseMovePosition.SpotCenter);
                    }

                    PaintSpot(m_mouseDownPosition, e.Graphics);
                    PaintSpot(m_mouseMovePosition, e.Graphics, true);
                }
                else if (((Keys)Control.ModifierKeys).HasFlag(Keys.Alt) && CanSplitAndConnect())
                {
                    using (Pen pen = new Pen(Editor.Properties.SpotConnection))
                    {
                        e.Graphics.DrawLine(pen, m_mouseDownPosition.SpotCenter, m_mouseMovePosition.SpotCenter);
                    }

                    // Each spot whose link the split-and-connect would cut is ringed in remove
                    // style.
                    IEnumerable<TrackEditorPosition> spots = DetermineSpotsToDisconnect(m_mouseDownPosition, m_mouseMovePosition);
                    foreach (TrackEditorPosition spot in spots)
                    {
                        PaintSpot(spot, e.Graphics, true);
                    }

                    PaintSpot(m_mouseDownPosition, e.Graphics);
                    PaintSpot(m_mouseMovePosition, e.Graphics);
                }
                else if (CanConnect())
                {
                    using (Pen pen = new Pen(Editor.Properties.SpotConnection))
                    {
                        e.Graphics.DrawLine(pen, m_mouseDownPosition.SpotCenter, m_mouseMovePosition.SpotCenter);
                    }

                    PaintSpot(m_mouseDownPosition, e.Graphics);
                    PaintSpot(m_mouseMovePosition, e.Graphics);
                }
                else if (CanMove())
                {
                    using (Pen pen = new Pen(Editor.Properties.SpotConnection))
                    {
                        e.Graphics.DrawLine(pen, m_mouseDownPosition.SpotCenter, m_mouseMovePosition.SpotCenter);
                    }

                    // For a move the source ring uses remove style, because the spot leaves that
                    // place.
                    PaintSpot(m_mouseDownPosition, e.Graphics, true);
                    PaintSpot(m_mouseMovePosition, e.Graphics);
                }
                else
                {
                    // With no valid edit the line ends at the raw mouse point instead of a spot
                    // centre; m_mouseMovePosition is null until the first mouse move.
                    if (m_mouseMovePosition != null)
                    {
                        using (Pen pen = new Pen(Editor.Properties.SpotConnection))
                        {
                            e.Graphics.DrawLine(pen, m_mouseDownPosition.SpotCenter, m_mouseMovePosition.Point);
                        }

                        PaintSpot(m_mouseDownPosition, e.Graphics);
                    }
                }
            }
            else
            {
                // Outside a drag, only the hover ring is drawn.
                if (m_mouseMovePosition != null)
                {
                    PaintSpot(m_mouseMovePosition, e.Graphics);
                }
            }

            e.Graphics.SmoothingMode = smoothingMode;
        }

        /// <summary>
        /// Only a left release after a drag that started on a spot edits anything. With Alt held,
        /// only split-and-connect is tried and nothing falls through to connect or move. Both drag
        /// fields are reset for every button.
        /// </summary>
        protected override void handleMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_mode == ToolMode.DragConnection)
                {
                    if (CanSplit())
                    {
                        DoSplit(m_mouseDownPosition, m_mouseMovePosition);
                    }
                    else if (((Keys)Control.ModifierKeys).HasFlag(Keys.Alt))
                    {
                        if (CanSplitAndConnect())
                        {
                            DoSplitAndConnect(m_mouseDownPosition, m_mouseMovePosition);
                        }
                    }
                    else if (CanConnect())
                    {
                        DoConnect(m_mouseDownPosition, m_mouseMovePosition);
                    }
                    else if (CanMove())
                    {
                        DoMove(m_mouseDownPosition, m_mouseMovePosition);
                    }

                    Editor.Canvas.Invalidate();
                }
            }
            m_mouseDownPosition = null;
            m_mode = ToolMode.Default;
        }

        /// <summary>
        /// The position is recorded for every button, because handleMouseClick reads it for right
        /// clicks too; only the left button chooses a tool mode.
        /// </summary>
        protected override void handleMouseDown(object sender, MouseEventArgs e)
        {
            m_mouseDownPosition = Editor.GetEditorPosition(e.Location);
            if (e.Button == MouseButtons.Left)
            {
                if (m_mouseDownPosition.InVerticalSplitter)
                {
                    m_mode = ToolMode.DragSplit;
                }
                else if (m_mouseDownPosition.OnTrackHeaderBorder)
                {
                    m_mode = ToolMode.DragHeader;
                }
                else if (m_mouseDownPosition.InTrackEditor && m_mouseDownPosition.Spot != null)
                {
                    m_mode = ToolMode.DragConnection;

                    // Pressing a spot also moves the current frame to that spot's frame.
                    Editor.Model.CurrentFrame = m_mouseDownPosition.Frame;

                    Editor.Canvas.Invalidate();
                }
                else
                {
                    m_mode = ToolMode.Default;
                }
            }
        }

        protected override void handleMouseClick(object sender, MouseEventArgs e)
        {
            TrackEditorPosition position = Editor.GetEditorPosition(e.Location);
            // A release more than 5 pixels away in Manhattan distance counts as a drag, not a
            // click; for example, from (10,10) to (14,12) is 4 + 2 = 6, so the click is ignored.
            if (Math.Abs(m_mouseDownPosition.Point.X - e.X) + Math.Abs(m_mouseDownPosition.Point.Y - e.Y) > 5)
            {
                return;
            }
            if (e.Button == MouseButtons.Left)
            {
                if (position.InTrackHeader && position.Track != null)
                {
                    // Only Shift alone or Control alone toggles the track; Remove returns false
                    // when the track was not selected, and it is then added.
                    if (Control.ModifierKeys == Keys.Shift || Control.ModifierKeys == Keys.Control)
                    {
                        if (!Editor.Model.Selection.Remove(position.Track))
                        {
                            Editor.Model.Selection.Add(position.Track);
                        }
                    }
                    else
                    {
                        Editor.Model.Selection.Set(position.Track);
                    }
                }

                // Clicks outside the track area, including header clicks, only set the current
                // frame.
                if (position.InTrackEditor && position.ClosestSection != null)
                {
                    // Alt passes jumpToNextFrame as true.
                    SetActiveSpot(position, Control.ModifierKeys == Keys.Alt);
                }
                else
                {
                    SetActiveFrame(position.Frame);
                    Editor.Canvas.Invalidate();
                }
            }
            else
            {
                // Any button other than left builds a context menu from the same Can… checks used
                // for dragging; a "-" item adds a separator between groups.
                TrackEditorModel model = Editor.Model;

                ContextMenuStrip editorMenu = new ContextMenuStrip
                {
                    ShowCheckMargin = false,
                    ShowImageMargin = true,
                };

                if (position.Spot != null)
                {
                    editorMenu.Items.Add("Select branch", null, (s, a) =>
                    {
                        SelectBranch(position);
                    });
                }

                if (CanRemove(position))
                {
                    editorMenu.Items.Add("-");

                    // A section holding one spot gets the "Remove spot and split" label; both
                    // entries call DoRemove and show Delete as their shortcut, the key handleKeyUp
                    // also maps to DoRemove.
                    if (position.Section.Spots.Length == 1)
                    {
                        ToolStripMenuItem item = editorMenu.Items.Add(
                            "Remove spot and split", Resources.remove_and_split_button_icon_16, (s, a) =>
                            {
                                DoRemove(position);
                            }) as ToolStripMenuItem;
                        if (item != null)
                        {
                            item.ShortcutKeys = Keys.Delete;
                            item.ShowShortcutKeys = true;
                        }
                    }
                    else
                    {
                        ToolStripMenuItem item = editorMenu.Items.Add(
                            "Remove spot", Resources.remove_button_icon_16, (s, a) =>
                            {
                                DoRemove(position);
                            }) as ToolStripMenuItem;
                        if (item != null)
                        {
                            item.ShortcutKeys = Keys.Delete;
                            item.ShowShortcutKeys = true;
                        }
                    }
                }

                // Split entries for the clicked spot alone, before or after it.
                bool hasSplitBefore = CanSplit(position, true);
                bool hasSplitAfter = CanSplit(position, false);
                if (hasSplitBefore || hasSplitAfter)
                {
                    editorMenu.Items.Add("-");
                    if (hasSplitBefore)
                    {
                        editorMenu.Items.Add(
                            "Split before spot", Resources.split_before_button_icon_16, (s, a) =>
                            {
                                DoSplit(position, true);
                            });
                    }
                    if (hasSplitAfter)
                    {
                        editorMenu.Items.Add(
                            "Split after spot", Resources.split_after_button_icon_16, (s, a) =>
                            {
                                DoSplit(position, false);
                            });
                    }
                }

                // Pair entries between the active spot and the clicked one; when a split between
                // them is possible, no connect entries are offered.
                if (model.ActiveSpot != null && model.ActiveSpot.Spot != null)
                {
                    if (CanSplit(model.ActiveSpot, position))
                    {
                        editorMenu.Items.Add("-");
                        editorMenu.Items.Add(
                            "Split between spots", Resources.split_button_icon_16, (s, a) =>
                            {
                                // model.ActiveSpot is read when the item is chosen, not when the
                                // menu is built.
                                DoSplit(model.ActiveSpot, position);
                            });
                    }
                    else
                    {
                        bool connect = CanConnect(model.ActiveSpot, position);
                        bool splitConnect = CanSplitAndConnect(model.ActiveSpot, position);
                        if (connect || splitConnect)
                        {
                            editorMenu.Items.Add("-");
                        }

                        if (connect)
                        {
                            editorMenu.Items.Add(
                                "Connect spots", Resources.connect_button_icon_16, (s, a) =>
                                {
                                    DoConnect(model.ActiveSpot, position);
                                });
                        }
                        if (splitConnect)
                        {
                            editorMenu.Items.Add(
                                "Split and connect spots", Resources.split_and_connect_button_icon_16, (s, a) =>
                                {
                                    DoSplitAndConnect(model.ActiveSpot, position);
                                });
                        }
                    }
                }

                // An empty menu is not shown.
                if (editorMenu.Items.Count > 0)
                {
                    editorMenu.Show(Editor, e.Location);
                }
            }
        }

        /// <summary>
        /// Empty in this class; the key-up and click handlers call it with the position to
        /// activate.
        /// </summary>
        public virtual void SetActiveSpot(TrackEditorPosition position, bool jumpToNextFrame)
        {
        }

        /// <summary>
        /// Empty in this class; called from the "Select branch" menu entry.
        /// </summary>
        public virtual void SelectBranch(TrackEditorPosition position)
        {
        }

        /// <summary>
        /// Stores the new hover position, sets the cursor for the current mode, applies splitter
        /// and header drags, and invalidates the canvas only when something visible changed.
        /// </summary>
        protected override void handleMouseMove(object sender, MouseEventArgs e)
        {
            Spot oldSpot = m_mouseMovePosition?.Spot;
            Section oldSec = m_mouseMovePosition?.ClosestSection;
            int oldFrame = m_mouseMovePosition == null ? -1 : m_mouseMovePosition.Frame;

            m_mouseMovePosition = Editor.GetEditorPosition(e.Location);

            Spot newSpot = m_mouseMovePosition?.Spot;
            Section newSec = m_mouseMovePosition?.ClosestSection;
            int newFrame = m_mouseMovePosition == null ? -1 : m_mouseMovePosition.Frame;

            // Redraw when the hovered spot or section changes, or when the frame changes while
            // over a section, since the ring moves with the frame.
            bool redraw = oldSpot != newSpot || oldSec != newSec || (newSec != null && oldFrame != newFrame);

            // Set from the hover spot: when no edit applies, hovering a spot shows the invalid
            // cursor and empty space shows the default one.
            bool fromValid = newSpot != null;

            if (m_mode == ToolMode.DragConnection)
            {
                if (CanSplit())
                {
                    Editor.Canvas.Cursor = m_cursorSplit;
                }
                else if (((Keys)Control.ModifierKeys).HasFlag(Keys.Alt))
                {
                    if (CanSplitAndConnect())
                    {
                        Editor.Canvas.Cursor = m_cursorSplitAndConnect;
                    }
                    else
                    {
                        Editor.Canvas.Cursor = fromValid ? m_cursorInvalid : m_cursorDefault;
                    }
                }
                else if (CanConnect())
                {
                    Editor.Canvas.Cursor = m_cursorConnect;
                }
                else if (CanMove())
                {
                    Editor.Canvas.Cursor = m_cursorMove;
                }
                else
                {
                    Editor.Canvas.Cursor = fromValid ? m_cursorInvalid : m_cursorDefault;
                }
                // A connection drag always redraws, so the line follows the mouse.
                redraw = true;
            }
            if (m_mode == ToolMode.DragSplit)
            {
                int canvasHeight = Editor.Canvas.Height;
                int y = e.Y;

                // Stored as a fraction of canvas height; for example, y = 150 on a 600-pixel
                // canvas gives 0.25.
                Editor.Properties.VerticalSplit = (float)y / canvasHeight;
                Editor.PerformLayout();
                Editor.Invalidate(true);
            }
            if (m_mode == ToolMode.DragHeader)
            {
                // Clamped between 30 pixels and half the canvas width; for example, on a 400-pixel
                // canvas e.X = 10 gives 30 and e.X = 300 gives 200.
                Editor.Properties.HeaderWidth = Math.Min(Editor.Canvas.Width / 2, Math.Max(30, e.X));
                Editor.PerformLayout();
                Editor.Invalidate(true);
            }
            if (m_mode == ToolMode.Default)
            {
                if (m_mouseMovePosition.InVerticalSplitter)
                {
                    Editor.Canvas.Cursor = Cursors.SizeNS;
                }
                else if (m_mouseMovePosition.OnTrackHeaderBorder)
                {
                    Editor.Canvas.Cursor = Cursors.SizeWE;
                }
                else if (m_mouseMovePosition.Spot != null)
                {
                    Editor.Canvas.Cursor = m_cursorPoint;
                }
                else
                {
                    Editor.Canvas.Cursor = m_cursorDefault;
                }
            }
            if (redraw)
            {
                Editor.Canvas.Invalidate();
            }
        }

        protected override void handleMouseLeave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The parameterless Can… overloads test the current drag, from the mouse-down position to
        /// the hover position.
        /// </summary>
        public virtual bool CanConnect()
        {
            return CanConnect(m_mouseDownPosition, m_mouseMovePosition);
        }

        /// <summary>
        /// Tests whether the two spots may be linked. The pair is ordered by frame, then the
        /// existing outgoing links of the earlier end and incoming links of the later end are
        /// counted and checked against EditMode. Free mode skips the counting.
        /// </summary>
        public virtual bool CanConnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            if (!CanSplitAndConnect(fromPosition, toPosition))
            {
                return false;
            }

            if (EditMode == TrackEditMode.Free)
            {
                return true;
            }

            TrackEditorPosition return1;
            TrackEditorPosition return2;
            if (fromPosition.Frame < toPosition.Frame)
            {
                return1 = fromPosition;
                return2 = toPosition;
            }
            else
            {
                return1 = toPosition;
                return2 = fromPosition;
            }

            // A spot before its section's last frame already continues inside the section, which
            // counts as one branch; only at the last frame do the section's Branches count. For
            // example, a spot at frame 10 in a section covering 5 to 20 counts 1, which Lineage
            // allows and Linear rejects.
            int return1Branches;
            if (return1.Track.IsFreeSpotTrack)
            {
                return1Branches = 0;
            }
            else if (return1.Frame < return1.Section.LastFrame)
            {
                return1Branches = 1;
            }
            else
            {
                return1Branches = return1.Section.Branches == null ? 0 : return1.Section.Branches.Length;
            }

            // Mirrors the branch count: a spot after its section's first frame already has a
            // predecessor in the section, which counts as one merge.
            int return2Merges;
            if (return2.Track.IsFreeSpotTrack)
            {
                return2Merges = 0;
            }
            else if (return2.Frame > return2.Section.FirstFrame)
            {
                return2Merges = 1;
            }
            else
            {
                return2Merges = return2.Section.Merges == null ? 0 : return2.Section.Merges.Length;
            }

            switch (EditMode)
            {
                case TrackEditMode.Linear:
                    {
                        if (return1Branches > 0)
                        {
                            return false;
                        }
                        if (return2Merges > 0)
                        {
                            return false;
                        }
                    }
                    break;

                case TrackEditMode.Lineage:
                    {
                        if (return1Branches > 1)
                        {
                            return false;
                        }
                        if (return2Merges > 0)
                        {
                            return false;
                        }
                    }
                    break;
            }

            return true;
        }

        protected virtual bool CanMove()
        {
            return CanMove(m_mouseDownPosition, m_mouseMovePosition);
        }

        /// <summary>
        /// A move is allowed only on a free-spot track, within the same frame, onto a place that
        /// lies in a section but holds no spot.
        /// </summary>
        public virtual bool CanMove(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            if (fromPosition == null || fromPosition.Spot == null)
            {
                return false;
            }

            if (toPosition == null)
            {
                return false;
            }

            return fromPosition.Track.IsFreeSpotTrack && toPosition.Frame == fromPosition.Frame && toPosition.ClosestSection != null && toPosition.Spot == null;
        }

        public virtual bool CanSplit()
        {
            return CanSplit(m_mouseDownPosition, m_mouseMovePosition);
        }

        /// <summary>
        /// Both positions must be on spots. Within one section the two spots must be neighbours in
        /// Spots; for example, with spots at frames 3, 4 and 7, the ones at 4 and 7 have indices 1
        /// and 2 and qualify. Across sections the earlier spot must be its section's last, the
        /// later one its section's first, and the two sections must list each other as branch and
        /// merge.
        /// </summary>
        public virtual bool CanSplit(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            foreach (TrackEditorPosition position in new TrackEditorPosition[] { fromPosition, toPosition })
            {
                if (position == null || position.Track == null || position.Section == null || position.Section.Spots == null || position.Section.Spots.Length == 0 || position.Spot == null)
                {
                    return false;
                }
            }

            if (fromPosition.Section == toPosition.Section)
            {
                int i1 = Array.IndexOf(fromPosition.Section.Spots, fromPosition.Spot);
                int i2 = Array.IndexOf(toPosition.Section.Spots, toPosition.Spot);
                return Math.Abs(i1 - i2) == 1;
            }
            else
            {
                if (fromPosition.Frame == toPosition.Frame)
                {
                    return false;
                }

                TrackEditorPosition beforePos = fromPosition.Frame < toPosition.Frame ? fromPosition : toPosition;
                TrackEditorPosition afterPos = fromPosition.Frame > toPosition.Frame ? fromPosition : toPosition;
                if (beforePos.Spot == beforePos.Section.Spots[beforePos.Section.Spots.Length - 1] &&
                    afterPos.Spot == afterPos.Section.Spots[0] &&
                    beforePos.Section.Branches != null && beforePos.Section.Branches.Contains(afterPos.Section) &&
                    afterPos.Section.Merges != null && afterPos.Section.Merges.Contains(beforePos.Section))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Before is possible when the spot is not at its section's first frame or the section has
        /// merges; after is possible when it is not at the last frame or the section has branches.
        /// </summary>
        public virtual bool CanSplit(TrackEditorPosition position, bool before)
        {
            if (position == null || position.Track == null || position.Section == null || position.Section.Spots == null || position.Section.Spots.Length == 0 || position.Spot == null)
            {
                return false;
            }

            if (before)
            {
                if (position.Section.FirstFrame < position.Spot.Frame)
                {
                    return true;
                }
                if (position.Section.Merges != null && position.Section.Merges.Length > 0)
                {
                    return true;
                }
            }
            else
            {
                if (position.Section.LastFrame > position.Spot.Frame)
                {
                    return true;
                }
                if (position.Section.Branches != null && position.Section.Branches.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fixed at 1; DetermineSpotsToDisconnect compares branch counts against it.
        /// </summary>
        protected int GetMaxBranchesForSplitAndConnect()
        {
            return 1;
        }

        public virtual bool CanSplitAndConnect()
        {
            return CanSplitAndConnect(m_mouseDownPosition, m_mouseMovePosition);
        }

        /// <summary>
        /// Base gate for connecting: both ends on spots, in different frames and in different
        /// sections. CanConnect adds the EditMode rules on top.
        /// </summary>
        public virtual bool CanSplitAndConnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            if (fromPosition == null || fromPosition.Track == null || fromPosition.Section == null || fromPosition.Spot == null)
            {
                return false;
            }

            if (toPosition == null || toPosition.Track == null || toPosition.Section == null || toPosition.Spot == null)
            {
                return false;
            }

            if (fromPosition.Frame == toPosition.Frame)
            {
                return false;
            }

            if (fromPosition.Section == toPosition.Section)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists the spots whose links a split-and-connect would cut, for the paint preview only.
        /// For the earlier end this is the next spot in its section, or the first spot of every
        /// branch when it sits at the section's last frame. For the later end it is the previous
        /// spot in its section, or the last spot of every merge section.
        /// </summary>
        private IEnumerable<TrackEditorPosition> DetermineSpotsToDisconnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            TrackEditorPosition first;
            TrackEditorPosition last;
            if (fromPosition.Frame < toPosition.Frame)
            {
                first = fromPosition;
                last = toPosition;
            }
            else
            {
                first = toPosition;
                last = fromPosition;
            }

            List<TrackEditorPosition> spots = new List<TrackEditorPosition>();
            int max = GetMaxBranchesForSplitAndConnect();

            if (first.Spot.Frame < first.Section.LastFrame && first.Section.Spots.Length != 0)
            {
                if (max == 1)
                {
                    // First finds the nearest later spot in the section, since Spots is searched
                    // in order.
                    spots.AddRange(Editor.GetEditorPositions(first.Track, first.Section, first.Section.Spots.First(spot => spot.Frame > first.Spot.Frame)));
                }
            }
            else if (first.Section.Branches != null && first.Section.Branches.Length >= max)
            {
                spots.AddRange(first.Section.Branches.SelectMany(branch => Editor.GetEditorPositions(first.Track, branch, branch.Spots[0])));
            }

            if (last.Spot.Frame > last.Section.FirstFrame && last.Section.Spots.Length != 0)
            {
                spots.AddRange(Editor.GetEditorPositions(last.Track, last.Section, last.Section.Spots.Last(spot => spot.Frame < last.Spot.Frame)));
            }
            else if (last.Section.Merges != null && last.Section.Merges.Length > 0)
            {
                spots.AddRange(last.Section.Merges.SelectMany(merge => Editor.GetEditorPositions(last.Track, merge, merge.Spots[merge.Spots.Length - 1])));
            }

            return spots;
        }

        /// <summary>
        /// Requires a spot and excludes free-spot tracks; this check gates only the context menu
        /// entries, while the Delete key calls DoRemove without it.
        /// </summary>
        public virtual bool CanRemove(TrackEditorPosition position)
        {
            if (position == null || position.Track == null || position.Section == null || position.Spot == null)
            {
                return false;
            }

            if (position.Track.IsFreeSpotTrack)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty in this class; called from mouse-up and the "Connect spots" menu entry once
        /// CanConnect has passed.
        /// </summary>
        public virtual void DoConnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
        }

        /// <summary>
        /// Empty in this class; called from mouse-up and the "Split between spots" entry once the
        /// pair overload of CanSplit has passed.
        /// </summary>
        public virtual void DoSplit(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
        }

        /// <summary>
        /// Empty in this class; called from the "Split before spot" and "Split after spot" entries.
        /// </summary>
        public virtual void DoSplit(TrackEditorPosition position, bool before)
        {
        }

        /// <summary>
        /// Empty in this class; called from an Alt mouse-up and the "Split and connect spots"
        /// entry.
        /// </summary>
        public virtual void DoSplitAndConnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
        }

        /// <summary>
        /// Empty in this class; called from mouse-up once CanMove has passed.
        /// </summary>
        public virtual void DoMove(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
        }

        /// <summary>
        /// Empty in this class; called from the Delete key and the remove menu entries.
        /// </summary>
        public virtual void DoRemove(TrackEditorPosition position)
        {
        }

        /// <summary>
        /// Builds a cursor from a named resource stream; the stream is disposed once the
        /// constructor returns.
        /// </summary>
        private static Cursor CreateCursor(string name)
        {
            using (UnmanagedMemoryStream stream = Resources.ResourceManager.GetStream(name))
            {
                return new Cursor(stream);
            }
        }

        /// <summary>
        /// Draws a selection ring as two ellipses over the same rectangle, the outer pen first and
        /// the inner (or removing) pen on top. For example, with SpotSize 10, offset 2 and centre
        /// (50,50), x is 45 and the ring is drawn at (43,43) with size 14. A position with neither
        /// a spot nor a section draws nothing.
        /// </summary>
        private void PaintSpot(TrackEditorPosition position, Graphics g, bool removeStyle = false)
        {
            using (Pen pen = new Pen(removeStyle ? Editor.Properties.SpotRemoving : Editor.Properties.SpotSelectedInner, Editor.Properties.SpotSelectedInnerWidth))
            using (Pen pen2 = new Pen(Editor.Properties.SpotSelectedOuter, Editor.Properties.SpotSelectedOuterWidth))
            {
                int borderOffset = Editor.Properties.SpotSelectedBorderOffset;
                int borderOffsetDoubled = borderOffset * 2;
                int diameter = Editor.Properties.SpotSize;
                int x = position.SpotCenter.X - (diameter / 2);
                int y = position.SpotCenter.Y - (diameter / 2);

                if (position.Spot != null || position.ClosestSection != null)
                {
                    g.DrawEllipse(pen2, x - borderOffset, y - borderOffset, diameter + borderOffsetDoubled, diameter + borderOffsetDoubled);
                    g.DrawEllipse(pen, x - borderOffset, y - borderOffset, diameter + borderOffsetDoubled, diameter + borderOffsetDoubled);
                }
            }
        }
        #endregion Methods

    }
}
