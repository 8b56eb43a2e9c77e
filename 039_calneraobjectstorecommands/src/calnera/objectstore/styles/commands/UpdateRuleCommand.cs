/*
 * Applies a batch of style rule creations, updates and deletions for one scope as an undoable
 * command, and builds such batches from a list of desired tag rules. Every store change is
 * recorded as UndoInfo in the order it is made, and any tag created along the way is recorded as
 * UndoTagInfo. Undo replays the rule records backwards with the opposite action and then drops the
 * created tags; redo recreates the tags with their old Ids and replays the rule records forwards.
 * CreateUpdateRulesCommand compares desired rules with stored ones by tag name and wraps one
 * command per scope in a CombinedCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;

namespace calnera.objectstore.styles.commands
{

    public class UpdateRuleEntry
    {
        private UpdateRuleEntry(StyleRule rule, UpdateRuleChange change)
        {
            Rule = rule;
            Change = change;
        }
        public StyleRule Rule { get; }
        public UpdateRuleChange Change { get; }
        public static UpdateRuleEntry Remove(long id)
        {
            // Only the Id is filled in, which is all the delete path reads.
            return new UpdateRuleEntry(new StyleRule { Id = id }, UpdateRuleChange.Delete);
        }
        public static UpdateRuleEntry CreateOrUpdate(StyleRule styleRule)
        {
            // A rule with a positive Id is treated as already stored; an Id of 0 or less means it
            // is new.
            return new UpdateRuleEntry(styleRule, styleRule.Id > 0 ? UpdateRuleChange.Update : UpdateRuleChange.Create);
        }
    }

    public class UpdateRuleCommand : AbstractObjectStoreCommand
    {
        private readonly ScopeID m_scopeId;
        private readonly UpdateRuleEntry[] m_entries;
        private readonly bool m_createTagIfNeeded;

        private readonly List<UndoInfo> m_undoInfo = new List<UndoInfo>();
        private readonly List<UndoTagInfo> m_undoTagInfo = new List<UndoTagInfo>();

        public UpdateRuleCommand(Document document, ScopeID scopeId, UpdateRuleEntry[] entries, bool createTagIfNeeded = false)
            : base(document)
        {
            m_scopeId = scopeId;
            m_entries = entries;
            m_createTagIfNeeded = createTagIfNeeded;
        }

        public override bool execute()
        {
            try
            {
                return ExecuteCore();
            }
            catch
            {
                // Rolls back the changes recorded so far before the exception propagates.
                undo();
                throw;
            }
        }

        private bool ExecuteCore()
        {
            using (var commands = GetFactory().CreateCommands())
            {
                // Only rules that will be inserted and whose tag has no Id yet need to be resolved
                // by name.
                foreach (var rule in m_entries
                    .Where(entry => entry.Change != UpdateRuleChange.Delete)
                    .Select(entry => entry.Rule)
                    .Where(rule => rule.Tag != null && rule.Tag.Id == 0))
                {
                    var tagId = commands.FindTag(rule.Tag.Name, m_scopeId);
                    if (!tagId.HasValue)
                    {
                        if (m_createTagIfNeeded)
                        {
                            tagId = commands.InsertTag(rule.Tag.Name, m_scopeId, null);
                            m_undoTagInfo.Add(new UndoTagInfo { TagId = tagId.Value, Name = rule.Tag.Name });
                        }
                        else
                        {
                            LogManager.GetLogger(typeof(UpdateRuleCommand)).ErrorFormat("Could not resolve tag {0}", rule.Tag.Name);
                            // Returns without raising the reset event; tags created for earlier
                            // rules in this loop stay in the store and in m_undoTagInfo.
                            return false;
                        }
                    }
                    // The Id is written onto the entry's own rule, so InsertStyleRule later sees
                    // the resolved tag.
                    rule.Tag.Id = tagId.Value;
                }
                // All removals come before any insert, so an update becomes a removal of the old
                // rule followed by a fresh insert.
                foreach (var entry in m_entries.Where(x => x.Change == UpdateRuleChange.Delete || x.Change == UpdateRuleChange.Update))
                {
                    // The stored rule is read before removal so undo can reinsert it in full.
                    var undoInfo = UndoInfo.Remove(commands.GetStyleRule(entry.Rule.Id));
                    m_undoInfo.Add(undoInfo);

                    commands.RemoveStyleRule(entry.Rule.Id);
                }
                foreach (var entry in m_entries.Where(x => x.Change == UpdateRuleChange.Update))
                {
                    var ruleId = commands.InsertStyleRule(entry.Rule);
                    // The rule is read back by the Id the insert returned, so undo and redo work
                    // with the stored form.
                    m_undoInfo.Add(UndoInfo.Create(commands.GetStyleRule(ruleId)));
                }
                foreach (var entry in m_entries.Where(x => x.Change == UpdateRuleChange.Create))
                {
                    var ruleId = commands.InsertStyleRule(entry.Rule);
                    m_undoInfo.Add(UndoInfo.Create(commands.GetStyleRule(ruleId)));
                }
            }
            m_document.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(UseAnalysisStore));
            return true;
        }

        public override bool undo()
        {
            using (var commands = GetFactory().CreateCommands())
            {
                // Reversed so the last change is undone first: a removal record is reinserted and
                // a creation record is removed.
                foreach (var undoInfo in m_undoInfo.Reverse<UndoInfo>())
                {
                    if (undoInfo.IsRemove)
                    {
                        commands.InsertStyleRule(undoInfo.Rule);
                    }
                    else
                    {
                        commands.RemoveStyleRule(undoInfo.Rule.Id);
                    }
                }
                foreach (var undoTagInfo in m_undoTagInfo)
                {
                    if (undoTagInfo.ObjectIds == null)
                    {
                        // The objects carrying the tag are captured only on the first undo, before
                        // the tag is removed, so every redo can reattach them.
                        undoTagInfo.ObjectIds = commands.GetRawObjectsForTag(undoTagInfo.TagId).ToArray();
                    }
                    commands.RemoveTag(undoTagInfo.TagId);
                }
            }
            m_document.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(UseAnalysisStore));
            return true;
        }

        public override bool redo()
        {
            using (var commands = GetFactory().CreateCommands())
            {
                foreach (var undoTagInfo in m_undoTagInfo)
                {
                    // Tags come back first, with their old Ids, so the replayed rules point at
                    // existing tags.
                    commands.InsertTagWithId(undoTagInfo.TagId, undoTagInfo.Name, m_scopeId, null);
                    if (undoTagInfo.ObjectIds != null && undoTagInfo.ObjectIds.Length > 0)
                    {
                        commands.AddTag(undoTagInfo.ObjectIds, undoTagInfo.TagId);
                    }
                }
                foreach (var undoInfo in m_undoInfo)
                {
                    if (undoInfo.IsRemove)
                    {
                        commands.RemoveStyleRule(undoInfo.Rule.Id);
                    }
                    else
                    {
                        commands.InsertStyleRule(undoInfo.Rule);
                    }
                }
            }
            m_document.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(UseAnalysisStore));
            return true;
        }

        public override string getDescription()
        {
            return "Update style rules";
        }

        /// <summary>
        /// Returns null when there is nothing to change.
        /// </summary>
        public static CombinedCommand CreateUpdateRulesCommand(Document document, StyleRule[] newStyleRules, bool useAnalysis)
        {

            if (newStyleRules == null || newStyleRules.Length == 0)
            {
                return null;
            }

            var commands = new List<UpdateRuleCommand>();
            using (var scoper = document.GetObjectStoreFactory(useAnalysis).CreateCommands())
            {
                foreach (var scopeRules in newStyleRules.GroupBy(style => style.ScopeID))
                {
                    var scopeId = scopeRules.Key;
                    var oldScopeStyles = scoper.GetScopeStyleRules(scopeId).ToList();
                    var updates = new List<UpdateRuleEntry>(newStyleRules.Length);
                    foreach (var newStyle in scopeRules)
                    {
                        // Rules without a tag name are skipped.
                        if (newStyle != null && newStyle.Tag != null && newStyle.Tag.Name != null)
                        {
                            string tagName = newStyle.Tag.Name;

                            var oldStyle = oldScopeStyles.FirstOrDefault(x => x.Tag?.Name == tagName);
                            if (oldStyle != null)
                            {
                                // Only a changed style produces an entry; the stored rule is
                                // edited in place, so it keeps its Id and becomes an Update.
                                if (oldStyle.Style != newStyle.Style)
                                {
                                    oldStyle.Style = newStyle.Style;
                                    updates.Add(UpdateRuleEntry.CreateOrUpdate(oldStyle));
                                }
                            }
                            else
                            {
                                // A new rule carries only the tag name; its tag Id of 0 is
                                // resolved, or the tag is created, when the command executes.
                                var updatedStyle = new StyleRule
                                {
                                    ScopeID = scopeId,
                                    Style = newStyle.Style,
                                    Tag = new ObjectTag { Name = tagName }
                                };
                                updates.Add(UpdateRuleEntry.CreateOrUpdate(updatedStyle));
                            }
                        }
                    }
                    if (updates.Count > 0)
                    {
                        // When the scope gains changes and has no rule without a tag, an empty
                        // tagless rule is created first. Example: stored rules {a: X} and new
                        // rules {a: Y, b: Z} give [Create tagless, Update a, Create b].
                        if (!oldScopeStyles.Any(style => style.Tag == null))
                        {
                            updates.Insert(0, UpdateRuleEntry.CreateOrUpdate(new StyleRule() { ScopeID = scopeId }));
                        }
                        // createTagIfNeeded is true because new entries may name tags that do not
                        // exist yet.
                        commands.Add(new UpdateRuleCommand(document, scopeId, updates.ToArray(), createTagIfNeeded: true));
                    }
                }
                if (commands.Count > 0)
                {
                    return new CombinedCommand(document, "Update style rules", commands.ToArray());
                }

                return null;
            }
        }

        /// <summary>
        /// IsRemove true means execute removed Rule, so undo inserts it again; false means execute
        /// inserted Rule, so undo removes it.
        /// </summary>
        private class UndoInfo
        {
            private UndoInfo(StyleRule rule, bool isRemove)
            {
                Rule = rule;
                IsRemove = isRemove;
            }
            public static UndoInfo Remove(StyleRule rule)
            {
                return new UndoInfo(rule, true);
            }
            public static UndoInfo Create(StyleRule rule)
            {
                return new UndoInfo(rule, false);
            }
            public StyleRule Rule { get; private set; }
            public Boolean IsRemove { get; private set; }
        }

        /// <summary>
        /// ObjectIds stays null until the first undo fills it.
        /// </summary>
        private class UndoTagInfo
        {
            public Int64 TagId;
            public String Name;
            public Int64[] ObjectIds;
        }
    }
}
