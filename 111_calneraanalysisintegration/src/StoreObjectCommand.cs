/*
 * Undoable history entry for analysis objects that are already in the storages, so execute does
 * nothing. Undo deletes the stored objects and removes any attached style rules by id. Redo
 * restores the objects and reinserts the same rules. An objects-changed notification is raised
 * only when style rules are set. The description starts as a fixed label and returns to it when
 * set to null.
 */
namespace calnera.analysis.integration
{
    using calnera.browser;
    using calnera.objectstore.commands;
    using interop = calnera.objectstore;

    internal class StoreObjectCommand
        : AbstractDeleteObjectCommand, analysis.core.IAnalysisOperationCommand
    {
        /// <summary>
        /// Set through SetStyleRules; while null, undo and redo affect only the storage objects.
        /// </summary>
        private interop.StyleRule[] m_styleRules;
        private string m_description;

        public StoreObjectCommand(Document document)
            : base(document)
        {
            m_description = "Store Analysis Objects";
        }

        public override bool execute()
        {
            // The storages already contain the data
            return true;
        }

        public override bool redo()
        {
            // recreate the objects
            RestoreStorageObjects();

            // recreate the style rules
            if (m_styleRules != null)
            {
                // The store and its command set are opened per call and disposed at once, so
                // nothing is held between undo and redo.
                using (interop.IObjectStore objStore = GetObjectStore())
                {
                    using (interop.IObjectStoreCommands cmds = objStore.CreateCommands())
                    {
                        foreach (interop.StyleRule rule in m_styleRules)
                        {
                            cmds.InsertStyleRule(rule);
                        }
                    }
                }

                RaiseObjectsChanged(
                    ObjectModification.ObjectAdded | ObjectModification.StyleChange);
            }

            return true;
        }

        public override bool undo()
        {
            // remove the objects
            DeleteStorageObjects();

            // delete the style rules
            if (m_styleRules != null)
            {
                using (interop.IObjectStore objStore = GetObjectStore())
                {
                    using (interop.IObjectStoreCommands cmds = objStore.CreateCommands())
                    {
                        foreach (interop.StyleRule rule in m_styleRules)
                        {
                            // Rules are removed by id, so each rule in the array must still carry
                            // the id it was inserted with in redo.
                            cmds.RemoveStyleRule(rule.Id);
                        }
                    }
                }

                RaiseObjectsChanged(
                    ObjectModification.ObjectAdded | ObjectModification.StyleChange);
            }

            return true;
        }

        public override string getDescription()
        {
            return m_description;
        }

        public void setDescription(string value)
        {
            // Null resets to the default label, so getDescription never returns null.
            if (value != null)
            {
                m_description = value;
            }
            else
            {
                m_description = "Store Analysis Objects";
            }
        }

        internal void SetStyleRules(interop.StyleRule[] styleRules)
        {
            m_styleRules = styleRules;
        }
    }
}
