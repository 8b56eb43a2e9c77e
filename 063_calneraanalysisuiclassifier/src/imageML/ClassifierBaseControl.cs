/*
 * Base WinForms settings panel for image machine-learning classifier operations: it binds to an
 * experiment and operation, lets the user choose, refresh, import or browse trainings, and drives
 * a preview of the result. SetOperation has to run before any menu or button handler, because
 * those handlers dereference the stored operation and experiment. SetOperation subscribes to the
 * source document's channel events, builds the preview and may auto-load one training. Every way
 * of applying a training ends in SetConfiguration, which gives the config to the operation,
 * reconfigures the pipeline, optionally matches channels and refreshes the preview and the UI.
 * Derived classes supply the channel selector, the open-button strip and the UI update hooks, and
 * DisposeSettingsControl undoes the event subscriptions and releases the preview.
 */
using calnera.analysis.ui.settings;
using TeltaTec.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.ui.classifier.util;
using calnera.browser;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier;
using calnera.ImageAbstraction;
using BrowserControls;
using BViewerContextEventHandler = calnera.browser.ViewerContextEventHandler;
using calnera.analysis.classifier.operation;

namespace calnera.analysis.ui.classifier.imageML
{
    /// <summary>
    /// The virtual members are empty or return null here, so every visible behaviour beyond the
    /// menus and the preview comes from the derived control that overrides them.
    /// </summary>
    public class ClassifierBaseControl : UserControl, ISettingsControl, DisposableSettingsControl, IPreviewSettingsControl, IPreviewViewModel, IContextMenuSettingsControl, ContextAwareSettingsControl
    {
        /// <summary>
        /// Null unless overridden; SetOperation and DisposeSettingsControl use null-conditional
        /// calls, but SetConfiguration calls PerformChannelMatching directly when channel matching
        /// is requested, so it must be non-null on those paths.
        /// </summary>
        public virtual ClassifierMultiChannelSelector ScikitMultiChannelSelector { get; }
        /// <summary>
        /// Returns null here, so OpenButton_Click returns early without building any dropdown until
        /// a derived class supplies a strip.
        /// </summary>
        public virtual PaletteSettingsToolStrip OpenButton
        {
            get { return null; }
        }


        /// <summary>
        /// The constructor's instance lets SetViewerContext assign a context before SetOperation;
        /// SetOperation then replaces it with one bound to the ML operation, copying
        /// m_viewerContext into it, and disposal sets it to null.
        /// </summary>
        protected SimplePreview m_preview;
        protected Operation m_operation;
        /// <summary>
        /// Same object as m_operation, cast in SetOperation; the cast throws InvalidCastException
        /// if the operation does not implement IImageMLOperation.
        /// </summary>
        protected IImageMLOperation m_MLoperation;
        protected Experiment m_experiment;

        protected ViewerContext m_viewerContext;

        private IUIAdapter<calnera.machinelearning.core.ISerializer> adaptor;

        /// <summary>
        /// Both menu builders overwrite this with the valid trainings in reversed order and show at
        /// most its first five entries.
        /// </summary>
        private List<ImageTrainingBasicInfo> m_trainings;
        protected MLMetaInfoHelper m_metaInfoHelper;
        /// <summary>
        /// Import item reused in the open-button dropdown, whereas RefreshContextMenu creates a new
        /// Import item on each rebuild.
        /// </summary>
        private readonly ToolStripMenuItem m_importTraining;
        /// <summary>
        /// Shared by both menus; a WinForms ToolStripItem belongs to one item collection at a time,
        /// so adding it to one dropdown takes it out of the other.
        /// </summary>
        private readonly ToolStripMenuItem m_showAll;
        /// <summary>
        /// Top-level context-menu entry whose dropdown RefreshContextMenu clears and rebuilds on
        /// every opening.
        /// </summary>
        private readonly ToolStripMenuItem m_loadTraining;
        protected int m_lastWidth;
        protected bool m_drawBorder;
        /// <summary>
        /// Set to true while FileClassifier_Click applies an imported training.
        /// </summary>
        protected bool m_isUpdatingOperation;
        /// <summary>
        /// Set to true when SetOperation auto-loads a training, because that SetConfiguration call
        /// skips channel matching.
        /// </summary>
        protected bool m_performChannelMatchWhenConnected;

        public event EventHandler PreviewStateChanged;
        public event EventHandler PreviewSupportChanged;

        /// <summary>
        /// Creates the menu items once and attaches their handlers for the control's lifetime; only
        /// the dropdown contents are rebuilt later.
        /// </summary>
        public ClassifierBaseControl()
        {
            m_performChannelMatchWhenConnected = false;
            m_drawBorder = false;
            m_preview = new SimplePreview();
            m_loadTraining = new ToolStripMenuItem("Choose Training", null);
            
            m_metaInfoHelper = null;
            m_importTraining = new ToolStripMenuItem("Import...", null, FileClassifier_Click)
            {
                Image = Images16.FileImport
            };
            m_showAll = new ToolStripMenuItem("Open Training...", null, Document_Click);
        }
        #region ISettingsControl
        /// <summary>
        /// Stores the operation and experiment, wires document events and the preview, and then
        /// either auto-loads a training or refreshes the current state.
        /// </summary>
        public void SetOperation(Experiment experiment, Operation operation, IUIAdapter<calnera.machinelearning.core.ISerializer> adaptor)
        {
            m_operation = operation;
            m_MLoperation = (IImageMLOperation)operation;
            m_experiment = experiment;
            this.adaptor = adaptor;
            // Without a source document no meta-info helper is created, so later training lookups
            // receive a null helper.
            if (m_experiment.SourceDocument != null)
            {
                m_metaInfoHelper = new MLMetaInfoHelper(m_experiment.SourceDocument, this.adaptor);
                // All three document events share one handler that refreshes the experiment
                // bindings; DisposeSettingsControl removes the same three subscriptions.
                m_experiment.SourceDocument.ColorSettingsChanged += OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.ChannelNameChanged += OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.AnalysisChanged += OnDocumentChannelSettingsChanged;
            }

            // Created after SetViewerContext may already have run, so the new preview takes
            // whatever context is stored at this point.
            m_preview = new SimplePreview(m_MLoperation)
            {
                Context = m_viewerContext,
                PreviewText = "Machine Learning"
            };
            m_preview.Enabled += OnPreviewEnabled;

            // The callback lets the channel selector ask for a preview update; the
            // null-conditional skips it once the preview has been disposed and set to null.
            ScikitMultiChannelSelector?.SetOperation(experiment, operation, () =>
            {
                m_preview?.Update();
            });

            // Runs before any auto-load, so the panel shows the current configuration, possibly
            // null, even if no training is found.
            UpdateTrainingPanelUI(m_MLoperation.Configuration);

            // AutoLoadConfiguration is cleared at the end of this method whichever branch runs, so
            // a later SetOperation call on the same operation does not auto-load again.
            if (m_MLoperation.Configuration == null && m_MLoperation.AutoLoadConfiguration)
            {
                var trainings = MLUIutil.GetAllValidImageMLTrainings(m_metaInfoHelper, m_operation);
                // Takes the first entry in the order MLUIutil returns the list, without the
                // reversal the menus apply.
                var newestTraining = trainings.FirstOrDefault();

                // If no valid training exists, nothing is loaded, and UpdateUIControls is not
                // called on this path.
                if (newestTraining != null)
                {
                    m_performChannelMatchWhenConnected = true;
                    // Loads the stored trainer config by metadata id, then converts it into an
                    // operation config tied to the source document.
                    var loadedTraining = MLUIutil.GetConfig(m_experiment.SourceDocument, newestTraining.MetadataId);
                    var configuration = MLPixelOperationConfig.FromTrainerConfig(loadedTraining, m_experiment.SourceDocument);
                    SetConfiguration(configuration, false);
                }
            }
            else
            {
                // This branch runs when a configuration already exists or auto-loading is off; the
                // existing configuration is kept while the warning is cleared and the preview and
                // UI are refreshed.
                m_MLoperation.AutoMatchingWarning = false;
                if (m_preview.IsEnabled)
                {
                    m_preview.Update();
                }

                UpdateUIControls(SettingsControlChanges.None);
            }

            m_MLoperation.AutoLoadConfiguration = false;
        }

        /// <summary>
        /// Applies a training from auto-load, refresh, a menu pick, file import or the selection
        /// dialog. The operation receives the config before the pipeline is reconfigured, so
        /// channel matching and the preview update both work against the newly configured pipeline.
        /// </summary>
        protected void SetConfiguration(MLPixelOperationConfig configuration, bool withChannelMatching = true)
        {
            m_MLoperation.AutoMatchingWarning = false;
            m_MLoperation.ManuallySetClassifier(configuration);
            UpdateTrainingPanelUI(configuration);

            m_operation.NotifyPropertiesChanged();
            // Reconfigures the whole pipeline, starting from this operation's adapter index, after
            // the change has been announced.
            m_operation.Pipeline.ConfigureAll(m_operation.Adapter.Index);

            if(withChannelMatching)
            {
                ScikitMultiChannelSelector.PerformChannelMatching();
            }
           
            if (m_preview.IsEnabled)
            {
                m_preview.Update();
            }

            UpdateUIControls(SettingsControlChanges.None);
        }
        #endregion

        #region trainings
        /// <summary>
        /// Rebuilds the context-menu dropdown with up to five trainings, a separator if any exist,
        /// Create, an optional Open Training..., a separator and Import. Without a source document
        /// or scope it returns and leaves the previous contents in place.
        /// </summary>
        protected void RefreshContextMenu()
        {
            var currentDocument = m_experiment?.SourceDocument;
            var documentScope = m_experiment?.SourceScope;

            if (currentDocument == null || documentScope == null)
            {
                return;
            }

            m_trainings = MLUIutil.GetAllValidImageMLTrainings(m_metaInfoHelper, m_operation);
            // Reverse works in place: with 8 trainings returned, the menu lists original entries
            // 8, 7, 6, 5 and 4.
            m_trainings.Reverse();
            var savedTrainings = MLUIutil.GetAllSavedTraining(m_metaInfoHelper);

            m_loadTraining.DropDownItems.Clear();
            m_loadTraining.Text = "Choose Training";

            for (int i = 0; i < Math.Min(m_trainings.Count, 5); i++)
            {
                // Each item carries its training descriptor, and HandleLoadTraining_Click reads
                // the metadata id from it.
                TrainingOperatorItem item = new TrainingOperatorItem(m_trainings[i], null)
                {
                    Checked = false
                };
                item.Click += HandleLoadTraining_Click;
                m_loadTraining.DropDownItems.Add(item);
            }

            if (m_trainings.Count > 0)
            {
                m_loadTraining.DropDownItems.Add(new ToolStripSeparator());
            }

            m_loadTraining.DropDownItems.Add(new ToolStripMenuItem("Create", Properties.Resources.machine_learning_icon_16, CreateTraining_Click));

            // Open Training... is added only when MLUIutil.ShowShowAll approves the saved
            // trainings.
            if (MLUIutil.ShowShowAll(savedTrainings))
            {
                m_loadTraining.DropDownItems.Add(m_showAll);
            }

            m_loadTraining.DropDownItems.Add(new ToolStripSeparator());
            m_loadTraining.DropDownItems.Add(new ToolStripMenuItem("Import...", Images16.FileImport, FileClassifier_Click));
        }

        /// <summary>
        /// Hook for derived classes to show the applied configuration, where null means none;
        /// SetOperation and SetConfiguration both call it.
        /// </summary>
        protected virtual void UpdateTrainingPanelUI(MLPixelOperationConfig configuration = null)
        {

        }

        /// <summary>
        /// Runs the training-panel action through ActionManager with the current viewer context.
        /// </summary>
        protected void CreateTraining_Click(object sender, EventArgs e)
        {
            calnera.BrowserUI.ActionManager.runActionWithLogging("machinelearning.actions.ShowTrainigPanel", m_viewerContext, true, "analysis_pipeline");
        }
        #endregion

        #region preview
        /// <summary>
        /// Maps preview visibility to Active or Inactive; the setter raises PreviewStateChanged
        /// only on a real change, so setting the same state twice raises it once.
        /// </summary>
        public PreviewStates PreviewState
        {
            get
            {
                if (!m_preview.IsVisible)
                {
                    return PreviewStates.Inactive;
                }
                else
                {
                    return PreviewStates.Active;
                }
            }
            set
            {
                if (PreviewState != value)
                {
                    m_preview.IsVisible = value == PreviewStates.Active;
                    PreviewStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns false until a viewer context is set, and afterwards only when the context's
        /// viewer factory id equals the one 2D viewer id checked here.
        /// </summary>
        public bool IsPreviewSupported
        {
            get
            {
                if (m_preview?.Context == null || m_preview.Context.getViewerFactoryId() != "stackviewmodule.viewer.2D")
                {
                    return false;
                }
                return true;
            }
        }

        public OutputVisualization OutputControlVisualization
        {
            get
            {
                return OutputVisualization.All;
            }
        }

        public OutputVisualization OutputDialogVisualization
        {
            get
            {
                return OutputVisualization.All;
            }
        }

        public string AdditionalInformationAboutOutputs
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion

        #region UI methods
        /// <summary>
        /// Builds the open-button dropdown from the same list as the context menu: up to five
        /// reversed trainings, a separator, an optional Open Training... with a separator, then the
        /// shared Import item, and no Create entry.
        /// </summary>
        protected void OpenButton_Click(object sender, EventArgs e)
        {
            Document currentDocument = m_experiment?.SourceDocument;

            var documentScope = m_experiment?.SourceScope;
            if (currentDocument == null || documentScope == null)
            {
                return;
            }
            m_trainings = MLUIutil.GetAllValidImageMLTrainings(m_metaInfoHelper, m_operation);
            m_trainings.Reverse();

            var allSavedTraining = MLUIutil.GetAllSavedTraining(m_metaInfoHelper);

            // Null when the derived class supplies no OpenButton, in which case nothing is built.
            var settingsDropDownItems = OpenButton?.SettingsButton.DropDownItems;
            if (settingsDropDownItems == null)
            {
                return;
            }
            settingsDropDownItems.Clear();

            for (int i = 0; i < Math.Min(m_trainings.Count, 5); i++)
            {
                TrainingOperatorItem item = new TrainingOperatorItem(m_trainings[i], null)
                {
                    Checked = false
                };
                item.Click += HandleLoadTraining_Click;
                settingsDropDownItems.Add(item);
            }

            if (m_trainings.Count > 0)
            {
                settingsDropDownItems.Add(new ToolStripSeparator());
            }

            if (MLUIutil.ShowShowAll(allSavedTraining))
            {
                settingsDropDownItems.Add(m_showAll);
                settingsDropDownItems.Add(new ToolStripSeparator());
            }

            settingsDropDownItems.Add(m_importTraining);
        }

        /// <summary>
        /// Re-reads the training with the same name as the current configuration, so changes saved
        /// to it since loading are picked up. Does nothing if no configuration is set or no
        /// valid training has that name.
        /// </summary>
        protected void RefreshButton_Click(object sender, EventArgs e)
        {
            MLPixelOperationConfig oldConfiguration = m_MLoperation.Configuration;
            if (oldConfiguration == null)
                return;
            // Matches by training name, so if several valid trainings share the name, Find returns
            // the first in the unreversed order.
            var selectedTraining = MLUIutil.GetAllValidImageMLTrainings(m_metaInfoHelper, m_operation).Find(t => t.TrainingName == oldConfiguration.Name);
            if (selectedTraining == null)
            {
                return;
            }

            MLPixelOperationConfig loadedTraining = MLPixelOperationConfig.FromTrainerConfig(MLUIutil.GetConfig(m_experiment.SourceDocument, selectedTraining.MetadataId), m_experiment.SourceDocument);
            // Uses the default withChannelMatching of true, unlike the auto-load in SetOperation.
            SetConfiguration(loadedTraining);
        }

        /// <summary>
        /// Ignores clicks from other sender types and trainings whose config loads as null.
        /// </summary>
        private void HandleLoadTraining_Click(object sender, EventArgs e)
        {
            TrainingOperatorItem item = sender as TrainingOperatorItem;
            if (item != null)
            {
                MLPixelTrainerConfig config = MLUIutil.GetConfig(m_experiment.SourceDocument, item.Descriptor.MetadataId);

                if (config != null)
                {
                    MLPixelOperationConfig operationConfig = MLPixelOperationConfig.FromTrainerConfig(config, m_experiment.SourceDocument);
                    SetConfiguration(operationConfig);
                }
            }
        }

        /// <summary>
        /// Imports a .training file: it loads the XML, deserializes it, rejects failed results,
        /// reconciles feature sizes with the connected input's pixel size and applies it through
        /// SetConfiguration. An exception raised anywhere in the try block shows a generic error
        /// box.
        /// </summary>
        private void FileClassifier_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Import Training",
                Filter = $"calnera training|*.training|All Files|*.*",
                Multiselect = false,
                CheckFileExists = true
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        m_isUpdatingOperation = true;

                        // The check is case-sensitive, so a file picked through All Files without
                        // this exact ending is not loaded and only the flag reset and UI refresh
                        // run.
                        if (dialog.FileName.EndsWith(".training"))
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.Load(dialog.FileName);
                            
                            var config = calnera.analysis.classifier.MachineLearningSerializer.LoadConfiguration(xmlDocument, out var messages, out var isDeprecated);

                            // A config counts as failed if it is null, untrained or comes with any
                            // non-empty messages; for a deprecated file a fixed hint replaces the
                            // messages.
                            if(config == null || !config.IsTrained || !string.IsNullOrEmpty(messages))
                            {
                                var message = messages;
                                if(isDeprecated)
                                {
                                    message = "Use the deprecated Machine Learning operations to import this file.";
                                }
                                ShowImportErrorMessage(message);
                                return;
                            }

                            var inPort = m_operation.GetPrimaryInputPort();
                            if (inPort != null && inPort.IsConnected)
                            {
                                // When the features cannot adapt to the input's pixel size, the
                                // user either accepts overwriting the training's pixel sizes or
                                // cancels the import; otherwise the features adapt without asking.
                                if (!config.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inPort.Extent.PixelSize))
                                {
                                    MLUIutil.GetPixelSizeAsText(out string operationPixelX, out string trainingPixelX, config, m_operation);
                                    DialogResult result = System.Windows.Forms.MessageBox.Show($"This training was created on an image set with pixel size {trainingPixelX}, but the current image set has a pixel size of {operationPixelX}. The feature sizes have to be adapted to fit this image set.", "Pixel sizes are too different", MessageBoxButtons.OKCancel);
                                    if (result == DialogResult.OK)
                                    {
                                        SetPixelSize(config, inPort.Extent.PixelSize);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    config.Classifier.FeatureSet.AdaptToPixelSize(inPort.Extent.PixelSize);
                                }
                            }

                            SetConfiguration(MLPixelOperationConfig.FromTrainerConfig(config, m_experiment.SourceDocument));
                        }

                        m_isUpdatingOperation = false;
                        UpdateUIControls(SettingsControlChanges.None);
                    }
                    catch (Exception)
                    {
                        System.Windows.Forms.MessageBox.Show(null, "Failed to import training", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private static void ShowImportErrorMessage(string messages)
        {
            // A message shorter than three characters, for example two characters long, is
            // replaced with a generic text.
            if(messages.Length<3)
            {
                messages = "The Import was not successful.";
            }
            var import = new BrowserControls.MessageBox("Import failed", messages, "Import Training failed", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            calnera.BrowserUI.WindowManager.showDialog(import);
        }

        /// <summary>
        /// Overwrites both the feature set's pixel size and the config's stored X, Y and Z pixel
        /// sizes with the input's values; a null config is ignored.
        /// </summary>
        private void SetPixelSize(MLPixelTrainerConfig config, PixelSize pixelSize)
        {
            if (config == null)
            {
                return;
            }

            config.Classifier?.FeatureSet.SetPixelSize(pixelSize);
            config.PixelSizes = new double[] { pixelSize.X, pixelSize.Y, pixelSize.Z };
        }

        /// <summary>
        /// Opens the training selection dialog in voxel mode for the one descriptor identifier
        /// checked below and in segmenter mode for all others, then runs the chosen config through
        /// the same pixel-size check as file import.
        /// </summary>
        private void Document_Click(object sender, EventArgs e)
        {
            Document currentDocument = m_experiment?.SourceDocument;
            if (currentDocument == null)
            {
                return;
            }
            MLOperationType mlType = MLOperationType.Segmenter;
            if (m_operation.Descriptor.Identifier == "calnera.analysis.filter.Ilastik")
            {
                mlType = MLOperationType.Voxel;
            }

            using (var trainingSelection = new TrainingSelectionDialog( m_viewerContext, m_metaInfoHelper, mlType))
            {
                if (trainingSelection.ShowDialog() == DialogResult.OK)
                {
                    MLPixelTrainerConfig config = trainingSelection.Configuration as MLPixelTrainerConfig;

                    // A selection that is not an MLPixelTrainerConfig fails the cast and becomes
                    // null, so it is ignored like an untrained one.
                    if (config != null && config.IsTrained)
                    {
                        var inPort = m_operation.GetPrimaryInputPort();
                        if (inPort != null && inPort.IsConnected)
                        {
                            if (!config.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inPort.Extent.PixelSize))
                            {
                                MLUIutil.GetPixelSizeAsText(out string operationPixelX, out string trainingPixelX, config, m_operation);
                                DialogResult result = System.Windows.Forms.MessageBox.Show($"This training was created on an image set with pixel size {trainingPixelX}, but the current image set has a pixel size of {operationPixelX}. The feature sizes have to be adapted to fit this image set.", "Pixel sizes are too different", MessageBoxButtons.OKCancel);
                                if (result == DialogResult.OK)
                                {
                                    SetPixelSize(config, inPort.Extent.PixelSize);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else
                            {
                                config.Classifier.FeatureSet.AdaptToPixelSize(inPort.Extent.PixelSize);
                            }
                        }

                        SetConfiguration(MLPixelOperationConfig.FromTrainerConfig(config, m_experiment.SourceDocument));
                    }
                }
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Updates the operation panel when the channel settings of the used document change.
        /// </summary>
        private void OnDocumentChannelSettingsChanged(object s, EventArgs e)
        {
            // Skips the refresh once the operation has executed; otherwise RunUI puts
            // UpdateUIControls on the UI thread.
            if (m_operation.Adapter.IsExecuted)
            {
                return;
            }

            calnera.BrowserUI.RunUI(() =>
            {
                UpdateUIControls(SettingsControlChanges.ExperimentBindings);
            });
        }

        private void OnPreviewEnabled(object sender, EventArgs e)
        {
            if (m_preview == null)
            {
                return;
            }

            // A disabled preview is also hidden, so PreviewState reports Inactive.
            if (!m_preview.IsEnabled)
            {
                m_preview.IsVisible = false;
            }
        }
        #endregion
        #region DispSettingsControl
        /// <summary>
        /// Reverses the subscriptions made in SetViewerContext and SetOperation and disposes the
        /// selector, helper and preview; m_preview becomes null, so the null-conditional preview
        /// calls elsewhere do nothing.
        /// </summary>
        public void DisposeSettingsControl()
        {
            if(m_viewerContext != null)
            {
                m_viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
            }

            ScikitMultiChannelSelector?.Dispose();
            if (m_experiment != null && m_experiment.SourceDocument != null)
            {
                m_metaInfoHelper.Dispose();
                m_experiment.SourceDocument.ColorSettingsChanged -= OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.ChannelNameChanged -= OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.AnalysisChanged -= OnDocumentChannelSettingsChanged;
            }
            if (m_preview != null)
            {
                m_preview.IsEnabled = false;
                m_preview.Dispose();
                m_preview = null;
            }
        }
        #endregion

        #region IPreviewSettingsControl
        /// <summary>
        /// Returns null after DisposeSettingsControl.
        /// </summary>
        public IPreviewSettingsAdapter GetPreviewSettingsAdapter()
        {
            return m_preview;
        }
        #endregion

        #region IPreviewViewModel
        private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region IContextMenuSettingsControl
        /// <summary>
        /// Adds the shared load-training entry and a separator; OnContextMenuOpening rebuilds the
        /// dropdown again each time the menu opens.
        /// </summary>
        public void InitContextMenu(ToolStripItemCollection menuItems)
        {
            RefreshContextMenu();
            menuItems.Add(m_loadTraining);
            menuItems.Add(new ToolStripSeparator());
        }

        public virtual void InitializeOperation()
        {

        }

        public void OnContextMenuOpening(bool settingsEditable)
        {
            RefreshContextMenu();
            // Disabled once the operation has executed; with no operation or adapter, !null stays
            // null and the ?? turns it into false, which disables the entry.
            m_loadTraining.Enabled = !m_operation?.Adapter?.IsExecuted ?? false;
        }
        #endregion

        public virtual void UpdateUIControls(SettingsControlChanges changes)
        {

        }
        #region set Viewer-COntext

        /// <summary>
        /// May run before SetOperation, whose new preview then copies this context;
        /// PreviewSupportChanged fires because IsPreviewSupported depends on the context.
        /// </summary>
        public void SetViewerContext(ViewerContext viewerContext)
        {
            this.m_viewerContext = viewerContext;
            m_preview.Context = viewerContext;
            PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
            if (m_viewerContext != null)
            {
                m_viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
            }
        }
        #endregion
    }
}
