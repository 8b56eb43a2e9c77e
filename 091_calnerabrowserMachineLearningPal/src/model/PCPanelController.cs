/*
 * Runs a pixel-classification training panel. It keeps a PCPanelViewModel of classes, channels,
 * feature templates and classifier settings in step with the document of the attached
 * ViewerContext, and with a per-viewer MachineLearningData tool model that maps object ids to
 * class tags. User commands and view-model property changes become combined undoable document
 * commands; these retag, recolor or delete objects and save the training as a
 * RandomForestClassifierDescriptor in document metadata, while CurrentMetadataID remembers which
 * entry is active. Document and viewer events come back through handlers run on the UI thread,
 * which reload the training, refresh counts, channels and object visibility, and enable or disable
 * the panel. Flags such as PutChangesInHistory, BlockObjectChanges and blockPropertyChangedEvents
 * are raised around bulk loads so the notifications they cause neither write history nor retag
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.model.preview;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.browser.MachineLearningPalette.tool;
using calnera.browser.MachineLearningPalette.usercontrols;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.browser.util;
using calnera.ImageAbstraction;
using calnera.shareui.controls;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.visionui;
using Vision.Wpf.Controls;
using BrowserUi = calnera.BrowserUI;
using imagecore.interop;
using static calnera.Browser;

namespace calnera.browser.MachineLearningPalette.model;
/// <summary>
/// Acts as the command site for its own PCPanelViewModel. The controller owns the subscriptions to
/// view model, class, viewer and document events, and drops them again in Dispose.
/// </summary>
internal class PCPanelController : ICommandSite, IDisposable
{
    #region Variables
    /// <summary>
    /// Both are notify-capable relay commands, so their enabled state can be re-queried through
    /// NotifyCanExecuteChanged. This happens when IsDirty changes, when objects change and after a
    /// configuration is loaded.
    /// </summary>
    readonly IRelayCommandNotify openInPipelineCommand;
    readonly IRelayCommandNotify trainCommand;

    /// <summary>
    /// Identity-only objects used as job family keys. JobManager.cancelFamily with one of them
    /// stops the training or preview jobs scheduled under it, and this is done before resetting,
    /// loading, disabling the panel or sending to the pipeline.
    /// </summary>
    internal readonly object PCPanelTrainJobFamily = new();
    internal readonly object PCPanelPreviewJobFamily = new();
    PCPanelViewModel? viewModel;
    /// <summary>
    /// Backing field of ViewerContext. It is read directly in a few places
    /// (ExecuteCommandThatChangesMetaData, EnableMLPanel, the metadata handler) and cleared in
    /// Dispose without going through the setter.
    /// </summary>
    ViewerContext? viewerContext;

    /// <summary>
    /// Backing field of BlockObjectChanges. While it is true, Document_ObjectChanged returns at
    /// once, and UpdateObjectTags and RenameTraining_Execute skip rewriting object tags.
    /// </summary>
    bool blockTagChanges;

    /// <summary>
    /// When set, ViewModel_PropertyChanged returns immediately. It is raised around channel reloads
    /// and the swap of the automatic template, so those property changes neither mark the training
    /// dirty nor save metadata.
    /// </summary>
    bool blockPropertyChangedEvents;
    /// <summary>
    /// Set by EnableMLPanel when the draw tool should come back but the viewer is not active.
    /// NewContext_ActiveStateChanged consumes it once the viewer becomes active again.
    /// </summary>
    bool activateToolWithViewerContext;
    /// <summary>
    /// While true, AdaptObjectVisibility does nothing. It is set during RestoreOldObjectSettings
    /// and while viewer object settings are mapped back onto class visibility, so the two paths do
    /// not write over each other.
    /// </summary>
    bool blockAdaptObjectVisibility;
    /// <summary>
    /// True only while ExecuteCommandThatChangesMetaData runs a command. The object and metadata
    /// handlers read it to tell the panel's own edits from other edits, for example to keep the
    /// preview running.
    /// </summary>
    bool originatesFromTrainer;

    /// <summary>
    /// Viewer object display settings captured the first time AdaptObjectVisibility changes them.
    /// RestoreOldObjectSettings writes them back when the draw tool is deactivated.
    /// </summary>
    bool previousObjectSettingsSaved;
    ObjectFilterSettings? previousObjectFilterSettings;
    bool previousShowOnlySelected;
    ObjectFilterMode previousFilterMode;
    bool previousShowObjects;

    /// <summary>
    /// Filter the panel had applied, stashed by RestoreOldObjectSettings. The next
    /// AdaptObjectVisibility reapplies it once and then clears the flag.
    /// </summary>
    bool lastMLObjectSettingsSaved;
    ObjectFilterSettings? lastMLObjectFilterSettings;

    /// <summary>
    /// Remembered by DisableMLPanel, so that EnableMLPanel reactivates the draw tool only if it was
    /// active before the panel was disabled.
    /// </summary>
    bool drawToolWasActive;
    /// <summary>
    /// Backing field of PutChangesInHistory. While false, SaveInMetadataNow returns without saving,
    /// which suppresses metadata saves during resets, loads and scope adjustments.
    /// </summary>
    bool putChangesInHistory = true;

    /// <summary>
    /// Pixel size and pixel type of the image the training was built for. They are taken from the
    /// scope in Reset or from a loaded configuration, written into every configuration, and
    /// compared with the current scope in UpdateEnabledState and CheckForDimensionsErrors;
    /// PixelType.Unknown switches the type comparison off.
    /// </summary>
    PixelSize pixelSizeCreationScope;
    PixelType pixelTypeCreationScope;
    /// <summary>
    /// Training runner supplied from outside through ExecuteTraining. It gets a continuation to
    /// call with the trained classifier, the scheduling flags and a boolean, and it is skipped with
    /// ?.Invoke when unset.
    /// </summary>
    Action<Action<MLOnnxInMemoryClassifier>, JobSchedulingFlags, bool>? executeTraining = null;
    #endregion

    #region Methods
    /// <summary>
    /// Adds a new class as default class. That means it will add a class with name and color defined in the ClassHelper.
    /// The new class will be selected.
    /// </summary>
    /// <param name="asBackground">If true, the class will be added as a background class with color black.</param>
    void InternalAddClass(bool asBackground)
    {
        ClassItemViewModel classVM; 
        // The background class uses color index 0 from ClassificationColors. A regular class gets
        // a name and color from ClassHelper, derived from the classes already present so it does
        // not clash with them.
        if (asBackground)
        {
            classVM = new ClassItemViewModel(ResourceStrings.ImageML_DefaultName_BackgroundClass, ClassificationColors.GetColor(0), this, true);
        }
        else
        {
            string className = ClassHelper.GetValidClassName(ViewModel.Classes);
            int classColor = ClassHelper.GetClassColor(ViewModel.Classes);
            classVM = new ClassItemViewModel(className, classColor, this);
        }

        InternalAddClass(classVM);

        // Keeps a valid selection after adding. If nothing was selected, or the selected item is
        // no longer in the list, the first class becomes selected; after a reset this is the
        // background class.
        if (ViewModel.SelectedClass == null || !ViewModel.Classes.Contains(ViewModel.SelectedClass))
        {
            ViewModel.SelectedClass = ViewModel.Classes.FirstOrDefault();
        }
    }

    /// <summary>
    /// Adds the given class to classes and to the list of classes.
    /// CAUTION: It does NOT update the ViewModel.SelectedClass. Make sure to always update the selection.
    /// </summary>
    /// <param name="classVM"></param>
    void InternalAddClass(ClassItemViewModel classVM)
    {
        // Every class added here is subscribed to ClassVM_PropertyChanged. InternalRemoveClass and
        // ReinitiateClass detach the handler again, so a class never reports twice.
        classVM.PropertyChanged += ClassVM_PropertyChanged;
        // The tag pairs the class name with the training name and is registered with the tool
        // model before the class enters the collection. Classes.Add then raises CollectionChanged,
        // and Classes_CollectionChanged drops the classifier and marks the training dirty.
        string tag = MachineLearningSerializer.CreateTag(classVM.Name, ViewModel.TrainingName);
        ToolModel.AddClassTag(tag);
        ViewModel.Classes.Add(classVM);
        UpdateToolModel();
        AdaptObjectVisibility();
        // This save is skipped while PutChangesInHistory is false. Resets and loads that add
        // several classes therefore create no metadata entry or history step per class.
        SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_NewClass);
    }

    /// <summary>
    /// Removes the given class from everywhere. 
    /// If the class is selected, it will select the first class in the list.
    /// </summary>
    /// <param name="classItem">The class which needs to get removed.</param>
    void InternalRemoveClass(ClassItemViewModel? classItem, bool deleteObjects)
    {
        if (classItem == null)
        {
            return;
        }

        // The selection moves away before removal. FirstOrDefault takes the first class that is
        // not selected, which is null when the removed class is the only one.
        if (classItem.IsSelected)
        { 
            ViewModel.SelectedClass = ViewModel.Classes.FirstOrDefault(c => !c.IsSelected);
        }

        classItem.PropertyChanged -= ClassVM_PropertyChanged;
        // Object infos for the class tag are gathered before DeleteClassTag runs, so the lookup
        // still sees the tool model's state for this tag. They are needed only when deleteObjects
        // is set.
        List<MLObjectInfo> objectsForClass = ToolModel.GetAllObjInfosForTag(ViewerContext!, MachineLearningSerializer.CreateTag(classItem.Name, ViewModel.TrainingName));
        ToolModel.DeleteClassTag(MachineLearningSerializer.CreateTag(classItem.Name, ViewModel.TrainingName));
        ViewModel.Classes.Remove(classItem);
        UpdateToolModel();
        AdaptObjectVisibility();

        // With deleteObjects, a single combined undoable command resets the training metadata,
        // deletes the class objects and rebuilds the object styles. The inner commands stay out of
        // history, so undo restores them as one "delete class" step, and the plain save below is
        // skipped by the return.
        if (deleteObjects)
        {
            if (ViewerContext?.getDocument() == null)
            {
                return;
            }

            CombinedUndoableCommand removeClassCommand = new(ViewerContext.getDocument());

            //Reset meta data id of document
            SaveTrainingMetadataCommand resetActiveIDCommand = new(ViewerContext.getDocument(), GetDescriptorForActiveTraining(), false);
            resetActiveIDCommand.PutIntoHistory = false;
            removeClassCommand.AddUndoableCommand(resetActiveIDCommand);

            DeleteObjectsCommand removeObjectsCommand = ObjectHelper.CreateDeleteObjectCommand(objectsForClass.Select(obj => obj.ID).ToArray(), ViewerContext);
            removeObjectsCommand.PutIntoHistory = false;
            removeClassCommand.AddUndoableCommand(removeObjectsCommand);

            CreateObjectStylesForMLCommand createStylesCommand = new CreateObjectStylesForMLCommand(ViewerContext.getDocument(), ViewModel.Classes.ToList(), ViewModel.TrainingName);
            removeClassCommand.AddUndoableCommand(createStylesCommand);

            removeClassCommand.Description = ResourceStrings.ImageML_HistoryEntry_DeleteClass;
            // ReloadIds asks the combined command to reload object ids after it runs, since
            // objects were deleted in the same step.
            removeClassCommand.ReloadIds = true;
            ExecuteCommandThatChangesMetaData(removeClassCommand);
            return;
        }

        // Without deleteObjects, only the training state is saved; objects keep their tags.
        // LoadClasses, ResetClasses and Dispose use this path.
        SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_DeleteClass);
    }

    void ReinitiateClass(List<MLClassPropertiesToReinitiate> classUiProperties)
    {
        // Properties are applied by position, so the list must match ViewModel.Classes one to one;
        // a null list or a length mismatch throws ArgumentException.
        if (classUiProperties == null || classUiProperties.Count != ViewModel.Classes.Count)
        {
            throw new ArgumentException("classUiProperties must not be null and must have the same length as ViewModel.Classes");
        }

        for (int i = 0; i < ViewModel.Classes.Count; i++)
        {
            ClassItemViewModel classVM = ViewModel.Classes[i];
            // The handler is detached while ReInitiate changes name, color, selection and
            // visibility. Otherwise each change would trigger recoloring saves, filter updates or
            // draw-tool activation for every class during a load.
            classVM.PropertyChanged -= ClassVM_PropertyChanged;
            classVM.ReInitiate(classUiProperties[i]);
            classVM.PropertyChanged += ClassVM_PropertyChanged;
        }
    }

    /// <summary>
    /// Handles property changed events of all class view models.
    /// </summary>
    /// <param name="sender">The class which changed.</param>
    /// <param name="e">The PropertyChangedEventArgs.</param>
    void ClassVM_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Each property is checked on its own. Expansion refreshes the object lists, visibility
        // rebuilds the viewer filter, color recolors objects and saves, and selection activates
        // the draw tool.
        if (e.PropertyName == "IsExpanded")
        {
            UpdateObjects();
        }
        if (e.PropertyName == "IsVisible")
        {
            AdaptObjectVisibility();
        }
        if (e.PropertyName == "Color")
        {
            UpdateColor(sender as ClassItemViewModel);
        }
        if (e.PropertyName == "IsSelected")
        {
            ActivateDrawTool();
        }
    }

    /// <summary>
    /// Applies a changed class color to the objects of the class and saves the training.
    /// </summary>
    /// <param name="classItem"></param>
    void UpdateColor(ClassItemViewModel classItem)
    {
        // The descriptor is built before the commands, from CreateConfiguration, so it already
        // carries the new class color. The method throws ArgumentNullException when the viewer has
        // no scope.
        RandomForestClassifierDescriptor activeDescritpor = GetDescriptorForActiveTraining();

        string historyDescription = ResourceStrings.ImageML_HistoryEntry_EditClassColor;
        string classTag = ClassHelper.GetClassTag(ViewModel, classItem);
        List<long> ids = ToolModel.GetAllIdsForTag(classTag);
        if (ViewerContext?.getStackViewModel()?.getScope() == null) { throw new ArgumentNullException("Scope was null"); }

        // If the class has tagged objects, they are recolored and the metadata and styles are
        // saved in one undoable step. Otherwise only the metadata is saved under the same history
        // description.
        if (ids != null && ids.Count > 0)
        {
            CombinedUndoableCommand colorCommand = new(ViewerContext!.getDocument());
            SetColorCommand colorObjectsCommand = new(ViewerContext!.getDocument())
            {
                Color = classItem.Color.ConvertToInteger()
            };
            colorObjectsCommand.SetObjectIds(ids.ToArray());
            colorObjectsCommand.PutIntoHistory = false;

            SaveTrainingMetadataCommand saveCommand = new(ViewerContext.getDocument(), activeDescritpor, false);
            saveCommand.PutIntoHistory = false;

            colorCommand.AddUndoableCommand(colorObjectsCommand);
            colorCommand.AddUndoableCommand(saveCommand);

            CreateObjectStylesForMLCommand addStyles = new CreateObjectStylesForMLCommand(ViewerContext.getDocument(), ViewModel.Classes.ToList(), ViewModel.TrainingName);
            colorCommand.AddUndoableCommand(addStyles);

            colorCommand.Description = historyDescription;
            ExecuteCommandThatChangesMetaData(colorCommand);
            // SavedMetadataId is read after execution, so CurrentMetadataID follows the entry the
            // save command actually wrote.
            CurrentMetadataID = saveCommand.SavedMetadataId;
        }
        else
        {
            CombinedUndoableCommand metaDataCommand = new(ViewerContext!.getDocument());
            SaveTrainingMetadataCommand saveCommand = new(ViewerContext.getDocument(), activeDescritpor, false);
            saveCommand.PutIntoHistory = false;

            metaDataCommand.AddUndoableCommand(saveCommand);
            metaDataCommand.Description = historyDescription;
            ExecuteCommandThatChangesMetaData(metaDataCommand);
            CurrentMetadataID = saveCommand.SavedMetadataId;
        }
        UpdateToolModel();
    }
    #endregion


    #region Command Implementations
    public ICommand AddClassCommand { get; }
    public ICommand EditFeatureSetCommand { get; }
    public ICommand FocusObjectCommand { get; }
    public ICommand OpenInPipelineCommand => openInPipelineCommand;
    public ICommand RemoveClassCommand { get; }
    public ICommand RemoveClassObjectsCommand { get; }
    public ICommand RemoveObjectCommand { get; }
    public ICommand RenameClassCommand { get; }
    public ICommand RenameTrainingCommand { get; }
    public ICommand SelectObjectCommand { get; }
    public ICommand DeselectObjectCommand { get; }
    public ICommand TrainCommand => trainCommand;

    void AddClass_Execute() => InternalAddClass(false);
    bool AddClass_CanExecute()
    {
        // Caps a training at 25 classes, background included. The command is disabled once 25
        // classes exist or before a view model is set.
        return ViewModel != null && ViewModel.Classes.Count < 25;
    }

    void EditFeatureSet_Execute()
    {
        MLFeatureSelectionDialog dialog = new MLFeatureSelectionDialog();
        dialog.SetTemplateAndContext(this);
        // The dialog receives this controller as its context; its template is applied only when
        // the user confirms with OK.
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            AdoptTemplate(dialog);
        };
    }

    void FocusObject_Execute(ObjectItemViewModel? item)
    {
        if (item != null) { ObjectHelper.ZoomToAndSelectObject(item, ViewerContext!); }
    }

    void AddSelection_Execute(ObjectItemViewModel? item)
    {
        if (item != null) { ObjectHelper.AddObjectToSelection(item, ViewerContext!); }
    }

    void RemoveSelection_Execute(ObjectItemViewModel? item)
    {
        if (item != null) { ObjectHelper.RemoveObjectFromSelection(item, ViewerContext!); }
    }

    bool OpenInPipeline_CanExecute()
    {
        // Enabled when a trained classifier exists or when IsTrainingPossible holds.
        // IsTrainingPossible is also true when no counts could be gathered.
        return (ViewModel.Classifier != null && ViewModel.Classifier.IsTrained) || IsTrainingPossible();
    }

    void OpenInPipeline_Execute()
    {
        // The preview is turned off and its jobs cancelled, then the panel is disabled for the
        // duration. SendToPipeline and SendToPipelineAfterTraining set PanelEnabled back to true
        // when nothing could be sent.
        ViewModel.SelectedPreviewMode = ViewModel.PreviewModeOff;
        JobManager.cancelFamily(PCPanelPreviewJobFamily);

        ViewModel.PanelEnabled = false;

        // A clean, trained classifier goes straight to the pipeline. Otherwise training runs first
        // and its continuation saves and sends the result.
        if (!ViewModel.IsDirty && ViewModel.Classifier != null && ViewModel.Classifier.IsTrained)
        {
            SendToPipeline();
        }
        else
        {
            ExecuteTraining?.Invoke(classifier => SendToPipelineAfterTraining(classifier), JobSchedulingFlags.TrainAndOpenInPipline, false);
        }
    }

    bool RemoveClass_CanExecute(ClassItemViewModel? classItem)
    {
        // The background class and the last remaining class cannot be removed; the command is also
        // disabled without a view model.
        return classItem != null && ViewModel != null && !classItem.IsBackground && ViewModel.Classes.Count > 1;
    }

    void RemoveClass_Execute(ClassItemViewModel? classItem)
    {
        if (classItem != null) { InternalRemoveClass(classItem, true); }
    }

    void RemoveClassObjects_Execute(ClassItemViewModel? classItem)
    {
        if (classItem != null)
        {
            // IsDirty is set before the delete command runs. ObjectHelper.DeleteObjects receives
            // the current descriptor so the metadata save can be part of the same command.
            ViewModel.IsDirty = true;
            var command = ObjectHelper.DeleteObjects(classItem.SelectedObjects.ToArray(), ViewerContext!, GetDescriptorForActiveTraining());
            ExecuteCommandThatChangesMetaData(command);
        }
    }

    void RemoveObject_Execute(ObjectItemViewModel? item)
    {
        if (item != null)
        {
            ViewModel.IsDirty = true;
            var command = ObjectHelper.DeleteObjects(new long[] { item.Id }, ViewerContext!, GetDescriptorForActiveTraining());
            ExecuteCommandThatChangesMetaData(command);
        }
    }

    void RenameClass_Execute(ClassItemViewModel? classItem)
    {
        if (classItem == null || classItem.IsBackground) return;
        // Each tuple pairs a list of forbidden names with the message the validator returns when
        // the new name is in that list.
        List<Tuple<List<string>, string>> allExistingNames = new();
        List<string> existingClassNames = ViewModel.Classes.Select(c => c.Name).ToList();
        // The class's own name is removed so that keeping it, or changing only its spacing, does
        // not count as a clash.
        existingClassNames.RemoveAll(s => s == classItem.Name);
        allExistingNames.Add(new Tuple<List<string>, string>(existingClassNames, "The name is already in use."));

        List<string> duplicateTags = new List<string>();
        // CreateTag with an empty class name gives the prefix every tag of this training starts
        // with. Stripping that prefix from the matching tool-model tags leaves the class-name part
        // of each tag, and those parts are reserved as well.
        string referenceTag = MachineLearningSerializer.CreateTag("", ViewModel.TrainingName);
        ToolModel?.GetAllExistingClassTags()?.FindAll(t => t.StartsWith(referenceTag)).ForEach(s => { duplicateTags.Add(s.Remove(0, referenceTag.Count())); });
        duplicateTags.RemoveAll(s => s == classItem.Name);
        allExistingNames.Add(new Tuple<List<string>, string>(duplicateTags, "The name will create object tags which are already in use."));

        string lastName = classItem.Name;
        var validationFunc = CreateRenameValidationFunc(allExistingNames, lastName, false);
        EditNameModel editNameModel = new() { Title = "Rename Class", DisplayName = "Name", Value = classItem.Name, ValidationFunction = validationFunc, HelpId = 7009 };
        EditNameDialog nameEditor = new() { DataContext = editNameModel };
        var success = BrowserUi.WindowManager.ShowDialog(nameEditor);
        if (success == false)
            return;

        // The dialog value is trimmed, so names differing only in surrounding spaces count as
        // unchanged and nothing is rewritten.
        string name = editNameModel.Value.Trim();
        if (lastName != name)
        {
            // The name is set first so GetClassTag returns the new tag, while the old tag is
            // rebuilt from lastName. The tool model is renamed before UpdateObjectTags because
            // UpdateTag looks up object ids under the new tag.
            classItem.Name = name;
            string newTag = ClassHelper.GetClassTag(ViewModel, classItem);
            string oldTag = MachineLearningSerializer.CreateTag(lastName, ViewModel.TrainingName);
            ToolModel.ClassNameChanged(oldTag, newTag);
            UpdateObjectTags(new List<string> { oldTag }, new List<string> { newTag }, "Rename class");
            ToolModel.ReloadIdList();
            UpdateObjectCounts();
            AdaptObjectVisibility();
        }
    }

    void RenameTraining_Execute()
    {
        // Names of all Trainings from Metadata
        List<string> existingTrainingNames = RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()).Select(x => x.Name).ToList();

        // Check training names for duplicates
        List<Tuple<List<string>, string>> allTrainingNames = new();
        // Every training name stored in the document's metadata is forbidden, including the
        // current one; the validator lets the unchanged name through on its own.
        allTrainingNames.Add(new Tuple<List<string>, string>(existingTrainingNames, "The name is already in use."));

        //Check tag name for duplicates
        List<string> duplicateTags = new();
        foreach (var item in ViewModel.Classes)
        {
            // CreateTag with an empty training name gives the suffix belonging to this class name.
            // Cutting that suffix off each tool-model tag that ends with it yields a training name
            // already in use for such a tag, and these are collected once each.
            string referenceTag = MachineLearningSerializer.CreateTag(item.Name, "");
            ToolModel?.GetAllExistingClassTags()?.FindAll(str => str.EndsWith(referenceTag)).ForEach(str => 
            {
                string existingTrainingName = str.Remove(str.Count() - referenceTag.Count(), referenceTag.Count());
                if (!duplicateTags.Contains(existingTrainingName))
                {
                    duplicateTags.Add(existingTrainingName);
                }
            });
        }
        allTrainingNames.Add(new Tuple<List<string>, string>(duplicateTags, "The name will create object tags which are already in use."));

        // Validation
        EditNameModel editNameModel = new() { Title = "Rename Training", DisplayName = "Name", Value = ViewModel.TrainingName, HelpId = 7009, ValidationFunction = CreateRenameValidationFunc(allTrainingNames, ViewModel.TrainingName, false) };
        EditNameDialog nameEditor = new() { DataContext = editNameModel };
        var classRenameResult = BrowserUi.WindowManager.ShowDialog(nameEditor);
        if (classRenameResult == false)
            return;

        string lastName = ViewModel.TrainingName;
        string name = editNameModel.Value.Trim();
        if (lastName == name)
        {
            return;
        }

        ViewModel.TrainingName = name;
        // While BlockObjectChanges is set, only the view-model name changes; the tool model and
        // object tags stay as they were.
        if (!BlockObjectChanges)
        {
            ToolModel.TrainingNameChanged(lastName, name);
            List<string> newTags = new();
            List<string> oldTags = new();
            // After the rename, GetClassTag builds tags from the new training name while CreateTag
            // uses lastName, so the list named oldTags holds new-name tags and newTags holds
            // old-name tags. The call passes them in swapped positions, so UpdateObjectTags
            // receives the old-name tags first and the new-name tags second.
            foreach (var item in ViewModel.Classes)
            {
                oldTags.Add(ClassHelper.GetClassTag(ViewModel, item));
                newTags.Add(MachineLearningSerializer.CreateTag(item.Name, lastName));
            }
            UpdateObjectTags(newTags, oldTags, "Rename Training");
            ToolModel.ReloadIdList();
            UpdateObjectCounts();
            AdaptObjectVisibility();
        }
    }
    
    bool Train_CanExecute()
    {
        // Training needs labeled objects for every class, unsaved changes, and the preview
        // switched off.
        return IsTrainingPossible() && ViewModel.IsDirty && ViewModel.SelectedPreviewMode.Mode == PreviewMode.Off;
    }

    void Train_Execute()
    {
        // The continuation stores the trained classifier in metadata and then refreshes the
        // preview. It uses the same scheduling flag as the pipeline path.
        executeTraining?.Invoke(classifier => { SaveInMetadataAfterTraining(classifier); Preview.UpdatePreview(); }, JobSchedulingFlags.TrainAndOpenInPipline, false);
    }
    #endregion
    public PCPanelController()
    {
        // All relay commands are assigned before the view model is created with this controller as
        // its command site, so the command properties are already set when the site is handed
        // over.
        var commandsSite = this;
        RemoveObjectCommand = RelayCommand.Create<ObjectItemViewModel>(RemoveObject_Execute);
        FocusObjectCommand = RelayCommand.Create<ObjectItemViewModel>(FocusObject_Execute);
        SelectObjectCommand = RelayCommand.Create<ObjectItemViewModel>(AddSelection_Execute);
        DeselectObjectCommand = RelayCommand.Create<ObjectItemViewModel>(RemoveSelection_Execute);
        RenameClassCommand = RelayCommand.Create<ClassItemViewModel>(RenameClass_Execute);
        RemoveClassObjectsCommand = RelayCommand.Create<ClassItemViewModel>(RemoveClassObjects_Execute);
        RemoveClassCommand = RelayCommand.Create<ClassItemViewModel>(RemoveClass_Execute, RemoveClass_CanExecute);
        EditFeatureSetCommand = RelayCommand.Create(EditFeatureSet_Execute);
        RenameTrainingCommand = RelayCommand.Create(RenameTraining_Execute);
        AddClassCommand = RelayCommand.Create(AddClass_Execute, AddClass_CanExecute);
        openInPipelineCommand = RelayCommand.WithNotify(OpenInPipeline_Execute, OpenInPipeline_CanExecute);
        trainCommand = RelayCommand.WithNotify(Train_Execute, Train_CanExecute);
        ViewModel = new PCPanelViewModel(commandsSite);
        Preview = new SegmentationPreview(this);
        Preview.Opacity = ViewModel.PreviewOpacity;
        // -1 means no metadata entry is known yet; GetDescriptorForActiveTraining then looks the
        // training up by name.
        CurrentMetadataID = -1;
    }

    #region viewmodel
    public ViewerContext? ViewerContext
    {
        get { return viewerContext; }
        set
        {
            // Only a different context triggers the rebuild; assigning the same instance does
            // nothing.
            if (viewerContext != value)
            {
                //get or create ToolModel
                MachineLearningData.Clear(viewerContext);
                ToolModel = MachineLearningData.Get(value);
                // A fresh tool model with a placeholder tag is created when none is registered for
                // the context or the registered one has no controller. It is stored for that
                // context, and a new panel gets a background class plus one regular class.
                if (ToolModel == null || ToolModel.Controller == null)
                {
                    ToolModel = new MachineLearningData("MISSINGTAG", 0, false, this);
                    MachineLearningData.Set(value, ToolModel);
                    ToolModel.ReloadIdList();

                    if (ViewModel.Classes.Count == 0)
                    {
                        InternalAddClass(true);
                        InternalAddClass(false);
                    }
                }
                // History writes are off for the whole switch and are turned back on in finally,
                // even when a step throws.
                PutChangesInHistory = false;
                try
                {
                    // This runs before the field is assigned, so the getter still returns the old
                    // context and its handlers are the ones detached.
                    ConnectViewerContextEvents(ViewerContext, value);
                    viewerContext = value;
                    InvalidateTraining();
                    Preview.ViewerContext = viewerContext;
                    LoadChannels();
                    MetaInfoHelper?.Dispose();
                    MetaInfoHelper = TrainingHelper.CreatePCPanelMetaInfoHelper(viewerContext?.getDocument());
                    SetImageSetChannelCount();
                    AdaptObjectVisibility();
                    AdjustToScope(true);
                    ToolModel.ReloadIdList();
                    // With no meta infos, the tag of each current class is registered with the
                    // tool model again.
                    if (MetaInfoHelper?.GetMetaInfos().Count == 0) //This should only be when there is no unordered preprocessing
                    {
                        
                        foreach (ClassItemViewModel classVM in ViewModel.Classes)
                        {
                            string tag = MachineLearningSerializer.CreateTag(classVM.Name, ViewModel.TrainingName);
                            ToolModel.AddClassTag(tag);
                        }
                    }
                    UpdateToolModel();
                    UpdateObjectCounts();
                    UpdateEnabledState();
                    Preview.UpdatePreview();
                }
                finally
                {
                    PutChangesInHistory = true;
                }
            }
        }
    }
    public PCPanelViewModel ViewModel 
    {
        get { return viewModel; }
        internal set
        {
            // Handlers move from the old view model to the new one, so only the current instance
            // drives the controller; setting null just detaches.
            if (viewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                ViewModel.Classes.CollectionChanged -= Classes_CollectionChanged;
            }
            viewModel = value;
            if (viewModel != null)
            {
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                ViewModel.Classes.CollectionChanged += Classes_CollectionChanged;
            }
        }
    }
    #endregion

    public MLMetaInfoHelper? MetaInfoHelper { get; private set; }

    /// <summary>
    /// The number of Channels in the image set as the result of an upstream preprocessing or the whole image set if no preprocessing is present.
    /// </summary>
    public int ImageSetChannelCount { get; set; }

    public long CurrentMetadataID { get; set; }
    public bool IgnoreObjectChangedEvent { get; set; }

    public MachineLearningData ToolModel { get; internal set; }
    public SegmentationPreview Preview { get; }
    public bool PutChangesInHistory
    {
        get { return putChangesInHistory; }
        set { putChangesInHistory = value; }
    }

    public bool BlockObjectChanges
    {
        get => blockTagChanges;
        set => blockTagChanges = value;
    }

    public Action<Action<MLOnnxInMemoryClassifier>, JobSchedulingFlags, bool>? ExecuteTraining
    {
        get { return executeTraining; }
        set { executeTraining = value; }
    }
    #region methods

    public void GetMinimalScopeDimensions(out int planeCount, out int minWidthHeight)
    {
        // Starts at 1×1 when there is no scope, then takes the plane count and the smaller side of
        // the scope. Images holding training objects can lower both values, but they are inspected
        // only while planeCount is above 1. Example: scope 512×400 with 10 planes and one object
        // image of 300×600 with 4 planes gives planeCount 4 and minWidthHeight 300.
        planeCount = 1;
        minWidthHeight = 1;

        HashSet<ScopeID> scopeIds = new();
        foreach (ClassItemViewModel classVM in ViewModel.Classes)
        {
            // Collects the distinct image scopes that hold objects of any class of this training.
            var objInfos = ToolModel?.GetAllObjInfosForTag(ViewerContext!, ClassHelper.GetClassTag(ViewModel, classVM));
            if (objInfos != null)
            {
                foreach (var info in objInfos) { scopeIds.Add(info.ScopeID); }
            }
        }

        var scope = ViewerContext?.getStackViewModel()?.getScope();
        if (scope != null)
        {
            planeCount = scope.Bounds.SizeZ;
            minWidthHeight = Math.Min(scope.Bounds.SizeY, scope.Bounds.SizeX);
        }

        var document = ViewerContext?.getDocument();
        if (document != null)
        {
            // The command set is disposed after the loop by the using block.
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
            {
                foreach (ScopeID id in scopeIds)
                {
                    if (planeCount > 1) //Try to lower planeCount if there is a multi-plane image.
                    {
                        var img = commands!.GetImage(document.ImageContainer, id);
                        if(img != null)
                        {
                            planeCount = Math.Min(planeCount, img.Bounds.SizeZ);
                            minWidthHeight = Math.Min(minWidthHeight, img.Bounds.SizeY);
                            minWidthHeight = Math.Min(minWidthHeight, img.Bounds.SizeX);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the descriptor currently activated or if there is none activated returns a new default descriptor.
    /// Caution: This descriptor could be saved to Metadata.
    /// </summary>
    /// <returns></returns>
    public RandomForestClassifierDescriptor GetDescriptorForActiveTraining()
    {
        if (ViewerContext == null)
        {
            // Returns null without a context, even though the return type is not nullable.
            return null;
        }
        // When no id is known, the metadata is searched by training name and the last matching
        // entry wins. If none matches, the id stays -1 and a new descriptor is built.
        long metaID = CurrentMetadataID;
        if (metaID == -1)
        {
            foreach (var training in RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()))
            {
                if (training.Name == ViewModel.TrainingName)
                {
                    metaID = training.MetaDataId;
                }
            }
        }

        RandomForestClassifierDescriptor activeDescriptor = new RandomForestClassifierDescriptor(metaID, ViewModel.TrainingName);
        // The descriptor is filled from the current configuration, so the returned value reflects
        // unsaved view-model state.
        activeDescriptor.SaveClassifier(CreateConfiguration());
        return activeDescriptor;
    }

    /// <summary>
    /// Resets everything back to a default state e.g. making a new training and deleting everything else.
    /// </summary>
    /// <param name="activateDrawTool"></param>
    public void Reset(bool activateDrawTool, bool createMetaData)
    {
        StackViewModel? stack = ViewerContext?.getStackViewModel();
        var scope = stack?.getScope();
        SetImageSetChannelCount();
        // The preview mode is remembered, forced off while the state is rebuilt, and restored near
        // the end of the method; running preview and training jobs are cancelled.
        PreviewModeUI temp = ViewModel.SelectedPreviewMode ?? ViewModel.PreviewModeOff;
        ViewModel.SelectedPreviewMode = ViewModel.PreviewModeOff;
        JobManager.cancelFamily(PCPanelPreviewJobFamily);
        JobManager.cancelFamily(PCPanelTrainJobFamily);
        try
        {
            // History is suppressed inside the try and switched on again in finally, so the class
            // changes and property changes below create no entries.
            PutChangesInHistory = false;

            List<RandomForestClassifierDescriptor> trainings = RandomForestClassifierMetadata.Load(ViewerContext?.getDocument());
            List<string> existingTrainingNames = trainings.Select(x => x.Name).ToList();
            // A new name is chosen that does not clash with any training stored in the document.
            string trainingName = TrainingNaming.CreateUniqueName(existingTrainingNames);

            // BlockObjectChanges is raised only around the name assignment, so code that checks it
            // leaves object tags alone while the name changes.
            BlockObjectChanges = true;
            ViewModel.TrainingName = trainingName;
            BlockObjectChanges = false;
            ViewModel.IsDirty = true;
            ViewModel.Use3DFeatures = false;
            ViewModel.SelectedClassifierModel = ViewModel.AvailableClassifierModels.FirstOrDefault();

            // ResetClasses removes every class and adds the background class and one regular
            // class.
            ResetClasses();

            pixelTypeCreationScope = scope?.PixelType ?? PixelType.Unknown;
            // With a context, the selected channels are the visible stack channels that exist in
            // the channel list; without one, the standard selection is used.
            if (ViewerContext != null)
            {
                IEnumerable<int> selectedChannelIndices = stack!.getVisibleChannels().Select(i => (int)i);
                List<int> selectedChannels = new List<int>();

                foreach (Channel channel in ViewModel.Channels.Where(c => selectedChannelIndices.Contains(c.Id)))
                {
                    selectedChannels.Add(channel.Id);
                }
                 ViewModel.SelectedChannelIndices = selectedChannels;
            }
            else
            {
                UseChannelStandardSelection();
            }
            // The first template becomes the selection after its pixel size, and that of every
            // template, is set to the scope's pixel size, or to the default when there is no
            // scope.
            var template = ViewModel.FeatureTemplates.FirstOrDefault();
            PixelSize pixelSize = scope?.PixelSize ?? default;
            pixelSizeCreationScope = pixelSize;
            AdaptTemplatesToPixelSize(pixelSize);
            template.FeatureSet.SetOriginalPixelSize(pixelSize);
            ViewModel.SelectedFeatureTemplate = template;
            ViewModel.PreviewOpacity = 0.5;

            LoadChannels(false);
            // The custom template gets seven scales, from 0.3 to 10.0, for each of four feature
            // groups, 28 entries in all. It is sized to the number of selected channels and tied
            // to the creation pixel size.
            FeatureSet customSet = new FeatureSet(ViewModel.SelectedChannels.Count());
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 0.3, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 0.7, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 1.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 1.6, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 3.5, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 5.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, 10.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 0.3, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 0.7, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 1.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 1.6, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 3.5, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 5.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurStructure, 10.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 0.3, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 0.7, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 1.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 1.6, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 3.5, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 5.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGradient, 10.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 0.3, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 0.7, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 1.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 1.6, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 3.5, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 5.0, false);
            customSet.Add(ClassifierFeatureGroup.GaussBlurGrayScale, 10.0, false);

            customSet.SetOriginalPixelSize(pixelSizeCreationScope);

            FeatureTemplate customTemplate = new FeatureTemplate(customSet, "Custom");
            ViewModel.SetFeatureTemplate(customTemplate);
            ViewModel.Smoothing = 0;
            ViewModel.Threshold = 0;

            AdaptObjectVisibility();
            // An untrained in-memory classifier carries the current classes and the selected
            // feature set, so the panel has a classifier object before any training.
            MLOnnxInMemoryClassifier classifier = new MLOnnxInMemoryClassifier(null, ViewModel.SelectedChannels.Count());
            classifier.FeatureSet.Assign(GetOrSetValidFeatureTemplateSelection().FeatureSet);
            classifier.Classes = ViewModel.Classes.Select(c => new MLTrainingClass
            {
                Name = c.Name,
                Color = c.Color.ConvertToInteger(),
                IsBackgroundClass = c.IsBackground
            }).ToArray();
            ViewModel.Classifier = classifier;

            ViewModel.IsDirty = true;
        }
        finally
        {
            PutChangesInHistory = true;
        }
        // With createMetaData, the fresh training is saved as one history entry. Otherwise
        // CurrentMetadataID is set to -1, so the next lookup goes by name.
        if (createMetaData)
        {
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_NewTraining);
        }
        else //Activate the metadata on document change if createMetaData == false
        {
            CurrentMetadataID = -1;
        }
        ClearLastError();
        // CanTrain is recomputed after ClearLastError because the dimension check may set a new
        // error.
        ViewModel.CanTrain = IsTrainingPossible();
        ViewModel.SelectedPreviewMode = temp;
        UpdateEnabledState(true);

        if (activateDrawTool)
        {
            ActivateDrawTool();
        }
        else
        {
            DeactivateDrawTool();
        }
    }

    public MLPixelTrainerConfig CreateConfiguration()
    {
        MLOnnxBaseClassifier classifier = null;
        // A clean, trained classifier is reused; any other state gets a fresh untrained in-memory
        // classifier with the selected feature set, so no stale weights are saved.
        if (!ViewModel.IsDirty && ViewModel.Classifier != null && ViewModel.Classifier.IsTrained)
        {
            classifier = ViewModel.Classifier;
        }
        else
        {
            classifier = new MLOnnxInMemoryClassifier(null, ViewModel.SelectedChannels.Count());
            classifier.FeatureSet.Clear();
            classifier.FeatureSet.Assign(GetOrSetValidFeatureTemplateSelection().FeatureSet);
        }

        // The Classes of the chosen classifier are overwritten from the view model each time. The
        // background class is marked inactive and flagged as background.
        classifier.Classes = ViewModel.Classes.Select(c => new MLTrainingClass
        {
            Name = c.Name,
            Color = c.Color.ConvertToInteger(),
            IsActive = !c.IsBackground,
            IsBackgroundClass = c.IsBackground
        }).ToArray();

        // The order is X, Y, Z; LoadFromConfiguration reads PixelSizes[0..2] in the same order.
        double[] pixelSizes = new double[] { pixelSizeCreationScope.X, pixelSizeCreationScope.Y, pixelSizeCreationScope.Z };

        // The Custom and Automatic templates are found by ID. Channel infos store each selected
        // channel's position in ViewModel.Channels through GetChannelIndex, which
        // LoadFromConfiguration matches again.
        return new MLPixelTrainerConfig()
        {
            Filename = ViewerContext?.getDocument()?.getFileName(),
            Classifier = classifier,
            ClassifierModel = ViewModel.SelectedClassifierModel.Model,
            CustomFeatureSet = ViewModel.FeatureTemplates.Where(feat => feat.ID == "Custom").FirstOrDefault()?.FeatureSet,
            AutoFeatureSet = ViewModel.FeatureTemplates.Where(feat => feat.ID == "Automatic").FirstOrDefault()?.FeatureSet,
            Name = ViewModel.TrainingName,
            SelectedFeatureSetId = GetOrSetValidFeatureTemplateSelection().ID,
            ChannelInfos = ViewModel.SelectedChannels.Select(x => new MLChannelInfo(GetChannelIndex(x), x.Name)).ToArray(),
            ImageSetChannels = ImageSetChannelCount,
            PixelSizes = pixelSizes,
            PixelType = pixelTypeCreationScope,
            SegmentationThreshold = (float)ViewModel.Threshold,
            SmoothingSigma = (float)ViewModel.Smoothing,
            FeatureZoom = GetOrSetValidFeatureTemplateSelection().FeatureSet.FeatureZoom
        };
    }

    /// <summary>
    /// Checks if there are objects tagged for each class to allow for training.
    /// </summary>
    /// <returns></returns>
    public bool CheckTrainingPossible(out List<int> objectCountsPerClass)
    {
        // Counts are gathered per class in configuration order, which is the order of
        // ViewModel.Classes. Early exits return false with an empty list. Example: counts [5, 3]
        // give true, [5, 0] give false.
        objectCountsPerClass = new List<int>();
        Document? doc = ViewerContext?.getDocument();
        IImage5D? img = ViewerContext?.getStackViewModel()?.getScope() ?? null;
        if (doc == null || img == null)
        {
            objectCountsPerClass.Clear();
            return false;
        }

        MLTrainingClass[] classes = CreateConfiguration().Classifier.Classes;
        // Fewer than two classes can never be trained.
        if (classes == null || classes.Length < 2)
        {
            objectCountsPerClass.Clear();
            return false;
        }

        MachineLearningData? data = MachineLearningData.Get(ViewerContext);
        if (data == null) { return false; }

        for (int i = 0; i < classes.Length; i++)
        {
            MLTrainingClass c = classes[i];
            var ids = data.GetAllIdsForTag(MachineLearningSerializer.CreateTag(c.Name, ViewModel.TrainingName));
            objectCountsPerClass.Add(ids.Count);
        }

        return objectCountsPerClass.Count > 1 && !objectCountsPerClass.Contains(0);
    }

    public void InvalidateTraining()
    {
        // Dropping the classifier raises a Classifier change, but ViewModel_PropertyChanged only
        // acts on a trained one, so no preview is started.
        ViewModel.Classifier = null;
        ClearLastError();
    }

    public void AdaptObjectVisibility(bool checkToolActivation = false)
    {
        if (blockAdaptObjectVisibility)
        {
            return;
        }
        // With checkToolActivation set, the filter is applied only while the draw tool is active.
        if (ViewerContext != null && (!checkToolActivation || ViewModel.ToolIsActive))
        {

            StackViewModel stackModel = ViewerContext.getStackViewModel();
            ObjectViewSettings objectSettings = stackModel.ObjectSettings;

            // The viewer's own settings are saved on the first change only, so later calls cannot
            // save the panel's filter as the viewer's original.
            if (!previousObjectSettingsSaved)
            {
                previousObjectFilterSettings = ObjectFilterSettings.CopyOrNull(objectSettings.Primary);
                previousShowObjects = objectSettings.ShowObjects;
                previousShowOnlySelected = objectSettings.ShowOnlySelected;
                previousFilterMode = objectSettings.FilterMode;

                previousObjectSettingsSaved = true;
            }

            if (!lastMLObjectSettingsSaved)
            {
                string[]? tags;
                bool showObjects = true;

                bool allTags = false;

                // No visible class means an empty tag list and hidden objects. Otherwise the tags
                // of the visible classes are shown, combined with Or; for example, visible A and B
                // show objects tagged with A's or B's tag.
                if (ViewModel.Classes.Where(x => x.IsVisible).Count() == 0)
                {
                    tags = new string[0];
                    showObjects = false;
                }
                else
                {
                    tags = ViewModel.Classes.Where(x => x.IsVisible).Select(x => MachineLearningSerializer.CreateTag(x.Name, ViewModel.TrainingName)).ToArray();
                }

                // Settings are written back only when they differ from the desired state, which
                // avoids a needless ObjectSettings assignment.
                if (objectSettings.ShowObjects != showObjects ||
                    (objectSettings.ShowOnlySelected == true ||
                    objectSettings.Primary.AllTags != allTags ||
                    objectSettings.Primary.Tags == null ||
                    !tags.SequenceEqual(objectSettings.Primary.Tags) ||
                    objectSettings.FilterMode != ObjectFilterMode.Or))
                {
                    objectSettings.ShowObjects = showObjects;
                    objectSettings.ShowOnlySelected = false;
                    objectSettings.Primary.AllTags = allTags;
                    objectSettings.Primary.Tags = tags;
                    objectSettings.FilterMode = ObjectFilterMode.Or;
                    stackModel.ObjectSettings = objectSettings;
                }
            }
            else
            {
                // A filter stashed by RestoreOldObjectSettings is reapplied once. Objects are
                // shown only if the stash has tags, and the flag is cleared.
                objectSettings.Primary = ObjectFilterSettings.CopyOrNull(lastMLObjectFilterSettings);
                objectSettings.FilterMode = ObjectFilterMode.Or;
                objectSettings.ShowObjects = lastMLObjectFilterSettings.Tags != null && lastMLObjectFilterSettings.Tags.Length != 0;
                objectSettings.ShowOnlySelected = false;
                lastMLObjectSettingsSaved = false;
                stackModel.ObjectSettings = objectSettings;
            }
        }
    }

    public void RestoreOldObjectSettings()
    {
        // The block flag keeps AdaptObjectVisibility from re-applying the panel filter while the
        // viewer's original settings are written back.
        blockAdaptObjectVisibility = true;

        if (ViewerContext != null && previousObjectSettingsSaved)
        {
            StackViewModel stackModel = ViewerContext.getStackViewModel();
            ObjectViewSettings objectSettings = stackModel.ObjectSettings;

            // The panel's filter is stashed only once, so repeated restores keep the first stashed
            // state.
            if (!lastMLObjectSettingsSaved)
            {
                lastMLObjectFilterSettings = ObjectFilterSettings.CopyOrNull(objectSettings.Primary);
                lastMLObjectSettingsSaved = true;
            }

            objectSettings.ShowObjects = previousShowObjects;
            objectSettings.Primary = ObjectFilterSettings.CopyOrNull(previousObjectFilterSettings);
            objectSettings.ShowOnlySelected = previousShowOnlySelected;
            objectSettings.FilterMode = previousFilterMode;
            stackModel.ObjectSettings = objectSettings;
        }
        blockAdaptObjectVisibility = false;
    }

    /// <summary>
    /// Creats a name that is not yet used for a Training. If the name given is already unique it returns the name back without changes.
    /// </summary>
    /// <param name="name">The name that should be unique</param>
    /// <param name="duplicate">If set to true will act as if the given name should be skipped from the unique check but append it to name anyways.</param>
    public string MakeTrainingNameUnique(string name, bool duplicate = false)
    {
        List<string> existingTrainingNames = RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()).Select(x => x.Name).ToList();
        if (duplicate)
        {
            // With duplicate set, a copy name is derived even when the name is free; otherwise the
            // name is returned unchanged if no stored training uses it.
            return TrainingNaming.CreateUniqueCopy(name, existingTrainingNames);
        }
        return TrainingNaming.CreateUniqueName(name, existingTrainingNames.Contains);
    }

    public void UpdateObjectTags(List<string> oldTags, List<string> newTags, string historyEntry)
    {
        if (!BlockObjectChanges)
        {
            // Tags are rewritten unless blocked, and CurrentMetadataID takes the id returned by
            // UpdateTag, which is -1 when the tag lists differ in length or there is no document.
            CurrentMetadataID = UpdateTag(ViewerContext!, oldTags, newTags, GetDescriptorForActiveTraining(), historyEntry);
        }
        UpdateObjectCounts();
        // Clearing the stash flag makes AdaptObjectVisibility rebuild the filter from the renamed
        // tags instead of reapplying a stashed one.
        lastMLObjectSettingsSaved = false;
        AdaptObjectVisibility();
    }

    public void UpdateToolModel()
    {
        ClassItemViewModel? selectedClass = ViewModel.SelectedClass;
        if (ToolModel != null)
        {
            if (selectedClass != null)
            {
                // The tool model draws with the selected class's tag, color and visibility;
                // ToolModel.IsDirty mirrors the view model's flag.
                ToolModel.SelectedTag = MachineLearningSerializer.CreateTag(selectedClass.Name, ViewModel.TrainingName);
                ToolModel.SelectedColor = selectedClass.Color.ConvertToInteger(); //For GroupByColor
                ToolModel.IsVisible = selectedClass.IsVisible;
            }
            ToolModel.IsDirty = ViewModel.IsDirty;
        }
        // Rebuilds the tool model's list of existing tags and its training name from the current
        // classes.
        UpdateToolData(this, EventArgs.Empty);
    }

    public void UpdateObjectCounts()
    {
        UpdateToolModel();
        bool doubleCheckMessage = CheckTrainingPossible(out List<int> counts);
        // Without counts, or when their number does not match the classes, the counts and CanTrain
        // are left unchanged.
        if (counts.Count == 0 || ViewModel.Classes.Count != counts.Count)
        {
            return;
        }
        for (int i = 0; i < ViewModel.Classes.Count; i++)
        {
            ViewModel.Classes[i].ObjectCount = counts[i];
        }
        // CanTrain needs both objects for every class and a passing dimension check; the check
        // also updates LastError.
        if (doubleCheckMessage && CheckForDimensionsErrors())
        {
            ViewModel.CanTrain = true;
            return;
        }
        ViewModel.CanTrain = false;
    }

    public void ExecuteCommandThatChangesMetaData(UndoableCommand command)
    {
        if (command == null) { return; }
        // The flag is reset in finally, so an exception inside the command does not leave later
        // events marked as coming from the trainer.
        originatesFromTrainer = true;
        try
        {
            viewerContext!.getDocument().executeCommand(command);
        }
        finally
        {
            originatesFromTrainer = false;
        }
    }

    public int GetChannelIndex(Channel chan)
    {
        // Returns the channel's position in Channels, or -1 when its id is not listed.
        return ViewModel.Channels.ToList().FindIndex(c => c.Id == chan.Id);
    }

    public void UpdateObjects()
    {
        foreach (ClassItemViewModel cl in ViewModel.Classes)
        {
            // Only expanded classes are refreshed.
            if (cl.IsExpanded)
            {
                List<MLObjectInfo> obj = ToolModel.GetAllObjInfosForTag(ViewerContext!, MachineLearningSerializer.CreateTag(cl.Name, ViewModel.TrainingName));
                // If the tool model and the stored ObjectCount disagree, the whole refresh stops,
                // leaving this class and later ones unchanged until counts are updated.
                if (obj.Count != cl.ObjectCount)
                {
                    return;
                }
                ObjectHelper.UpdateObjectStripesForClass(obj, cl, ViewerContext);

                // Objects of a class that is not selected or not visible are deselected in the
                // list; hidden classes also disable their items.
                if (!cl.IsSelected || !cl.IsVisible)
                {
                    foreach (ObjectItemViewModel item in cl.Objects)
                    {
                        item.IsSelected = false;
                    }
                }
                foreach (ObjectItemViewModel item in cl.Objects)
                {
                    item.IsEnabled = cl.IsVisible;
                }
            }
        }
    }

    public FeatureTemplate GetOrSetValidFeatureTemplateSelection()
    {
        if (ViewModel.SelectedFeatureTemplate == null)
        {
            // Falls back to the first template and writes it into the selection, so callers always
            // get a template and the selection change reaches ViewModel_PropertyChanged.
            ViewModel.SelectedFeatureTemplate = ViewModel.FeatureTemplates[0];
        }
        return ViewModel.SelectedFeatureTemplate;
    }

    public void LoadFromConfiguration(MLPixelTrainerConfig config, bool sameTraining)
    {
        if (config == null)
        {
            return;
        }

        // Leaving export-only mode first disables the panel, so UpdateEnabledState can enable it
        // again with the loaded training.
        if (ViewModel.AllowOnlyExport)
        {
            ViewModel.AllowOnlyExport = false;
            DisableMLPanel();
            UpdateEnabledState(false);
        }

        // Preview updates are suppressed and history is off while the configuration is applied;
        // both are restored in finally.
        Preview.BeginSuppressPreview();
        bool temp = putChangesInHistory;
        try
        {
            PutChangesInHistory = false;
            // BlockObjectChanges keeps the name change and class rebuild from rewriting object
            // tags; clearing the stash flag makes the visibility filter rebuild from the loaded
            // classes.
            BlockObjectChanges = true;
            lastMLObjectSettingsSaved = false;

            ViewModel.TrainingName = config.Name;
            ImageSetChannelCount = config.ImageSetChannels;
            // The creation pixel size comes from the stored X, Y and Z values in that order.
            pixelSizeCreationScope = new PixelSize(config.PixelSizes[0], config.PixelSizes[1], config.PixelSizes[2]);

            ViewModel.Use3DFeatures = config.Classifier?.Uses3DFeatures ?? false;

            // With sameTraining, the existing class view models are reused, keeping their
            // expansion and selection state.
            LoadClasses(config.Classifier, sameTraining);

            SetFeatureSetFromConfig(config);
            // A stored custom set with samples is used; otherwise a one-entry placeholder custom
            // set is created. An automatic set is added only if stored with samples.
            if (config.CustomFeatureSet != null && config.CustomFeatureSet.SampleCount > 0)
            {
                ViewModel.SetFeatureTemplate(new FeatureTemplate(config.CustomFeatureSet, "Custom"));
            }
            else
            {
                FeatureSet customSet = new FeatureSet(ViewModel.SelectedChannels.Count());
                customSet.Add(ClassifierFeatureGroup.GaussBlurIntensity, .3, false);
                ViewModel.SetFeatureTemplate(new FeatureTemplate(customSet, "Custom"));
            }
            if (config.AutoFeatureSet != null && config.AutoFeatureSet.SampleCount > 0)
            {
                ViewModel.SetFeatureTemplate(new FeatureTemplate(config.AutoFeatureSet, "Automatic"));
            }

            ViewModel.Smoothing = config.SmoothingSigma;
            ViewModel.Threshold = config.SegmentationThreshold;
            pixelTypeCreationScope = config.PixelType;

            LoadChannels();
            // Channels are selected where a stored channel info index equals the channel's
            // position in the list, the same index CreateConfiguration wrote.
            ViewModel.SelectedChannelIndices = ViewModel.Channels.Where(c => config.ChannelInfos.Any(info => info.Index == GetChannelIndex(c))).Select(c => c.Id).ToList();

            ViewModel.SelectedClassifierModel = ViewModel.AvailableClassifierModels.FirstOrDefault(model => model.Model == config.ClassifierModel);

            LoadClassifier(config.Classifier as MLOnnxInMemoryClassifier);

            AdaptObjectVisibility();
            ToolModel.ReloadIdList();
            UpdateObjectCounts();
            ViewModel.CanTrain = CheckTrainingPossible(out List<int> objectCountsPerClass);
            if (ViewModel.AllowOnlyExport)
            {
                ViewModel.CanTrain = false;
            }
        }
        finally
        {
            ClearLastError();
            Preview.EndSuppressPreview();
            Preview.UpdatePreview();
            UpdateEnabledState();
            BlockObjectChanges = false;
            PutChangesInHistory = temp;
            // The training is clean only if the stored classifier is a trained in-memory
            // classifier. This is set after the flags are restored, then both commands re-query
            // their state.
            ViewModel.IsDirty = !(config.Classifier is MLOnnxInMemoryClassifier) || !config.Classifier.IsTrained;
            trainCommand.NotifyCanExecuteChanged();
            openInPipelineCommand.NotifyCanExecuteChanged();
        }
    }

    public void ClearLastError()
    {
        // The error is cleared and CheckForDimensionsErrors may immediately set a new warning or
        // error for the current scope.
        ViewModel?.LastError = ModelTrainingResultError.NoError;
        CheckForDimensionsErrors();
    }

    public void SaveCurrentStateWithoutTraining(string? historyDescription = null)
    {
        // Passes the trained classifier when there is one, else null; SaveInMetadataNow saves the
        // current configuration in either case.
        if (ViewModel.Classifier != null && ViewModel.Classifier.IsTrained)
        {
            SaveInMetadataNow(ViewModel.Classifier, historyDescription);
        }
        else
        {
            SaveInMetadataNow(null, historyDescription);
        }
    }
    #endregion

    #region private
    private void SaveInMetadataNow(MLOnnxInMemoryClassifier? classifier, string? historyDescription = null)
    {
        // Nothing is saved without a context or while PutChangesInHistory is false.
        if (ViewerContext == null || !PutChangesInHistory)
        {
            return;
        }

        if (classifier != null && classifier.IsTrained)
        {
            ViewModel.Classifier = classifier;
        }

        // The id is looked up by training name, the last match winning, so an existing entry is
        // overwritten; -1 creates a new one.
        long oldId = -1;
        foreach (RandomForestClassifierDescriptor desc in RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()))
        {
            if (desc.Name == ViewModel.TrainingName)
            {
                oldId = desc.MetaDataId;
            }
        }
        var des = new RandomForestClassifierDescriptor(oldId, ViewModel.TrainingName);
        var saved = des.SaveClassifier(CreateConfiguration());

        // SaveClassifier reports whether the configuration could be stored. On failure the
        // training stays dirty and the descriptor's error is shown.
        if (saved)
        {
            // Throws ArgumentNullException when the viewer has no scope.
            if (ViewerContext?.getStackViewModel()?.getScope() == null) { throw new ArgumentNullException("Image was null"); }
            SaveTrainingMetadataCommand command = new SaveTrainingMetadataCommand(ViewerContext.getDocument(), des, true);

            // Without a description, the command is run through Browser.ExecuteCommand with the
            // save command's own description and without the trainer flag. With one, it runs
            // through ExecuteCommandThatChangesMetaData under that description.
            if (historyDescription == null)
            {
                command.PutIntoHistory = false;
                CombinedUndoableCommand metaAndHistory = new CombinedUndoableCommand(ViewerContext!.getDocument(), command);

                CreateObjectStylesForMLCommand addStyles = new CreateObjectStylesForMLCommand(ViewerContext.getDocument(), ViewModel.Classes.ToList(), ViewModel.TrainingName);
                metaAndHistory.AddUndoableCommand(addStyles);

                metaAndHistory.Description = command.getDescription();
                Browser.ExecuteCommand(metaAndHistory);
            }
            else
            {
                command.PutIntoHistory = false;
                CombinedUndoableCommand trainingCommand = new CombinedUndoableCommand(ViewerContext!.getDocument(), command);

                CreateObjectStylesForMLCommand addStyles = new CreateObjectStylesForMLCommand(ViewerContext.getDocument(), ViewModel.Classes.ToList(), ViewModel.TrainingName);
                trainingCommand.AddUndoableCommand(addStyles);

                trainingCommand.Description = historyDescription;
                ExecuteCommandThatChangesMetaData(trainingCommand);
            }
            // CurrentMetadataID follows the entry the save command wrote.
            CurrentMetadataID = command.SavedMetadataId;
        }
        else
        {
            ViewModel.IsDirty = true;
            MessageBox.Show(des.Error, "Unable to complete Training");
        }
    }

    public Func<string, string?> CreateRenameValidationFunc(List<Tuple<List<string>, string>> existingNames, string oldName, bool validateOriginalName)
    {
        // The returned function yields null for a valid name and an error text otherwise. Example:
        // for a class named "Cells", typing "Cells" returns null at once; " Cells " trims to
        // "Cells", which was removed from the lists, so it also passes.
        return (string newName) =>
        {
            string newNameTrim = newName.Trim();
            if (string.IsNullOrEmpty(newNameTrim))
                return "The name cannot be empty.";

            // The untrimmed input is compared with oldName, so with validateOriginalName false the
            // exact old name is accepted without checking the lists.
            if (!validateOriginalName && newName == oldName)
                return null;

            foreach(Tuple<List<string>, string> nameError in existingNames)
            {
                if (nameError.Item1.Contains(newNameTrim))
                    return nameError.Item2;
            }

            return null;
        };
    }

    void LoadClassifier(MLOnnxInMemoryClassifier? classifier)
    {
        // A trained classifier marks the training clean; null or untrained marks it dirty.
        ViewModel.Classifier = classifier;
        if (classifier != null && classifier.IsTrained)
        {
            ViewModel.IsDirty = false;
        }
        else
        {
            ViewModel.IsDirty = true;
        }
    }

    private void UpdateEnabledState(bool loadTraining = false)
    {
        // Export-only mode leaves the panel state untouched.
        if (ViewModel == null || ViewModel.AllowOnlyExport)
        {
            return;
        }
        var clfModel = ViewerContext?.getStackViewModel()?.getScope();
        var channelDescriptors = clfModel != null ? ChannelLabelProvider.GetChannelDescriptors(clfModel) : null;

        // The images count as valid only if the scope has channel descriptors.
        bool validImages = true;
        if (channelDescriptors == null || channelDescriptors.Length == 0) validImages = false;

        bool sameImageType = false;
        if (clfModel != null)
        {
            int channelCount = clfModel.Bounds.SizeC;
            bool samePixelType = clfModel.PixelType == pixelTypeCreationScope || pixelTypeCreationScope == PixelType.Unknown;
            // 3D features need more planes than the largest Z scale; for example, a maximum Z
            // scale of 4 pixels needs at least 5 planes.
            bool allowZStacking = !GetOrSetValidFeatureTemplateSelection().FeatureSet.Contains3DFeatures || clfModel.Bounds.SizeZ > GetOrSetValidFeatureTemplateSelection().FeatureSet.MaxScaleInPixelsZDirection;
            // The image matches the training when the channel count equals ImageSetChannelCount
            // (above zero), the pixel type matches or is unknown, there are enough Z planes, and
            // the dimension check passes.
            if (channelCount == ImageSetChannelCount && ImageSetChannelCount > 0 && samePixelType && allowZStacking && CheckForDimensionsErrors()) sameImageType = true;
        }

        // Preview jobs are cancelled in any viewer other than the 2D stack viewer.
        if (ViewerContext?.getViewerFactoryId() != "stackviewmodule.viewer.2D")
        {
            JobManager.cancelFamily(PCPanelPreviewJobFamily);
        }

        // The panel is enabled only in the 2D viewer, for a matching image whose container allows
        // scribble changes; otherwise it is disabled.
        if (ViewerContext?.getViewerFactoryId() == "stackviewmodule.viewer.2D" && clfModel != null && validImages && sameImageType && clfModel.Container.IsModificationAllowed(Modifications.Scribble))
        {
            EnableMLPanel(loadTraining);
        }
        else
        {
            DisableMLPanel();
        }
    }

    private void AdjustToScope(bool loadTraining)
    {
        // Runs on the UI thread with history off and preview suppressed; both are restored in
        // finally.
        BrowserUi.RunUI(() =>
        {
            try
            {
                PutChangesInHistory = false;
                Preview.BeginSuppressPreview();
                // The panel is enabled without loading a training first; the training is loaded
                // below, and UpdateEnabledState later disables the panel again if the image does
                // not match.
                EnableMLPanel(false);
                if (ViewerContext != null && ViewerContext.getStackViewModel()?.getScope() is IImage5D scope)
                {
                    LoadChannels();
                    AdaptTemplatesToPixelSize(scope.PixelSize);
                    if (loadTraining)
                    {
                        long trainingId = RandomForestClassifierMetadata.GetActiveTrainingId(ViewerContext.getDocument());

                        // Reverse makes the last listed entry with the active id win when several
                        // share it.
                        var desc = RandomForestClassifierMetadata.Load(ViewerContext.getDocument()).AsEnumerable().Reverse().ToList().Where(des => des.MetaDataId == trainingId).FirstOrDefault();
                        if (trainingId != -1 && RandomForestClassifierMetadata.Read(ViewerContext, desc, false))
                        {
                            var trainingConf = desc.LoadConfiguration();
                            // sameTraining is true when the active id is already the current one,
                            // so class view models are reused.
                            LoadFromConfiguration(trainingConf, CurrentMetadataID == trainingId);
                            ActivateDrawTool();
                            CurrentMetadataID = trainingId;
                        }
                        else
                        {
                            // With no active training or an unreadable one, a new training is
                            // created without metadata and the draw tool stays off.
                            Reset(false, false);
                        }
                    }
                }
                AdaptObjectVisibility();
                if (loadTraining)
                {
                    LoadLastUsedClassifier();
                }
                UpdateObjectCounts();
                UpdateEnabledState();
                // IsDirty is set from whether a trained classifier exists, after the load, and
                // enablement is evaluated again.
                bool temp = ViewModel.Classifier != null ? ViewModel.Classifier.IsTrained : false;
                ViewModel.IsDirty = !temp;
                UpdateEnabledState();
            }
            finally
            {
                Preview.EndSuppressPreview();
                PutChangesInHistory = true;
            }
        });
    }

    private void DisableMLPanel()
    {
        // The disabling steps run only on the first call; the header state is updated every time.
        if (ViewModel.PanelEnabled)
        {
            foreach (ClassItemViewModel liste in ViewModel.Classes)
            {
                liste.IsExpanded = false;
            }

            ViewModel.SelectedPreviewMode = ViewModel.PreviewModeOff;
            Preview.ProgressFigure.Deactivate();
            JobManager.cancelFamily(PCPanelPreviewJobFamily);
            JobManager.cancelFamily(PCPanelTrainJobFamily);
            // The tool state is remembered before the default tool replaces the draw tool.
            drawToolWasActive = ViewModel.ToolIsActive;

            BrowserUi.ToolManager.activateDefaultTool();

            ViewModel.PanelEnabled = false;
        }
        SetHeaderEnabledment();
    }

    private void EnableMLPanel(bool loadTraining)
    {
        if (!ViewModel.PanelEnabled)
        {
            ViewModel.PanelEnabled = true;
            Preview.ProgressFigure.Activate();
            if (ViewerContext != null)
            {
                // If the viewer is not active, reactivation is deferred until it becomes active.
                if (drawToolWasActive)
                {
                    if (viewerContext.isActive())
                    {
                        ActivateDrawTool();
                    }
                    else
                    {
                        activateToolWithViewerContext = true;
                    }
                }
                // Channels are reloaded keeping the current selection.
                LoadChannels(true);
                if (loadTraining)
                {
                    LoadLastUsedClassifier();
                }
            }
        }
        SetHeaderEnabledment();
    }

    private void SetHeaderEnabledment()
    {
        var viewerType = ViewerContext?.getViewerFactoryId();
        ViewModel.HeaderEnabled = viewerType == "stackviewmodule.viewer.2D";
    }

    internal void LoadClasses(MLOnnxBaseClassifier classifier, bool reuseOldViewModels)
    {
        // Null classifiers, missing class lists and classifiers with fewer than two classes are
        // ignored.
        if (classifier == null || classifier.Classes == null)
        {
            return;
        }
        if (classifier.Classes.Length < 2)
        {
            return;
        }
        // Without reuse, every class is removed first, so the classes are rebuilt from the
        // classifier.
        if (!reuseOldViewModels)
        {
            while (ViewModel.Classes.Count > 0)
            {
                InternalRemoveClass(ViewModel.Classes[0], false);
            }
        }

        // Whether the counts already match is decided before EnsureCorrectClassCount. Equal counts
        // match properties by position; otherwise by name. Example: 3 stored classes and 4 in the
        // panel remove one panel class first, then match the rest by name.
        bool updateInPlace = ViewModel.Classes.Count == classifier.Classes.Length;
        EnsureCorrectClassCount(classifier);

        List<MLClassPropertiesToReinitiate> classPropertiesToReinitiate = CreatePropertiesToReInitiate(classifier, updateInPlace);
        ReinitiateClass(classPropertiesToReinitiate);

        // Selects the first class the properties marked as selected, else the first class.
        ViewModel.SelectedClass = viewModel.Classes.FirstOrDefault(mlClass => mlClass.IsSelected) ?? viewModel.Classes.First();
    }

    //If necessary adapts the number of classes in this.ViewModel.Classes so that it fits the the given classifier class count.
    private void EnsureCorrectClassCount(MLOnnxBaseClassifier classifier)
    {
        List<MLTrainingClass> classifierClass = classifier.Classes.ToList();

        // Surplus classes are removed, preferring one whose name is not in the classifier and
        // otherwise the last class.
        while (ViewModel.Classes.Count > classifier.Classes.Length)
        {
            var existingClass = ViewModel.Classes.Where(mlClass => !classifierClass.Any(c => c.Name == mlClass.Name)).FirstOrDefault();
            if (existingClass == null)
            {
                existingClass = ViewModel.Classes.Last();
            }
            InternalRemoveClass(existingClass, false);
        }

        // Missing classes are added with an empty name and color 0; the first one is a background
        // class when the list was empty. ReinitiateClass then sets the real names and colors.
        while (ViewModel.Classes.Count < classifier.Classes.Length)
        {
            InternalAddClass(new ClassItemViewModel("", 0, this, ViewModel.Classes.Count == 0));
        }
    }

    private List<MLClassPropertiesToReinitiate> CreatePropertiesToReInitiate(MLOnnxBaseClassifier classifier, bool matchByPosition)
    {
        List<MLClassPropertiesToReinitiate> propertiesToInitiate = new();

        for (int i = 0; i < classifier.Classes.Length; i++)
        {
            MLTrainingClass classifierClass = classifier.Classes[i];
            // Name and color come from the classifier; selection, visibility and expansion default
            // to false, true and false unless a matched view model supplies them.
            MLClassPropertiesToReinitiate classProperties = new()
            {
                Name = classifierClass.Name,
                Color = classifierClass.Color,
                IsSelected = false,
                IsVisible = true,
                IsExpanded = false
            };
            // Matching by position takes the view model at the same index; otherwise the first
            // view model with the same name, or none.
            ClassItemViewModel? matchedClass = matchByPosition ? ViewModel.Classes[i] : ViewModel.Classes.Where(c => c.Name == classifierClass.Name).FirstOrDefault();
            if (matchedClass != null)
            {
                classProperties.IsSelected = matchedClass.IsSelected;
                classProperties.IsVisible = matchedClass.IsVisible;
                classProperties.IsExpanded = matchedClass.IsExpanded;
            };
            propertiesToInitiate.Add(classProperties);
        }

        return propertiesToInitiate;
    }

    private void AdaptTemplatesToPixelSize(PixelSize pixelSize)
    {
        foreach (FeatureTemplate template in ViewModel.FeatureTemplates)
        {
            // Sets the pixel size each feature set was designed for, so scales expressed in
            // physical units map to the current image's pixels.
            template.FeatureSet.SetOriginalPixelSize(pixelSize);
        }
    }

    private bool CheckForDimensionsErrors()
    {
        // Returns true only when every check passes; without a view model or templates, or in
        // export-only mode, it returns false and sets no error.
        if (ViewModel == null || ViewModel.AllowOnlyExport || ViewModel.FeatureTemplates == null)
        {
            return false;
        }
        GetMinimalScopeDimensions(out int planeCount, out int minWidthHeight);
        // The largest feature scale is converted to raw pixels by dividing by FeatureZoom.
        // Example: scale 10 with zoom 0.5 gives 20, so the image needs at least 40 pixels per
        // side, and with 3D features at least 40 planes.
        int maxScaleInRawPixels = (int)(GetOrSetValidFeatureTemplateSelection().FeatureSet.MaxScaleInPixels * (1 / GetOrSetValidFeatureTemplateSelection().FeatureSet.FeatureZoom));

        var scope = ViewerContext?.getStackViewModel()?.getScope();

        if (scope != null)
        {
            if (ViewModel.Use3DFeatures && GetOrSetValidFeatureTemplateSelection().FeatureSet.Contains3DFeatures && planeCount < 2 * maxScaleInRawPixels)
            {
                ViewModel.LastError = ModelTrainingResultError.SimpleWarning(ResourceStrings.ImageML_TrainError_NotEnoughPlanes);
                return false;
            }

            if (minWidthHeight < 2 * maxScaleInRawPixels)
            {
                ViewModel.LastError = ModelTrainingResultError.SimpleError(ResourceStrings.ImageML_TrainError_ImageTooSmall);
                return false;
            }

            // Checks run in a fixed order and the first failure sets LastError and returns false:
            // planes, size, channel count, pixel type, pixel size.
            if (ImageSetChannelCount != scope.Bounds.SizeC)
            {
                ViewModel.LastError = ModelTrainingResultError.SimpleWarning(String.Format(ResourceStrings.ImageML_TrainError_WrongNumberOfChannels, ImageSetChannelCount.ToString()));
                return false;
            }

            if (pixelTypeCreationScope != scope.PixelType && pixelTypeCreationScope != PixelType.Unknown)
            {
                ViewModel.LastError = ModelTrainingResultError.SimpleWarning(String.Format(ResourceStrings.ImageML_TrainError_WrongPixelType, PixelTypeConverter.ToString(pixelTypeCreationScope)));
                return false;
            }

            // A pixel size difference within the 0.05 tolerance is accepted. Otherwise the needed
            // and given sizes, rounded to 5 decimals, are formatted into the warning; the given
            // size is the smallest of X, Y and, for 3D features, Z.
            if (!GetOrSetValidFeatureTemplateSelection().FeatureSet.PixelSizeDifferenceIsOk(scope.PixelSize, 0.05))
            {
                double pixelSizeNeeded = GetOrSetValidFeatureTemplateSelection().FeatureSet.PixelSizeUsed;
                double pixelSizeGiven = Math.Min(scope.PixelSize.X, scope.PixelSize.Y);
                if (GetOrSetValidFeatureTemplateSelection().FeatureSet.Contains3DFeatures)
                {
                    pixelSizeGiven = Math.Min(pixelSizeGiven, scope.PixelSize.Z);
                }
                pixelSizeNeeded = Math.Round(pixelSizeNeeded, 5);
                pixelSizeGiven = Math.Round(pixelSizeGiven, 5);
                MachineLearningSerializer.GetPixelSizesAsText(out string metaPS, out string noMetaPS, pixelSizeGiven, pixelSizeNeeded);

                ViewModel.LastError = ModelTrainingResultError.SimpleWarning(String.Format(ResourceStrings.ImageML_TrainError_WrongPixelSize, noMetaPS, metaPS));
                return false;
            }

            return true;
        }
        return false;
    }

    private void UpdateToolModelIdLists(List<long> IdsToUpdate)
    {
        // If the tool model has no class tags, those of the current classes are registered first
        // so ids can be matched.
        if (ToolModel.GetAllExistingClassTags().Count == 0)
        {
            foreach (ClassItemViewModel classVM in ViewModel.Classes)
            {
                string tag = MachineLearningSerializer.CreateTag(classVM.Name, ViewModel.TrainingName);
                ToolModel.AddClassTag(tag);
            }
        }
        // MatchTagsToIds returns one tag per id, an empty string meaning none. Unmatched ids leave
        // the lists and matched ones are filed under their tag; a length mismatch updates nothing.
        List<string> tags = MachineLearningData.MatchTagsToIds(ViewerContext!, IdsToUpdate, ToolModel.GetAllExistingClassTags());
        if (IdsToUpdate.Count != tags.Count) { return; }
        for (int i = 0; i < IdsToUpdate.Count; i++)
        {
            if (tags[i] == string.Empty)
            {
                ToolModel.RemoveIdFromList(IdsToUpdate[i]);
            }
            else
            {
                ToolModel.AddIdToList(IdsToUpdate[i], tags[i]);
            }
        }
    }

    private void ResetClasses()
    {
        // Removes every class without deleting objects, then adds the background class and one
        // regular class, so a reset always ends with two classes.
        while (ViewModel.Classes.Count > 0)
        {
            InternalRemoveClass(ViewModel.Classes[0], false);
        }
        InternalAddClass(true);
        InternalAddClass(false);
    }

    /// <summary>
    /// Sets the ImageSetChannelCount to the amount of Channels in the scope.
    /// </summary>
    private void SetImageSetChannelCount()
    {
        StackViewModel? stack = ViewerContext?.getStackViewModel();
        if (stack == null)
        {
            return;
        }
        if (stack.getScope() == null)
        {
            return;
        }
        // Without a stack or scope the count keeps its previous value.
        ImageSetChannelCount = stack.getScope()!.Bounds.SizeC;
    }

    private bool IsTrainingPossible()
    {
        CheckTrainingPossible(out List<int> counts);
        // Training counts as possible when no class has zero objects, or when no counts were
        // gathered at all. Example: [4, 2] gives true, [4, 0] false, [] true.
        return !counts.Contains(0) || counts.Count == 0;
    }

    private void LoadChannels(bool keepSelection = false)
    {
        // The old selection is captured by channel id before Channels is replaced.
        List<int> oldSelectionState = new();
        foreach (Channel c in ViewModel.SelectedChannels)
        {
            oldSelectionState.Add(c.Id);
        }
        if (ViewerContext?.getStackViewModel() != null)
        {
            IImage5D? stack = ViewerContext!.getStackViewModel().getScope();
            // Without a scope, the channel list and selection are left unchanged.
            if (stack == null)
            {
                return;
            }
            List<Channel> ChannelVMs = new List<Channel>();
            foreach (uint num in Enumerable.Range(0, stack.Bounds.SizeC).Select(index => (uint)index).ToArray())
            {
                int index = (int)num;
                ChannelSettings settings = stack.GetChannelSettings(index);
                Channel channel = new(index)
                {
                    ChannelColor = settings.Gradient.CreateBrush(true, 101),
                    Name = ChannelLabelProvider.GetLabel(stack, index)
                };

                ChannelVMs.Add(channel);
            }
            ViewModel.Channels = ChannelVMs;
            // With keepSelection, ids still present stay selected; if none survive, or without
            // keepSelection, the standard selection is used.
            if (keepSelection)
            {
                List<int> nextSelectionState = new List<int>();
                foreach (Channel c in ViewModel.Channels.Where(c => oldSelectionState.Contains(c.Id)))
                {
                    nextSelectionState.Add(c.Id);
                }
                if (nextSelectionState.Count > 0)
                {
                    ViewModel.SelectedChannelIndices = nextSelectionState;
                }
                else
                {
                    UseChannelStandardSelection();
                }
            }
            else
            {
                UseChannelStandardSelection();
            }
        }
    }

    private void UpdateChannelData()
    {
        if (ViewerContext?.getStackViewModel() != null)
        {
            IImage5D? stack = ViewerContext.getStackViewModel().getScope();
            if (stack == null)
            {
                return;
            }

            foreach (uint num in Enumerable.Range(0, stack.Bounds.SizeC).Select(index => (uint)index).ToArray())
            {
                int index = (int)num;
                ChannelSettings settings = stack.GetChannelSettings(index);
                // Updates color and name in place by index, which assumes Channels still lists the
                // scope's channels in the same order.
                ViewModel.Channels[index].ChannelColor = settings.Gradient.CreateBrush(true, 101);
                ViewModel.Channels[index].Name = ChannelLabelProvider.GetLabel(stack, index);
            }

        }
    }

    private void UseChannelStandardSelection()
    {
        if (ViewerContext?.getStackViewModel() == null)
        {
            return;
        }
        List<uint> visChan = ViewerContext.getStackViewModel().getVisibleChannels().ToList();

        // With no visible channels, every channel is treated as visible.
        if (visChan == null || visChan.Count == 0)
        {
            visChan = ViewModel.Channels.Select((Channel chan) => (uint)chan.Id).ToList();
        }

        // At most 20 channels are selected. For example, 30 channels with none visible select the
        // first 20.
        if (ViewModel.Channels.Count > 20)
        {
            ViewModel.SelectedChannelIndices = ViewModel.Channels.Where(chan => visChan.Contains((uint)chan.Id)).Take(20).Select(chan => chan.Id).ToList();
        }
        else
        {
            ViewModel.SelectedChannelIndices = ViewModel.Channels.Where(chan => visChan.Contains((uint)chan.Id)).Select(chan => chan.Id).ToList();
        }
    }
    private void UpdateToolData(object? sender, EventArgs e)
    {
        // The list of existing tags is rebuilt from scratch, so tags of removed or renamed classes
        // disappear from it.
        ToolModel.ClearExistingTags();
        foreach (ClassItemViewModel classItem in ViewModel.Classes)
        {
            ToolModel.AddExistingTag(MachineLearningSerializer.CreateTag(classItem.Name, ViewModel.TrainingName));
        }
        ToolModel.TrainingName = ViewModel.TrainingName;
    }

    private void SendToPipelineAfterTraining(MLOnnxInMemoryClassifier? trainedClassifierOrNull)
    {
        BrowserUi.RunUI(() =>
        {
            // A null result re-enables the panel. A trained result is stored and saved, except in
            // export-only mode, and then sent to the pipeline.
            if (trainedClassifierOrNull != null)
            {
                if (trainedClassifierOrNull.IsTrained)
                {
                    ViewModel.Classifier = trainedClassifierOrNull;
                    ViewModel.IsDirty = false;
                }
                if (!ViewModel.AllowOnlyExport)
                {
                    SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_TrainingDoneAndSaved);
                }
                SendToPipeline();
            }
            else
            {
                ViewModel.PanelEnabled = true;
            }
        });
    }

    private void SendToPipeline()
    {
        RandomForestClassifierDescriptor? newClassifierDescriptor = null;
        // The descriptor is found by training name, first match, and only when a trained
        // classifier exists; otherwise the panel is re-enabled and nothing is sent.
        if (ViewModel.Classifier != null && ViewModel.Classifier.IsTrained && ViewerContext != null)
        {
            newClassifierDescriptor = RandomForestClassifierMetadata.Load(ViewerContext.getDocument()).FirstOrDefault(des => des.Name == ViewModel.TrainingName);
        }

        if (newClassifierDescriptor == null)
        {
            ViewModel.PanelEnabled = true;
            return;
        }

        // After the descriptor is read from the document, its configuration is passed to the
        // pipeline action together with the viewer context.
        if (RandomForestClassifierMetadata.Read(ViewerContext, newClassifierDescriptor, ViewModel.AllowOnlyExport))
        {
            var filterConfig = newClassifierDescriptor.LoadConfiguration();
            var result = BrowserUi.ActionManager.runActionWithLogging("analysisImageFilterUi.OpenTrainingInPipeline", ViewerContext, filterConfig, "ml_image");
        }
    }

    private void AdoptTemplate(MLFeatureSelectionDialog dialog)
    {
        FeatureTemplate customTemplate = dialog.GetCustomTemplate();
        // The custom template is tied to the pixel size of the current scope before it is stored;
        // the selection changes only if the dialog chose a template.
        customTemplate.FeatureSet.SetOriginalPixelSize(ViewerContext!.getStackViewModel()!.getScope()!.PixelSize);
        ViewModel.SetFeatureTemplate(customTemplate);
        FeatureTemplate? selectedTemplate = dialog.GetSelectedTemplate();
        if (selectedTemplate != null)
        {
            ViewModel.SelectedFeatureTemplate = selectedTemplate;
        }
            
    }

    internal void ActivateDrawTool()
    {
        // The draw tool needs an enabled panel, a selected class, the 2D viewer, a container
        // allowing scribble changes and no export-only mode.
        if (ViewerContext != null && ViewModel.PanelEnabled && ViewModel.SelectedClass != null)
        {
            string? viewerType = ViewerContext.getViewerFactoryId();
            var scope = ViewerContext.getStackViewModel()?.getScope();
            if (viewerType == "stackviewmodule.viewer.2D" && scope != null && scope.Container.IsModificationAllowed(Modifications.Scribble) && !this.ViewModel.AllowOnlyExport)
            {
                BrowserUi.ToolManager.activateTool(DrawToolInfoML.ID);
                ViewModel.ToolIsActive = true;
            }
        }
    }

    private void DeactivateDrawTool()
    {
        // Switches to the default tool only if the ML draw tool is the active one, so another tool
        // the user picked stays active.
        if (BrowserUi.ToolManager.getActiveTool() != null
           && BrowserUi.ToolManager.getActiveTool().Info.id == DrawToolInfoML.ID)
        {
            BrowserUi.ToolManager.activateDefaultTool();
        }
        if (viewModel != null)
        {
            ViewModel.ToolIsActive = false;
        }
    }
    public void Dispose()
    {
        MetaInfoHelper?.Dispose();
        if (ViewModel != null)
        {
            // Each removal detaches that class's handler and deletes its tool-model tag.
            while (ViewModel.Classes.Count > 0)
            {
                InternalRemoveClass(ViewModel.Classes.FirstOrDefault(), false);
            }
        }
        MachineLearningData.Clear(ViewerContext);
        // The context is unsubscribed from the old viewer and document and dropped before the
        // view model is released.
        ConnectViewerContextEvents(ViewerContext, null);
        viewerContext = null;
        ViewModel = null;
        Preview?.Dispose();
    }

    private void ResetBeforeLoading()
    {
        // Stops running jobs and clears errors before another training is loaded over the current
        // one.
        JobManager.cancelFamily(PCPanelTrainJobFamily);
        JobManager.cancelFamily(PCPanelPreviewJobFamily);
        ClearLastError();
    }

    void ClosePCPanel()
    {
        // Runs on the UI thread; deactivates the draw tool before the view panel is hidden.
        BrowserUi.RunUI(() =>
        {
            DeactivateDrawTool();
            BrowserUi.ViewerManager.HideViewPanel(ViewerContext, "machinelearning.viewpanel");
        });
    }

    private void SetFeatureSetFromConfig(MLPixelTrainerConfig config)
    {
        FeatureSet? set = config.Classifier?.FeatureSet;
        if (set == null)
        {
            return;
        }
        // An existing template is reused only if its ID matches and its feature set equals the
        // stored one; otherwise a new Automatic or Custom template is built from the stored set
        // and tied to the stored pixel sizes.
        FeatureTemplate? t = ViewModel.FeatureTemplates.FirstOrDefault((template) => template?.ID == config.SelectedFeatureSetId && FeatureSetHelper.CheckFeatureSetEquality(template?.FeatureSet, set));
        FeatureTemplate? template = t is not null ? t : new FeatureTemplate(set, config.SelectedFeatureSetId == "Automatic" ? "Automatic" : "Custom");
        template!.FeatureSet.SetOriginalPixelSize(config.PixelSizes[0], config.PixelSizes[1], config.PixelSizes[2]);
        ViewModel.SetFeatureTemplate(template);
        ViewModel.SelectedFeatureTemplate = template;
    }

    private void AdjustPanelToObjectSettings() 
    {
        if (ViewerContext != null)
        {
            ObjectViewSettings os = ViewerContext.getStackViewModel().ObjectSettings;
            // If the viewer hides objects, every class is hidden.
            if (!os.ShowObjects)
            {
                foreach (ClassItemViewModel c in ViewModel.Classes)
                {
                    c.IsVisible = false;
                }
            }
            else
            {
                string?[]? loadedObjTags = os.Primary.Tags;
                // With AllTags and more than one tag, the ML tool tag and the manual tag are
                // ignored. No remaining tags show every class, one remaining tag shows its class,
                // and with two or more every class stays hidden.
                if (os.Primary.AllTags && loadedObjTags != null && loadedObjTags.Count() > 1)
                {
                    List<string> tagList = new List<string>();
                    for (int i = 0; i < loadedObjTags.Count(); i++)
                    {
                        if (loadedObjTags[i] != MachineLearningToolTag.Tag && loadedObjTags[i] != KnownObjectTags.Manual)
                        {
                            tagList.Add(loadedObjTags[i]);
                        }
                    }

                    foreach (ClassItemViewModel c in ViewModel.Classes)
                    {
                        c.IsVisible = false;
                    }
                    if (tagList.Count() == 0)
                    {
                        foreach (ClassItemViewModel c in ViewModel.Classes)
                        {
                            c.IsVisible = true;
                        }
                    }
                    else if (tagList.Count() == 1)
                    {
                        var classItemViewModel = ViewModel.Classes.Where(c => MachineLearningSerializer.CreateTag(c.Name, ViewModel.TrainingName) == tagList[0]).FirstOrDefault();
                        if (classItemViewModel is not null)
                        {
                            classItemViewModel.IsVisible = true;
                        }
                    }
                }
                else if (loadedObjTags == null || loadedObjTags.Count() == 0)
                {
                    foreach (ClassItemViewModel c in ViewModel.Classes)
                    {
                        c.IsVisible = true;
                    }
                }
                else if (loadedObjTags.Contains(KnownObjectTags.Manual) || loadedObjTags.Contains(MachineLearningToolTag.Tag))
                {
                    foreach (ClassItemViewModel c in ViewModel.Classes)
                    {
                        c.IsVisible = true;
                    }
                }
                else
                {
                    // Otherwise a class is visible exactly when the filter lists its tag.
                    foreach (ClassItemViewModel c in ViewModel.Classes)
                    {
                        bool temp = loadedObjTags.Contains(MachineLearningSerializer.CreateTag(c.Name, ViewModel.TrainingName));
                        c.IsVisible = temp;
                    }
                }
            }
            // The tool model is refreshed and registered for the context again.
            UpdateToolModel();
            MachineLearningData.Set(ViewerContext, ToolModel);
        }
    }

    private void LoadLastUsedClassifier(long idToLoad = -1)
    {
        // Without a document or scope, a new training is created without metadata.
        Document? doc = ViewerContext?.getDocument();
        if (doc == null)
        {
            Reset(false, false);
            return;
        }

        if (ViewerContext?.getStackViewModel()?.getScope() == null)
        {
            Reset(false, false);
            return;
        }


        long activeID = -1;

        // With the default -1, the document's active training id is used; if that is also -1, the
        // last created training is loaded.
        if (idToLoad == -1)
        {
            activeID = RandomForestClassifierMetadata.GetActiveTrainingId(doc);
        }
        else
        {
            activeID = idToLoad;
        }

        RandomForestClassifierDescriptor desc;
        if (activeID == -1)
        {
            //If we should not use the last active id we load the last created training in that file if such a one exists
            desc = RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()).AsEnumerable().Reverse().FirstOrDefault();
        }
        else
        {
            //Otherwise we just load the training with the given id
            desc = RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()).Where(des => des.MetaDataId == activeID).FirstOrDefault();
        }

        // With no stored training at all, a new one is created and the draw tool activated.
        if (desc == null)
        {
            Reset(true, false);
            return;
        }
        if (RandomForestClassifierMetadata.Read(ViewerContext, desc, ViewModel.AllowOnlyExport))
        {
            var config = desc.LoadConfiguration();
            // The configuration is loaded only when it differs from the current one, avoiding a
            // reload of the same state; the class view models are reused when the id matches the
            // current one.
            if (!CreateConfiguration().Equals(config))
            {
                LoadFromConfiguration(config, CurrentMetadataID == desc.MetaDataId);
                ActivateDrawTool();
                CurrentMetadataID = desc.MetaDataId;
            }
        }
        else
        {
            Reset(false, false);
        }
    }

    /// <summary>
    /// When the viewmodel values change update the according domain models.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Everything is ignored while blockPropertyChangedEvents is set.
        if (blockPropertyChangedEvents)
            return;

        // A newly set trained classifier cancels preview and training jobs and starts a fresh
        // preview. In automatic mode, the selection is replaced by the classifier's own feature
        // set under a block, so this does not mark the training dirty.
        if (e.PropertyName == "Classifier" && ViewModel.Classifier != null && ViewModel.Classifier.IsTrained)
        {
            JobManager.cancelFamily(PCPanelPreviewJobFamily); //Wait until the preview job is canceled before starting the training job
            JobManager.cancelFamily(PCPanelTrainJobFamily);
            Preview.UpdatePreview();
            if (GetOrSetValidFeatureTemplateSelection().ID == "Automatic")
            {
                blockPropertyChangedEvents = true;
                ViewModel.SelectedFeatureTemplate = new FeatureTemplate(ViewModel.Classifier.FeatureSet, "Automatic");
                blockPropertyChangedEvents = false;
            }
        }
        if (e.PropertyName == "Channels")
        {
            UpdateEnabledState();
        }
        // A selection change updates the drawing tag; in probability preview without a fixed
        // preview class, the preview follows the selected class.
        if (e.PropertyName == "SelectedClass")
        {
            UpdateToolModel();
            if (ViewModel.SelectedPreviewMode.Mode == PreviewMode.Probability)
            {
                if (ViewModel.SelectedPreviewClass?.ClassToPreview == null)
                {
                    Preview.UpdatePreview();
                }
            }
        }
        if (e.PropertyName == "SelectedPreviewClass")
        {
            Preview.UpdatePreview();
        }
        if (e.PropertyName == "PreviewOpacity")
        {
            Preview.Opacity = ViewModel.PreviewOpacity;
        }
        // A new Classes collection gets the collection handler attached.
        if (e.PropertyName == "Classes") //If a new Classes object is set
        {
            ViewModel.Classes.CollectionChanged += Classes_CollectionChanged;
        }
        // Once the training is dirty and cannot be trained, the preview is disabled.
        if (e.PropertyName == "CanTrain" && ViewModel.IsDirty && !ViewModel.CanTrain)
        {
            Preview.IsEnabled = false;
        }
        if (e.PropertyName == "IsTrainedOrCanTrain")
        {
            Preview.IsEnabled = ViewModel.IsTrainedOrCanTrain;
        }
        if (e.PropertyName == "SelectedPreviewMode")
        {
            if (ViewModel.IsDirty)
            {
                trainCommand.NotifyCanExecuteChanged();
            }
        }
        if (e.PropertyName == "IsDirty")
        {
            trainCommand.NotifyCanExecuteChanged();
            openInPipelineCommand.NotifyCanExecuteChanged();
            ToolModel.IsDirty = ViewModel.IsDirty;
            if (ViewModel.IsDirty && !ViewModel.CanTrain)
            {
                Preview.IsEnabled = false;
            }
        }
        // Turning the tool off restores the viewer's object settings; turning it on reapplies the
        // panel filter.
        if (e.PropertyName == "ToolIsActive")
        {
            if (!ViewModel.ToolIsActive)
            {
                DeactivateDrawTool();
                RestoreOldObjectSettings();
            }
            else
            {
                ActivateDrawTool();
                AdaptObjectVisibility();
            }
        }
        // Channel, feature template and model changes each mark the training dirty, save one
        // history entry and refresh the preview including features.
        if (e.PropertyName == "SelectedChannels")
        {
            ViewModel.IsDirty = true;
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_UpdateChannels);
            Preview.UpdatePreview(true);
        }

        if (e.PropertyName == "SelectedFeatureTemplate")
        {
            ViewModel.IsDirty = true;
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_UpdateFeatures);
            Preview.UpdatePreview(true);
        }
        if (e.PropertyName == "SelectedClassifierModel")
        {
            ViewModel.IsDirty = true;
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_UpdateModel);
            Preview.UpdatePreview(true);
        }
        if (e.PropertyName == "SelectedPreviewMode")
        {
            Preview.UpdatePreview();
        }
        // Smoothing and threshold changes are saved and previewed without marking the training
        // dirty.
        if (e.PropertyName == "Smoothing")
        {
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_ChangeSmoothing);
            Preview.UpdatePreview();
        }
        if (e.PropertyName == "Threshold")
        {
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_ChangeThreshold);
            Preview.UpdatePreview();
        }
    }

    /// <summary>
    /// Called when the class collection got changed. Updates the domain model.
    /// </summary>
    private void Classes_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Any add or remove drops the classifier, refreshes the tool model and filter, marks the
        // training dirty and recomputes CanTrain.
        InvalidateTraining();
        UpdateToolModel();
        AdaptObjectVisibility();
        ViewModel.IsDirty = true;
        ViewModel.CanTrain = CheckTrainingPossible(out List<int> counts);
    }

    private void SaveInMetadataAfterTraining(MLOnnxInMemoryClassifier? trainedClassifierOrNull)
    {
        BrowserUi.RunUI(() =>
        {
            // A trained result is stored as clean, and its feature set replaces the selected
            // template under the same ID. The state is saved in either case.
            if (trainedClassifierOrNull != null && trainedClassifierOrNull.IsTrained)
            {
                ViewModel.IsDirty = false;
                ViewModel.Classifier = trainedClassifierOrNull;
                ViewModel.SetFeatureTemplate(new FeatureTemplate(trainedClassifierOrNull.FeatureSet, ViewModel.SelectedFeatureTemplate.ID));
            }
            SaveCurrentStateWithoutTraining(ResourceStrings.ImageML_HistoryEntry_TrainingDoneAndSaved);
        });
    }

    private long UpdateTag(ViewerContext viewerContext, List<string> oldTags, List<string> newTags, RandomForestClassifierDescriptor descriptor, string commandDescription)
    {
        // Returns -1 when the tag lists differ in length or there is no document; otherwise the id
        // the metadata save wrote.
        if (oldTags.Count != newTags.Count)
        {
            return -1;
        }
        Document? doc = viewerContext?.getDocument();
        if (doc != null)
        {
            CombinedUndoableCommand command = new CombinedUndoableCommand(doc);

            // Throws ArgumentNullException when the viewer has no scope.
            if (viewerContext?.getStackViewModel()?.getScope() == null) { throw new ArgumentNullException("Scope was null"); }

            SaveTrainingMetadataCommand saveCommand = new(viewerContext!.getDocument(), descriptor, false);
            saveCommand.PutIntoHistory = false;

            for (int i = 0; i < newTags.Count; i++)
            {
                // Ids are looked up under the new tag, so the tool model must already be renamed;
                // both rename paths do this before calling.
                List<long> ids = ToolModel.GetAllIdsForTag(newTags[i]);

                RemoveTagCommand removeTagCommand = new(viewerContext.getDocument());
                removeTagCommand.SetObjectIds(ids);
                removeTagCommand.SetTagName(oldTags[i]);
                removeTagCommand.UseAnalysisStore = false;
                removeTagCommand.PutIntoHistory = false;

                command.AddUndoableCommand(removeTagCommand);

                // The new tag is added in one command per image set holding the objects; the old
                // tag is removed in one command for all ids.
                foreach (List<long> idsForImageSet in DuplicateClassObjectsCommand.GroupByImageSet(doc, ids).Values)
                {
                    var addtagCommand = CreateAddTagCommand(viewerContext, newTags[i], idsForImageSet);
                    command.AddUndoableCommand(addtagCommand);
                }
            }

            command.AddUndoableCommand(saveCommand);

            CreateObjectStylesForMLCommand addStyles = new CreateObjectStylesForMLCommand(viewerContext!.getDocument(), ViewModel.Classes.ToList(), ViewModel.TrainingName);
            command.AddUndoableCommand(addStyles);

            //History description
            command.Description = commandDescription;
            command.ReloadIds = true;

            // Object events are blocked while the combined command runs, so Document_ObjectChanged
            // ignores the retagging it causes; the flag is cleared in finally.
            BlockObjectChanges = true;
            try
            {
                ExecuteCommandThatChangesMetaData(command);
            }
            finally
            {
                BlockObjectChanges = false;
            }
            return saveCommand.SavedMetadataId;
        }
        return -1;
    }

    private AddObjectTagCommand? CreateAddTagCommand(ViewerContext viewerContext, string newTag, List<long> idsForImageSet)
    {
        // The command stays out of history and off the analysis store; it runs only inside the
        // combined command.
        AddObjectTagCommand command = new(viewerContext!.getDocument());
        command.SetObjectIds(idsForImageSet);
        command.SetTag(newTag);
        command.PutIntoHistory = false;
        command.UseAnalysisStore = false;
        return command;
    }

    internal void ConnectViewerContextEvents(ViewerContext? oldContext, ViewerContext? newContext)
    {
        // Every handler attached here is detached from the old context, including the view
        // selection and the old document's events, so a context never feeds two controllers.
        if (oldContext != null)
        {
            oldContext!.DocumentChanged -= ViewerContext_DocumentChanged;
            oldContext!.ToolChanged -= ViewerContext_ToolChanged;
            oldContext!.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
            oldContext!.ScopeChanged -= ViewerContext_ScopeChanged;
            oldContext!.ObjectSettingsChanged -= ViewerContext_ObjectSettingsChanged;
            oldContext!.ActiveStateChanged -= NewContext_ActiveStateChanged;

            var oldSelection = oldContext?.getStackViewModel()?.getViewSelection();
            if (oldSelection != null)
            {
                oldSelection.ViewSelectionChanged -= ViewSelection_ViewSelectionChanged;
            }

            DisconnectDocumentEvents(oldContext.getDocument());
        }
        if (newContext != null)
        {
            newContext!.DocumentChanged += ViewerContext_DocumentChanged;
            newContext!.ToolChanged += ViewerContext_ToolChanged;
            newContext!.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
            newContext!.ScopeChanged += ViewerContext_ScopeChanged;
            newContext!.ObjectSettingsChanged += ViewerContext_ObjectSettingsChanged;
            newContext!.ActiveStateChanged += NewContext_ActiveStateChanged;

            var newSelection = newContext?.getStackViewModel()?.getViewSelection();
            if (newSelection != null)
            {
                newSelection.ViewSelectionChanged += ViewSelection_ViewSelectionChanged;
            }

            ConnectDocumentEvents(newContext.getDocument());
        }
    }

    private void DisconnectDocumentEvents(Document? oldDoc)
    {
        if (oldDoc != null)
        {
            oldDoc.ObjectChanged -= Document_ObjectChanged;
            oldDoc.MetadataChanged -= Document_MetadataChanged;
            oldDoc.PixelSizeChanged -= Document_PixelSizeChanged;
            oldDoc.RegionModified -= Document_RegionModified;
            oldDoc.StructureChanged -= Document_StructureChanged;
            oldDoc.ColorSettingsChanged -= Document_ColorSettingsChanged;
            oldDoc.ChannelNameChanged -= Document_ChannelNameChanged;
        }
    }

    private void ConnectDocumentEvents(Document? newDoc)
    {
        if (newDoc != null)
        {
            newDoc.ObjectChanged += Document_ObjectChanged;
            newDoc.MetadataChanged += Document_MetadataChanged;
            newDoc.PixelSizeChanged += Document_PixelSizeChanged;
            newDoc.RegionModified += Document_RegionModified;
            newDoc.StructureChanged += Document_StructureChanged;
            newDoc.ColorSettingsChanged += Document_ColorSettingsChanged;
            newDoc.ChannelNameChanged += Document_ChannelNameChanged;
        }
    }


    /// <summary>
    /// Marks a class as selected if it is actually part of the selection.
    /// </summary>
    private void ViewSelection_ViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
    {
        // Syncs each listed object's selection with the viewer selection by id.
        foreach (ClassItemViewModel vm in ViewModel.Classes)
        {
            foreach (ObjectItemViewModel o in vm.Objects)
            {
                o.IsSelected = source.Contains(o.Id);
            }
        }
    }

    private void NewContext_ActiveStateChanged(bool state)
    {
        // Activates the deferred draw tool once and clears the flag.
        if (state && activateToolWithViewerContext)
        {
            activateToolWithViewerContext = false;
            ActivateDrawTool();
        }
    }

    private void Document_ChannelNameChanged(object? sender, ChannelNameEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            // Only changes to the image shown in this viewer refresh channel names and colors.
            if (e.Image == ViewerContext?.getStackViewModel()?.getScope())
            {
                UpdateChannelData();
            }
        });
    }

    private void Document_ColorSettingsChanged(object? sender, ColorSettingsEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            if (e.Image == ViewerContext?.getStackViewModel()?.getScope())
            {
                UpdateChannelData();
            }
        });
    }

    private void Document_StructureChanged(object? sender, DocumentStructureChangedEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            // A structure change re-adjusts to the scope without loading a training and clears
            // errors.
            AdjustToScope(false);
            ClearLastError();
        });
    }

    private void Document_RegionModified(object sender, RegionModifiedEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            // Any region change turns off the preview and marks the training dirty.
            ViewModel.SelectedPreviewMode = ViewModel.PreviewModeOff;
            ViewModel.IsDirty = true;
        });
    }

    private void Document_PixelSizeChanged(object sender, ScopeEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            // Only the shown image's pixel size matters; the training is re-adjusted and marked
            // dirty.
            if (e.Image == ViewerContext?.getStackViewModel().getScope())
            {
                ClearLastError();
                AdjustToScope(false);
                ViewModel.IsDirty = true;
            }
        });
    }

    private void Document_MetadataChanged(object? sender, MetadataEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            if (ViewerContext == null)
            {
                return;
            }
            // A change to the current training reloads it. The preview is turned off unless the
            // change came from the trainer. If the entry can no longer be read, the first stored
            // training is loaded, or a new one is created when none can be read.
            if (CurrentMetadataID == e.MetadataId)
            {
                if (!originatesFromTrainer)
                {
                    ViewModel.SelectedPreviewMode = ViewModel.PreviewModeOff;
                }
                RandomForestClassifierDescriptor des = new RandomForestClassifierDescriptor(e.MetadataId, ViewModel.TrainingName);

                if (RandomForestClassifierMetadata.Read(ViewerContext, des, true))
                {
                    ResetBeforeLoading();
                    var config = des.LoadConfiguration();
                    LoadFromConfiguration(config, true);
                }
                else
                {
                    des = RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()).FirstOrDefault();
                    ResetBeforeLoading();
                    if (RandomForestClassifierMetadata.Read(ViewerContext, des, false))
                    {
                        var config = des.LoadConfiguration();
                        CurrentMetadataID = des.MetaDataId;
                        MetaInfoHelper!.RefreshInfosComplete();
                        LoadFromConfiguration(config, true);
                    }
                    else
                    {
                        Reset(false, false);
                    }
                }
            }
            if (ViewerContext?.getStackViewModel()?.getScope() == null) { throw new ArgumentNullException("Scope was null"); }
            // When the document's active training entry changed, the active training is loaded if
            // it differs from the current one; -1 resets to a new training.
            if (RandomForestClassifierMetadata.LoadActiveTrainingEntryId(ViewerContext!.getDocument()) == e.MetadataId)
            {
                var trainings = RandomForestClassifierMetadata.Load(ViewerContext!.getDocument()).AsEnumerable();
                long idToBeLoaded = RandomForestClassifierMetadata.GetActiveTrainingId(ViewerContext!.getDocument());
                if (idToBeLoaded == -1)
                {
                    Reset(false, false);
                }
                else
                {
                    var desc = trainings?.Where(des => des.MetaDataId == idToBeLoaded).FirstOrDefault();
                    if (CurrentMetadataID != desc?.MetaDataId && desc != null && RandomForestClassifierMetadata.Read(ViewerContext, desc, false))
                    {
                        ResetBeforeLoading();
                        var config = desc.LoadConfiguration();
                        // Class view models are reused if the id matches the current one or none
                        // was set.
                        bool temp = CurrentMetadataID == desc.MetaDataId || CurrentMetadataID == -1;
                        LoadFromConfiguration(config, temp);
                        CurrentMetadataID = desc.MetaDataId;
                        RandomForestClassifierMetadata.UpdatePosition(ViewerContext!.getDocument(), desc);
                    }
                }
            }
            // For a modified entry, the class tags of that training are registered with the tool
            // model.
            if (e.Change == MetadataEventArgs.ChangeType.Modified)
            {
                var trainings = RandomForestClassifierMetadata.Load(viewerContext!.getDocument()).AsEnumerable();
                if (trainings != null)
                {
                    var training = trainings.Where(des => des.MetaDataId == e.MetadataId).FirstOrDefault();
                    if (training != null)
                    {
                        RandomForestClassifierMetadata.Read(viewerContext, training, false);
                        var trainingConfig = training.LoadConfiguration();
                        if (trainingConfig != null)
                        {
                            foreach (var c in trainingConfig.Classifier.Classes)
                            {
                                string tag = MachineLearningSerializer.CreateTag(c.Name, trainingConfig.Name);
                                ToolModel.AddClassTag(tag);
                            }
                        }
                    }
                }
            }
            if (e.Change == MetadataEventArgs.ChangeType.Removed)
            {
                var trainings = RandomForestClassifierMetadata.Load(viewerContext!.getDocument()).AsEnumerable();
                var trainingNames = trainings?.Select(desc => desc.Name).ToList();
                if (trainingNames != null)
                {
                    foreach (string train in trainingNames)
                    {
                        ToolModel.DeleteTrainingFromList(train);
                    }
                }
            }
        });
    }
    #endregion
    #region ObjectFunctions
    /// <summary>
    /// Called when objects are changed. It updates the visibility of the objects.
    /// If the changed objects are part of the current Training it will update the ToolIdLists, too.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">ObjectEventArgs of the added or removed objects.</param>
    private void Document_ObjectChanged(object? sender, ObjectEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            // Events are ignored while the panel is retagging objects.
            if (BlockObjectChanges)
            {
                return;
            }

            bool belongsToThisTraining = false;
            // Id lists are updated for everything except class, tag or visibility updates.
            // Ownership is checked before the update, to catch removed ids still listed, and after
            // it, to catch newly added ids.
            if (e.Change != ObjectChangeType.Updated || (e.Modification != ObjectModification.ClassAndTags && e.Modification != ObjectModification.ClassOnly && e.Modification != ObjectModification.Visibility))
            {
                if (ToolModel.IdsBelongToCurrentTraining(e.ObjectIds))
                {
                    belongsToThisTraining = true;
                }
                UpdateToolModelIdLists(e.ObjectIds.ToList());
                if (ToolModel.IdsBelongToCurrentTraining(e.ObjectIds))
                {
                    belongsToThisTraining = true;
                }
                trainCommand.NotifyCanExecuteChanged();
                openInPipelineCommand.NotifyCanExecuteChanged();
            }
            // Counts are refreshed in both cases; only changes that are not class or tag updates
            // and that touch this training mark it dirty.
            if (e.Change == ObjectChangeType.Updated && (e.Modification == ObjectModification.ClassAndTags || e.Modification == ObjectModification.ClassOnly))
            {
                UpdateObjectCounts();
            }
            else
            {
                UpdateObjectCounts();
                if (belongsToThisTraining)
                {
                    ViewModel.IsDirty = true;
                }
            }
            UpdateObjects();
            // Outside changes to this training turn off the preview. Trainer-originated changes
            // without analysis refresh it, including features unless only the class or visibility
            // changed.
            if (!originatesFromTrainer && belongsToThisTraining)
            {
                ViewModel.SelectedPreviewMode = ViewModel.PreviewModeOff;
            }
            else if (!e.UseAnalysis && originatesFromTrainer)
            {
                bool includeFeatures = e.Modification != ObjectModification.ClassOnly
                    && e.Modification != ObjectModification.Visibility;
                Preview.UpdatePreview(includeFeatures);
            }
        });
    }

    private void ViewerContext_ObjectSettingsChanged(object? sender, EventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            // Blocks AdaptObjectVisibility while the viewer settings are mapped onto class
            // visibility, so the panel does not push its filter back; the flag is cleared in
            // finally.
            blockAdaptObjectVisibility = true;
            try
            {
                AdjustPanelToObjectSettings();
            }
            finally
            {
                blockAdaptObjectVisibility = false;
            }
        });
    }
    #endregion
    private void ViewerContext_ScopeChanged(object? sender, ScopeEventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            ClearLastError();
            // Events are blocked while channels reload, so the selection change does not mark the
            // training dirty or save.
            blockPropertyChangedEvents = true;
            LoadChannels(true);
            blockPropertyChangedEvents = false;
            AdaptObjectVisibility();
            UpdateEnabledState();
            ViewModel.CanTrain = IsTrainingPossible();
            Preview.UpdatePreview();
            blockPropertyChangedEvents = true;
            // If a trained classifier expects a different number of channels, the first channels
            // matching its count are selected, when enough exist. Example: a 3-channel classifier
            // on a 5-channel scope selects the first 3 channel ids.
            if (ViewModel.Classifier != null && ViewModel.Classifier.IsTrained && ViewModel.SelectedChannelIndices.Count != ViewModel.Classifier.ChannelCount)
            {
                if (ViewModel.Channels.Count >= ViewModel.Classifier.ChannelCount)
                {
                    List<int> newSelectedIndices = new List<int>();
                    for (int i = 0; i < ViewModel.Classifier.ChannelCount; i++)
                    {
                        newSelectedIndices.Add(ViewModel.Channels[i].Id);
                    }

                    ViewModel.SelectedChannelIndices = newSelectedIndices;
                }
            }
            blockPropertyChangedEvents = false;
        });
    }

    private void ViewerContext_ViewerTypeChanged(object? sender, EventArgs e)
    {
        BrowserUi.RunUI(() =>
        {
            UpdateEnabledState();
        });
    }

    private void ViewerContext_ToolChanged(string id)
    {
        BrowserUi.RunUI(() =>
        {
            // ToolIsActive is true exactly when the ML draw tool became active, and
            // ViewModel_PropertyChanged reacts to the change.
            return ViewModel.ToolIsActive = id == DrawToolInfoML.ID;
        });
    }

    private void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
    {
        BrowserUi.RunUI(() =>
        {
            // A missing document or one whose container forbids modification closes the panel.
            if (args.NewDocument == null || !args.NewDocument.ImageContainer.IsModificationAllowed(Modifications.Modification))
            {
                ClosePCPanel();
                return;
            }
            MetaInfoHelper?.Dispose();
            MetaInfoHelper = TrainingHelper.CreatePCPanelMetaInfoHelper(ViewerContext?.getDocument());
            // Events are blocked while document handlers and channels are switched, then the last
            // used training of the new document is loaded and the enabled state updated.
            blockPropertyChangedEvents = true;
            DisconnectDocumentEvents(args.OldDocument);
            ConnectDocumentEvents(args.NewDocument);
            LoadChannels();
            SetImageSetChannelCount();
            blockPropertyChangedEvents = false;
            LoadLastUsedClassifier();
            UpdateEnabledState();
        });
    }
}
