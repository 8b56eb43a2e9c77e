/*
 * Connects one viewer context to an object-classification model. It loads the trainings stored as
 * tagged metadata entries in the viewer's document, picks the active one, and mirrors its classes
 * and objects into item models for the panel. Viewer, document, selection and style events keep
 * that model in step. Edits are written back through SaveTrainingCommand and checked by
 * validation, training and classification jobs that all share the family lock, so scheduling one
 * cancels the others. The model must exist before ViewerContext is assigned, and trainings must be
 * loaded before the active one is chosen.
 */
using calnera.browser.actions;
// using calnera.browser.bookmarks;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.objectclassification.commands;
using calnera.browser.objectclassification.jobs;
using calnera.browser.objectclassification.model;
using calnera.browser.objectclassification.ui;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.browser.util;
// using calnera.browser.util.FileDialogs;
// using calnera.browser.verification;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
using calnera.machinelearning.core.oc;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
// using calnera.switchto;
using calnera.visionui;
// using ImageCore.Interop;
using imagecore.metadata;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
// using ShareUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Vision.Wpf.Controls;
using BrowserControls;
using MessageBox = System.Windows.MessageBox;

namespace calnera.browser.objectclassification
{
    /// <summary>
    /// Controller for object classification.
    /// </summary>
    public partial class ObjectClassificationController
    {
        /// Lock object for synchronization
        private readonly object family = new object();

        /// Last validation job for this panel
        Job lastValidationJob;

        /// <summary>
        /// Backing field for Model. It is assigned only in the constructor, so every handler below
        /// reads and changes the same instance.
        /// </summary>
        ObjectClassificationModel model;
        public ObjectClassificationModel Model
        {
            get => model;
        }        

        /// <summary>
        /// Passes through to the model's preview mode. The code below treats 0 as no preview and 1
        /// as the training preview, which colours objects by their assigned class. It treats 2 as
        /// the classified preview, which is driven by the trained classifier.
        /// </summary>
        public int SelectedPreviewMode
        {
            get { return model.SelectedPreviewMode; }
            set { model.SelectedPreviewMode = value; }
        }

        /// <summary>
        /// When false, RunClassification does not ask about existing class tags. It deletes them
        /// and logs a warning instead.
        /// </summary>
        public bool ShowDialogs { get; set; }

        /// <summary>
        /// Attached to JobFinished of each classification job that RunClassification schedules.
        /// When null, nothing extra is attached.
        /// </summary>
        public JobFinishedEventHandler ClassificationRunFinishedHandler { get; set; }

        /// <summary>
        /// The view selection that OnSelectionChanged is currently subscribed to. It is swapped
        /// when the viewer context or viewer type changes, so only one selection feeds the handler.
        /// </summary>
        ViewSelection currentViewSelection;

        ViewerContext viewerContext;
        public ViewerContext ViewerContext
        {
            get => viewerContext;
            // Moves every subscription from the old context to the new one and reinstalls the
            // preview rule for the current mode. It then raises OnDocumentChanged with both
            // documents, so the document-level handlers move as well.
            set
            {
                // Assigning the same context again returns early, which keeps handlers from being
                // subscribed twice.
                if (viewerContext == value) { return; }
                if (viewerContext != null)
                {
                    ((ViewModelEventHandler)viewerContext).DocumentChanged -= OnDocumentChanged;
                    ((StackViewModelEventHandler)viewerContext).ScopeChanged -= OnImageSetChanged;
                    ((ViewerContextEventHandler)viewerContext).ViewerTypeChanged -= OnViewerTypeChanged;
                    // currentViewSelection still belongs to the old context, so it must be
                    // unhooked before it is replaced below.
                    currentViewSelection.ViewSelectionChanged -= OnSelectionChanged;
                    ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectStyles.PreviewChanged -= OnPreviewStyleChanged;
                    ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectStyles.Preview = null;
                }
                if (value != null)
                {
                    ((ViewModelEventHandler)value).DocumentChanged += OnDocumentChanged;
                    ((StackViewModelEventHandler)value).ScopeChanged += OnImageSetChanged;
                    ((ViewerContextEventHandler)value).ViewerTypeChanged += OnViewerTypeChanged;
                    currentViewSelection = ((ViewModel)((StackViewModelEventHandler)value).getStackViewModel()).getViewSelection();
                    currentViewSelection.ViewSelectionChanged += OnSelectionChanged;
                    ((StackViewModelEventHandler)value).getStackViewModel().ObjectStyles.PreviewChanged += OnPreviewStyleChanged;
                    // Modes 1 and 2 install this controller's matching style rule on the new
                    // context. In mode 0 no rule is assigned here.
                    if (model.SelectedPreviewMode == 1)
                    {
                        ((StackViewModelEventHandler)value).getStackViewModel().ObjectStyles.Preview = trainingPreview;
                    }
                    if (model.SelectedPreviewMode == 2)
                    {
                        ((StackViewModelEventHandler)value).getStackViewModel().ObjectStyles.Preview = preview;
                    }
                    ObjectSettingsHelper.UpdateObjectSettings(((StackViewModelEventHandler)value).getStackViewModel(), 30);
                }
                // Both documents are read before viewerContext is overwritten. The old one is
                // needed so OnDocumentChanged can unhook its MetadataChanged and ObjectChanged
                // handlers.
                var oldDocument = viewerContext?.getDocument();
                var newDocument = value?.getDocument();

                viewerContext = value;
                // Makes WPF query command availability again, because checks such as CanAddObjects
                // and CanRemoveObjects read the context.
                CommandManager.InvalidateRequerySuggested();
                // The null sender is fine because OnDocumentChanged only reads args. On the first
                // assignment the old document is null, so only subscriptions happen and no reload;
                // the constructor loads trainings itself afterwards.
                OnDocumentChanged(null, new DocumentChangedEventArgs(oldDocument, newDocument));
            }
        }

        PreviewColorStyleRule preview;
        TrainingColorStyleRule trainingPreview;

        /// <summary>
        /// Order matters here. The model and both style rules must exist before ViewerContext is
        /// set, because the setter reads SelectedPreviewMode and may install a rule. Trainings load
        /// last because loading queries the context's document.
        /// </summary>
        public ObjectClassificationController(ViewerContext viewerContext)
        {
            ShowDialogs = true;
            // Preset feature sets come from the project resources and bundles from bundles.xml.
            // Both are parsed with the channel count (SizeC) of the current scope.
            var featureSets = ObjectClassificationSerializer.LoadFeatureSetsFromXML(
                Properties.Resources.presets,
                ((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope().Bounds.SizeC);
            var bundles = ObjectClassificationSerializer.LoadBundlesFromXML("bundles.xml", ((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope().Bounds.SizeC);
            model = new ObjectClassificationModel(bundles, featureSets);
            preview = new PreviewColorStyleRule();
            trainingPreview = new TrainingColorStyleRule();
            ViewerContext = viewerContext;
            LoadTrainings();
            LoadActiveTraining();
        }

        /// <summary>
        /// Adds objects to and removes objects from the viewer selection
        /// </summary>
        /// <param name="added">The object ids to add</param>
        /// <param name="removed">The object ids to remove</param>
        public void ChangeSelection(IEnumerable<long> added, IEnumerable<long> removed)
        {
            // Removal runs after addition, so an id that appears in both lists is removed last.
            ViewSelection viewSelection = ((ViewModel)((StackViewModelEventHandler)viewerContext).getStackViewModel()).getViewSelection();
            viewSelection.AddRange(added);
            viewSelection.RemoveRange(removed);
        }

        /// <summary>
        /// Changes the focus to the objects of the given class
        /// </summary>
        /// <param name="classModel">The class model</param>
        public void ChangeFocus(ClassItemModel classModel)
        {
            // Keeps only the selected ids that belong to the class and adds nothing. For example,
            // selection {1,2,3} with class objects {2,4} removes 1 and 3 and leaves {2}. ToArray
            // takes a snapshot first, so the selection is not enumerated while it is being
            // changed.
            ViewSelection viewSelection = ((ViewModel)((StackViewModelEventHandler)viewerContext).getStackViewModel()).getViewSelection();
            IEnumerable<long> objIds = classModel.Objects.Select(o => o.Id);
            viewSelection.RemoveRange(viewSelection.ToArray().Except(objIds));
        }

        /// <summary>
        /// Loads all possible Trainings from the document.
        /// </summary>
        private void LoadTrainings()
        {
            // Clearing first keeps a reload after a document change from duplicating entries.
            model.Trainings.Clear();
            // Each entry carrying the classifier tag is one training. Its Id, StringValue (the
            // serialized training) and Name become an OCMetadata.
            var query = new MetadataQuery() { Tag = ObjectClassificationSerializer.METADATA_CLASSIFIER_TAG, Parts = MetadataEntryParts.All };

            using (var metadataStore = viewerContext.getDocument().CreateMetadataStore())
            {
                foreach (var entity in metadataStore.Query(query))
                {
                    var training = new OCMetadata(entity.Id, entity.StringValue, entity.Name);
                    model.Trainings.Add(training);
                }
            }
        }

        private void LoadActiveTraining()
        {
            // A document with no trainings gets a new default training that is saved through a
            // command. This branch returns without loading anything itself. The Created branch of
            // OnMetadataChanged loads a training when a classifier-tagged entry appears.
            if (model.Trainings.Count == 0)
            {
                CreateAndSaveNewTraining();
                return;
            }

            OCMetadata trainingToLoad;
            // The active training is remembered in a separate entry carrying the active tag; its
            // StringValue holds the training id.
            var activeMetadataQuery = new MetadataQuery() { Tag = ObjectClassificationSerializer.METADATA_ACTIVE_TAG, Parts = MetadataEntryParts.All };
            using (var metadataStore = viewerContext.getDocument().CreateMetadataStore())
            {
                MetadataEntry activeMetadataEntity = metadataStore.QueryFirst(activeMetadataQuery);
                // With no active entry, or the value "-1", the first training in the list is used.
                if (activeMetadataEntity == null || activeMetadataEntity.StringValue == "-1")
                {
                    trainingToLoad = model.Trainings[0];
                }
                else
                {
                    // long.Parse throws on a non-numeric value. If no training has the parsed id,
                    // null is passed on to LoadTraining.
                    trainingToLoad = model.Trainings.FirstOrDefault(t => t.Id == long.Parse(activeMetadataEntity.StringValue));
                }
                LoadTraining(trainingToLoad);
            };
        }


        /// <summary>
        /// Loads a training into the model, rebuilds the class item models from its configuration
        /// and starts a validation run without saving. If the model has no configuration after
        /// loading, a new training is created, saved and loaded instead, so the later steps have a
        /// configuration to read.
        /// </summary>
        public void LoadTraining(OCMetadata metadata)
        {
            model.LoadTraining(metadata);
            if (model.CurrentConfiguration == null)
            {
                CreateAndSaveNewTraining();
                // CreateTraining inserts the new training at the front of the list.
                model.LoadTraining(model.Trainings[0]);
            }
            // Classes must be rebuilt before validating, because ValidateClasses() reads
            // model.Classes.
            LoadTrainingClasses();
            ValidateClasses();
        }

        private void CreateAndSaveNewTraining()
        {
            // Existing names are passed so the new training gets a unique name. A null Trainings
            // list is treated as empty.
            var training = CreateTraining(model.Trainings?.Select(x => x.Name).ToList() ?? new List<string>());
            SaveTraining(training, "New training saved");
        }

        /// <summary>
        /// Loads the training classes of a training file.
        /// </summary>
        public void LoadTrainingClasses()
        {
            // Builds a new collection in the configuration's class order. ClassItemModel instances
            // that share a class Id are reused, so their UI state is kept; other classes get new
            // items.
            var modelClasses = new ReversibleObservableCollection<ClassItemModel>();
            foreach (var configClass in model.CurrentConfiguration.ObjectClassificationClasses)
            {
                // The class colour is stored as an int, and BitConverter returns its bytes in
                // machine order. On little-endian, 0xFF336699 gives bytes 99,66,33,FF, so A=FF,
                // R=33, G=66, B=99. UpdateTrainingPreview and SelectColor pack bytes in the
                // opposite order.
                byte[] colorByte = BitConverter.GetBytes(configClass.Color);

                ClassItemModel modelClass = model.Classes.FirstOrDefault(c => c.Id == configClass.Id);

                if (modelClass != null)
                {
                    modelClass.Name = configClass.Name;
                    modelClass.Color = System.Windows.Media.Color.FromArgb(colorByte[3], colorByte[2], colorByte[1], colorByte[0]);

                    // When the configuration lists no objects, a reused class keeps its current
                    // objects unchanged.
                    if (configClass.Objects != null)
                    {
                        var configObjects = LoadObjects(configClass.Objects);
                        // Only the difference is applied. Objects the item has but the
                        // configuration lacks are removed by id, and objects only in the
                        // configuration are added. Both comparisons rely on how ObjectItemModel
                        // defines equality.
                        var configOnlyObjects = configObjects.Except(modelClass.Objects).ToList();
                        var modelOnlyObjects = modelClass.Objects.Except(configObjects).ToList();
                        modelClass.Remove(modelOnlyObjects.Select(o => o.Id));
                        modelClass.Add(configOnlyObjects);
                    }
                    modelClasses.Add(modelClass);
                }
                else
                {
                    // A class new to the model gets an item built from the configuration class,
                    // plus its loaded objects.
                    ClassItemModel itemModel = new ClassItemModel(configClass);
                    if (configClass.Objects != null)
                    {
                        var objects = LoadObjects(configClass.Objects);
                        itemModel.Add(objects);
                    }
                    modelClasses.Add(itemModel);
                }
            }
            // Classes not in the configuration disappear here, because only rebuilt entries went
            // into the new collection.
            model.Classes = modelClasses;
        }

        /// <summary>
        /// Loads objects from a config and returns a list of it
        /// </summary>
        /// <param name="configObjects">Objects to convert</param>
        /// <returns>An object list</returns>
        private List<ObjectItemModel> LoadObjects(Dictionary<string, List<long>> configObjects)
        {
            // Keys are image set names and values are object ids. Empty input returns an empty
            // list without opening the object store.
            var list = new List<ObjectItemModel>();
            if (configObjects.Any() == true)
            {
                using (var commands = viewerContext.getDocument().GetObjectStoreFactory(false).CreateCommands())
                {
                    var container = viewerContext.getDocument().ImageContainer;
                    var imageNames = new List<string>();
                    for (int i = 0; i < container.ImageCount; i++)
                    {
                        imageNames.Add(container.GetImageAt(i).Name);
                    }

                    // The image set name is shown on each item only when the container holds more
                    // than one image.
                    var multipleImages = viewerContext.getDocument().ImageContainer.ImageCount > 1;
                    // A snapshot of the current selection, so each new item starts with the right
                    // IsSelected state.
                    var selection = this.currentViewSelection.ToArray();

                    foreach (var pair in configObjects)
                    {
                        string imageSetName = pair.Key;

                        // A key that is not the name of any image in the container drops all of
                        // its ids.
                        if (imageNames.Contains(imageSetName))
                        {
                            foreach (var id in pair.Value)
                            {
                                // One name lookup per id. A null name means the store no longer
                                // has that id: id 42 yields "Missing object with Id 42" with
                                // IsMissing true.
                                var objectName = commands.SelectName(new long[] { id }, (a, name) => name).FirstOrDefault();

                                var obj = new ObjectItemModel()
                                {
                                    Id = id,
                                    Name = objectName ?? "Missing object with Id " + id,
                                    ImagesetName = imageSetName,
                                    IsMissing = objectName == null,
                                    IsSelected = selection.Contains(id),
                                    ShowImageSetName = multipleImages,
                                };
                                list.Add(obj);
                            }
                        }
                    }
                }

            }

            return list;
        }

        /// <summary>
        /// Builds a fresh configuration, wraps it in OCMetadata and inserts it at index 0 of
        /// Trainings without saving; callers save it. Throws on a null name list, and when no
        /// configuration is produced.
        /// </summary>
        public OCMetadata CreateTraining(List<string> trainingNames)
        {
            if (trainingNames == null)
            {
                throw new ArgumentNullException(nameof(trainingNames), "Training names list cannot be null.");
            }
            var config = CreateNewConfiguration(trainingNames);
            if (config == null)
            {
                throw new InvalidOperationException("Failed to create a new ObjectClassificationConfiguration.");
            }
            var training = new OCMetadata(config);
            model.Trainings.Insert(0, training);
            return training;
        }

        private ObjectClassificationConfiguration CreateNewConfiguration(List<string> trainingNames)
        {
            ObjectClassificationConfiguration newConfig = new ObjectClassificationConfiguration();

            List<ObjectClass> objectClasses = new List<ObjectClass>();
            // Every new training starts with two classes, each with a new Guid and the first two
            // palette colours.
            objectClasses.Add(new ObjectClass(Guid.NewGuid(), "Class 1", ClassificationColors.GetColor(0)));
            objectClasses.Add(new ObjectClass(Guid.NewGuid(), "Class 2", ClassificationColors.GetColor(1)));

            newConfig.ObjectClassificationClasses = objectClasses;
            newConfig.ImageSet = ((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope().Name;
            newConfig.IsTrained = false;

            // The name is made unique against the names passed in.
            newConfig.Name = TrainingNaming.CreateUniqueName(trainingNames);

            newConfig.ResetObjectClassification();

            // The current bundle is reused when set, otherwise the first loaded bundle. Bundle
            // must be non-null here, because UsesChannels is read next.
            if (model.CurrentBundle != null)
            {
                newConfig.Bundle = model.CurrentBundle;
            }
            else
            {
                newConfig.Bundle = model.Bundles.FirstOrDefault();
            }

            // The channel count is stored only for bundles that use channels, and is taken from
            // the scope's SizeC.
            if (newConfig.Bundle.UsesChannels)
            {
                newConfig.ChannelCount = ((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope().Bounds.SizeC;
            }

            return newConfig;
        }

        /// <summary>
        /// A scope change only refreshes the preview style; trainings are not reloaded.
        /// </summary>
        private void OnImageSetChanged(object sender, ScopeEventArgs e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// Reloads or disables the classification view panel
        /// when the document is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // Moves the metadata and object handlers from the old document to the new one, so only
            // the current document's events reach this controller.
            if (args.OldDocument != null)
            {
                args.OldDocument.MetadataChanged -= OnMetadataChanged;
                args.OldDocument.ObjectChanged -= OnObjectChanged;
            }
            if (args.NewDocument != null)
            {
                args.NewDocument.MetadataChanged += OnMetadataChanged;
                args.NewDocument.ObjectChanged += OnObjectChanged;
            }

            // Reloads only when both documents are non-null and differ. The constructor's first
            // assignment (old null) and clearing the context (new null) therefore skip the reload.
            // When there is no scope, the panel is hidden instead.
            if (args.NewDocument != args.OldDocument && args.NewDocument != null && args.OldDocument != null)
            {
                if (((StackViewModelEventHandler)viewerContext)?.getStackViewModel()?.getScope() == null)
                {
                    BrowserUI.ViewerManager.HideViewPanel(viewerContext, "ml.oc.viewpanel");
                }
                else
                {
                    LoadTrainings();
                    LoadActiveTraining();
                }
            }
        }

        /// <summary>
        /// Updates whether the object exists in the classification if the associated object was deleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event argument containing info about which type of change occurred</param>
        private void OnObjectChanged(object sender, ObjectEventArgs e)
        {
            // Only deletions and updates matter; any other modification is ignored.
            if (e.Modification != ObjectModification.Deleted && e.Modification != ObjectModification.Updated)
                return;

            // Evaluated lazily, so Count() and the loop below each enumerate the current classes
            // again.
            IEnumerable<ObjectItemModel> affectedObjects = model.Classes.SelectMany(c => c.Objects).Where(o => e.ObjectIds.Contains(o.Id));
            // Changes to objects that no class holds leave the training state untouched.
            if (affectedObjects.Count() == 0)
            {
                return;
            }

            // A change to any classified object marks the model untrained before revalidation.
            model.IsTrained = false;

            if (e.Change == ObjectChangeType.Deleted)
            {
                foreach (var obj in affectedObjects)
                {
                    obj.IsMissing = true;
                }
            }

            // Revalidates all classes without saving.
            ValidateClasses();
        }

        /// <summary>
        /// Updates the classification drop down if a new training file was created and saved.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event argument containing info about which type of change occurred</param>
        private void OnMetadataChanged(object sender, MetadataEventArgs e)
        {
            // Runs through BrowserUI.RunAsync with a fresh metadata store. The three branches
            // handle created, deleted and updated entries.
            BrowserUI.RunAsync(() =>
            {
                using (IMetadataStore store = viewerContext.getDocument().CreateMetadataStore())
                {
                    if (e.Change == MetadataEventArgs.ChangeType.Created)
                    {
                        MetadataEntry entry = store.GetMetadataById(e.MetadataId, MetadataEntryParts.All);
                        // A newly created classifier entry is added when its id is not yet listed,
                        // and it is loaded right away, so a freshly saved training becomes the
                        // current one.
                        if (entry?.Tags != null && entry.Tags.Contains(ObjectClassificationSerializer.METADATA_CLASSIFIER_TAG))
                        {
                            var training = new OCMetadata(entry.Id, entry.StringValue, entry.Name);
                            if (!model.Trainings.Where(t => t.Id == training.Id).Any())
                            {
                                model.Trainings.Add(training);
                            }
                            LoadTraining(training);
                        }
                    }
                    else if (e.Change == MetadataEventArgs.ChangeType.Deleted)
                    {
                        OCMetadata training = model.Trainings.Where(t => t.Id == e.MetadataId).FirstOrDefault();
                        // A deleted entry is removed from the list only while more than one
                        // training remains.
                        if (training != null && model.Trainings.Count > 1)
                        {
                            model.Trainings.Remove(training);
                        }
                    }
                    else if (e.Change == MetadataEventArgs.ChangeType.Updated)
                    {
                        MetadataEntry entry = store.GetMetadataById(e.MetadataId, MetadataEntryParts.All);
                        OCMetadata training = null;
                        // An update of the active entry loads the training whose id, written as a
                        // string, equals the entry's value.
                        if (entry?.Tags != null && entry.Tags.Contains(ObjectClassificationSerializer.METADATA_ACTIVE_TAG))
                        {
                            training = model.Trainings.Where(t => t.Id.ToString() == entry.StringValue).FirstOrDefault();
                            if (training != null)
                            {
                                LoadTraining(training);
                            }
                        }
                        // update training name
                        else if (entry?.Tags != null && entry.Tags.Contains(ObjectClassificationSerializer.METADATA_CLASSIFIER_TAG))
                        {
                            // An update of a classifier entry refreshes the listed name and XML
                            // and cancels the family's jobs. It reloads the training only when it
                            // is the current one.
                            training = model.Trainings.Where(t => t.Id == e.MetadataId).FirstOrDefault();
                            if (training != null)
                            {
                                training.Name = entry.Name;
                                training.Xml = entry.StringValue;
                                Browser.JobManager.cancelFamily(family);
                                if (training.Id == model.CurrentTrainingId)
                                {
                                    LoadTraining(training);
                                    CommandManager.InvalidateRequerySuggested();
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Selects the objects in the view panel that are selected in the viewer window.
        /// </summary>
        /// <param name="source">object that contains a list of selected objects in the viewer window</param>
        /// <param name="args">Unused arguments</param>
        void OnSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
            // Command availability is requeried first, because add and remove checks depend on the
            // selection. Each class then marks which of its objects are selected.
            CommandManager.InvalidateRequerySuggested();
            foreach (ClassItemModel classViewModel in model.Classes)
            {
                classViewModel.SelectObjects(source.ToSet());
            }
        }

        /// <summary>
        /// Unregisters ViewSelection event handler
        /// before changing the viewer, so that the old viewer doesn't 
        /// raise its ViewSelection change event which would select the wrong objects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnViewerTypeChanged(object sender, EventArgs e)
        {
            currentViewSelection.ViewSelectionChanged -= OnSelectionChanged;
            if (ViewerContext != null)
            {
                // Reads the selection again from the same context, because the stack view model
                // may now return a different ViewSelection.
                currentViewSelection = ((ViewModel)((StackViewModelEventHandler)ViewerContext).getStackViewModel()).getViewSelection();
                currentViewSelection.ViewSelectionChanged += OnSelectionChanged;
            }
        }

        /// <summary>
        /// Adapts training when a style rule from analysis is activated
        /// and training was active.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviewStyleChanged(object sender, EventArgs e)
        {
            // Any preview rule other than the two owned here means another component set the
            // style, so the mode drops to 0.
            var styles = sender as IObjectStyleEngine;
            if (styles != null && styles.Preview != trainingPreview && styles.Preview != preview)
            {
                SelectedPreviewMode = 0;
            }
        }

        /// <summary>
        /// Applies a finished validation to the class and object item models, refreshes the
        /// preview, and then starts training, saves, or does neither.
        /// </summary>
        void OnValidateTrainingJobFinished(ValidateTrainingJob job)
        {
            BrowserUI.RunAsync(() =>
            {
                // Verifies whether job result is still revelant for this view panel
                if(job != lastValidationJob) { return; }

                try
                {
                    // Results are matched by class id and object id. Classes or objects removed
                    // since scheduling are skipped.
                    foreach (var jobClass in job.Classes)
                    {
                        ClassItemModel modelClass = model.Classes.Where(c => c.Id == jobClass.Id).FirstOrDefault();
                        if (modelClass != null)
                        {
                            modelClass.IsTrainable = jobClass.IsTrainable;
                            modelClass.ErrorTooltip = jobClass.ErrorTooltip;
                            foreach (var obj in jobClass.Objects)
                            {
                                ObjectItemModel objGuiModel = modelClass.Objects.Where(o => o.Id == obj.Id).FirstOrDefault();
                                if (objGuiModel != null) objGuiModel.IsTrainable = obj.IsTrainable;
                            }

                        }
                    }
                    UpdatePreview();

                    // Automatic training starts only in mode 2, with an untrained model, a
                    // trainable job, and a job covering as many classes as the model now has. A
                    // job built from a different class list therefore does not trigger it.
                    if (model.SelectedPreviewMode == 2 && model.IsTrained == false && job.IsTrainable == true && job.Classes.Count == model.Classes.Count)
                    {
                        Train(this.model.Title + " trained");
                    }
                    else if (job.NeedsSaving)
                    {
                        SaveTraining(job.HistoryEntry);
                    }
                }
                catch(Exception e)
                {
                    // Errors are logged rather than rethrown. IsValidating is cleared in every
                    // case, so the panel leaves its validating state.
                    LogManager.GetLogger(typeof(ObjectClassificationController)).Error(e.Message);
                }
                finally
                {
                    model.IsValidating = false;
                }
            });
        }

        private void OnTrainingFinished(ObjectClassificationTrainingJob job)
        {
            // Success and warning both save: the job's history entry is used when present,
            // otherwise "<title> saved".
            if (job.Result == JobResult.Success || job.Result == JobResult.Warning)
            {
                if (job.HistoryEntry != null)
                {
                    SaveTraining(job.HistoryEntry);
                }
                else
                {
                    SaveTraining(model.Title + " saved");
                }
            }
            else
            {
                BrowserUI.RunUI(() =>
                {
                    string historyEntry = model.Title;
                    // A cancelled job still marks the model trained and shows OOB as a percentage;
                    // for example, 0.1234 becomes "12.34%". Any other result clears the value,
                    // marks the model untrained and switches the preview off before saving.
                    if (job.Result == JobResult.Cancelled)
                    {
                        model.FailureProbability = $"{job.OOB * 100:0.##}" + "%";

                        model.IsTrained = true;
                        historyEntry += " trained";
                    }
                    else
                    {
                        model.FailureProbability = "";

                        model.IsTrained = false;
                        model.SelectedPreviewMode = 0;
                        historyEntry += " saved";
                    }

                    if (job.HistoryEntry != null)
                    {
                        SaveTraining(job.HistoryEntry);
                    }
                    else
                    {
                        SaveTraining(historyEntry);
                    }
                });
            }

        }

        /// <summary>
        /// Updates the preview color style rule in Analysis depending on the current preview mode and training state.
        /// In Training Preview mode, objects are colored according to their assigned class before training has finished.
        /// In Classified Preview mode, the style rule is synchronized to the training that is already set in the preview style and
        /// the classifier's predicted color is used as the outline color.
        /// </summary>
        public void UpdatePreview()
        {
            // Mode 0 clears the style. Mode 1, or mode 2 while the model is not trainable, shows
            // the training preview. Mode 2 then also tries the trained preview, which replaces it
            // only when the model is trained.
            if (SelectedPreviewMode == 0)
            {
                ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectStyles.Preview = null;
            }
            if (SelectedPreviewMode == 1 || (SelectedPreviewMode == 2 && !model.IsTrainable))
            {
                UpdateTrainingPreview();
            }
            if (SelectedPreviewMode == 2)
            {
                UpdateTrainedPreview();
            }
        }

        /// <summary>
        /// Groups object ids by packed class colour, so classes sharing a colour merge into one
        /// list. For example, two red classes (A=255, R=255, G=0, B=0) map to a single key holding
        /// both classes' ids.
        /// </summary>
        private void UpdateTrainingPreview()
        {
            if (viewerContext != null)
            {
                var ids = new Dictionary<int, List<long>>();
                foreach (ClassItemModel model in model.Classes)
                {
                    Color c = model.Color;
                    // Bytes are ordered B,G,R,A, the reverse of the unpacking in
                    // LoadTrainingClasses, so the int equals the stored class colour.
                    byte[] bytes = new byte[] { c.B, c.G, c.R, c.A };
                    var idAsInt = BitConverter.ToInt32(bytes, 0);
                    if (ids.TryGetValue(idAsInt, out var match))
                    {
                        match.AddRange(model.Objects.Select(o => o.Id).ToList());
                    }
                    else
                    {
                        ids[idAsInt] = model.Objects.Select(o => o.Id).ToList();
                    }
                    trainingPreview.SetObjects(ids);
                }
                ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectStyles.Preview = trainingPreview;
            }
        }

        private void UpdateTrainedPreview()
        {
            if (viewerContext != null)
            {
                // Without a trained classifier there is nothing to show, and the current style is
                // left as it is.
                if (!model.IsTrained)
                {
                    return;
                }
                // The rule gets the bundle's features, the classes and the classifier, and is then
                // installed as the preview.
                preview.Features = model.CurrentBundle?.Features.ToList();
                preview.Classes = model.Classes.ToArray();
                preview.Classifier = model.ObjectClassification;
                ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectStyles.Preview = preview;
                ObjectSettingsHelper.UpdateObjectSettings(((StackViewModelEventHandler)viewerContext).getStackViewModel(), 30);
            }
        }

        public void AddClass(object parameter)
        {
            // Adds a class and saves with a history description; no validation is started here.
            model.AddClass();
            SaveTraining("Class added");
        }

        /// <summary>
        /// Moves the viewer selection into the given class. The ids are removed from any other
        /// class holding them, loaded under the current scope's image set name, and added to the
        /// target. The target and every touched class are then revalidated and saved, so a selected
        /// object ends up only in the target class.
        /// </summary>
        public void AddObjects(ClassItemModel classModel)
        {
            BrowserUI.RunAsync(() =>
            {
                long[] ids = viewerContext.GetSelection();
                string imageSetName = ((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope().Name;
                var dict = new Dictionary<string, List<long>>();
                dict[imageSetName] = ids.ToList();

                List<ClassItemModel> models = new List<ClassItemModel>() { classModel };
                foreach (ClassItemModel model in model.Classes)
                {
                    if (model.ContainsAny(ids) && model != classModel)
                    {
                        model.Remove(ids);
                        models.Add(model);
                    }
                }

                // LoadObjects drops all ids when the scope name matches no image name in the
                // container.
                List<ObjectItemModel> newObjects = LoadObjects(dict);
                classModel.Add(newObjects);
                classModel.IsExpanded = true;
                model.IsTrained = false;
                ValidateClasses(models, "Objects added");
            });
        }

        /// <summary>
        /// Returns a boolean value indicating whether the selected objects can be added to an object class.
        /// </summary>
        /// <param name="obj">Object class to add to</param>
        /// <returns>True if there are any selected objects, else if none</returns>
        public bool CanAddObjects(ClassItemModel obj)
        {
            // Returns false when there is no stack view model, when analysis objects are in use,
            // when nothing is selected, or when every selected id is already in the class. For
            // example, selection {5,6} against class {5,6,7} gives false, and {5,8} gives true. A
            // null class skips the last check.
            if (((StackViewModelEventHandler)viewerContext)?.getStackViewModel() == null)
            {
                return false;
            }
            if (((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectSettings.UseAnalysis)
            {
                return false;
            }
            long[] ids = viewerContext.GetSelection();
            if (ids == null || ids.Length == 0)
            {
                return false;
            }
            if (obj != null)
            {
                ClassItemModel p = obj;
                long[] models = p.Objects.Select(o => o.Id).ToArray();
                if (ids.Except(models).Count() == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void CopyTraining(object parameter)
        {
            // Proposes a unique copy name. On confirmation it clones the current configuration
            // under the trimmed name, inserts the copy first and saves it.
            var trainingNames = model.Trainings.Select(t => t.Name).ToList();
            var trainingName = model.CurrentTraining.Name;
            var editNameModel = new EditNameModel()
            {
                Title = "Duplicate Training",
                Value = TrainingNaming.CreateUniqueCopy(trainingName, trainingNames),
                ValidationFunction = EditNameModel.ValidateName(trainingNames, true)
            };
            var dialog = new EditNameDialog { DataContext = editNameModel };
            if (BrowserUI.WindowManager.ShowDialog(dialog) == true)
            {
                var newTraining = new OCMetadata(new ObjectClassificationConfiguration(model.CurrentConfiguration) { Name = editNameModel.Value.Trim() });
                model.Trainings.Insert(0, newTraining);
                SaveTraining(newTraining, trainingName + " duplicated");
            }
        }

        public void CreateNewTraining(object parameter)
        {
            // Resets the bundle to the first loaded one, because CreateNewConfiguration prefers
            // CurrentBundle.
            model.CurrentBundle = model.Bundles.FirstOrDefault();
            List<string> trainingNames = model.Trainings.Select(x => x.Name).ToList();
            OCMetadata training = CreateTraining(trainingNames);
            SaveTraining(training, "New training saved");
        }

        public void DeleteTraining(object parameter)
        {
            var oldTrainingId = model.CurrentTraining.Id;
            // Picks the first other training as the replacement; First throws when the current
            // training is the only one.
            var newTraining = model.Trainings.Where(t => t.Id != oldTrainingId).First().Id;
            
            using (var store = viewerContext.getDocument().CreateMetadataStore())
            {
                MetadataEntry oldTraining = store.GetMetadataById(oldTrainingId, MetadataEntryParts.All);
                MetadataEntry newTraining2 = store.GetMetadataById(newTraining, MetadataEntryParts.All);
                // The delete command runs only when both entries still exist in the store.
                if (oldTraining != null && newTraining2 != null)
                {
                    Browser.ExecuteCommand(new DeleteTrainingCommand(viewerContext.getDocument(), oldTraining, newTraining2));
                }
            }
        }

        public void ExportTraining(object parameter)
        {
            // Suggests "<title>.octraining" as the target file name.
            var dialog = new SaveDialog()
            {
                PathIdentifier = KnownPaths.Configuration,
                DialogOptions = SaveDialogOption.ShowExplorerButton,
                Text = "Export Training as file",
                HeaderText = "Export Training",
                DefaultMessage = "Export Training as file",
                FinishButtonText = "Export",
                SourceDocument = viewerContext.getDocument(),
                TargetFile = model.Title + ".octraining",
                Filter = "Object Classification Trainings (.octraining)|*.octraining"
            };
            using (var d = dialog)
            {
                d.ActiveControl = d.ButtonPanel.FinishButton;
                d.HelpRequested += ViewPanel.OnHelp;
                // Cancelling the dialog writes nothing. Otherwise the current training's
                // serialized XML is written, and File.Create overwrites any existing file.
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                string serialized = model.CurrentTraining.Xml;
                using (var f = System.IO.File.Create(d.TargetPath))
                {
                    using (var s = new StreamWriter(f))
                    {
                        s.Write(serialized);
                    }
                }
            }
        }

        public void FocusObject(ObjectItemModel objectModel)
        {
            // Missing objects cannot be shown, so they are ignored.
            if (objectModel.IsMissing)
            {
                return;
            }

            using (var commands = viewerContext.getDocument().GetObjectStoreFactory(false).CreateCommands())
            {
                var obj = commands.GetObject(objectModel.Id);
                if (obj != null)
                {
                    IImage5D image = commands.GetImage(viewerContext.getDocument().ImageContainer, obj.ScopeID);
                    // The scope is switched to the object's image first, so the jump and selection
                    // happen in the right image.
                    StackViewModelCommands.SetScope(viewerContext, image);
                    var jump = new JumpToObject() { ObjectId = obj.Id, SelectObject = true };
                    JumpToObject.Run(viewerContext, jump, "ml_objectClassification");
                }
            }
        }

        public void ImportTraining(object parameter)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".octraining";
            ofd.Filter = "Object Classification Trainings (.octraining)|*.octraining";
            // Reads the whole file as one training and rejects it with a message when no
            // configuration can be built from it.
            if (ofd.ShowDialog() == true)
            {
                using (var f = File.OpenRead(ofd.FileName))
                {
                    using (var r = new StreamReader(f))
                    {
                        var training = new OCMetadata(r.ReadToEnd());
                        var trainingNames = model.Trainings.Select(x => x.Name).ToList();

                        var importedConfig = training.CreateConfiguration();
                        if (importedConfig == null)
                        {
                            MessageBox.Show("Failed to import training. The training file may be corrupted or incompatible.", 
                                "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        
                        // The imported name is kept unless another training already uses it; in
                        // that case a unique variant is produced.
                        importedConfig.Name = TrainingNaming.CreateUniqueName(training.Name, s => trainingNames.Contains(s));
                        training.UpdateTraining(importedConfig);

                        // Inserted first and saved like a new training; the description uses the
                        // training's name.
                        model.Trainings.Insert(0, training);
                        SaveTraining(training, training.Name + " imported");
                    }
                }
            }
        }

        public void OpenEditor(object parameter)
        {
            // Dispatches on the current bundle's id. Two fixed ids each open an editor, and any
            // other bundle shows context help.
            if (Model.CurrentBundle.Id == Guid.Parse("59bcf9b7-e68d-4b9d-9957-adb6777328bb"))
            {
                OpenBundleEditor();
            }
            else if (Model.CurrentBundle.Id == Guid.Parse("c6d4b0ac-fc2c-4309-bdcf-19614f4003bc"))
            {
                OpenCustomEditor();
            }
            else
            {
                BrowserControls.ContextHelpProvider.ShowHelp(7008);
            }
        }

        private void OpenBundleEditor()
        {
            // The feature set named "Custom" is left out of the choices.
            var bundleEditor = new BundleEditorDialog(new BundleEditorDialogViewModel(
                this.model.CurrentBundle,
                this.model.FeatureSets.Where(fs => fs.Name != "Custom")));

            var result = bundleEditor.ShowDialog();
            // Bundles are refreshed and the training saved only when the dialog returns true.
            if (result == true)
            {
                this.model.UpdateBundles();
                SaveTraining("Feature set changed");
            }
        }

        public void OpenInPipeline(object parameter)
        {
            // When IsVR is set, a script fragment is run through the first action whose id starts
            // with the switch-to prefix, and nothing happens if there is none. Otherwise a fixed
            // action runs with the current configuration.
            if (Browser.Product.IsVR)
            {
                var oc = new PythonScriptFragment()
                {
                    Imports = @"import calnera_core
import calnera_analysis",
                    Content = @"pipeline = document.create_pipeline('ML Object classification')
viewer.open_analysis()
time.sleep(0.5)
oprg = calnera_analysis.OperationRegistry()
import_op = oprg.get_operation_descriptor('calnera.analysis.import.ImportDocumentObjects')
pipeline.add_operation(import_op)
time.sleep(0.5)
ml_op = oprg.get_operation_descriptor('calnera.analysis.volume.ObjectClassification')
pipeline.add_operation(ml_op)"
                };
                var action = BrowserUI.ActionManager.getAllActions().FirstOrDefault(a => a.id.StartsWith("calnera.switchto.actions.SwitchTo"));
                if (action == null)
                    return;
                BrowserUI.ActionManager.runActionWithLogging(action.id, ViewerContext, oc, "ml_objectClassification");
            }
            else
            {
                BrowserUI.ActionManager.runActionWithLogging("analysisImageFilterUi.OpenTrainingInPipeline", viewerContext, model.CurrentConfiguration, "ml_objectClassification");
            }
        }

        public void RemoveClass(ClassItemModel sender)
        {
            // Marks the model untrained before removing the class, then saves.
            model.IsTrained = false;
            model.RemoveClass(sender);
            SaveTraining("Class removed");
        }

        public void RemoveObject(ObjectItemModel deletedObject)
        {
            // Removes the object from the first class containing it and revalidates only that
            // class, saving afterwards. If no class holds it, validation runs on an empty class
            // list.
            BrowserUI.RunAsync(() =>
            {
                var ids = new long[] { deletedObject.Id };
                var List = new List<ClassItemModel>();

                foreach (ClassItemModel classViewModel in model.Classes)
                {
                    if (classViewModel.Objects.Contains(deletedObject))
                    {
                        classViewModel.Remove(ids);
                        List.Add(classViewModel);
                        break;
                    }
                }

                model.IsTrained = false;
                ValidateClasses(List, "Object removed from class");
            });
        }

        public void RemoveObjects(ClassItemModel selectedObjectClass)
        {
            BrowserUI.RunAsync(() =>
            {
                // The whole viewer selection is removed from the given class, which is then
                // revalidated and saved.
                var ids = viewerContext.GetSelection();
                selectedObjectClass.Remove(ids);
                model.IsTrained = false;
                ValidateClasses(new[] { selectedObjectClass }.ToList(), "Objects removed from class");
            });
        }

        /// <summary>
        /// Returns a boolean value indicating whether the selected objects can be removed from an object class.
        /// </summary>
        /// <param name="classViewModel">Object class to remove from</param>
        /// <returns>True if there are any selected objects, else if none</returns>
        public bool CanRemoveObjects(ClassItemModel classViewModel)
        {
            // True only when analysis objects are not in use and some selected id is in the class.
            // For example, selection {3,9} with class {1,3} gives true.
            if ((viewerContext != null))
            {
                if (((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectSettings.UseAnalysis)
                {
                    return false;
                }
            }
            if (currentViewSelection.Count == 0) { return false; }

            long[] ids = currentViewSelection.ToArray();

            if (classViewModel.Objects.Select(o => o.Id).Intersect(ids).Any())
            {
                return true;
            }
            return false;
        }

        public void RenameClass(ClassItemModel objectClass)
        {
            BrowserUI.RunAsync(() =>
            {
                // The other class names form the validation list, so the current name itself
                // passes validation.
                var trainingNames = model.Classes.Select(c => c.Name).ToList();
                trainingNames.Remove(objectClass.Name);
                var editNameModel = new EditNameModel()
                {
                    Title = "Rename Class",
                    Value = objectClass.Name,
                    ValidationFunction = EditNameModel.ValidateName(trainingNames, true)
                };
                var dialog = new EditNameDialog { DataContext = editNameModel };

                // Nothing is saved unless the dialog is confirmed and the trimmed name differs
                // from the current one.
                if (BrowserUI.WindowManager.ShowDialog(dialog) == true && objectClass.Name != editNameModel.Value.Trim())
                {
                    objectClass.Name = editNameModel.Value.Trim();
                    SaveTraining("Class renamed");
                }
            });
        }

        public void RenameTraining(object parameter)
        {
            // As in RenameClass, the current title is excluded from the clash list, and saving
            // happens only for a changed trimmed name.
            var trainingNames = model.Trainings.Select(t => t.Name).ToList();
            trainingNames.Remove(model.Title);
            var editNamemodel = new EditNameModel()
            {
                Title = "Rename Training",
                Value = model.Title,
                ValidationFunction = EditNameModel.ValidateName(trainingNames, true)
            };
            var dialog = new EditNameDialog { DataContext = editNamemodel };
            if (BrowserUI.WindowManager.ShowDialog(dialog) == true && model.Title != editNamemodel.Value.Trim())
            {
                model.Title = editNamemodel.Value.Trim();
                SaveTraining("Training renamed");
            }
        }

        public void RunClassification(object parameter)
        {
            // First checks whether tags named like the classes already exist in the current scope.
            // With dialogs on, the user picks Yes (delete), No (keep) or Cancel (abort). With
            // dialogs off, the tags are deleted and a warning is logged.
            BrowserUI.RunAsync(() =>
            {
                Document document = viewerContext.getDocument();
                ScopeID scopeID;
                bool deleteTags = false;
                using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                {
                    string[] classNames = model.Classes.Select(c => c.Name).ToArray();
                    scopeID = commands.GetScopeID(((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope());
                    var tags = classNames.Select(name => commands.GetTag(name, scopeID)).Where(t => t != null).ToArray();
                    if (tags.Length > 0)
                    {
                        if (ShowDialogs)
                        {
                            var messageBoxResult = MessageBox.Show("The training classes already exist. Do you want to delete the current tags and create new ones?", "", MessageBoxButton.YesNoCancel);
                            if(messageBoxResult == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                            deleteTags = messageBoxResult == MessageBoxResult.Yes;
                        }
                        else
                        {
                            LogManager.GetLogger(typeof(ObjectClassificationController)).Warn("Automatically deleted already existing tags named like the training classes before a training run. Training: " + model.Title);
                            deleteTags = true;
                        }
                        
                    }
                }

                // The job is created before setup, so its document locks can be released if setup
                // throws.
                var job = new ObjectClassificationExecutionJob(document);
                try
                {
                    using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                    {
                        // Style rules whose tag name equals a class name are removed before every
                        // run, whether or not the tags themselves are deleted.
                        foreach (StyleRule style in commands.GetScopeStyleRules(scopeID)
                            .Where(sr => model.Classes.Select(c => c.Name).Contains(sr.Tag?.Name)))
                        {
                            commands.RemoveStyleRule(style.Id);
                        }
                    }
                    job.DeleteTags = deleteTags;
                    job.CurrentBundle = model.CurrentBundle;
                    job.Classes = model.Classes.ToList();
                    job.TrainingName = model.Title;
                    job.Configuration = model.CurrentConfiguration;
                    job.Family = family;
                    job.ScopeID = scopeID;
                    // The primary object settings' tag filter is passed on to the job.
                    job.FilterTags = ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectSettings.Primary.Tags;
                    job.AllTags = ((StackViewModelEventHandler)viewerContext).getStackViewModel().ObjectSettings.Primary.AllTags;
                    if (ClassificationRunFinishedHandler != null)
                    {
                        job.JobFinished += ClassificationRunFinishedHandler;
                    }
                    // Earlier family jobs are cancelled before this job is scheduled in the same
                    // family.
                    Browser.JobManager.cancelFamily(family);
                    Browser.JobManager.schedule(job, JobSchedulingFlags.RemoveFamily);
                }
                catch
                {
                    // On a setup failure, the locks are released and the exception is rethrown.
                    job.ReleaseDocumentLocks();
                    throw;
                }
            });
            
        }

        /// <summary>
        /// Saves the current training
        /// </summary>
        public void SaveTraining(string description)
        {
            // Writes the model's current state into the current training, using the scope name and
            // channel count, and then saves it.
            var scope = ((StackViewModelEventHandler)viewerContext).getStackViewModel().getScope();
            model.UpdateCurrentTraining(scope.Name, scope.Bounds.SizeC);
            SaveTraining(model.CurrentTraining, description);
        }

        public void SaveTraining(OCMetadata training, string description)
        {
            // Every save in this class goes through this browser command, with the given text as
            // its description.
            Browser.ExecuteCommand(new SaveTrainingCommand(viewerContext.getDocument(), training) { Description = description });
        }

        public void SelectColor(ClassItemModel classVM)
        {
            // The configuration class is found by name, not id, and First throws when no name
            // matches.
            IObjectClass config = model.CurrentConfiguration.Classes.Where(c => c.Name == classVM.Name).First();

            // Packed B,G,R,A as in UpdateTrainingPreview. The training is saved only when the int
            // value changed.
            byte[] bytes = new byte[] { classVM.Color.B, classVM.Color.G, classVM.Color.R, classVM.Color.A };
            var newColor = BitConverter.ToInt32(bytes, 0);
            var oldColor = config.Color;
            config.Color = newColor;

            if (oldColor != newColor)
            {
                SaveTraining("Class color changed");
            }
        }

        public void SelectTraining(OCMetadata metadata)
        {
            // Moves the training to the front of the list.
            model.MoveTrainingToFront(metadata);

            var lastQuery = new MetadataQuery() { Tag = ObjectClassificationSerializer.METADATA_ACTIVE_TAG, Parts = MetadataEntryParts.All };
            using (var store = viewerContext.getDocument().CreateMetadataStore())
            {
                MetadataEntry lastEntry = store.QueryFirst(lastQuery);

                // Records it as active only when the stored active entry is missing or names
                // another id, so selecting the current training sends no command. When an existing
                // active entry is updated, OnMetadataChanged loads the matching training.
                if (lastEntry == null || lastEntry.StringValue != metadata.Id.ToString())
                {
                    Browser.ExecuteCommand(new SaveLastTrainingCommand(viewerContext.getDocument(), metadata));
                }
            }
        }

        /// <summary>
        /// Starts training of the machine learning classifier
        /// </summary>
        /// <param name="parameter">The training string for the history undo redo stack (optional)</param>
        public void Train(object parameter = null)
        {
            // Collects one id array per class, in class order, for the training job.
            List<long[]> ids = new List<long[]>();
            foreach (ClassItemModel viewModel in model.Classes)
            {
                IEnumerable<long> modelIds = viewModel.Objects.Select(o => o.Id);
                ids.Add(modelIds.ToArray());
            }

            ObjectClassificationTrainingJob job = new ObjectClassificationTrainingJob(viewerContext.getDocument(), model.CurrentConfiguration);
            // The handler captures the job, so OnTrainingFinished reads its result, OOB and
            // history entry.
            job.JobFinished += (a) => OnTrainingFinished(job);
            job.Family = family;
            Browser.JobManager.cancelFamily(family);
            job.Ids = ids.ToArray();
            // A non-string parameter leaves HistoryEntry null, and OnTrainingFinished then builds
            // its own description.
            job.HistoryEntry = parameter as string;
            Browser.JobManager.schedule(job, JobSchedulingFlags.RemoveFamily);
        }

        /// <summary>
        /// Validates the classes to check if object has been extracted for calculation of features.
        /// Used after objects have been added, after training has ended and before classification is starting.
        /// </summary>
        /// <param name="classes">The ClassItemModels to validate</param>
        /// <param name="saveTraining">Indicates the need for saving after job has finished.</param>
        public void ValidateClasses(IEnumerable<ClassItemModel> classes, bool saveTraining, string historyEntry)
        {
            // Cancels the family's jobs, then schedules a validation job with the current bundle's
            // features. CurrentBundle must be set, because its features are read below.
            Browser.JobManager.cancelFamily(family);

            ValidateTrainingJob job = new ValidateTrainingJob(viewerContext.getDocument());
            job.JobFinished += (a) => OnValidateTrainingJobFinished(job);
            job.Family = family;
            job.NeedsSaving = saveTraining;
            job.HistoryEntry = historyEntry;
            job.Features = model.CurrentBundle.Features.ToList();
            // A null class list means all classes.
            if(classes == null)
            {
                classes = model.Classes;
            }
            
            job.Classes = CreateValidationJobClasses(classes);

            // Only the job recorded here has its results applied; results of superseded jobs are
            // dropped in OnValidateTrainingJobFinished.
            lastValidationJob = job;
            
            model.IsValidating = true;
            Browser.JobManager.schedule(job);

        }

        public void ValidateClasses(IEnumerable<ClassItemModel> classes, string historyEntry)
        {
            // This overload always saves after validation.
            ValidateClasses(classes, true, historyEntry);
        }

        public void ValidateClasses(string historyEntry = "")
        {
            // Validates all classes without saving; the history entry defaults to empty.
            ValidateClasses(model.Classes, false, historyEntry);
        }

        private List<ValidationJobClass> CreateValidationJobClasses(IEnumerable<ClassItemModel> classes)
        {
            // One validation entry per class, pairing its id with its object list.
            List<ValidationJobClass> jobClasses = new List<ValidationJobClass>();
            foreach (var c in classes)
            {
                ValidationJobClass jobClass = new ValidationJobClass(c.Id, c.Objects);
                jobClasses.Add(jobClass);
            }
            return jobClasses;
        }
    }
}
