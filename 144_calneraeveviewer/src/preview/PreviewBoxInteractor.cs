/*
 * Wraps a transformation interactor so mouse input can move preview box faces. A left-button press
 * selects the face under the cursor, dragging moves that face by half the mouse delta, and release
 * finishes the move. Mouse events are still passed to the wrapped interactor, and key, wheel and
 * double-click events go to it alone. The cursor follows the box's hover and handle state through
 * the current tool, using two cursors that are loaded once and shared by all instances.
 */
using System.Resources;
using TeltaTec.Resources;
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.util;
using calnera.eve;
using calnera.eveviewer.tools;
using EveViewerProperties = calnera.eveviewer.Properties;

namespace calnera.eveviewer.preview
{
    /// <summary>
    /// An interactor that handles mouse eventes for resizing preview box
    /// </summary>
    class PreviewBoxInteractor : Interactor
    {
        #region fields

        /// <summary>
        /// Cached static cursors
        /// </summary>
        static Cursor moveArrowsCursor;
        static Cursor moveCursor;

        /// <summary>
        /// Underlying transformation interactor
        /// </summary>
        readonly ExtendedTransformationInteractor baseInteractor;

        private Tool currentTool;
        private PreviewBox previewBox;
        /// <summary>
        /// Location of the previous drag step; each delta is measured from here, not from the press
        /// point.
        /// </summary>
        private Point lastKnownMouseLocation;
        /// <summary>
        /// Set only by a left press and cleared only by a left release.
        /// </summary>
        private bool isMouseDown;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="previewBox">Preview box that is interacted with</param>
        /// <param name="baseInteractor">Interactor to be used for native calnera mouse interaction</param>
        public PreviewBoxInteractor(PreviewBox previewBox, ExtendedTransformationInteractor baseInteractor)
        {
            this.baseInteractor = baseInteractor;
            this.previewBox = previewBox;

            LoadCursors();

            // All four hover and handle transitions just refresh the cursor, so it tracks the
            // box's state as it changes.
            previewBox.HandleHoverStarted += this.OnHandleInteractionChange;
            previewBox.HandleInteractionStarted += this.OnHandleInteractionChange;
            previewBox.HandleInteractionEnded += this.OnHandleInteractionChange;
            previewBox.HandleHoverEnded += this.OnHandleInteractionChange;
        }

        private void OnHandleInteractionChange(object sender, EventArgs args)
        {
            this.UpdateCursor();
        }

        /// <inheritdoc />
        public void disengage(bool rerender) {
            this.baseInteractor.disengage(rerender);
        }

        /// <inheritdoc />
        public void handleKeyDown(Keys key) {
            this.baseInteractor.handleKeyDown(key);
        }

        /// <inheritdoc />
        public void handleKeyUp(Keys key) {
            this.baseInteractor.handleKeyUp(key);
        }

        /// <inheritdoc />
        public void handleMouseDoubleClick(Point location, MouseButtons button) {
            this.baseInteractor.handleMouseDoubleClick(location, button);
        }

        /// <inheritdoc />
        public void handleMouseDown(Point location, MouseButtons button) {
            if (button == MouseButtons.Left) {
                this.isMouseDown = true;
                this.lastKnownMouseLocation = location;
                // The face is chosen before forwarding, and the press is still forwarded, so the
                // wrapped interactor sees it too.
                this.previewBox.SelectBoxFace(location);
                UpdateCursor();
            }
            this.baseInteractor.handleMouseDown(location, button);
        }

        /// <inheritdoc />
        public void handleMouseMove(Point newLoc) {
            // The wrapped interactor sees the move first, before the box is changed.
            this.baseInteractor.handleMouseMove(newLoc);
            if (this.isMouseDown && this.previewBox.HasSelectedFace) {
                // Previous minus new, halved: moving the mouse 10 pixels right gives dX = -5.
                float dX = 0.5f * (this.lastKnownMouseLocation.X - newLoc.X);
                float dY = 0.5f * (this.lastKnownMouseLocation.Y - newLoc.Y);
                this.previewBox.MoveBoxFace(dX, dY);
                // Updating this each step keeps the moves incremental.
                this.lastKnownMouseLocation = newLoc;
            } else {
                // Without a drag on a selected face, only the hover state changes.
                this.previewBox.UpdateHoverState(newLoc);
            }

            UpdateCursor();
        }

        /// <inheritdoc />
        public void handleMouseUp(Point location, MouseButtons button) {
            if (button == MouseButtons.Left) {
                this.isMouseDown = false;
                // Runs on every left release, even when no face was selected.
                this.previewBox.FinishMoveBox();
                this.UpdateCursor();
            }

            this.baseInteractor.handleMouseUp(location, button);
        }

        /// <inheritdoc />
        public void handleMouseWheel(float delta, Point location) {
            this.baseInteractor.handleMouseWheel(delta, location);
        }

        #region properties

        public Tool CurrentTool {
            get { return this.currentTool; }
            set {
                this.currentTool = value;
                // The wrapped interactor gets the same tool as its parent.
                this.baseInteractor.SetParent(value);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Updates mouse cursor
        /// </summary>
        void UpdateCursor() {
            // Until CurrentTool is assigned there is no tool to set a cursor on.
            if (this.CurrentTool == null) {
                return;
            }

            // do not change cursor if we are in the middle of other interaction
            if (this.baseInteractor.IsInteracting) {
                return;
            }

            // Hovering or dragging a handle takes priority over hovering the box; null is passed
            // when neither applies.
            if (this.previewBox.HasHoveredHandle || this.previewBox.HasInteractingHandle) {
                CurrentTool.setToolOverrideCursor(moveArrowsCursor);
            } else if (this.previewBox.IsBoxHovered) {
                CurrentTool.setToolOverrideCursor(moveCursor);
            } else {
                CurrentTool.setToolOverrideCursor(null);
            }
        }

        /// <summary>
        /// Loads cursors from resources
        /// </summary>
        void LoadCursors() {
            // The cursors are static and loaded only while still null, so later instances reuse
            // them. A load failure is ignored and leaves that cursor null, and it is then passed
            // to setToolOverrideCursor as it is.
            try {
                if (moveArrowsCursor == null)
                {
                    moveArrowsCursor = CursorFactory.LoadCursor(global::TeltaTec.Resources.Cursors.arrows_move_diagonal_up_cursor);
                }
                if (moveCursor == null)
                {
                    moveCursor = CursorFactory.LoadCursor(EveViewerProperties.Resources.cursor_arrows_move_4way_straight);
                }
            } catch {
                // continue
            }
        }
        #endregion
    }
}
