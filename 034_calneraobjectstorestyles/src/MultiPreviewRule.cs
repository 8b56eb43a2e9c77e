/*
 * Combines several engine rules into one preview rule that tries them in the given order and stops
 * at the first whose Apply returns true. Its refresh flags are the union of all its member rules'
 * flags.
 */
using calnera.objectstore.features;
using calnera.objectstore.styles.intern;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace calnera.objectstore.styles
{
    public class MultiPreviewRule : IPreviewEngineRule
    {
        public MultiPreviewRule(string name, IEnumerable<IEngineRule> rules, bool breakAfterExecution = true)
        {
            Name = name;
            // The sequence is copied so that later changes by the caller have no effect here. Null
            // gives an empty list.
            m_rules = rules is null ? new List<IEngineRule>() : new List<IEngineRule>(rules);
            m_breakAfterExecution = breakAfterExecution;
            // With breakAfterExecution set, SingleObjectRule.Instance is tried last, and Apply
            // reports true even when no rule did.
            if (m_breakAfterExecution)
                m_rules.Add(SingleObjectRule.Instance);

            RefreshFlags = RuleRefreshFlags.None;
            foreach (IEngineRule rule in m_rules)
                RefreshFlags |= rule.RefreshFlags;
        }

        public string Name { get; set; }
        public string ActionId { get; set; }
        public Image Icon { get; set; }

        public bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token)
        {
            foreach (IEngineRule rule in m_rules)
            {
                if (rule.Apply(context, obj, style, token))
                    return true;
            }

            return m_breakAfterExecution;
        }

        public RuleRefreshFlags RefreshFlags { get; }

        private readonly List<IEngineRule> m_rules;
        private bool m_breakAfterExecution;
    }
}
