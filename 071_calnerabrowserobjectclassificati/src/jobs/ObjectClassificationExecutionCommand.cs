/*
 * Undoable command that applies a batch of tag assignments and style rules collected from outside
 * through TagToObjects and StyleRules. execute writes nothing. redo adds every tag to its object
 * ids and inserts or replaces the style rules. undo removes the same tags and rules by id. Both
 * redo and undo then call NotifyChanged, which tells the document which objects changed and resets
 * style rules when the batch carries any.
 */
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.objectclassification.jobs
{
    public class ObjectClassificationExecutionCommand : AbstractObjectCommand, IAsynchronousCommand
    {
        public Dictionary<long, List<long>> TagToObjects { get; }
        public List<StyleRule> StyleRules { get; }

        public ObjectClassificationExecutionCommand(Document document) : base(document)
        {
            this.TagToObjects = new Dictionary<long, List<long>>();
            this.StyleRules = new List<StyleRule>();
        }

        public override bool execute()
        {
            return true;
        }

        public override bool redo()
        {
            using (var store = GetFactory().CreateCommands())
            {
                foreach (var item in TagToObjects)
                {
                    store.AddTag(item.Value.ToArray(), item.Key);
                }
                foreach (var rule in StyleRules)
                {
                    // A stored rule in the same scope whose tag name equals this rule's tag name
                    // is removed before the insert, so the result is a replacement. Stored rules
                    // with a null tag or tag name never match.
                    var existingStyles = store.GetScopeStyleRules(rule.ScopeID);
                    var existingStyle = existingStyles?.Where(sr => sr.Tag?.Name != null && sr.Tag.Name == rule.Tag?.Name)?.FirstOrDefault();
                    if (existingStyle != null)
                    {
                        store.RemoveStyleRule(existingStyle.Id);
                    }
                    // The list was read before the removal. So when the replaced rule itself has
                    // this id, the insert goes ahead. For example, rule id 5 replacing stored rule
                    // 5 inserts. If stored rule 3 matched by name while another stored rule
                    // already has id 5, a warning is logged and nothing is inserted.
                    if (rule.Id != existingStyle?.Id && existingStyles != null && existingStyles.Any(sr => sr.Id == rule.Id))
                    {
                        LogManager.GetLogger(typeof(ObjectClassificationExecutionCommand)).LogWarning("Cannot add style rule. A rule with the same ID already exists.");
                    }
                    else
                    {
                        store.InsertStyleRule(rule);
                    }
                }
            }
            this.NotifyChanged();
            return true;
        }

        public override bool undo()
        {
            using (var store = GetFactory().CreateCommands())
            {
                foreach (var item in TagToObjects)
                {
                    // Removes, for each tag, exactly the object ids that redo added under it.
                    store.RemoveTag(item.Value.ToArray(), item.Key);
                }
                foreach (var rule in StyleRules)
                {
                    // Each rule is removed by its own id.
                    store.RemoveStyleRule(rule.Id);
                }
            }
            this.NotifyChanged();
            return true;
        }

        public override string getDescription()
        {
            return "Manual object classification";
        }

        public void NotifyChanged()
        {
            // The SortedSet merges the lists so that an object filed under several tags is
            // reported once, in ascending order. For example, {7:[4,2], 9:[2,8]} gives [2,4,8].
            var allObjects = new SortedSet<long>();
            foreach (List<long> ids in TagToObjects.Values)
            {
                allObjects.UnionWith(ids);
            }
            var ev = new ObjectEventArgs(ObjectModification.Tag, allObjects.ToArray(), this.UseAnalysisStore);
            m_document.RaiseObjectChanged(ev);
            // Style-rule listeners get a reset only when this command carries rules.
            if (StyleRules.Count > 0)
            {
                m_document.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(UseAnalysisStore));
            }
        }
    }
}
