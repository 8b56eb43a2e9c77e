using calnera.browser;
using calnera.browser.commands;
using imagecore.interop;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Adds a set (Dictionary) of tagids with its object ids to the database.
    /// The command can be undone if objectstore updates not executed (see IsModified)
    /// All added ids and corresponding objects must be included in this command
    /// because the command will remove the objects if undone
    /// </summary>
    internal class AsyncAddTagsToObjectsCommand : AbstractMultiObjectCommand, IAsynchronousCommand
    {
        /// <summary>
        /// The caller owns this dictionary and it is not copied.
        /// </summary>
        private Dictionary<long, long[]> m_modifiedObjectIdsByTagId; // tag id, object ids in which a tag is added in the command

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="document">document to operate on</param>
        /// <param name="modifiedObjectIdsByTagId">dictionary of tag ids with its object ids to be modified</param>
        public AsyncAddTagsToObjectsCommand(Document document, Dictionary<long, long[]> modifiedObjectIdsByTagId) : base(document)
        {
            m_modifiedObjectIdsByTagId = modifiedObjectIdsByTagId;
            // Distinct union of all objects, for example {1:[3,4], 2:[4,5]} gives [3,4,5].
            m_instanceIds = m_modifiedObjectIdsByTagId.Values.SelectMany(x => x).Distinct().ToArray();
        }

        /// <summary>
        /// raises object changed and tags changed events
        /// important to invoke after asynchronous execution 
        /// </summary>
        internal void RaiseChangedEvents()
        {
            // invoked from UI thread after async execution
            RaiseObjectsChanged(ObjectModification.TAGS);
            RaiseTagsChanged();
        }

        /// <summary>
        /// doesnt do anything, execution is done on async thread
        /// </summary>
        public override bool execute()
        {
            // command is executed in async thread
            return true;
        }

        /// <summary>
        /// removes the added tags from the objects
        /// </summary>
        public override bool undo()
        {
            // The factory is resolved per call, so undo and redo act on the current store.
            using (var commands = GetFactory().CreateCommands())
            {
                foreach (long id in m_modifiedObjectIdsByTagId.Keys)
                {
                    commands.RemoveTag(m_modifiedObjectIdsByTagId[id], id);
                }
            }
            RaiseObjectsChanged(ObjectModification.TAGS);
            RaiseTagsChanged();
            return true;
        }

        /// <summary>
        /// re-adds the tags to objects
        /// </summary>
        public override bool redo()
        {
            using (var commands = GetFactory().CreateCommands())
            {
                foreach (long id in m_modifiedObjectIdsByTagId.Keys)
                {
                    commands.AddTag(m_modifiedObjectIdsByTagId[id], id);
                }
            }

            RaiseObjectsChanged(ObjectModification.TAGS);
            RaiseTagsChanged();
            return true;
        }

        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            AuditTrailEntry v = new AuditTrailEntry();

            StringBuilder sb = new StringBuilder();
            // The store created here is not disposed; only its commands object is.
            using (var commands = GetObjectStore().CreateCommands())
            {
                foreach (long key in m_modifiedObjectIdsByTagId.Keys)
                {
                    sb.Append(commands.GetTagName(key) + ": " + m_modifiedObjectIdsByTagId[key].Length.ToString() + ", ");
                }
            }
            string tagname = sb.ToString();
            // Drops the trailing ", "; an empty dictionary would make Substring throw here.
            tagname = tagname.Substring(0, tagname.Length - 2);
            v.AddProperty("Tags", tagname);

            return v;
        }

        public override string getDescription()
        {
            return "Add object tag(s)";
        }
    }
}
