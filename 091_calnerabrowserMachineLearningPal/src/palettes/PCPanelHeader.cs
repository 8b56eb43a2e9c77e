/*
 * Builds the header strip of a machine-learning training panel: a title label plus close,
 * hamburger menu, new-training and home buttons, with most actions handed to the PCPanelController
 * passed in. The menu is rebuilt each time it opens, from the document's saved trainings and the
 * view model's state, and the handlers behind it import, export, train, duplicate, delete, rename
 * and switch trainings. Document changes are bundled into CombinedUndoableCommand objects whose
 * parts are marked to stay out of history, while the combined command carries the history
 * description. Two fields carry state across calls: importCommand collects object-creation
 * commands from the import callback, and filePath hands the chosen export target to an export that
 * may run only after training finishes.
 */
using analysisoperations.classifier;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.core;
using static calnera.Browser;
using static calnera.BrowserUI;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.filefilter;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.browser.MachineLearningPalette.userControls;
using calnera.browser.MachineLearningPalette.usercontrols;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.FileChoosers.SaveFileChooser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using BrowserControls;
using imagecore.interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Vision.Wpf.Controls;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.browser.MachineLearningPalette.palettes
{
    [DesignerCategory("Generic")]
    internal class PCPanelHeader : BrowserToolStrip
    {
        ToolStripLabel trainingName;
        ToolStripButton closeToolStripButton;
        ToolStripDropDownButton menu;
        ToolStripButton homeButton;
        /// <summary>
        /// Set once in the constructor and cleared in Dispose; nearly every handler dereferences
        /// it, so handlers are not expected to fire after disposal.
        /// </summary>
        PCPanelController controller;
        ToolStripButton newToolStripButton;
        /// <summary>
        /// Lives only for the duration of an import: HandleImportTraining_Click creates it before
        /// the objects are read, and the CreateObject callback appends one command per imported
        /// object to it.
        /// </summary>
        CombinedUndoableCommand importCommand;

        ToolStripMenuItem newTrainingEntry;
        ToolStripMenuItem importEntry;
        ToolStripMenuItem openInPipelineEntry;
        ToolStripMenuItem autoFeatureSelectionOptionsEntry;
        ToolStripMenuItem exportEntry;
        ToolStripMenuItem trainEntry;
        ToolStripMenuItem duplicateTrainingEntry;
        ToolStripMenuItem deleteTrainingEntry;
        ToolStripMenuItem renameTrainingEntry;
        /// <summary>
        /// Not added to the menu up front; AddSavedTrainingToMenu attaches it only when more than
        /// four other saved trainings exist, and fills it with the overflow.
        /// </summary>
        ToolStripMenuItem showMoreEntry;
        ToolStripMenuItem showHelpEntry;
        ToolStripMenuItem homeMenuEntry;
        /// <summary>
        /// Holds the exact view model instance that was subscribed to, so Dispose detaches from
        /// that instance even if controller.ViewModel has since been replaced.
        /// </summary>
        PCPanelViewModel subscribedViewModel;

        /// <summary>
        /// Export target chosen in the save dialog; it is read later, possibly after a training job
        /// completes, and reset to an empty string once an export succeeds.
        /// </summary>
        private string filePath;

        public PCPanelHeader(PCPanelController pcPanelController)
        {
            Padding = new Padding(1, 1, 1, 2);
            Margin = new Padding(0);
            BackColor = System.Drawing.Color.FromArgb(197, 197, 197);
            GripStyle = ToolStripGripStyle.Hidden;
            // grp indents only the title label by two pixels on the left; pad zeroes the spacing
            // around the icon buttons.
            Padding grp = new(2, 0, 0, 0);
            Padding pad = new(0);

            trainingName = new ToolStripLabel(Resources.ResourceStrings.ImageML_Header_Title)
            {
                Font = new System.Drawing.Font("Segoe UI", 9.0f),
                Margin = grp,
                Padding = pad,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            // Right-aligned items are laid out from the right edge in collection order, so with
            // the AddRange below the close button sits rightmost, followed by the menu, the
            // new-training button and the home button.
            closeToolStripButton = new SimpleToolStripButton(TeltaTec.Resources.Images.panel_close_icon_16)
            {
                Margin = new Padding(0),
                Padding = pad,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = Resources.ResourceStrings.ImageML_Header_CloseButtonTooltip
            };

            menu = new ToolStripDropDownButton(Properties.Resources.menu_16)
            {
                Margin = pad,
                Padding = new Padding(1, 0, 1, 0),
                ShowDropDownArrow = false,
                ToolTipText = Resources.ResourceStrings.ImageML_Header_HamburgerMenuTooltip,
                Alignment = ToolStripItemAlignment.Right
            };

            homeButton = new ToolStripButton(TeltaTec.Resources.Images.home_icon_16)
            {
                Margin = pad,
                Padding = pad,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = AITrainings.Resources.ResourceStrings.Trainer_Header_HomeButton_Tooltip
            };

            newToolStripButton = new ToolStripButton(Properties.Resources.Add_16_Black)
            {
                Font = new System.Drawing.Font("Segoe UI", 9.0f),
                ToolTipText = Resources.ResourceStrings.ImageML_Header_NewTraining,
                Margin = pad,
                Padding = pad,
                Alignment = ToolStripItemAlignment.Right
            };
            // The toolbar button and the menu entry share the same handlers, so both routes behave
            // identically.
            newToolStripButton.Click += HandleNewTraining_Click;
            homeButton.Click += HandleHomeButton_Click;
            Items.AddRange(new ToolStripItem[] { trainingName, closeToolStripButton, menu, newToolStripButton, homeButton });
            // The controller must be assigned before FillMenuButton, which subscribes to
            // controller.ViewModel and would otherwise dereference null.
            controller = pcPanelController;
            FillMenuButton();
        }

        /// <summary>
        /// The header's text is the title label's text, so setting Text renames what the user sees.
        /// </summary>
        public override string Text { get => trainingName.Text; set => trainingName.Text = value; }

        /// <summary>
        /// Forwards subscriptions straight to the close button's Click event; the header itself
        /// raises nothing.
        /// </summary>
        public event EventHandler CloseClick
        {
            add => closeToolStripButton.Click += value; 
            remove => closeToolStripButton.Click -= value; 
        }

        public bool ContentEnabled
        {
            // Only the label's state is reported; the setter also toggles the menu and the
            // new-training button, but the close and home buttons stay usable either way.
            get => trainingName.Enabled; 
            set
            {
                trainingName.Enabled = value;
                menu.Enabled = value;
                newToolStripButton.Enabled = value;
            } 
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching the handler keeps the view model from holding a reference to this header
            // after it is disposed.
            if (subscribedViewModel != null)
            {
                subscribedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                subscribedViewModel = null;
            }
            controller = null;
            menu.DropDownItems.Clear();
            Items.Clear();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates each menu entry once and keeps it in a field; SettingsButton_DropDownOpening
        /// later clears the drop-down and re-adds these same instances in its own order, so the
        /// order used here is replaced on the first opening.
        /// </summary>
        private void FillMenuButton() {
            homeMenuEntry = new ToolStripMenuItem("Home", null, HandleHomeButton_Click)
            {
                Image = TeltaTec.Resources.Images.home_icon_16
            };
            menu.DropDownItems.Add(homeMenuEntry);
            newTrainingEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_NewTraining, null, new EventHandler(HandleNewTraining_Click));
            newTrainingEntry.Image = Properties.Resources.Add_16_Black;
            menu.DropDownItems.Add(newTrainingEntry);

            duplicateTrainingEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Duplicate, null, new EventHandler(HandleDuplicateTraining_Click));
            menu.DropDownItems.Add(duplicateTrainingEntry);
            renameTrainingEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Rename,null, new EventHandler(HandleRenameTraining_Click));
            menu.DropDownItems.Add(renameTrainingEntry);

            deleteTrainingEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Delete, null, new EventHandler(HandleManageDelete_Click))
            {
                Image = TeltaTec.Resources.Images.delete_icon_16
            };
            menu.DropDownItems.Add(deleteTrainingEntry);

            importEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Import, null, HandleImportTraining_Click);
            importEntry.Image = TeltaTec.Resources.Images16.FileImport;
            menu.DropDownItems.Add(importEntry);

            exportEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Export, null, HandleExportTraining_Click);
            exportEntry.Image = TeltaTec.Resources.Images16.FileExport;
            menu.DropDownItems.Add(exportEntry);

            trainEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Train, null, HandleTrain_Click);
            menu.DropDownItems.Add(trainEntry);
            
            openInPipelineEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_OpenInPipeline, null, HandleOpenInPipeline_Click);
            menu.DropDownItems.Add(openInPipelineEntry);

            autoFeatureSelectionOptionsEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_ConfigureAutoFeatures, null, HandleAutoFeatureOptions_Click);
            menu.DropDownItems.Add(autoFeatureSelectionOptionsEntry);

            showHelpEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_Help, null, HandleShowHelp_Click)
            {
                Image = TeltaTec.Resources.Images16.Help
            };
            menu.DropDownItems.Add(showHelpEntry);

            // Created without a click handler because it only serves as the parent of the overflow
            // list of saved trainings.
            showMoreEntry = new ToolStripMenuItem(Resources.ResourceStrings.ImageML_HamburgerMenu_ShowMoreEntries);
            // Menu contents and enabled states are recomputed on every opening rather than tracked
            // continuously.
            menu.DropDownOpening += SettingsButton_DropDownOpening;

            subscribedViewModel = controller.ViewModel;
            subscribedViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsDirty changes are watched; the train entry is enabled when there is no
            // classifier or it is not yet trained, independent of the new dirty value.
            if (e.PropertyName == nameof(PCPanelViewModel.IsDirty))
            {
                trainEntry.Enabled = (controller.ViewModel.Classifier == null || !controller.ViewModel.Classifier.IsTrained);
            }
        }

        private void HandleShowHelp_Click(object sender, EventArgs e)
        {
            ContextHelpProvider.ShowHelp(7009);
        }

        private void HandleNewTraining_Click(object sender, EventArgs e)
        {
            // Without a scope image in the viewer there is nothing to train on, so the request is
            // silently ignored.
            if (controller?.ViewerContext?.getStackViewModel()?.getScope() == null)
            {
                return;
            }

            controller.Reset(true, true);
        }

        private void HandleOpenInPipeline_Click(object sender, EventArgs e)
        {
            controller.ViewModel.SendTrainingToPipeline.Execute(null);
        }   

        private void HandleImportTraining_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                if (controller != null && controller.ViewerContext != null)
                {
                    // Starts the dialog in the last configuration folder known for the current
                    // document when a viewer context is available.
                    openFileDialog.InitialDirectory = LocationService.GetLastKnownDocumentPath(controller.ViewerContext.getDocument(), KnownPaths.Configuration);
                }
                openFileDialog.Filter = "calnera training (*.training)|*.training|All files (*.*)|*.*";
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    string oldTrainingName = string.Empty;
                    IImage5D image = null;
                    // These are dialog options, both true by default for OpenFileDialog, so the
                    // block runs unless they were switched off.
                    if (openFileDialog.CheckPathExists && openFileDialog.CheckFileExists)
                    {
                        // Must exist before ImportOnlyObjects runs, because the CreateObject
                        // callback appends to this field.
                        importCommand = new CombinedUndoableCommand(controller.ViewerContext.getDocument(), Array.Empty<UndoableCommand>());
                        importCommand.Description = Resources.ResourceStrings.ImageML_HistoryEntry_ImportTraining;
                        oldTrainingName = controller.ViewerContext?.getDocument().getFileName();
                        // Fallback values given to the config reader; the channel count is clamped
                        // to at least 1, so a scope reporting 0 channels yields 1.
                        VigraConfigSerializer.MLConfigFallBackValues fallBackValues = new();

                        if (controller.ViewerContext?.getStackViewModel()?.getScope() != null)
                        {
                            uint imageSetChannels = (uint)Math.Max(1, controller.ViewerContext.getStackViewModel().getChannelNumber());
                            PixelSize pixelSize = controller.ViewerContext.getStackViewModel().getScope().PixelSize;
                            fallBackValues.ImageSetChannels = (int)imageSetChannels;
                            fallBackValues.PixelSize = pixelSize;
                        }
                        // MakeTrainingNameUnique is passed as a callback so the imported
                        // training's name can be adjusted to avoid clashing with trainings already
                        // saved in the document.
                        var config = XmlImportExport.ImportXmlOnlyConfig(openFileDialog.FileName, MakeTrainingNameUnique, fallBackValues);
                        if (config == null)
                        {
                            // A null config, a missing scope or a declined compatibility prompt
                            // all end the import without any message and without executing
                            // importCommand.
                            return;
                        }
                        image = controller.ViewerContext?.getStackViewModel()?.getScope();
                        if (image == null)
                        {
                            return;
                        }
                        // Both checks may rewrite pixel type, channel count and pixel sizes in
                        // config to match the current image once the user agrees, so they must run
                        // before anything is loaded or saved.
                        if(!CheckPixelTypeAndChannelCompatibility(config, image))
                        {
                            return;
                        }
                        if(!CheckPixelSizeCompatibility(config, image))
                        {
                            return;
                        }
                        RandomForestClassifierDescriptor descriptor = new(config.Name);
                        // Objects are read from the same file; CreateObject turns each one into a
                        // CreateSegmentCommand appended to importCommand, so nothing is written to
                        // the document yet.
                        XmlImportExport.ImportOnlyObjects(openFileDialog.FileName, CreateObject, config.Name, oldTrainingName);
                        controller.LoadFromConfiguration(config, false);
                        controller.ActivateDrawTool();
                        descriptor.SaveClassifier(config);
                        // PutIntoHistory is false so that only the combined import command, with
                        // its import description, is recorded.
                        SaveTrainingMetadataCommand saveMDCommand = new(controller.ViewerContext.getDocument(), descriptor, true);
                        saveMDCommand.PutIntoHistory = false;
                        importCommand.AddUndoableCommand(saveMDCommand);
                        controller.ExecuteCommandThatChangesMetaData(importCommand);
                        // The descriptor's metadata id is read only after the combined command has
                        // executed.
                        controller.CurrentMetadataID = descriptor.MetaDataId;
                    }
                }
                catch
                {
                    // Any exception from reading, checking, loading or executing ends up here;
                    // commands not yet executed are dropped.
                    MessageBox.Show(Resources.ResourceStrings.ImageML_MessageBox_ImportFailed);
                }
            }
        }


        /// <summary>
        /// Returns true when the import may continue; in that case the config's feature set and its
        /// three PixelSizes entries have been overwritten with the current image's pixel size.
        /// </summary>
        private bool CheckPixelSizeCompatibility(MLPixelTrainerConfig config, IImage5D image)
        {
            // The image's pixel size and 0.05 go to the feature set's own comparison; when it
            // accepts them, no prompt is shown.
            if (config.Classifier.FeatureSet.PixelSizeDifferenceIsOk(image.PixelSize, 0.05))
            {
                // its fine as is -> fix values to current anyway
                config.Classifier.FeatureSet.SetOriginalPixelSize(image.PixelSize);
                PixelSize vxlSiz = image.PixelSize;
                config.PixelSizes[0] = vxlSiz.X;
                config.PixelSizes[1] = vxlSiz.Y;
                config.PixelSizes[2] = vxlSiz.Z;
            }
            else
            {
                string imageMax;
                string trainingMax;
                // For the prompt, the largest of the image's X and Y sizes (and Z when the
                // controller's current feature template has 3D features) is compared with the size
                // the training used.
                double trained = config.Classifier.FeatureSet.PixelSizeUsed; 
                double pxSize = Math.Max(image.PixelSize.X, image.PixelSize.Y);
                if(controller.GetOrSetValidFeatureTemplateSelection().FeatureSet.Contains3DFeatures)
                {
                    pxSize = Math.Max(pxSize, image.PixelSize.Z);
                }
                // Rounding to five decimals keeps the message readable; for example, image sizes X
                // 0.1234567 and Y 0.2 without 3D features give 0.2, and a trained size of
                // 0.3333333 shows as 0.33333.
                trained = Math.Round(trained, 5);
                pxSize = Math.Round(pxSize, 5);
                MachineLearningSerializer.GetPixelSizesAsText(out imageMax, out trainingMax, pxSize, trained);
                DialogResult dialogResult = MessageBox.Show(
                    string.Format(Resources.ResourceStrings.ImageML_MessageBox_ImportWrongPixelSize_Text, trainingMax, imageMax),
                    Resources.ResourceStrings.ImageML_MessageBox_ImportWrongPixelSize_Caption, MessageBoxButtons.OKCancel);

                // OK adopts the image's pixel size for the classifier, custom and auto feature
                // sets; Cancel aborts the import.
                if (dialogResult == DialogResult.OK)
                {
                    PixelSize toSet = image.PixelSize;
                    config.Classifier.FeatureSet.SetOriginalPixelSize(toSet);
                    config.CustomFeatureSet?.SetOriginalPixelSize(toSet);
                    config.AutoFeatureSet?.SetOriginalPixelSize(toSet);
                    config.PixelSizes[0] = toSet.X;
                    config.PixelSizes[1] = toSet.Y;
                    config.PixelSizes[2] = toSet.Z;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the config already fits the image or the user agrees to adapt it; a
        /// config pixel type of Unknown counts as matching any image.
        /// </summary>
        private static bool CheckPixelTypeAndChannelCompatibility(MLPixelTrainerConfig config, IImage5D image)
        {
            bool samePixelType = config.PixelType == image.PixelType || config.PixelType == PixelType.Unknown;
            bool sameNumberInChannels = config.ImageSetChannels == image.Bounds.SizeC;
            if (!samePixelType || !sameNumberInChannels)
            {
                string messageText = string.Empty;
                string instruction = string.Empty;
                // The message names the differing property: for a pixel-type mismatch both type
                // names are shown, for a channel mismatch both counts (a config with 3 channels
                // against an image with 1 shows "3" and "1"), and for both a generic text.
                if (!samePixelType && sameNumberInChannels)
                {
                    instruction = Resources.ResourceStrings.ImageML_MessageBox_PixelTypeDifferent_Instruction;
                    messageText = string.Format(Resources.ResourceStrings.ImageML_MessageBox_PixelTypeDifferent_Text,
                        PixelTypeConverter.ToString(config.PixelType), PixelTypeConverter.ToString(image.PixelType));
                }
                else if (samePixelType && !sameNumberInChannels)
                {
                    instruction = Resources.ResourceStrings.ImageML_MessageBox_NumberOfChannelDifferent_Instruction;
                    messageText = string.Format(Resources.ResourceStrings.ImageML_MessageBox_NumberOfChannelDifferent_Text,
                        config.ImageSetChannels.ToString(), image.Bounds.SizeC.ToString());
                }
                else if (!samePixelType && !sameNumberInChannels)
                {
                    instruction = Resources.ResourceStrings.ImageML_MessageBox_ImageSetDifferent_Instruction;
                    messageText = Resources.ResourceStrings.ImageML_MessageBox_ImageSetDifferent_Text;
                }

                BrowserControls.MessageBox dialog = new(instruction, messageText, Resources.ResourceStrings.ImageML_MessageBox_Import_Caption, String.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                // Anything but Yes, including closing the dialog, aborts the import and leaves
                // config unchanged.
                if (dialog.ShowDialog() != DialogResult.Yes)
                {
                    return false;
                }

                // make pixel type and imageset consistent with the current image
                config.PixelType = image.PixelType;
                config.ImageSetChannels = image.Bounds.SizeC;
            }

            return true;
        }

        /// <summary>
        /// Collects the names of all trainings saved in the document and lets TrainingNaming pick a
        /// variant of name that is not among them.
        /// </summary>
        private string MakeTrainingNameUnique(string name)
        {
            var trainings = RandomForestClassifierMetadata.Load(controller.ViewerContext?.getDocument()).Select(x => x.Name).ToList();

            return TrainingNaming.CreateUniqueName(name, trainings.Contains);
        }

        private void HandleHomeButton_Click(object sender, EventArgs e)
        {
            // Switches the current viewer to the view panel registered under this identifier; used
            // by both the home button and the home menu entry.
            calnera.BrowserUI.ViewerManager.ShowViewPanel(controller.ViewerContext, "ai.trainers.homescreen.viewpanel");
        }

        private void HandleTrain_Click(object sender, EventArgs e)
        {
            controller.ViewModel.SimpleTrain.Execute(null);
        }

        private void HandleDuplicateTraining_Click(object sender, EventArgs e)
        {
            DuplicateTraining();
        }

        private void HandleManageDelete_Click(object sender, EventArgs e)
        {
            DeleteCurrentTraining();
        }

        private void HandleExportTraining_Click(object sender, EventArgs e)
        {
            // The suggested file name is the current training name with a .training extension.
            using (var dialog = new SaveDialog()
            {
                PathIdentifier = KnownPaths.Results,
                DialogOptions = SaveDialogOption.ShowPath | SaveDialogOption.ShowDescription,
                Text = "Export Training as file",
                HeaderText = "Export Training",
                FinishButtonText = "Export",
                TargetFile = controller.ViewModel.TrainingName + ".training",
                DefaultMessage = "Export Training as file",
                Filter = "calnera training (*.training)|*.training|All files (*.*)|*.*",
                SourceDocument = controller.ViewerContext?.getDocument()
            })
            {
                dialog.ActiveControl = dialog.ButtonPanel.FinishButton;

                dialog.HelpRequested += HelpHelper.OnHelpRequested;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // Stored in a field because the export may happen later, inside the training
                // callback.
                filePath = dialog.TargetPath;
            }
            MLOnnxBaseClassifier trainedClassifier = controller.ViewModel.Classifier;
            // A trained classifier with no pending changes is exported right away and without the
            // save step; otherwise training is started first and the export follows in
            // ExportAfterTraining.
            if (trainedClassifier != null && trainedClassifier.IsTrained && !controller.ViewModel.IsDirty)
            {
                ExportToXMLAfterTraining(trainedClassifier, false);
            }
            else
            {
                // The null-conditional call means nothing happens, and no export is made, when the
                // controller offers no training delegate.
                controller.ExecuteTraining?.Invoke(ExportAfterTraining, JobSchedulingFlags.PersistVisible, false);
            }
        }

        /// <summary>
        /// Training callback: the work is wrapped in BrowserUI.RunUI because it touches UI state
        /// and the view model; a null classifier means no export and no preview refresh.
        /// </summary>
        private void ExportAfterTraining(MLOnnxInMemoryClassifier classifier)
        {
            BrowserUI.RunUI(() =>
            {
                if (classifier != null)
                {
                    ExportToXMLAfterTraining(classifier);
                    controller.Preview.UpdatePreview(false);
                }
            });
        }

        private void HandleRenameTraining_Click(object sender, EventArgs e)
        {
            controller.ViewModel.RenameTrainingCommand?.Execute(null);
        }

        private void HandleAutoFeatureOptions_Click(object sender, EventArgs e)
        {
            // The dialog gets a flag that is true only when training is currently possible and the
            // selected feature template has the ID "Automatic".
            var autoFeatureOptionsViewModel = new AutoFeatureOptionsViewModel(controller.ViewModel.CanTrain && controller.GetOrSetValidFeatureTemplateSelection().ID == "Automatic");
            var dialog = new AutoFeatureOptionsDialog
            {
                DataContext = autoFeatureOptionsViewModel
            };
            WindowManager.ShowDialog(dialog);
            // Apply only stores the three preferences; ApplyAndReRun stores the same preferences
            // and then retrains with them.
            if(autoFeatureOptionsViewModel.Result == AutoFeatureOptionsResult.Apply)
            {
                MachineLearningPreferencens.PreferenceOptimizeAutoFeaturesForSpeed = autoFeatureOptionsViewModel.WeighFeatures;
                MachineLearningPreferencens.PreferenceRemoveFeaturesWithNoInfluence = autoFeatureOptionsViewModel.RemoveZeroInfluenceFeatures;
                MachineLearningPreferencens.PreferenceMaxAutoFeatures = autoFeatureOptionsViewModel.FeatureNumber;
            }
            else if (autoFeatureOptionsViewModel.Result == AutoFeatureOptionsResult.ApplyAndReRun)
            {
                MachineLearningPreferencens.PreferenceOptimizeAutoFeaturesForSpeed = autoFeatureOptionsViewModel.WeighFeatures;
                MachineLearningPreferencens.PreferenceRemoveFeaturesWithNoInfluence = autoFeatureOptionsViewModel.RemoveZeroInfluenceFeatures;
                MachineLearningPreferencens.PreferenceMaxAutoFeatures = autoFeatureOptionsViewModel.FeatureNumber;
                // Preview is switched off before retraining and the previous mode restored
                // afterwards, whether or not SimpleTrain could execute.
                PreviewModeUI previous = controller.ViewModel.SelectedPreviewMode;
                controller.ViewModel.SelectedPreviewMode = controller.ViewModel.PreviewModeOff;
                // Invalidating the training and setting IsDirty forces SimpleTrain to treat the
                // current model as outdated.
                controller.InvalidateTraining();
                controller.ViewModel.IsDirty = true;
                if (controller.ViewModel.SimpleTrain.CanExecute(null))
                {
                    controller.ViewModel.SimpleTrain.Execute(null);
                }
                controller.ViewModel.SelectedPreviewMode = previous;
            }
        }

        private void SettingsButton_DropDownOpening(object sender, EventArgs e)
        {
            var document = controller.ViewerContext.getDocument();

            List<ITrainingBasicInfo> savedTrainings = controller.MetaInfoHelper.GetMetaInfos();
            ToolStripItemCollection dropDownItems = menu.DropDownItems;
            // Both the main drop-down and the overflow submenu are emptied so the rebuild below
            // starts from nothing and saved trainings are not listed twice.
            dropDownItems.Clear();
            showMoreEntry.DropDownItems.Clear();

            // Both flags require PanelEnabled, so a disabled panel counts as neither trainable nor
            // trained here.
            bool trainingPossible = controller.ViewModel.PanelEnabled && controller.ViewModel.SimpleTrain.CanExecute(null);
            bool alreadyTrained = controller.ViewModel.PanelEnabled && controller.ViewModel.Classifier != null && controller.ViewModel.Classifier.IsTrained;

            // DefaultCase sets every entry's baseline state first; the branch below may override
            // some of those states, and the last assignment wins.
            DefaultCase(savedTrainings, trainingPossible, alreadyTrained);
            AddSavedTrainingToMenu(savedTrainings, dropDownItems);

            IImage5D scope = controller.ViewerContext?.getStackViewModel()?.getScope();
            // With no document, no scope image or a scope with zero channels, almost every entry
            // is disabled regardless of the defaults.
            if (!controller.ViewerContext.hasDocument() || scope == null || scope.Bounds.SizeC == 0)
            {
                NoDocumentOrScope();
            }
            else
            {
                if (controller.ViewModel.AllowOnlyExport)
                {
                    OnlyExportAllowed(alreadyTrained);
                }
                if (!controller.ViewModel.AllowOnlyExport && !controller.ViewModel.PanelEnabled)
                {
                    PanelDisabled(alreadyTrained);
                }
            }

            // The fixed entries always follow the saved-training list, so the trainings appear at
            // the top of the menu.
            dropDownItems.Add(homeMenuEntry);
            dropDownItems.Add(new ToolStripSeparator());
            dropDownItems.Add(newTrainingEntry);
            dropDownItems.Add(duplicateTrainingEntry);
            dropDownItems.Add(renameTrainingEntry);
            dropDownItems.Add(deleteTrainingEntry);
            dropDownItems.Add(new ToolStripSeparator());
            dropDownItems.Add(importEntry);
            dropDownItems.Add(exportEntry);
            dropDownItems.Add(new ToolStripSeparator());
            dropDownItems.Add(trainEntry);
            dropDownItems.Add(openInPipelineEntry);
            dropDownItems.Add(new ToolStripSeparator());
            dropDownItems.Add(autoFeatureSelectionOptionsEntry);
            dropDownItems.Add(new ToolStripSeparator());
            dropDownItems.Add(showHelpEntry);
        }

        private void DefaultCase(List<ITrainingBasicInfo> savedTrainings, bool trainingPossible, bool alreadyTrained)
        {
            // Export is possible when a training could run first or a trained model already
            // exists.
            exportEntry.Enabled = trainingPossible | alreadyTrained;
            // Training from the menu also needs the preview to be off, and is offered again for an
            // already trained model only when it has unsaved changes.
            trainEntry.Enabled = trainingPossible && controller.ViewModel.SelectedPreviewMode.Mode == model.preview.PreviewMode.Off && (!alreadyTrained || controller.ViewModel.IsDirty);
            openInPipelineEntry.Enabled = controller.ViewModel.SendTrainingToPipeline.CanExecute(null) && controller.ViewModel.PanelEnabled;
            duplicateTrainingEntry.Enabled = true;
            renameTrainingEntry.Enabled = true;
            importEntry.Enabled = true;
            newTrainingEntry.Enabled = true;
            // Delete needs at least one saved training in the document.
            deleteTrainingEntry.Enabled = savedTrainings.Count > 0;
        }

        /// <summary>
        /// Adds the active training as a checked entry, then up to four more directly, with any
        /// rest moved into the "show more" submenu. For example, with seven saved trainings and the
        /// third one active: it is added checked, leaving six; four go into the menu and two into
        /// the submenu.
        /// </summary>
        private void AddSavedTrainingToMenu(List<ITrainingBasicInfo> savedTrainings, ToolStripItemCollection dropDownItems)
        {
            if (controller.ViewModel.AllowOnlyExport)
            {
                // In export-only mode only trained entries are listed; if none remain, nothing is
                // added, not even the separator.
                savedTrainings = savedTrainings.Where(training => training.IsTrained).ToList();
            }
            if (savedTrainings.Count > 0)
            {
                for (int i = 0; i < savedTrainings.Count; i++)
                {
                    if (savedTrainings[i].TrainingName == controller.ViewModel.TrainingName)
                    {
                        TrainingMenuItem firstItem = new(new RandomForestClassifierDescriptor(savedTrainings[i]), null)
                        {
                            Checked = true
                        };
                        dropDownItems.Add(firstItem);
                        // Removing the active entry keeps it from appearing a second time among
                        // the clickable items below.
                        savedTrainings.RemoveAt(i);
                        break;
                    }
                }
                // The drop-down was cleared before this call, so an empty collection means no
                // saved training matched the current name; the first saved one is then shown as
                // the checked entry instead.
                if (dropDownItems.Count == 0)
                {
                    // Checked entries get a null click handler, so clicking the current training
                    // does nothing.
                    var firstItem = new TrainingMenuItem(new RandomForestClassifierDescriptor(savedTrainings[0]), null)
                    {
                        Checked = true
                    };
                    dropDownItems.Add(firstItem);
                    savedTrainings.RemoveAt(0);
                }
                for (int i = 0; i < Math.Min(savedTrainings.Count, 4); i++)
                {
                    TrainingMenuItem item = new(new RandomForestClassifierDescriptor(savedTrainings[i]), HandleLoadTraining_Click);
                    // Trained entries that are not marked deprecated get the run icon; all others
                    // get the stop icon.
                    if (savedTrainings[i].IsTrained && !savedTrainings[i].IsDeprecatedVigraTraining)
                    {
                        item.Image = TeltaTec.Resources.Images16.run_16;
                    } else
                    {
                        item.Image = Properties.Resources.stop_16;
                    }
                    dropDownItems.Add(item);
                }
                if (savedTrainings.Count > 4)
                {
                    for (int i = 4; i < savedTrainings.Count; i++)
                    {
                        TrainingMenuItem item = new(new RandomForestClassifierDescriptor(savedTrainings[i]), HandleLoadTraining_Click);
                        if (savedTrainings[i].IsTrained && !savedTrainings[i].IsDeprecatedVigraTraining)
                        {
                            item.Image = TeltaTec.Resources.Images16.run_16;
                        }
                        else
                        {
                            item.Image = Properties.Resources.stop_16;
                        }
                        showMoreEntry.DropDownItems.Add(item);
                    }
                    dropDownItems.Add(showMoreEntry);
                }
                dropDownItems.Add(new ToolStripSeparator());
            }
        }

        /// <summary>
        /// Used when export is not the only permitted action but the panel is disabled; export
        /// stays possible for an existing trained model.
        /// </summary>
        private void PanelDisabled(bool alreadyTrained)
        {
            renameTrainingEntry.Enabled = false;
            trainEntry.Enabled = false;
            duplicateTrainingEntry.Enabled = false;
            exportEntry.Enabled = alreadyTrained;
            openInPipelineEntry.Enabled = controller.ViewModel.SendTrainingToPipeline.CanExecute(null) && controller.ViewModel.PanelEnabled;
        }

        /// <summary>
        /// In export-only mode everything except exporting an already trained model is turned off.
        /// </summary>
        private void OnlyExportAllowed(bool alreadyTrained)
        {
            renameTrainingEntry.Enabled = false;
            trainEntry.Enabled = false;
            importEntry.Enabled = false;
            duplicateTrainingEntry.Enabled = false;
            newTrainingEntry.Enabled = false;
            deleteTrainingEntry.Enabled = false;
            openInPipelineEntry.Enabled = false;
            exportEntry.Enabled = alreadyTrained;
        }

        private void NoDocumentOrScope()
        {
            importEntry.Enabled = false;
            renameTrainingEntry.Enabled = false;
            trainEntry.Enabled = false;
            importEntry.Enabled = false;
            duplicateTrainingEntry.Enabled = false;
            newTrainingEntry.Enabled = false;
            deleteTrainingEntry.Enabled = false;
            openInPipelineEntry.Enabled = false;
            exportEntry.Enabled = false;
        }

        private void HandleLoadTraining_Click(object sender, EventArgs e)
        {
            // Only saved-training entries carry a descriptor; other senders are ignored.
            if (sender is TrainingMenuItem item)
            {
                var config = item.Descriptor;
                // The configuration is loaded when the metadata can be read, and in export-only
                // mode even if Read returns false.
                if (RandomForestClassifierMetadata.Read(controller.ViewerContext, config, false) || controller.ViewModel.AllowOnlyExport)
                {
                    var pixelTrainerConfig = config.LoadConfiguration();
                    controller.LoadFromConfiguration(pixelTrainerConfig, false);
                    controller.ActivateDrawTool();
                    if (!controller.ViewModel.AllowOnlyExport)
                    {
                        // Position updates are skipped in export-only mode, where the document's
                        // training metadata is not changed.
                        RandomForestClassifierMetadata.UpdatePosition(controller.ViewerContext.getDocument(), config);
                    }
                }
                if (controller.ViewerContext.getStackViewModel()?.getScope() == null)
                {
                    throw new ArgumentNullException("Scope was null");
                }
                if (!controller.ViewModel.AllowOnlyExport)
                {
                    // The command is built with the newly selected id and the previous
                    // CurrentMetadataID before the controller's id is replaced.
                    SetActiveTrainingMetadataCommand command = new(controller.ViewerContext.getDocument(), config.MetaDataId, controller.CurrentMetadataID);
                    controller.CurrentMetadataID = config.MetaDataId;
                    Browser.ExecuteCommand(command);
                }
            }
        }

        /// <summary>
        /// Overload used after a training run, so the save step in the main overload is included.
        /// </summary>
        private void ExportToXMLAfterTraining(MLOnnxBaseClassifier trainedClassifierOrNull)
        {
            ExportToXMLAfterTraining(trainedClassifierOrNull, true);
        }

        private void ExportToXMLAfterTraining(MLOnnxBaseClassifier trainedClassifierOrNull, bool afterTraining)
        {
            // Untrained or missing classifiers produce no export and no save.
            if (trainedClassifierOrNull == null || !trainedClassifierOrNull.IsTrained)
            {
                return;
            }
            // After a fresh training the dirty flag is cleared and the state saved with a history
            // entry before the file is written.
            if(afterTraining)
            {
                controller.ViewModel.IsDirty = false;
                controller.SaveCurrentStateWithoutTraining(Resources.ResourceStrings.ImageML_HistoryEntry_TrainingDoneAndSaved);
            }
            
            if (filePath != string.Empty)
            {
                try
                {
                    var config = controller.CreateConfiguration();
                    ExportConfigurationToXML(filePath, config);
                    // Cleared only on success, so a failed export leaves the path in place.
                    filePath = string.Empty;
                }
                catch
                {
                    MessageBox.Show(Resources.ResourceStrings.ImageML_MessageBox_ExportFailed);
                }
            }
        }

        private void ExportConfigurationToXML(string filepath, MLPixelTrainerConfig config)
        {
            // get training data
            List<long> ids = new();

            foreach (ClassItemViewModel item in controller.ViewModel.Classes)
            {
                ids.AddRange(controller.ToolModel.GetAllIdsForTag(MachineLearningSerializer.CreateTag(item.Name, controller.ViewModel.TrainingName)));
            }
            IObjectStoreFactory objFactory = controller.ViewerContext.getDocument().GetObjectStoreFactory(false);

            using (IObjectStoreCommands cmd = objFactory.CreateCommands())
            {
                IEnumerable<StorageObject> trainedObject = cmd.GetObjects(ids);
                // Select is lazy, so geometry, tag and color lookups run while
                // XmlImportExport.Export enumerates the objects; the call therefore has to stay
                // inside the using block, before cmd is disposed.
                trainedObject = trainedObject.Select((StorageObject obj) =>
                {
                    obj.Geometries = cmd.GetGeometry(obj.Id).ToList();
                    obj.Tags = cmd.GetTags(obj.Id).ToList();
                    obj.Color = cmd.GetColor(obj.Id);
                    return obj;
                });
                XmlImportExport.Export(filepath, config, trainedObject, controller.ViewModel.AllowOnlyExport, controller.ViewerContext);
            }
        }

        private void DeleteCurrentTraining()
        {
            if (controller.ViewerContext != null)
            {
                // Anything other than OK cancels without changing the document.
                if (DialogResult.OK != MessageBox.Show(string.Format(Resources.ResourceStrings.ImageML_MessageBox_DeleteTraining_Text, controller.ViewModel.TrainingName), Resources.ResourceStrings.ImageML_MessageBox_DeleteTraining_Caption, MessageBoxButtons.OKCancel))
                {
                    return;
                }
                // Class 0 seeds the id list and the loop adds the rest, so at least one class is
                // expected.
                var ids = controller.ToolModel.GetAllIdsForTag(ClassHelper.GetClassTag(controller.ViewModel, 0));
                for (int i = 1; i < controller.ViewModel.Classes.Count; i++)
                {
                    ids.AddRange(controller.ToolModel.GetAllIdsForTag(ClassHelper.GetClassTag(controller.ViewModel, i)));

                }
                var command = new DeleteObjectsCommand(controller.ViewerContext.getDocument());
                command.SetObjectIds(ids);

                // toSetID keeps the id of the training being deleted; toLoadID changes only when
                // another training is successfully read and loaded below.
                long toSetID = controller.CurrentMetadataID;
                long toLoadID = toSetID;
                var removeCommand = new RemoveMetadataCommand(controller.ViewerContext.getDocument(), controller.CurrentMetadataID);

                var createClassStylesCommand = new CreateObjectStylesForMLCommand(controller.ViewerContext.getDocument(),
                    controller.ViewModel.Classes.ToList(), controller.ViewModel.TrainingName);

                // The saved list is reversed before choosing the replacement, e.g. saved [A, B, C]
                // becomes [C, B, A]: deleting C loads B, deleting any other training loads C.
                var configs = RandomForestClassifierMetadata.Load(controller.ViewerContext.getDocument()).AsEnumerable().Reverse().ToList();
                bool deleteCurrent = false;
                if (configs.Count == 0)
                {
                    // With no saved trainings the method returns after the confirmation without
                    // deleting anything.
                    return;
                }
                if (configs.Count > 1)
                {
                    if (configs[0].MetaDataId == controller.CurrentMetadataID)
                    {
                        if (RandomForestClassifierMetadata.Read(controller.ViewerContext, configs[1], controller.ViewModel.AllowOnlyExport))
                        {
                            controller.LoadFromConfiguration(configs[1].LoadConfiguration(), false);
                            controller.ActivateDrawTool();
                            toLoadID = configs[1].MetaDataId;
                        }
                    }
                    else
                    {
                        if (RandomForestClassifierMetadata.Read(controller.ViewerContext, configs[0], controller.ViewModel.AllowOnlyExport))
                        {
                            controller.LoadFromConfiguration(configs[0].LoadConfiguration(), false);
                            controller.ActivateDrawTool();
                            toLoadID = configs[0].MetaDataId;
                        }
                    }
                }
                else
                {
                    // The training being deleted is the only one, so there is nothing to switch to
                    // and the panel is reset after the command runs.
                    deleteCurrent = true;
                }

                if (controller.ViewerContext.getStackViewModel()?.getScope() == null)
                {
                    throw new ArgumentNullException("Scope was null");
                }

                UndoableCommand command3;
                if (!deleteCurrent)
                {
                    // Switches the active training from the deleted id to the one just loaded.
                    command3 = new SetActiveTrainingMetadataCommand(controller.ViewerContext.getDocument(), toLoadID, toSetID);
                }
                else
                {
                    var id = RandomForestClassifierMetadata.LoadActiveTrainingEntryId(controller.ViewerContext.getDocument());
                    // When nothing remains, the entry that marks the active training is removed as
                    // well.
                    command3 = new RemoveMetadataCommand(controller.ViewerContext.getDocument(), id);
                }
                command.PutIntoHistory = false;
                removeCommand.PutIntoHistory = false;
                command3.PutIntoHistory = false;
                // The parts are executed as one command with the delete-training description, in
                // the order listed.
                CombinedUndoableCommand comdinedCommand = new(controller.ViewerContext.getDocument(), command3, removeCommand, command, createClassStylesCommand);
                comdinedCommand.Description = Resources.ResourceStrings.ImageML_HistoryEntry_DeleteTraining;
                Browser.ExecuteCommand(comdinedCommand);

                if (deleteCurrent)
                {
                    controller.Reset(true, false);
                }
            }
        }

        /// <summary>
        /// Menu entry that keeps the descriptor of the saved training it shows, so the click
        /// handler knows which training to load; a null onClick subscribes nothing.
        /// </summary>
        private class TrainingMenuItem : ToolStripMenuItem
        {
            public RandomForestClassifierDescriptor Descriptor { get; private set; }

            public TrainingMenuItem(RandomForestClassifierDescriptor descr, EventHandler onClick)
            {
                Descriptor = descr;
                Text = descr.Name;
                this.Click += onClick;
            }
        }

        private void DuplicateTraining()
        {
            // History recording is switched off for the whole dialog and switched back on in every
            // path that ends this method.
            controller.PutChangesInHistory = false;
            bool isDirty = controller.ViewModel.IsDirty;
            string oldTrainingName = controller.ViewModel.TrainingName;
            List<RandomForestClassifierDescriptor> allOldTrainingsProperties = RandomForestClassifierMetadata.Load(controller.ViewerContext.getDocument());
            var allOldTrainingNames = allOldTrainingsProperties.Select(x => x.Name).ToList();

            List<Tuple<List<string>, string>> validationFailures = new List<Tuple<List<string>, string>>();
            validationFailures.Add(new Tuple<List<string>, string>(allOldTrainingNames, Resources.ResourceStrings.ImageML_DuplicateDialog_NameAlreadyInUseText));

            // The dialog is prefilled with a unique variant of the current name; names already in
            // use fail validation with the given message.
            string newName = controller.MakeTrainingNameUnique(controller.ViewModel.TrainingName, true);
            EditNameModel dialogData = new EditNameModel()
            {
                Title = Resources.ResourceStrings.ImageML_DuplicateDialog_Title,
                DisplayName = Resources.ResourceStrings.ImageML_DuplicateDialog_DisplayName,
                Value = newName,
                ValidationFunction = controller.CreateRenameValidationFunc(validationFailures, newName, true),
                HelpId = 7009
            };

            var dialog = new EditNameDialog
            {
                DataContext = dialogData
            };
            if (BrowserUI.WindowManager.ShowDialog(dialog) == true)
            {
                var newTrainingName = dialogData.Value.Trim();

                // Checked again after the dialog, so a name that is already in use still aborts
                // the duplication.
                if (allOldTrainingsProperties.Select(x => x.Name).Contains(newTrainingName))
                {
                    controller.PutChangesInHistory = true;
                    return;
                }

                // Preview and object-change handling are suspended while the view model is renamed
                // and objects are copied, and resumed afterwards.
                controller.Preview.BeginSuppressPreview();
                controller.PutChangesInHistory = false;
                controller.BlockObjectChanges = true;
                // The classifier is captured before the rename and reassigned afterwards, so the
                // duplicate ends up with the same classifier instance.
                MLOnnxInMemoryClassifier cl = controller.ViewModel.Classifier;

                // The rename happens while PutChangesInHistory is false, so the copy is recorded
                // only through the combined command built in DuplicateObjectsAndMetaData.
                controller.ViewModel.TrainingName = newTrainingName;
                controller.PutChangesInHistory = true;
                DuplicateObjectsAndMetaData(-1, oldTrainingName);
                controller.BlockObjectChanges = false;
                controller.UpdateToolModel();
                controller.ViewModel.Classifier = cl;
                controller.Preview.EndSuppressPreview();
                // Restores the dirty flag as it was before the duplication.
                controller.ViewModel.IsDirty = isDirty;
                controller.ToolModel.ReloadIdList();
                controller.UpdateObjectCounts();
                controller.Preview.UpdatePreview(false);
            }
            else
            {
                controller.PutChangesInHistory = true;
            }
        }

        /// <summary>
        /// An idToOverwrite of -1 means nothing is replaced; any other id names a saved training
        /// whose objects and metadata are deleted in the same combined command before the copy is
        /// saved.
        /// </summary>
        private void DuplicateObjectsAndMetaData(long idToOverwrite, string oldTrainingName)
        {
            ObjectTranslation pTranslate = new ObjectTranslation();
            pTranslate.LocationDelta = new System.Drawing.Size(0, 0);
            pTranslate.PlaneDelta = 0;
            pTranslate.FrameDelta = 0;

            CombinedUndoableCommand combinedUndoableCommand = new(controller.ViewerContext.getDocument(), Array.Empty<UndoableCommand>());

            if (idToOverwrite != -1)
            {
                RandomForestClassifierDescriptor toOverride = RandomForestClassifierMetadata.Load(controller.ViewerContext.getDocument()).Find(des => des.MetaDataId == idToOverwrite);
                if (toOverride != null)
                {

                    if (RandomForestClassifierMetadata.Read(controller.ViewerContext, toOverride, false))
                    {
                        MLPixelTrainerConfig config = toOverride.LoadConfiguration();
                        MachineLearningData data = MachineLearningData.Get(controller.ViewerContext);
                        // If the training to overwrite yields no data or configuration, the method
                        // stops before anything is duplicated.
                        if (data == null || config == null)
                        {
                            return;
                        }
                        var ids = data.GetAllIdsForName(controller.ViewerContext, config.Classifier.Classes[0].Name);
                        for (int i = 1; i < config.Classifier.Classes.Length; i++)
                        {
                            ids?.AddRange(data.GetAllIdsForName(controller.ViewerContext, config.Classifier.Classes[i].Name));
                        }
                        var deleteObjectsCommand = new DeleteObjectsCommand(controller.ViewerContext.getDocument());
                        deleteObjectsCommand.SetObjectIds(ids);
                        deleteObjectsCommand.PutIntoHistory = false;
                        combinedUndoableCommand.AddUndoableCommand(deleteObjectsCommand);
                        var removeMDCommand = new RemoveMetadataCommand(controller.ViewerContext.getDocument(), idToOverwrite);
                        removeMDCommand.PutIntoHistory = false;
                        combinedUndoableCommand.AddUndoableCommand(removeMDCommand);
                    }
                }
            }

            var duplicateCommand = new DuplicateClassObjectsCommand(controller.ViewerContext.getDocument());
            duplicateCommand.ClassDuplicationInfos = new List<ClassDuplicationInfo>();
            duplicateCommand.PutIntoHistory = false;
            // For each class, the ids tagged with the old training name are paired with the tag
            // built from the new name, so the copies carry the new training's tags.
            for (int i = 0; i < controller.ViewModel.Classes.Count; i++)
            {
                string oldTag = MachineLearningSerializer.CreateTag(controller.ViewModel.Classes[i].Name, oldTrainingName);
                List<long> oldIds = controller.ToolModel.GetAllIdsForTag(oldTag);
                string newTag = MachineLearningSerializer.CreateTag(controller.ViewModel.Classes[i].Name, controller.ViewModel.TrainingName);
                duplicateCommand.ClassDuplicationInfos.Add(new ClassDuplicationInfo(newTag, oldTag, oldIds));
            }
            // The descriptor is built with id -1 for a new entry; the id actually assigned is read
            // from saveMDCommand after execution.
            RandomForestClassifierDescriptor descriptor = new(-1, controller.ViewModel.TrainingName);
            descriptor.SaveClassifier(controller.CreateConfiguration());
            if (controller.ViewerContext.getStackViewModel()?.getScope() == null)
            {
                throw new ArgumentNullException("Image was null");
            }
            SaveTrainingMetadataCommand saveMDCommand = new(controller.ViewerContext.getDocument(), descriptor, true);
            saveMDCommand.PutIntoHistory = false;
            combinedUndoableCommand.AddUndoableCommand(saveMDCommand);
            // Metadata is saved before the objects are duplicated, and ReloadIds makes the
            // combined command refresh object ids.
            combinedUndoableCommand.AddUndoableCommand(duplicateCommand);
            combinedUndoableCommand.Description = Resources.ResourceStrings.ImageML_HistoryEntry_DuplicateTraining;
            combinedUndoableCommand.ReloadIds = true;
            controller.ExecuteCommandThatChangesMetaData(combinedUndoableCommand);
            // The tool model is told about the rename only after the command has run, so it can
            // follow the new tags.
            controller.ToolModel.TrainingNameChanged(oldTrainingName, controller.ViewModel.TrainingName);
            controller.CurrentMetadataID = saveMDCommand.SavedMetadataId;
        }

        /// <summary>
        /// Import callback: each stored object's tags are renamed from the old training name to the
        /// new one and the object is queued as a CreateSegmentCommand on importCommand, which must
        /// already exist.
        /// </summary>
        private void CreateObject(IEnumerable<StorageObject> objects, string newTrainingName, string oldTrainingName)
        {
            foreach (StorageObject vsnObject in objects)
            {
                string[] tags = new string[vsnObject.Tags.Count];
                int i = 0;
                foreach (var tag in vsnObject.Tags)
                {
                    // Only the leading occurrence is swapped; e.g. with old name "Old" and new
                    // name "New", the tag "OldA" becomes "NewA". The tag on the stored object
                    // itself is changed too.
                    if (tag.Name.StartsWith(oldTrainingName))
                    {
                        tag.Name = tag.Name.Remove(0, oldTrainingName.Count()).Insert(0, newTrainingName);
                    }
                    tags[i] = tag.Name;
                    ++i;
                }

                // Each segment is created on the object's first time point with its geometry,
                // color and scope, and stays out of history because the combined import command is
                // recorded instead.
                var command = new CreateSegmentCommand(controller.ViewerContext.getDocument(), vsnObject.Geometries, vsnObject.Bounds.T1)
                {
                    FilterTags = tags,
                    Color = vsnObject.Color
                };
                command.SetScope(vsnObject.ScopeID);
                command.PutIntoHistory = false;
                importCommand.AddUndoableCommand(command);
            }
        }
    }
}
