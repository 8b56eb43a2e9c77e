/*
 * Adds a new tag with TagName and TagData in the given scope and attaches it to the command's
 * objects. If a tag with that name already exists in the scope, execute returns false and m_tagId
 * stays unset. Redo and undo reuse the id saved by execute to add the tag to the same objects or
 * remove it from them, and each raises a tag change. The audit entry records the tag name.
 */
using calnera.browser;
using imagecore.interop;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// A command to apply a new tag to the specified objects. The command handles the case where an existing tag is applied.
    /// </summary>
    public class CreateTagCommand : AbstractMultiObjectCommand
    {
        /// <summary>
        /// 0 until execute inserts the tag; redo and undo rely on it.
        /// </summary>
        private long m_tagId;
        private ScopeID m_scopeId;

        public CreateTagCommand(Document document, ScopeID scopeId)
            : base(document)
        {
            this.m_scopeId = scopeId;
        }

        public string TagName { get; set; }

        public string TagData { get; set; }

        public ScopeID ScopeId => m_scopeId;

        public long CreatedTagId => m_tagId;

        public override bool execute()
        {
            IObjectStoreFactory fact = GetFactory();
            // The using block disposes the commands object even when the method returns early
            // inside it.
            using (IObjectStoreCommands commands = fact.CreateCommands())
            {

                // A tag with the same name in this scope ends execute with false before anything
                // is inserted or attached.
                if (commands.FindTag(TagName, m_scopeId).HasValue)
                {
                    // Tag all ready available!
                    return false;
                }

                m_tagId = commands.InsertTag(TagName, m_scopeId, TagData);
                commands.AddTag(m_instanceIds, m_tagId);
            }

            RaiseObjectsChanged(ObjectModification.Tags);
            return true;

        }

        public override bool redo()
        {
            IObjectStoreFactory fact = GetFactory();
            using (IObjectStoreCommands commands = fact.CreateCommands())
            {
                // Redo does not check for the name again; it reattaches the tag id saved by
                // execute.
                commands.AddTag(m_instanceIds, m_tagId);
            }
            RaiseObjectsChanged(ObjectModification.Tags);
            return true;
        }

        /// <summary>
        /// Removes the tag again.
        /// </summary>
        /// <see cref="canUndo"/>
        public override bool undo()
        {
            IObjectStoreFactory fact = GetFactory();
            using (IObjectStoreCommands commands = fact.CreateCommands())
            {
                commands.RemoveTag(m_instanceIds, m_tagId);
            }
            RaiseObjectsChanged(ObjectModification.Tags);
            return true;
        }

        override public string getDescription()
        {
            return "Add object tag(s)";
        }

        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            var entry = new AuditTrailEntry();
            entry.AddProperty("Tag", TagName);
            return entry;
        }
    }
}
