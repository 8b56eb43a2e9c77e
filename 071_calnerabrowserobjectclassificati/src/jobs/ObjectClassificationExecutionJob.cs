/*
 * Runs a trained object classification over one scope in the background and collects everything it
 * writes into one undoable command. It first makes sure a confidence feature for the training
 * exists. It can strip the class tags from the scope's objects. It then executes the command on
 * the document, lets the runner push each classified object through AsyncCommandPublisher into
 * that command, and adds a colored style rule per class. If anything throws, the command is
 * undone. On both outcomes the document is notified, the command stack is told the command
 * finished, and the publisher is finished.
 */
using calnera.ImageAbstraction;
using calnera.machinelearning.core.oc;
using calnera.machinelearning.core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Extensions.Logging;
using calnera.browser.objectclassification.model;
using calnera.objectstore;
using calnera.objectstore.features;
using System.Windows.Media;
using calnera.objectstore.styles;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.objectstore.commands;

namespace calnera.browser.objectclassification.jobs
{
    class ObjectClassificationExecutionJob : DocumentJob
    {
        private ObjectClassificationExecutionCommand m_command;

        public FeatureSetBundle? CurrentBundle { get; set; }
        public List<ClassItemModel> Classes { get; set; }
        public string TrainingName { get; set; }
        public ObjectClassificationConfiguration Configuration { get; set; }
        public object Family { get; set; }
        public ScopeID ScopeID { get; set; }
        public string[] FilterTags { get; set; }
        public bool DeleteTags { get; set; }
        public bool AllTags { get; set; }

        public ObjectClassificationExecutionJob(Document document) : base(document)
        {
            m_command = new ObjectClassificationExecutionCommand(document);
            Name = "Run Object Classification";
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // The feature id comes from the training name, with spaces turned to dots and the
            // result lower-cased. For example, "My Net" gives ProbabilityFeature.Id + ".my.net".
            // If the registry has no such stored feature, a new "Confidence <name>" feature is
            // created.
            var feature = FeatureRegistry.Instance.GetFeatureDescriptor($"{ProbabilityFeature.Id}.{TrainingName.Replace(" ", ".").ToLower()}") as StoredFeatureDescriptor;
            if (feature == null)
            {
                feature = ProbabilityFeature.CreateFeature($"Confidence {TrainingName.Trim()}");
            }
            // Adds the feature to the document before the publisher stores values against it.
            new AddFeatureCommand(Document) { DbFeature = feature.AsDbFeature(), UseAnalysisStore = false }.execute();

            var objectStoreFactory = DocumentObjectStore.GetStore(Document, false);
            var publisher = new AsyncCommandPublisher(objectStoreFactory, m_command, feature);

            try
            {
                using (var analysisStore = Document.GetObjectStoreFactory(false).CreateStore())
                {
                    // Selects the scope's objects of the bundle's object types, using all-tags or
                    // any-tag matching according to AllTags. It then removes every class name as a
                    // tag from them through a separate command.
                    if (DeleteTags)
                    {
                        // Delete tags before starting classificator
                        Selection selection = new Selection { TagMode = AllTags ? TagSelectionMode.AllTags : TagSelectionMode.AnyTag };
                        selection.ObjectTypes = CurrentBundle.ObjectTypes();
                        selection.SetScope(ScopeID);
                        var objectsToBeDeleted = ObjectStoreHelper.LoadObjects(analysisStore, selection);

                        var removeTagCmd = new RemoveTagCommand(Document);
                        removeTagCmd.SetTagNames(Classes.Select(c => c.Name).ToList());
                        removeTagCmd.SetObjectIds(objectsToBeDeleted.Select(oi => oi.Id));
                        calnera.Browser.ExecuteCommand(removeTagCmd);
                        // Class names are dropped from FilterTags so it no longer lists the tags
                        // just removed. A null FilterTags stays null.
                        FilterTags = FilterTags?.Except(Classes.Select(c => c.Name)).ToArray();
                    }

                    var runner = new ObjectClassificationRunner(FeatureContextFactory.GetFactory(Document, false), objectStoreFactory, ScopeID, Configuration, publisher);
                    runner.AllTags = AllTags;
                    // Gives the runner a color and name for each configured class.
                    var tagMap = Configuration.Classes.ToDictionary(clazz => clazz, clazz => new TagInfo { color = clazz.Color, name = clazz.Name });

                    // The command enters the document's command handling before the runner starts
                    // filling its TagToObjects map through the publisher.
                    Document.executeCommand(m_command);
                    runner.RunCore(null, 0, FilterTags, tagMap, null, monitor);

                    CreateStyleRules(analysisStore);
                }
            }
            catch (Exception exception)
            {
                // Removes whatever tags and style rules the command has gathered so far; the job
                // then reports Error.
                m_command.undo();
                LogManager.GetLogger(typeof(ObjectClassificationExecutionJob)).Error("Object Classification failed", exception);
                return JobResult.Error;
            }
            finally
            {
                // Runs on both success and failure, so the document is always notified, the
                // command stack always sees the command finish, and the publisher is always
                // finished.
                m_command.NotifyChanged();
                Document.getCommandStack().commandFinished(m_command);
                publisher.Finish();
            }

            return JobResult.Ok;
        }

        /// <summary>
        /// For each class, packs its WPF color into an ARGB int and looks up a tag with the class
        /// name in the scope. Only when that tag exists does it insert a style rule with the color
        /// and add the stored rule to the command, so that undo can remove it. Classes with no such
        /// tag get no rule.
        /// </summary>
        private void CreateStyleRules(IObjectStore store)
        {
            using (var commands = store.CreateCommands())
            {
                foreach (var clazz in Classes)
                {
                    System.Windows.Media.Color color = clazz.Color;
                    var colorVal = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).ToArgb();
                    var objectStyle = new ObjectStyle { Color = new StyleColor(colorVal) };

                    var tagId = commands.FindTag(clazz.Name, ScopeID);
                    if (tagId.HasValue)
                    {
                        var ruleId = commands.InsertStyleRule(tagId, ScopeID, objectStyle.ToJson());
                        this.m_command.StyleRules.Add(commands.GetStyleRule(ruleId.Id));
                    }
                }
            }
        }


    }
}
