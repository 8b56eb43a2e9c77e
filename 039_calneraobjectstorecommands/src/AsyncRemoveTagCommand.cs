/*
 * Holds tag-to-object links and style rules to be removed together; these are filled through
 * InternalAddTag and InternalAddStyles, and execute itself does nothing. Redo removes each
 * recorded tag from its objects and deletes the rules by id. Undo re-adds the links and reinserts
 * the stored rules. Both then call RaiseChangedEvents, which also serves as the notification step
 * after asynchronous work.
 */
using calnera.browser;
using calnera.browser.commands;
using imagecore.interop;
using System.Linq;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Removes a tag together with the style rules.
	/// The command is undoable, but cannot be applied to the refreshed stores (@see IsModified).
	/// </summary>
	internal class AsyncRemoveTagCommand : AbstractObjectCommand, IAsynchronousCommand
	{
		private readonly System.Collections.Generic.List<RemoveTagItem> m_items = new();
		private readonly System.Collections.Generic.List<StyleRule> m_styleRules = new();

		/// <summary>
		/// One removed tag: its id, the name used for the audit trail, and the objects it was taken
		/// from.
		/// </summary>
		private class RemoveTagItem
		{
			public long TagId;
			public string TagName;
			public long[] ObjectIds;
		}

		public AsyncRemoveTagCommand(Document document)
			: base(document)
		{
		}

		public override bool execute()
		{
			return true;
		}


		internal void InternalAddTag(long tagId, string tagName, long[] objectIds)
		{
			// Null or empty object lists are dropped, so every stored item has at least one object
			// id.
			if (objectIds != null && objectIds.Length > 0)
				m_items.Add(new RemoveTagItem { TagId = tagId, TagName = tagName, ObjectIds = objectIds });
		}

		internal void InternalAddStyles(StyleRule[] styleRules)
		{
			m_styleRules.AddRange(styleRules);
		}

		internal void RaiseChangedEvents()
		{
			// invoked from UI thread after async execution
			if (m_items.Count == 1)
				RaiseObjectsChanged(m_items[0].ObjectIds, ObjectModification.TAGS);
			else if (m_items.Count > 1)
			{
                // Ids from several tags are merged into a SortedSet, so an object reported under
                // more than one tag appears only once, in ascending order. Example: [3,1] and
                // [1,5] become [1,3,5].
                System.Collections.Generic.SortedSet<long> changeIds = new(m_items[0].ObjectIds);
				foreach (var item in m_items.Skip(1))
				{
					changeIds.UnionWith(item.ObjectIds);
				}

				RaiseObjectsChanged(changeIds.ToArray(), ObjectModification.TAGS);
			}
			// The style-rule reset event is raised only when rules were recorded.
			if (m_styleRules.Count > 0)
				m_document.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(UseAnalysisStore));
			RaiseTagsChanged();
		}

		public override bool redo()
		{
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
				foreach (var item in m_items)
				{
					commands.RemoveTag(item.ObjectIds, item.TagId);
				}
				foreach (var rule in m_styleRules)
				{
					commands.RemoveStyleRule(rule.Id);
				}
			}
			RaiseChangedEvents();
			return true;
		}

		public override bool undo()
		{
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
				foreach (var item in m_items)
				{
					commands.AddTag(item.ObjectIds, item.TagId);
				}
				foreach (var rule in m_styleRules)
				{
					// The full StyleRule objects kept from InternalAddStyles are reinserted, not
					// only their ids.
					commands.InsertStyleRule(rule);
				}
			}
			RaiseChangedEvents();
			return true;
		}

		public override string getDescription()
		{
			return $"Remove Tag and its style rules";
		}

		protected override AuditTrailEntry CreateAuditTrailEntry()
		{
			AuditTrailEntry v = new();
			v.AddProperty("Tags", string.Join(", ", m_items.Select(x => x.TagName)));
			// Style rule ids are joined with a bare comma, while tag names use comma and space.
			v.AddProperty("Style rules", string.Join(",", m_styleRules.Select(style => style.Id)));
			return v;
		}
	}
}
