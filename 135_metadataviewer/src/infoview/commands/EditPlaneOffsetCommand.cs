/*
 * Undoable command that moves one image set, found by its scope id, to a new X/Y plane offset. The
 * command records the previous offset when it runs, so undo can restore it and the audit entry can
 * log old and new positions. execute and redo apply the new offset; undo applies the recorded old
 * one.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction.Sis;
using imagecore.interop;
using System.Drawing;
using System.Windows.Forms;

namespace infoview.commands
{
    public class EditPlaneOffsetCommand : UndoableCommand
    {
        /// <summary>
        /// Stores the id rather than the scope, and looks the image up again on every apply.
        /// </summary>
        private readonly string m_scopeId;
        private Point m_oldOffset;
        private readonly Point m_newOffset;
        private readonly string m_scopeLabel;

        public EditPlaneOffsetCommand(Document document, ScopeBasePtr scope, int planeOffsetX, int planeOffsetY)
            : base(document, ChangeType.X)
        {
            this.m_newOffset = new Point(planeOffsetX, planeOffsetY);
            this.m_scopeId = scope.Id;
            // The label is fixed when the command is built, so the audit entry keeps the name the
            // image set had then.
            this.m_scopeLabel = ScopeLabelProvider.GetLabelUndecorated(document.ImageContainer.GetImage(this.m_scopeId));
        }

        public override bool execute()
        {
            return this.SetOffset(this.m_newOffset, out this.m_oldOffset);
        }

        public override string getDescription()
        {
            return "Set X/Y Offset for Image Set";
        }

        public override bool undo()
        {
            Point newOffset;
            // The offset replaced during undo is not needed, so it is discarded.
            return this.SetOffset(this.m_oldOffset, out newOffset);
        }

        public override bool redo()
        {
            // Captures the old offset again, which after an undo is the offset just restored.
            return this.SetOffset(this.m_newOffset, out this.m_oldOffset);
        }

        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            var entry = new AuditTrailEntry() { Operation = this.getDescription() };
            entry.AddProperty("Image set", this.m_scopeLabel);
            entry.AddChange("Position", $"({m_oldOffset.X},{m_oldOffset.Y})", $"({m_newOffset.X},{m_newOffset.Y})");
            return entry;
        }

        private bool SetOffset(Point offset, out Point oldOffset)
        {
            // The out value is set to Point.Empty before any check. After a failed execute,
            // m_oldOffset is therefore (0,0).
            oldOffset = Point.Empty;

            var document = this.ExecutionContext.getDocument();
            if (document == null)
            {
                return false;
            }

            
            var imageStack = document.TryGetImageStack();
            if (imageStack.IsNull)
            {
                return false;
            }
            // Gives up unless the image stack allows changes under ModifyAllEvenLossy.
            if (!imageStack.IsModificationAllowed(OpenMode.ModifyAllEvenLossy))
            {
                return false;
            }

            var image = document.ImageContainer.GetImage(this.m_scopeId) as SisImage5D;
            if (image == null || image.Scope.IsNull) { return false; }

            // The old offset is the location of the scope's bounding rectangle, read before it
            // changes.
            oldOffset = new Point(image.Scope.BoundingRectangle.Location.X, image.Scope.BoundingRectangle.Location.Y);            
            image.Scope.SetPlaneOffset(offset.X, offset.Y);
            document.fireImageBoundsChanged(image);
            return true;
        }
    }
}
