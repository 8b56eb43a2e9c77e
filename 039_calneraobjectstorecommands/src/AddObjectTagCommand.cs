/*
 * Adds one or more tag names to the objects in m_instanceIds. Execute takes the scope from the
 * first object, then finds or creates each tag in that scope and attaches it only to objects that
 * do not already carry that name. For each tag it records the tag id and the affected objects in
 * parallel lists, so redo and undo replay exactly those links. Object-changed and tag-changed
 * events follow every operation.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using imagecore.interop;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Adds tag to a set of objects
	/// </summary>
	public class AddObjectTagCommand : AbstractMultiObjectCommand
	{
        /// <summary>
        /// Names requested through SetTag or SetTags; each call replaces the previous set.
        /// </summary>
        private List<string> m_tagName = new List<string>();
        /// <summary>
        /// Parallel to m_instanceIdsM: entry i is the tag id whose newly tagged objects are stored
        /// at index i there.
        /// </summary>
        List<long> m_existingTagId = new List<long>();
        List<long[]> m_instanceIdsM = new List<long[]>();

		public AddObjectTagCommand(Document document) : base(document)
		{
		}

		public void SetTag(string tagName)
		{
			m_tagName.Clear();
			m_tagName.Add(tagName);
		}

        public void SetTags(List<string> tagName) {
            m_tagName.Clear();
            m_tagName.AddRange(tagName);
        }
		
		public override bool execute()
		{
            // With no tags or no objects, execute succeeds without touching the store or raising
            // events.
            if (m_tagName.Count == 0 || m_instanceIds.Length == 0)
				return true;

			using (var commands = GetObjectStoreCommands())
			{
                // Every tag is looked up or created in the first object's scope; if that object
                // has no scope, execute returns false before anything is written.
                ScopeID? scopeId = commands.GetScope(m_instanceIds[0]);
				
				if(!scopeId.HasValue)
					return false;

                foreach (string tagName in m_tagName) {
                    long? tagId = commands.FindTag(tagName, scopeId.Value);
                    if (!tagId.HasValue) {
                        long newTagId = commands.InsertTag(tagName, scopeId.Value);
                        m_existingTagId.Add(newTagId);
                    }
                    else {
                        m_existingTagId.Add(tagId.Value);
                    }

                    // Objects already tagged are matched by tag name. Example: objects [1,2] where
                    // 2 already has "A" gives [1] for tag "A".
                    var checkNew = m_instanceIds.Where(id => !commands.GetTags(id).Any(tag => tag.Name == tagName)).ToArray();
                    m_instanceIdsM.Add(checkNew);
                    // Last() returns the entries appended just above for this tag name.
                    commands.AddTag(m_instanceIdsM.Last(), m_existingTagId.Last());
                }
			}
			RaiseObjectsChanged(ObjectModification.TAGS);
			RaiseTagsChanged();
			return true;
		}

		public override bool redo()
		{
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
                for (int i = 0; i < m_instanceIdsM.Count(); i++) {
                    commands.AddTag(m_instanceIdsM[i], m_existingTagId[i]);
                }
			}
			RaiseObjectsChanged(ObjectModification.TAGS);
			RaiseTagsChanged();
			return true;
		}

		public override bool undo()
		{
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
                for (int i = 0; i < m_instanceIdsM.Count(); i++) {
                    // Links are removed only from objects that lacked the tag, so objects tagged
                    // beforehand keep it; tags created by InsertTag are not deleted here.
                    commands.RemoveTag(m_instanceIdsM[i], m_existingTagId[i]);
                }
			}
			RaiseObjectsChanged(ObjectModification.TAGS);
			RaiseTagsChanged();
			return true;
		}

		public override string getDescription()
		{
			return "Add object tag(s)";
		}

		protected override AuditTrailEntry CreateAuditTrailEntry()
		{
			AuditTrailEntry v = new AuditTrailEntry();
			// The audit entry lists the requested names, even those that no object newly received.
			v.AddProperty("Tags", string.Join(", ",m_tagName));

			return v;
		}
	}
}
