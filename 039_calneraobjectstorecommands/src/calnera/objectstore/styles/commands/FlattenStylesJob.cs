/*
 * Background job that turns a scope's style rules into per-object data and then deletes the rules.
 * It registers an AsyncFlattenStylesCommand first. In a finally block it hands that command the
 * original rules plus each touched object's previous style and color, so the change can be undone
 * as one command even if the job is canceled or throws. RunCore evaluates the rules for every
 * object in the scope and writes either a plain color or a merged style JSON onto the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;

namespace calnera.objectstore.styles.commands
{
    public class FlattenStylesJob : DocumentJob
    {
        private ScopeID m_scopeId;
        private bool m_useAnalysis;

        public FlattenStylesJob(Document document, ScopeID scopeId, bool useAnalysisStore) : base(document)
        {
            m_scopeId = scopeId;
            m_useAnalysis = useAnalysisStore;
            Name = "Flatten style rules for objects";
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            var command = new AsyncFlattenStylesCommand(Document, m_scopeId);
            command.UseAnalysisStore = m_useAnalysis;
            Browser.ExecuteCommand(command);
            var styleRules = new List<StyleRule>();
            IDictionary<long, string> objectStyles = new SortedDictionary<long, string>();
            IDictionary<long, Int32> objectColors = new SortedDictionary<long, Int32>();
            try
            {
                return RunCore(monitor, styleRules, objectStyles, objectColors);
            }
            finally
            {
                // Runs on every exit path, so a canceled or failed run passes on whatever was
                // collected so far.
                command.AsynchronousCommandFinished(styleRules.ToArray(), objectStyles, objectColors);
            }
        }

        private JobResult RunCore(IProgressMonitor monitor, List<StyleRule> styleRules, IDictionary<long, string> objectStyles, IDictionary<long, Int32> objectColors)
        {
            using (var styleCommands = DocumentObjectStore.GetStore(Document, m_useAnalysis).CreateCommands())
            {
                // The original rules are collected into the list that the command later receives
                // for undo.
                styleRules.AddRange(styleCommands.GetScopeStyleRules(m_scopeId));
            }
            var engineRules = styleRules
                .OrderByDescending(x => x.Order)
                .Select(styleRule => new BasicEngineRule(styleRule))
                .ToArray();
            using (var context = new RuleContext(Document, m_useAnalysis, engineRules))
            {
                var commands = context.Commands;

                var selection = new Selection();
                selection.SetScope(m_scopeId);
                selection.SetParts(ObjectParts.Parents | ObjectParts.Children);
                foreach (var objectInfo in ObjectStoreHelper.LoadObjects(context.Store, selection))
                {
                    // On cancel, objects already processed keep their changes, while the rules are
                    // not removed and no reset event is raised.
                    if (monitor.IsCanceled)
                    {
                        return JobResult.Canceled;
                    }
                    var storageObject = objectInfo.ToStorageObject();
                    var style = ObjectStyleEngineExtensions.GetStyleNoCache(context, storageObject, monitor.Token);
                    var res = commands.GetObjectStyle(storageObject.Id);
                    if (res != null)
                    {
                        // Records the object's own style before it is changed, then merges it into
                        // the style derived from the rules.
                        objectStyles[storageObject.Id] = res.Style;
                        style.MergeWith(ObjectStyle.SafeFromJson(res.Style));
                    }
                    else
                    {
                        // A null entry records that the object had no style of its own, so undo
                        // removes the one written here.
                        objectStyles[storageObject.Id] = null;
                    }
                    // An object whose combined style is only an absolute color "c" gets that color
                    // as its plain Color and loses its style record. A relative color falls
                    // through and is written back as a style. If the color already matches, no
                    // color is recorded for undo.
                    var styleOnlyHasColorProperty = style.PropertyCount == 1 && style.HasProperty("c");
                    if (res != null && (styleOnlyHasColorProperty || style.IsEmpty))
                    {
                        commands.RemoveObjectStyle(storageObject.Id);
                    }
                    if (styleOnlyHasColorProperty)
                    {
                        if (style.Color.Kind == StyleColorKind.Absolute)
                        {
                            if (storageObject.Color == style.Color.ARGB)
                            {
                                continue;
                            }
                            objectColors[storageObject.Id] = storageObject.Color;
                            commands.SetColor(storageObject.Id, style.Color.ARGB);
                            continue;
                        }
                    }
                    if (!style.IsEmpty)
                    {
                        commands.SetObjectStyle(storageObject.Id, style.ToJson());
                    }
                }

                // Rules are removed only after every object carries its resolved style.
                foreach (var ruleId in styleRules.Select(r => r.Id))
                {
                    commands.RemoveStyleRule(ruleId);
                }
            }
            Document.RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs.Reset(m_useAnalysis));
            return JobResult.Successful;
        }
    }
}
