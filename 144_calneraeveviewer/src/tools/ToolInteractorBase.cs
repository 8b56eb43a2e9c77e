/*
 * Shared base for the viewer's interactors: it holds the viewer model and the owning tool, reads
 * modifier keys and manages a tool override cursor. Its slice-interaction hook sets a move or
 * rotate cursor while a slice handle is hovered and clears it when the hover ends. The
 * IsToolOverrideCursorSet flag makes sure a reset only clears a cursor that this interactor set
 * itself.
 */
using calnera.browser;
using calnera.browser.util;
using calnera.eve;
using System;
using System.Windows.Forms;

namespace calnera.eveviewer.tools
{
    internal class ToolInteractorBase : ISliceAwareInteractor
    {
        protected Tool? m_parent;

        /// <summary>
        /// Loaded once when the type is first used and shared by all instances.
        /// </summary>
        public static Cursor MoveDiagonalCursor = CursorFactory.LoadCursor(TeltaTec.Resources.Cursors.arrows_move_diagonal_up_cursor);
        protected EveViewerModel m_viewerModel { get; }

        public const int DefaultMinMouseMoveDelta = 4;

        protected ToolInteractorBase(EveViewerModel viewerModel, Tool? tool)
        {
            m_viewerModel = viewerModel;
            // SetParent is virtual, so an override in a subclass runs here, before that subclass's
            // constructor body.
            SetParent(tool);
        }

        protected virtual Boolean IsInAltMode()
        {
            // Control.ModifierKeys reads the keyboard state at the moment of the call, not the
            // state carried by any particular event.
            return (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
        }

        protected virtual Boolean IsInCtrlMode()
        {
            return (Control.ModifierKeys & Keys.Control) == Keys.Control;
        }

        protected virtual Boolean IsInShiftMode()
        {
            return (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
        }

        protected Boolean IsToolOverrideCursorSet
        {
            get; private set;
        }

        public virtual void SetParent(Tool? tool)
        {
            m_parent = tool;
        }

        protected void SetToolOverrideCursor(Cursor cursor)
        {
            // Without a parent nothing is set and the flag stays false, so a later reset does
            // nothing either.
            if (m_parent == null)
            {
                return;
            }

            m_parent.setToolOverrideCursor(cursor);
            IsToolOverrideCursorSet = true;
        }

        protected void ResetToolOverrideCursor()
        {
            // Skips the reset when this interactor has not set a cursor, leaving any current
            // override untouched.
            if (!IsToolOverrideCursorSet)
            {
                return;
            }

            m_parent?.setToolOverrideCursor(null);
            IsToolOverrideCursorSet = false;
        }

        protected Boolean UpdateCursorForSliceHandleInteraction()
        {
            // Move is checked first, so the move cursor wins if both flags are set; a false return
            // means the cursor was not changed.
            if (m_viewerModel.SliceInteraction.IsMoveInteraction)
            {
                SetToolOverrideCursor(MoveDiagonalCursor);
                return true;
            }
            else if (m_viewerModel.SliceInteraction.IsRotateInteraction)
            {
                SetToolOverrideCursor(RotationInteractorTool.RotateFreeCursor);
                return true;
            }

            return false;
        }

        public virtual void SliceInteraction(SliceInteractionEventType eventType, DataSlice slice, int sliceID, System.Drawing.Point mouseLocation)
        {
            // Only hover start and hover end are handled; other event types are ignored here.
            if (eventType == SliceInteractionEventType.SliceHovered)
            {
                UpdateCursorForSliceHandleInteraction();
            }
            else if (eventType == SliceInteractionEventType.SliceHoverEnded)
            {
                ResetToolOverrideCursor();
            }
        }

        /// <summary>
        /// Subclasses override this to report an ongoing interaction of their own; the base reports
        /// none.
        /// </summary>
        public virtual Boolean HasActiveNonSliceInteraction => false;

        protected void SetSliceHandlesEnabled(Boolean enabled)
        {
            // Applies to every slice in the render settings; the second tuple element is not used.
            foreach (var (slice, _) in m_viewerModel.EveCore.Model.RenderSettings.Slices)
            {
                slice.Handle.IsEnabled = enabled;
            }
        }
    }
}
