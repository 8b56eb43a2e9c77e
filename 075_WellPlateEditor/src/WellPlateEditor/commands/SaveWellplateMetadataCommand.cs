/*
 * Undoable command that replaces a document's well plate descriptor with a given one. execute
 * records the current descriptor as the undo target only when its size is not empty, then installs
 * the new descriptor through redo. m_canUndo is set by redo and cleared by undo, and canUndo
 * reports it. Undo restores the recorded descriptor, or null when none was recorded.
 */
using calnera.ImageAbstraction;

namespace WellPlateEditor.commands
{
    class SaveWellplateMetadataCommand : calnera.browser.commands.UndoableCommand
    {
        calnera.browser.Document m_document;
        IWellPlateDescriptor m_newWellplate;

        // on undo this metadata will be reset within document
        IWellPlateDescriptor m_oldWellplate;

        bool m_canUndo;

        public SaveWellplateMetadataCommand(calnera.browser.Document document, IWellPlateDescriptor wellplate)
            : base(document, calnera.browser.commands.ChangeType.CT_COMPLEX)
        {
            m_document = document;
            m_newWellplate = wellplate;
        }

        public override bool execute()
        {
            // Reset first so a repeated execute cannot keep a target captured earlier.
            m_oldWellplate = null;
            // With no plate in the document, a fresh descriptor is used, and it only becomes the
            // undo target if its size is not empty.
            var wellplate = m_document?.ImageContainer.WellPlate ?? new WritableWellPlateDescriptor();
            // do not save empty descriptors
            if (!wellplate.Size.IsEmpty)
            {
                m_oldWellplate = wellplate;
            }
            return redo();
        }

        public override string getDescription()
        {
            return "Update well plate setup";
        }

        /// <summary>
        /// true if a <em>wellplate</em> was given
        /// </summary>
        public override bool canExecute()
        {
            if (m_newWellplate == null)
            {
                return false;
            }
            return base.canExecute();
        }

        /// <summary>
        /// true after the well plate was set and not yet undone
        /// </summary>
        public override bool canUndo()
        {
            return m_canUndo;
        }

        public override bool undo()
        {
            m_canUndo = false;
            // When no non-empty plate existed before execute, this is null and undo removes the
            // plate.
            m_document.ImageContainer.WellPlate = m_oldWellplate;
            m_document.RaiseWellPlateChanged();
            return true;
        }

        public override bool redo()
        {
            // Set before the assignment, so canUndo is true once the new plate is in place.
            m_canUndo = true;
            m_document.ImageContainer.WellPlate = m_newWellplate;
            m_document.RaiseWellPlateChanged();
            return true;
        }
    }
}
