/*
 * Undo-stack entry for a style flatten whose work is done by FlattenStylesJob. Execute does
 * nothing; the job hands back the old rules, object styles and colors through
 * AsynchronousCommandFinished, which then reports the command finished to the document's command
 * stack. Undo and redo both run the same swap, which exchanges what is in the store with what the
 * command holds, so each call reverses the one before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;

namespace calnera.objectstore.styles.commands
{
    internal class AsyncFlattenStylesCommand : AbstractObjectStoreCommand, IAsynchronousCommand
    {
        private readonly ScopeID m_scopeId;

        private StyleRule[] m_styleRules;
        /// <summary>
        /// Maps an object Id to a style JSON, where null means the object had no style of its own;
        /// the job's dictionary replaces it when the job finishes.
        /// </summary>
        private IDictionary<long, string> m_objectStyles = new SortedDictionary<long, string>();
        private IDictionary<long, Int32> m_colors = new SortedDictionary<long, Int32>();

        public AsyncFlattenStylesCommand(Document document, ScopeID scopeId)
            : base(document)
        {
            m_scopeId = scopeId;
        }

        public override bool execute()
        {
            return true;
        }

        public override bool undo()
        {
            SwitchStylesWithBackup();
            return true;
        }

        public override bool redo()
        {
            SwitchStylesWithBackup();
            return true;
        }

        public override string getDescription()
        {
            return "Store object styles";
        }

        internal void AsynchronousCommandFinished(StyleRule[] styleRules, IDictionary<long, string> objectStyles, IDictionary<long, Int32> colors)
        {
            m_styleRules = styleRules;
            m_objectStyles = objectStyles;
            m_colors = colors;
            ExecutionContext.getDocument().getCommandStack().commandFinished(this);
        }

        private void SwitchStylesWithBackup()
        {
            var doc = ExecutionContext.getDocument();
            StyleRule[] oldStyles;
            using (var commands = GetFactory().CreateCommands())
            {
                oldStyles = commands.GetScopeStyleRules(m_scopeId).ToArray();
            }
            // Rules are passed to the engine highest Order first, the same ordering
            // FlattenStylesJob uses.
            var engineRules = m_styleRules
                .OrderByDescending(x => x.Order)
                .Select(styleRule => new BasicEngineRule(styleRule))
                .ToArray();
            using (var context = new RuleContext(doc, UseAnalysisStore, engineRules))
            {
                var commands = context.Commands;

                foreach (var objectStyleId in oldStyles.Select(r => r.Id))
                {
                    commands.RemoveStyleRule(objectStyleId);
                }

                foreach (var styleRule in m_styleRules)
                {
                    commands.InsertStyleRule(styleRule);
                }

                // Keeps the rules that were in the store, so the next swap puts them back.
                m_styleRules = oldStyles;
                foreach (var id in m_objectStyles.Keys.ToArray())
                {
                    // The current style is read before writing so it can be held for the next
                    // swap. For an Id mapped to null, the object's own style is removed, and the
                    // style read here, possibly null, takes its place.
                    var style = commands.GetObjectStyle(id)?.Style;
                    if (m_objectStyles[id] == null)
                    {
                        commands.RemoveObjectStyle(id);
                    }
                    else
                    {
                        commands.SetObjectStyle(id, m_objectStyles[id]);
                    }
                    m_objectStyles[id] = style;
                }
                foreach (var id in m_colors.Keys.ToArray())
                {
                    // Same exchange for colors: write the held value and keep the one it replaced.
                    var tmp = commands.GetColor(id);
                    commands.SetColor(id, m_colors[id]);
                    m_colors[id] = tmp;
                }
            }
            doc.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(UseAnalysisStore));
        }
    }
}
