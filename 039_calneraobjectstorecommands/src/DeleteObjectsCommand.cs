/*
 * Deletes objects through the base class helpers: execute and redo both call DeleteStorageObjects,
 * undo calls RestoreStorageObjects, and each returns true. Description, when set, replaces the
 * default text.
 */
namespace calnera.objectstore.commands
{
    /// <summary>
    /// Deletes one or more objects of any type.
    /// </summary>
    public class DeleteObjectsCommand : AbstractDeleteObjectCommand
    {
        public DeleteObjectsCommand(calnera.browser.Document document)
            : base(document)
        {
        }

        public override bool execute()
        {
            DeleteStorageObjects();
            return true;
        }

        public override bool redo()
        {
            DeleteStorageObjects();
            return true;
        }

        public override bool undo()
        {
            RestoreStorageObjects();
            return true;
        }

        public string Description { get; set; }

        public override string getDescription()
        {
            // Zero or one id gives "Delete object"; two or more give "Delete objects".
            return Description ?? (m_instanceIds.Length <= 1 ? "Delete object" : "Delete objects");
        }
    }
}
