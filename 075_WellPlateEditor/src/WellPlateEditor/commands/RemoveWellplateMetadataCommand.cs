/*
 * Undoable command that removes a document's well plate descriptor and can put it back. The
 * constructor captures the current descriptor only when one exists and its size is not empty. That
 * captured reference decides every later call: with nothing captured, canExecute, canUndo, undo
 * and redo all return false. execute simply runs redo, and every successful undo or redo raises
 * the document's well plate changed notification.
 */
using calnera.ImageAbstraction;

namespace WellPlateEditor.commands
{
    class RemoveWellplateMetadataCommand : calnera.browser.commands.UndoableCommand
    {
        readonly private calnera.browser.Document m_document;
        readonly private IWellPlateDescriptor m_previousWellplate;

        /// <summary>
        /// Creates a removal command.
        /// </summary>
        /// <param name="document"></param>
        public RemoveWellplateMetadataCommand(calnera.browser.Document document)
            : base(document, calnera.browser.commands.ChangeType.CT_COMPLEX)
        {
            m_document = document ?? throw new System.ArgumentNullException(nameof(document));
            // Stays null for a missing or empty plate, which turns the command into a no-op.
            m_previousWellplate = null;
            var wellPlate = m_document.ImageContainer.WellPlate;
            if (wellPlate != null)
            {
                // do not save empty descriptors
                if (!wellPlate.Size.IsEmpty)
                {
                    // The reference itself is stored, so undo reinstalls this same descriptor
                    // object.
                    m_previousWellplate = wellPlate;
                }
            }
        }

        public override string getDescription()
        {
            return "Remove well plate setup";
        }

        /// <summary>
        /// true if a well plate was defined within the document
        /// </summary>
        public override bool canExecute()
        {
            // Nothing to remove, so the base checks are skipped.
            if (m_previousWellplate == null)
            {
                return false;
            }
            return base.canExecute();
        }

        public override bool execute()
        {
            return redo();
        }

        /// <summary>
        /// true if a well plate was defined within the document
        /// </summary>
        public override bool canUndo()
        {
            return m_previousWellplate != null;
        }

        public override bool undo()
        {
            if (m_previousWellplate == null)
            {
                return false;
            }
            m_document.ImageContainer.WellPlate = m_previousWellplate;
            // Raised after the assignment so listeners read the restored plate.
            m_document.RaiseWellPlateChanged();
            return true;
        }

        public override bool redo()
        {
            if (m_previousWellplate == null)
            {
                return false;
            }
            // Null clears the plate from the container; the captured reference is kept, so undo
            // and redo can alternate.
            m_document.ImageContainer.WellPlate = null;
            m_document.RaiseWellPlateChanged();
            return true;
        }
    }
}
