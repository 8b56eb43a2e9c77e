/*
 * Undoable command that gives each trained class a style rule in every image of the document.
 * execute looks up each class's tag per image scope and batches the needed rule creations or style
 * edits into one UpdateRuleCommand per scope. The batches are kept, so redo replays them in order
 * and undo replays them in reverse. Existing rules whose style does not have exactly the three
 * properties set here are left unedited, and a freshly built rule is submitted instead.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.browser.util;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using calnera.objectstore.styles.commands;
using System.Windows.Media;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.ImageAbstraction;

namespace calnera.browser.MachineLearningPalette.model.saveInMetaData
{
    internal class CreateObjectStylesForMLCommand : calnera.objectstore.commands.AbstractObjectCommand
    {

        /// <summary>
        /// The tag string combines the class name and the training name.
        /// </summary>
        private class RFClassInfo
        {
            public string Tag;
            public Color Color;
        }

        private IList<UpdateRuleCommand> m_updateRuleCommands;
        private IList<RFClassInfo> m_classes;

        public CreateObjectStylesForMLCommand(Document document, List<ClassItemViewModel> classList, string trainingName) : base(document)
        {
            // Names and colors are taken once, at construction.
            m_classes = classList.Select(x => new RFClassInfo() { Tag = MachineLearningSerializer.CreateTag(x.Name, trainingName), Color = x.Color }).ToList();
            m_updateRuleCommands = new List<UpdateRuleCommand>();
        }

        public override bool execute()
        {
            Document document = ExecutionContext.getDocument();
            List<ScopeID> scopeIds = new List<ScopeID>();
            IImageContainer imageContainer = document.ImageContainer;
            using (IObjectStoreCommands objectStoreCommands = this.GetFactory().CreateCommands())
            {
                for (int i = 0; i < imageContainer.ImageCount; i++)
                {
                    scopeIds.Add(objectStoreCommands.GetScopeID(imageContainer.GetImageAt(i)));
                }

                foreach (var id in scopeIds)
                {
                    // Rules are sorted by Order, so LastOrDefault below returns the
                    // highest-ordered match.
                    var rules = objectStoreCommands.GetScopeStyleRules(id).OrderBy(x => x.Order).ToArray();

                    // The order of the last untagged rule. When there is none it is null, and the
                    // comparison below is false, so position alone never forces a new rule.
                    var order = rules.LastOrDefault(rule => rule.Tag == null)?.Order;
                    List<UpdateRuleEntry> entries = new List<UpdateRuleEntry>();

                    //add missing or update existing rules
                    foreach (var cls in m_classes)
                    {
                        // Classes with no tag in this scope get no rule.
                        long? tagId = objectStoreCommands.FindTag(cls.Tag, id);

                        if (tagId != null && tagId.HasValue)
                        {
                            var newRule = CreateStyleRuleForClass(cls, id, tagId.Value);
                            var curRule = rules.LastOrDefault(rule => rule.Tag?.Id == tagId.Value);
                            //no or not matching rule
                            if (curRule == null || order > curRule.Order || !CanUpdateRule(curRule))
                            {
                                // A new rule is submitted when the tag has no rule, when its rule
                                // is ordered before the last untagged rule, or when its style
                                // carries other properties.
                                entries.Add(UpdateRuleEntry.CreateOrUpdate(newRule));
                            }
                            //the tag-class-color might have change
                            else if (curRule.Style != newRule.Style)
                            {
                                // Styles are compared as JSON strings; on a change, the existing
                                // rule is edited so it keeps its place.
                                curRule.Style = newRule.Style;
                                entries.Add(UpdateRuleEntry.CreateOrUpdate(curRule));
                            }
                        }
                    }

                    //batch in a single command per scope
                    if (entries.Count > 0)
                    {
                        // Scopes with nothing to change get no command.
                        m_updateRuleCommands.Add(new UpdateRuleCommand(document, id, entries.ToArray(), false));
                    }
                }
            }

            bool result = true;
            //we use the pre-computed commands, which is better for undo/redo
            foreach (UpdateRuleCommand updateRuleCommand in m_updateRuleCommands)
            {
                result |= updateRuleCommand.execute();
            }
            return result;
        }

        public override string getDescription()
        {
            return ResourceStrings.ImageML_HistoryEntry_EditTraining;
        }

        public override bool redo()
        {
            bool result = true;
            foreach (UpdateRuleCommand updateRuleCommand in m_updateRuleCommands)
            {
                result |= updateRuleCommand.redo();
            }
            return result;
        }

        public override bool undo()
        {
            bool result = true;
            // Through the IList type this is the LINQ Reverse, which yields a reversed sequence
            // and leaves the stored order unchanged.
            foreach (UpdateRuleCommand updateRuleCommand in m_updateRuleCommands.Reverse())
            {
                result |= updateRuleCommand.undo();
            }
            return result;
        }

        private StyleRule CreateStyleRuleForClass(RFClassInfo rfClass, ScopeID scopeId, long tagId)
        {
            // These three properties are exactly the set CanUpdateRule accepts, so rules built
            // here stay editable by later runs.
            ObjectStyle objectStyle = new ObjectStyle
            {
                Color = new StyleColor(rfClass.Color.ConvertToInteger()),
                Opacity2D = 0.5f,  //Render as outline
                Visualization2D = ObjectVisualization.Geometry
            };

            return new StyleRule
            {
                Style = objectStyle.ToJson(),
                ScopeID = scopeId,
                Tag = new ObjectTag
                {
                    Name = rfClass.Tag,
                    Id = tagId
                },
            };
        }

        private bool CanUpdateRule(StyleRule rule)
        {
            ObjectStyle style = ObjectStyle.SafeFromJson(rule.Style);
            // Only a style with exactly these three properties counts as one this command can edit
            // in place.
            return style.PropertyCount == 3
                    && style.HasProperty(nameof(ObjectStyle.Opacity2D))
                    && style.HasProperty(nameof(ObjectStyle.Visualization2D))
                    && style.HasProperty(nameof(ObjectStyle.Color));
        }
    }
}
